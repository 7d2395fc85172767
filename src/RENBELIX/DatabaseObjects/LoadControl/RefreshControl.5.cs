/*
 * Works out which device runs each refresh step, keeps a running refresh's rows in the metadata
 * database marked as alive, plans a job's next start, and hands steps to other devices through the
 * protocol tables. SetDeviceStep and SetParametersScript fill the Device, DeviceKey, ObjectName
 * and Obj_Parameter fields of a step passed by ref, and SetParametersScript calls SetDeviceStep
 * for object type 1. isObjectHere reads those device fields to decide whether to run locally or to
 * queue a request for another device. PingStatement uses the shared static LockStatement_Key,
 * AgentProtocolKey and Job_Key_Active values. When the agent row reports an end request, it calls
 * JobScheduleNextStart before it may exit the process.
 */
using System;
using System.Data;
using ds.tools.lib;
using Microsoft.Data.SqlClient;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Mapping the Database ID for 'Device type(1 - ETL-DotNet, 2 - CSharp, 4 - Tableau Dashboard, 8 - Tableau Workbook, 16 - Tableau Database, 32 - Tableau Detail, 64 - Agent Device, 128 - Tableau Datasource, 256 - Slack Detail, 512 - BI/DashBoard Output, 1024 - PelvoTor Database, 2048 - Tableau Extract, 4096 - Host Server, 8192 - RPort Connector)'
        /// </summary>
        /// <param name="Steps"></param>
        public static void SetDeviceStep(ref DSC.Model.DSRefeshsteps Steps)
        {
            // Stays 0 only until a branch below assigns it; object types other than 1 go straight
            // to the master device.
            int Device_Key = 0;
            string DeviceName = "";
            // Only type 1 steps resolve their device by chaining statement, then data source, then
            // the agent device key of that data source.
            if (Steps.ObjectType == 1)
            {
                try
                {
                    // A statement or data source key missing from the dictionaries throws here,
                    // and the catch below falls back to the master device.
                    Device_Key = Default.dicDataSource[Default.dicStatement[Steps.ObjectID].vStatement_DataSource_Key].vDataSource_AgentDevice_Key;
                    // The step name becomes the data source name and the statement name joined by
                    // a dot, set before any device fallback, so it survives the -1 and 0 cases.
                    Steps.ObjectName = Default.dicDataSource[Default.dicStatement[Steps.ObjectID].vStatement_DataSource_Key].vDataSource_Name + "." + Default.dicStatement[Steps.ObjectID].vStatement_Name_Statement;
                    DeviceName = DSUtil.DSAgentFullName(Device_Key);

                    // Key -1 selects the master device and key 0 selects the data warehouse's
                    // writing device; any other key keeps the agent name looked up above.
                    if (Device_Key == -1)
                    {
                        Device_Key = DSUtil.MasterDevicePK;
                        DeviceName = DSUtil.MasterDeviceName;
                    }
                    else if (Device_Key == 0)
                    {
                        // The writing device key may itself be zero or negative, in which case the
                        // guard at the end still replaces it with the master.
                        DeviceName = MainConnector.DataWarehouse.WritingDeviceName;
                        Device_Key = MainConnector.DataWarehouse.WritingDevicePK;
                    }
                    else
                        DeviceName = DSUtil.DSAgentFullName(Device_Key);
                }
                catch (Exception)
                {
                    // Any exception in the lookup, including one thrown by DSAgentFullName, ends
                    // with the master device rather than propagating.
                    Device_Key = DSUtil.MasterDevicePK;
                    DeviceName = DSUtil.MasterDeviceName;
                }
            }
            else
            {
                Device_Key = DSUtil.MasterDevicePK;
                DeviceName = DSUtil.MasterDeviceName;
            }
            // Final guard so no step is left with a non-positive key: a data source agent key of
            // -5, for example, passes the else branch above and is replaced with the master key
            // and name here.
            if (Device_Key <= 0)
            {
                Device_Key = DSUtil.MasterDevicePK;
                DeviceName = DSUtil.MasterDeviceName;
            }
            // Only the device fields are written here; ObjectName was changed only on the
            // successful type 1 path.
            Steps.Device = DeviceName;
            Steps.DeviceKey = Device_Key;
        }

        /// <summary>
        /// Update the LastRefreshBg in the Statement table locked in the refresh execution. 
        /// </summary>
        public static void PingStatement()
        {
            // With no active entity there is nothing to ping, and the timer is neither stopped nor
            // restarted.
            if (string.IsNullOrEmpty(Default.vEntity_Key))
                return;
            try
            {
                // The ping timer is stopped while this ping runs; the finally block calls
                // LoadPingTableON on every exit, including the early returns and a rethrown
                // exception.
                DSTimers.LoadCntrlPingTableClock.Stop();
                //Ping on table Statement
                string SqlUpd = string.Empty;
                //Ping on AgentProtocol
                string WFilter = string.Empty;

                // The CASE leaves LastRefreshBg unchanged when another process run ID holds the
                // row, so only unowned rows or rows of this run get a new timestamp.
                if (LockStatement_Key > 0)
                {
                    SqlUpd = string.Format(@"-- Ping on Statement key
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)
                                SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or ProcessRunID = {0}
                                THEN getdate() ELSE [LastRefreshBg] end
                                From [Statement] WHERE Statement_key = {1};", DSInstanceControl.DSProcessRunID, LockStatement_Key);
                }
                // The entity and job filter is only reached with a non-empty Job_Key_Active,
                // because the branches below return before it is used otherwise.
                if (AgentProtocolKey > 0)
                {
                    WFilter = string.Format("[AgentProtocol_Key] = {0}", AgentProtocolKey);
                }
                else
                    WFilter = "[Entity_Key] = " + Default.vEntity_Key + " and [Job_Key] = " + Job_Key_Active;


                // With no active job and a locked statement, only the Statement row is pinged,
                // even if AgentProtocolKey is set; with no job and no protocol key, nothing is
                // sent.
                if (string.IsNullOrEmpty(Job_Key_Active) && LockStatement_Key > 0)
                {
                    MainConnector.MetaDataSystem.ExecuteNonQuery(SqlUpd, DSConstantArea.DefaultCommandTimeout, true, true, null, false);
                    return;
                }
                else if (string.IsNullOrEmpty(Job_Key_Active) && AgentProtocolKey <= 0)
                {
                    return;
                }
                else if (MainConnector.MetaDataSystem.ExecuteScalar(
                    string.Format(@"
                    -- Start of Refresh
                        BEGIN TRANSACTION;
                            {0}
                            UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [LastRefreshBg] = getdate(),[ReturnCode] = {1}, PID = {2} , [Comment] = null
                                From [AgentProtocol] WHERE  {3} and End_This_PID is null
                        COMMIT TRANSACTION;
                        Select COALESCE(End_All_PID,0) from [AgentProtocol] WITH (NOLOCK) 
                        WHERE {4}", SqlUpd, 1, DSConstantArea.EnvrmProcessID, WFilter, WFilter), null) > 0)
                {
                    // On abort the job is rescheduled before logging, and the process exits only
                    // when no UI is active.
                    JobScheduleNextStart(Default.vEntity_Key.ToString(), Job_Key_Active.ToString());
                    Default.DSUtilLog("Operation Aborted By User (Agent)!", "_", Default.gAppCnstETLProdNam, 1, ds_messagebox: false, DSMessageBox: false, DSTimeSpan: true);
                    if (!DSConstantArea.UIAtive)
                    {
                        Default.ETLExit();
                    }
                }
            }
            catch (Exception)
            {
                // The rethrow keeps the original exception, and the finally block still restarts
                // the ping timer.
                throw;
            }
            finally
            {
                DSTimers.LoadPingTableON();
            }
        }


        /// <summary>
        /// Calculate the new start time in the Job table and plan it with the Agent_Protocol table.
        /// </summary>
        /// <param name="BNDTSEntity_Key"></param>
        /// <param name="BNDTS_Job_ID"></param>
        /// <param name="StatusCode"></param>
        public static void JobScheduleNextStart(string BNDTSEntity_Key, string BNDTS_Job_ID, int StatusCode = 0)
        {
            // A master device is chosen on demand; if none can be determined, the job is logged as
            // not scheduled and the tables are left untouched.
            if (DSUtil.NoMasterSelected)
            {
                DSUtil.DSSetMasterAgentKeyAndName(Default.DSADMMODE && Default.vEntity_LocalExecution);
                if (DSUtil.NoMasterSelected)
                {
                    Default.DSUtilLog("             Failed Schedule Job " + BNDTS_Job_ID + " in Entity (" + BNDTSEntity_Key + "). Undetermined server, Check the Device suitable for this entity", "", Default.gAppCnstETLProdNam, 1, ds_messagebox: true, DSLog.bDebug_on);
                    return;
                }
            }
            try
            {
                // Convert.ToInt32 throws on non-numeric keys; the catch at the end logs the
                // failure instead of propagating it.
                DSC.DatabaseObjects.Model.DSJob BNDTSEntity_Job = Default.PopulateJob(Convert.ToInt32(BNDTSEntity_Key), Convert.ToInt32(BNDTS_Job_ID));
                string FrequencyInterval = BNDTSEntity_Job.FrequencyInterval;
                int FrequencyRepeatEvery = int.Parse(BNDTSEntity_Job.FrequencyRepeatEvery.ToString());
                string FrequencyDaily = BNDTSEntity_Job.FrequencyDaily;
                string FrequencyWeekly = BNDTSEntity_Job.FrequencyWeekly;
                string FrequencyMonthly = BNDTSEntity_Job.FrequencyMonthly;
                int FrequencyRecurEvery = int.Parse(BNDTSEntity_Job.FrequencyRecurEvery.ToString());
                int FrequencyDuration = int.Parse(BNDTSEntity_Job.FrequencyDuration.ToString());
                DateTime StartAt = DateTime.Parse(BNDTSEntity_Job.StartAt.ToString());
                DateTime Time_Now = DateTime.Parse(BNDTSEntity_Job.Time_Now.ToString());
                int Device_Key = DSUtil.MasterDevicePK;
                string Device_Name = DSUtil.MasterDeviceName; ;
                // A job with scheduling or the job itself disabled returns silently, so neither
                // the tables nor the schedule log line are written.
                if (BNDTSEntity_Job.EnableSchedule == 0 || BNDTSEntity_Job.Enabled == 0)
                {
                    return;
                }

                // Time_Now is clamped to no earlier than StartAt. With StartAt 10:00 and Time_Now
                // 08:00, it becomes 10:00 and the next start stays 10:00. With Time_Now 12:00,
                // CalculeNextRun derives the next start from the frequency fields.
                Time_Now = Time_Now > StartAt ? Time_Now : StartAt;
                DateTime? NextDateTimeStart = StartAt;

                if (Time_Now > StartAt)
                {
                    NextDateTimeStart = DSCalcNextRun.CalculeNextRun(MainConnector.MetaDataSystem.ConnectionStrings, FrequencyInterval, FrequencyRepeatEvery, FrequencyDaily, FrequencyWeekly, FrequencyMonthly, FrequencyRecurEvery, FrequencyDuration, StartAt, Time_Now);
                }

                // Format slots: {0} and {1} are the keys, {2} is the device key, {3} and {5} are
                // StatusCode, {6} and {7} are request code 2, and {8} is job status 0; the device
                // name goes in as @DeviceName, not as {4}. A Frequency_BgDate later than today
                // overrides the computed start. Updating the agent row clears End_All_PID, the
                // value PingStatement reads as an abort. A new agent row is inserted only when the
                // job's Status is 0.
                string sqlupd = string.Format(@"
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

                         SET @AGStatus = {5};

                        SELECT @WNextDateTimeStart = NextDateTimeStart  FROM [Job] WITH(NOLOCK)  WHERE Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key;

                         --AgentProtocol, Only jobs controlled by the agent(DS_Agent = 1)

                         If Exists(select 1 from[AgentProtocol] WITH(NOLOCK) where Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key and RequestCode = {7} )
                            UPDATE [AgentProtocol] SET NextRun_DT = @WNextDateTimeStart, ReceivedAt_DT = @DSGETDATE, End_All_PID = null, DeviceName = @AGDeviceName,
                                     Status = @AGStatus, AgentDevice_Key = @DSAgentDevice_Key, UpdatedAt = @DSGETDATE
                                     Where Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key and RequestCode = {6}
                         else
                            INSERT INTO [AgentProtocol]
                                   ([Entity_Key], [Job_Key], [EntityID], [NextRun_DT], [ReceivedAt_DT], [LastRun_DT], [RequestCode], [RequestCommand],
                                   [DeviceName], AgentDevice_Key, [Status], [Enabled], UpdatedAt)
                            SELECT [Entity_Key],[Job_Key],[EntityID],NextDateTimeStart,@DSGETDATE,[NowDateTimeUpdate],{7},@RequestCommand, 
                                   @AGDeviceName,@DSAgentDevice_Key,@AGStatus,[Enabled],@DSGETDATE
                                   FROM [Job] WITH(NOLOCK) WHERE Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key and Status = {8};", BNDTSEntity_Key, BNDTS_Job_ID, Device_Key, StatusCode, Device_Name, StatusCode, 2, 2, 0);

                // NextDateTimeStart.Value throws when CalculeNextRun returns null, which is then
                // caught and logged; the value is sent as text with whole seconds. RequestCommand
                // takes the form "-e <EntityID> -j 7" for job 7.
                SqlParameter[] slqParam = (new SqlParameter[]
                    {
                        new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(BNDTSEntity_Key)},
                        new SqlParameter("@Job_Key", SqlDbType.Int) {Value = BNDTS_Job_ID},
                        new SqlParameter("@NextDateTimeStart", SqlDbType.DateTime) {Value = NextDateTimeStart.Value.ToString("yyyy-MM-dd HH:mm:ss")},
                        new SqlParameter("@RequestCommand", SqlDbType.NChar, 200) {Value = "-e " + Default.vEntity_EntityID.ToString().Trim() + " -j " + BNDTS_Job_ID},
                        new SqlParameter("@DeviceName", SqlDbType.NChar, 200) {Value = Device_Name ?? string.Empty}
                    });

                // The keys appear both in the batch text and as parameters; the batch reads only
                // @NextDateTimeStart, @RequestCommand and @DeviceName.
                MainConnector.MetaDataSystem.ExecuteNonQuery(sqlupd, DSConstantArea.DefaultCommandTimeout, true, true, slqParam);

                // Reads back the stored next run for the log only, as ISO style 126 with the T
                // replaced by a space, or the current time when NextRun_DT is null.
                string NextDateTimeStart_A = MainConnector.MetaDataSystem.ExecuteScalar_Obj("SELECT Replace(convert(char(23), COALESCE(NextRun_DT, Getdate()), 126), 'T', ' ') from [AgentProtocol] WITH (NOLOCK) where Entity_Key = " + BNDTSEntity_Key.ToString() + " and Job_Key = " + BNDTS_Job_ID.ToString() + " ;", 0).ToString().Trim();
                Default.DSUtilLog(string.Format("             Job {0} execution schedule, next start will be as {1} in {2}(key:{3})", BNDTS_Job_ID, NextDateTimeStart_A, Device_Name, Device_Key), "_", Default.gAppCnstETLProdNam, 40, ds_messagebox: true, DSLog.bDebug_on);
            }
            catch (Exception exJob)
            {
                // Every failure after the master check ends here at log level 50; callers such as
                // PingStatement continue without knowing the schedule failed.
                Default.DSUtilLog("             JobScheduleNextStart - Job " + BNDTS_Job_ID + " failed in Entity (" + BNDTSEntity_Key + "). ", exJob.Message, Default.gAppCnstETLProdNam, 50, ds_messagebox: true, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Get the SPParameters of the SCRIPT and find the device that is running to execute.
        /// </summary>
        /// <param name="Steps"></param>
        public static void SetParametersScript(ref DSC.Model.DSRefeshsteps Steps)
        {
            // Starts from the step's current values, so a failure caught below writes back the
            // originals, apart from any values already read from the Script table.
            int a_DeviceKey = Steps.DeviceKey;
            string Device = Steps.Device;
            string SPParameters = Steps.Obj_Parameter;
            string Obj_Name = Steps.ObjectName;

            // Only non-statement objects are read from the Script table; type 1 is handed to
            // SetDeviceStep.
            if (Steps.ObjectType != 1)
            {
                try
                {
                    string SqlScript = @"
                                SELECT [ScriptName], [SPParameters]  FROM [Script]  
                                    WHERE Entity_Key = @Entity_Key AND 
                                          [Script_Key] = @Script_Key AND 
                                          [Type] = @Type;";
                    using (SqlConnection SqlCnn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        SqlCnn.Open();
                        SqlCommand SqlQuery = new SqlCommand(SqlScript, SqlCnn);
                        // A null entity key becomes DBNull; under default ANSI_NULLS, Entity_Key =
                        // NULL matches no row and the previous values remain.
                        SqlQuery.Parameters.AddWithValue("@Entity_Key", (object)Default.vEntity_Key ?? DBNull.Value);
                        SqlQuery.Parameters.AddWithValue("@Script_Key", Steps.ObjectID);
                        SqlQuery.Parameters.AddWithValue("@Type", Steps.ObjectType);
                        SqlDataReader SqlQueryDatabase = SqlQuery.ExecuteReader();
                        // With several matching rows the last one read wins, and with none the
                        // earlier values are kept.
                        while (SqlQueryDatabase.Read())
                        {
                            SPParameters = SqlQueryDatabase["SPParameters"].ToString().Trim();
                            Obj_Name = SqlQueryDatabase["ScriptName"].ToString().Trim();
                        }
                    }
                    // Objects other than type 2 are sent to the fixed device name in the literal
                    // when the Tableau analytics setting is above 2.
                    if (Steps.ObjectType != 2 && (Default.vEntity_AnalyticsSettings_Tableau > 2))
                    {
                        try
                        {
                            // The key comes from the "webapi" public key entry; a missing entry or
                            // non-numeric value gives key 0 with the same name, and unlike
                            // SetDeviceStep there is no master fallback.
                            a_DeviceKey = int.Parse(Default.dicPubKey["webapi"].PublicKey);
                            Device = "Pelvotor";
                        }
                        catch (Exception)
                        {
                            a_DeviceKey = 0;
                            Device = "Pelvotor";
                        }
                    }
                    Steps.ObjectName = Obj_Name;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            else
            {
                // The locals are reloaded after SetDeviceStep changes the step; otherwise the
                // write-back below would restore the stale values.
                SetDeviceStep(ref Steps);
                a_DeviceKey = Steps.DeviceKey;
                Device = Steps.Device;
                Obj_Name = Steps.ObjectName;
            }

            // All four fields are written back on both paths, so the caller always receives the
            // resolved values.
            Steps.ObjectName = Obj_Name;
            Steps.Obj_Parameter = SPParameters;
            Steps.Device = Device;
            Steps.DeviceKey = a_DeviceKey;
        }


        /// <summary>
        /// static to 'Check the device locale' if not, send request to the device that needs to run. Used in RunDataSetView
        /// </summary>
        /// <param name="Steps"></param>
        /// <returns></returns>
        public static bool isObjectHere(ref DSC.Model.DSRefeshsteps Steps)
        {
            string Device = Steps.Device;
            int Device_Key = Steps.DeviceKey;
            // A local device returns true at once and nothing is queued.
            if (Default.IsDeviceHere(Device_Key, true))
                return true;
            // Builds the request arguments; for ObjectType 3 and ObjectID 42 this gives "-fi <old
            // run ID> -lo 3.42".
            string Parameters = string.Format("-fi {0} -lo {1}.{2}", DSInstanceControl.RunIDInstance_Old.Trim(), Steps.ObjectType, Steps.ObjectID);
            // With local text logging, a device key and marker prefix join the arguments, and
            // through @RequestFind they also change which existing rows count as matches.
            if (DSLog.bWriteLocalTXT)
                Parameters = $" -dk {Device_Key} R{DSToolkitBase.LineNumber(5902)} {Parameters}";
            // The agent request with code 8 and status 0 is inserted only if no matching one
            // exists for that device. Matching DealingProtocol rows are then deleted in batches of
            // SQLBlockSize1K until a pass removes none, and exactly one fresh row is inserted.
            string sqlAgent = string.Format(@"
                
                IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and 
                        [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @RequestFind and Status = @Status) 
                INSERT INTO [AgentProtocol]
				                ([Entity_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],[AgentDevice_Key],[Status],[Enabled],RefreshRunID,ProcessRunID) values
				                (@Entity_Key,@EntityID,Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,@AgentDevice_Key,@Status,@Enabled,@RefreshRunID,@ProcessRunID); 
				        
                WHILE (1 = 1)
                BEGIN
   	                Delete TOP({0}) FROM [DealingProtocol] WITH (ROWLOCK) where [RequestCode] = @RequestCode and [Entity_Key] = @Entity_Key and [RequestCommand] like @RequestFind;
                    IF @@ROWCOUNT = 0
                      BREAK;
                END
						
                INSERT INTO [DealingProtocol]
				                 ([Entity_Key], [EntityID], DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values
				                 (@Entity_Key,@EntityID,NULL, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand,{1}, @DeviceName,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);", SQLBlockSize1K, Device_Key);

            // int.Parse of the entity key throws before any SQL runs if the key is empty or
            // non-numeric. @RequestFind wraps the arguments in % for a substring LIKE, and @Return
            // keeps only the "-lo type.id" part.
            SqlParameter[] slqParam = (new SqlParameter[]
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(Default.vEntity_Key)},
                    new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID},
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = Device_Key},
                    new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam},
                    new SqlParameter("@DeviceName", SqlDbType.NVarChar, 200) { Value = Device},
                    new SqlParameter("@PID", SqlDbType.Int) { Value = DSConstantArea.EnvrmProcessID },
                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
                    new SqlParameter("@RequestCode", SqlDbType.Int) { Value = 8 },
                    new SqlParameter("@Return", SqlDbType.NVarChar, 200) { Value = string.Format("-lo {0}.{1}", Steps.ObjectType, Steps.ObjectID ) },
                    new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) { Value = "%" + Parameters + "%"},
                    new SqlParameter("@Enabled", SqlDbType.Int) { Value = 1 },
                    new SqlParameter("@Status", SqlDbType.Int) { Value = 0 },//InQUEUE
                    new SqlParameter("@RequestCommand", SqlDbType.NVarChar) { Value = "-e " + Default.vEntity_EntityID + " " + Parameters.TrimStart()}
                });

                // The request is queued before returning false, which tells the caller the step
                // runs on another device.
                MainConnector.MetaDataSystem.ExecuteNonQuery(sqlAgent, DSConstantArea.DefaultCommandTimeout, true, true, slqParam);
                // Logs the hand-off from this device to the target device with both names and
                // keys.
                Default.DSUtilLog($"Transferring execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {Device}({Device_Key})", "-e " + Default.vEntity_EntityID + Parameters, Default.gAppCnstETLProdNam, 80, true, DSLog.bDebug_on);
            return false;
        }
        
    }
}
