/*
 * Routes refresh steps to a device and keeps run state in the metadata database. SetDeviceStep and
 * SetParametersScript fill a step's object name, parameters, timeout and target device, falling
 * back to the master device where needed. isObjectHere then reads that device from the same step:
 * a local device returns true, any other gets a request row queued. PingStatement is a
 * timer-driven heartbeat on the statement or AgentProtocol row that also checks for an end-all
 * request, and on one reschedules the job and may exit. JobScheduleNextStart loads the job through
 * PopulateJob and FillJobDic, computes the next run and writes it to Job and AgentProtocol;
 * PingStatement reads the static fields LockStatement_Key, ObjectType, AgentProtocolKey and
 * Job_Key_Active, set elsewhere in this partial class.
 */
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using System.Threading;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        //Não Documentar
        public static void SetDeviceStep(ref DSRefeshsteps Steps)
        {
            // Both locals start empty; every branch below assigns them, and the final guard maps
            // any non-positive key to the master device.
            int DeviceKey = 0;
            string Device = "";
            // Only statement-group step types are looked up through a statement and its data
            // source; every other type goes straight to the master device.
            if (Default.IsStatementGroupType(Steps.ObjectType))
            {
                try
                {
                    // Two chained dictionary lookups: step ObjectID to statement, the statement's
                    // data source key to data source, then that data source's agent device key. A
                    // key missing from either dictionary throws, and the catch sends the step to
                    // the master device.
                    DeviceKey = Default.dicDataSource[Default.dicStatement[Steps.ObjectID].vStatement_DataSource_Key]
                        .vDataSource_AgentDevice_Key;
                    // ObjectName becomes data source name, a dot, then statement name; for example
                    // data source "Sales" and statement "Orders" give "Sales.Orders".
                    Steps.ObjectName = Default.dicDataSource[Default.dicStatement[Steps.ObjectID].vStatement_DataSource_Key].vDataSource_Name +
                                       "." +
                                       Default.dicStatement[Steps.ObjectID].vStatement_Name_Statement;
                    Device = DSUtil.DSWSFullName(DeviceKey);
                    // A key of -1 selects the master device, 0 selects the device the data
                    // warehouse writes through, and any other value is taken as a specific device
                    // whose full name is looked up.
                    if ((DeviceKey == -1))
                    {
                        DeviceKey = DSUtil.MasterDevicePK;
                        Device = DSUtil.MasterDeviceName;
                    }
                    else if ((DeviceKey == 0))
                    {
                        // WritingDevicePK may itself be zero or negative when no writing device is
                        // set; the guard below still turns that into the master device.
                        Device = DataWarehouse.WritingDeviceName;
                        DeviceKey = DataWarehouse.WritingDevicePK;
                    }
                    else
                        Device = DSUtil.DSWSFullName(DeviceKey);
                }
                catch (Exception)
                {
                    // Any exception in the lookups, such as a statement or data source not in the
                    // dictionaries, ends on the master device instead of propagating.
                    DeviceKey = DSUtil.MasterDevicePK;
                    Device = DSUtil.MasterDeviceName;
                }
            }
            else
            {
                DeviceKey = DSUtil.MasterDevicePK;
                Device = DSUtil.MasterDeviceName;
            }
            // Final guard for all branches: for example a writing device key of 0 ends here as
            // MasterDevicePK with its name.
            if ((DeviceKey <= 0))
            {
                DeviceKey = DSUtil.MasterDevicePK;
                Device = DSUtil.MasterDeviceName;
            }
            // Written back through the ref parameter, so the caller's step carries the resolved
            // device; SetParametersScript relies on this for activity steps.
            Steps.Device = Device;
            Steps.DeviceKey = DeviceKey;
        }

        /// <summary>
        /// Heartbeat for the current run. It stamps the locked statement and, when a job is active,
        /// the AgentProtocol row as alive, then checks whether an end of all processes was
        /// requested.
        /// </summary>
        public static void PingStatement()
        {
            // Without an entity or a locked statement the method returns before the timer is
            // touched, so the ping timer keeps its current state.
            if (string.IsNullOrEmpty(Default.vEntity_Key) || LockStatement_Key == 0)
                return;

            try
            {
                // The ping timer is stopped for the duration of the ping so it does not fire again
                // while this round trip is running; the finally block restarts it.
                if (DSTimers.LoadCntrlPingTableClock.Enabled) DSTimers.LoadCntrlPingTableClock.Stop();

                // Stays empty unless the statement branch below fills it; an empty string adds
                // nothing to the job batch further down.
                var sqlRefreshStat = string.Empty;
                var conditionPID = string.Empty;

                // Only a positive lock key on a statement-group type builds the statement update.
                if (LockStatement_Key > 0 && (Default.IsStatementGroupType(ObjectType)))
                {
                    // The CASE expressions claim the row without stealing it: ProcessRunID and
                    // AgentDevice_Key are set only when null, and LastRefreshBg moves only when
                    // the row is unclaimed or already owned by this process run. The WHERE clause
                    // skips rows held by another device.
                    sqlRefreshStat = string.Format(@"-- Ping on Statement key
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)
                                SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or ProcessRunID = {0}
                                                        THEN getdate() ELSE [LastRefreshBg] end,
                                ProcessRunID = CASE WHEN ProcessRunID IS NULL 
                                                        THEN {1} ELSE ProcessRunID end,
                                [AgentDevice_Key] = CASE WHEN [AgentDevice_Key] IS NULL 
                                                        THEN {2} ELSE [AgentDevice_Key] end
                                From [Statement] 
                                    WHERE Statement_key = {3} and
                                            ([AgentDevice_Key] = {4} or  
                                             [AgentDevice_Key] is null);",
                        DSInstanceControl.DSProcessRunID,
                        DSInstanceControl.DSProcessRunID,
                        DSConstantArea.EnvrmDeviceKey,
                        LockStatement_Key,
                        DSConstantArea.EnvrmDeviceKey);
                }

                //Verificando o pid, Não verificar se ele usado
                if (AgentProtocolKey > 0)
                {
                    // The AgentProtocol row is matched by its own key when known, otherwise by
                    // entity and active job; the same condition is used for both the update and
                    // the read below.
                    conditionPID = string.Format("[AgentProtocol_Key] = {0}", AgentProtocolKey);
                }
                else if (!string.IsNullOrEmpty(Job_Key_Active))
                {
                    // int.Parse throws on a non-numeric entity or job key; the catch logs that and
                    // rethrows.
                    conditionPID = string.Format("[Entity_Key] = {0} and [Job_Key] = {1}",
                                  int.Parse(Default.vEntity_Key), int.Parse(Job_Key_Active));
                }

                // With no active job only the statement row is pinged and no end request is
                // checked.
                if (string.IsNullOrEmpty(Job_Key_Active))
                {
                    // atualiza o Statement qdo for SEM Job
                    if (LockStatement_Key > 0)
                        MetaDataSystem.ExecuteNonQuery(sqlRefreshStat,
                            MetaDataSystem.SQLCommandTimeoutSeconds,
                            MetaDataSystem.LogOn,
                            MetaDataSystem.RetryCommand_On);
                }
                else
                {
                    //teste de transferencia da execução
                    var checkReturn = MetaDataSystem.ExecuteScalar(string.Format(@"
                    -- Start of Refresh
                        BEGIN TRANSACTION;
                            {0}
                            UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET [LastRefreshBg] = getdate(),
                                    [ReturnCode] = {1}, 
                                    PID = {2} , 
                                    [Comment] = null
                                From [AgentProtocol] WHERE  {3} and End_This_PID is null
                        COMMIT TRANSACTION;
                        Select COALESCE(End_All_PID,0) from [AgentProtocol] WITH (NOLOCK) 
                        WHERE {4}",
                        sqlRefreshStat,
                        (int)EndStatus.Running,
                        DSConstantArea.EnvrmProcessID,
                        conditionPID,
                        conditionPID));

                    // The batch above stamps Running, this process ID and a cleared comment only
                    // where End_This_PID is null, then returns End_All_PID or 0. A null result
                    // converts to 0, so a missing row counts as no end request.
                    if (Convert.ToInt64(checkReturn) > 0)
                    {
                        // The job's next start is recalculated before aborting, so the schedule
                        // stays current after the forced stop; JobScheduleNextStart also clears
                        // End_All_PID.
                        RefreshControl.JobScheduleNextStart(Default.vEntity_Key,
                            RefreshControl.Job_Key_Active);

                        Default.DSUtilLog("Operation Aborted By User (Agent)!", "_",
                                            DSConstantArea.ETLExecutableName,
                                            (int)RefreshProtocol.Command_Check_Status,
                                            true);
                        // The process ends only without an interactive interface. With one, the
                        // method returns normally and the caller carries on. Before it ends, as
                        // after the monitor's Yes, the run's running object row ends aborted (the
                        // second close gives it its end time) and CheckSocketProcessEnd (End Job
                        // flagged the run's request) drops the _Temp receiver and exits.
                        if (!DSConstantArea.IsActiveInterface)
                        {
                            Default.cancelToken.Cancel();
                            DSSocket.CloseObjectControl();
                            DSSocket.CloseObjectControl("", "");
                            DSSocket.CheckSocketProcessEnd(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);
                            Default.ETLExit(0, 48);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with its own error code and then rethrows, so the caller sees the failure
                // while the finally block still restarts the timer.
                Default.DSUtilLog(
                                string.Format(" [DS ERROR : 8591,{0} ] {1}", DSToolkitBase.LineNumber(9127), ex.Message),
                                ex.Message, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on,
                                DSConstantArea.ComandLineAtive);

                throw;
            }
            finally
            {
                // Runs after success, after a rethrown error, and on the end-request path when the
                // process keeps running with an interactive interface.
                DSTimers.LoadPingTableON();
            }
        }


        #region Next

        /// <summary>
        /// UPDATE Next Start when, new run-time are hour 11
        /// this function serve to recalculate the next schedule time and send to database
        /// Ela pega a data hora atual menos a data de inicio, desending a menor possivel
        /// BNDTSEntity_Key,BNDTS_Job_ID,BNDTS_JobNextStart -> Parametros
        /// BNDTS...,
        /// No Services Deixar somente 1 para poder rodar esta function dentro do services...
        /// StatusCode variable add so that can be used in the second class
        /// </summary>
        public static void JobScheduleNextStart(string BNDTSEntity_Key, string BNDTS_Job_ID, int StatusCode = 0)
        {
            // Verify if Device is already setted, 
            if (DSUtil.NoMasterSelected)
            {
                // The Status Abort need to be passed, to get the right set...
                DSUtil.DSSetMasterAgentKeyAndName(DSConstantArea.IsActiveInterface && Default.vEntity_LocalExecution);
                // The writing device is pointed at the chosen master, so SetDeviceStep's zero-key
                // case resolves to the same device afterwards.
                DataWarehouse.WritingDevicePK = DSUtil.MasterDevicePK;
                DataWarehouse.WritingDeviceName = DSUtil.MasterDeviceName;
                // If selecting a master still leaves none, the failure is logged and nothing is
                // written to Job or AgentProtocol.
                if (DSUtil.NoMasterSelected)
                {
                    Default.DSUtilLog("             Failed Schedule Job " +
                                      BNDTS_Job_ID + " in Entity (" + BNDTSEntity_Key +
                                      "). Undetermined server, Check the Device suitable for this entity", "",
                                      DSConstantArea.ETLExecutableName, (int)RefreshProtocol.Command_Check_Status,
                                      true, DSLog.bDebug_on);
                    return;
                }
            }

            try
            {
                // Convert.ToInt32 throws on non-numeric keys; that and any later failure land in
                // the catch at the end and are logged, not rethrown.
                var dSJob = RefreshControl.PopulateJob(Convert.ToInt32(BNDTSEntity_Key),
                    Convert.ToInt32(BNDTS_Job_ID));
                string BNDTSFrequency_Interval = dSJob.FrequencyInterval; // ok
                // FrequencyRepeatEvery is already filled by int.Parse in FillJobDic; the string
                // round trip here yields the same number.
                var BNDTSFrequency_Repeat_Every = int.Parse(dSJob.FrequencyRepeatEvery.ToString()); // ok
                var BNDTSFrequency_Daily = dSJob.FrequencyDaily;  // is ok
                var BNDTSFrequency_Weekly = dSJob.FrequencyWeekly; // is ok
                var BNDTSFrequency_Monthly = dSJob.FrequencyMonthly;  // is ok         
                //
                var BNDTSFrequency_Recur_Every = int.Parse(dSJob.FrequencyRecurEvery.ToString()); // ok
                var BNDTSFrequency_Duration = int.Parse(dSJob.FrequencyDuration.ToString()); // ok                       
                //Start is input the actual date
                DateTime StartAt;
                DateTime Time_Now;

                var lastMachine = DSUtil.MasterDevicePK;
                var lastMachineName = DSUtil.MasterDeviceName;

                // StartAt comes from the query's start_at: the configured begin date and time when
                // that date is still ahead, otherwise today at the configured begin time, or the
                // current server time when no begin date is set.
                StartAt = DateTime.Parse(dSJob.StartAt.ToString());
                Time_Now = DateTime.Parse(dSJob.Time_Now.ToString());

                // A job with scheduling or the job itself disabled is loaded but nothing is
                // written for it.
                if (dSJob.EnableSchedule == 0 || dSJob.Enabled == 0)
                    return;

                // Time_Now is never earlier than StartAt; for example a start at 10:00 today with
                // the server at 08:30 gives 10:00, while 11:00 stays 11:00.
                Time_Now = (Time_Now > StartAt) ? Time_Now : StartAt;
                // If CalculeNextRun returns null, reading .Value when the parameter is built
                // throws InvalidOperationException, which the catch logs.
                DateTime? Next_DateTimeStart = StartAt;
                // CalculeNextRun -> BNDTS... also when the start is still ahead today: it may not be a run day
                    Next_DateTimeStart =
                        DSCalcNextRun.CalculeNextRun(
                            MetaDataSystem.ConnectionStrings,
                            BNDTSFrequency_Interval,
                            BNDTSFrequency_Repeat_Every,
                            BNDTSFrequency_Daily,
                            BNDTSFrequency_Weekly,
                            BNDTSFrequency_Monthly,
                            BNDTSFrequency_Recur_Every,
                            BNDTSFrequency_Duration,
                            StartAt, Time_Now);

                // Computando para Job controlaso pelo Service (Job Controle 02) Start Bg...
                // Por problema de historico (NextDateTimeStart) = Job 01, StartNext = Agent Device

                string strSQL =
                    string.Format(
                        @"
                DECLARE @DSEntity_Key int =  {0},
                     @DSJob_Key  int = {1},
                     @DSAgentDevice_Key int = {2},
                     @AGStatus int = {3},
                     @AGDeviceName NCHAR(200) = @DeviceName,
                     @WNextDateTimeStart DATETIME = getdate(),
                     @DSGETDATE DATETIME = getdate();

                Update [Job] SET NextDateTimeStart = 
                            CASE 
								WHEN CAST(GETDATE() AS DATE) < Isnull([Frequency_BgDate],CAST(GETDATE() AS DATE)) THEN CONVERT(DATETIME, CAST(Frequency_BgDate AS VARCHAR) + ' ' + CAST(Frequency_BgTime AS VARCHAR))
								ELSE @NextDateTimeStart
                            END , UpdatedAt = @DSGETDATE, DeviceName = @AGDeviceName WHERE Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key;

                         SET @AGStatus = {4};

                        SELECT @WNextDateTimeStart = NextDateTimeStart  FROM [Job] WITH(NOLOCK)  WHERE Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key;

                         --AgentProtocol, Only jobs controlled by the agent(DS_Agent = 1)

                         If Exists(select 1 from[AgentProtocol] WITH(NOLOCK) where Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key and RequestCode = 2 )
                            UPDATE [AgentProtocol] SET NextRun_DT = @WNextDateTimeStart, ReceivedAt_DT = @DSGETDATE, End_All_PID = null, DeviceName = @AGDeviceName,
                                     Status = @AGStatus, AgentDevice_Key = @DSAgentDevice_Key, UpdatedAt = @DSGETDATE
                                     Where Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key and RequestCode = {5}
                         else
                            INSERT INTO [AgentProtocol]
                                   ([Entity_Key], [Job_Key], [EntityID], [NextRun_DT], [ReceivedAt_DT], [LastRun_DT], [RequestCode], [RequestCommand],
                                   [DeviceName], AgentDevice_Key, [Status], [Enabled], [User_Key], UpdatedAt)
                            SELECT [Entity_Key],[Job_Key],[EntityID],NextDateTimeStart,@DSGETDATE,[NowDateTimeUpdate],{6},@RequestCommand, 
                                   @AGDeviceName,@DSAgentDevice_Key,@AGStatus,[Enabled],@User_Key,@DSGETDATE
                                   FROM [Job] WITH(NOLOCK) WHERE Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key and Status = {7};",
                        Convert.ToInt32(BNDTSEntity_Key),
                        Convert.ToInt32(BNDTS_Job_ID),
                        lastMachine,
                        StatusCode,
                        StatusCode,
                        (int)RefreshProtocol.Agent_Acess,
                        (int)RefreshProtocol.Agent_Acess,
                        (int)EndStatus.End);

                // The batch combines format placeholders with these named parameters. While today
                // is before Frequency_BgDate, NextDateTimeStart keeps the configured begin date
                // and time, otherwise it takes @NextDateTimeStart. The stored value is then copied
                // into AgentProtocol: an existing row for the job is updated with End_All_PID
                // reset to null, which clears an end request PingStatement would otherwise see, or
                // a new row is inserted from the Job row with Status End. RequestCommand has the
                // form "-e", EntityID, "-j", job key; EntityID E1 and job 7 give "-e E1 -j 7".
                SqlParameter[] parameters =
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(BNDTSEntity_Key)},
                    new SqlParameter("@Job_Key", SqlDbType.Int) {Value = BNDTS_Job_ID},
                    new SqlParameter("@NextDateTimeStart", SqlDbType.DateTime)
                    {
                        Value = Next_DateTimeStart.Value.ToString("yyyy-MM-dd HH:mm:ss")
                    },
                    new SqlParameter("@RequestCommand", SqlDbType.NChar, 200)
                    {
                        Value = "-e " + Default.vEntity_EntityID.ToString().Trim() + " -j " + BNDTS_Job_ID
                    },
                    new SqlParameter("@DeviceName", SqlDbType.NChar, 200) {Value = lastMachineName ?? string.Empty},
                    new SqlParameter("@User_Key", SqlDbType.NVarChar, 200)
                    {
                        Value = string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key
                    }
                };


                // Executando a query 
                MetaDataSystem.ExecuteNonQuery(strSQL, MetaDataSystem.SQLCommandTimeoutSeconds,
                                                                MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parameters);
                // Reads back what was stored, for the log only, in style 126 with the T replaced
                // by a space; a null NextRun_DT logs the current server time. The keys pass
                // through Convert.ToInt32, so only integers are concatenated into the text.
                string LogBngTime = MetaDataSystem.ExecuteScalar_Obj("SELECT Replace(convert(char(23), COALESCE(NextRun_DT, Getdate()), 126), 'T', ' ') from [AgentProtocol] WITH (NOLOCK) where Entity_Key = " + Convert.ToInt32(BNDTSEntity_Key) + " and Job_Key = " + Convert.ToInt32(BNDTS_Job_ID) + " ;", 0, null).ToString().Trim();
                // This function normaly work only to pelvotor-services...
                Default.DSUtilLog(
                    $"             Job {BNDTS_Job_ID} execution schedule, next start will be as {LogBngTime} in {lastMachineName}(key:{lastMachine})",
                    "_",
                    DSConstantArea.ETLExecutableName,
                    (int)EndStatus.Skip,
                    true,
                    DSLog.bDebug_on);
            }
            catch (Exception e)
            {
                // Any failure after the master check is logged at abort level and swallowed, so a
                // caller such as PingStatement carries on with its abort handling.
                Default.DSUtilLog("             JobScheduleNextStart - Job " +
                                  BNDTS_Job_ID + " failed in Entity (" +
                                  BNDTSEntity_Key + "). ", e.Message,
                                  DSConstantArea.ETLExecutableName,
                                  (int)EndStatus.Abort, true, DSLog.bDebug_on);
            }
        }

        #endregion

        /// <summary>
        /// Reads one job row restricted to Status End. The COALESCE defaults give FillJobDic blanks
        /// or zeros instead of NULLs, and start_at is computed in SQL from the begin date and time
        /// against the server clock, so StartAt and Time_Now share one clock.
        /// </summary>
        public static DSJob PopulateJob(int entityKey, int jobKey)
        {
            return MetadataSystemBase.ExecReader<DSJob>(
                string.Format(
                    @"SELECT Job_Key, Entity_Key, AgentDevice_Key, DeviceName
                        ,COALESCE([Frequency_Interval],'') as Frequency_Interval
                        ,COALESCE([Frequency_Duration],0) as Frequency_Duration
                        ,COALESCE([Frequency_BgDate],'') as Frequency_BgDate
                        ,COALESCE([Frequency_BgTime],'') as Frequency_BgTime
                        ,COALESCE([Frequency_Repeat_Every],'') as Frequency_Repeat_Every
                        ,COALESCE([Frequency_Recur_Every],'') as Frequency_Recur_Every
                        ,COALESCE([Frequency_Daily],'') as Frequency_Daily
                        ,COALESCE([Frequency_Weekly],'') as Frequency_Weekly
                        ,COALESCE([Frequency_Monthly],'') as Frequency_Monthly
                        ,start_at = 
						CASE 
							WHEN Frequency_BgDate IS NULL THEN GETDATE()
							WHEN CAST(GETDATE() AS DATE) < Frequency_BgDate THEN CONVERT(DATETIME, CAST(Frequency_BgDate AS VARCHAR) + ' ' + CAST(Frequency_BgTime AS VARCHAR))
						ELSE CONVERT(DATETIME, CAST(CAST(GETDATE() AS DATE) AS VARCHAR) + ' ' + CAST(Frequency_BgTime AS VARCHAR))
						END, GETDATE() as Time_Now, COALESCE([EnableSchedule],0) as [EnableSchedule] ,COALESCE([Enabled],0) as [Enabled] 
                    FROM [Job] WITH (NOLOCK) 
                               Where Entity_Key = {0} and Job_Key = {1} and Status = {2}",
                    entityKey, jobKey, (int)EndStatus.End),
                    MetaDataSystem.ConnectionStrings,
                    FillJobDic,
                    null);
        }
        /// <summary>
        /// Maps the current reader row into a new DSJob. A parse failure is logged and the partly
        /// filled object is still returned: a non-numeric Frequency_Recur_Every, for example,
        /// leaves that field and every field after it unassigned.
        /// </summary>
        private static object FillJobDic(IDataReader Load_Job)
        {
            DSJob dSJob = new DSJob();
            try
            {
                var currentJobKey = int.Parse(Load_Job["Job_Key"].ToString());
                var currentEntityKay = int.Parse(Load_Job["Entity_Key"].ToString());
                dSJob.JobKey = currentJobKey;
                dSJob.Entitykey = currentEntityKay;
                dSJob.AgentKey = Load_Job["AgentDevice_Key"].ToString();
                dSJob.DeviceName = Load_Job["DeviceName"].ToString();
                dSJob.FrequencyInterval = Load_Job["Frequency_Interval"].ToString();
                dSJob.FrequencyBgDate = Load_Job["Frequency_BgDate"].ToString();
                dSJob.FrequencyBgTime = Load_Job["Frequency_BgTime"].ToString();
                dSJob.FrequencyRepeatEvery = int.Parse(Load_Job["Frequency_Repeat_Every"].ToString());
                dSJob.FrequencyRecurEvery = int.Parse(Load_Job["Frequency_Recur_Every"].ToString());
                dSJob.FrequencyDaily = Load_Job["Frequency_Daily"].ToString();
                dSJob.FrequencyWeekly = Load_Job["Frequency_Weekly"].ToString();
                dSJob.FrequencyMonthly = Load_Job["Frequency_Monthly"].ToString();
                dSJob.FrequencyDuration = int.Parse(Load_Job["Frequency_Duration"].ToString());
                // The reader's DateTime becomes text and is parsed back with the same current
                // culture, so the value round-trips.
                dSJob.StartAt = DateTime.Parse(Load_Job["start_at"].ToString());
                dSJob.Time_Now = DateTime.Parse(Load_Job["Time_Now"].ToString());
                dSJob.EnableSchedule = int.Parse(Load_Job["EnableSchedule"].ToString());
                dSJob.Enabled = int.Parse(Load_Job["Enabled"].ToString());
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(
                                string.Format(" [DS ERROR : {0} ] FillJobDic - Critical Error.", 
                                DSToolkitBase.LineNumber(9283)),
                                ex.Message, DSConstantArea.ETLExecutableName, 
                                (int)RefreshProtocol.Command_Check_Status,
                                false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive,true);
            }

            return dSJob;
        }


        /// <summary>
        /// Fills script name, parameters and timeout for non-activity steps from the Script table,
        /// and for activity steps takes the device and object name from SetDeviceStep. The step's
        /// values are copied into locals first, so a failed query leaves the final writes restoring
        /// the originals.
        /// </summary>
        public static void SetParametersScript(ref DSRefeshsteps Steps)
        {
            var DeviceKey = Steps.DeviceKey;
            var Device = Steps.Device;
            var Obj_Parameter = Steps.Obj_Parameter;
            var ObjectName = Steps.ObjectName;
            var timeout = Steps.timeout;

            // Every type other than Activity is treated as a script with a row in Script.
            if (Steps.ObjectType != (int)RefreshStepObjectType.Activity)
            {
                try
                {
                    // Script key and type are formatted in as numbers; the entity key goes in as a
                    // parameter.
                    var strSQL = string.Format(@"
                                SELECT [ScriptName], [SPParameters],COALESCE([Timeout],0) as [Timeout]  FROM [Script]  
                                    WHERE Entity_Key = @Entity_Key AND 
                                          [Script_Key] = {0} AND 
                                          [Type] = {1}",
                        Steps.ObjectID,
                        Steps.ObjectType);

                    using (SqlConnection CONN = new SqlConnection(MetaDataSystem.ConnectionStrings))
                    {
                        CONN.Open();
                        SqlCommand COMM = new SqlCommand(strSQL, CONN);
                        // A null entity key becomes DBNull, which matches no rows, so the incoming
                        // values are kept.
                        COMM.Parameters.AddWithValue("@Entity_Key", (object)Default.vEntity_Key ?? DBNull.Value);

                        SqlDataReader READER = COMM.ExecuteReader();
                        // When several rows match, the last one read wins; with none, the incoming
                        // values stay.
                        while (READER.Read())
                        {
                            Obj_Parameter = READER["SPParameters"].ToString().Trim();
                            ObjectName = READER["ScriptName"].ToString().Trim();
                            // A non-numeric timeout jumps to the outer catch after name and
                            // parameters were already read, so those reach the step while the
                            // timeout and the device override are skipped.
                            timeout = int.Parse(READER["Timeout"].ToString().Trim());
                        }
                    }
                    // Collecting DSService key for Activity...
                    if ((Steps.ObjectType != (int) RefreshStepObjectType.Parsec) &&
                        Default.vEntity_AnalyticsSettings_Tableau > (int) AnalyticsApp.PelvoTorOption)
                    {
                        try
                        {
                            // Applies to non-Parsec steps whose analytics setting is above
                            // PelvoTorOption: the device key is taken from the "webapi" public key
                            // entry and paired with a fixed device name.
                            DeviceKey = int.Parse(Default.dicPubKey["webapi"].PublicKey);
                            Device = "Pelvotor";
                        }
                        catch (Exception)
                        {
                            // A missing entry or non-numeric key leaves key 0; unlike
                            // SetDeviceStep there is no master fallback here, and isObjectHere
                            // receives 0 as is.
                            DeviceKey = 0;
                            Device = "Pelvotor";
                        }
                    }
                    Steps.ObjectName = ObjectName;
                    Steps.timeout = timeout;
                }
                catch (Exception)
                {
                    //don't has Obj_Parameter...
                }
            }
            else
            {
                // SetDeviceStep also rewrites ObjectName, so the locals are refreshed to keep the
                // final writes from restoring stale values.
                SetDeviceStep(ref Steps);
                DeviceKey = Steps.DeviceKey;
                Device = Steps.Device;
                ObjectName = Steps.ObjectName;
            }

            // All four fields are written on every path; timeout is updated only inside the
            // successful script branch.
            Steps.ObjectName = ObjectName;
            Steps.Obj_Parameter = Obj_Parameter;
            Steps.Device = Device;
            Steps.DeviceKey = DeviceKey;
        }


        /// <summary>
        /// Returns true when the step's device is this machine. Otherwise it queues a request for
        /// the target device and returns false, telling the caller the step runs elsewhere. Steps
        /// is read but not changed.
        /// </summary>
        public static bool isObjectHere(ref DSRefeshsteps Steps)
        {
            var Device = Steps.Device;
            var DeviceKey = Steps.DeviceKey;
            if (Default.IsDeviceHere(DeviceKey, true))
                return true;

            // interface must test this after 

            var sR = string.Format("-fi {0} -lo {1}.{2}",
                DSInstanceControl.RunIDInstance_Old.Trim(), (int)Steps.ObjectType, Steps.ObjectID);

            // With forced local log writing, the marker gets a prefix holding the device key and a
            // trace number. The same marker feeds both @RequestFind and @RequestCommand, so the
            // existence check still matches it.
            if (DSLog.bForceWriteLocalFile)
                sR = string.Format(" -dk {0} R{1} {2}", DeviceKey, DSToolkitBase.LineNumber(9364), sR);


            // Example: ObjectType 3, ObjectID 42 and run id R1 give the marker "-fi R1 -lo 3.42".
            // RequestCommand is then "-e " plus EntityID, a space and that marker.
            var ClockSQLStatement = string.Format(@"
                
                IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and 
                        [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @RequestFind and Status = @Status) 
                INSERT INTO [AgentProtocol]
				                ([Entity_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],
                                    [DeviceName],[AgentDevice_Key],[Status],[Enabled],RefreshRunID,ProcessRunID,[User_Key]) values
				                (@Entity_Key,@EntityID,Getdate(),Getdate(),@RequestCode,@RequestCommand,
                                    @DeviceName,@AgentDevice_Key,@Status,@Enabled,@RefreshRunID,@ProcessRunID,@User_Key ); 
				{0}        
                WHILE (1 = 1)
                BEGIN
   	                Delete TOP({1}) FROM [DealingProtocol] WITH (ROWLOCK) where [RequestCode] = @RequestCode and [Entity_Key] = @Entity_Key and [RequestCommand] like @RequestFind;
                    IF @@ROWCOUNT = 0
                      BREAK;
                END
				{2}		
                INSERT INTO [DealingProtocol]
				                 ([Entity_Key], [EntityID], DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values
				                 (@Entity_Key,@EntityID,NULL, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand,{3}, @DeviceName,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);",
                DSConstantArea.EndBatchBlocks,
                SQLBlockSize1K,
                DSConstantArea.EndBatchBlocks,
                DeviceKey);

            // The batch inserts an AgentProtocol row only if none already holds this request code,
            // device and Null status with a command containing the marker, so repeated calls for
            // the same step and run add no duplicates. It then deletes matching DealingProtocol
            // rows in chunks of SQLBlockSize1K until a pass removes none, and inserts one fresh
            // row.
            SqlParameter[] parameters =
            {
                new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(Default.vEntity_Key)},
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value = Default.vEntity_EntityID},
                new SqlParameter("@AgentDevice_Key", SqlDbType.Int) {Value = DeviceKey},
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) {Value = DSConstantArea.EnvrmFullNam},
                new SqlParameter("@DeviceName", SqlDbType.NVarChar, 200) {Value = Device},
                new SqlParameter("@PID", SqlDbType.Int) {Value = DSConstantArea.EnvrmProcessID},
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200)
                {
                    Value = DSInstanceControl.RunIDInstance_Old
                },
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                new SqlParameter("@RequestCode", SqlDbType.Int) {Value = (int) RefreshProtocol.OpenLoadEntity},
                new SqlParameter("@Return", SqlDbType.NVarChar, 200)
                {
                    Value = string.Format("-lo {0}.{1}", (int) Steps.ObjectType, Steps.ObjectID)
                },
                new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) {Value = "%" + sR + "%"},
                new SqlParameter("@Enabled", SqlDbType.Int) {Value = 1},
                new SqlParameter("@Status", SqlDbType.Int) {Value = (int) EndStatus.Null},
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar) {Value = "-e " + Default.vEntity_EntityID + " " + sR.TrimStart()},
                new SqlParameter("@User_Key", SqlDbType.NVarChar, 200)
                {
                    Value = string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key
                }
            };

            // No catch here: a failing batch propagates to the caller and the function neither
            // logs nor returns.
            MetaDataSystem.ExecuteNonQuery(ClockSQLStatement,
                MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn,
                MetaDataSystem.RetryCommand_On, parameters);


            // The log records this device and the target, with the request command as the detail
            // text.
            Default.DSUtilLog(
                string.Format("Transferring execution control Device {0}({1}) to {2}({3})", DSConstantArea.EnvrmFullNam,
                DSConstantArea.EnvrmDeviceKey, Device, DeviceKey),
                "-e " + Default.vEntity_EntityID + sR,
                DSConstantArea.ETLExecutableName, (int)RefreshProtocol.Command_Ping_Protocol, true, DSLog.bDebug_on);

            // False means control was handed to another device; the request rows are already
            // written by this point.
            return false;
        }
    }
}
