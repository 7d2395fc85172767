/*
 * Routes one log message to up to five places (debug output, a message box, a local log file, a
 * metadata log table and a warehouse log table), and holds shared helpers that read or reset the
 * same static state. DSUtilLogRun decides the outputs from its flags, the result type and the
 * metadata connection state. It masks the warehouse credentials in the text before any output. It
 * raises IsInDSUtilLog for the whole call and calls ETLStopRefresh at the end unless it returned
 * early. The other methods push job progress to a websocket, show a timed message box, derive a
 * statement ID or a device match from shared collections, and clear those collections and flags
 * when the entity changes, which also affects what the logger and GenerateStatementId see next.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using static EvveRo.RENBELIX.DSConstantArea;
using static EvveRo.RENBELIX.DSDataWarehouse;
using static ds.tools.lib.DSLog;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// DSUL_MSN is the main text and DSUL_MSN2 the detail text that goes to SourceError.
        /// DSUL_Type is the result type stored with the row, and the four bools choose the outputs.
        /// TimeAutoClose is in milliseconds, with 0 meaning a normal message box. Control becomes
        /// ObjectStats_Key, with 0 stored as NULL. The flags are changed inside the method, so an
        /// output chosen by the caller can be turned into a different one.
        /// </summary>
        public static void DSUtilLogRun(string DSUL_MSN, string DSUL_MSN2, string DSUL_MSNTitle, int DSUL_Type, bool DSUL_WDatabase, bool DSUL_Debug, bool DSUL_Write, bool DSUL_DisplayMessage, int TimeAutoClose = 0, int Control = 0)
        {
            try
            {
                // The finally block clears this flag again on every exit, including the early
                // returns.
                IsInDSUtilLog = true;
                // With the structural inspector on, types below 39 are shifted by 300, so 1
                // becomes 301. A shifted type no longer matches the 1/39 debug remap, the type 90
                // check or the type < 19 tests for the file and warehouse writes.
                if (RefreshControl.StructuralInspector && DSUL_Type < 39)
                {
                    DSUL_Type += 300;
                }
                if (RefreshControl.StructuralInspector && DSUL_Type < 39)
                {
                    DSUL_Type += 300;
                }

                try
                {
                    // A blank or all-whitespace message ends the call here. ETLStopRefresh is
                    // skipped, and only the finally block runs.
                    if (String.IsNullOrEmpty(DSUL_MSN.Trim()))
                    {
                        return;
                    }
                    // The millisecond timestamp is used as is for debug output and then cut to 19
                    // characters (down to seconds) for the file and other outputs.
                    string dtLogNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string ProcRunIDLog = DSInstanceControl.DSProcessRunID.ToString();
                    // Any exception during credential masking is swallowed. The message then
                    // continues with whatever replacements were already applied.
                    try
                    {
                        // With all four outputs off, the call returns without masking or calling
                        // ETLStopRefresh.
                        if (!DSUL_Debug && !DSUL_Write && !DSUL_WDatabase && !DSUL_DisplayMessage) { return; }
                        // A single underscore is the caller's way of passing no detail text.
                        if (DSUL_MSN2 == "_")
                        {
                            DSUL_MSN2 = string.Empty;
                        }

                        // Strips formatting markers, so "[RL 2.0]" becomes "[RL 2]", "[RL 0]"
                        // vanishes and "||" is removed.
                        DSUL_MSN = DSUL_MSN.Replace("[RL 0]", "")
                            .Replace(".0]", "]")
                            .Replace("||", "");

                        // Only the warehouse data source at index 0 supplies the credentials to
                        // mask. When it is null, the text passes through unchanged.
                        EvveRo.RENBELIX.Model.DSDatasource currentDataSourceDW = DSC.Model.DSToolkit.CurrentDataSourceDW(0);
                        if (currentDataSourceDW != null)
                        {
                            string _password = currentDataSourceDW.vDataSource_Password?.Trim();
                            string _username = currentDataSourceDW.vDataSource_Username?.Trim();
                            // Masking runs only when the warehouse password or username occurs in
                            // the text. Username occurrences followed by ';' or '"' are replaced;
                            // the password is replaced wherever it occurs.
                            if ((!String.IsNullOrEmpty(_password) && DSUL_MSN.Contains(_password)) ||
                                (!String.IsNullOrEmpty(_username) && DSUL_MSN.Contains(_username)))
                            {
                                // The suffixed replacements run first. With an empty username
                                // these still run, but an empty string plus ';' only replaces a
                                // bare ';' or '"'.
                                DSUL_MSN = DSUL_MSN.Replace(_password + ';', "*****")
                                    .Replace(_username + ';', "*****")
                                    .Replace(_password + "\"", "*****")
                                    .Replace(_username + "\"", "*****");
                                if (!String.IsNullOrEmpty(_password))
                                {
                                    // The bare password replacement follows the suffixed ones, so
                                    // a password followed by ';' is already gone and is not masked
                                    // twice.
                                    DSUL_MSN = DSUL_MSN.Replace(_password, "*****");
                                }
                                // Rewrites three fixed patterns that the masking may have produced
                                // ("@*****.", "***** IP", "***** E") into fixed text.
                                DSUL_MSN = DSUL_MSN.Replace("@*****.", "@pelvotor.").Replace("***** IP", "PelvoTor IP").Replace("***** E", "PelvoTor E");
                            }
                        }

                    }
                    catch { }
                    #region DEBUG
                    try
                    {
                        if (DSUL_Debug)
                        {
                            // Debug output gets the full millisecond timestamp and the process run
                            // ID before the message.
                            DSDebugMode(dtLogNow + "." + ProcRunIDLog + "  " + DSUL_MSN);
                            if (!DSUL_WDatabase)
                            {
                                // When not writing to the database, result types 1 and 39 are
                                // recorded as 20.
                                if (DSUL_Type == 1 || DSUL_Type == 39)
                                {
                                    DSUL_Type = 20;
                                }
                            }
                        }
                        if (dtLogNow.Length > 19)
                        {
                            dtLogNow = dtLogNow.Substring(0, 19);
                        }

                    }
                    catch { }
                    // A debug-only call (no database, no message box) is turned into a database
                    // row of type 200 marked with "* ". Because 200 is not below 19, it never
                    // reaches the local file through the bForceWriteLocalFile branch or the
                    // warehouse copy.
                    if (DSUL_Debug && !DSUL_WDatabase && !DSUL_DisplayMessage)
                    {

                        // Separator lines are removed from debug rows before they are stored.
                        if (DSUL_MSN.Contains(DSConstantArea.SeparatorLine))
                        {
                            DSUL_MSN = DSUL_MSN.Replace(DSConstantArea.SeparatorLine, "");
                        }
                        DSUL_WDatabase = DSUL_Debug;
                        DSUL_MSN = "* " + DSUL_MSN;
                        DSUL_Type = 200;
                        // With no detail text, the whole message moves into SourceError and Desc
                        // is left empty. For example, "* loading" becomes SourceError "* loading"
                        // and Desc "".
                        if (string.IsNullOrEmpty(DSUL_MSN2))
                        {
                            DSUL_MSN2 = DSUL_MSN;
                            DSUL_MSN = "";
                            DSUL_DisplayMessage = false;
                        }
                        DSUL_Debug = false;
                    }
                    #endregion
                    #region DSUL_DisplayMessage
                    try
                    {
                        // A message box only appears when the interface is active. Otherwise, the
                        // branch below sends the message to the database instead.
                        if (DSUL_DisplayMessage && IsActiveInterface)
                        {
                            if (TimeAutoClose == 0)
                            {
                                // ServiceNotification shows the box even without an owner window.
                                MessageBox.Show(DSUL_MSN, DSUL_MSNTitle.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                            }
                            else
                            {
                                /*  Auto Close       */
                                DSMessageBox_AutoClose(DSUL_MSN, DSUL_MSNTitle.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, TimeAutoClose);
                            }
                        }
                        else if (DSUL_DisplayMessage && !DSUL_WDatabase && !DSConstantArea.IsActiveInterface)
                        {
                            // Without an interface, a message meant for display is stored in the
                            // database instead of being lost.
                            DSUL_WDatabase = true;
                        }

                        // After a metadata connection failure, nothing reaches the database or
                        // ETLStopRefresh. The local file still gets the line.
                        if (MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            DSlogNow(dtLogNow + "  " + DSUL_MSN, bForceWriteLocalFile);
                            // Returning here skips ETLStopRefresh as well as both table inserts.
                            return;
                        }

                        #endregion
                        // DSUL_Write always appends to the local file. Without it, a non-debug
                        // message of type below 19 is appended only when bForceWriteLocalFile is
                        // set.
                        if (DSUL_Write)
                        {
                            DSlogNow(dtLogNow + "  " + DSUL_MSN, bForceWriteLocalFile);
                        }
                        else if (!string.IsNullOrEmpty(DSUL_MSN))
                        {
                            if (!DSUL_Debug && bForceWriteLocalFile && DSUL_Type < 19)
                            {
                                DSlogNow(dtLogNow + "  " + DSUL_MSN, bForceWriteLocalFile);
                            }
                        }
                    }
                    catch
                    {
                    }

                    // The database part runs only when a database write was asked for or set
                    // above, and only while the metadata connection has not failed.
                    if (DSUL_WDatabase && !MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        if (string.IsNullOrEmpty(vMetaDataSystem_zLog_ETLName))
                        {
                            // Called when the metadata log table name is still empty, before the
                            // name is used below.
                            EnvironmentTablesBuilder();
                        }

                        try
                        {
                            // Creates the control tables at most once per successful run. The flag
                            // is cleared only when ExecuteNonQuery returns true, so a failed
                            // attempt is repeated on the next logged message.
                            if (MainConnector.MetaDataSystem.ControlTableCreate && (MainConnector.MetaDataSystem.ExecuteNonQuery((@"
                                                 " + Statement_TableStats + @"
                                                 " + Statement_Log_ETL + @"
                                                 " + Statement_EntityAttribute).Replace("zPelvoTor", "").Replace("N''", "N'dbo'"), MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn,
                                                    MainConnector.MetaDataSystem.RetryCommand_On))
                                                         )
                            {
                                MainConnector.MetaDataSystem.ControlTableCreate = false;
                            }
                        }
                        catch { }

                        try
                        {
                            // Clear result after 100 characters
                            if (DSUL_MSN.Length > 100 && RefreshControl.ComandResult.Contains(DSUL_MSN.ToString().Substring(0, 100).Trim()))
                            {
                                // A message over 100 characters whose first 100 (trimmed) already
                                // appear in ComandResult clears that result.
                                RefreshControl.ClearResult();
                            }
                        }
                        catch { }

                        SetDefaultSchemaName_Out();

                        // A second call is made only when the warehouse log table name is still
                        // empty after the first.
                        if (string.IsNullOrEmpty(vDataWarehouse_zLog_ETLName))
                        {
                            SetDefaultSchemaName_Out();
                        }

                        // A type 90 message with separators and no detail is stored as a command
                        // trace. The full text, with separators turned into line skips and the
                        // date format removed, goes to SourceError, and Desc gets a fixed label.
                        if (DSUL_Type == 90 && string.IsNullOrEmpty(DSUL_MSN2) && DSUL_MSN.Contains(DSConstantArea.SeparatorLine))
                        {
                            DSUL_MSN2 = DSUL_MSN.Replace(DSConstantArea.SeparatorLine, DSConstantArea.gAppCstLineSkip).Replace(DSConstantArea.SQLDATEFORMAT, "").Trim();
                            DSUL_MSN = "Internal Command tracking in metadata";
                        }

                        if (!String.IsNullOrEmpty(vMetaDataSystem_zLog_ETLName))
                        {
                            try
                            {
                                // The int.Parse results are discarded. A non-numeric key throws,
                                // and the catch below then skips the metadata insert. These keys
                                // are formatted straight into the SQL text.
                                if (!String.IsNullOrEmpty(vEntity_Key)) { int.Parse(vEntity_Key); }
                                else { DBNull _ = DBNull.Value; }

                                if (!String.IsNullOrEmpty(DSC.DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active)) { int.Parse(DSC.DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active); }
                                else { DBNull _ = DBNull.Value; }

                                if (!String.IsNullOrEmpty(vUser_Key)) { int.Parse(vUser_Key); }
                                else { DBNull _ = DBNull.Value; }

                                if (!string.IsNullOrEmpty(RefreshControl.Job_ID_Step)) { int.Parse(RefreshControl.Job_ID_Step); }
                                // Placeholders {0}..{9} are filled by string.Format, and the @
                                // names are bound as parameters. The row time is the server time
                                // shifted by vEntity_TimeZone minutes.
                                string DSUL_CommandSQL = @"
                                           INSERT INTO {0}
                                                  ([Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],[DateTime_UI],ProcessRunID,[Desc],[SourceError],
                                                  [ResultType],[DeviceUserName], [ObjectType],[ObjectID], ObjectStats_Key) 
                                                  VALUES ({1},
                                                          @EntityID,
                                                          {2},
                                                          {3},
                                                          @RefreshRunID,
                                                          DATEADD(MINUTE,{4}, Getdate()),
                                                          {5},
                                                          @Desc,
                                                          @SourceError,
                                                          {6},
                                                          @DeviceUserName,
                                                          {7},
                                                          {8},
                                                          {9});";
                                // Job_Key prefers Job_ID_Step, then Job_Key_Active, else NULL.
                                // ObjectType and ObjectID are both NULL when ObjectId is null.
                                // After formatting, "zPelvoTor" in the text becomes "dbo".
                                string DSUL_CommandSQL_Fully_Formated = string.Format(DSUL_CommandSQL, new object[]
                                {
                                    vMetaDataSystem_zLog_ETLName, // Nombre de la tabla: {0}
                                    string.IsNullOrEmpty(vEntity_Key) ? "-1" : vEntity_Key, // Entity_Key: {1} and EntityID: @EntityID

                                    string.IsNullOrEmpty(RefreshControl.Job_ID_Step) ? (string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? "NULL" : RefreshControl.Job_Key_Active) : RefreshControl.Job_ID_Step, // Job_Key: {2}
                                    string.IsNullOrEmpty(vUser_Key) ? "NULL" : vUser_Key, // User_Key: {3}
                                    vEntity_TimeZone, // Time_Zone adjustment for the server: {4}
                                    DSInstanceControl.DSProcessRunID, // Process ID: {5}
                                    DSUL_Type, // Result type: {6}
                                    (RefreshControl.ObjectId != null ? RefreshControl.ObjectType.ToString() : "NULL"), // ObjectType: {7}
                                    (RefreshControl.ObjectId != null ? RefreshControl.ObjectId.ToString() : "NULL"), // ObjectId: {8}
                                    Control == 0 ? "NULL" : Control.ToString() // ObjectStats_Key: {9}
                                }).Replace("zPelvoTor", "dbo");
                                // Below debug level 4, both texts are cut to 500 characters, so an
                                // 800-character message keeps its first 500. These cut values are
                                // also what the warehouse copy receives.
                                if (DSC.DSConstantArea.Active_Debug_Level < 4)
                                {
                                    DSUL_MSN = DSUL_MSN.Length > 500 ? DSUL_MSN.Substring(0, 500) : DSUL_MSN;
                                    DSUL_MSN2 = DSUL_MSN2.Length > 500 ? DSUL_MSN2.Substring(0, 500) : DSUL_MSN2;
                                }
                                // Single quotes in both texts are turned into an acute accent
                                // before storage. Desc is also trimmed here.
                                SqlParameter[] sqlParameters = new SqlParameter[] {
                                        new SqlParameter("@EntityID", SqlDbType.NChar) { Value = vEntity_EntityID },
                                        new SqlParameter("@RefreshRunID", SqlDbType.NChar) { Value = DSInstanceControl.RunIDInstance_Old },
                                        new SqlParameter("@Desc", SqlDbType.NVarChar) { Value = DSUL_MSN.ToString().Trim().Replace("'", "´") },
                                        new SqlParameter("@SourceError", SqlDbType.NVarChar) { Value = DSUL_MSN2.ToString().Replace("'", "´") },
                                        new SqlParameter("@DeviceUserName", SqlDbType.VarChar) { Value = gAppEnv_DeviceUserName }
                                };
                                // Ejecutar la consulta SQL con los parámetros
                                MainConnector.MetaDataSystem.ExecuteNonQuery(DSUL_CommandSQL_Fully_Formated,
                                                        MainConnector.MetaDataSystem.SQLCommandTimeoutShortSeconds,
                                                        MainConnector.MetaDataSystem.LogOn,
                                                        MainConnector.MetaDataSystem.RetryCommand_On, sqlParameters);

                            }
                            catch { }
                            try
                            {
                                string Statement_Log_ETL_Data = "";
                                // The warehouse copy happens only on the master device
                                // (MasterDevicePK above 0 and equal to this device key), only for
                                // result types below 19, and never for messages containing DW404
                                // or the text zLog_ETL, case-insensitively.
                                if (!DSUL_MSN.ToString().Trim().ToUpper().Contains("DW404".ToUpper())
                                    && DSUtil.MasterDevicePK > 0
                                    && DSConstantArea.EnvrmDeviceKey == DSUtil.MasterDevicePK
                                    && !DSUL_MSN.ToString().Trim().ToUpper().Contains($"zLog_ETL".ToUpper())
                                    && DSUL_Type < 19)
                                {
                                    // At most two attempts. A successful insert breaks out, and a
                                    // failed first attempt runs the system table check before
                                    // retrying once.
                                    for (int StatementTransaction = 0; StatementTransaction < 2; StatementTransaction++)
                                    {
                                        // MT is always written as 0. Removing "[]." drops an empty
                                        // bracketed prefix from the table name.
                                        Statement_Log_ETL_Data = @"
                                  INSERT INTO " + vDataWarehouse_zLog_ETLName + @" 
                                                ([Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],ProcessRunID,[Desc],
                                                   SourceError,[ResultType],[MT],[DeviceUserName],StatementID)
                                    VALUES (@Entity_Key,
                                                @EntityID,
                                                @Job_Key,
                                                @User_Key,
                                                @RefreshRunID,
                                                @ProcessRunID,
                                                @Desc,
                                                @SourceError,
                                                @ResultType,
                                                0,
                                                @DeviceUserName,
                                                @StatementID);".Replace("zPelvoTor", "dbo").Replace("[].", "");

                                        // Unlike the metadata insert, missing keys are stored as
                                        // -1 rather than NULL, and a null ObjectId becomes
                                        // StatementID -1.
                                        SqlParameter[] sqlParameters = new SqlParameter[] {
                                        new SqlParameter("@Entity_Key", SqlDbType.NVarChar, 200) { Value = (string.IsNullOrEmpty(vEntity_Key) ? "-1" : vEntity_Key) },
                                        new SqlParameter("@EntityID", SqlDbType.NVarChar,200) { Value = vEntity_EntityID },
                                        new SqlParameter("@Job_Key", SqlDbType.NVarChar, 200) { Value = (string.IsNullOrEmpty(RefreshControl.Job_ID_Step) ? (string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? "-1" : RefreshControl.Job_Key_Active) : RefreshControl.Job_ID_Step) },
                                        new SqlParameter("@User_Key", SqlDbType.NVarChar, 200) { Value = (string.IsNullOrEmpty(vUser_Key) ? "-1" : vUser_Key) },
                                        new SqlParameter("@RefreshRunID",  SqlDbType.NChar,200) { Value = DSInstanceControl.RunIDInstance_Old },
                                        new SqlParameter("@ProcessRunID",  SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
                                        new SqlParameter("@Desc", SqlDbType.NVarChar) { Value = DSUL_MSN.ToString().Replace("'", "´") },
                                        new SqlParameter("@SourceError", SqlDbType.NVarChar) { Value = DSUL_MSN2.ToString().Replace("'", "´") },
                                        new SqlParameter("@ResultType", SqlDbType.Int) { Value = DSUL_Type },
                                        new SqlParameter("@DeviceUserName",SqlDbType.VarChar,200) { Value = gAppEnv_DeviceUserName },
                                        new SqlParameter("@StatementID", SqlDbType.Int) { Value = (RefreshControl.ObjectId == null ? -1 : RefreshControl.ObjectId) }
                                        };
                                        if (DSC.DatabaseObjects.MainConnector.DataWarehouse.ExecuteNonQuery(Statement_Log_ETL_Data,
                                                                DSC.DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutShortSeconds,
                                                                DSC.DatabaseObjects.MainConnector.DataWarehouse.LogOn,
                                                                DSC.DatabaseObjects.MainConnector.DataWarehouse.RetryCommand_On,
                                                                DSC.DatabaseObjects.MainConnector.DataWarehouse.ProcessWait_Off, sqlParameters, true))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            DSC.DatabaseObjects.MainConnector.DataWarehouse.CheckSystamTables();
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Reached after any pass that did not return early, including one where an
                // exception was swallowed by the catch above.
                ETLStopRefresh();
            }
            finally
            {
                IsInDSUtilLog = false;
            }
        }
        /// <summary>
        /// Sends one progress item through the shared websocket client, which is created from the
        /// WebsocketIp app setting (empty when the setting is missing). The method always returns
        /// null, and any exception is rethrown to the caller.
        /// </summary>
        public static DsResponse SendToWebsocket(ds.tools.lib.DSJobProgressNews dSJobProgressNews)
        {
            try
            {
                if (DSConstantArea.webSocketActive)
                {
                    var DsWebSocketClient = DSWebSocket.GetInstance(System.Configuration.ConfigurationManager.AppSettings["WebsocketIp"] ?? string.Empty);
                    // A closed or never-opened socket is connected first.
                    if (DsWebSocketClient.clientWebSocket.State == System.Net.WebSockets.WebSocketState.Closed || DsWebSocketClient.clientWebSocket.State == System.Net.WebSockets.WebSocketState.None)
                    {
                        DsWebSocketClient.Connect();
                    }
                    if (DsWebSocketClient.clientWebSocket.State == System.Net.WebSockets.WebSocketState.Connecting)
                    {
                        // A socket still connecting after Connect is disposed, so no data is sent
                        // on this call.
                        DsWebSocketClient.clientWebSocket.Dispose();
                    }
                    if (DsWebSocketClient.clientWebSocket.State == System.Net.WebSockets.WebSocketState.Open)
                    {
                        DsWebSocketClient.SendData(dSJobProgressNews);
                    }
                }

            }
            catch
            {
                throw;
            }
            return null;
        }

        //==> Automatically closes after a certain time.
        #region DSMessageBox_AutoClose
        private static void DSMessageBox_AutoClose(string text, string caption,
                                   MessageBoxButtons MBoxButtons,
                                   MessageBoxIcon MBoxIcon,
                                   MessageBoxDefaultButton MBoxDefaultButton,
                                   int timeout)
        {
            // The timer thread waits the given milliseconds and then closes the first window whose
            // title equals the caption. It is a foreground thread, so the process stays alive
            // until its sleep ends.
            Thread t = new Thread(() => {
                Thread.Sleep(timeout);
                IntPtr hWnd = FindWindow(null, caption);
                if (hWnd != IntPtr.Zero)
                    PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            });
            t.Start();
            // Shows the box on the calling thread and blocks until it is closed by the user or by
            // the timer thread.
            MessageBox.Show(text, caption, MBoxButtons,
                             MBoxIcon, MBoxDefaultButton);
        }
        #endregion
        /// <summary>
        /// Generates the next unique statement ID for metadata operations.
        /// Gets the highest existing StatementId and returns +1.
        /// </summary>
        /// <returns>Next available StatementId</returns>
        public static int GenerateStatementId()
        {
            // Returns the highest vStatement_ID plus one, so IDs 3, 7 and 5 give 8, and an empty
            // dictionary gives 1. Nothing is reserved, so two calls before a statement is added
            // return the same ID.
            if (dicStatement.Count > 0)
            {
                var maxStatementId = dicStatement.OrderByDescending(s => s.Value.vStatement_ID).First().Value.vStatement_ID;
                return maxStatementId + 1;
            }
            return 1;
        }
        public static bool IsDeviceHere(int AgentDevice_Key, bool LocalExecution = true)
        {
            // -1 means no agent was given. The master agent key is looked up instead, for local
            // execution only when the interface is active and the entity runs locally.
            if (AgentDevice_Key == -1)
            {
                AgentDevice_Key = DSUtil.DSGetAgentMasterKey(IsActiveInterface && vEntity_LocalExecution);
            }
            // True only when the key matches this environment's device and LocalExecution is true.
            // For example, device 5 and key 5 with LocalExecution false gives false.
            return DSConstantArea.EnvrmDeviceKey == AgentDevice_Key && LocalExecution;
        }

        /// <summary>
        /// Aggressive reset ensuring ALL state is cleared when switching entities
        /// </summary>
        public static void ResetForEntitySwitchAggressive()
        {
            // Cancel any active operations
            try
            {
                // Cancel and Dispose each have their own try, so a failing cancel still lets the
                // old source be disposed. A fresh source then lets later work start uncancelled.
                cancelToken?.Cancel();
            }
            catch { }

            try
            {
                cancelToken?.Dispose();
            }
            catch { }

            cancelToken = new CancellationTokenSource();

            // Reset control flags
            isJobFormShow = false;
            // Besides these flags and collections, MasterDevicePK is set to -1 at the end, which
            // stops DSUtilLogRun's warehouse copy until the key is set again.
            changeDataSource = -1;
            ConfirmReturn = false;
            ConfigNavgate = 0;
            dataSourceToChange = null;

            // Reset data source
            _currentDataSourceKey = 0;

            // Clear string accumulation fields - GetColumnList_stack accumulates metadata
            GetColumnList_stack = string.Empty;
            BuildColumnsList = 0;

            // Reset flags
            isStatementVersionChangedManually = false;
            vStatement_Sort = false;

            // Clear ALL Dictionary instances - these are static and accumulate metadata
            dicTabSettingsChange?.Clear();
            // The null-conditional calls skip collections that were never created. Clearing
            // dicStatement makes GenerateStatementId start again at 1.
            dicDW?.Clear();
            dicETL?.Clear();
            dicMergeDW?.Clear();
            dicMergeETL?.Clear();
            dicDataSource?.Clear();
            dicStatement?.Clear();
            metadataObj?.Clear();
            dicProcAwaitActive?.Clear();

            // Clear statement buffers
            sStatement_Target_Structure?.Clear();
            sStatement_Select_Fields?.Clear();
            sStatement_Select_Conversion?.Clear();
            sStatement_Insert_Command?.Clear();
            sStatement_Sort_Fields?.Clear();
            sStatement_Control_Fields?.Clear();
            sStatement_Control_URL_Value?.Clear();
            sStatement_Control_URL_Field?.Clear();

            // Clear load metadata collections
            ConvetColumn?.Clear();

            String_Occurrence?.Clear();

            ChangLstColumn?.Clear();

            // Clear refresh schedule collections (static)
            vRefreshSchedule_Job_Key?.Clear();
            // The refresh schedule lists are cleared together, so they stay the same length.
            vRefreshSchedule_Name_RefreshSch?.Clear();
            vRefreshSchedule_JobType?.Clear();
            vRefreshSchedule_Alltables?.Clear();
            vRefreshSchedule_DefaultRefresh?.Clear();
            vRefreshSchedule_TableauSubset?.Clear();
            vRefreshSchedule_RunMissedJobs?.Clear();

            // Reset entity attribute
            vEntity_zEntityAttribute = new EvveRo.RENBELIX.DatabaseObjects.zEntityAttribute();

            // Clear device lists
            try { DSUtil.dicAgentDeviceList?.Clear(); } catch { }

            // Reset master device key
            DSUtil.MasterDevicePK = -1;
        }
    }
}
