/*
 * Runs a set of refresh steps one after another and reports progress, status and results for each.
 * LoadStepsNow stores the previous run instance id and starts a new one, runs any pending
 * control-table statement, and prepares socket tracking, agent protocol and the UI display fields.
 * It then walks DicRefreshSteps in the dictionary's enumeration order and sends each checked step
 * to a handler chosen by its object type: table load, label, Tableau, script, command line, CSV
 * export or Power BI. Step state is shared through static members (ObjectId, ObjectType,
 * ObjectStats_Key, ComandResult) that the handlers and the result code both read. Cancellation is
 * checked before and after each step, and the finally block reports the end of the run and
 * restores the previous instance id.
 */
#region References

using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.ServiceProcess;
#endregion

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        public static bool LoadStepsNow()
        
        {
            // Keeps the caller's instance id so the finally block can put it back, because
            // RunIDInstance_Old is replaced with a new instance for the length of this run.
            string lRunIDInstance_Old = DSInstanceControl.RunIDInstance_Old;
            double Perc;
            string Result_Description;
            int aStepsCount;
            int vRunCount;
            // Status code passed to DSSocket.Update: 0 before any step, 1 once a step starts, then
            // 2 on success or -1 on failure after the step's result is known.
            int vVerifySocket = 0;
            try
            {
                Result_Description = string.Empty;
                aStepsCount = DicRefreshSteps.Count;
                vRunCount = 0;
                Count = 0;
                // The new instance id keys every socket update, the protocol clearing and the
                // access release below, so it must be set before any of them.
                DSInstanceControl.RunIDInstance_Old = DSInstanceControl.NewInstance();
                // A pending control-table statement runs once, then the statement and the flag are
                // both cleared so a later run does not execute it again.
                if (MainConnector.DataWarehouse.ControlTableCreate && !string.IsNullOrEmpty(DSConstantArea.Statement_Info)) {
                    MainConnector.DataWarehouse.ExecuteNonQuery(DSConstantArea.Statement_Info, DSConstantArea.DefaultCommandTimeout);
                    DSConstantArea.Statement_Info = string.Empty;
                    MainConnector.DataWarehouse.ControlTableCreate = false;
                }
                DSSocket.InitializeObjectControl(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);
                vVerifySocket = 0;
                RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskTitleInf = string.Empty;
                RefreshUIDisplay.DSTskDispPerc = "0%";
                // A process run id is created only when none exists yet, so an id that is already
                // set is reused.
                if (DSInstanceControl.DSProcessRunID == 0) DSInstanceControl.DSProcessRunID = DSInstanceControl.CreateInstance();
                // The job key is -1 when Job_Key_Active is empty; a non-numeric value makes
                // int.Parse throw, which ends the run through the outer catch.
                DSSocket.ClearAgentProtocol("% " + DSInstanceControl.RunIDInstance_Old.Trim() + "%", 8, 0,
                    string.IsNullOrEmpty(Job_Key_Active) ? -1 : int.Parse(Job_Key_Active), 1, "");
                Default.ReleaseAccess_Allowed(0, DSInstanceControl.RunIDInstance_Old);
                StartLoad_Name_Column();
                DSTimers.LoadPingTableON();
                // DicRefreshSteps.Count is read on every pass, and ElementAt enumerates the
                // dictionary again on each iteration.
                for (int vObj = 0; vObj < DicRefreshSteps.Count; vObj++)
                {
                    // Shared statics and the output table names are reset to 0 or empty so that a
                    // step never sees values left by the step before it.
                    int vObjectStats_Key = 0;  ObjectStats_Key = vObjectStats_Key;
                    Int32? vObjectType = vObjectStats_Key; ObjectType = vObjectType;
                    Int32? vObjectId = vObjectStats_Key; ObjectId = vObjectId;
                    string msqlEmpty = ""; DSDataWarehouse.TableSchemaName_Out = msqlEmpty; DSDataWarehouse.TableName_Out = msqlEmpty;
                    var RefreshStepsKvp = DicRefreshSteps.ElementAt(vObj);
                    var vRefStep = RefreshStepsKvp.Value;
                    // Shows progress partway into the current step. For example, with 4 steps and
                    // vRunCount 0 this gives (0 + 0.8) / 4 * 100 = 20.
                    Perc = Convert.ToDouble(vRunCount + 0.8) / aStepsCount * 100;
                    RefreshUIDisplay.DSTskDispStep = $"{1 + vRunCount}/{aStepsCount}";
                    // Four spaces of padding make sure Substring(0, 5) never runs short: 20 gives
                    // "20%" and 33.3333 gives "33.33%".
                    RefreshUIDisplay.DSTskDispPerc = string.Format("{0}    ", Perc).Substring(0, 5).Trim() + "%";
                    RefreshUIDisplay.DSTskTitleSup = vRefStep.ObjectName;

                    // Result state and the force-max flag are reset for each step before the step
                    // runs.
                    ClearResult(); Default.bDSLoadForceVMaxAll = false;
                    try
                    {
                        // A cancellation before a step returns false at once, and the finally
                        // block still reports the end of the run.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch
                    {
                        return false;
                    }

                    // Steps with SenseMarker 2 are skipped entirely: they get no socket update and
                    // no log, and vRunCount does not advance, so the step label shows the same
                    // number again.
                    if (vRefStep.SenseMarker != 2)
                    {
                        DSSocket.CheckSocketProcessEnd(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);
                        // An unchecked step runs no handler but still passes through the result
                        // handling below with an empty description, so it is reported with status
                        // 8 and Return -1.
                        if (vRefStep.Obj_Checkd)
                        {
                            ObjectId = vRefStep.ObjectID;
                            ObjectType = vRefStep.ObjectType;
                            ObjectStats_Key = GetStatementObjectStats_Key(vRefStep.ObjectID, vRefStep.ObjectType);
                            vVerifySocket = 1;

                            // Type 1 steps are looked up in Default.dicStatement by ObjectId,
                            // which must hold that key or an exception ends the run.
                            if (vRefStep.ObjectType == 1)
                            {
                                Default.dicStatement[(int)ObjectId].Work_RefreshStep = 0;
                                Default.dicStatement[(int)ObjectId].ObjectStats_Key = ObjectStats_Key;
                                // For a data source of type 3, the keys of the other statements
                                // that share the data source are joined with semicolons. For
                                // example, with current statement 5 and statements 7 and 9 on the
                                // same source, the result is "7;9".
                                if (Default.dicDataSource[Default.dicStatement[(int)ObjectId].vStatement_DataSource_Key].vDataSource_TypeID == 3)
                                {
                                    string vTablesAssociates = "";
                                    int DataSource_Key = Default.dicStatement[(int)ObjectId].vStatement_DataSource_Key;
                                    var vSources = Default.dicStatement.Values.Where(s => s.vStatement_DataSource_Key == DataSource_Key).ToList();
                                    foreach (var source in vSources)
                                    {
                                        if (source.vStatement_Key != Default.dicStatement[(int)ObjectId].vStatement_Key && source.vStatement_DataSource_Key == DataSource_Key)
                                        {
                                            vTablesAssociates += string.Format("{0}{1}", string.IsNullOrEmpty(vTablesAssociates) ? "" : ";", source.vStatement_Key);
                                        }
                                    }
                                    Default.dicStatement[(int)ObjectId].TablesAssociates = vTablesAssociates;
                                }
                            }
                            // Status 1 with verify 1 marks the step as started, and a failure here
                            // is ignored so the step still runs.
                            try {
                                DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 1, vVerifySocket, vRefStep.ObjectID.ToString(),
                                    vRefStep.ObjectType.ToString(), vRefStep.ObjectName, 0);
                            }
                            catch
                            { }
                            // Each handler appends "name - OK" or "name - Failure" to
                            // Result_Description, and the ending of that text decides the step's
                            // status below.
                            switch ((EvveRo.RENBELIX.ObjectType)vRefStep.ObjectType)
                            {
                                case EvveRo.RENBELIX.ObjectType.Table:
                                    ToDoLoadTable(vObj, ref vVerifySocket, ref Result_Description);
                                    break;
                                // A label only clears the result and appends its name, so it is
                                // reported as a success (status 2).
                                case EvveRo.RENBELIX.ObjectType.Label:
                                    ClearResult();
                                    Result_Description += vRefStep.ObjectName;
                                    break;
                                case EvveRo.RENBELIX.ObjectType.Tableau:
                                    // A Tableau setting of 1 or 2 uses the stored procedure path
                                    // and 3 or more uses the web API; 0 or less logs a tenant
                                    // error and appends nothing.
                                    if (Default.vEntity_AnalyticsSettings_Tableau > 0)
                                    {
                                        // When isObjectHere returns false nothing is appended, so
                                        // the step falls into the empty-description branch below.
                                        if (isObjectHere(ref vRefStep))
                                        {
                                            if (Default.vEntity_AnalyticsSettings_Tableau < 3)
                                                Result_Description += @"Tableau Extract: " + vRefStep.ObjectName + " - " + (ToDoSQL_SP_Tableau(vRefStep.ObjectName, vRefStep.Obj_Parameter) ? "OK" : "Failure");
                                            else
                                                Result_Description += @"Tableau Extract: " + vRefStep.ObjectName + " - " + (ToDoWebApi(EvveRo.RENBELIX.ObjectType.Tableau, vRefStep.ObjectID, vRefStep.ObjectName, vRefStep.Obj_Parameter) ? "OK" : "Failure");
                                        }
                                        else
                                            Default.DSUtilLog("[Tableau Refresh Error - Device Not Defined] : ", "_", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false);
                                    }
                                    else
                                        Default.DSUtilLog("[Tableau Refresh Error - Tenant Not Defined] : ", "_", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false);

                                    break;
                                case EvveRo.RENBELIX.ObjectType.Script:
                                    if (isObjectHere(ref vRefStep))
                                        Result_Description += "Script Refresh(" + DSUtil.DSAgentAlias(vRefStep.DeviceKey) + "): " + vRefStep.ObjectName + " - " + (ToDoScript(vRefStep.ObjectName) ? "OK" : "Failure");

                                    break;
                                case EvveRo.RENBELIX.ObjectType.CommandLine:
                                    if (isObjectHere(ref vRefStep))
                                        Result_Description += "Command Line(" + DSUtil.DSAgentAlias(vRefStep.DeviceKey) + "): " + vRefStep.ObjectName + " - " +
                                            (ToDoCommandLine(vRefStep.ObjectName, vRefStep.Obj_Parameter) ? "OK" : "Failure");

                                    break;
                                case EvveRo.RENBELIX.ObjectType.Export2CSV:
                                    if (isObjectHere(ref vRefStep))
                                        Result_Description += "Download to CSV(" + DSUtil.DSAgentAlias(vRefStep.DeviceKey) + "):  " + vRefStep.ObjectName + " - " +
                                            (ToDoDownloadCSV(vRefStep.ObjectName, vRefStep.Obj_Parameter) ? "OK" : "Failure");

                                    break;
                                case EvveRo.RENBELIX.ObjectType.PowerBI:
                                    if (isObjectHere(ref vRefStep))
                                    {
                                        var ret = (ToDoWebApi(EvveRo.RENBELIX.ObjectType.PowerBI, vRefStep.ObjectID, vRefStep.ObjectName, vRefStep.Obj_Parameter));
                                        Result_Description += "Power BI Extract:  " + vRefStep.ObjectName + " - " + (ret ? "OK" : "Failure");
                                    }
                                    break;
                            }
                        }

                        // A cancellation after a step breaks the loop instead of returning, so the
                        // method still returns true and leaves the progress text empty.
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        {
                            RefreshUIDisplay.DSTskDispPerc = string.Empty;
                            MainConnector.DataWarehouse.Direct_Command = string.Empty;
                            break;
                        }
                        Default.DSUtilLog("      " + Result_Description, "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on);
                        // Shows the step as complete. For example, after the first of 4 steps: 1 /
                        // 4 * 100 = 25.
                        Perc = Convert.ToDouble(vRunCount + 1) / aStepsCount * 100;
                        RefreshUIDisplay.DSTskDispPerc = (Perc.ToString() + "    ").Substring(0, 5).Trim() + "%";
                        // An empty description means nothing ran or nothing was reported, so the
                        // step is recorded with status 8 and Return -1.
                        if (string.IsNullOrEmpty(Result_Description))
                        {
                            vRefStep.Return = -1;
                            vRefStep.Ret_MSNError = ComandResult;
                            DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 8, vVerifySocket,
                                                vRefStep.ObjectID.ToString(), vRefStep.ObjectType.ToString(), Result_Description, 0, -1, ComandResult);
                        }
                        else
                        {
                            // A description ending in "- Failure", ") Unavailable." or "offline."
                            // gives -1. Any other ending, such as "Script Refresh(x): job - OK",
                            // gives 2.
                            vVerifySocket = Result_Description.EndsWith("- Failure") || Result_Description.EndsWith(") Unavailable.")
                                            || Result_Description.EndsWith("offline.") ? -1 : 2;
                            vRefStep.Return = vVerifySocket;
                            vRefStep.Ret_MSNError = ComandResult;
                            
                            DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 9, vVerifySocket,
                                                vRefStep.ObjectID.ToString(), vRefStep.ObjectType.ToString(), Result_Description, 0, -1, ComandResult);
                            // Each finished step's description is added to the display's event
                            // text on a new line.
                            RefreshUIDisplay.DSTskEvTbLine += DSConstantArea.gAppCstLineSkip + " " + Result_Description;
                            if (vRefStep.ObjectType == 1)
                            {
                                if (vVerifySocket >= 0)
                                {
                                    // Reads the stored TotalRowCount for this statement, entity
                                    // and version, with COALESCE turning a null count into 0. It
                                    // is queried only for successful type 1 steps.
                                    Int64 vResult = Convert.ToInt64(MainConnector.MetaDataSystem.ExecuteScalar(string.Format(
                                    @"-- GetCount 
                                    Select COALESCE([TotalRowCount],0) as TotalRowCount  
                                        FROM Statement WITH (NOLOCK) 
                                    WHERE [Entity_Key] = {0} and 
                                        StatementID = {1} and 
                                        [StatementDate] = '{2}'", Default.vEntity_Key.Trim(), vRefStep.ObjectID, Default.vEntity_Version) ?? ""));
                                    Default.dicStatement[vRefStep.ObjectID].Work_TotalRowCount = (int)vResult;
                                }
                                // Table steps are logged with ObjectStats_Key so the log entry is
                                // tied to the statistics record.
                                Default.DSUtilLog(Result_Description, "_", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, ObjectStats_Key);
                                if (!string.IsNullOrEmpty(ComandResult))
                                {
                                    Default.DSUtilLog(ComandResult, "_", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
                                    ClearResult();
                                }
                            }
                            else
                            {
                                // For steps that are not type 1, the command result is appended to
                                // the description on an indented new line before logging.
                                if (ComandResult != "") Result_Description += DSConstantArea.gAppCstLineSkip + "                             " + ComandResult;
                                Default.DSUtilLog(Result_Description, "_", Default.gAppCnstETLProdNam, 1);
                            }
                            // Cleared so that the next step starts with an empty description.
                            Result_Description = string.Empty;
                        }
                        // A full collection is forced after every processed step to free memory
                        // before the next one starts.
                        GC.Collect(); GC.Collect(2, GCCollectionMode.Optimized);
                        // Counts only the steps that reached this point, and drives both the step
                        // label and the percentage.
                        vRunCount++;

                        if (!string.IsNullOrEmpty(Result_Description) && DSLog.bDebug_on)
                            Default.DSUtilLog("        " + Result_Description + " ", "", Default.gAppCnstETLProdNam, 39, false, true);
                        
                        // A failed metadata connection stops the remaining steps; the finally
                        // block still reports the end of the run.
                        if (MainConnector.MetaDataSystem.ConnectionFailure)
                            break;

                        RefreshUIDisplay.DSTskTitleInf = "";
                    }

                }
            }
            catch (Exception expt)
            {
                // Any exception is logged with the data warehouse connection details, and the
                // method then still returns true.
                Default.DSUtilLog("[DS ERROR - DeployScript: " + DSToolkitBase.LineNumber(5009).ToString() + "] : " + expt.Message + Default.gAppCnstMessIPv4DataWarehouse,
                                                                        DSDataWarehouse.ConnectionStrings, Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }
            finally
            {
                // ObjectType and ObjectId are set back to null so that no step context is left
                // behind after the run.
                Int32? vStatementObjectOld = null; ObjectType = vStatementObjectOld; ObjectId = vStatementObjectOld;
                // Status 10 with verify -1 and empty object fields marks the end of the whole run
                // for this instance.
                DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 10, -1, "", "", "", 0, DSConstantArea.EnvrmDeviceKey, "");
                // Restores the instance id saved on entry, whether the loop finished, broke out or
                // threw.
                DSInstanceControl.RunIDInstance_Old = lRunIDInstance_Old;
            }
            // Returns true in every case except a cancellation found before a step starts.
            return true;
        }
    }
}
