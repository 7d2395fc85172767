/*
 * Runs single refresh steps (external command lines, queued SQL scripts, analytics refresh
 * procedures, Web API run requests and CSV exports) and keeps their outcome in the shared
 * ComandResult and ComandAbort fields. Script and procedure steps insert a row into zScriptCommand
 * and then block in a polling SQL batch until the matching rows reach Status 2, so the work itself
 * happens on the database side. Each step writes progress text to RefreshUIDisplay and returns
 * true or false, with failures recorded through SetMessageResult or MergeMessageResult, where a
 * "||" marker in a message turns on the abort flag. The CSV download judges success by
 * ComandResult being empty, so a message left from an earlier step makes it report failure;
 * ClearResult resets both fields. SetLoadType adjusts a statement's working load type and the
 * shared Work_JobType before a load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Parameters is a comma list read by position: element 1 is the program to start, element
        /// 2 its arguments and element 3 its working directory, while element 0 is not read here.
        /// Example: "x,tool.exe,-q,C:\work" starts tool.exe with "-q" in C:\work and waits for it
        /// to exit.
        /// </summary>
        private static bool ToDoCommandLine(this string CommandName, string Parameters)
        {
            bool ret = false;
            // An empty name or parameter list returns false at once, before any progress text is
            // written.
            if (CommandName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return ret; 

            RefreshUIDisplay.DSTskEvCpLine = "         Command Line Running - " + CommandName;
            RefreshUIDisplay.DSTskTitleInf = CommandName.ToString().Trim();
            try
            {
                List<string> lstLineSQL = Default.String_Occurrence;

                lstLineSQL = Parameters.ToString().Split(',').ToList();
                System.Diagnostics.Process prcExternalCommandLine = new System.Diagnostics.Process();
                // The runas verb only applies when the shell starts the process, which makes
                // Windows ask for elevation; a refused elevation throws and ends in the catch
                // below.
                prcExternalCommandLine.StartInfo.UseShellExecute = true;
                prcExternalCommandLine.StartInfo.FileName = lstLineSQL[1].ToString();
                prcExternalCommandLine.StartInfo.CreateNoWindow = true;
                prcExternalCommandLine.StartInfo.Verb = "runas";
                // A list with fewer than three or four elements throws an index error here; it is
                // swallowed, so arguments and working directory stay optional, while a missing
                // element 1 fails the whole step in the outer catch.
                try
                {
                    if (lstLineSQL[2].ToString() != "")
                        prcExternalCommandLine.StartInfo.Arguments = lstLineSQL[2].ToString();
                }
                catch { }

                try
                {
                    if (lstLineSQL[3].ToString() != "")
                        prcExternalCommandLine.StartInfo.WorkingDirectory = lstLineSQL[3].ToString();
                }
                catch { }
                prcExternalCommandLine.Start();
                // The step blocks until the external program ends, so the refresh does not
                // continue while it is still running.
                prcExternalCommandLine.WaitForExit();
                prcExternalCommandLine.Close();

                // Success only means the process started and exited; its exit code is not checked.
                ret = true;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(" Command Line: " + CommandName + " - Process failed! [" + ex.Message + "]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
            }
            return ret;
        }

        /// <summary>
        /// Queues the script as an "Exec" row in zScriptCommand tagged with the old run ID, then
        /// waits for that row to be processed; true means the insert and the wait both returned
        /// success.
        /// </summary>
        private static bool ToDoScript(this string ScriptName)
        {
            bool ret = false;
            if (ScriptName.ToString().Trim() == "") return ret;
            
            RefreshUIDisplay.DSTskEvCpLine = "         Script Running - " + ScriptName;
            RefreshUIDisplay.DSTskTitleInf = ScriptName.ToString().Trim();

            string strSQL = @"
                        INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog])
                            VALUES(@RefreshRunID, @EntityID, @Type, @Command, @SPCommand, @Enabled, @Status, GetDate(), @DescLog)";

            SqlParameter[] arrPrmWork =
                        {
                            new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value = Default.vEntity_EntityID},
                            new SqlParameter("@DescLog", SqlDbType.NVarChar, 200) { Value = " Script Refresh : " + ScriptName },
                            new SqlParameter("@SPCommand", SqlDbType.NVarChar, 200) { Value = "[SP Generic Batch File] ''" + Default.vEntity_EntityID +  "_" + ScriptName + "''" },
                            new SqlParameter("@Command", SqlDbType.NVarChar, 200) { Value = "Exec" },
                            new SqlParameter("@Type", SqlDbType.Int) { Value = 0 },
                            new SqlParameter("@Enabled", SqlDbType.Int) { Value = 1 },
                            new SqlParameter("@Status", SqlDbType.Int) { Value = 0 },
                            new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                            new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID }
                        };

            ret = MetaDataSystem.ExecuteNonQuery(strSQL: strSQL, lngTimeout: DSConstantArea.DefaultCommandTimeout, bolCapture: true, bolClear: true, lstParameters: arrPrmWork);

            if (ret)
            {
                // Up to 11 attempts run the wait batch, leaving at the first one that reports
                // success.
                for (int i = 0; i < 11; i++)
                {
                    // The batch first spins until any row with this RefreshRunID exists, then
                    // re-checks every 3 seconds while one of them still has Status below 2, so how
                    // long it may block is bounded only by the command timeout.
                    strSQL = @"
                         DECLARE @isExists INT = 0
                         Set @isExists = 0;
                         WHILE @isExists = 0
                             SELECT @isExists = zScriptCommand_Key FROM [zScriptCommand] Where RefreshRunID = @RefreshRunID
                         WHILE @isExists > 0
                         BEGIN
                            Set @isExists = 0 ; WAITFOR DELAY '00:00:03'; SELECT @isExists = zScriptCommand_Key FROM [zScriptCommand] Where RefreshRunID = @RefreshRunID and Status < @Status ;
                         END";

                    SqlParameter[] arrPrmMoni =
                                {                            
                                    new SqlParameter("@Status", SqlDbType.Int) { Value = 2 },
                                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value =  DSInstanceControl.DSProcessRunID }
                                };

                    ret = MetaDataSystem.ExecuteNonQuery(strSQL: strSQL, lngTimeout: DSConstantArea.DefaultCommandTimeout, bolCapture: true, bolClear: true, lstParameters: arrPrmMoni);

                    if (ret) break;
                    else if (i > 10)
                    {
                        Default.DSUtilLog("Warning Long Script " + ScriptName + " in progress.", "", Default.gAppCnstETLProdNam, 39, true, false, false, false);
                        break;
                    }
                }
            }

            return ret;
        }

        private static bool ToDoTableau(this string TableauName, string Parameters)
        {
            return false;
        }

        private static bool ToDoSQL_SP_Tableau(this string TableauName, string Parameters)
        {
            // Sends an analytics refresh to the database as a queued procedure call and waits for
            // it. Example: Parameters "a,,b" with entity ID E1 becomes "E1,a,NULL,b,NULL" and the
            // stored command "[SP_Analytics_Refresh_202201] 'E1','a',NULL,'b',NULL".
            bool ret = false;
            if (TableauName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return ret;

            Parameters = Default.vEntity_EntityID + "," + CheckParameters(Parameters);

            RefreshUIDisplay.DSTskEvCpLine = "         Tableau Running - " + TableauName;
            RefreshUIDisplay.DSTskTitleInf = TableauName;

            // The format fills Enabled = 1, Status = 0 and the current ProcessRunID into the SQL
            // text, so this row is tracked by process run ID rather than by refresh run ID.
            string strSQL = string.Format(@"
                        INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog], ProcessRunID)
                            VALUES(@RefreshRunID, @EntityID, 0, @Command,@SPCommand, {0}, {1}, GetDate(), @DescLog, {2})", 1, 0, DSInstanceControl.DSProcessRunID);

            SqlParameter[] arrPrmWork =
                        {
                            new SqlParameter("@EntityID", SqlDbType.NVarChar) {Value = Default.vEntity_EntityID},
                            new SqlParameter("@DescLog", SqlDbType.NVarChar) { Value = " Tableau Refresh : " + TableauName },
                            new SqlParameter("@SPCommand", SqlDbType.NVarChar) { Value = "[SP_Analytics_Refresh_202201] " + ToProcedureArgumentList(Parameters) },
                            new SqlParameter("@Command", SqlDbType.NVarChar) { Value = "Exec" },
                            new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old }
                        };

            ret = MetaDataSystem.ExecuteNonQuery(strSQL: strSQL, lngTimeout: DSConstantArea.DefaultCommandTimeout, bolCapture: true, bolClear: true, lstParameters: arrPrmWork);

            if (ret)
            {
                for (int i = 0; i < 11; i++)
                {
                    // Waits for every row of this process run to reach Status 2, checking every 3
                    // seconds for at most 100 rounds (about 300 seconds) and then raising a
                    // severity-16 error so the wait ends while the work carries on in the
                    // background.
                    ret = MetaDataSystem.ExecuteNonQuery(
                            string.Format(@"
                        SET DATEFORMAT ymd;
                        DECLARE @isExists INT = 1,
		                        @MaxWaits INT = 100,    
		                        @CurrentWait INT = 0,
		                        @DelaySeconds CHAR(8) = '00:00:03';
                        WHILE @isExists > 0 AND @CurrentWait < @MaxWaits
                        BEGIN
                            SELECT @isExists = COUNT(1)
                            FROM [zScriptCommand]
                            WHERE ProcessRunID = {0} and Status < {1};

                            IF @isExists > 0
                            BEGIN
                                WAITFOR DELAY @DelaySeconds;
                                SET @CurrentWait += 1;
                            END
                        END
                        IF @CurrentWait >= @MaxWaits
                        BEGIN
                            RAISERROR('Timeout: The Server has not yet completed the process, it will remain in the background.', 16, 1);
                        END", DSInstanceControl.DSProcessRunID, 2),
                        lngTimeout: DSConstantArea.DefaultCommandTimeout, 
                        bolCapture: true, 
                        bolClear: false, 
                        lstParameters: null
                    );

                    if (ret) break;
                    else if (i > 10)
                    {
                        Default.DSUtilLog("Warning Long Tableau " + TableauName + " in progress.", "", Default.gAppCnstETLProdNam, 39, true, false, false, false);
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Turns a comma list into T-SQL literals: empty items and the text NULL become NULL,
        /// others are single-quoted with inner quotes doubled, e.g. "E1,,o'k" gives
        /// "'E1',NULL,'o''k'".
        /// </summary>
        private static string ToProcedureArgumentList(string Parameters)
        {
            return string.Join(",", Parameters.Split(',').Select(p =>
                (p == "" || p == "NULL") ? "NULL" : "'" + p.Replace("'", "''") + "'"));
        }

        /// <summary>
        /// Asks the Web API to run one object and returns true as soon as the request is accepted;
        /// it does not wait for the run to finish.
        /// </summary>
        private static bool ToDoWebApi(ObjectType ObjectType, int ObjectID, string ObjectName, string Parameters) {
            bool ret = false;
            try
            {                
                if (ObjectName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return ret;

                // Parameters are normalised and prefixed with the entity ID here but are not sent
                // with the request; only the URL carries the call's data.
                Parameters = Default.vEntity_EntityID + "," + CheckParameters(Parameters);

                RefreshUIDisplay.DSTskEvCpLine = $"         {GetObjectTypeName(ObjectType)} Running - " + ObjectName;
                RefreshUIDisplay.DSTskTitleInf = ObjectName;

                var tmpURL = GetURL("webapi");
                // The URL identifies the object as "<type number>.<ObjectID>" under the current
                // entity key, e.g. type 3 and ID 42 give ".../entities/<key>/objects/3.42/run".
                var urlCommand = $"{tmpURL}/entities/{Default.vEntity_Key}/objects/{(int)ObjectType}.{ObjectID}/run";
                // The async request is run on the thread pool and blocked on through GetResult, so
                // this step is synchronous for its caller.
                var result = Task.Run(async () => await DSHttpComunication.SendHttpRequest(urlCommand)).GetAwaiter();

                // Only HTTP 202 (Accepted) counts as success; any other code sets the failure
                // message with the response text and logs it.
                if (result.GetResult().ResponseCode != "202")
                {
                    SetMessageResult("Error requesting run operation to Web API " + result.GetResult().ResponseString);
                    Default.DSUtilLog(ComandResult, "_", Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    return ret;
                }

                ret = true;
            }
            catch (Exception exc)
            {
                // Every exception, whatever the object type, is reported with this fixed message
                // plus the exception text.
                SetMessageResult("Refresh Tableau Cloud - Process failed!");
                Default.DSUtilLog(ComandResult + " [" + exc.Message + "]", "_", Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
            return ret;
        }

        /// <summary>
        /// Exports one statement's output table to CSV; the first parameter names the statement as
        /// a prefix character followed by its number, e.g. "S15" selects StatementID 15.
        /// </summary>
        private static bool ToDoDownloadCSV(this string CommandName, string Parameters) {
            bool ret = false;
            string OutputName = string.Empty;
            if (CommandName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return ret;

            RefreshUIDisplay.DSTskEvCpLine = "         Download to CSV Running - " + CommandName;
            RefreshUIDisplay.DSTskTitleInf = CommandName.ToString().Trim();
            try
            {
                List<string> lstLineSQL = Default.String_Occurrence;

                lstLineSQL = Parameters.ToString().Split(',').ToArray().ToList();
                int iStatementID = int.Parse(lstLineSQL[0].ToString().Substring(1));
                string FileName;
                // A statement not held in Default.dicStatement has its table name and schema read
                // from the enabled, version-0 row of the Statement table instead.
                if (!Default.dicStatement.ContainsKey(iStatementID))
                {
                    OutputName = MetaDataSystem.ExecuteScalar_Obj(string.Format(
                            "SELECT COALESCE([TargetTableName],[Name_Statement]) FROM [Statement] WHERE  Entity_Key = {0} and Enabled = 1 " +
                            "AND StatementID = {1} " +
                            "AND[VersionSequential] = 0", Default.vEntity_Key, iStatementID)).ToString();

                    if (!DSDataWarehouse.MultiTenant)
                    {
                        DSDataWarehouse.TableSchemaName_Out = MetaDataSystem.ExecuteScalar_Obj(string.Format(
                            "SELECT [TargetSchemaName] FROM [Statement] WHERE  Entity_Key = {0} and Enabled = 1 " +
                            "AND StatementID = {1} " +
                            "AND[VersionSequential] = 0", Default.vEntity_Key.Trim(), iStatementID)).ToString();

                        // The schema falls back to the default output schema when the statement
                        // row has none.
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(DSDataWarehouse.TableSchemaName_Out) ? DSDataWarehouse.TableSchemaName_Out : DSDataWarehouse.DefaultSchemaName_Out);
                    }
                    else
                    {
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DefaultSchemaName_Out;
                    }
                }
                else
                {
                    DSStatement stmCurrW = Default.dicStatement[iStatementID];
                    DSDataSource enmCurr = Default.dicDataSource[stmCurrW.vStatement_DataSource_Key];

                    // The cached statement is changed here: an empty target table name is filled
                    // with the statement name, so later users of the same object see it too.
                    if (string.IsNullOrEmpty(stmCurrW.TargetTableName)) stmCurrW.TargetTableName = stmCurrW.vStatement_Name_Statement;

                    OutputName = stmCurrW.TargetTableName;
                    if (!DSDataWarehouse.MultiTenant)
                    {
                        // Schema order is the statement's target schema, then its data source's
                        // output schema, then the default; in multi-tenant mode the default is
                        // always used.
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicStatement[iStatementID].TargetSchemaName) ? Default.dicStatement[iStatementID].TargetSchemaName : !string.IsNullOrEmpty(Default.dicDataSource[Default.dicStatement[iStatementID].vStatement_DataSource_Key].vDataSource_Out_Schema) ? Default.dicDataSource[Default.dicStatement[iStatementID].vStatement_DataSource_Key].vDataSource_Out_Schema : DSDataWarehouse.DefaultSchemaName_Out);
                    }
                    else
                    {
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DefaultSchemaName_Out;
                    }
                }

                // No resolvable table name fails the step with a message and no export.
                if (string.IsNullOrEmpty(OutputName))
                {
                    SetMessageResult(" Download to CSV: " + CommandName.ToString() + " - Process failed!");
                    return ret;
                }

                // This log line shows the table name from before it is replaced just below.
                Default.DSUtilLog( DSDataWarehouse.TableSchemaName_Out + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out), "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);
                DSDataWarehouse.SetDefaultSchemaName_Out();
                DSDataWarehouse.TableName_Out = DSToolkitBase.DSBracket(OutputName.ToString().Trim());

                FileName = DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(OutputName.ToString().Trim());
                // The export runs only when the table has rows; an empty table sets a "no content"
                // message, which makes the step return false.
                if (MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out)??"", DSDataWarehouse.TableSchemaName_Out??"") > 0) Exportfile(FileName);
                else SetMessageResult(DSToolkitBase.DSUnBracket(FileName) + " - This file has no content.");
            }
            catch (Exception exc)
            {
                SetMessageResult(" Download to CSV: " + OutputName.ToString() + " - Process failed!");
                Default.DSUtilLog(ComandResult + " [" + exc.Message + "]", "_", Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }

            // Success is judged by ComandResult being empty, so any message set in this method, or
            // left over from before it, returns false.
            if (string.IsNullOrEmpty(ComandResult)) ret = true;

            return ret;
        }

        /// <summary>
        /// Appends a message to ComandResult instead of replacing it, and ignores null or empty
        /// messages.
        /// </summary>
        public static void MergeMessageResult(string Message, bool AbortProcess = false)
        {
            if (!string.IsNullOrEmpty(Message))
            {
                string MessagePrev = "";
                // The key used to spot repeats is the text up to and including the first "]", e.g.
                // "[Load] timeout" gives "[Load]"; when "]" is the first character or absent, the
                // whole message is used.
                if (Message.Contains("]"))
                {
                    int Pos = Message.IndexOf("]");
                    if (Pos > 0)
                    {
                        MessagePrev = Message.Substring(0, Pos + 1);
                    }
                    else
                    {
                        MessagePrev = Message;
                    }
                } else
                {
                    MessagePrev = Message;
                }

                // A "||" anywhere in the message requests an abort, and the marker is removed
                // before the text is stored.
                if (!AbortProcess && Message.Contains("||"))
                {
                    AbortProcess = true;
                    Message = Message.Replace("||", "");
                }

                // After an abort, a message whose key already appears in ComandResult is not added
                // again; before an abort every message is appended, separated by gAppCstLineSkip.
                if (!ComandAbort || !ComandResult.Contains(MessagePrev.Replace("||","")) )ComandResult += (string.IsNullOrEmpty(ComandResult) ? "" : DSConstantArea.gAppCstLineSkip) + Message;
                // Once set, the flag stays set when a later non-abort message arrives.
                ComandAbort = ComandAbort || AbortProcess;
                Default.DSUtilLog("    -      " + ComandResult, "MergeMessage", Default.gAppCnstETLProdNam, 40, true, false, false, false);
            }
        }

        /// <summary>
        /// Overwrites both the result text and the abort flag, so an earlier abort is cleared
        /// unless this message asks for one again, either by argument or by a "||" marker.
        /// </summary>
        public static void SetMessageResult(string Message, bool AbortProcess = false)
        {
            if (!AbortProcess && Message.Contains("||") )
            {
                AbortProcess = true;
                Message = Message.Replace("||", "");
            }
            ComandResult = Message;
            ComandAbort = AbortProcess;

        }

        /// <summary>
        /// Only statements with no delta control column and a working load type of Delta or
        /// TrustDelta are adjusted; load types are compared as integer strings.
        /// </summary>
        public static void SetLoadType(DSStatement stmCurr)
        {
            if (string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl))
            {
                if ((stmCurr.Work_LoadType == ((int)DSStatement.LoadType.Delta).ToString() || stmCurr.Work_LoadType == ((int)DSStatement.LoadType.TrustDelta).ToString()))
                {
                    if (RefreshTypeLoadJob > 0 && (stmCurr.Work_LoadType == ((int)DSStatement.LoadType.Delta).ToString() || stmCurr.Work_LoadType == ((int)DSStatement.LoadType.TrustDelta).ToString()))
                    {
                        // RefreshTypeLoadJob 1 turns on Load_Initial for all later statements, and
                        // 2 runs a TrustDelta statement as plain Delta.
                        switch (RefreshTypeLoadJob)
                        {
                            case 1: //For Reload Needs to set History Tables.
                                Load_Initial = true;
                                break;

                            case 2:
                                if (stmCurr.Work_LoadType == ((int)DSStatement.LoadType.TrustDelta).ToString())
                                    stmCurr.Work_LoadType = ((int)DSStatement.LoadType.Delta).ToString();
                                break;
                        }
                    }
                    else
                    {
                        // Without a job-level refresh type, an initial load already under way also
                        // runs a statement configured as TrustDelta as Delta.
                        if (Load_Initial)
                        {
                            if (stmCurr.vStatement_LoadType == ((int)DSStatement.LoadType.Delta).ToString())
                            {
                                if (stmCurr.ReplaceFilterColumnsName == stmCurr.UpsertFilterColumnsName) Load_Initial = true; //We will need to Load History Tables.
                            }
                            else
                            {
                                if (stmCurr.vStatement_LoadType == ((int)DSStatement.LoadType.TrustDelta).ToString())
                                    stmCurr.Work_LoadType = ((int)DSStatement.LoadType.Delta).ToString();
                            }
                        }
                    }

                    // Delta control is reloaded only when the job type changes, so consecutive
                    // statements of the same load type reuse the previous control; int.Parse
                    // throws on a non-numeric load type.
                    if (Work_JobType != int.Parse(stmCurr.Work_LoadType))
                    {
                        Work_JobType = int.Parse(stmCurr.Work_LoadType);
                        RENBELIXMapping.GetDeltaControl(stmCurr);
                    }
                }
            }

            // When no positive job type was set, it is taken from the working load type or, if
            // that is empty, from the configured one.
            if (Work_JobType < 1) Work_JobType = Convert.ToInt32(!string.IsNullOrEmpty(stmCurr.Work_LoadType)?stmCurr.Work_LoadType:stmCurr.vStatement_LoadType);
        }

        public static void ClearResult() {
            ComandAbort = false;
            ComandResult = string.Empty;
        }
        
        /// <summary>
        /// A "||" marker still present in ComandResult switches on the abort flag on first check,
        /// so later checks see it without the marker being read again.
        /// </summary>
        public static bool IsAbortProcess() { 
            if (!ComandAbort && ComandResult.Contains("||")) SetAbortProcess();
            return ComandAbort; }

        public static void SetAbortProcess() { ComandAbort = true; }

        /// <summary>
        /// Pads the list to four commas and turns each empty middle field into NULL. Example, if
        /// Default.DSStringOccur counts the commas: "a,b" becomes "a,b,,,", then "a,b,NULL,NULL,"
        /// and after trimming "a,b,NULL,NULL".
        /// </summary>
        public static string CheckParameters(string Parameters)
        {
            // More than four commas gives Enumerable.Repeat a negative count, which throws
            // ArgumentOutOfRangeException.
            Parameters += string.Concat(Enumerable.Repeat(",", 4 - Default.DSStringOccur(Parameters.ToString(), ",")));
            // One Replace pass cannot fill runs such as ",,," because the matches do not overlap,
            // so it repeats until no empty field is left.
            while (Parameters.ToString().Contains(",,"))
                Parameters = Parameters.ToString().Replace(",,", ",NULL,");

            Parameters = Parameters.TrimEnd(',');
            if (Parameters.EndsWith(",")) Parameters += "NULL";
            return Parameters;
        }
    }
}
