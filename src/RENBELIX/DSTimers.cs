/*
 * Runs four System.Timers timers held in static properties: one builds control column lists for
 * every statement in the background, one polls the metadata database to keep this process's
 * session row fresh and to detect other users and saves on the open entity, and two call a ping
 * routine and a line refresh each cycle. Each *_Clock method sets its timer's interval, attaches
 * the handler and starts it, so it must run before any tick. State is shared through static fields
 * on Default, DSInstanceControl and DSConstantArea, chiefly BuildColumnsList, which a pass moves
 * from Ready through Running to Done and which GTurnOffBuildColumnsList can set to Wait to stop a
 * pass early. The watchdog also checks busy data sources and, when the agent has finished a
 * mapping for one, loads the result through Check_Mapping_Process and SetDataSourceMapping.
 */
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// All members are static, so the process has one set of these timers and one copy of the
    /// activation fields, shared by whatever thread the Elapsed handlers run on.
    /// </summary>
    public static class DSTimers
    {
        /// <summary>
        /// Fires RefreshControl.PingStatement once per DSInstanceControl.CyclicTimerInterval after
        /// LoadCntrlPingTable_Clock has set it up.
        /// </summary>
        public static Timer LoadCntrlPingTableClock { get; set; } = new Timer();
        /// <summary>
        /// Drives Default.RefreshUpdtline. Its handler stops it during the call and restarts it
        /// afterwards.
        /// </summary>
        public static Timer LoadCntrlUpdLinesClock { get; set; } = new Timer();
        /// <summary>
        /// The watchdog timer. Its interval changes over time: 500 ms after
        /// AsyncUICntrlUserWatchDog_On, CTL_UI_TimerInterval while an entity is being watched, and
        /// CTL_UI_TimeMXIntervl while the handler finds nothing to watch.
        /// </summary>
        public static Timer AsyncUICntrlUserWatchDog { get; set; } = new Timer();
        /// <summary>
        /// Triggers a single column build pass. The handler stops it on the first tick and does not
        /// start it again.
        /// </summary>
        public static Timer AsyncUICntrlEnableTableItems { get; set; } = new Timer();
        /// <summary>
        /// Set only by AsyncUICntrlUserWatchDog_SetArea to a UIBlockUse name, or to empty for an
        /// unknown area code.
        /// </summary>
        public static string GALVAZAActivate_ID = string.Empty;
        /// <summary>
        /// Display name paired with GALVAZAActivate_ID, set in the same switch case.
        /// </summary>
        public static string GALVAZAActivateName = string.Empty;

        #region AsyncUICntrlEnableTableItems
        /// <summary>
        /// Schedules the column build pass at half the cyclic interval. For example, a
        /// CyclicTimerInterval of 2000 gives a first tick after 1000 ms.
        /// </summary>
        public static void AsyncUICntrlEnableTableItems_Clock()
        {
            AsyncUICntrlEnableTableItems.Interval = DSInstanceControl.CyclicTimerInterval / 2;
            AsyncUICntrlEnableTableItems.Elapsed += AsyncUICntrlEnableTableItems_OnTimedEvent;
            AsyncUICntrlEnableTableItems.Start();
        }
        /// <summary>
        /// Builds control column lists in two passes over Default.dicStatement. The first pass uses
        /// the dictionary column list where one exists, and the second falls back to mapping from
        /// the SQL text. BuildColumnsList is read before every statement so that
        /// GTurnOffBuildColumnsList can end the pass between statements.
        /// </summary>
        private static void AsyncUICntrlEnableTableItems_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Stopped first so that a long pass is never re-entered by the next tick. Nothing here
            // restarts it, so a later pass needs another Start.
            AsyncUICntrlEnableTableItems.Stop();
            // Work starts only from Ready. Any other status skips the work, but the assignment
            // after this block still leaves the status at Done.
            if (Default.BuildColumnsList == DSConstantArea.BuildColumnsListStatus.Ready)
            {
                // Claiming Running before any work lets GTurnOffBuildColumnsList see a pass in
                // progress and ask it to stop by setting Wait.
                Default.BuildColumnsList = DSConstantArea.BuildColumnsListStatus.Running;
                // With no data sources there is nothing to map, and the status goes straight to
                // Done.
                if (Default.dicDataSource.Count > 0)
                {
                    // The agent check runs only while the cached flag is false, so once it is true
                    // it is not re-evaluated.
                    if (!Default.DSAgentRunning)
                        Default.DSAgentRunning = Default.DSThisRunningApplication(Default.AppServiceAgentNameArray);

                    Default.BuildColumnsList = DSConstantArea.BuildColumnsListStatus.Running;
                    Default.DSUtilLog("        Start of optimization of the active interface, columns with source definitions, transformations and destination.", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                    // Any exception inside the passes, including a statement whose data source key
                    // is missing from dicDataSource, ends the whole pass silently. The status is
                    // still set to Done afterwards.
                    try
                    {
                        string LastName;
                        DSStatement dSStatement;
                        string StatementTemp;
                        // The fast first pass is skipped when DSCNTCONVETVERS is set. In that case
                        // every eligible statement goes through the remapping in the second pass
                        // instead.
                        if (!Default.DSCNTCONVETVERS)
                        {
                            // LastName holds the data source name last written to the log, so the
                            // source header is logged again only when consecutive statements come
                            // from a different source.
                            LastName = string.Empty;

                            foreach (KeyValuePair<int, DSStatement> kvp in Default.dicStatement)
                            {
                                // Checked once per statement. A Wait from GTurnOffBuildColumnsList
                                // therefore takes effect after the statement in progress finishes.
                                if (Default.BuildColumnsList != DSConstantArea.BuildColumnsListStatus.Running)
                                    break;

                                dSStatement = kvp.Value;
                                // Only statements that still have no control column list are
                                // processed, so statements built by an earlier pass are left
                                // alone.
                                if (string.IsNullOrEmpty(dSStatement.Work_CtrlColumnSList))
                                {
                                    // The light form of the SQL is computed once and cached in
                                    // vStatement_SQLStatement_Light. The same text is then copied
                                    // into the load statement, the temp statement and the local
                                    // StatementTemp.
                                    dSStatement.Work_LoadStatement = dSStatement.Work_StatementTemp = StatementTemp = 
                                        dSStatement.vStatement_SQLStatement_Light = 
                                            string.IsNullOrEmpty(dSStatement.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(dSStatement.vStatement_SQLStatement) : dSStatement.vStatement_SQLStatement_Light;

                                    // Only statements whose dictionary already holds columns are
                                    // handled here. The rest are left for the slower second pass.
                                    if (dSStatement.vStamentColumnsList.Count > 0)
                                    {
                                        // An empty LastName means nothing has been logged yet in
                                        // this pass, so the section heading is written once.
                                        if (string.IsNullOrEmpty(LastName))
                                            Default.DSUtilLog("          Release of the table with the Dictionary ready, fast load", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                        if (LastName != Default.dicDataSource[dSStatement.vStatement_DataSource_Key].vDataSource_Name)
                                        {
                                            LastName = Default.dicDataSource[dSStatement.vStatement_DataSource_Key].vDataSource_Name;
                                            Default.DSUtilLog("         " + LastName + ":", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                        }

                                        Default.DSUtilLog("           " + dSStatement.vStatement_Name_Statement + ":", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                        // Validation here uses the light statement. Whether it
                                        // succeeded is judged only by whether Work_CtrlColumnSList
                                        // is still empty afterwards.
                                        Default.ValidCtrColumnLst(dSStatement, dSStatement.vStatement_SQLStatement_Light);

                                        if (string.IsNullOrEmpty(dSStatement.Work_CtrlColumnSList))
                                            Default.DSUtilLog("           " + dSStatement.vStatement_Name_Statement + ": Optimization failed!", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                    }

                                }
                            }
                        }

                        // Reset so that the second pass logs its own source headers from the
                        // start.
                        LastName = string.Empty;

                        // The second pass also stops when a UI refresh is on, the UI is inactive,
                        // no entity is open, or the status has left Running.
                        foreach (KeyValuePair<int, DSStatement> kvp in Default.dicStatement)
                        {
                            if (DSInstanceControl.CTL_UI_Refresh_On || !DSConstantArea.UIAtive || string.IsNullOrEmpty(Default.vEntity_Key) || Default.BuildColumnsList != DSConstantArea.BuildColumnsListStatus.Running)
                                break;

                            dSStatement = kvp.Value;

                            // Shows the name of the statement being processed on the UI task line.
                            RefreshUIDisplay.DSTskEvCpLine = dSStatement.vStatement_Name_Statement;

                            // Fills in the table name only when it is missing, so an existing name
                            // is never overwritten.
                            if (string.IsNullOrEmpty(dSStatement.vStatement_DsTableName))
                                RENBELIXMapping.SetTableName(dSStatement);

                            // Statements that already have a list are skipped, as are statements
                            // from ODBC and ClickUp sources. Those sources never get a control
                            // column list from this pass.
                            if (string.IsNullOrEmpty(dSStatement.Work_CtrlColumnSList) && Default.dicDataSource[dSStatement.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSourceType.ODBC_Database && 
                                    Default.dicDataSource[dSStatement.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSourceType.ClickUp_API)
                            {
                                // With DSCNTCONVETVERS set, every eligible statement is forced
                                // through the remap branch below.
                                if (Default.DSCNTCONVETVERS)
                                    dSStatement.Work_Ctrl_RemapReset = true;

                                // Remapping needs dictionary metadata on the data source and the
                                // remap flag on the statement. Otherwise the statement is left
                                // unchanged.
                                if (!string.IsNullOrEmpty(Default.dicDataSource[dSStatement.vStatement_DataSource_Key].vDataSource_DictionaryMetadada) && dSStatement.Work_Ctrl_RemapReset)
                                {
                                    // This recomputes the light statement only if the first pass
                                    // did not already produce the list.
                                    if (string.IsNullOrEmpty(dSStatement.Work_CtrlColumnSList))
                                        dSStatement.Work_LoadStatement = dSStatement.Work_StatementTemp = StatementTemp =
                                            dSStatement.vStatement_SQLStatement_Light =
                                            string.IsNullOrEmpty(dSStatement.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(dSStatement.vStatement_SQLStatement) : dSStatement.vStatement_SQLStatement_Light;

                                    // Holds the list derived from the SQL text, so it can be
                                    // restored if validation clears the list. It stays empty when
                                    // the dictionary already had columns.
                                    string samlOfCtrlColumn = string.Empty;
                                    // With no dictionary columns, the list is derived from the
                                    // load statement. Remapping and RemapReset are both raised
                                    // around the two mapping calls and then lowered, so RemapReset
                                    // is false after this block.
                                    if (dSStatement.vStamentColumnsList.Count == 0)
                                    {
                                        Default.DSUtilLog("              *2  Dictionary statement Column (ColumnsList)is null.", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                        samlOfCtrlColumn = dSStatement.Work_CtrlColumnSList = RENBELIXMapping.GetColumnList_byStatement(dSStatement.Work_LoadStatement, dSStatement);
                                        dSStatement.Work_Ctrl_Remapping = dSStatement.Work_Ctrl_RemapReset = true;
                                        RENBELIXMapping.BuildColumnListbyColumnsList(dSStatement);
                                        RENBELIXMapping.NMappingTable(ref dSStatement);
                                        dSStatement.Work_Ctrl_Remapping = dSStatement.Work_Ctrl_RemapReset = false;
                                    }

                                    // Runs whether the columns came from the dictionary or were
                                    // just derived from the SQL.
                                    RENBELIXMapping.PolishingCtrlColumn(dSStatement);

                                    // Logs the source header on a change of source. The slow-load
                                    // heading is added only before the first header of this pass.
                                    if (LastName != Default.dicDataSource[dSStatement.vStatement_DataSource_Key].vDataSource_Name)
                                    {
                                        if (string.IsNullOrEmpty(LastName))
                                            Default.DSUtilLog("          Forced load with tables without the Dictionary ready, slow load", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                        LastName = Default.dicDataSource[dSStatement.vStatement_DataSource_Key].vDataSource_Name;
                                        Default.DSUtilLog("         " + LastName + ":", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                    }

                                    Default.DSUtilLog("           " + dSStatement.vStatement_Name_Statement + ":", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                    // Unlike the first pass, validation here is done against
                                    // Work_LoadStatement rather than the light statement.
                                    Default.ValidCtrColumnLst(dSStatement, dSStatement.Work_LoadStatement);

                                    if (string.IsNullOrEmpty(dSStatement.Work_CtrlColumnSList))
                                        Default.DSUtilLog("           " + dSStatement.vStatement_Name_Statement + ": Optimization failed!", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                    // Falls back to the derived list. For example, if the SQL gave
                                    // "A,B" and validation left the list empty, the list becomes
                                    // "A,B" again and ClearCtrlColumn runs. If nothing was
                                    // derived, the list stays empty.
                                    if (string.IsNullOrEmpty(dSStatement.Work_CtrlColumnSList))
                                    {
                                        dSStatement.Work_CtrlColumnSList = samlOfCtrlColumn;
                                        RENBELIXMapping.ClearCtrlColumn(dSStatement);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Done is set inside the Ready branch, ending the Wait loop in
                // GTurnOffBuildColumnsList.
                Default.BuildColumnsList = DSConstantArea.BuildColumnsListStatus.Done;
                Default.DSUtilLog("        End", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
            }
            // Reached on every tick, so a tick that found Running, Wait or Done also leaves the
            // status at Done. For example, Wait becomes Done here.
            Default.BuildColumnsList = DSConstantArea.BuildColumnsListStatus.Done;
        }
        /// <summary>
        /// Stops a pending or running column build and blocks the calling thread until that pass
        /// reports Done. When display is true, it also puts a waiting message on the UI task line.
        /// </summary>
        public static void GTurnOffBuildColumnsList(bool display = false)
        {
            try
            {
                // The timer is armed but its pass has not begun yet. Stopping it and marking Done
                // cancels the pass without any waiting.
                if (AsyncUICntrlEnableTableItems.Enabled && Default.BuildColumnsList == DSConstantArea.BuildColumnsListStatus.Ready)
                {
                    AsyncUICntrlEnableTableItems.Stop();
                    Default.BuildColumnsList = DSConstantArea.BuildColumnsListStatus.Done;
                }
                // The loop runs only when a pass may be active. A pass that is already Done
                // returns at once.
                if (Default.BuildColumnsList != DSConstantArea.BuildColumnsListStatus.Done)
                {
                    do
                    {
                        // Only a Running pass is switched to Wait. The handler's loops test for
                        // Running, so they break after the current statement.
                        if (Default.BuildColumnsList == DSConstantArea.BuildColumnsListStatus.Running)
                        {
                            Default.DSUtilLog("G Turn Off Build Columns List", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                            Default.BuildColumnsList = DSConstantArea.BuildColumnsListStatus.Wait;
                            if (display)
                                RefreshUIDisplay.DSTskEvCpLine = "          There is a process being completed in the background. Waiting for resources to be released to initialize the new process...";
                        }
                        // Polls at 30 percent of DefaultTimeThreadSleep. For example, 1000 gives
                        // 300 ms between checks. If the status was Ready with the timer stopped,
                        // the loop sleeps once, finds no Wait and exits.
                        System.Threading.Thread.Sleep((int)(0.3 * DSConstantArea.DefaultTimeThreadSleep));
                    }
                    while (Default.BuildColumnsList == DSConstantArea.BuildColumnsListStatus.Wait);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Light Watch Dog On-line 03.2022
        /// <summary>
        /// Resets the watchdog notice, block list and flags, then arms the watchdog only when a UI
        /// is active. Without a UI, the timer is never started.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_Clock()
        {
            DSInstanceControl.CTL_UI_WDogNotify = DSInstanceControl.CTL_UI_WDogMkBlock = string.Empty;
            DSInstanceControl.CTL_UI_WDogEnabled = DSInstanceControl.CTL_UI_Refresh_On = false;

            if (DSConstantArea.UIAtive)
            {
                DSInstanceControl.CTL_UI_WDogEnabled = true;
                // Overwritten at once: AsyncUICntrlUserWatchDog_On finds the timer stopped and
                // sets 500 ms before starting it. The first tick therefore comes after 500 ms, by
                // which time the handler below is attached.
                AsyncUICntrlUserWatchDog.Interval = 100;
                AsyncUICntrlUserWatchDog_On();
                AsyncUICntrlUserWatchDog.Elapsed += AsyncUICntrlUserWatchDog_OnTimedEvent;
                if (DSInstanceControl.CTL_UI_WDogEnabled)
                    AsyncUICntrlUserWatchDog.Start();
            }
        }
        /// <summary>
        /// One watchdog tick. It stops the timer, refreshes this process's session row, and when
        /// other users are active on the entity it checks the entity's saved stamps. It then loads
        /// any finished data source mapping and restarts the timer at 500 ms from the finally
        /// block.
        /// </summary>
        private static void AsyncUICntrlUserWatchDog_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Stopping first keeps ticks from overlapping while the SQL round trips run.
            AsyncUICntrlUserWatchDog_Off();
            // Stays false for the whole tick and is set back to true in the finally block.
            DSInstanceControl.CTL_UI_WDogEnabled = false;
            string DisplayMessageAction = string.Empty;

            // Returns before the try, so the finally is skipped. The timer is started here
            // directly, keeping the longer interval, because AsyncUICntrlUserWatchDog_On would
            // put the interval back to 500 ms.
            if (DSInstanceControl.CTL_UI_Refresh_On || !DSConstantArea.UIAtive || string.IsNullOrEmpty(Default.vEntity_Key))
            {
                // While there is nothing to watch, the tick repeats at CTL_UI_TimeMXIntervl until
                // a refresh ends or an entity is opened.
                AsyncUICntrlUserWatchDog.Interval = DSInstanceControl.CTL_UI_TimeMXIntervl;
                AsyncUICntrlUserWatchDog.Start();
                return;
            }

            try
            {
                // Restores the normal polling interval after an idle period at
                // CTL_UI_TimeMXIntervl.
                if (AsyncUICntrlUserWatchDog.Interval != DSInstanceControl.CTL_UI_TimerInterval)
                    AsyncUICntrlUserWatchDog.Interval = DSInstanceControl.CTL_UI_TimerInterval;

                // The result is a "; " separated list of the other users active on this entity. An
                // empty result means no other user, or a failed query.
                DSInstanceControl.CTL_UI_WDogActive = SnifferWatchDog();

                // int.Parse throws on a non-numeric entity key. The outer catch then ends the
                // tick, and the finally block still restarts the timer.
                List<SqlParameter> parameters = new List<SqlParameter>() {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) {
                        Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                    new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {
                        Value = Default.vEntity_EntityID },
                    new SqlParameter("@User_Key", SqlDbType.Int) {
                        Value = Default.vUser_Key.Trim() },
                    new SqlParameter("@RunID", SqlDbType.NVarChar, 50) {
                        Value = DSConstantArea.EnvrmProcessID.Trim() }
                };

                // A return inside the try still runs the finally block, so the timer restarts at
                // 500 ms.
                if (string.IsNullOrEmpty(Default.vEntity_Key))
                    return;

                // The saved stamps are compared only when another user is active, because only
                // another user can have saved the entity.
                if (!string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogActive))
                {
                    // Keeps the notice from before the checks, so that it is logged only when it
                    // changes.
                    DisplayMessageAction = DSInstanceControl.CTL_UI_WDogNotify;

                    // Style 126 gives an ISO 8601 timestamp. Replacing the T with a space makes a
                    // 23-character string in the same format as the stored
                    // Default.vEntity_UpdatedAt.
                    string sQuery =
                        DSConstantArea.SQLDATEFORMAT + @"
                                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt FROM Entity (nolock) 
                                WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = @Entity_Key";

                    if (parameters == null || parameters.Count == 0)
                        Default.DSUtilLog("SqlParameter Empty!", "_", Default.gAppCnstETLProdNam, 0, false, DSLog.bDebug_on, false, true, 0, 0);

                    SqlParameter[] sqlParameters = SqlParameterHelper.ConvertToSqlParameterArray(parameters);

                    string result = MainConnector.MetaDataSystem.ExecuteScalar_String(sQuery, false, sqlParameters);

                    // An unchanged UpdatedAt skips the detailed query. The new value is stored
                    // after the read, so the next tick compares against it.
                    if (Default.vEntity_UpdatedAt != result)
                    {
                        DSInstanceControl.CTL_UI_WDogNotify = "";
                        try
                        {
                            // A separate connection is opened to test the metadata database. A
                            // successful open clears ConnectionFailure, and a failed one sets it.
                            using (SqlConnection connection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                            {
                                try
                                {
                                    connection.Open();
                                    MainConnector.MetaDataSystem.ConnectionFailure = false;
                                }
                                catch (Exception ex)
                                {
                                    // Setting CTL_UI_WDogActive to "_" keeps it non-empty, so the
                                    // disconnection notice is treated like an active-user notice.
                                    DSInstanceControl.CTL_UI_WDogNotify = "Metadata disconnected. Saving and remote exchanges are offline. Trying to reconnect.";
                                    if (string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogActive))
                                        DSInstanceControl.CTL_UI_WDogActive = "_";
                                    // Only the first failure in a row reports the error. While
                                    // ConnectionFailure stays true, later failing ticks just
                                    // return.
                                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                                    {
                                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                                        // When the UpdatedAt query also returned nothing, the
                                        // failure is recorded without posting an error message or
                                        // writing a log entry.
                                        if (DSInstanceControl.CTL_UI_WDogActive == "_" && string.IsNullOrEmpty(result))
                                        {
                                            DSInstanceControl.CTL_UI_WDogActive = "_";
                                            return;
                                        }

                                        RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + Default.gAppCnstMessIPv4Metadata + "; " + ex.Message, false);

                                        Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 40, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                                    }
                                    // Every failed open ends the tick here, and the finally block
                                    // restarts the timer.
                                    return;
                                }

                                // In ADO.NET a CommandTimeout of 0 means the command waits without
                                // a time limit.
                                SqlCommand reader_command = new SqlCommand("", connection) { CommandTimeout = 0 };
                                try
                                {
                                    SqlParameter[] sqlParameterArray = SqlParameterHelper.ConvertToSqlParameterArray(parameters);

                                    // Column order read below: 0 ETL saved, 1 ETL user, 2 Source
                                    // saved, 3 Source user, 4 Job saved, 5 Job user, 6 Setting
                                    // saved, 7 Setting user, 8 ClientInfo saved, 9 ClientInfo
                                    // user, 10 UpdatedAt. Changing the SELECT means changing every
                                    // GetValue index.
                                    reader_command.CommandText = DSConstantArea.SQLDATEFORMAT + @"
                                                SELECT
                                                Replace(convert(char(23), [Page_ETL_SavedAt], 126), 'T', ' ') as ETL_SavedAt,User_ETL = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_ETL_EditingUser), 
                                                Replace(convert(char(23), [Page_Source_SavedAt], 126), 'T', ' ') as Source_SavedAt,User_Source = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_Source_EditingUser), 
                                                Replace(convert(char(23), [Page_Job_SavedAt], 126), 'T', ' ') as Job_SavedAt, User_Job = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_Job_EditingUser) ,
                                                Replace(convert(char(23), [Page_Setting_SavedAt], 126), 'T', ' ') as Setting_SavedAt, User_Setting = (SELECT[UserName] FROM [User](nolock) where[User_Key] = Entity.Page_Setting_EditingUser) ,
                                                Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126), 'T', ' ') as ClientInfo_SavedAt, User_ClientInfo = (SELECT[UserName] FROM [User](nolock)  where[User_Key] = Entity.Page_ClientInfo_EditingUser),
                                                Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt  
                                                FROM Entity (nolock) WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = @Entity_Key";

                                    reader_command.Parameters.AddRange(sqlParameterArray);
                                    SqlDataReader reader = reader_command.ExecuteReader();

                                    string DsMetadataUser = string.Empty;
                                    // At most one row is used, because of the break at the end of
                                    // the loop body.
                                    while (reader.Read())
                                    {
                                        // A saved stamp that differs from the one loaded locally,
                                        // together with a non-empty editing user, means another
                                        // user saved that page. The editing user's name is then
                                        // shown in the notice.
                                        if (Default.vEntity_ETL_SavedAt != reader.GetValue(0).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(reader.GetValue(1).ToString().Trim()))
                                            {
                                                DsMetadataUser = "Runtime mode! " + reader.GetValue(1).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                // Overwrites the line above, so only this message
                                                // text is ever used.
                                                DsMetadataUser = reader.GetValue(1).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                // The notice is replaced, not appended. When several
                                                // pages changed, the last one checked wins, in the
                                                // order ETL, Setting, ClientInfo, Job, Source.
                                                if (!DSInstanceControl.CTL_UI_WDogNotify.Contains(DsMetadataUser))
                                                    DSInstanceControl.CTL_UI_WDogNotify = DsMetadataUser;

                                                // WDogMkBlock is a string of pipe-wrapped UIBlockUse
                                                // names such as "|Main||Settings|". The Contains
                                                // check keeps each name from being added twice.
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.Main}|";

                                                Default.DSUtilLog(DsMetadataUser, "Main  Instance : " + DSInstanceControl.RunIDInstance_Old.Trim() + " PID :" + DSConstantArea.EnvrmProcessID, Default.gAppCnstETLProdNam, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                                            }
                                        }

                                        // A Settings save blocks both Main and Settings.
                                        if (Default.vEntity_Page_Setting_SavedAt != reader.GetValue(6).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(reader.GetValue(7).ToString().Trim()))
                                            {
                                                DsMetadataUser = "Runtime mode! " + reader.GetValue(7).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DsMetadataUser = reader.GetValue(7).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!DSInstanceControl.CTL_UI_WDogNotify.Contains(DsMetadataUser))
                                                    DSInstanceControl.CTL_UI_WDogNotify = DsMetadataUser;
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.Main}|";
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Settings}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.Settings}|";

                                                Default.DSUtilLog(DsMetadataUser, "Settings Instance: " + DSInstanceControl.RunIDInstance_Old.Trim() + " PID: " + DSConstantArea.EnvrmProcessID, Default.gAppCnstETLProdNam, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                                            }
                                        }

                                        // A ClientInfo save blocks Main and ClientInformation.
                                        if (Default.vEntity_ClientInfo_SavedAt != reader.GetValue(8).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(reader.GetValue(9).ToString().Trim()))
                                            {
                                                DsMetadataUser = "Runtime mode! " + reader.GetValue(9).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DsMetadataUser = reader.GetValue(9).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!DSInstanceControl.CTL_UI_WDogNotify.Contains(DsMetadataUser))
                                                    DSInstanceControl.CTL_UI_WDogNotify = DsMetadataUser;
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.Main}|";
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.ClientInformation}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.ClientInformation}|";

                                                Default.DSUtilLog(DsMetadataUser, "Information Instance: " + DSInstanceControl.RunIDInstance_Old.Trim() + " PID: " + DSConstantArea.EnvrmProcessID, Default.gAppCnstETLProdNam, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                                            }
                                        }

                                        // A Job save blocks Main and Job.
                                        if (Default.vEntity_Job_SavedAt != reader.GetValue(4).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(reader.GetValue(5).ToString().Trim()))
                                            {
                                                DsMetadataUser = "Runtime mode! " + reader.GetValue(5).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DsMetadataUser = reader.GetValue(5).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!DSInstanceControl.CTL_UI_WDogNotify.Contains(DsMetadataUser))
                                                    DSInstanceControl.CTL_UI_WDogNotify = DsMetadataUser;

                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.Main}|";
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Job}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.Job}|";

                                                Default.DSUtilLog(DsMetadataUser, "Job Scheduler Instance: " + DSInstanceControl.RunIDInstance_Old.Trim() + " PID: " + DSConstantArea.EnvrmProcessID, Default.gAppCnstETLProdNam, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                                            }
                                        }

                                        // A Source save blocks DataSource as well as Main.
                                        if (Default.vEntity_Source_SavedAt != reader.GetValue(2).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(reader.GetValue(3).ToString().Trim()))
                                            {
                                                DsMetadataUser = "Runtime mode! " + reader.GetValue(3).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DsMetadataUser = reader.GetValue(3).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!DSInstanceControl.CTL_UI_WDogNotify.Contains(DsMetadataUser))
                                                    DSInstanceControl.CTL_UI_WDogNotify = DsMetadataUser;
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($" |{UIBlockUse.Main}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.Main}|";
                                                if (!DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.DataSource}|"))
                                                    DSInstanceControl.CTL_UI_WDogMkBlock += $"|{UIBlockUse.DataSource}|";

                                                Default.DSUtilLog(DsMetadataUser, "DataSource Instance: " + DSInstanceControl.RunIDInstance_Old.Trim() + " PID: " + DSConstantArea.EnvrmProcessID, Default.gAppCnstETLProdNam, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                                            }
                                        }

                                        if (string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
                                        {
                                            if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|"))
                                                Default.vEntity_License = (int)General.UINonLiteMode;

                                            DSInstanceControl.CTL_UI_WDogMkBlock = DSInstanceControl.CTL_UI_WDogMkBlock.Replace("||", "|");
                                        }
                                        // Storing the stamp makes later ticks skip the detailed
                                        // query until the entity row changes again.
                                        Default.vEntity_UpdatedAt = reader.GetValue(10).ToString().Trim();
                                        break;
                                    }
                                    reader.Close();
                                }
                                catch (Exception sqlExc)
                                {
                                    // Read errors are logged only. The notice and block list keep
                                    // whatever was set before the error.
                                    Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(sqlExc).ToString(), Default.gAppCnstETLProdNam, 40, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other error is logged and ends the tick. The finally block still
                            // restarts the timer.
                            Default.DSUtilLog("[DS ERROR: ERL 7," + DSToolkitBase.LineNumber().ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                            return;
                        }
                    }

                    // Logs the notice only when it differs from the value kept before the checks,
                    // so a steady notice is not logged on every tick.
                    if (!DisplayMessageAction.Equals(DSInstanceControl.CTL_UI_WDogNotify))
                        Default.DSUtilLog(DSInstanceControl.CTL_UI_WDogNotify, "", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                }

                // Because && binds tighter than ||, Check_Mapping_Process runs only for Busy
                // sources. The first Busy source whose mapping is loaded ends the loop, so at most
                // one mapping is loaded per tick.
                if (!MainConnector.MetaDataSystem.ConnectionFailure)
                {
                    foreach (KeyValuePair<int, DSDatasource> dataSource in Default.dicDataSource)
                    {
                        if (MainConnector.MetaDataSystem.ConnectionFailure || 
                                dataSource.Value.vDataSource_Status == DataSourceStatus.Busy && Check_Mapping_Process(dataSource.Value.vDataSource_Key))
                            break;
                    }
                }

                return;
            }
            catch
            {
                return;
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, so the timer
                // restarts at 500 ms and any longer interval set above is replaced.
                DSInstanceControl.CTL_UI_WDogEnabled = true;
                AsyncUICntrlUserWatchDog_On();
            }
        }

        /// <summary>
        /// Loads the latest Map result for one data source of the open entity from DealingProtocol
        /// into the data source entry. It then marks the source Recharged, stamps it with the
        /// server time, and sets this process's running Map requests for that source to Ready.
        /// </summary>
        public static bool SetDataSourceMapping(int Source_Key)
        {
            string update_stamp = "";

            // The dicDataSource indexer throws when Source_Key is missing. The update_stamp kept
            // here is replaced further down by the server time.
            if (!string.IsNullOrEmpty(Default.dicDataSource[Source_Key].vDataSource_UpdateMDic))
                update_stamp = Default.dicDataSource[Source_Key].vDataSource_UpdateMDic.ToString();
            else
                Default.dicDataSource[Source_Key].vDataSource_UpdateMDic = "";

            // Source_Key is an int, so interpolating it adds only digits. The newest row by
            // UpdatedAt wins when several Map results exist.
            string ColumnsList = MainConnector.MetaDataSystem.ExecuteScalar_String(
                    $@"
                    SELECT top 1 [Return] 
                        FROM [DealingProtocol] WITH(NOLOCK) 
                            where [RequestCode] = {(int)DSAgentRequestCode.Map} and 
                                    [Entity_Key] = @Entity_Key and 
                                    [DataSource_Key] = {Source_Key}  
                            order by [UpdatedAt] desc;", true,
                    new SqlParameter[] { new SqlParameter("@Entity_Key", (object)Default.vEntity_Key ?? DBNull.Value) });

            // When ConnectionFailure is set after the query, nothing is stored and the source
            // stays as it was.
            if (MainConnector.MetaDataSystem.ConnectionFailure)
                return false;

            // Text containing "DS ERROR" in any case is kept as the error message. Any other
            // non-empty text replaces the dictionary metadata, and empty text changes neither.
            if (ColumnsList.ToUpper().Contains("DS ERROR"))
                Default.dicDataSource[Source_Key].ErrorDictionaryMessage = ColumnsList;
            else if (!string.IsNullOrEmpty(ColumnsList))
                Default.dicDataSource[Source_Key].vDataSource_DictionaryMetadada = ColumnsList;

            DSVariableArea.HasDataSourceChange = true;

            // Recharged takes the source out of the Busy state, so the watchdog loop stops
            // checking it.
            Default.dicDataSource[Source_Key].vDataSource_Status = DataSourceStatus.Recharged;
            // The stamp comes from the database server's GETDATE, formatted as a 23-character
            // timestamp, so it does not depend on this machine's clock.
            Default.dicDataSource[Source_Key].vDataSource_UpdateMDic = update_stamp = MainConnector.MetaDataSystem.ExecuteScalar_Obj(
                    $@"
                    " + DSConstantArea.SQLDATEFORMAT + $@" 
                     SELECT Replace(convert(char(23), COALESCE(Getdate(),''), 126), 'T', ' ');",
                        0, null).ToString();

            // Only requests raised by this process (Demandant_PID) for this entity and source that
            // are still in Run are moved to Ready. Requests from other processes are left
            // untouched.
            MainConnector.MetaDataSystem.ExecuteNonQuery(
                    $@"
                            Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)  SET [ReturnCode] = {(int)SqlCodeRequest.Ready} 
                                    From [DealingProtocol] where [Entity_Key] = @Entity_Key  and 
                                        [Demandant_PID] = @Demandant_PID and  
                                        [DataSource_Key] = {Source_Key}  and 
                                        ReturnCode = {(int)SqlCodeRequest.Run}", DSConstantArea.DefaultCommandTimeout, true, true,
                    new SqlParameter[] {
                        new SqlParameter("@Entity_Key", (object)Default.vEntity_Key ?? DBNull.Value),
                        new SqlParameter("@Demandant_PID", (object)DSConstantArea.EnvrmProcessID ?? DBNull.Value) }, false);

            // Returns true even when the stored result was an error message.
            return true;
        }
        /// <summary>
        /// True only when no AgentProtocol Map request still names this source, a stopped Map
        /// request for it exists in DealingProtocol, and SetDataSourceMapping then succeeds. The
        /// &amp;&amp; short-circuits in that order.
        /// </summary>
        public static bool Check_Mapping_Process(int Source_Key)
        {
            // The two LIKE patterns match "-rd 12" at the end of the command or followed by a
            // non-digit. For key 1, "... -rd 12" matches neither pattern, so a longer key never
            // matches a shorter one.
            return MainConnector.MetaDataSystem.ExecuteScalar(
                    $"Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = {(int)DSAgentRequestCode.Map} and ([RequestCommand] like '%-rd {Source_Key}' or [RequestCommand] like '%-rd {Source_Key}[^0-9]%');")== 0 &&
                    MainConnector.MetaDataSystem.ExecuteScalar($@"Select 1 FROM [DealingProtocol] WITH (NOLOCK) where [RequestCode] = {(int)DSAgentRequestCode.Map} AND [Status] = {(int)SqlStatus.Stopped} and ([RequestCommand] like '%-rd {Source_Key}' or [RequestCommand] like '%-rd {Source_Key}[^0-9]%');") == 1&&
                    SetDataSourceMapping(Source_Key);
        }

        /// <summary>
        /// Runs one batch against EntityUserSession and returns the names of the other users active
        /// on this entity. An empty string comes back when there are none or when the call fails.
        /// </summary>
        public static string SnifferWatchDog()
        {
            string QueryUsersActive = string.Empty;

            try
            {
                // The batch purges sessions idle for more than 90 s in chunks, upserts this
                // RunID's row with the current time, and lists other RunIDs on the entity active
                // within 15 s. For example, a row from 100 s ago is deleted, one from 40 s ago is
                // kept but not listed, and one from 10 s ago is listed. A null ActiveAt counts as
                // a future time, so that row is never purged or listed.
                string sQuery = $@" -- Sniffer - Watch Dog On
                                
                DECLARE @Rows INT = 1;
                WHILE (@Rows > 0)
                BEGIN
                    BEGIN TRANSACTION;
                    DELETE TOP({RefreshControl.SQLBlockSize1K}) FROM [EntityUserSession] WITH (ROWLOCK) 
                        WHERE  DATEADD(ss, 90, COALESCE(ActiveAt, GETDATE() +1)) < GETDATE();
                    SET @Rows = @@ROWCOUNT;
                    COMMIT TRANSACTION;
                END;

                BEGIN TRY
                    BEGIN TRANSACTION;
    
                    UPDATE EntityUserSession
                       SET [ActiveAt] = GETDATE()
                     FROM [EntityUserSession] 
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
                            FROM [EntityUserSession] AS eu (NOLOCK) 
                                INNER JOIN [User] AS u (NOLOCK) ON u.[User_Key] = eu.[User_Key]
                                    WHERE  eu.[RunID] <> @RunID AND 
                                            eu.[Entity_Key] = @Entity_Key AND 
                                            DATEDIFF(SECOND, COALESCE(eu.[ActiveAt], GETDATE() + 1), GETDATE()) BETWEEN 0 AND 15
                )
                SELECT 
                    STRING_AGG(User_Name, '; ') AS User_Names
                FROM 
                    UserActive;
                ";

                List<SqlParameter> parameters = new List<SqlParameter>() {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) {
                        // The same parameters are used as in the watchdog tick. A non-numeric
                        // entity key makes int.Parse throw, which is caught below.
                        Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                    new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {
                        Value = Default.vEntity_EntityID },
                    new SqlParameter("@User_Key", SqlDbType.Int) {
                        Value = Default.vUser_Key.Trim() },
                    new SqlParameter("@RunID", SqlDbType.NVarChar, 50) {
                        Value = DSConstantArea.EnvrmProcessID.Trim() }
                };

                SqlParameter[] sqlParameters = parameters.ToArray();

                QueryUsersActive = MainConnector.MetaDataSystem.ExecuteScalar_String(sQuery, false, sqlParameters);
            }
            catch (Exception ex)
            {
                // A failure is logged and the method returns an empty string. The caller then
                // treats the entity as having no other users.
                Default.DSUtilLog("[DSError 003 - SnifferWatchDog], " + DSInstanceControl.CTL_UI_WDogNotify, Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
            }

            return QueryUsersActive;
        }
        /// <summary>
        /// Starts the watchdog only when it is stopped, and always at 500 ms. Calling it after a
        /// longer interval has been set therefore replaces that interval.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_On()
        {
            if (!AsyncUICntrlUserWatchDog.Enabled)
            {
                try
                {
                    if (AsyncUICntrlUserWatchDog.Interval != 500)
                        AsyncUICntrlUserWatchDog.Interval = 500;
                    AsyncUICntrlUserWatchDog.Start();
                }
                catch (Exception ex)
                {
                    Default.DSUtilLog("[DSError 001 - AsyncUICntrlUserWatchDog_On], " + DSInstanceControl.CTL_UI_WDogNotify, Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                }
            }
        }
        /// <summary>
        /// Stops the watchdog only when it is running. A failure is logged, not thrown.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_Off()
        {
            if (AsyncUICntrlUserWatchDog.Enabled)
            {
                try
                {
                    AsyncUICntrlUserWatchDog.Stop();
                }
                catch (Exception ex)
                {
                    Default.DSUtilLog("[DSError 002 - AsyncUICntrlUserWatchDog_Off], " + DSInstanceControl.CTL_UI_WDogNotify, Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                }
            }
        }

        /// <summary>
        /// Maps an area code, taken from either DSNetIDGroup or DataSourceType, to a UIBlockUse
        /// name and a display name. The cases are compile-time constants, so C# rejects any two
        /// enum values that coincide. Every data source type maps to the same DataSource block.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_SetArea(int AreaCode)
        {
            switch (AreaCode)
            {
                case (int)DSNetIDGroup.DSCtrl:
                    // The ID is the same enum name that the watchdog wraps in pipes inside
                    // CTL_UI_WDogMkBlock. For example, Main matches "|Main|".
                    GALVAZAActivate_ID = UIBlockUse.Main.ToString();
                    GALVAZAActivateName = "Main";
                    break;
                case (int)DSNetIDGroup.DSConf:
                    GALVAZAActivate_ID = UIBlockUse.Settings.ToString();
                    GALVAZAActivateName = "Settings";
                    break;
                case (int)DSNetIDGroup.DSInfo:
                    GALVAZAActivate_ID = UIBlockUse.ClientInformation.ToString();
                    GALVAZAActivateName = "Client Information";
                    break;
                case (int)DSNetIDGroup.DSJob:
                    GALVAZAActivate_ID = UIBlockUse.Job.ToString();
                    GALVAZAActivateName = "Job Scheduler";
                    break;
                case (int)DSNetIDGroup.DSMeta:
                    GALVAZAActivate_ID = UIBlockUse.DataWarehouse.ToString();
                    GALVAZAActivateName = "DataWarehouse";
                    break;
                case (int)DataSourceType.LocalServerDB:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MS SQL Server";
                    break;
                case (int)DataSourceType.ODBC_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource ODBC";
                    break;
                case (int)DataSourceType.ODATA_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource Odata";
                    break;
                case (int)DataSourceType.Excel_2007:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MS Excel";
                    break;
                case (int)DataSourceType.CSV_File:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource CSV";
                    break;
                case (int)DataSourceType.Access_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MS Access";
                    break;
                case (int)DataSourceType.Postgres_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource Postgres";
                    break;
                case (int)DataSourceType.GSheets_API:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource GSheets";
                    break;
                case (int)DataSourceType.MY_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MySQL";
                    break;
                case (int)DataSourceType.Oracle_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource Oracle";
                    break;
                case (int)DataSourceType.SQlite_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource SQLite";
                    break;
                case (int)DataSourceType.MariaDB_Database:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource MariaDB";
                    break;
                case (int)DataSourceType.ClickUp_API:
                    GALVAZAActivate_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActivateName = "DataSource ClickUp";
                    break;
                // Unknown codes clear both fields, so a stale area never stays active.
                default:
                    GALVAZAActivate_ID = string.Empty;
                    GALVAZAActivateName = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Restarts the ping timer if it is stopped. When Start throws, LoadCntrlPingTable_Clock is
        /// called instead to set the interval, attach the handler and start it.
        /// </summary>
        public static void LoadPingTableON()
        {
            if (!LoadCntrlPingTableClock.Enabled)
            {
                try
                {
                    LoadCntrlPingTableClock.Start();
                }
                catch (Exception)
                {
                    LoadCntrlPingTable_Clock();
                }
            }
        }
        /// <summary>
        /// The Enabled guard keeps a running timer from being set up again.
        /// </summary>
        public static void LoadCntrlPingTable_Clock()
        {
            if (!LoadCntrlPingTableClock.Enabled)
            {
                LoadCntrlPingTableClock.Interval = DSInstanceControl.CyclicTimerInterval;
                LoadCntrlPingTableClock.Elapsed += LoadCntrlPingTable_OnTimedEvent;
                LoadCntrlPingTableClock.Start();
            }
        }
        /// <summary>
        /// The timer is not stopped here, so ticks keep coming every cyclic interval while
        /// PingStatement runs.
        /// </summary>
        private static void LoadCntrlPingTable_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            RefreshControl.PingStatement();
        }
        #endregion

        /// <summary>
        /// The Enabled guard means a running timer keeps its interval and handler as they are.
        /// </summary>
        public static void LoadCntrlUpdLines_Clock()
        {
            if (!LoadCntrlUpdLinesClock.Enabled)
            {
                LoadCntrlUpdLinesClock.Interval = DSInstanceControl.CyclicTimerInterval;
                LoadCntrlUpdLinesClock.Elapsed += LoadCntrlUpdLines_OnTimedEvent;
                LoadCntrlUpdLinesClock.Start();
            }
        }
        /// <summary>
        /// The Enabled check ignores a tick raised after the timer was stopped. Stopping it during
        /// the refresh and restarting it in finally means the next interval counts from the end of
        /// this run, even after an exception.
        /// </summary>
        private static void LoadCntrlUpdLines_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (LoadCntrlUpdLinesClock.Enabled)
            {
                LoadCntrlUpdLinesClock.Stop();
                try
                {
                    Default.RefreshUpdtline();
                }
                catch
                {
                }
                finally
                {
                    LoadCntrlUpdLinesClock.Start();
                }
            }
        }
    }
}
