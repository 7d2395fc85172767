/*
 * Runs the loader's background work on shared static state. That work is a two-pass optimization
 * of statement column lists and a watchdog timer. The watchdog records this process's session in
 * EntityUserSession and warns or blocks when another user saves the same entity. There are also a
 * ping timer and a line-counter timer. The mapping pass and GTurnOffBuildColumnsList coordinate
 * through Default.BuildColumnsList: 0 means unused, 1 running, 2 stop requested and 3 finished, so
 * a caller can halt the pass and wait for it to end. The watchdog is armed by
 * AsyncUICntrlUserWatchDog_Clock, stops itself at the start of each tick and restarts in its
 * finally unless the entity license became Blocked. Busy data sources receive refreshed dictionary
 * metadata through Check_Mapping_Process and SetDataSourceMapping, which read and close
 * DealingProtocol rows. The ping and line-counter timers start only when
 * DSConstantArea.IsActiveInterface is false.
 */
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Timers;
using static EvveRo.RENBELIX.DSToolkitBase;


namespace EvveRo.RENBELIX
{
    /// <summary>
    /// All members are static, so the three timers and the GALVAZA fields are shared process-wide.
    /// System.Timers.Timer raises Elapsed on thread-pool threads unless a SynchronizingObject is
    /// set, and none is set here, so the handlers run alongside the rest of the program and each
    /// other.
    /// </summary>
    public static class DSTimers
    {
        /// <summary>
        /// Drives LoadCntrlPingTable_OnTimedEvent at DSInstanceControl.CyclicTimerInterval once
        /// LoadCntrlPingTable_Clock has wired it. Comparing its interval with that value is how the
        /// code tells whether it is already wired.
        /// </summary>
        public static System.Timers.Timer LoadCntrlPingTableClock { get; set; } = new System.Timers.Timer();
        /// <summary>
        /// Drives LineCounter_OnTimedEvent. It is wired by LineCounter_Clock the first time
        /// UpdLinesActivate is false, and each tick stops and restarts it around its work.
        /// </summary>
        public static System.Timers.Timer RefreshUpdatedLineCounter { get; set; } = new System.Timers.Timer();
        /// <summary>
        /// The watchdog timer. Its Elapsed handler is attached in AsyncUICntrlUserWatchDog_Clock.
        /// Each tick stops it, runs the session and save checks, then restarts it unless the entity
        /// was blocked.
        /// </summary>
        public static System.Timers.Timer AsyncUICntrlUserWatchDog { get; set; } = new System.Timers.Timer();
        public static string GALVAZAActivate_ID = string.Empty; // Identification of the active interface area
        /// <summary>
        /// Becomes true once LineCounter_Clock has set the line-counter interval and handler.
        /// LinesClockStart does nothing until then.
        /// </summary>
        public static bool UpdLinesActivate = false;
        /// <summary>
        /// Display name paired with GALVAZAActivate_ID, chosen in AsyncUICntrlUserWatchDog_SetArea.
        /// Several data-source areas share one ID and differ only in this name.
        /// </summary>
        public static string GALVAZAActivateName = string.Empty;

        /// <summary>
        /// Optimizes statement column lists in two passes, running only when
        /// Default.BuildColumnsList is 0 and finishing with it set to 3. Pass one handles
        /// statements whose columns can be worked out directly from the statement (the fast load).
        /// Pass two forces a remap for the rest, skipping sources for which IsOdata or IsGSheet is
        /// true. Both passes re-check the state on every statement, so GTurnOffBuildColumnsList can
        /// stop the work by setting 2. Any exception inside the passes is swallowed, and the state
        /// still moves to 3.
        /// </summary>
        public static void AsyncUICntrlEnableTableItems_OnTimedEvent()
        {
            // Entry gate: a value of 1 (running), 2 (stop requested) or 3 (finished) skips all the
            // work.
            if (Default.BuildColumnsList == 0)
            {
                Default.BuildColumnsList = 1;
                // With no data sources loaded there is nothing to map; the method falls through
                // and marks the state finished.
                if (Default.dicDataSource.Count > 0)
                {
                    Default.BuildColumnsList = 1;
                    if (DSLog.bDebug_Mapping)
                    {
                        Default.DSUtilLog($"        Start of optimization of the active interface, columns with source definitions, transformations and destination.", "_", DSConstantArea.ETLExecutableName);
                    }
                    try
                    {
                        string OldDataSource;
                        // The loop walks a list copy of the statement values, not the live
                        // collection. Additions or removals elsewhere during this long pass
                        // therefore cannot break the enumeration.
                        List<DSStatement> wDicStatementList = Default.dicStatement.Values.ToList();
                        // When DSInstanceControl.MissingStatementColumn is set, the fast pass is
                        // skipped and every eligible statement is left for the forced pass. There
                        // the same flag forces Work_Ctrl_RemapReset.
                        if (!DSInstanceControl.MissingStatementColumn)
                        {
                            // OldDataSource holds the source name last logged, so a source header
                            // is written once per run of consecutive statements from the same
                            // source. An empty value means no header has been written yet.
                            OldDataSource = string.Empty;
                            foreach (DSStatement vDSStatement in wDicStatementList)
                            {
                                // Cooperative stop: GTurnOffBuildColumnsList sets the state to 2,
                                // and the next iteration leaves the loop.
                                if (Default.BuildColumnsList != 1) break;
                                DSStatement DSStatement = vDSStatement;
                                // Only statements without a control column list are processed;
                                // those that already have one are left as they are.
                                if (string.IsNullOrEmpty(DSStatement.Work_CtrlColumnSList))
                                {
                                    DSCMapping.Work_Statement(DSStatement);

                                    // Work_Statement fills vStamentColumnsList when it can. If the
                                    // list stays empty, the statement is not validated here and is
                                    // left for the second pass.
                                    if (DSStatement.vStamentColumnsList.Count > 0)
                                    {
                                        // The fast-load banner is logged once, before the first
                                        // source header, because OldDataSource is empty only until
                                        // then.
                                        if (string.IsNullOrEmpty(OldDataSource) && DSLog.bDebug_Mapping)
                                        {
                                            Default.DSUtilLog($"          Release of the table with the Dictionary ready, fast load", "_", DSConstantArea.ETLExecutableName);
                                        }


                                        // A header is written only when the data source name
                                        // differs from the previous statement's. For example,
                                        // statements from sources A, A, B produce the headers A
                                        // and B.
                                        if (OldDataSource != Default.dicDataSource[DSStatement.vStatement_DataSource_Key].vDataSource_Name)
                                        {
                                            OldDataSource = Default.dicDataSource[DSStatement.vStatement_DataSource_Key].vDataSource_Name;
                                            if (DSLog.bDebug_Mapping)
                                            {
                                                Default.DSUtilLog($"         {OldDataSource}:", "_", DSConstantArea.ETLExecutableName);
                                            }
                                        }
                                        if (DSLog.bDebug_Mapping)
                                        {
                                            Default.DSUtilLog($"           {DSStatement.vStatement_Name_Statement}:", "_", DSConstantArea.ETLExecutableName);
                                        }
                                        // This pass validates against the light form of the SQL
                                        // statement. If validation leaves Work_CtrlColumnSList
                                        // empty, the statement qualifies for the second pass,
                                        // which tests the same emptiness.
                                        DSCMapping.ValidCtrColumnLst(DSStatement, DSStatement.vStatement_SQLStatement_Light);
                                        if (string.IsNullOrEmpty(DSStatement.Work_CtrlColumnSList) && DSLog.bDebug_Mapping)
                                        {
                                            Default.DSUtilLog($"           {DSStatement.vStatement_Name_Statement}: Optimization failed!", "_", DSConstantArea.ETLExecutableName);
                                        }                                        
                                    }
                                }
                            }
                        }
                        // The second pass resets the header tracking and takes a fresh snapshot,
                        // so it sees the lists the first pass filled in and any statements added
                        // meanwhile.
                        OldDataSource = string.Empty;
                        wDicStatementList = Default.dicStatement.Values.ToList();
                        foreach (DSStatement vDSStatement in wDicStatementList)
                        {
                            // The pass stops as soon as a refresh is active, the interface is no
                            // longer active, no entity is open, or a stop was requested.
                            // Statements not yet reached keep their current lists.
                            if (DSInstanceControl.Active_Refresh || !DSConstantArea.IsActiveInterface || string.IsNullOrEmpty(Default.vEntity_Key) || Default.BuildColumnsList != 1)
                                break;
                            // Puts the statement name into the UI progress line before any slow
                            // work on it.
                            DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvCpLine = vDSStatement.vStatement_Name_Statement;
                            // The table name is filled in for every visited statement, including
                            // those that need no remapping.
                            if (string.IsNullOrEmpty(vDSStatement.vStatement_DsTableName))
                                DSCMapping.SetTableName(vDSStatement);
                            // Sources for which IsOdata or IsGSheet is true, judged by the
                            // source's type ID cast to DataSource_Type, are excluded from the
                            // forced remap.
                            if (string.IsNullOrEmpty(vDSStatement.Work_CtrlColumnSList)
                                && !DatabaseObjects.LoadControl.RefreshControl.IsOdata((DataSource_Type)Default.dicDataSource[vDSStatement.vStatement_DataSource_Key].vDataSource_TypeID)
                                && !DatabaseObjects.LoadControl.RefreshControl.IsGSheet((DataSource_Type)Default.dicDataSource[vDSStatement.vStatement_DataSource_Key].vDataSource_TypeID)
                                )
                            {
                                // When statement columns are known to be missing, every candidate
                                // is marked for remap, which leaves the dictionary check below as
                                // the only remaining condition.
                                if (DSInstanceControl.MissingStatementColumn) vDSStatement.Work_Ctrl_RemapReset = true;
                                // A forced remap needs both dictionary metadata on the data source
                                // and the RemapReset mark. Without either, the statement is left
                                // unchanged.
                                if (!string.IsNullOrEmpty(Default.dicDataSource[vDSStatement.vStatement_DataSource_Key].vDataSource_DictionaryMetadada)
                                        && vDSStatement.Work_Ctrl_RemapReset
                                   )
                                {
                                    if (string.IsNullOrEmpty(vDSStatement.Work_CtrlColumnSList))
                                    {
                                        DSCMapping.Work_Statement(vDSStatement);
                                    }
                                    // Holds the column list built in the rebuild branch below, so
                                    // it can be put back if final validation clears it. It stays
                                    // empty when that branch does not run.
                                    string OldCtrlColumnSList = string.Empty;
                                    // Rebuild branch: the statement has SQL but no statement
                                    // columns were derived, so the column list is built from
                                    // Work_LoadStatement instead.
                                    if (vDSStatement.vStamentColumnsList.Count == 0 && !string.IsNullOrEmpty(vDSStatement.vStatement_SQLStatement))
                                    {                                        
                                        if (DSLog.bDebug_Mapping)
                                        {
                                            Default.DSUtilLog($"              *2  Dictionary statement Column (ColumnsList)is null.", "_", DSConstantArea.ETLExecutableName);
                                        }
                                        // The derived list is written to both the statement and
                                        // OldCtrlColumnSList in one chained assignment.
                                        OldCtrlColumnSList = vDSStatement.Work_CtrlColumnSList = DSCMapping.GetColumnList_byStatement(vDSStatement.Work_LoadStatement, vDSStatement);
                                        // The Remapping and RemapReset flags are raised only
                                        // around the two mapping calls that follow and are lowered
                                        // right after them.
                                        vDSStatement.Work_Ctrl_Remapping = vDSStatement.Work_Ctrl_RemapReset = true;
                                        DSCMapping.BuildWorkColumnListbyStamentColumnsList(vDSStatement);
                                        DSCMapping.MappingNativeTable(vDSStatement, true);
                                        vDSStatement.Work_Ctrl_Remapping = vDSStatement.Work_Ctrl_RemapReset = false;
                                    }
                                    // PolishingCtrlColumn runs for every forced candidate, whether
                                    // or not the rebuild branch ran.
                                    DSCMapping.PolishingCtrlColumn(vDSStatement, false);

                                    // Unlike the first pass, this source header is logged whatever
                                    // DSLog.bDebug_Mapping holds; only the slow-load banner and
                                    // the statement names depend on that flag.
                                    if (OldDataSource != Default.dicDataSource[vDSStatement.vStatement_DataSource_Key].vDataSource_Name)
                                    {
                                        if (string.IsNullOrEmpty(OldDataSource) && DSLog.bDebug_Mapping )
                                        {
                                            Default.DSUtilLog($"          Forced load with tables without the Dictionary ready, slow load", "_", DSConstantArea.ETLExecutableName);
                                        }
                                        OldDataSource = Default.dicDataSource[vDSStatement.vStatement_DataSource_Key].vDataSource_Name;
                                        Default.DSUtilLog($"         {OldDataSource}:", "_", DSConstantArea.ETLExecutableName);
                                    }
                                    if (DSLog.bDebug_Mapping)
                                    {
                                        Default.DSUtilLog($"           {vDSStatement.vStatement_Name_Statement}:", "_", DSConstantArea.ETLExecutableName);
                                    }
                                    // This pass validates against Work_LoadStatement, not the
                                    // light statement used in the first pass.
                                    DSCMapping.ValidCtrColumnLst(vDSStatement, vDSStatement.Work_LoadStatement);
                                    if (string.IsNullOrEmpty(vDSStatement.Work_CtrlColumnSList) && DSLog.bDebug_Mapping)
                                    {
                                        Default.DSUtilLog($"           {vDSStatement.vStatement_Name_Statement}: Optimization failed!", "_", DSConstantArea.ETLExecutableName);
                                    }
                                
                                    // If validation emptied the list, the list from the rebuild
                                    // branch is restored before ClearCtrlColumn. For example, a
                                    // rebuilt list "A,B" that fails validation goes back to "A,B".
                                    // When the rebuild branch did not run, the restored value is
                                    // empty.
                                    if( string.IsNullOrEmpty(vDSStatement.Work_CtrlColumnSList))
                                    {           
                                        vDSStatement.Work_CtrlColumnSList = OldCtrlColumnSList;
                                        DSCMapping.ClearCtrlColumn(vDSStatement);
                                    }
                                }
                            }
                        }

                    }
                    catch
                    { }
                }
                // Reaching here after the passes marks the mapping finished, which also ends the
                // wait in GTurnOffBuildColumnsList.
                Default.BuildColumnsList = 3;
                if (DSLog.bDebug_Mapping)
                {
                    Default.DSUtilLog($"        End", "_", DSConstantArea.ETLExecutableName);
                }
            }
            // Runs on every normal path out of the method, including the skipped entry gate, so it
            // returns with the state at 3.
            Default.BuildColumnsList = 3;
        }



        /// <summary>
        /// Stops a running mapping pass and blocks the caller until the pass has ended. A state of
        /// 0 means mapping was never used and is set straight to 3. A state of 1 becomes a stop
        /// request (2), and the method polls until the mapping method moves the state off 2.
        /// Exceptions are swallowed, so the caller just continues.
        /// </summary>
        public static void GTurnOffBuildColumnsList(bool display = false)
        {
            try
            {
                if (Default.BuildColumnsList == 0) // did not use Mapping
                {
                    Default.BuildColumnsList = 3;
                }
                // A state of 3 returns at once. Any other value enters the loop at least once, so
                // a state already at 2 also waits.
                if (Default.BuildColumnsList != 3)
                {
                    do
                    {
                        // Only the change from 1 to 2 is logged and shown; later iterations just
                        // wait.
                        if (Default.BuildColumnsList == 1)
                        {
                            Default.DSUtilLog($"G Turn Off Build Columns List", "_", DSConstantArea.ETLExecutableName,39,false,DSLog.bDebug_on);
                            Default.BuildColumnsList = 2;
                            // When display is true, the UI progress line tells the user why the
                            // new process is delayed.
                            if (display)
                            {
                                DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvCpLine = @"          There is a process being completed in the background. " +
                                                    @"Waiting for resources to be released to initialize the new process...";
                            }
                        }
                        // Polls at 30% of DefaultTimeThreadSleep, truncated to whole milliseconds:
                        // 1000 gives 300 ms, and 5 gives 1 ms. The loop ends as soon as the state
                        // leaves 2, which happens when the mapping method sets 3.
                        Thread.Sleep((int)(DSConstantArea.DefaultTimeThreadSleep * .3));
                    } while (Default.BuildColumnsList == 2);
                }
            }
            catch (System.Exception)
            { }
        }


        /// <summary>
        /// Restarts the line-counter timer once it has been wired. It first brings the watchdog
        /// timer's interval back to Object_TimerInterval if they differ, then calls
        /// LineCounter_Clock, which does nothing while the interface is active.
        /// </summary>
        public static void LinesClockStart()
        {
            if (UpdLinesActivate)
            {
                if (AsyncUICntrlUserWatchDog.Interval != DSInstanceControl.Object_TimerInterval)
                {
                    AsyncUICntrlUserWatchDog.Interval = DSInstanceControl.Object_TimerInterval;
                }
                LineCounter_Clock();
            }
        }

        /// <summary>
        /// Arms the watchdog. It clears the notice text and block markers and resets
        /// WatchDog_Enabled and Active_Refresh. Only for an active interface does it then set the
        /// base interval, attach the tick handler and start the timer.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_Clock()
        {
            // Chained assignments: WatchDog_Notify and WatchDog_MkBlock both end up empty, and on
            // the next line WatchDog_Enabled and Active_Refresh both end up false.
            DSInstanceControl.WatchDog_Notify = (DSInstanceControl.WatchDog_MkBlock = string.Empty);
            DSInstanceControl.WatchDog_Enabled = (DSInstanceControl.Active_Refresh = false);
            // Outside an active interface the watchdog stays off and WatchDog_Enabled stays false.
            if (DSConstantArea.IsActiveInterface)
            {
                AsyncUICntrlUserWatchDog.Interval = DSInstanceControl.Object_TimerInterval;
                AsyncUICntrlUserWatchDog.Elapsed += new System.Timers.ElapsedEventHandler(AsyncUICntrlUserWatchDog_OnTimedEvent);
                DSInstanceControl.WatchDog_Enabled = true;
                AsyncUICntrlUserWatchDog_On();
            }
        }

        /// <summary>
        /// One watchdog tick. The timer is stopped first so ticks do not overlap while the database
        /// work runs. When other sessions are active on the entity and its UpdatedAt has moved, the
        /// tick reads who saved which page, sets WatchDog_Notify and the block markers, and blocks
        /// the entity license. It may then apply refreshed metadata to one busy data source. The
        /// finally restarts the timer unless the license is now Blocked.
        /// </summary>
        private static void AsyncUICntrlUserWatchDog_OnTimedEvent(object source, ElapsedEventArgs e)
        {
            AsyncUICntrlUserWatchDog_Off();
            // Idle path: during a refresh, outside an active interface, or with no open entity,
            // the tick only reschedules itself at Object_TimeMXIntervl.
            if (DSInstanceControl.Active_Refresh || !DSConstantArea.IsActiveInterface ||
                string.IsNullOrEmpty(Default.vEntity_Key))
            {
                AsyncUICntrlUserWatchDog.Interval = DSInstanceControl.Object_TimeMXIntervl;
                // This return sits before the try, so the finally does not run. The timer is
                // started here directly, keeping the longer interval, because
                // AsyncUICntrlUserWatchDog_On would put the interval back to Object_TimerInterval.
                AsyncUICntrlUserWatchDog.Start();
                return;
            }

            try
            {
                // Restores the base interval in case the idle path left the longer one set.
                if (AsyncUICntrlUserWatchDog.Interval != DSInstanceControl.Object_TimerInterval)
                {
                    AsyncUICntrlUserWatchDog.Interval = DSInstanceControl.Object_TimerInterval;
                }
                // SnifferWatchDog refreshes this process's session row. It returns the names of
                // other users active on the entity, joined by "; ", or an empty string when there
                // are none or the call failed.
                DSInstanceControl.WatchDog_Active = SnifferWatchDog();
                if (string.IsNullOrEmpty(DSInstanceControl.WatchDog_Active))
                {
                    // With no other users, the interval is set to twice the base; for example,
                    // 5000 becomes 10000.
                    AsyncUICntrlUserWatchDog.Interval = (DSInstanceControl.Object_TimerInterval * 2);
                }
                // This return is inside the try, so the finally still restarts the timer.
                if (string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    return;  
                }
                // The save check below runs only while some other session is active on the entity.
                if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_Active))
                {                    
                    // @Entity_Key falls back to -1 for an empty key. SnifferWatchDog builds the
                    // same four parameters.
                    Microsoft.Data.SqlClient.SqlParameter[] sqlParameters =
                        {
                            new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int)
                                { Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                            new Microsoft.Data.SqlClient.SqlParameter("@EntityID", SqlDbType.NVarChar, 200)
                                { Value = Default.vEntity_EntityID },
                            new Microsoft.Data.SqlClient.SqlParameter("@User_Key", SqlDbType.Int)
                                { Value = Default.vUser_Key.Trim() },
                            new Microsoft.Data.SqlClient.SqlParameter("@RunID", SqlDbType.NVarChar, 50)
                                { Value = DSConstantArea.EnvrmProcessID.Trim() },
                            };
                                        
                        // Captured before the checks so that only a changed notice is logged at
                        // the end.
                        string OldWatchDog_Notify = DSInstanceControl.WatchDog_Notify;
                        // Style 126 with T replaced by a space formats UpdatedAt as "yyyy-mm-dd
                        // hh:mi:ss.mmm". That is the same shape that column 10 of the detail query
                        // stores into Default.vEntity_UpdatedAt.
                        string SeachUpdatedAt = $"{DSConstantArea.SQLDATEFORMAT}" +
                        $@"
                                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt FROM Entity (nolock) 
                                WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = @Entity_Key";

                        if (sqlParameters == null || sqlParameters.Length ==0 )
                        {
                            Default.DSUtilLog("SqlParameter Empty!", "_", DSConstantArea.ETLExecutableName,0,false,DSLog.bDebug_on, false,true);
                        }

                        Microsoft.Data.SqlClient.SqlParameter[] sqlParameters1 = SqlParameterHelper.ConvertToSqlParameterArray(sqlParameters);
                                                                        

                        string SearchUpdatedAtResult = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                                 SeachUpdatedAt, false, sqlParameters1);
                                        

                    // The detail query runs only when the entity's UpdatedAt differs from the
                    // value cached by the last successful check. An unchanged string means nobody
                    // has saved since then.
                    if (Default.vEntity_UpdatedAt != SearchUpdatedAtResult)
                    {
                        // The notice is cleared before the checks, so afterwards it holds only
                        // messages produced by this tick.
                        DSInstanceControl.WatchDog_Notify = "";
                        try
                        {
                            // A dedicated connection on the metadata connection string tests
                            // whether the database is reachable and then serves the reader below.
                            // A successful open clears ConnectionFailure.
                            using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                            {
                                try
                                {
                                    connection.Open();
                                    DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                                }
                                catch (System.Exception ex)
                                {
                                    // On a failed open, the notice tells the user that metadata is
                                    // offline, and WatchDog_Active is given the placeholder "_" if
                                    // it was empty.
                                    DSInstanceControl.WatchDog_Notify =
                                              "Metadata disconnected. Saving and remote exchanges are offline. Trying to reconnect.";
                                    if (string.IsNullOrEmpty(DSInstanceControl.WatchDog_Active))
                                    {
                                        DSInstanceControl.WatchDog_Active = "_";
                                    }
                                    // Only the first failure while ConnectionFailure is clear is
                                    // reported. Later failures, while the flag stays set, skip the
                                    // report.
                                    if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                                    {
                                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                                        // When WatchDog_Active holds only the "_" placeholder and
                                        // the UpdatedAt lookup returned nothing, the failure is
                                        // flagged but no error message is set or logged.
                                        if (DSInstanceControl.WatchDog_Active == "_" && string.IsNullOrEmpty(SearchUpdatedAtResult))
                                        {
                                            DSInstanceControl.WatchDog_Active = "_";
                                            return;
                                        }
                                        DatabaseObjects.LoadControl.RefreshControl.SetMessageResult($"[DS ERROR: 0400E] -  {DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect}; {ex.Message}", false,Default.GetExceptionInformation(ex));
                                        Default.DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex),
                                                          DSConstantArea.ETLExecutableName, 40, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                    }
                                    // These returns are inside the outer try, so the finally still
                                    // restarts the timer.
                                    return;
                                }
                                try
                                {
                                    using (Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand("", connection))
                                    {
                                        Microsoft.Data.SqlClient.SqlParameter[] psqlParameters = SqlParameterHelper.ConvertToSqlParameterArray(sqlParameters);
                                        // Columns by index: 0 ETL saved time, 1 ETL user, 2 source
                                        // saved time, 3 source user, 4 job saved time, 5 job user,
                                        // 6 settings saved time, 7 settings user, 8 client-info
                                        // saved time, 9 client-info user, 10 UpdatedAt. Each user
                                        // name comes from a subquery on [User].
                                        command.CommandText = DSConstantArea.SQLDATEFORMAT + $@"
                                                SELECT
                                                Replace(convert(char(23), [Page_ETL_SavedAt], 126), 'T', ' ') as ETL_SavedAt,User_ETL = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_ETL_EditingUser), 
                                                Replace(convert(char(23), [Page_Source_SavedAt], 126), 'T', ' ') as Source_SavedAt,User_Source = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_Source_EditingUser), 
                                                Replace(convert(char(23), [Page_Job_SavedAt], 126), 'T', ' ') as Job_SavedAt, User_Job = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_Job_EditingUser) ,
                                                Replace(convert(char(23), [Page_Setting_SavedAt], 126), 'T', ' ') as Setting_SavedAt, User_Setting = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_Setting_EditingUser) ,
                                                Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126), 'T', ' ') as ClientInfo_SavedAt, User_ClientInfo = (SELECT[UserName] FROM [User](nolock)  where[User_Key] = Entity.Page_ClientInfo_EditingUser),
                                                Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt  
                                                FROM Entity (nolock) WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = @Entity_Key";

                                        command.Parameters.AddRange(psqlParameters);
                                        using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                                        {
                                            string msg = string.Empty;

                                            while (reader.Read())
                                            {
                                                // A page counts as saved by someone else when its
                                                // saved time differs from the cached one and an
                                                // editing user is recorded. The checks run in the
                                                // order ETL, settings, client info, job, data
                                                // source. If several pages were saved by different
                                                // users, the notice ends up naming the last one's
                                                // user.
                                                if (Default.vEntity_ETL_SavedAt != reader.GetValue(0).ToString().Trim() && !string.IsNullOrEmpty(reader.GetValue(1).ToString().Trim()))
                                                {
                                                    msg = $"{reader.GetValue(1).ToString().Trim()} has saved this entity.Close and reopen the entity to enable the Save button.";
                                                    // The Contains test keeps the same text from being
                                                    // set again. A different message replaces the old
                                                    // one rather than being appended.
                                                    if (!DSInstanceControl.WatchDog_Notify.Contains(msg))
                                                    {
                                                        DSInstanceControl.WatchDog_Notify = msg;
                                                    }
                                                    // Markers are appended as "|Name|" using the
                                                    // UIBlockUse value's name, and every page check adds
                                                    // the Main marker.
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.Main}|";
                                                    }
                                                    Default.DSUtilLog(msg, $@"Main  Instance : {DSInstanceControl.RunIDInstance_Old.Trim()}" +
                                                              $" PID :{DSConstantArea.EnvrmProcessID}",
                                                              DSConstantArea.ETLExecutableName, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                }
                                                // Settings page, columns 6 and 7. A save here also
                                                // blocks the Settings area.
                                                if (Default.vEntity_Page_Setting_SavedAt != reader.GetValue(6).ToString().Trim() && !string.IsNullOrEmpty(reader.GetValue(7).ToString().Trim()))
                                                {
                                                    msg = $"{reader.GetValue(7).ToString().Trim()} has saved this entity.Close and reopen the entity to enable the Save button.";
                                                    if (!DSInstanceControl.WatchDog_Notify.Contains(msg))
                                                    {
                                                        DSInstanceControl.WatchDog_Notify = msg;
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.Main}|";
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Settings}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.Settings}|";
                                                    }
                                                    Default.DSUtilLog(msg, $@"Settings Instance: {DSInstanceControl.RunIDInstance_Old.Trim()}" +
                                                              $" PID: {DSConstantArea.EnvrmProcessID}",
                                                              DSConstantArea.ETLExecutableName, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                }
                                                // Client-information page, columns 8 and 9. A save
                                                // here also blocks the ClientInformation area.
                                                if (Default.vEntity_ClientInfo_SavedAt != reader.GetValue(8).ToString().Trim() && !string.IsNullOrEmpty(reader.GetValue(9).ToString().Trim()))
                                                {
                                                    msg = $"{reader.GetValue(9).ToString().Trim()} has saved this entity.Close and reopen the entity to enable the Save button.";
                                                    if (!DSInstanceControl.WatchDog_Notify.Contains(msg))
                                                    {
                                                        DSInstanceControl.WatchDog_Notify = msg;
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.Main}|";
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.ClientInformation}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.ClientInformation}|";
                                                    }
                                                    Default.DSUtilLog(msg, $@"Information Instance: {DSInstanceControl.RunIDInstance_Old.Trim()}" +
                                                              $" PID: {DSConstantArea.EnvrmProcessID}",
                                                              DSConstantArea.ETLExecutableName, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                }
                                                // Job page, columns 4 and 5. A save here also blocks
                                                // the Job area.
                                                if (Default.vEntity_Job_SavedAt != reader.GetValue(4).ToString().Trim() && !string.IsNullOrEmpty(reader.GetValue(5).ToString().Trim()))
                                                {
                                                    msg = $"{reader.GetValue(5).ToString().Trim()} has saved this entity.Close and reopen the entity to enable the Save button.";
                                                    if (!DSInstanceControl.WatchDog_Notify.Contains(msg))
                                                    {
                                                        DSInstanceControl.WatchDog_Notify = msg;
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.Main}|";
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Job}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.Job}|";
                                                    }
                                                    Default.DSUtilLog(msg, $@"Job Scheduler Instance: {DSInstanceControl.RunIDInstance_Old.Trim()}" +
                                                              $" PID: {DSConstantArea.EnvrmProcessID}",
                                                              DSConstantArea.ETLExecutableName, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                }
                                                // Data-source page, columns 2 and 3. A save here
                                                // also blocks the DataSource area.
                                                if (Default.vEntity_Source_SavedAt != reader.GetValue(2).ToString().Trim() && !string.IsNullOrEmpty(reader.GetValue(3).ToString().Trim()))
                                                {
                                                    msg = $"{reader.GetValue(3).ToString().Trim()} has saved this entity.Close and reopen the entity to enable the Save button.";
                                                    if (!DSInstanceControl.WatchDog_Notify.Contains(msg))
                                                    {
                                                        DSInstanceControl.WatchDog_Notify = msg;
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.Main}|";
                                                    }
                                                    if (!DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.DataSource}|"))
                                                    {
                                                        DSInstanceControl.WatchDog_MkBlock += $"|{UIBlockUse.DataSource}|";
                                                    }
                                                    Default.DSUtilLog(msg, $@"DataSource Instance: {DSInstanceControl.RunIDInstance_Old.Trim()}" +
                                                              $" PID: {DSConstantArea.EnvrmProcessID}",
                                                              DSConstantArea.ETLExecutableName, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                }
                                                // Every page check adds Main, so any detected
                                                // foreign save blocks the entity license. That in
                                                // turn keeps the finally from restarting the
                                                // watchdog.
                                                if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
                                                {
                                                    if (DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    {
                                                        Default.vEntity_License = (int)EntityLicense.Blocked;
                                                    }
                                                    // Collapses adjacent markers: "|Main||Settings|"
                                                    // becomes "|Main|Settings|", which still matches
                                                    // Contains checks for "|Main|" and "|Settings|".
                                                    DSInstanceControl.WatchDog_MkBlock = DSInstanceControl.WatchDog_MkBlock.Replace("||", "|");
                                                }
                                                // Caching the new UpdatedAt makes later ticks skip
                                                // the detail query until the entity is saved again.
                                                Default.vEntity_UpdatedAt = reader.GetValue(10).ToString().Trim();
                                                // Only the first row is read.
                                                break;
                                            }

                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    Default.DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex),
                                                          DSConstantArea.ETLExecutableName, 40, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Failures outside the connection-open step are logged and end the
                            // tick; the finally still runs.
                            Default.DSUtilLog(
                                $"[DS ERROR: ERL 7,{DSToolkitBase.LineNumber(407)}] - {ex.Message}", 
                                Default.GetExceptionInformation(ex),
                                DSConstantArea.ETLExecutableName, 1, false,
                                DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                            return;
                        }
                    }

                    // Logs the notice only when it differs from the one held at the start of the
                    // tick.
                    if (!OldWatchDog_Notify.Equals(DSInstanceControl.WatchDog_Notify))
                    {
                        Default.DSUtilLog(DSInstanceControl.WatchDog_Notify, "_",
                            DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    }
                }
                // With the metadata database reachable, busy data sources are checked for finished
                // refreshes. Sources not marked Busy are skipped without a query. For a Busy
                // source, Check_Mapping_Process runs, and when it applies new metadata the loop
                // stops, so at most one source is updated per tick.
                if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                {
                    foreach (var entry in Default.dicDataSource)
                    {
                        // ConnectionFailure is re-read on each iteration, so the loop stops once
                        // the flag is set.
                        if (DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure || 
                        (entry.Value.vDataSource_Status == DataSourceStatus.Busy && Check_Mapping_Process(entry.Value.vDataSource_Key))) break;
                    }
                }
                return;
            }
            catch
            { return; }
            finally
            {
                // Every path through the try ends here and restarts the watchdog, except when a
                // foreign save set the license to Blocked; then the watchdog stays off.
                if (Default.vEntity_License != (int)EntityLicense.Blocked)
                {
                    AsyncUICntrlUserWatchDog_On();
                }

            }
        }

        /// <summary>
        /// Applies the latest refresh result for one data source. It reads the newest
        /// DealingProtocol [Return] for a Refresh request on the source and stores it as an error
        /// message if it contains "DS ERROR" in any case, or otherwise as the dictionary metadata.
        /// It then marks the source Recharged, stamps vDataSource_UpdateMDic with the server time,
        /// and sets the matching protocol row to Executed with an empty return. It returns false
        /// only when the metadata connection has failed after the lookup.
        /// </summary>
        public static bool SetDataSourceMapping( int Source_Key )
        {
            string SearchUpdatedAt;
            // An empty UpdateMDic is normalized to an empty string on the source.
            if (!string.IsNullOrEmpty(Default.dicDataSource[Source_Key].vDataSource_UpdateMDic))
            {
                SearchUpdatedAt = Default.dicDataSource[Source_Key].vDataSource_UpdateMDic.ToString();
            }
            else
            {
                Default.dicDataSource[Source_Key].vDataSource_UpdateMDic = "";
                SearchUpdatedAt = "";
            }
            Microsoft.Data.SqlClient.SqlParameter[] resultParameters =
                {
                    new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.NVarChar, 50)
                        { Value = Default.vEntity_Key ?? string.Empty },
                };
            // Only the row with the latest UpdatedAt is used. Entity_Key is passed as a parameter,
            // while the enum codes and Source_Key are written into the SQL text.
            string Result = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($@"
                    SELECT top 1 [Return] 
                        FROM [DealingProtocol] WITH(NOLOCK) 
                            where [Entity_Key] = @Entity_Key and 
                                  [RequestCode] = {(int)RequestType.Refresh} and
                                  [ObjectType] = {(int)ObjType.DataSource} and 
                                  [ObjectID] = {Source_Key}  
                            order by [UpdatedAt] desc;", true, resultParameters);
            if (DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
            {
                return false;
            }

            // An empty result changes neither field.
            if (Result.ToUpper().Contains(@"DS ERROR"))
            {// Update Error
                Default.dicDataSource[Source_Key].ErrorDictionaryMessage = Result;
            } else if (!string.IsNullOrEmpty(Result))
            {
                Default.dicDataSource[Source_Key].vDataSource_DictionaryMetadada = Result;
            }

            // Even with an empty result, the source is flagged as changed and marked Recharged.
            DSVariableArea.HasDataSourceChange = true;
            Default.dicDataSource[Source_Key].vDataSource_Status = DataSourceStatus.Recharged;
            // The server time is formatted like the other timestamps, with style 126 and a space
            // instead of T.
            Default.dicDataSource[Source_Key].vDataSource_UpdateMDic = SearchUpdatedAt = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj($@"
                    {DSConstantArea.SQLDATEFORMAT} 
                     SELECT Replace(convert(char(23), COALESCE(Getdate(),''), 126), 'T', ' ');").ToString();

            // With a known DealingProtocolKey, only that row is closed. Otherwise rows are matched
            // by entity, Refresh request, this process's PID, data source and the Select return
            // code.
            string SqlText = $@"
                            UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK)  
                                SET [ReturnCode] = {(int)ReturnCodeType.Executed}, [Return] = ''
                                    From [DealingProtocol] where {(
                                        DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey}" :
                                        $@"
                                        [Entity_Key] = {Default.vEntity_Key} and 
                                        [RequestCode] = {(int)RequestType.Refresh} and
                                        [Demandant_PID] = {DSConstantArea.EnvrmProcessID} and  
                                        [DataSource_Key] = {Source_Key}  and 
                                        [ReturnCode] = {(int)ReturnCodeType.Select}"
                                    )}";

            // Runs with the connector's own timeout, logging and retry settings.
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(SqlText,
                              DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                              DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                              DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null,false);
            return true;
        }

        /// <summary>
        /// Returns true only when three things hold. The first query yields 0, meaning no
        /// AgentProtocol row exists for a Refresh of this source. The second yields 1, meaning a
        /// DealingProtocol row does. SetDataSourceMapping then succeeds. Because &amp;&amp;
        /// short-circuits, the mapping is applied only when both queries agree.
        /// </summary>
        public static bool Check_Mapping_Process( int Source_Key )
        {
            if (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                            Select 1 FROM [AgentProtocol] WITH (NOLOCK) 
                                    Where [RequestCode] = {(int)RequestType.Refresh} and 
                                            ObjectID = {Source_Key} and 
                                            ObjectType = {(int)ObjType.DataSource};") == 0
                    &&
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                            Select 1 FROM [DealingProtocol] WITH (NOLOCK)  
                                    Where [RequestCode] = {(int)RequestType.Refresh} and 
                                            ObjectID = {Source_Key} and 
                                            ObjectType = {(int)ObjType.DataSource}") == 1
                    &&
                    SetDataSourceMapping(Source_Key)
               )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a heartbeat and a presence query in one batch and returns the other active users'
        /// names, or an empty string. Errors are logged and also give an empty string.
        /// </summary>
        public static string SnifferWatchDog()
        {
            string Return = string.Empty;
            try
            {                                                        

                // The batch first deletes sessions whose ActiveAt is more than 90 seconds old,
                // committing SQLBlockSize1K rows per transaction until none remain; a null
                // ActiveAt counts as now and is never removed. It then refreshes this RunID's
                // ActiveAt or inserts a new row, rolling back on error. Last, it joins the names
                // of other RunIDs on the same entity active within 15 seconds; a session seen 20
                // seconds ago is neither listed nor deleted.
                string SqlText = string.Format(@" 
                    SET DATEFORMAT ymd;
                    -- Sniffer - Watch Dog On

                    DECLARE @Rows INT = 1;
                    WHILE (@Rows > 0)
                    BEGIN
                        BEGIN TRANSACTION;

                        DELETE TOP ({0})
                        FROM [EntityUserSession] WITH (ROWLOCK)
                        WHERE DATEDIFF(SECOND, COALESCE(ActiveAt, GETDATE()), GETDATE()) > 90;

                        SET @Rows = @@ROWCOUNT;

                        COMMIT TRANSACTION;
                    END;

                
                BEGIN TRY
                    BEGIN TRANSACTION;
    
                    UPDATE [EntityUserSession]
                       SET [ActiveAt] = GETDATE()
                    WHERE RunID = @RunID;
    
                    IF @@ROWCOUNT = 0
                    BEGIN
                        INSERT INTO [EntityUserSession] (
                            Entity_Key, EntityID, User_Key, RunID, ActiveAt
                        )
                        VALUES (@Entity_Key, @EntityID,  @User_Key, @RunID, GETDATE());
                    END

                    COMMIT TRANSACTION;
                END TRY
                BEGIN CATCH
                    IF XACT_STATE() <> 0 ROLLBACK TRANSACTION;
                END CATCH;
                
                WITH UserActive AS (
                    SELECT 
                        eu.[User_Key], u.[UserName] AS User_Name  
                            FROM [EntityUserSession] AS eu WITH (NOLOCK) 
                                INNER JOIN [User] AS u WITH (NOLOCK) 
                                    ON u.[User_Key] = eu.[User_Key]
                                WHERE  eu.[RunID] <> @RunID AND 
                                       eu.[Entity_Key] = @Entity_Key AND 
                                       DATEDIFF(SECOND, COALESCE(eu.[ActiveAt], DATEADD(DAY, 1, GETDATE())), GETDATE()) BETWEEN 0 AND 15
                )
                SELECT 
                    STRING_AGG(User_Name, '; ') AS User_Names
                FROM 
                    UserActive;
                ", DatabaseObjects.LoadControl.RefreshControl.SQLBlockSize1K);

                // RunID is the process ID, so each running process keeps its own session row.
                Microsoft.Data.SqlClient.SqlParameter[] sqlParameters =
                        {
                            new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int)
                                { Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                            new Microsoft.Data.SqlClient.SqlParameter("@EntityID", SqlDbType.NVarChar, 200)
                                { Value = Default.vEntity_EntityID },
                            new Microsoft.Data.SqlClient.SqlParameter("@User_Key", SqlDbType.Int)
                                { Value = Default.vUser_Key.Trim() },
                            new Microsoft.Data.SqlClient.SqlParameter("@RunID", SqlDbType.NVarChar, 50)
                                { Value = DSConstantArea.EnvrmProcessID.Trim() },
                    };

                Return = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(SqlText, false,
                                                sqlParameters);
            }
            catch (System.Exception ex)
            {
                // The current notice text is added to the log entry for context.
                Default.DSUtilLog($"[DSError 003 - SnifferWatchDog], {DSInstanceControl.WatchDog_Notify}", Default.GetExceptionInformation(ex),
                                    DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive,true);
            }
            return Return;
        }

        /// <summary>
        /// Starts the watchdog only when it is stopped, after resetting its interval to
        /// Object_TimerInterval.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_On()
        {
            if (!AsyncUICntrlUserWatchDog.Enabled)
            {
                try
                {
                    if (AsyncUICntrlUserWatchDog.Interval != DSInstanceControl.Object_TimerInterval)
                    {
                        AsyncUICntrlUserWatchDog.Interval = DSInstanceControl.Object_TimerInterval;
                    }
                    AsyncUICntrlUserWatchDog.Start();
                }
                catch (System.Exception ex)
                {
                    Default.DSUtilLog($"[DSError 001 - AsyncUICntrlUserWatchDog_On], {DSInstanceControl.WatchDog_Notify}", Default.GetExceptionInformation(ex),
                                                     DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive,true);
                }
            }
        }

        /// <summary>
        /// Stops the watchdog if it is running; errors are logged, not thrown.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_Off()
        {
            if (AsyncUICntrlUserWatchDog.Enabled)
            {
                try
                {
                    AsyncUICntrlUserWatchDog.Stop();
                }
                catch (System.Exception ex)
                {
                    Default.DSUtilLog($"[DSError 002 - AsyncUICntrlUserWatchDog_Off], {DSInstanceControl.WatchDog_Notify}", Default.GetExceptionInformation(ex),
                                                     DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                }
            }
        }

        /// <summary>
        /// Maps a UIBlockUse code to the active area ID and display name. Every data-source variant
        /// uses the DataSource ID, so a "|DataSource|" block marker set by the watchdog applies to
        /// all of them. Unknown codes clear both fields.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_SetArea(int AreaCode)
        {
            switch (AreaCode)
            {
                case (int)UIBlockUse.Main: // Main
                    GALVAZAActivate_ID = UIBlockUse.Main.ToString();
                    GALVAZAActivateName = "Main";
                    break;
                case (int)UIBlockUse.Settings: // Settings
                    GALVAZAActivate_ID = UIBlockUse.Settings.ToString();
                    GALVAZAActivateName = "Settings";
                    break;
                case (int)UIBlockUse.ClientInformation: // "Client Information"
                    GALVAZAActivate_ID = UIBlockUse.ClientInformation.ToString();
                    GALVAZAActivateName = "Client Information";
                    break;
                case (int)UIBlockUse.Job: // "Job Scheduler"
                    GALVAZAActivate_ID = UIBlockUse.Job.ToString();
                    GALVAZAActivateName = "Job Scheduler";
                    break;
                case (int)UIBlockUse.DataWarehouse: // "Data warehouse"
                    GALVAZAActivate_ID = UIBlockUse.DataWarehouse.ToString();
                    GALVAZAActivateName = "DataWarehouse";
                    break;
                case (int)UIBlockUse.DataSource: // "Data source Information"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MS SQL Server";
                    break;
                case (int)UIBlockUse.DataSource_ODBC: // "Data source ODBC"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource ODBC";
                    break;
                case (int)UIBlockUse.DataSource_Odata: // "Data source Odata"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource Odata";
                    break;
                case (int)UIBlockUse.DataSource_Excel: // "Data source Excel"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MS Excel";
                    break;
                case (int)UIBlockUse.DataSource_CSV: // "Data source CSV"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource CSV";
                    break;
                case (int)UIBlockUse.DataSource_MSAccess:  // "DataSource MS Access"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MS Access";
                    break;
                case (int)UIBlockUse.DataSource_PostgreSQL:  // "DataSource PostgreSql"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource Postgres";
                    break;
                case (int)UIBlockUse.DataSource_GSheets:  // "DataSource GSheets"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource GSheets";
                    break;
                case (int)UIBlockUse.DataSource_MYSQL:  // "DataSource Mysql"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MySQL";
                    break;
                case (int)UIBlockUse.DataSource_ORACLE:  // "DataSource Oracle"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource Oracle";
                    break;
                case (int)UIBlockUse.DataSource_SQLITE:  // "DataSource Sqlite"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource SQLite";
                    break;
                case (int)UIBlockUse.DataSource_MARIADB:  // "DataSource MariaDB"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MariaDB";
                    break;
                case (int)UIBlockUse.DataSource_CLICKUP:  // "DataSource ClickUp"
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource ClickUp";
                    break;
                default:
                    GALVAZAActivate_ID = string.Empty;
                    GALVAZAActivateName = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Makes sure the ping timer runs. A timer whose interval differs from CyclicTimerInterval
        /// has not been wired yet, so the full setup runs; otherwise the timer is just started. An
        /// exception also falls back to the full setup.
        /// </summary>
        public static void LoadPingTableON()
        {
            try
            {
                if (!LoadCntrlPingTableClock.Enabled)
                {
                    if (LoadCntrlPingTableClock.Interval != DSInstanceControl.CyclicTimerInterval)
                    {
                        LoadCntrlPingTable_Clock();
                    }
                    else
                    {
                        LoadCntrlPingTableClock.Start();
                    }
                }
            }
            catch (System.Exception)
            { LoadCntrlPingTable_Clock(); }
        }

        /// <summary>
        /// Wires and starts the ping timer for runs outside an active interface. It pings once
        /// straight away, so the first ping does not wait a full interval.
        /// </summary>
        public static void LoadCntrlPingTable_Clock()
        {
            if (DSConstantArea.IsActiveInterface)
            {
                return;
            }
            if (!LoadCntrlPingTableClock.Enabled)
            {
                // The interval doubles as the wiring flag: the handler is set only when the
                // interval has to change.
                if (LoadCntrlPingTableClock.Interval != DSInstanceControl.CyclicTimerInterval)
                {
                    LoadCntrlPingTableClock.Interval = DSInstanceControl.CyclicTimerInterval;
                    // Removing before adding keeps a single subscription, because delegates for
                    // the same static method compare equal and -= removes a matching one.
                    LoadCntrlPingTableClock.Elapsed -= new ElapsedEventHandler(LoadCntrlPingTable_OnTimedEvent);
                    LoadCntrlPingTableClock.Elapsed += new ElapsedEventHandler(LoadCntrlPingTable_OnTimedEvent);
                }
                LoadCntrlPingTableClock.Start();
                // The immediate ping happens only if the start took effect.
                if (LoadCntrlPingTableClock.Enabled)
                {
                    DatabaseObjects.LoadControl.RefreshControl.PingStatement();
                }
            }
        }

        /// <summary>
        /// Pings on every tick. Unlike the line-counter handler, it does not stop the timer around
        /// its work.
        /// </summary>
        private static void LoadCntrlPingTable_OnTimedEvent(object source, ElapsedEventArgs e)
        {
            DatabaseObjects.LoadControl.RefreshControl.PingStatement();
        }

        /// <summary>
        /// Wires the line-counter timer on first use, which UpdLinesActivate records, and starts
        /// it. It does nothing in an active interface or while the timer already runs.
        /// </summary>
        public static void LineCounter_Clock()
        {
            if (DSConstantArea.IsActiveInterface)
            {
                return;
            }
            if (!RefreshUpdatedLineCounter.Enabled)
            {
                if (!UpdLinesActivate)
                {
                    UpdLinesActivate = true;
                    RefreshUpdatedLineCounter.Interval = DSInstanceControl.CyclicTimerInterval;
                    // Same remove-then-add pattern as the ping timer, so repeated setup keeps one
                    // handler.
                    RefreshUpdatedLineCounter.Elapsed -= new ElapsedEventHandler(LineCounter_OnTimedEvent);
                    RefreshUpdatedLineCounter.Elapsed += new ElapsedEventHandler(LineCounter_OnTimedEvent);
                }
                RefreshUpdatedLineCounter.Start();
            }
        }
        /// <summary>
        /// Stops the timer while UpdateLineCount runs, so a slow update is not re-entered by the
        /// next tick. The finally restarts the timer even when the update throws. A tick that
        /// arrives after the timer was stopped elsewhere is ignored.
        /// </summary>
        private static void LineCounter_OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (RefreshUpdatedLineCounter.Enabled)
            {
                RefreshUpdatedLineCounter.Stop();
                try
                {
                    DatabaseObjects.LoadControl.RefreshControl.UpdateLineCount();
                }
                catch
                { return; }
                finally
                {
                    if (!RefreshUpdatedLineCounter.Enabled)
                    {
                        RefreshUpdatedLineCounter.Start();
                    }
                }
            }
        }

    }
}
