/*
 * Runs an ordered list of refresh steps (tables, views, T-SQL scripts, labels, Tableau, scripts,
 * command lines, CSV exports, Power BI and Python) held in DicRefreshSteps, one after another.
 * Before the loop it checks the warehouse connection, matches statement IDs to step line
 * positions, and creates the control table once. It also rebuilds the statement-ID list for this
 * device and signals the other agent devices. Each executed step claims or reuses a
 * zLog_ObjectStats row, dispatches on its object type, and turns the text gathered in the shared
 * string e into a status. That status is stored on the step and sent through DSSocket. A finally
 * block clears per-run state and restores the run instance that was active on entry, including
 * after cancellation or an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Returns false only when cancellation is seen before a step starts. It returns true after
        /// a normal run, a cancellation found after a step, a caught exception, or a failed
        /// connection check, where it returns the failure flag it has just set to true. Callers
        /// need the ConnectionFailure flags, not the return value, to tell these cases apart.
        /// </summary>
        public static bool LoadStepsNow()
        {
            // Keeps the caller's run instance so the finally block can put it back once a new
            // instance has been assigned for this run.
            string SecondryInstance = DSInstanceControl.RunIDInstance_Old;
            // Outlives each loop pass: each step's handler updates it by ref, and the finally
            // block still sends the last value.
            int Status_Key = 0;
            // Clears the task title and the object-stats reference before anything else, so
            // nothing from an earlier call shows up.
            ClearRControl();

            // The connection is checked only when this machine is the device that writes to the
            // warehouse; other devices go straight on.
            if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK == DSConstantArea.EnvrmDeviceKey)
            {
                if (!EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.CheckConnection())
                {
                    // The second argument marks the message as an error when it is merged into the
                    // command result written to the log just below.
                    MergeMessageResult("[DS ERROR: DW404," + DSToolkitBase.LineNumber(7770).ToString() + "] " + EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.Message_Unable_Connect, true);

                    //Finalize the Write on the Log for Not Done
                    Default.DSUtilLog(ComandResult, string.Empty, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);

                    //Skip the chain of calls giving up!
                    EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure = true;

                    // Ends before any step runs, so no instance is created and no device is
                    // signalled. The flag is true at this point.
                    return EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure;
                }
            }

            try
            {
                // Working value for the progress percentage, computed once before each step and
                // again after it.
                double calcdbl;

                // Holds the result text of the current step only. The text on its end later
                // decides whether the step counts as an error or as completed, and it is emptied
                // after each reported step.
                string e = string.Empty;
                // Counts every step, including those marked not to execute, so the displayed total
                // never shrinks.
                int totalsteps = DicRefreshSteps.Count;
                double percent_complete = 0;

                Count = 0;


#region RefreshSteps

int i;

                #region calcdb lineid StatementId
                // Gives each statement-type step its position in LstStatementId, with -1 when the
                // ID is absent. For example, with "12,25,7", the step for statement 25 gets LineID
                // 1.
                if ((DicRefreshSteps.Count > 0) && (!string.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId)))
                {
                    // The list may use either separator. If it holds any comma it is split on
                    // commas, otherwise on semicolons.
                    char cond = ';';
                    if (EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId.Contains(','))
                    {
                        cond = ',';
                    }


                    string[] statementids = EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId.Split(cond);

                    foreach (KeyValuePair<int, DSRefeshsteps> keyValuePair in DicRefreshSteps)
                    {
                        if (Default.IsStatementGroupType(keyValuePair.Value.ObjectType))
                        {
                            // Compares strings, so an ID matches only when its text equals an
                            // entry exactly, with no spaces around it.
                            int lineid = Array.IndexOf(statementids, keyValuePair.Value.ObjectID.ToString());

                            // The dictionary key is the type and ID written side by side as
                            // digits. Type 1 with ID 25 gives "125", parsed as key 125. This goes
                            // wrong if steps are stored under other keys.
                            if (DicRefreshSteps[int.Parse(string.Format("{0}{1}", keyValuePair.Value.ObjectType, keyValuePair.Value.ObjectID))].LineID != lineid)
                            {
                                DicRefreshSteps[int.Parse(string.Format("{0}{1}", keyValuePair.Value.ObjectType, keyValuePair.Value.ObjectID))].LineID = lineid;
                            }
                        }
                    }
                }
                #endregion

                ///New process run instance
                DSInstanceControl.RunIDInstance_Old = DSInstanceControl.NewInstance(false);

                // The control table statement runs once. The "zPelvoTor" placeholder is replaced
                // by the output schema, or "dbo" when none is set. Only success clears the
                // statement and the flag, so a failed attempt is repeated on the next call.
                if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate && !string.IsNullOrEmpty(DSConstantArea.Statement_Info))
                {
                    string Schema;

                    // An empty or null output schema falls back to "dbo" before it is put into the
                    // statement.
                    Schema = string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "dbo" : DSDataWarehouse.DefaultSchemaName_Out;


                    // ConvertParameters runs before the schema replacement, so any parameters in
                    // the stored statement are expanded first.
                    if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ExecuteNonQuery(ConvertParameters(DSConstantArea.Statement_Info).Replace("zPelvoTor", Schema),
                        EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                        EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.LogOn, EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.RetryCommand_On,
                        EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ProcessWait_Off, null, true))
                        {
                        ///Avoiding unnecessary repetition
                        DSConstantArea.Statement_Info = string.Empty;
                        // With the flag cleared, later calls skip this block even though the
                        // DataWarehouse object stays the same.
                        EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = false;
                    }

                }


                // Semicolon-separated list of distinct non-master device keys that own statement
                // steps, used below to wake those devices.
                string deviceListSteps = "";

                #region get statement column and agent device
                // Any exception while collecting statement columns and devices is swallowed, and
                // the run goes on with whatever list was built.
                try
                {
                    // Runs only when the interactive interface is off and there are steps to run.
                    if (!DSConstantArea.IsActiveInterface && DicRefreshSteps.Count > 0)
                    {
                        // The list is rebuilt when it is empty, or when the first cached statement
                        // has no columns loaded. With dicStatement empty, ElementAt(0) throws and
                        // the rebuild is skipped by the catch below.
                        if (string.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId) || Default.dicStatement.ElementAt(0).Value.vStamentColumnsList.Count == 0)
                        {
                            // Starts from an empty list, so only statements found in the current
                            // steps end up in it.
                            EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId = "";
                            foreach (KeyValuePair<int, DSRefeshsteps> keyValuePair in DicRefreshSteps)
                            {
                                if (Default.IsStatementGroupType(keyValuePair.Value.ObjectType))
                                {
                                    // A device key of -1 means the master device. The key is
                                    // written back onto the step, so later checks and isObjectHere
                                    // see the real key.
                                    if (keyValuePair.Value.DeviceKey == -1)
                                        keyValuePair.Value.DeviceKey = (int)DSUtil.MasterDevicePK;

                                    if (keyValuePair.Value.DeviceKey == DSConstantArea.EnvrmDeviceKey)
                                    {
                                        // Adds only statements that belong to this environment's
                                        // device, comma-separated. Keys 25 then 7 give "25,7".
                                        EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId += string.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId) ? string.Format("{0}", keyValuePair.Value.ObjectID) : string.Format(",{0}", keyValuePair.Value.ObjectID);

                                    }

                                    // Master-owned statements are left out of the wake list
                                    // because the master is the device running this code path.
                                    if (keyValuePair.Value.DeviceKey != (int)DSUtil.MasterDevicePK)
                                    {
                                        ///Create a device list to recover columns from statements with ObjectType of 1.
                                        if (!deviceListSteps.Split(';').Contains(keyValuePair.Value.DeviceKey.ToString()))
                                        {
                                            // Adds each key once. Steps on devices 5, 5 and 9 give
                                            // "5;9".
                                            deviceListSteps += (!string.IsNullOrEmpty(deviceListSteps) ? ";" : "") + keyValuePair.Value.DeviceKey.ToString();
                                        }
                                    }

                                }
                                else
                                {
                                    // Non-statement steps get the same -1 to master substitution,
                                    // but they never join the wake list.
                                    if (keyValuePair.Value.DeviceKey == -1)
                                        keyValuePair.Value.DeviceKey = (int)DSUtil.MasterDevicePK;
                                }
                            }

                            // Loads the column lists for exactly the statements collected above.
                            EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.RecoverStatementColumnsByStatementId(EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId);
                        }

                    }

                }
                catch (Exception)
                {
                }
                #endregion

                ///Load devices executing statements

                #region wake device
                if (!string.IsNullOrEmpty(deviceListSteps))
                {
                    // Each non-empty, non-master key gets a log entry with the device alias and a
                    // start signal. The key must parse as an integer, or the outer catch ends the
                    // run.
                    List<string> DeviceListSteps = deviceListSteps.Split(';').ToList();
                    foreach (string device in DeviceListSteps)
                    {
                        if (!string.IsNullOrEmpty(device))
                        {
                            if ((int)DSUtil.MasterDevicePK != int.Parse(device))
                            {
                                if (!string.IsNullOrEmpty(device))
                                {
                                    ///Sending signal to devices runing statements
                                    Default.DSUtilLog("Starting refresh process on device " + DSUtil.DSWSAlias(int.Parse(device)) + ".", "", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, false, false, 0, 0);
                                    // Sends the start-protocol request addressed to the parsed
                                    // device key, with the "-fc" switch as its last argument.
                                    DSSocket.StartProtocol(0, false, 1, 0, 8, 0, 18, 0, int.Parse(device), "", "-fc");
                                }
                            }
                        }
                    }
#endregion
                }
                #endregion


                /// Take ownership of the  Queue RunID, if it was already mine, also checks for orphaned processes
                DSSocket.InitializeObjectControl(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);

                // Resets the shared display fields that the UI reads. The event text is rebuilt
                // step by step from the results below.
                RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                RefreshUIDisplay.DSTskTitleInf = string.Empty;
                // The percentage starts at "0%" until the first step computes its own value.
                RefreshUIDisplay.DSTskDispPerc = "0%";


                /// process the files
                if (DSInstanceControl.DSProcessRunID == 0)
                {
                    ///Set the identifier of the current process run
                    DSInstanceControl.DSProcessRunID = DSInstanceControl.CreateInstance(false);
                }


                ///Clear agent protocol 
                DSSocket.ClearAgentProtocol("% " + DSInstanceControl.RunIDInstance_Old.Trim() + "%", 8, 0, string.IsNullOrEmpty(Job_Key_Active) ? -1 : int.Parse(Job_Key_Active), 1, "");


                // Called with zero keys and an empty name before any step runs; each statement
                // step later runs its own access check.
                ReleaseAccess_Allowed(0, 0, "");

                ///Size the last object in the group, the control progress bar works greater than the batch load indicator
                StartLoad_Name_Column();

                // Reads ObjectMaxTitle after StartLoad_Name_Column has run and adds six characters
                // of padding for the object name column.
                ObjectSpace = ObjectMaxTitle + 6;


                // Reset to 1 on every call, before the first step.
                Sequential = 1;

                #region ref step load

                // Walks the steps by position with ElementAt. The index i is passed to the table,
                // view and T-SQL handlers along with the shared status and text.
                for (i = 0; i < DicRefreshSteps.Count; i++)
                {
                    // Clears the title and stats reference for each step, so a skipped or failed
                    // step doesn't carry the previous one's values.
                    ClearRControl();

                    string zeroStr = "";
                    // Blanks the output schema and table name so a handler that does not set them
                    // writes no leftover target.
                    DSDataWarehouse.TableSchemaName_Out = zeroStr;
                    DSDataWarehouse.TableName_Out = zeroStr;

                    // Holds a reference to the stored step, so changes to Return, Ret_MSNError or
                    // DeviceKey below are written back into DicRefreshSteps.
                    DSRefeshsteps dSRefeshsteps = DicRefreshSteps.ElementAt(i).Value;
                    
                    // Shows most of the step's share before it runs. With 4 steps, the first shows
                    // 0.8 / 4 * 100 = 20, the second 45.
                    calcdbl = Convert.ToDouble(percent_complete + 0.8) / totalsteps * 100;

                    // percent_complete grows only after an executed step, so after a skipped step
                    // the next one shows the same step number.
                    RefreshUIDisplay.DSTskDispStep = string.Format("{0}/{1}", (1 + percent_complete), totalsteps);
                    // Four spaces are padded on so Substring(0, 5) never runs short. 26.666…
                    // becomes "26.66" and 20 becomes "20" after Trim.
                    RefreshUIDisplay.DSTskDispPerc = string.Format("{0}    ", calcdbl).Substring(0, 5).Trim() + "%";
                    RefreshUIDisplay.DSTskTitleSup = dSRefeshsteps.ObjectName;

                    ClearResult();
                    // Cleared for each step so a forced full load set by one object does not carry
                    // over to the next.
                    Default.bDSLoadForceVMaxAll = false;

                    Default.DSUtilLog(" Start Object " + RefreshUIDisplay.DSTskDispStep + " - " + RefreshUIDisplay.DSTskTitleSup, "_", DSConstantArea.ETLExecutableName, 40, DSLog.bDebug_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                    try
                    {
                        // Cancellation before a step returns false at once. The outer finally
                        // still clears state and restores the saved instance.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception)
                    {
                        Default.DSUtilLog("        " + e + " ", "CancellationRequested", DSConstantArea.ETLExecutableName, 39, true, false, false, false, 0, 0);
                        return false;
                    }
                    finally
                    {
                        if (Default.cancelToken.Token.IsCancellationRequested)
                        {
                            // The finally runs whether or not the throw happened, so a cancelled
                            // run gets this second log line as well.
                            Default.DSUtilLog(" Is Cancellation Requested ", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                        }
                    }


                    // Steps marked not to execute are only logged. They get no stats row, no
                    // socket update, no status change and no progress increment.
                    if (dSRefeshsteps.SenseMarker == (int)ObjectSenseMarkerCat.Don_t_execute)
                    {
                        Default.DSUtilLog(string.Format("Object {0}.{1} {2} enabled.{3} - {4}", dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID, dSRefeshsteps.ObjectName, dSRefeshsteps.Return, dSRefeshsteps.Ret_MSNError), "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, false, false, 0, 0);
                    }
                    else
                    {
                        ///Register process with socket, register the active process
                        ///Clean up dead processes at this spid
                        ///Controls cases of force close
                        DSSocket.CheckSocketProcessEnd(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);

                        // An unchecked step skips the dispatch below. With e still empty, it is
                        // then reported as ReturnOk.
                        if (dSRefeshsteps.Obj_Checkd)
                        {

                            // Stores the step's ID and type in shared fields that the type
                            // handlers and the stats helpers use.
                            ObjectId = dSRefeshsteps.ObjectID;
                            ObjectType = dSRefeshsteps.ObjectType;

                            // Every checked step starts with status 1. The ref handlers may change
                            // it before it is reported.
                            Status_Key = 1;
                            if (Default.IsStatementGroupType(dSRefeshsteps.ObjectType))
                            {
                                ///Start Statement
                                if (Default.dicStatement[ObjectId.Value].ObjectStats_Key == 0)
                                {
                                    // A statement step needs an entry in dicStatement under its
                                    // ObjectID. A missing entry throws and ends the whole run
                                    // through the outer catch.
                                    Default.dicStatement[ObjectId.Value].ObjectStats_Key = GetStatementObjectStats_Key(dSRefeshsteps.ObjectID, dSRefeshsteps.ObjectType);
                                    ObjectStats_Key = Default.dicStatement[ObjectId.Value].ObjectStats_Key;
                                }
                                else
                                {
                                    ObjectStats_Key = Default.dicStatement[ObjectId.Value].ObjectStats_Key;
                                }

                                ///We need to revert to the variable because I changed the function to getobjectstat_key not to change
                                Default.dicStatement[ObjectId.Value].Work_RefreshStep = 0;

                                // The extra work below is done only when the statement's data
                                // source agent is this device, or when it has no agent (-1) and
                                // this device is the master.
                                if (Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_AgentDevice_Key == DSConstantArea.EnvrmDeviceKey || (Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_AgentDevice_Key == -1 && DSConstantArea.EnvrmDeviceKey == (int)DSUtil.MasterDevicePK))
                                {
                                    ///Reload. Identifies mismatch between steps and objects.
                                    if (Default.dicStatement[ObjectId.Value].ObjectStats_Key != ObjectStats_Key)
                                    {
                                        Default.dicStatement[ObjectId.Value].ObjectStats_Key = ObjectStats_Key;
                                    }

                                    // The access check is run with the TablesAssociates value held
                                    // before the spreadsheet rewrite below, so a new list takes
                                    // effect the next time.
                                    CheckAllowed_access(Default.dicStatement[ObjectId.Value].vStatement_Key, Default.dicStatement[ObjectId.Value].vStatement_Name_Statement, Default.dicStatement[ObjectId.Value].TablesAssociates, "1");

                                    // Excel files and Google Sheets sources get their associated
                                    // list rebuilt from the other statements that share the same
                                    // data source.
                                    if (Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_TypeID == (int)DSConstantArea.DataSource_Type.DSXlsxExcel ||
                                        Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_TypeID == (int)DSConstantArea.DataSource_Type.DSXlsExcel ||
                                        IsGSheet((DataSource_Type)Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_TypeID))
                                    {
                                        #region get parent to block
                                        ///get parent to block
                                        string parentIDs = "";
                                        int DataSource_Key = Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key;
                                        // Collects every other statement on the same source,
                                        // semicolon-separated. If statements 10, 11 and 12 share a
                                        // source, processing 11 gives "10;12".
                                        foreach (var statement in Default.dicStatement.Values.Where(s => s.vStatement_DataSource_Key == DataSource_Key).ToList())
                                        {
                                            if (statement.vStatement_Key != Default.dicStatement[ObjectId.Value].vStatement_Key && statement.vStatement_DataSource_Key == DataSource_Key)
                                            {
                                                parentIDs += string.Format("{0}{1}", string.IsNullOrEmpty(parentIDs) ? "" : ";", statement.vStatement_Key);
                                            }
                                        }

                                        Default.dicStatement[ObjectId.Value].TablesAssociates = parentIDs;
                                        #endregion
                                    }
                                }
                            }
                            else
                            {
                                // Other object types fetch their stats key on every run and then
                                // try to claim that row.
                                ObjectStats_Key = GetStatementObjectStats_Key(dSRefeshsteps.ObjectID, dSRefeshsteps.ObjectType);

                                // A key of 0 or less means there is no row, so the claim is
                                // skipped and the step still runs.
                                if (ObjectStats_Key > 0)
                                {
                                    // Up to 30 tries, with DefaultTimeThreadSleep between them.
                                    // After 30 misses the loop ends and the step runs anyway,
                                    // unclaimed.
                                    int retry = 30;
                                    for (int retries = 0; retries < retry; retries++)
                                    {
                                        // Sets the row to step 0 with the current status, keeping
                                        // any existing DTBegin. It applies only when
                                        // NotInErrorStatus() holds and no other row in this run
                                        // for the same type and ID is at steps 1 to 8. UPDLOCK and
                                        // HOLDLOCK keep that check and the update atomic.
                                        var sqlScalarSelect = string.Format(@"
                                            UPDATE zLog_ObjectStats
                                               SET Step    = 0,
                                                   Status  = {0},
                                                   DTBegin = ISNULL(DTBegin, GETDATE())
                                            WHERE zLog_ObjectStats_Key = {1}
                                              AND {2}
                                              AND NOT EXISTS
                                            (
                                                SELECT 1
                                                FROM zLog_ObjectStats WITH (UPDLOCK, HOLDLOCK)
                                                WHERE ProcessRunID = {3} and  
                                                      zLog_ObjectStats_Key <> {4}
                                                  AND ObjectType = {5}
                                                  AND ObjectID = {6}
                                                  AND  Step BETWEEN 1 AND 8
                                            );
                                            Select @@ROWCOUNT;", Status_Key.ToString(), ObjectStats_Key.ToString(), NotInErrorStatus(), DSInstanceControl.DSProcessRunID, ObjectStats_Key, dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID);

                                        // The batch selects @@ROWCOUNT, so 1 means this call
                                        // claimed the row and 0 means it is blocked or already in
                                        // an error status.
                                        int count_result = Convert.ToInt32(EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(sqlScalarSelect, null));

                                        if (count_result == 1) break;

                                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                    }
                                }
                            }
                            // Records the step's name, type, ID and parameter before dispatch, so
                            // the tracker shows which object was running if it stops.
                            DSSocket.LineTracker(string.Format("    ToDo ({0}) - {1} / {2} - ({3})", dSRefeshsteps.ObjectName, dSRefeshsteps.ObjectType.ToString(), dSRefeshsteps.ObjectID.ToString(), dSRefeshsteps.Obj_Parameter), DSToolkitBase.LineNumber(8054), DSLog.Lockup);

                            // The ping clock is stopped before the step runs and is not started
                            // again anywhere in this method.
                            if (DSTimers.LoadCntrlPingTableClock.Enabled)
                            {
                                DSTimers.LoadCntrlPingTableClock.Stop();
                            }

                            // Both counters are cleared so the T-SQL case below reads only
                            // messages raised by this step.
                            DSBulkCopy_RowCount = 0;
                            EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.InfoMessage = "";
                            // Object types with no case here do nothing, so e stays empty and the
                            // step is reported as ReturnOk.
                            switch ((DSObjectType)dSRefeshsteps.ObjectType)
                            {
                                case DSObjectType.Table:
                                    ToDoLoadTable(i, ref Status_Key, ref e);
                                    break;
                                case DSObjectType.View:
                                    ToDoValidView(i, ref Status_Key, ref e);
                                    break;

                                case DSObjectType.TSQLScript:
                                    // The " - Failure" ending written on failure is what the
                                    // status check after the switch looks for to mark the step as
                                    // an error.
                                    bool scriptOk = ToDoRunTSQLScript(i, ref Status_Key, ref e, 0);
                                    e += scriptOk ? (dSRefeshsteps.ObjectName + " - OK" + DSConstantArea.gAppCstLineSkip + EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.InfoMessage) : (EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ExceptionMessage + "\r\n" + dSRefeshsteps.ObjectName + " - Failure");
                                    break;

                                case DSObjectType.Label:
                                    // A label does no work. Its name alone goes into e, so it is
                                    // reported as completed.
                                    ClearResult();

                                    e += dSRefeshsteps.ObjectName;
                                    break;
                                case DSObjectType.Tableau:

                                    // Tableau needs a setting above 0. Values 1 and 2 use the SQL
                                    // stored procedure path, and 3 or more request a run through
                                    // the web API.
                                    if (Default.vEntity_AnalyticsSettings_Tableau > 0)
                                    {
                                        // When the object is not on this device, only a log line
                                        // is written and e stays empty, so the step is reported as
                                        // ReturnOk.
                                        if (isObjectHere(ref dSRefeshsteps))
                                        {
                                            if (Default.vEntity_AnalyticsSettings_Tableau < 3)
                                            {
                                                e += "Tableau Extract: " + dSRefeshsteps.ObjectName + " - " + ToDoSQL_SP_TableauM(dSRefeshsteps.ObjectName, dSRefeshsteps.Obj_Parameter);
                                            }
                                            else
                                            {
                                                if (ToDoWebApi(DSObjectType.Tableau, dSRefeshsteps.ObjectID, dSRefeshsteps.ObjectName, dSRefeshsteps.Obj_Parameter, 0))
                                                {
                                                    e += string.Format("Run requested for Tableau {0}: (ID {1}.{2})", dSRefeshsteps.ObjectName, dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID);
                                                }
                                                else
                                                {
                                                    e += string.Format("Run requested Failed Run Tableau {0}: (ID {1}.{2})", dSRefeshsteps.ObjectName, dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Default.DSUtilLog("[Tableau Refresh Error - Device Not Defined] : ", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                                        }
                                    }
                                    else
                                    {
                                        Default.DSUtilLog("[Tableau Refresh Error - Tenant Not Defined] : ", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                                    }

                                    break;

                                case DSObjectType.Script:
                                    //Code Script
                                    if (isObjectHere(ref dSRefeshsteps))
                                    {
                                        // The alias of the step's device is part of the text, and
                                        // "OK" or "Failure" at the end sets the status.
                                        e += "Script Refresh(" + DSUtil.DSWSAlias(dSRefeshsteps.DeviceKey) + "): " + dSRefeshsteps.ObjectName + " - " + ((ToDoScript(dSRefeshsteps.ObjectName)) ? "OK" : "Failure");
                                    }

                                    break;
                                case DSObjectType.CommandLine:
                                    // As with scripts, an object that is not here leaves e empty
                                    // and gets a ReturnOk result.
                                    if (isObjectHere(ref dSRefeshsteps))
                                    {
                                        e += "Command Line(" + DSUtil.DSWSAlias(dSRefeshsteps.DeviceKey) + "): " + dSRefeshsteps.ObjectName + " - " + (ToDoCommandLine(dSRefeshsteps.ObjectName, dSRefeshsteps.Obj_Parameter) ? "OK" : "Failure");
                                    }
                                    break;
                                case DSObjectType.Export2CSV:
                                    if (isObjectHere(ref dSRefeshsteps))
                                    {
                                        e += "Download to CSV(" + DSUtil.DSWSAlias(dSRefeshsteps.DeviceKey) + "):  " + dSRefeshsteps.ObjectName + " - " + (ToDoDownloadCSV(dSRefeshsteps.ObjectName, dSRefeshsteps.Obj_Parameter) ? "OK" : "Failure");
                                    }
                                    break;
                                case DSObjectType.PowerBI:
                                    if (isObjectHere(ref dSRefeshsteps))
                                    {
                                        // Power BI, like Tableau, passes 0 as the timeout. Only
                                        // Python passes the step's own timeout.
                                        if (ToDoWebApi(DSObjectType.PowerBI, dSRefeshsteps.ObjectID, dSRefeshsteps.ObjectName, dSRefeshsteps.Obj_Parameter, 0))
                                        {
                                            e += string.Format("Run requested for Power BI {0}: (ID {1}.{2})", dSRefeshsteps.ObjectName, dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID);
                                        }
                                        else
                                        {
                                            e += string.Format("Run requested Failed Run Power BI {0}: (ID {1}.{2})", dSRefeshsteps.ObjectName, dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID);
                                        }
                                    }
                                    break;

                                case DSObjectType.Python:
                                    if (isObjectHere(ref dSRefeshsteps))
                                    {
                                        // The step's timeout goes to the web API call, and only
                                        // the request result is recorded.
                                        if (ToDoWebApi(DSObjectType.Python, dSRefeshsteps.ObjectID, dSRefeshsteps.ObjectName, dSRefeshsteps.Obj_Parameter, dSRefeshsteps.timeout))
                                        {
                                            e += string.Format("Run requested for Python {0}: (ID {1}.{2})", dSRefeshsteps.ObjectName, dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID);
                                        }
                                        else
                                        {
                                            e += string.Format("Run requested Failed Run Python {0}: (ID {1}.{2})", dSRefeshsteps.ObjectName, dSRefeshsteps.ObjectType, dSRefeshsteps.ObjectID);
                                        }
                                    }
                                    break;
                            }
                        }
                    
                        try
                        {
                            // Cancellation seen after a step breaks out of the loop instead of
                            // returning, so the method still ends by returning true.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception)
                        {
                            Default.DSUtilLog("        " + e + " ", "CancellationRequested", DSConstantArea.ETLExecutableName, 39, true, false, false, false, 0, 0);
                            RefreshUIDisplay.DSTskDispPerc = string.Empty;

                            // Clears any pending direct command so nothing queued by the cancelled
                            // step is sent later.
                            EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.Direct_Command = "";

                            break;
                        }
                        finally
                        {
                            if (Default.cancelToken.Token.IsCancellationRequested)
                            {
                                Default.DSUtilLog(" Is Cancellation Requested :  ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                            }
                        }

                        Default.DSUtilLog(" End Object " + RefreshUIDisplay.DSTskDispStep + " - " + RefreshUIDisplay.DSTskTitleSup, "_", DSConstantArea.ETLExecutableName, 40, DSLog.bDebug_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);



                        ///DSRefreshSteps local object registers the status of Ok or !ok at the end of each batch
                        ///Stauts = Ok ?
                        ///Ps.: The process does not stop on the first failure to support side alert code



                        Default.DSUtilLog("      " + e, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);


                        ///Percentage of progress in batches
                        calcdbl = Convert.ToDouble(percent_complete + 1) / totalsteps * 100;
                        // The full step's share after it finishes. With 3 steps, the first gives
                        // 33.333… and is shown as "33.33%".
                        RefreshUIDisplay.DSTskDispPerc = ((calcdbl.ToString()) + "    ").Substring(0, 5).Trim() + "%";


                        // No result text counts as success, so unchecked steps and objects not on
                        // this device still send a socket update.
                        if (string.IsNullOrEmpty(e))
                        {
                            ///Avoid returning batches without execution
                            dSRefeshsteps.Return = (int)ObjectReturnCat.ReturnOk;
                            dSRefeshsteps.Ret_MSNError = ComandResult;

                            DSSocket.Update(8, Status_Key, dSRefeshsteps.ObjectID.ToString(), dSRefeshsteps.ObjectType.ToString(), e,
                                0, -1, ComandResult);
                        }
                        else
                        {

                            // Only the ending of the text decides the status. Text ending in "-
                            // Failure", ") Unavailable." or "offline." is an error, and any other
                            // text is completed. A label's name, for example, counts as completed.
                            Status_Key = e.EndsWith("- Failure") || e.EndsWith(") Unavailable.") || e.EndsWith("offline.") ? (int)ObjectDeviceStats.Error : (int)ObjectDeviceStats.Completed;

                            // The step keeps the numeric status and the command output, so the
                            // caller can read each step's result from DicRefreshSteps.
                            dSRefeshsteps.Return = Status_Key;
                            dSRefeshsteps.Ret_MSNError = ComandResult;

                            DSSocket.Update(8, Status_Key, dSRefeshsteps.ObjectID.ToString(), dSRefeshsteps.ObjectType.ToString(), e,
                                0, -1, ComandResult);

                            // Adds the text to the running event log shown in the UI, one line per
                            // reported step.
                            RefreshUIDisplay.DSTskEvTbLine += DSConstantArea.gAppCstLineSkip + " " + e;

                            // Type 1 steps also refresh the row count and log against their stats
                            // key. Other types have the command output folded into e instead.
                            if (dSRefeshsteps.ObjectType == 1)
                            {
                                // Reads TotalRowCount for this entity, statement ID and statement
                                // date equal to the entity version. Quotes in the version are
                                // doubled because it is inserted into the SQL text.
                                if (Status_Key >= 0)
                                {
                                    #region getcount
                                    ///Update the counter for the receiving statemet table
                                    var result = EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"-- GetCount 
                                    Select COALESCE([TotalRowCount],0) as TotalRowCount  
                                        FROM Statement WITH (NOLOCK) 
                                    WHERE [Entity_Key] = {0} and 
                                        StatementID = {1} and 
                                        [StatementDate] = '{2}'", Default.vEntity_Key.Trim(), dSRefeshsteps.ObjectID, Convert.ToString(Default.vEntity_Version).Replace("'", "''")
                                        ) ?? "", null
                                        );
                                    #endregion
                                    // The count is read as a 64-bit value and then cast to int,
                                    // and it is stored on the statement entry keyed by the step's
                                    // ObjectID.
                                    Default.dicStatement[dSRefeshsteps.ObjectID].Work_TotalRowCount = (int)Convert.ToInt64(result);
                                }
                                // Passes the stats key so the line is tied to that object's stats
                                // row. The command output follows and is cleared once logged.
                                Default.DSUtilLog(e, "", DSConstantArea.ETLExecutableName, 1, true, false, false, false, 0, ObjectStats_Key);
                                if (!string.IsNullOrEmpty(ComandResult))
                                {
                                    Default.DSUtilLog(ComandResult, "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                                    ClearResult();
                                }
                            }
                            else
                            {
                                if (ComandResult != "")
                                {
                                    // The command output goes on a new, indented line under the
                                    // step's result text.
                                    e += DSConstantArea.gAppCstLineSkip + "                             " + ComandResult;
                                }
                                Default.DSUtilLog(e, "", DSConstantArea.ETLExecutableName, 1, true, false, false, false, 0, 0);
                            }
                            //Return value
                            e = string.Empty;
                        }
                        // Forces collection after every executed step, at the cost of a full
                        // collection each time.
                        Clear_Garbage_Collector();

                        // Counts executed steps only and drives both the step number and the
                        // percentages above.
                        percent_complete++;

                        if (!string.IsNullOrEmpty(e) && DSLog.bDebug_on)
                        {
                            Default.DSUtilLog("        " + e + " ", "", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                        }

                        // A lost metadata connection stops the loop after the current step, and
                        // the finally block still runs.
                        if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            break;
                        }
                    }
                }
#endregion
            }
            catch (Exception e)
            {
                // Logs the exception message with the unable-to-connect text. The method then goes
                // on to return true.
                Default.DSUtilLog("[DS ERROR - DeployScript: " + DSToolkitBase.LineNumber(8244).ToString() + "] : "
                    + e.Message + " " + EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.Message_Unable_Connect,
                    string.Empty, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                Default.DSUtilLog(string.Format("[DS ERROR : DW404,{0}] General failure to Open Master the Connection to the Data Warehouse.",
                    DSToolkitBase.LineNumber(8246)),
                    "DataWarehouse disconnected. Unable to execute. Try again later.",
                    DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, false, false, 0, 0);
            }
            finally
            {
                // Runs on every exit, including the early return on cancellation, so per-step
                // state never outlives the call.
                ClearRControl();
                ClearObjectStatsRef();

                try
                {
                    ///end RefreshSteps list 
                    if (DicRefreshSteps.Count == 0)
                    {
                        // With no steps the object control opened before the loop is closed;
                        // otherwise a finish signal is sent only when there is no stats key and no
                        // job step ID.
                        DSSocket.CloseObjectControl();
                    }
                    else
                    {
                        ///Signals joining Core Is Finished to check ajob step
						if (ObjectStats_Key == 0 && string.IsNullOrEmpty(Job_ID_Step)) DSSocket.Update((int)DsClientRead.FINSECTION_READ, Status_Key, "", "", "", 0, DSConstantArea.EnvrmDeviceKey, "");
                    }
                }
                catch
                {
                }

                // Puts back the instance saved on entry, so the new instance made for this run
                // lasts only for the call.
                DSInstanceControl.RunIDInstance_Old = SecondryInstance;
            }

            // Reached after a completed loop, a break for cancellation or connection loss, or a
            // caught exception.
            return true;
        }

        #region dependency 2
        /// <summary>
        /// Forces a generation-0 collection, waits for pending finalizers, then runs a full
        /// collection so objects released by those finalizers are reclaimed too.
        /// </summary>
        public static void Clear_Garbage_Collector()
        {
            GC.Collect(0, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        /// <summary>
        /// Clears the task title and the object-stats reference. It is used before the run, before
        /// each step and in the finally block.
        /// </summary>
        private static void ClearRControl()
        {
            RefreshUIDisplay.DSTskTitleInf = "";
            ClearObjectStatsRef();
        }
        #endregion
    }
}
