/*
 * Saves the job schedules of the current entity and keeps their settings in step with a Windows
 * Forms page. Save_Job reads the form's parallel per-batch lists and per-step string arrays and
 * builds one large parameterized T-SQL batch. That batch deletes the entity's Job, JobStep and
 * AgentProtocol rows, inserts a Job row and chunked JobStep VALUES rows for each distinct
 * non-blank batch, upserts Script rows for the first batch's steps, prunes Script rows not kept
 * and stamps UpdatedAt, all in a single ExecuteNonQuery call. It then stamps the entity's save
 * time, calls JobScheduleNextStart for enabled jobs and calls LoadAllJobs and RefreshJobStatus,
 * with the user watchdog timer off from the start of the try until the finally block. The other
 * handlers keep the four load-type boxes mutually exclusive and write frequency codes into the
 * same per-batch lists at the grid's current row, where Save_Job later reads them.
 */
using EvveRo.RENBELIX;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        #region --- Job/Batch ---
        /// <summary>
        /// The vRefreshSchedule_* lists are indexed by batch row, and each lJobStep_* entry is a
        /// String[] for that row indexed by step, so all of them are read with the same two
        /// indexes; any exception inside the try is logged by the catch below.
        /// </summary>
        private void Save_Job(Object sender, EventArgs e)
        {

            // The save is ignored while the watchdog block string holds the Main or Job block
            // between pipe delimiters; this return comes before the try, so the watchdog is
            // neither switched off nor back on.
            if (EvveRo.RENBELIX.DSInstanceControl.WatchDog_MkBlock.Contains($"|{DSC.UIBlockUse.Main}|") ||
                EvveRo.RENBELIX.DSInstanceControl.WatchDog_MkBlock.Contains($"|{DSC.UIBlockUse.Job}|")) { return; }


            #region --- Block WatchDog ---

            // The try/finally makes the watchdog restart and the entity save stamp in finally run
            // after success, after the early return and after a logged exception.
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                Save_done();

                AgentRefresh_Enabled();
                // The Windows credentials typed on the page are copied into DSSecurity, trimmed,
                // before anything is written.
                DSSecurity.WTS_User = this.tWinUser.Text.ToString().Trim();
                DSSecurity.WTS_Password = this.tWinPass.Text.ToString().Trim();


                // These parameters are shared by the whole batch; per-row and per-script
                // parameters are appended to this same list as the SQL that names them is built,
                // so list and text must stay in step. int.Parse throws on a non-numeric key, which
                // sends the save to the catch.
                List<SqlParameter> lstParam = new List<SqlParameter>
                {
                    new SqlParameter("@vEntity_Key",System.Data.SqlDbType.Int) {Value = int.Parse(Default.vEntity_Key)},
                    new SqlParameter("@RunID",System.Data.SqlDbType.NVarChar,200) {Value=DSConstantArea.EnvrmProcessID},
                    new SqlParameter("@EntityID",System.Data.SqlDbType.NVarChar,200) {Value=Default.vEntity_EntityID},
                    new SqlParameter("@Page_Job_EditingUser",System.Data.SqlDbType.Int) {Value=int.Parse(Default.vUser_Key)}
                };

                StringBuilder strQuery = new StringBuilder();
                // The entity's jobs, steps and agent protocol rows are wiped first and rebuilt
                // only from the form's lists, so a batch skipped below for a blank name or a
                // repeated key is not written back.
                strQuery.Append(@"
                Declare 
                @DS_Date datetime = GETDATE(), 
                @Entity_Key int = @vEntity_Key, 
                @Job_Key int= 0;
               
                DELETE FROM [JobStep] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key;
               
                DELETE FROM [Job] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key;

                DELETE FROM [AgentProtocol] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key;");


                string sLine = "";
                string sHeader = "";
                // This is the fallback next-start text: a batch whose date or time fails to parse
                // keeps this value, which is the current time for the first batch and the previous
                // batch's result after that.
                string sFDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                int iCount = (
                    (((String[])lJobStep_Name_Item[0]).GetLength(0) + 1) *
                    (Default.vRefreshSchedule_Name_RefreshSch.Count + 1));

                // This is the comma list of 'Type:Script_Key' literals for the final NOT IN. The
                // '0' seed keeps the list from being empty, which would be invalid SQL, and it
                // matches no row because every generated value contains a colon.
                string sStatement_Key = "'0'";

                #region "FOR EACH BACTCH"
                for (int icolRow = 0; icolRow < Default.vRefreshSchedule_Name_RefreshSch.Count; icolRow++)
                {
                    if (Default.vRefreshSchedule_Name_RefreshSch[icolRow].ToString() != "")
                    {
                        // The modify flag is only used for logging: the log names an agent device
                        // when AgentKey is non-zero, otherwise WTS. The flag is then cleared for
                        // every non-blank row.
                        if (Int32.Parse(vRefreshSchedule_Modify[icolRow].ToString()) != 0)
                        {
                            Default.DSUtilLog(
                                $"{DSSecurity.User_UserName}, Job {Default.vRefreshSchedule_Job_Key[icolRow]}, " +
                                $"App: {((Int32.Parse(vRefreshSchedule_AgentKey[icolRow].ToString()) != 0) ? $"Agent on {vRefreshSchedule_DeviceName[icolRow]} selected" : "WTS selected")}",
                                "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on,
                                DSConstantArea.ComandLineAtive, false);
                        }

                        vRefreshSchedule_Modify[icolRow] = 0;
                        sLine = Default.vRefreshSchedule_Job_Key[icolRow].ToString();

                        // sHeader is a comma-terminated list of keys already written, and the
                        // leading comma makes the match whole-key. With sHeader "15,", the search
                        // for key 5 looks for ",5," in ",15," and fails, so only a true repeat is
                        // skipped.
                        if ($",{sHeader}".Contains($",{sLine},") == false) // Ignora os batch Duplicados
                        {
                            sHeader += $"{sLine},";


                            #region "FOR EACH HEAD"

                            try
                            {
                                // The name is refreshed from the BatchList grid cell, which relies
                                // on grid row icolRow matching list index icolRow.
                                Default.vRefreshSchedule_Name_RefreshSch[icolRow] =
                                    this.BatchList.Rows[icolRow].Cells["Batch_Name"].Value.ToString();

                                // This builds "yyyyMMdd HH:mm:ss" text, with dashes removed from
                                // the date. A one-digit hour is padded: in "9:30:00" the colon
                                // sits at index 1, so "0" is prepended to give "09:30:00", as
                                // ParseExact with HH requires.
                                string raw = $"{vRefreshSchedule_Frequency_BgDate[icolRow].ToString().Replace("-", "")} " +
                                             $"{(vRefreshSchedule_Frequency_BgTime[icolRow].ToString().IndexOf(":") == 1 ? "0" : "")}" +
                                             $"{vRefreshSchedule_Frequency_BgTime[icolRow]}";

                                // The value is reformatted to the text stored in
                                // NextDateTimeStart. A failure of the grid read or the parse is
                                // swallowed here, so the Job row is still inserted.
                                sFDate = DateTime.ParseExact(raw, "yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                                                .ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            catch { }

                            // Each parameter name carries the row index between underscores, so
                            // every batch row gets its own set within the one command.
                            lstParam.Add(new SqlParameter($"@Job_Key_{icolRow}_", System.Data.SqlDbType.Int) { Value = Default.vRefreshSchedule_Job_Key[icolRow] });
                            lstParam.Add(new SqlParameter($"@Name_RefreshSch_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = Default.vRefreshSchedule_Name_RefreshSch[icolRow] });
                            lstParam.Add(new SqlParameter($"@Enabled_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_Enabled[icolRow] });
                            // DS_Agent is stored as 1 when an agent device key is set and as 0
                            // when the job runs on WTS.
                            lstParam.Add(new SqlParameter($"@Beta_{icolRow}_", System.Data.SqlDbType.Int) { Value = (Int32.Parse(vRefreshSchedule_AgentKey[icolRow].ToString()) != 0) ? 1 : 0 });
                            lstParam.Add(new SqlParameter($"@RefreshLoadType_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_RefreshLoadType[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Type_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_Type[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_BgDate_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_BgDate[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_BgTime_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_BgTime[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Interval_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_Interval[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Repeat_Every_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_Repeat_Every[icolRow] });
                            // Monthly_Day holds the "T" or "D" written by the month option
                            // handlers below, with the DayC companion value appended to it in the
                            // same column.
                            lstParam.Add(new SqlParameter($"@Frequency_Monthly_Day_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = $"{vRefreshSchedule_Frequency_Monthly_Day[icolRow]}{vRefreshSchedule_Frequency_Monthly_DayC[icolRow]}" });
                            lstParam.Add(new SqlParameter($"@Frequency_Weekly_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_Weekly[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Monthly_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_Monthly[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Daily_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_Frequency_Daily[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Recur_Every_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_Frequency_Recur_Every[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Duration_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_Frequency_Duration[icolRow] });
                            lstParam.Add(new SqlParameter($"@Frequency_Stop_Running_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_Frequency_Stop_Running[icolRow] });
                            lstParam.Add(new SqlParameter($"@LastRefresh_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_LastRefresh[icolRow] });
                            lstParam.Add(new SqlParameter($"@Alltables_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_Alltables[icolRow] });
                            lstParam.Add(new SqlParameter($"@DeviceName_{icolRow}_", System.Data.SqlDbType.VarChar) { Value = vRefreshSchedule_DeviceName[icolRow] });
                            lstParam.Add(new SqlParameter($"@AgentKey_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_AgentKey[icolRow] });
                            lstParam.Add(new SqlParameter($"@NextDateStart_{icolRow}_", System.Data.SqlDbType.NChar) { Value = sFDate });
                            lstParam.Add(new SqlParameter($"@EnableSchedule_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_EnableSchedule[icolRow] });
                            lstParam.Add(new SqlParameter($"@RunMissedJobs_{icolRow}_", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_RunMissedJobs[icolRow] });

                            // @Job_Key is reassigned for each batch. The Job row gets JobType 0,
                            // Status 0 and the OwnerId constant inlined as a literal, and
                            // LastRefresh goes into LatestDateTimeStart.
                            strQuery.Append($@" 
                        Set @Job_Key = @Job_Key_{icolRow}_;
                        INSERT INTO [Job] (Entity_Key,Job_Key,[Name_Job] ,[Enabled] ,DS_Agent,JobType,[EntityID] ,[LoadType] ,[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],
                                    [Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],[Frequency_Recur_Every] ,[Frequency_Duration],
                                    [Frequency_Stop_Running],[LatestDateTimeStart],AllTables,DeviceName,Status,AgentDevice_Key,NextDateTimeStart,[LineOwnerID],[EnableSchedule],[RunMissedJobs]) 
                               VALUES
                                   (@Entity_Key,@Job_Key,@Name_RefreshSch_{icolRow}_,@Enabled_{icolRow}_,@Beta_{icolRow}_,0,@EntityID,@RefreshLoadType_{icolRow}_,@Frequency_Type_{icolRow}_,@Frequency_BgDate_{icolRow}_,@Frequency_BgTime_{icolRow}_,@Frequency_Interval_{icolRow}_,
                                    @Frequency_Repeat_Every_{icolRow}_,@Frequency_Monthly_Day_{icolRow}_,@Frequency_Weekly_{icolRow}_,@Frequency_Monthly_{icolRow}_,@Frequency_Daily_{icolRow}_,@Frequency_Recur_Every_{icolRow}_,@Frequency_Duration_{icolRow}_,
                                    @Frequency_Stop_Running_{icolRow}_,@LastRefresh_{icolRow}_,@Alltables_{icolRow}_,@DeviceName_{icolRow}_,0,@AgentKey_{icolRow}_,@NextDateStart_{icolRow}_,'{EvveRo.RENBELIX.DSConstantArea.OwnerId}',@EnableSchedule_{icolRow}_,@RunMissedJobs_{icolRow}_);");


                            // This is the header of a multi-row JobStep INSERT, opened again each
                            // time a new chunk of VALUES rows begins.
                            string sKeyGrid = @"
                        INSERT INTO [JobStep] ([Entity_Key],[LineID],[Job_Key],[Type],[Statement_ID],[Script_Key],[Enabled],[Status],[LineOwnerID]) VALUES";

                            // sKeyStatement collects this batch's Script upserts and
                            // sKeyStatementDetail its JobStep inserts; both are appended to
                            // strQuery after the step loop.
                            StringBuilder sKeyStatement = new StringBuilder();
                            StringBuilder sKeyStatementDetail = new StringBuilder();

                            #endregion

                            #region "FOR EACH GRID LINE"

                            // This counts processed steps so the JobStep VALUES list is split into
                            // chunks of at most 190 rows, keeping each INSERT below SQL Server's
                            // 1000-row limit for a VALUES list.
                            int sKeyLine = 0;
                            for (int irowKey = 0; irowKey < ((String[])lJobStep_Name_Item[icolRow]).GetLength(0); irowKey++)
                            {
                                #region "FOR EACH GRID LINE NOT NULL"

                                // Steps with no line or no type are skipped. Type is therefore
                                // non-empty below, so TypeId is always a string and never DBNull
                                // when it is parsed.
                                if (((String[])lJobStep_Line[icolRow])[irowKey].ToString() != "" && ((String[])lJobStep_Type[icolRow])[irowKey] != "")
                                {

                                    int LineId = int.Parse(((String[])lJobStep_Line[icolRow])[irowKey].ToString());

                                    int timeout = 0;
                                    // The timeout array may be shorter than the step arrays; a
                                    // missing, empty or non-numeric entry leaves timeout at 0.
                                    var arrTimeout = (String[])lJobStep_TimeOut[icolRow];
                                    if (irowKey < arrTimeout.Length 
                                        && !string.IsNullOrEmpty(arrTimeout[irowKey]))
                                    {
                                        int.TryParse(arrTimeout[irowKey], out timeout);
                                    }

                                    if (LineId < 0)
                                    {
                                        // A negative line id is replaced by the 1-based row
                                        // position; for example, row index 3 becomes LineID 4.
                                        LineId = (irowKey + 1);
                                    }

                                    #region "JOB - DS_SCRIP2 and Job_Grid"

                                    iCount--; // Contador de linhas do strQuery
                                    // At a chunk boundary a new INSERT header is opened, but only
                                    // when the builder is empty or ends with a closed VALUES row.
                                    // From the second header on, it is preceded by ";" and the
                                    // line-skip constant so that the previous statement is closed.
                                    if (sKeyLine == 0)
                                    {
                                        if (string.IsNullOrEmpty(sKeyStatementDetail.ToString()) || sKeyStatementDetail.ToString().EndsWith(")"))
                                        {
                                            sKeyStatementDetail.Append(
                                                (string.IsNullOrEmpty(sKeyStatementDetail.ToString()) ? "" : ";" + DSConstantArea.gAppCstLineSkip) +
                                                sKeyGrid);
                                        }
                                    }

                                    // A missing value becomes DBNull, which interpolates as an
                                    // empty string in the SQL text. The resulting ",," gaps are
                                    // filled with NULL before the batch runs.
                                    object Script_Key = !String.IsNullOrEmpty(((String[])lJobStep_KeyItem[icolRow])[irowKey])
                                                         ? TagObjectKeytoID(((String[])lJobStep_KeyItem[icolRow])[irowKey])
                                                         : DBNull.Value;
                                    object TypeId = !String.IsNullOrEmpty(((String[])lJobStep_Type[icolRow])[irowKey])
                                                         ? ObjectKeytoType(((String[])lJobStep_Type[icolRow])[irowKey]).ToString()
                                                         : DBNull.Value;
                                    object Enabled = !String.IsNullOrEmpty(((String[])lJobStep_Checkd[icolRow])[irowKey].ToString())
                                                         ? ((String[])lJobStep_Checkd[icolRow])[irowKey]
                                                         : DBNull.Value;

                                    // SAVE TO [Script]
                                    if (icolRow == 0 && Int32.Parse(((String[])lJobStep_Type[icolRow])[irowKey]) > 1)
                                    {
                                        // This block runs only for the first batch row and only
                                        // for step types above 1. Steps of other batches get a
                                        // JobStep row but no Script write, so the final prune
                                        // removes their Script rows unless the first batch keeps
                                        // the same type and key.
                                        object ScriptName = !String.IsNullOrEmpty(((String[])lJobStep_Name_Item[icolRow])[irowKey])
                                                             ? ((String[])lJobStep_Name_Item[icolRow])[irowKey]
                                                             : DBNull.Value;
                                        // The routine name is "SP_" followed by the raw step-type
                                        // text.
                                        object SPName = !String.IsNullOrEmpty(((String[])lJobStep_Type[icolRow])[irowKey])
                                                             ? ("SP_" + ((String[])lJobStep_Type[icolRow])[irowKey])
                                                             : DBNull.Value;
                                        object SPParam = !String.IsNullOrEmpty(((String[])lJobStep_Parameters[icolRow])[irowKey])
                                                             ? ((String[])lJobStep_Parameters[icolRow])[irowKey]
                                                             : DBNull.Value;

                                        // The parameters are normalized by
                                        // RefreshControl.CheckParameters; a DBNull value reaches
                                        // it as an empty string.
                                        SPParam = DSC.DatabaseObjects.LoadControl.RefreshControl.CheckParameters(SPParam.ToString());

                                        // A parameter string that starts with the OneToOne mode
                                        // number has that prefix replaced by the TwoToTwo mode
                                        // number, and the rest is kept as is.
                                        if (SPParam.ToString().StartsWith(Convert.ToInt32(DSDataMoveMode.OneToOne).ToString()))
                                        {
                                            SPParam = Convert.ToInt32(DSDataMoveMode.TwoToTwo).ToString() + SPParam.ToString().Substring(Convert.ToInt32(DSDataMoveMode.OneToOne).ToString().Length);
                                        }

                                        // The same type and key can appear on several steps. Its
                                        // parameters are added only once, so later steps reuse the
                                        // first step's name, route and parameters, and no
                                        // parameter name is declared twice.
                                        if (!lstParam.Any(p => p.ParameterName == $"@Object_Name_{TypeId}_{Script_Key}_"))
                                        {
                                            lstParam.Add(new SqlParameter($"@Object_Name_{TypeId}_{Script_Key}_", System.Data.SqlDbType.VarChar) { Value = ScriptName });
                                            lstParam.Add(new SqlParameter($"@Object_Param_{TypeId}_{Script_Key}_", System.Data.SqlDbType.VarChar) { Value = SPParam });
                                            lstParam.Add(new SqlParameter($"@Object_Rote_{TypeId}_{Script_Key}_", System.Data.SqlDbType.VarChar) { Value = SPName });
                                        }

                                        // Statement group types get no Script row and are never
                                        // added to the keep list, so the final DELETE removes any
                                        // Script row of such a type for this entity.
                                        if (!EvveRo.Default.IsStatementGroupType(Int32.Parse(TypeId.ToString())))
                                        {
                                            // Recording this type and key here keeps the row from
                                            // being pruned at the end.
                                            sStatement_Key += $",'{TypeId}:{Script_Key}'";
                                            // Script_Key, TypeId and timeout are inlined as
                                            // literals. An existing row is updated and a missing
                                            // one inserted, both with Enabled and Status reset to
                                            // 0.
                                            sKeyStatement.Append($@"
                                        IF EXISTS
                                        (
                                            SELECT 1
                                            FROM [Script]
                                            WHERE Entity_Key = @Entity_Key
                                              AND Script_Key = {Script_Key}
											  AND [Type] = {TypeId}
                                        )
                                        BEGIN
                                            UPDATE [Script]
                                            SET
                                                [ScriptName] = @Object_Name_{TypeId}_{Script_Key}_,
                                                [SPName] = @Object_Rote_{TypeId}_{Script_Key}_,
                                                [SPParameters] = @Object_Param_{TypeId}_{Script_Key}_,
                                                [Enabled] = 0,
                                                [Status] = 0,
                                                [LineOwnerID] = '{EvveRo.RENBELIX.DSConstantArea.OwnerId}',
                                                [timeout] = {timeout}
                                            WHERE Entity_Key = @Entity_Key
                                              AND Script_Key = {Script_Key}
											  AND [Type] = {TypeId};
                                        END
                                        ELSE
                                        BEGIN
                                            INSERT INTO [Script]
                                            (
                                                [Entity_Key],
                                                [Script_Key],
                                                [Type],
                                                [ScriptName],
                                                [SPName],
                                                [Desc],
                                                [SPParameters],
                                                [Enabled],
                                                [Status],
                                                [LineOwnerID],
                                                [timeout]
                                            )
                                            VALUES
                                            (
                                                @Entity_Key,
                                                {Script_Key},
                                                {TypeId},
                                                @Object_Name_{TypeId}_{Script_Key}_,
                                                @Object_Rote_{TypeId}_{Script_Key}_,
                                                '',
                                                @Object_Param_{TypeId}_{Script_Key}_,
                                                0,
                                                0,
                                                '{EvveRo.RENBELIX.DSConstantArea.OwnerId}',
                                                {timeout}
                                            );
                                        END");
                                        }
                                    }

                                    // SAVE TO [JobStep]
                                    string cJobCheck = string.Empty;
                                    // Group types put the key in the Statement_ID column and leave
                                    // Script_Key NULL, and other types do the reverse, following
                                    // the column order in sKeyGrid.
                                    if (EvveRo.Default.IsStatementGroupType(Int32.Parse(TypeId.ToString())))
                                    {
                                        // When the batch covers all tables, every group step is
                                        // forced to enabled.
                                        if (vRefreshSchedule_Alltables[icolRow].ToString() == "1" && Enabled.ToString() != "1")
                                        {
                                            Enabled = "1";
                                        }

                                        // For example, job 12, type 5 and key 40 give
                                        // "12,5,40,NULL".
                                        cJobCheck = $"{Default.vRefreshSchedule_Job_Key[icolRow]},{TypeId},{Script_Key},NULL";

                                        // The match starts after a row's "(@Entity_Key,LineID," and the
                                        // trailing comma ends it at the key columns, so a repeated step
                                        // within this job is written only once, whatever its LineID or
                                        // Enabled value.
                                        if (System.Text.RegularExpressions.Regex.IsMatch(sKeyStatementDetail.ToString(), @"\(@Entity_Key,\d+," + System.Text.RegularExpressions.Regex.Escape(cJobCheck) + ",") == false) // Verifica se o Script_Item já faz parte do Grid
                                        {
                                            // A comma is needed only when a VALUES row already
                                            // ends the builder; straight after a header the text
                                            // ends in VALUES, so no comma is added.
                                            sKeyStatementDetail.Append($@"
                                 {(sKeyStatementDetail.ToString().EndsWith(")") ? "," : "")}(@Entity_Key,{LineId},{cJobCheck},{Enabled},0,'{EvveRo.RENBELIX.DSConstantArea.OwnerId}')");
                                        }
                                    }
                                    else
                                    {
                                        // This uses the same layout with the key moved to the
                                        // Script_Key column; for example, job 12, type 7 and key
                                        // 40 give "12,7,NULL,40".
                                        cJobCheck = $"{Default.vRefreshSchedule_Job_Key[icolRow]},{TypeId},NULL,{Script_Key}";
                                        if (System.Text.RegularExpressions.Regex.IsMatch(sKeyStatementDetail.ToString(), @"\(@Entity_Key,\d+," + System.Text.RegularExpressions.Regex.Escape(cJobCheck) + ",") == false) // Verifica se o Script_Item já faz parte do Grid
                                        {
                                            sKeyStatementDetail.Append($@"
                                 {(sKeyStatementDetail.ToString().EndsWith(")") ? "," : "")}(@Entity_Key,{LineId},{cJobCheck},{Enabled},0,'{EvveRo.RENBELIX.DSConstantArea.OwnerId}')");
                                        }
                                    }

                                    sKeyLine++;
                                    // The counter returns to 0 after 190 processed steps,
                                    // including repeats that added no row, so the next step can
                                    // open a fresh INSERT.
                                    if (sKeyLine == 190) { sKeyLine = 0; }
                                    #endregion

                                } // ELSE JOB IT IS NULL -> NEXT

                                #endregion

                            }

                            #endregion END FOR EACH GRID LINE

                            // The JobStep text is appended only when it ends with the closing
                            // parenthesis of a VALUES row, so a header with no rows, from a batch
                            // whose steps were all blank, is not written.
                            strQuery.Append($@"
                        {(sKeyStatementDetail.ToString().EndsWith(")") ? $"{sKeyStatementDetail};" : "")}
                        {sKeyStatement};");

                            #endregion
                        }


                    } //End If if (Default.vRefreshSchedule_Name_RefreshSch[icolRow].ToString() != "")
                }
                #endregion FOR EACH BACTCH

                // Script rows whose "Type:Key" text is not in the keep list are pruned. Every
                // touched table is then stamped with the single @DS_Date, and the editing user is
                // recorded on the Entity row.
                strQuery.Append($@"
                DELETE FROM [Script] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key AND 
						Trim(STR([Type])) + ':' + Trim(STR(Script_Key)) NOT IN ({sStatement_Key});
                UPDATE [Job]               SET UpdatedAt = @DS_Date WHERE Entity_Key = @Entity_Key; 
                UPDATE [JobStep]           SET UpdatedAt = @DS_Date WHERE Entity_Key = @Entity_Key;
                UPDATE [Script]            SET UpdatedAt = @DS_Date WHERE Entity_Key = @Entity_Key;
                UPDATE [EntityUserSession] SET UpdatedAt = @DS_Date WHERE [RunID] = @RunID;
                UPDATE [Entity]            SET UpdatedAt = @DS_Date, 
                                               Page_Job_SavedAt = @DS_Date,
                                               [Page_Job_EditingUser] = @Page_Job_EditingUser 
                                           WHERE Entity_Key = @Entity_Key;");

                #region "GRAVA TODOS OS BATCH" 
                // Replace works on non-overlapping matches, so ",,," first becomes ",NULL,," and
                // needs a second pass to become ",NULL,NULL,"; the loop repeats until no gap is
                // left anywhere in the SQL text.
                while (strQuery.ToString().Contains(",,"))
                {
                    strQuery = strQuery.Replace(",,", ",NULL,");
                }

                #endregion
                // The whole batch runs as one command with every parameter collected above.
                MainConnector.MetaDataSystem.ExecuteNonQuery(strQuery.ToString(), MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, lstParam.ToArray(), false);

                string rLogOn = null;

                #region "Update LogOn"

                SqlParameter[] lstParamx = { new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) }, new SqlParameter("@User_Key", System.Data.SqlDbType.Int) { Value = int.Parse(Default.vUser_Key) } };
                // This stamps the save time again, only while this user is still the page's
                // editing user, and reads it back as ISO style 126 with the "T" replaced by a
                // space. No row is returned, so rLogOn stays null, when the entity is disabled,
                // another user holds the page or the two stamps differ.
                rLogOn = MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format(@"
                {0}
                Declare @DS_Date datetime = GETDATE(); 
                UPDATE [Entity] SET [Page_Job_SavedAt] = @DS_Date,UpdatedAt = @DS_Date WHERE Entity_Key = @Entity_Key and [Page_Job_EditingUser] = @User_Key;
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity (nolock)
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = @Entity_Key AND 
                            Page_Job_SavedAt = UpdatedAt AND [Page_Job_EditingUser] = @User_Key", EvveRo.RENBELIX.DSConstantArea.SQLDATEFORMAT), true, lstParamx);

                if (rLogOn != null)
                {
                    // Both cached stamps take the same text.
                    EvveRo.Default.vEntity_UpdatedAt = EvveRo.Default.vEntity_Job_SavedAt = rLogOn;
                }

                // Every row whose Enabled value unboxes to 1 gets JobScheduleNextStart, including
                // rows skipped above for a blank name.
                for (int iIdx = 0; iIdx < Default.vRefreshSchedule_Name_RefreshSch.Count; iIdx++)
                {
                    if ((int)vRefreshSchedule_Enabled[iIdx] == 1)
                    {
                        RefreshControl.JobScheduleNextStart(Default.vEntity_Key.ToString(), Default.vRefreshSchedule_Job_Key[iIdx].ToString(), 0);
                    }
                }

                StatementStatus = 0;

                // The job lists and statuses are rebuilt after the save, once StatementStatus has
                // been cleared.
                LoadAllJobs();
                RefreshJobStatus();
                ReLoadAll = false;

                // ThisDeviceWork is called only when the data warehouse has no writing device name
                // yet.
                if (String.IsNullOrEmpty(DSC.DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName))
                {
                    DSC.DatabaseObjects.MainConnector.DataWarehouse.ThisDeviceWork();
                }
                #endregion
                return;
            }
            catch (Exception ex)
            {

                // Any failure, from parsing or from SQL, is logged with code 0400S at level 1 and
                // not rethrown; the finally block still runs afterwards.
                Default.DSUtilLog($"[DS ERROR: 0400S] - {ex.Message}",
                    $"{Default.GetExceptionInformation(ex)}",
                    DSConstantArea.ETLExecutableName,
                    1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                return;
            }
            finally
            {
                

                // This runs after success, failure or return. The UPDATE again needs this user as
                // editing user, but the SELECT returns @DS_Date itself, so the cached stamps take
                // the new time even when no row matched, overriding the value read on success.
                if (!String.IsNullOrEmpty(Default.vEntity_Key))
                {
                    SqlParameter[] lstParamx = { new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) }, new SqlParameter("@User_Key", System.Data.SqlDbType.Int) { Value = int.Parse(Default.vUser_Key) } };
                    string rLogOn = MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format(@"
                {0}
                Declare @DS_Date datetime = GETDATE();
                UPDATE [Entity] SET [Page_Job_SavedAt] = @DS_Date,UpdatedAt = @DS_Date WHERE Entity_Key =@Entity_Key and [Page_Job_EditingUser] = @User_Key;
                SELECT Top 1 Replace(convert(char(23), @DS_Date, 126), 'T', ' ') as UpdatedAt", EvveRo.RENBELIX.DSConstantArea.SQLDATEFORMAT), true, lstParamx);

                    if (rLogOn != null)
                    {
                        EvveRo.Default.vEntity_UpdatedAt = EvveRo.Default.vEntity_Job_SavedAt = rLogOn;
                    }
                }

                // The watchdog switched off at the start of the try is turned back on last.
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }

        }
        #endregion Batch Execute
        #region JOB TYPES
        /// <summary>
        /// The four load-type boxes act as one group: checking any one clears the other three,
        /// while unchecking changes nothing, so all four can end up clear.
        /// </summary>
        private void rLTRPC_CheckedChanged(object sender, EventArgs e)
        {
            if (rLTRPC.Checked == true)
            {
                rLTRWC.Checked = false;
                rLTUPD.Checked = false; rLTAPP.Checked = false;
            }
        }

        /// <summary>
        /// This is the same rule seen from the RWC box: checking it clears RPC, UPD and APP.
        /// </summary>
        private void rLTRWC_CheckedChanged(object sender, EventArgs e)
        {
            if (rLTRWC.Checked == true)
            {
                rLTRPC.Checked = false;
                rLTUPD.Checked = false; rLTAPP.Checked = false;
            }
        }

        /// <summary>
        /// This is the same rule seen from the UPD box: checking it clears RPC, RWC and APP.
        /// </summary>
        private void rLTUPD_CheckedChanged(object sender, EventArgs e)
        {
            if (rLTUPD.Checked == true)
            {
                rLTRPC.Checked = false;
                rLTRWC.Checked = false; rLTAPP.Checked = false;
            }
        }

        /// <summary>
        /// This is the same rule seen from the APP box: checking it clears RPC, RWC and UPD.
        /// </summary>
        private void rLTAPP_CheckedChanged(object sender, EventArgs e)
        {
            if (rLTAPP.Checked == true)
            {
                rLTRPC.Checked = false;
                rLTRWC.Checked = false; rLTUPD.Checked = false;
            }
        }
        #endregion
        #region --- Schedule Type ---

        /// <summary>
        /// The handler shows the panel for the chosen frequency and writes its code into the
        /// current batch row: index 0 daily "D", 1 weekly "W", 2 monthly "M", and 3 uses the
        /// monthly panel with "O".
        /// </summary>
        private void Freq_occur_SelectedIndexChanged(object sender, EventArgs e)
        {

            // All three panels are hidden first so that only the chosen one is shown afterwards.
            panelD.Visible = false;
            panelW.Visible = false;
            panelM.Visible = false;

            switch (this.Freq_occur.SelectedIndex)
            {
                case 0:
                    // Only the daily choice shows the interval, repeat and duration controls and
                    // hides label43.
                    panelD.Visible = true;
                    this.label22.Text = "day(s).";
                    if (this.BatchList.RowCount > 0) { vRefreshSchedule_Frequency_Interval[BatchList.CurrentRow.Index] = "D"; }
                    this.label20.Visible = true;
                    this.numericUpDown1.Visible = true;
                    this.label22.Visible = true;
                    this.Repeat_task.Visible = true;
                    this.nRepeat_task.Visible = true;
                    this.lRepeat_task.Visible = true;
                    this.lForduration.Visible = true;
                    this.nForduration.Visible = true;
                    this.lForduration2.Visible = true;
                    this.label43.Visible = false;
                    break;

                case 1:
                    panelW.Visible = true;
                    if (BatchList.RowCount > 0) { this.vRefreshSchedule_Frequency_Interval[BatchList.CurrentRow.Index] = "W"; }
                    break;

                case 2:
                    panelM.Visible = true;
                    if (BatchList.RowCount > 0) { this.vRefreshSchedule_Frequency_Interval[BatchList.CurrentRow.Index] = "M"; }
                    break;

                case 3:
                    panelM.Visible = true;
                    if (BatchList.RowCount > 0) { this.vRefreshSchedule_Frequency_Interval[BatchList.CurrentRow.Index] = "O"; }
                    break;

                default:
                    // Any other index is reset to 2, monthly, and the row's interval is written as
                    // "D". Because the index is now above 0, the block below hides panelD again.
                    this.Freq_occur.SelectedIndex = 2;
                    panelD.Visible = true;
                    if (BatchList.RowCount > 0) { this.vRefreshSchedule_Frequency_Interval[BatchList.CurrentRow.Index] = "D"; }
                    break;
            }

            // Every non-daily choice hides the daily-only interval, repeat and duration controls
            // and shows label43, undoing what case 0 displays.
            if (this.Freq_occur.SelectedIndex > 0)
            {
                panelD.Visible = false;
                this.label43.Visible = true;
                this.label20.Visible = false;
                this.numericUpDown1.Visible = false;
                this.label22.Visible = false;
                this.Repeat_task.Visible = false;
                this.nRepeat_task.Visible = false;
                this.lRepeat_task.Visible = false;
                this.lForduration.Visible = false;
                this.nForduration.Visible = false;
                this.lForduration2.Visible = false;
            }
            // Save_pending is called after every frequency change, whichever branch ran.
            Save_pending();
        }

        /// <summary>
        /// A one-time schedule pins the selector to the daily index, disables both the selector and
        /// the daily panel, and sets the row's type to "O". The handler does not test Checked, so
        /// it runs on any change of this control's check state.
        /// </summary>
        private void ROnly_time_CheckedChanged(object sender, EventArgs e)
        {
            this.Freq_occur.SelectedIndex = 0;
            this.Freq_occur.Enabled = false;
            this.panelD.Enabled = false;
            if (this.BatchList.RowCount > 0) { this.vRefreshSchedule_Frequency_Type[this.BatchList.CurrentRow.Index] = "O"; }
        }

        /// <summary>
        /// This re-enables the selector and the daily panel and sets the row's type to "R"; like
        /// the one-time handler, it does not test Checked.
        /// </summary>
        private void RRecurring_CheckedChanged(object sender, EventArgs e)
        {
            this.Freq_occur.Enabled = true;
            this.panelD.Enabled = true;
            if (this.BatchList.RowCount > 0) { vRefreshSchedule_Frequency_Type[BatchList.CurrentRow.Index] = "R"; }
        }

        /// <summary>
        /// This enables the weekday and week pickers, disables the day-of-month control, and
        /// selects the first entry of either picker that has no selection, so both hold a value.
        /// </summary>
        private void RMonthThe_CheckedChanged(object sender, EventArgs e)
        {
            Cdays.Enabled = true;
            CWeek.Enabled = true;
            Pallday.Enabled = false;
            label27.Enabled = true;

            if (Cdays.SelectedIndex < 0) { Cdays.SelectedIndex = 0; }
            if (CWeek.SelectedIndex < 0) { CWeek.SelectedIndex = 0; }

            // "T" is stored only while this option is the checked one, because the handler also
            // fires when it is cleared; Save_Job later appends the DayC companion to it.
            if (BatchList.RowCount > 0 && RMonthThe.Checked)
            {
                vRefreshSchedule_Frequency_Monthly_Day[BatchList.CurrentRow.Index] = "T";
            }
        }

        private void RMonthDay_CheckedChanged(object sender, EventArgs e)
        {
            Cdays.Enabled = false;
            CWeek.Enabled = false;
            Pallday.Enabled = true;
            label27.Enabled = false;

            // Mirrors the option above: "D" is stored only while day-of-month is the checked
            // choice.
            if (BatchList.RowCount > 0 && RMonthDay.Checked)
            {
                vRefreshSchedule_Frequency_Monthly_Day[BatchList.CurrentRow.Index] = "D";
            }
        }
        #endregion
    }
}
