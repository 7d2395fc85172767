using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;

using EvveRo.RENBELIX.Model;

using ds.tools.lib;
using Newtonsoft.Json;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
	{
        /// <summary>
        /// Execute Global T-SQL Script
        /// </summary>
        private static bool ToDoRunTSQLScript(int IndxDicStep, ref int RefreshReturnStatus, ref string DSTaskbarItem, int timeout = 0)
        {
            DSTimers.LoadPingTableON();
            // DicRefreshSteps is addressed by position, so IndxDicStep is an index into its
            // enumeration order, not a key, and an index outside the range makes ElementAt throw.
            // The step's ObjectID then selects the statement in Default.dicStatement, and the
            // statement's data source key selects the entry in Default.dicDataSource; a missing
            // key throws.
            DSRefeshsteps vRefSteps = DicRefreshSteps.ElementAt(IndxDicStep).Value;
            DSStatement stmCurr = Default.dicStatement[vRefSteps.ObjectID];
            DSDatasource renbelixCurr = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
            // The statement text is sent as it stands to the data warehouse connection with the
            // caller's timeout, which defaults to 0, and the connection's own NewInstance, logging
            // and retry settings are passed through.
            if (!MainConnector.DataWarehouse.ExecuteNonQuery(stmCurr.vStatement_SQLStatement, timeout, MainConnector.DataWarehouse.NewInstance_On,
                MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, null, false))
            {
                // A failure is reported twice, once through MergeMessageResult with the statement
                // name and once to the log with the connection's ExceptionMessage appended, and
                // the step then returns false.
                MergeMessageResult("||T-SQL Script: " + stmCurr.vStatement_Name_Statement + ", - Process failed!", false, "");
                Default.DSUtilLog(" T-SQL Script: " + stmCurr.vStatement_Name_Statement + ", - Process failed! " + MainConnector.DataWarehouse.ExceptionMessage, MainConnector.DataWarehouse.ExceptionMessage,
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Execute Command Line
        /// </summary>
        private static bool ToDoCommandLine(this string CommandName, string Parameters)
        {
            bool bReturn = false;
            // Both the command name and the parameter string must be non-blank; otherwise nothing
            // is started and false comes back without any log entry.
            if (CommandName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return bReturn;

            // The display text is set before the process starts, so it names this command for the
            // whole time the thread is blocked in WaitForExit.
            RefreshUIDisplay.DSTskEvCpLine = "         Command Line Running - " + CommandName;
            RefreshUIDisplay.DSTskTitleInf = CommandName.ToString().Trim();

            try
            {
                var CommandParameters2 = Default.String_Occurrence;
                // Parameters is a comma-separated list read by position: item 1 is the executable,
                // item 2 its arguments and item 3 the working directory, while item 0 is not read
                // here. For example x,tool.exe,NULL,work starts tool.exe with no arguments in
                // folder work. No value can contain a comma, since every comma splits.
                CommandParameters2 = Parameters.ToString().Split(',').ToList();

                Process cmd = new Process();
                cmd.StartInfo.UseShellExecute = false;
                // A list with fewer than two items makes this index throw, and the outer catch
                // logs it before false is returned.
                cmd.StartInfo.FileName = CommandParameters2[1].ToString();
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.Verb = "runas";

                try
                {
                    // Arguments are optional: an empty item or the text NULL in any letter case
                    // leaves them unset, and a missing item throws an index error that the empty
                    // catch swallows.
                    if (!string.IsNullOrEmpty(CommandParameters2[2].ToString())
                        && CommandParameters2[2].ToString().ToUpper() != "NULL")
                    {
                        cmd.StartInfo.Arguments = CommandParameters2[2].ToString();
                    }
                }
                catch { }
                try
                {
                    // The working directory follows the same optional rule as the arguments, so a
                    // list of only two items still runs the executable.
                    if (!string.IsNullOrEmpty(CommandParameters2[3].ToString())
                        && CommandParameters2[3].ToString().ToUpper() != "NULL")
                    {
                        cmd.StartInfo.WorkingDirectory = CommandParameters2[3].ToString();
                    }
                }
                catch { }

                cmd.Start();
                // The calling thread blocks until the process ends with no time limit, and the
                // exit code is never read, so true means only that the process started and
                // finished.
                cmd.WaitForExit();
                cmd.Close();
                bReturn = true;
            }
            catch (Exception ex)
            {
                // Failures such as a missing executable or too few list items land here and are
                // logged with the exception details; bReturn stays false.
                Default.DSUtilLog(" Command Line: " + CommandName + " - Process failed! [" + ex.Message + "]",
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                    1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
            }
            return bReturn;
        }

        /// <summary>
        /// Execute Script
        /// </summary>
        private static bool ToDoScript(this string ScriptName)
        {
            bool Result = false;
            // A blank script name returns false before anything is queued.
            if (ScriptName.ToString().Trim() == "") return Result;
            
            RefreshUIDisplay.DSTskEvCpLine = "         Script Running - " + ScriptName;
            RefreshUIDisplay.DSTskTitleInf = ScriptName.ToString().Trim();

            // The script is not run from here; it is queued as a zScriptCommand row with the
            // entity ID as Name, the batch call in SP_Command, Enabled 1 and Status 0. The row
            // carries both the old refresh run ID and the current process run ID, and the process
            // run ID is what the polling below looks for.
            string _SQLTextCommand = $@"
                        INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog], ProcessRunID)
                            VALUES(@RefreshRunID, @EntityID, @Type, @Command, @SPCommand, @Enabled, @Status, GetDate(), @DescLog, @ProcessRunID)";

            // For entity E1 and script Load the queued SP_Command reads [SP Generic Batch File]
            // 'E1_Load', the entity ID and script name joined with an underscore inside one quoted
            // literal.
            SqlParameter[] _SqlParameter = {
                                                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID },
                                                new SqlParameter("@DescLog", SqlDbType.NVarChar, 200) { Value = " Script Refresh : " + ScriptName },
                                                new SqlParameter("@SPCommand", SqlDbType.NVarChar, 200) {
                                                        Value = "[SP Generic Batch File] '" + Default.vEntity_EntityID + "_" + ScriptName + "'"
                                                    },
                                                new SqlParameter("@Command", SqlDbType.NVarChar, 200) { Value = "Exec" },
                                                new SqlParameter("@Type", SqlDbType.Int){ Value = 0 },
                                                new SqlParameter("@Enabled", SqlDbType.Int){ Value = 1 },
                                                new SqlParameter("@Status", SqlDbType.Int){ Value = 0 },
                                                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                                                new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
            };
            /// Send the work to the audit table with status 0
            ///         When the execution returns successfully, it means that the process
            ///         has been accepted by the PS Engine, even if the execution fails,
            ///         as it is a matter for the PS engine
            Result = MainConnector.MetaDataSystem.ExecuteNonQuery(_SQLTextCommand, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, 
                MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, _SqlParameter);

            /// Even if the execution is successful, we need to ensure that the process has not 
            /// been denied or stuck, by monitoring it for a while as it may take a few to seconds to run
            if (Result)
            {
                
                // The polling batch waits on the server, checking every 3 seconds for at most 300
                // seconds per call, while any zScriptCommand row of this process run still has
                // Status below 2; that covers every row queued under the same run, not only the
                // one just inserted. READPAST skips rows locked by another session instead of
                // waiting on them. If a row is still below 2 after the wait, RAISERROR with
                // severity 16 fails the batch, and the loop below treats that failure as not
                // finished yet.
                string PS_CommandExecutionStatus = string.Format(@"
                        SET DATEFORMAT ymd;
                        DECLARE @MaxWaitSeconds INT = 300,
                                @StartTime DATETIME = GETDATE();

                        WHILE EXISTS (
                            SELECT 1
                            FROM zScriptCommand WITH (READPAST)
                            WHERE 
                                ProcessRunID = {0} and 
                                Status < {1}
                                    )  AND DATEDIFF(SECOND, @StartTime, GETDATE()) < @MaxWaitSeconds
                        BEGIN
                            WAITFOR DELAY '00:00:03';
                        END

                        IF EXISTS (
                            SELECT 1
                            FROM zScriptCommand WITH (READPAST)
                            WHERE 
                                ProcessRunID = {2} and 
                                Status < {3}
                        )
                        BEGIN
                            RAISERROR('Timeout: Process still running in background.', 16, 1);
                        END"
                            , DSInstanceControl.DSProcessRunID, 2,
                            DSInstanceControl.DSProcessRunID, 2);
                // Up to 11 polling calls are made with no pause between them, since each call
                // already waits on the server; the connection's retry option is passed as off for
                // these calls.
                for (int i = 0; i < 11; i++)
                {
                    Result = MainConnector.MetaDataSystem.ExecuteNonQuery(PS_CommandExecutionStatus,
                        MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn,
                        MainConnector.MetaDataSystem.RetryCommand_Off, null);
                    if (Result) break;

                    // After the eleventh failed poll a warning is logged and the loop ends with
                    // Result false, even though the queued script may still finish later.
                    if (i >= 10)
                    {
                        Default.DSUtilLog($@"Warning Long Script {ScriptName} in progress.", "", 
                            DSConstantArea.ETLExecutableName, 39, true, false, false, false, 0, 0);
                        break;
                    }
                }
            }
            // True means the row was queued and a poll saw every row of this process run reach
            // Status 2; false covers both a failed insert and polls that never succeeded.
            return Result;
        }

        /// <summary>
        /// Execute SP Command
        /// </summary>
        private static bool ToDoSQL_SP_Tableau(this string TableauName, string Parameters)
        {
            bool Result = false;
            // A blank Tableau name or parameter string returns false before anything is queued.
            if (TableauName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return Result;
            
            // The entity ID is always prepended as the first procedure argument, ahead of whatever
            // CheckParameters returns for the caller's list.
            Parameters = Default.vEntity_EntityID + "," + CheckParameters(Parameters);
            RefreshUIDisplay.DSTskEvCpLine = "         Tableau Running - " + TableauName;
            RefreshUIDisplay.DSTskTitleInf = TableauName;
            // Enabled 1, Status 0 and the process run ID are formatted straight into the statement
            // text, while the remaining values go in as parameters.
            string _SQLTextCommand = string.Format(@"
                        INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog], ProcessRunID)
                            VALUES(@RefreshRunID, @EntityID, 0, @Command,@SPCommand, {0}, {1}, GetDate(), @DescLog, {2})", 1, 0, DSInstanceControl.DSProcessRunID);

            // The parameter list becomes a call to [SP_Analytics_Refresh_202201] with each item as
            // a quoted literal. Empty items in the middle and items that read exactly NULL become
            // SQL NULL, so E1,abc,,NULL turns into 'E1','abc',NULL,NULL. A trailing empty item is
            // not matched by the first replacement and stays as ''.
            SqlParameter[] _SqlParameter = {
                                                new SqlParameter("@EntityID", SqlDbType.NVarChar){ Value = Default.vEntity_EntityID },
                                                new SqlParameter("@DescLog", SqlDbType.NVarChar){ Value = " Tableau Refresh : " + TableauName },
                                                new SqlParameter("@SPCommand", SqlDbType.NVarChar)
                                                    { Value = ("[SP_Analytics_Refresh_202201] '" + Parameters.Replace(",","','").Replace("''","NULL") + "'").Replace("'NULL'","NULL") },
                                                new SqlParameter("@Command", SqlDbType.NVarChar){ Value = "Exec" },
                                                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old }
                                            };

            /// Send the work to the audit table with status 0
            ///         When the execution returns successfully, it means that the process
            ///         has been accepted by the PS Engine, even if the execution fails,
            ///         as it is a matter for the PS engine
            Result = MainConnector.MetaDataSystem.ExecuteNonQuery(_SQLTextCommand, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, 
                MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, _SqlParameter);

            /// Even if the execution is successful, we need to ensure that the process has not 
            /// been denied or stuck, by monitoring it for a while as it may take a few to seconds to run
            if (Result)
            {

                string PS_CommandExecutionStatus = string.Format(@"
                        SET DATEFORMAT ymd;
                        DECLARE @MaxWaitSeconds INT = 300,
                                @StartTime DATETIME = GETDATE();

                        WHILE EXISTS (
                            SELECT 1
                            FROM zScriptCommand WITH (READPAST)
                            WHERE 
                                ProcessRunID = {0} and 
                                Status < {1}
                                    )  AND DATEDIFF(SECOND, @StartTime, GETDATE()) < @MaxWaitSeconds
                        BEGIN
                            WAITFOR DELAY '00:00:03';
                        END

                        IF EXISTS (
                            SELECT 1
                            FROM zScriptCommand WITH (READPAST)
                            WHERE 
                                ProcessRunID = {2} and 
                                Status < {3}
                        )
                        BEGIN
                            RAISERROR('Timeout: Process still running in background.', 16, 1);
                        END"
                            , DSInstanceControl.DSProcessRunID, 2,
                            DSInstanceControl.DSProcessRunID, 2);
                for (int i = 0; i < 11; i++)
                {
                    Result = MainConnector.MetaDataSystem.ExecuteNonQuery(PS_CommandExecutionStatus, 
                        MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn,
                        MainConnector.MetaDataSystem.RetryCommand_Off, null);
                    if (Result) break;

                    // On the eleventh failure the warning is logged and the loop ends without the
                    // final sleep, leaving Result false.
                    if (i >= 10)
                    {
                        Default.DSUtilLog($@"Warning Long Tableau {TableauName} in progress.", "", 
                            DSConstantArea.ETLExecutableName, 39, true, false, false, false, 0, 0);
                        break;
                    }
                    Thread.Sleep(DSConstantArea.MinutestoMilliseconds);
                }
            }
            // True only when the row was queued and a later poll confirmed that no row of this
            // process run is below Status 2.
            return Result;
        } // End ToDoSQL_SP_Tableau(this string TableauName, string Parameters)

        /// <summary>
        /// Execute SP Command return Status
        /// </summary>
        private static string ToDoSQL_SP_TableauM(this string TableauName, string Parameters)
        {
            // Returns text rather than a flag: empty when the input is blank, Failure when no row
            // key came back, Ok when a poll confirmed the row, Timeout when every poll failed,
            // with any ComandResult text appended to the last three.
            string Result = string.Empty;
            // The shared ComandResult field is cleared first, even on the blank-input return, so
            // the text appended at the end is only what was placed there after this point.
            ComandResult = "";
            if (TableauName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return Result;
            
            Parameters = Default.vEntity_EntityID + "," + CheckParameters(Parameters);
            RefreshUIDisplay.DSTskEvCpLine = "         Tableau Running - " + TableauName;
            RefreshUIDisplay.DSTskTitleInf = TableauName;
            long returnedValue = 0;
            // SELECT SCOPE_IDENTITY() in the same batch returns the identity of the row just
            // inserted, so polling can watch that single row instead of every row of the process
            // run.
            string _SQLTextCommand = string.Format(@"
                        INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog], ProcessRunID)
                            VALUES(@RefreshRunID, @EntityID, 0, @Command,@SPCommand, {0}, {1}, GetDate(), @DescLog, {2})
                        Select  SCOPE_IDENTITY();", 1, 0, DSInstanceControl.DSProcessRunID);

            SqlParameter[] _SqlParameter = {
                                                new SqlParameter("@EntityID", SqlDbType.NVarChar){ Value = Default.vEntity_EntityID },
                                                new SqlParameter("@DescLog", SqlDbType.NVarChar){ Value = " Tableau Refresh : " + TableauName },
                                                new SqlParameter("@SPCommand", SqlDbType.NVarChar)
                                                    { Value = ("[SP_Analytics_Refresh_202201] '" + Parameters.Replace(",","','").Replace("''","NULL") + "'").Replace("'NULL'","NULL") },
                                                new SqlParameter("@Command", SqlDbType.NVarChar){ Value = "Exec" },
                                                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old }
                                            };

            /// Send the work to the audit table with status 0
            ///         When the execution returns successfully, it means that the process
            ///         has been accepted by the PS Engine, even if the execution fails,
            ///         as it is a matter for the PS engine
            returnedValue = MainConnector.MetaDataSystem.ExecuteScalar(_SQLTextCommand, _SqlParameter);
            /// Even if the execution is successful, we need to ensure that the process has not 
            /// been denied or stuck, by monitoring it for a while as it may take a few to seconds to run
            if (returnedValue > 0)
            {

                // This poll watches only the row with the returned zScriptCommand_Key. Here the
                // 300-second limit sits inside the EXISTS filter, so once it passes no row
                // qualifies and the loop ends; the following check then raises the timeout error
                // if this row is still below Status 2.
                string PS_CommandExecutionStatus = string.Format(@"
                        SET DATEFORMAT ymd;
                        DECLARE @MaxWaitSeconds INT = 300,
                                @StartTime DATETIME = GETDATE();

                        WHILE EXISTS (
                            SELECT 1
                            FROM zScriptCommand WITH (READPAST)
                            WHERE 
                                zScriptCommand_Key = {0} AND
                                Status < {1} AND 
                                DATEDIFF(SECOND, @StartTime, GETDATE()) < @MaxWaitSeconds)
                        BEGIN
                            WAITFOR DELAY '00:00:03';
                        END

                        IF EXISTS (
                            SELECT 1
                            FROM zScriptCommand WITH (READPAST)
                            WHERE 
                                zScriptCommand_Key = {2} AND 
                                Status < {3}
                        )
                        BEGIN
                            RAISERROR('Timeout: Process still running in background.', 16, 1);
                        END"
                            , returnedValue, 2,
                            returnedValue, 2);
                // Up to 11 polls, with a sleep of DSConstantArea.MinutestoMilliseconds after each
                // failed one except the last; the retry option is passed as off.
                for (int i = 0; i < 11; i++)
                {
                    // Result is set to Ok before each poll, so a successful poll breaks out with
                    // Ok already in place.
                    Result = "Ok";
                    if (MainConnector.MetaDataSystem.ExecuteNonQuery(PS_CommandExecutionStatus, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                        MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_Off, null))
                    {
                        break;
                    }
                    if (i >= 10)
                    {
                        // Only after the eleventh failed poll does Result change to Timeout; the
                        // queued row may still complete afterwards.
                        Result = "Timeout";
                        Default.DSUtilLog($@"Warning Long Tableau {TableauName} in progress.", "",
                            DSConstantArea.ETLExecutableName, 39, true, false, false, false, 0, 0);
                        break;
                    }
                    Thread.Sleep(DSConstantArea.MinutestoMilliseconds);
                }
            } 
            else
            {
                // A key of 0 or less means the insert gave back no usable identity, so no poll is
                // made and the result is Failure.
                Result = "Failure";
            }
            // Any text in ComandResult goes on a new line after the procedure name, so a confirmed
            // run can read Ok followed by a line starting [SP_Analytics_Refresh_202201] and that
            // text.
            if (ComandResult != null && ComandResult != "") { Result = Result + " \r\n[SP_Analytics_Refresh_202201] " + ComandResult; }
            return Result;
        }

        /// <summary>
        /// Verify and Update Table Structure (TYPE x WIDTH)
        /// </summary>
        public static bool VerifyStructure(DSDatasource dsd, DSStatement stmCurr)
        {
            // With no column metadata nothing is checked or sent, and the method still returns
            // true.
            if (stmCurr.vStamentColumnsList.Count > 0)
            {
                // The statement name serves as the target table name, with its brackets removed so
                // it can be bracketed again consistently in the generated SQL.
                string TableVerify = DSToolkitBase.DSUnBracket(stmCurr.vStatement_Name_Statement, false);
                // The schema comes from the statement's TargetSchemaName, else the data source's
                // output schema, else dbo.
                string TableSchemaVerify = string.IsNullOrEmpty(stmCurr.TargetSchemaName) ? dsd.vDataSource_Out_Schema : stmCurr.TargetSchemaName;
                if (String.IsNullOrEmpty(TableSchemaVerify)) TableSchemaVerify = "dbo";
                string TableSchemaVerifyQuoted = DSToolkitBase.DSQuotMarks(TableSchemaVerify.Trim());
                // From here TableSchemaVerify holds the bracketed schema followed by a dot, ready
                // to prefix the table name in every ALTER TABLE below.
                TableSchemaVerify = String.IsNullOrEmpty(TableSchemaVerify) ? "" : DSToolkitBase.DSBracket(TableSchemaVerify) + ".";
                // ObjVerify is an OBJECT_ID expression for the schema and table, built with
                // DSQuotMarks applied because the names sit inside a quoted literal in the
                // generated SQL.
                string ObjVerify = "OBJECT_ID('[" + DSToolkitBase.DSQuotMarks(TableSchemaVerifyQuoted) + "].[" + DSToolkitBase.DSQuotMarks(TableVerify) + "]')";
                string StructDSMetadataLastColumn = "";

                // One block of T-SQL is appended per column, so every column is handled within a
                // single remote execution.
                foreach (DSStatementColumns StmCol in stmCurr.vStamentColumnsList)
                {
                    // Each column gets its own staging name, for example Amount becomes
                    // DS_Amount_temp. If ALTER COLUMN fails, the column is renamed to this name,
                    // re-added with the target type, filled where the staging value is not null
                    // through TRY_CONVERT or through TransformSQL with the column name swapped for
                    // the staging name, and the staging column dropped. Values TRY_CONVERT cannot
                    // convert end up NULL.
                    string StagingColumnName = "DS_" + DSToolkitBase.DSUnBracket(StmCol.TargetColumnName, false) + "_temp";
                    // Each block renders the live column type as text, e.g. varchar(20),
                    // nvarchar(max), nvarchar(50) for max_length 100 since nchar types take two
                    // bytes per character, decimal(18,2), or decimal(18) when the scale is 0, and
                    // the bare type name for every other type, then compares it with TargetType as
                    // text. A TargetType such as datetime2(3) therefore never equals datetime2,
                    // and its ALTER runs on every call. A missing column is simply added, and a
                    // final check drops any staging column still present.
                    StructDSMetadataLastColumn +=
                        $@"
							   IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) WHERE 
									name = N'{DSToolkitBase.DSUnBracket(StmCol.TargetColumnName, false)}' AND 
									object_id = {ObjVerify})
                                BEGIN  
                                IF EXISTS
                                (
                                    SELECT 1
                                    FROM sys.columns c
                                    JOIN sys.types t
                                        ON c.user_type_id = t.user_type_id
                                    WHERE c.object_id = {ObjVerify}
                                        AND c.name = N'{DSToolkitBase.DSUnBracket(StmCol.TargetColumnName, false)}'
                                        AND
                                        (
                                            CASE
                                                WHEN t.name IN ('varchar','char') AND c.max_length = -1
                                                    THEN t.name + '(max)'
                                                WHEN t.name IN ('varchar','char')
                                                    THEN t.name + '(' + TRIM(CAST(c.max_length AS varchar(10))) + ')'
                                                WHEN t.name IN ('nvarchar','nchar') AND c.max_length = -1
                                                    THEN t.name + '(max)'
                                                WHEN t.name IN ('nvarchar','nchar')
                                                    THEN t.name + '(' + TRIM(CAST(c.max_length/2 AS varchar(10))) + ')'
                                                WHEN t.name IN ('decimal','numeric') AND c.scale > 0
                                                    THEN t.name + '(' + TRIM(CAST(c.precision AS varchar(10)))
                                                            + ',' + TRIM(CAST(c.scale AS varchar(10))) + ')'
                                                WHEN t.name IN ('decimal','numeric')
                                                    THEN t.name + '(' + TRIM(CAST(c.precision AS varchar(10))) + ')'
                                                ELSE t.name
                                            END
                                        ) <> '{StmCol.TargetType}'
                                    )
                                    BEGIN
                                   
                                        BEGIN TRY
                                         ALTER TABLE{TableSchemaVerify}{DSToolkitBase.DSBracket(TableVerify)} ALTER COLUMN [{StmCol.TargetColumnName}] {StmCol.TargetType};
                                        END TRY
                                        BEGIN CATCH
                                          EXEC sp_rename N'{TableSchemaVerify}{DSToolkitBase.DSBracket(TableVerify)}.{DSToolkitBase.DSBracket(StmCol.TargetColumnName)}', N'{StagingColumnName}', 'COLUMN';
                                          ALTER TABLE {TableSchemaVerify}{DSToolkitBase.DSBracket(TableVerify)} ADD{DSToolkitBase.DSBracket(StmCol.TargetColumnName)} {StmCol.TargetType};
                                          EXEC('UPDATE {TableSchemaVerify}{DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(TableVerify))} SET {DSToolkitBase.DSBracket(StmCol.TargetColumnName)} =
                                        { (String.IsNullOrEmpty(StmCol.TransformSQL) ? "TRY_CONVERT(" + StmCol.TargetType + ", " +
                                        DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(StagingColumnName)) + ")" :
                                        DSToolkitBase.DSQuotMarks(StmCol.TransformSQL.Replace(StmCol.TargetColumnName, StagingColumnName)))} 
                                        where {DSToolkitBase.DSBracket(StagingColumnName)} is not null');
                                          ALTER TABLE {TableSchemaVerify}{DSToolkitBase.DSBracket(TableVerify)} 
                                                    Drop Column{DSToolkitBase.DSBracket(StagingColumnName)};
                                        END CATCH;
                                    END
                                END
                                ELSE
                                    ALTER TABLE {TableSchemaVerify}{DSToolkitBase.DSBracket(TableVerify)} 
                                        ADD{DSToolkitBase.DSBracket(StmCol.TargetColumnName)} {StmCol.TargetType};|
 
							   IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) WHERE 
									name = N'{StagingColumnName}' AND 
									object_id = {ObjVerify})
                                         ALTER TABLE {TableSchemaVerify}{DSToolkitBase.DSBracket(TableVerify)} 
                                         Drop Column{DSToolkitBase.DSBracket(StagingColumnName)};|";
                }

                // The _[ and ]_ replacements flatten brackets that landed inside joined names, so
                // DS_[Amount]_temp becomes DS_Amount_temp, and each | block end is replaced with
                // DSConstantArea.MarksEndBatchBlocks.
                StructDSMetadataLastColumn = DSToolkitBase.DSDualBracket(StructDSMetadataLastColumn, false)
                        .Replace("_[", "_")
                        .Replace("]_", "_")
                        .Replace("|", DSConstantArea.MarksEndBatchBlocks);

                // RunIDInstance_Force is switched to a fresh instance ID only while the remote
                // execution runs and is then set back to the saved value.
                string oldRunID = DSInstanceControl.RunIDInstance_Force;
                DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance(false);
                // WatchDog_Notify names the table being changed while the script runs; it is not
                // reset afterwards.
                DSInstanceControl.WatchDog_Notify = $@"Consolidating the structural changes in table {TableSchemaVerify}{DSToolkitBase.DSBracket(TableVerify)}";
                // The return value of ExecuteRemoteNonQuery is not read, and the method's true
                // result does not depend on it.
                MainConnector.DataWarehouse.ExecuteRemoteNonQuery(StructDSMetadataLastColumn, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                    MainConnector.DataWarehouse.NewInstance_On, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On,
                    MainConnector.DataWarehouse.ProcessWait_Off, null);
                DSInstanceControl.RunIDInstance_Force = oldRunID;
            }
            return true;
        }
	}
}
