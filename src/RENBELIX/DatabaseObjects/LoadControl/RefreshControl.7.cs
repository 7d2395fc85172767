/*
 * Loads a job's definition from the metadata database, turns its statements and scripts into an
 * ordered set of refresh steps and starts them. It also builds the UPDATE-then-INSERT SQL that
 * moves temporary data into a warehouse table, and looks up the newest protocol keys for a command
 * line. LoadJob reads the Job row and collects the statements in Default.dicStatement plus the
 * entity's Script rows into six parallel semicolon-joined lists. It then reads JobStep rows to
 * pick and order the tasks before filling DicRefreshSteps and calling LoadStepsNow. Shared state
 * lives in static members such as RefreshTypeLoadJob, DicRefreshSteps, ObjectMaxTitle,
 * AgentProtocolKey and DealingProtocolKey, and in Default's dictionaries, which LoadJob reads as
 * they stand when it starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        #region shared public Load Operations

        #region LoadJob
        /// <summary>
        /// Method to start job execution.
        /// </summary>
        public static bool LoadJob(int Job_Job_Key)
        {
            // Both flags are set before any database work; the UI refresh flag is cleared again
            // only on the success path at the end, so every early return leaves it as set here.
            DSTimers.GTurnOffBuildColumnsList(true);
            DSInstanceControl.CTL_UI_Refresh_On = true;

            // Serves as the type prefix "1" that marks statement tasks in the type, order-key and
            // number lists, matching JobStep rows whose Type is 1.
            string vEntityAddColumnEtl = "1";
            RefreshUIDisplay.DSTskEvCpLine = string.Empty;
            // The six string lists below are kept in step: each task appends one field to every
            // list with the same separator, so after splitting on ';' index i in each list refers
            // to the same task.
            string vJobName = String.Empty;
            string vTaskNameList = String.Empty;
            string vTaskNameOrderList = String.Empty;
            string vTaskTypeList = String.Empty;
            string vAllTables = String.Empty;
            // Empty for the first task and ';' afterwards, so the joined lists never start with a
            // separator.
            string vEndTaskIDPrefix = String.Empty;
            string vTaskParameterList = String.Empty;
            string vTaskNumberList = String.Empty;
            string vTaskCheckdList = String.Empty;
            // Becomes "1" when the job's AllTables column is "1"; it seeds the checked flag of
            // every statement task.
            string vForceLoad = "0";
            List<string> vTaskNameList2;
            List<string> vTaskTypeList2;
            List<string> vTaskNameOrderList2;
            List<string> vTaskParameterList2;
            List<string> vTaskNumberList2;
            List<string> vTaskCheckdList2;

            try
            {
                #region define ram area tables 
                // First connection: read the job header and gather every candidate task.
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    try
                    { 
                        connection.Open();
                        // Only Status 0 rows of this entity and job are read; CommandTimeout 0
                        // lets the query run without a time limit.
                        var command = new Microsoft.Data.SqlClient.SqlCommand("", connection)
                        {
                            CommandTimeout = 0,
                            CommandText = string.Format(
                                @"Select [Name_Job], [JobType], COALESCE([Loadtype],0),[AllTables],COALESCE([Enabled],0) as [Enabled], COALESCE([RunMissedJobs],0) as [RunMissedJobs] FROM [Job] WITH (NOLOCK) 
                                                Where Entity_Key = '{0}'  and [Job_Key] = '{1}' and  Status = {2}",
                                Default.vEntity_Key, Job_Job_Key, 0
                            )
                        };

                        // Counts failed attempts; with the catch below, reading the job gets at
                        // most three attempts, 700 ms apart, before the method gives up.
                        int vTentativas = 0;
                        // Reset so a load type left from an earlier job cannot pass the
                        // empty-result check after the read.
                        RefreshTypeLoadJob = 0;
                        while (true)
                        {
                            try
                            {
                                var dr = command.ExecuteReader();
                                // Only the first row is used; the break skips any others.
                                while (dr.Read())
                                {
                                    // A disabled job is refused unless Default.ArgUICode is set,
                                    // in which case it loads anyway.
                                    if (int.Parse(dr["Enabled"].ToString().Trim()) != 1 && string.IsNullOrEmpty(Default.ArgUICode))
                                    {
                                        SetMessageResult("[DS ERROR: 11900] -  Job " + Job_Job_Key.ToString() + ", Disabled: exiting Job.", (false));
                                        Default.DSUtilLog(ComandResult, "_", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);
                                        return false;
                                    }

                                    vJobName = dr.GetValue(0).ToString().Trim();
                                    // Column 2 is the Loadtype, which COALESCE turns to 0 when it
                                    // is null.
                                    RefreshTypeLoadJob = int.Parse(dr.GetValue(2).ToString());
                                    vAllTables = dr.GetValue(3).ToString().Trim();
                                    break;
                                }
                                dr.Close();

                                // When no row was read, the name stays empty and the type stays 0,
                                // and this is reported as an unavailable resource.
                                if (string.IsNullOrEmpty(vJobName) && RefreshTypeLoadJob == 0)
                                {
                                    SetMessageResult("[DS ERROR: 11800] -  Job " + Job_Job_Key.ToString() + ", initialization failed. Requested resource currently unavailable, check Settings.", (false));
                                    Default.DSUtilLog(ComandResult, "_", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);
                                    return false;
                                }
                            try
                            {
                                    if (vAllTables == "1")
                                    {
                                        vForceLoad = "1";
                                    }

                                    // A running counter across statements and scripts that gives
                                    // each task a provisional number until JobStep rows overwrite
                                    // it.
                                    var vFullTaskList = 0;
                                    List<string> vTaskDetails = new List<string>();
                                    string vDataSourceAlias = string.Empty;

                                    // With more than one data source, each name gets its source
                                    // alias and a dot in front, and statements whose source key is
                                    // not loaded are skipped; with a single source the alias stays
                                    // empty.
                                    foreach (var stmCurr in Default.dicStatement)
                                    {
                                        if (Default.dicDataSource.Count > 1)
                                        {
                                            int _vStatement_DataSource_Key = stmCurr.Value.vStatement_DataSource_Key;

                                            if (!Default.dicDataSource.ContainsKey(_vStatement_DataSource_Key))
                                                continue;

                                            vDataSourceAlias = Default.dicDataSource[_vStatement_DataSource_Key].vDataSource_Alias.ToString() + ".";
                                        }
                                        // Semicolons in names are stored as &#59 so they cannot
                                        // split the ';'-joined lists; the step builder turns them
                                        // back. The ID follows a '|' so it can be split off after
                                        // sorting.
                                        vTaskDetails.Add(vDataSourceAlias + stmCurr.Value.vStatement_Name_Statement.Replace(";", "&#59") + "|" + stmCurr.Value.vStatement_ID);
                                    }
                                    // Sorting the 'alias.name|ID' strings orders statement tasks
                                    // alphabetically by alias and name, so the fallback numbering
                                    // follows that order.
                                    vTaskDetails.Sort();

                                    try
                                    {
                                        foreach (var itemLine in vTaskDetails)
                                        {
                                            // For "SRC.Sales|42" this appends the name
                                            // "SRC.Sales", the order key "142", the type "1", an
                                            // empty parameter, the force-load flag, and a number
                                            // made of "1" followed by the counter.
                                            string[] vItem = itemLine.Split('|');
                                            vTaskNameList += vEndTaskIDPrefix + vItem[0].Trim();
                                            vTaskNameOrderList += vEndTaskIDPrefix + vEntityAddColumnEtl + vItem[1].Trim();
                                            vTaskTypeList += vEndTaskIDPrefix + vEntityAddColumnEtl;
                                            vTaskParameterList += vEndTaskIDPrefix;
                                            vTaskCheckdList += vEndTaskIDPrefix + vForceLoad;
                                            vTaskNumberList += vEndTaskIDPrefix + vEntityAddColumnEtl + vFullTaskList.ToString();
                                            vFullTaskList += 1;
                                            if (string.IsNullOrEmpty(vEndTaskIDPrefix))
                                                vEndTaskIDPrefix = ";";
                                        }
                                        try
                                        {
                                            // Scripts are appended after the statements, ordered
                                            // by Type and then Script_Key, with ScriptName as the
                                            // task name.
                                            command.CommandText = string.Format(@"Select [Script_Key],COALESCE([Type],0),COALESCE([ScriptName],''),COALESCE([SPName],''),COALESCE([Desc],''),COALESCE([SPParameters],'') FROM [Script]
                                                Where Entity_Key = '{0}' and Status = {1} ORDER BY Entity_Key,Type,Script_Key;", Default.vEntity_Key, 0);
                                            // The same command object is reused on the open
                                            // connection now that the Job reader is closed.
                                            var drs = command.ExecuteReader();
                                            while (drs.Read())
                                            {
                                                vTaskNameList += vEndTaskIDPrefix + drs.GetValue(2).ToString().Replace(";", "&#59");
                                                // The order key is the script's Type text followed
                                                // by its key; for example, Type 2 and key 15 give
                                                // "215", the same form the JobStep lookup builds
                                                // below.
                                                vTaskNameOrderList += vEndTaskIDPrefix + drs.GetValue(1) + drs.GetValue(0);
                                                vTaskTypeList += vEndTaskIDPrefix + drs.GetValue(1);

                                                string vSPParameters = "";
                                                // Parameters of type "1" scripts are kept as stored;
                                                // those of every other type go through
                                                // CheckParameters first.
                                                if (drs.GetValue(1).ToString() == "1") // type <> 0 - Not Check parameter for process search
                                                {
                                                    vSPParameters = drs.GetValue(5).ToString();
                                                }
                                                else
                                                {
                                                    vSPParameters = CheckParameters(drs.GetValue(5).ToString());
                                                }
                                                vTaskParameterList += vEndTaskIDPrefix + vSPParameters.Replace(";", "&#59");
                                                // Scripts start unchecked, so only a matching
                                                // JobStep row can select them.
                                                vTaskCheckdList += vEndTaskIDPrefix + "0";
                                                // Unlike statement numbers, the script number
                                                // carries no "1" prefix.
                                                vTaskNumberList += vEndTaskIDPrefix + vFullTaskList.ToString();
                                                vFullTaskList += 1;
                                                if (string.IsNullOrEmpty(vEndTaskIDPrefix))
                                                    vEndTaskIDPrefix = ";";
                                            }
                                            drs.Close();
                                        }
                                        catch (Exception e4)
                                        {
                                            // Each nested failure logs its own code and ends the
                                            // load with false instead of retrying.
                                            Default.DSUtilLog("[DS ERROR : Job 9185.1] Job not found or inactive at the moment.", Default.GetExceptionInformation(e4).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                            return false;
                                        }
                                    }
                                    catch (Exception e3)
                                    {
                                        Default.DSUtilLog("[DS ERROR : Job 9185.2] Job not found or inactive at the moment.", Default.GetExceptionInformation(e3).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                        return false;
                                    }
                                }
                                catch (Exception e2)
                                {
                                    Default.DSUtilLog("[DS ERROR : Job 9185.3] Job not found or inactive at the moment.", Default.GetExceptionInformation(e2).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                    return false;
                                }
                                // Leaves the retry loop once the job header and the task lists are
                                // built.
                                break;
                            }
                            catch (Exception e5)
                            {
                                // Reached for failures while reading the job row; the whole read
                                // runs again on the same open connection.
                                vTentativas += 1;
                                System.Threading.Thread.Sleep(700);
                                if (vTentativas < 3) continue;
                                Default.DSUtilLog("[DS ERROR : Job 9185.4] Job not found or inactive at the moment.", Default.GetExceptionInformation(e5).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                return false;
                            }
                        }
                    }
                    catch (Exception eA)
                    {
                        Default.DSUtilLog("   [DS ERROR : 0400M ] - " + eA.Message, Default.GetExceptionInformation(eA).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        return false;
                    }
            }
            catch (Exception eA)
            {
                Default.DSUtilLog("[DS ERROR : Job 9185] Job not found or inactive at the moment.", Default.GetExceptionInformation(eA).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return false;
            }

            #endregion

            #region build tasks and execution lists and divide them as needed
            // Splitting restores six parallel lists of equal length, one entry per task.
            vTaskNameList2 = vTaskNameList.Split(';').ToList();
            vTaskNameOrderList2 = vTaskNameOrderList.Split(';').ToList();
            vTaskTypeList2 = vTaskTypeList.Split(';').ToList();
            vTaskParameterList2 = vTaskParameterList.Split(';').ToList();
            vTaskNumberList2 = vTaskNumberList.Split(';').ToList();
            vTaskCheckdList2 = vTaskCheckdList.Split(';').ToList();

            try
            {
                // Second connection: JobStep rows decide which tasks run and in what order.
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    try
                    { 
                        connection.Open();

                        // Only enabled, status-0 steps of this job are read, ordered by LineID,
                        // then Type and key.
                        var command = new Microsoft.Data.SqlClient.SqlCommand("", connection)
                        {
                            CommandTimeout = 0,
                            CommandText = string.Format(@"
                                SELECT [Job_Key],COALESCE([Statement_ID],0) ,COALESCE([Script_Key],0) ,COALESCE([LineID],0) ,COALESCE([Type],0)  FROM [JobStep] WITH (NOLOCK) 
                                       Where JobStep.Entity_Key = {0} and JobStep.Job_Key = {1} and 
                                             JobStep.Status = {2} and [Enabled] = 1 Order by [Entity_Key],[Job_Key],[LineID],[Type],[Statement_ID],[Script_Key]", Default.vEntity_Key, Job_Job_Key, 0)
                        };

                        var dr = command.ExecuteReader();
                        var vTaskPos = 0;
                        // Every number becomes the "-1" marker and every flag is unchecked, so
                        // only tasks found in JobStep, or statements under AllTables, survive the
                        // removal below.
                        for (int i = 0; i < vTaskNumberList2.Count; i++)
                        {
                            vTaskNumberList2[i] = "-1";
                            vTaskCheckdList2[i] = "0";
                        }

                        var vTaskOrderPos = 0;
                        while (dr.Read())
                        {
                            // The step's LineID becomes the task's sort number.
                            var vTaskNumberOrder = dr.GetValue(3).ToString().Trim();
                            // Type 1 steps match statements by Statement_ID and other types match
                            // scripts by Script_Key, in the type-plus-key form of the order list;
                            // for example, Type 1 with Statement_ID 42 looks up "142".
                            if (dr.GetValue(4).ToString().Trim() == "1")
                            {
                                vTaskPos = vTaskNameOrderList2.IndexOf(dr.GetValue(4).ToString() + dr.GetValue(1));
                            }
                            else
                            {
                                vTaskPos = vTaskNameOrderList2.IndexOf(dr.GetValue(4).ToString() + dr.GetValue(2));
                            }

                            // Steps with no matching task are ignored.
                            if (vTaskPos >= 0)
                            {
                                if (vAllTables == "1" && vTaskTypeList2[vTaskPos] == "1")
                                {
                                    vTaskCheckdList2[vTaskPos] = "1";
                                }
                                // Tracks the highest list index matched; fallback numbering starts
                                // just after it.
                                if (vTaskOrderPos < vTaskPos)
                                    vTaskOrderPos = vTaskPos;

                                if (vTaskNumberList2[vTaskPos] != vTaskNumberOrder)
                                    vTaskNumberList2[vTaskPos] = vTaskNumberOrder;

                                vTaskCheckdList2[vTaskPos] = "1";
                            }
                        }

                        dr.Close();

                        // Tasks not named in JobStep get numbers after that highest index; for
                        // example, matched indices 0 and 4 give the unmatched tasks 5, 6 and so
                        // on. Statements among them take the AllTables value as their checked
                        // flag, while unmatched scripts stay "0".
                        for (int i = 0; i < vTaskNumberList2.Count; i++)
                        {
                            if (vTaskNumberList2[i] == "-1")
                            {
                                vTaskOrderPos += 1;
                                vTaskNumberList2[i] = vTaskOrderPos.ToString();
                                if (vTaskTypeList2[i] == "1")
                                    vTaskCheckdList2[i] = vAllTables;
                            }
                        }

                        var vTaskNameSwap = string.Empty;
                        var vTaskLabelSwap = string.Empty;
                        var vTaskTypeSwap = string.Empty;
                        var vTaskNumberSwap = string.Empty;
                        var vTaskCheckSwap = string.Empty;
                        var vTaskParameterSwap = string.Empty;

                        // Unchecked tasks are removed from all six lists. The loop walks backwards
                        // so that removing an entry does not shift indices it has yet to visit.
                        for (int i = vTaskNumberList2.Count - 1; i >= 0; i--)
                        {
                            if (vTaskCheckdList2[i] != "1")
                            {
                                var newListName = new List<string>(vTaskNameOrderList2);
                                newListName.RemoveAt(i);
                                // Joining and re-splitting rebuilds the list from the copy that
                                // has the entry removed.
                                vTaskNameOrderList2 = string.Join(";", newListName).Split(';').ToList();

                                var newListType = new List<string>(vTaskTypeList2);
                                newListType.RemoveAt(i);
                                vTaskTypeList2 = string.Join(";", newListType).Split(';').ToList();

                                var newListID = new List<string>(vTaskNameList2);
                                newListID.RemoveAt(i);
                                vTaskNameList2 = string.Join(";", newListID).Split(';').ToList();

                                var newListOrder = new List<string>(vTaskNumberList2);
                                newListOrder.RemoveAt(i);
                                vTaskNumberList2 = string.Join(";", newListOrder).Split(';').ToList();

                                var newListChkd = new List<string>(vTaskCheckdList2);
                                newListChkd.RemoveAt(i);
                                vTaskCheckdList2 = string.Join(";", newListChkd).Split(';').ToList();

                                var newListParameter = new List<string>(vTaskParameterList2);
                                newListParameter.RemoveAt(i);
                                vTaskParameterList2 = string.Join(";", newListParameter).Split(';').ToList();
                            }
                        }

                        // Bubble sort on the number, which is the LineID for matched tasks, with
                        // ties broken by the order key read as an integer. Every swap moves the
                        // same index in all six lists, so the tasks stay aligned. For example,
                        // numbers 3 and 3 with keys "215" and "17" are swapped so that "17" comes
                        // first.
                        var swapped = true;
                        while (swapped)
                        {
                            swapped = false;
                            for (var x = 0; x < vTaskNumberList2.Count - 1; x++)
                            {
                                if (int.Parse(vTaskNumberList2[x]) > int.Parse(vTaskNumberList2[x + 1]))
                                {
                                    swapped = true;
                                    vTaskTypeSwap = vTaskTypeList2[x + 1];
                                    vTaskNameSwap = vTaskNameOrderList2[x + 1];
                                    vTaskLabelSwap = vTaskNameList2[x + 1];
                                    vTaskNumberSwap = vTaskNumberList2[x + 1];
                                    vTaskCheckSwap = vTaskCheckdList2[x + 1];
                                    vTaskParameterSwap = vTaskParameterList2[x + 1];

                                    vTaskNameOrderList2[x + 1] = vTaskNameOrderList2[x];
                                    vTaskNameList2[x + 1] = vTaskNameList2[x];
                                    vTaskTypeList2[x + 1] = vTaskTypeList2[x];
                                    vTaskNumberList2[x + 1] = vTaskNumberList2[x];
                                    vTaskCheckdList2[x + 1] = vTaskCheckdList2[x];
                                    vTaskParameterList2[x + 1] = vTaskParameterList2[x];

                                    vTaskNameOrderList2[x] = vTaskNameSwap;
                                    vTaskNameList2[x] = vTaskLabelSwap;
                                    vTaskTypeList2[x] = vTaskTypeSwap;
                                    vTaskNumberList2[x] = vTaskNumberSwap;
                                    vTaskCheckdList2[x] = vTaskCheckSwap;
                                    vTaskParameterList2[x] = vTaskParameterSwap;
                                }
                                else if (int.Parse(vTaskNumberList2[x]) == int.Parse(vTaskNumberList2[x + 1]))
                                {
                                    if (int.Parse(vTaskNameOrderList2[x]) > int.Parse(vTaskNameOrderList2[x + 1]))
                                    {
                                        swapped = true;
                                        vTaskTypeSwap = vTaskTypeList2[x + 1];
                                        vTaskNameSwap = vTaskNameOrderList2[x + 1];
                                        vTaskLabelSwap = vTaskNameList2[x + 1];
                                        vTaskNumberSwap = vTaskNumberList2[x + 1];
                                        vTaskCheckSwap = vTaskCheckdList2[x + 1];
                                        vTaskParameterSwap = vTaskParameterList2[x + 1];

                                        vTaskNameOrderList2[x + 1] = vTaskNameOrderList2[x];
                                        vTaskNameList2[x + 1] = vTaskNameList2[x];
                                        vTaskTypeList2[x + 1] = vTaskTypeList2[x];
                                        vTaskNumberList2[x + 1] = vTaskNumberList2[x];
                                        vTaskCheckdList2[x + 1] = vTaskCheckdList2[x];
                                        vTaskParameterList2[x + 1] = vTaskParameterList2[x];

                                        vTaskNameOrderList2[x] = vTaskNameSwap;
                                        vTaskNameList2[x] = vTaskLabelSwap;
                                        vTaskTypeList2[x] = vTaskTypeSwap;
                                        vTaskNumberList2[x] = vTaskNumberSwap;
                                        vTaskCheckdList2[x] = vTaskCheckSwap;
                                        vTaskParameterList2[x] = vTaskParameterSwap;
                                    }
                                }
                            }
                        }

                        // After sorting, each number is replaced by the task's position, 0 to n-1.
                        for (int i = 0; i < vTaskNumberList2.Count; i++)
                        {
                            vTaskNumberList2[i] = i.ToString();
                        }

                        Default.EnvironmentTablesBuilder();

                        // A warehouse connection string that is already set is kept; only an empty
                        // one takes the value from DSDataWarehouse.
                        if (string.IsNullOrEmpty(MainConnector.DataWarehouse.ConnectionStrings))
                        {
                            MainConnector.DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;
                        }

                        // The job name is stored before PingStatement runs.
                        Default.DS_Site_SchTskName = vJobName;
                        PingStatement();
                        try
                        {
                            // DicRefreshSteps is rebuilt from scratch for this job.
                            DicRefreshSteps.Clear();
                            for (int taskCount = 0; taskCount < vTaskNameOrderList2.Count; taskCount++)
                            {
                                // Any failure while building a task skips only that task.
                                try
                                {
                                    // Substring(1) drops the one-character type prefix of the
                                    // order key to get the object ID, which relies on single-digit
                                    // types; frozen statements are left out.
                                    if (int.Parse(vTaskTypeList2[taskCount]) == 1 && Default.dicStatement[int.Parse(vTaskNameOrderList2[taskCount].Substring(1))].Work_Ctrl_isFreeze == 1) // Ignore freeze steps.
                                        continue;

                                    DSRefeshsteps dSRefe = new DSRefeshsteps();
                                    dSRefe.ObjectID = int.Parse(vTaskNameOrderList2[taskCount].Substring(1));
                                    dSRefe.ObjectType = int.Parse(vTaskTypeList2[taskCount]);
                                    // &#59 is turned back into ';' for the name and the
                                    // parameters.
                                    dSRefe.ObjectName = vTaskNameList2[taskCount].Replace("&#59", ";");
                                    dSRefe.Obj_Parameter = vTaskParameterList2[taskCount].Replace("&#59", ";");
                                    dSRefe.Obj_Checkd = vTaskCheckdList2[taskCount] == "1";
                                    dSRefe.Obj_LoadType = "0";
                                    dSRefe.Ret_MSNError = "";
                                    dSRefe.Return = 0;
                                    // SetDeviceStep receives the step by reference before it is
                                    // stored.
                                    SetDeviceStep(ref dSRefe);

                                    try
                                    {
                                        // The data source status of each statement task is reset
                                        // to None; a missing key is ignored.
                                        if (dSRefe.ObjectType == 1)
                                        {
                                            Default.dicDataSource[Default.dicStatement[dSRefe.ObjectID].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.None;
                                        }
                                    }
                                    catch { }

                                    try
                                    {
                                        // The key joins the type and the ID as text, so type 2
                                        // with ID 15 gives 215. A duplicate key throws and is
                                        // swallowed, so the first step with that key is kept.
                                        DicRefreshSteps.Add(int.Parse(dSRefe.ObjectType + dSRefe.ObjectID.ToString()), dSRefe);
                                    }
                                    catch { }

                                    // ObjectMaxTitle keeps the length of the longest step name
                                    // seen.
                                    ObjectMaxTitle = Math.Max(ObjectMaxTitle, dSRefe.ObjectName.Length);
                                }
                                catch
                                {

                                }
                            }

                            // Load Ping Tables
                            DSTimers.LoadPingTableON();

                            // With no steps the failure is only logged, and the method still goes
                            // on to release the job and return true.
                            if (DicRefreshSteps.Count > 0)
                            {
                                LoadStepsNow();
                            }
                            else
                            {
                                Default.DSUtilLog("[DS ERROR: 4001] Unexpected failure when starting refresh. Review or consult technical support. ", "_", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                            }
                        }
                        catch (Exception eB)
                        {
                            Default.DSUtilLog("   [DS ERROR : 0400M ] - " + eB.Message, Default.GetExceptionInformation(eB).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                            return false;
                        }
                    }
                    catch (Exception eA)
                    {
                        Default.DSUtilLog("   [DS ERROR : 0400M ] - " + eA.Message, Default.GetExceptionInformation(eA).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        return false;
                    }
            }
            catch (Exception ex)
            {
                RefreshUIDisplay.DSTskDispPerc = " ";
                // The logged message gets the part of the exception text from its first "line" up
                // to DSConstantArea.gAppCstLineSkip, with "line " removed; when "line" does not
                // appear, nothing is appended.
                Default.DSUtilLog("[DS ERROR : Job 9270] - " + ex.Message + (ex.ToString().IndexOf("line") < 0 ? "" : ex.ToString().Substring(ex.ToString().IndexOf("line")).Substring(0, ex.ToString().Substring(ex.ToString().IndexOf("line")).ToString().IndexOf(DSConstantArea.gAppCstLineSkip)).Replace("line ", "")), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return false;
            }

            #endregion

            // Success path: release the job, clear the display and the instance flags, and send a
            // final update for the old run instance through DSSocket.
            Default.ReleaseAccess_Job();
            RefreshUIDisplay.DSTskDispPerc = " ";

            DSInstanceControl.CTL_UI_Refresh_On = false;
            DSInstanceControl.RunIDInstance_Force = "";
            DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 10, -1, "", "", "", 0, DSConstantArea.EnvrmDeviceKey);
            return true;
        }
        #endregion

        #region MergeTemporaryData 
        /// <summary>
        /// Method to load datawarehouse table.
        /// </summary>
        public static string MergeTemporaryData(string ContentColumnControl, string ADDColumnControl, string Upsert_Conditional_Inner_Join, string outputname, string Insertname, bool separator, DSStatement stmCurr)
        {
            var _MergueG = "";
            // SQL is produced only when the statement has control columns and a join condition;
            // otherwise an empty string is returned.
            if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && !string.IsNullOrEmpty(Upsert_Conditional_Inner_Join))
            {
                string vUpdUpsertTMP = "";
                string vColTypeInsertUpsertTMP = "";
                string vColNameADDUpdate = "";
                string vColNameADDInsert = "";
                // Each non-empty name in the comma list becomes TARGET.x = SOURCE.x, where x is
                // the DSBracket form of the name; for example, "A,B" gives two such assignments
                // joined by a comma and a line break.
                foreach (string _ctrlColumnSListItem in stmCurr.Work_CtrlColumnSList.Split(',').ToList())
                {
                    if (_ctrlColumnSListItem.ToString() != "")
                    {
                        vUpdUpsertTMP += (string.IsNullOrEmpty(vUpdUpsertTMP) ? "" : ",\r\n                                        ") + "TARGET." + DSToolkitBase.DSBracket(_ctrlColumnSListItem.ToString().Trim()) + " = SOURCE." + DSToolkitBase.DSBracket(_ctrlColumnSListItem.ToString().Trim());
                        vColTypeInsertUpsertTMP += (string.IsNullOrEmpty(vColTypeInsertUpsertTMP) ? "" : ",\r\n                                        ") + "SOURCE." + DSToolkitBase.DSBracket(_ctrlColumnSListItem.ToString().Trim());
                    }
                }

                // When extra columns are requested and the output is not a _Temp table, the update
                // also sets the union-id column to the output schema name and the entity-id column
                // to the entity ID, each only if its switch in DSConstantArea is on.
                if (!string.IsNullOrEmpty(ADDColumnControl) && !outputname.Contains("_Temp"))
                {
                    if (DSConstantArea.Activate_ColumnUnionId)
                    {
                        vColNameADDUpdate = "'" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "',";
                        vColNameADDInsert = "TARGET." + Load_Name_Column_UnionID + " = '" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "',";
                    }
                    if (DSConstantArea.Activate_ColumnEntityId)
                    {
                        vColNameADDUpdate = vColNameADDUpdate + "'" + Default.vEntity_EntityID.ToString().Trim() + "',";
                        vColNameADDInsert = vColNameADDInsert + "TARGET." + Load_Name_Column_EntityID + " = '" + Default.vEntity_EntityID.ToString().Trim() + "',";
                    }
                }
                // When inserting into a _Temp table, both extra-column lists are cleared so the
                // INSERT uses only the statement's own columns.
                if (!string.IsNullOrEmpty(ADDColumnControl) && Insertname.Contains("_Temp"))
                {
                    ADDColumnControl = ContentColumnControl = string.Empty;
                }

                // The result runs an UPDATE of matched rows, then an INSERT of source rows that
                // have no match under the same join condition. Its SOURCE_Data and TARGET_Data
                // aliases are renamed to SOURCE and TARGET, and separator chooses ';' or
                // DSConstantArea.EndBatchBlocks between the two.
                _MergueG = @"
                            UPDATE TARGET SET " + vColNameADDInsert + @"
                                    " + vUpdUpsertTMP + @" 
                                    FROM " + Insertname + " AS TARGET JOIN " + outputname + @" AS SOURCE 
                                      ON (" + Upsert_Conditional_Inner_Join.Replace("SOURCE_Data", "SOURCE").Replace("TARGET_Data", "TARGET") + ")" + (!separator ? ";" : DSConstantArea.EndBatchBlocks) + @"

                            INSERT INTO " + Insertname + @" 
                                (" + (ADDColumnControl) + stmCurr.Work_LoadInsertColumns + @")
                            SELECT " + (ContentColumnControl) + stmCurr.Work_LoadTMP2FinalTransformations + @" 
                                        FROM " + outputname + @" SOURCE
                                    WHERE NOT EXISTS(
                                        SELECT 1
                                        FROM " + Insertname + @" TARGET
                                        WHERE (" + Upsert_Conditional_Inner_Join.Replace("SOURCE_Data", "SOURCE").Replace("TARGET_Data", "TARGET") + "));";
            }
            return _MergueG;
        }
        #endregion

        #region SetAgentProtocolKey 
        /// <summary>
        /// Method to select the posistion where the rows start being processed from within the AgentProtocol.
        /// </summary>
        public static int SetAgentProtocolKey(string sCommandLineBase)
        {
            int vResult = 0;
            // The query runs only while AgentProtocolKey is still 0 and a command line is given;
            // otherwise 0 is returned, and the method does not set AgentProtocolKey itself.
            if (AgentProtocolKey == 0 && !string.IsNullOrEmpty(sCommandLineBase))
            {
                // Spaces are removed on both sides of the match and single quotes are doubled for
                // the SQL literal, so "run job 5" is matched as "runjob5"; ORDER BY 1 DESC makes
                // the highest key win.
                vResult = MainConnector.MetaDataSystem.ExecuteScalar("SELECT top 1 [AgentProtocol_Key] FROM [AgentProtocol]  WITH (NOLOCK) where REPLACE(trim(RequestCommand),' ','') = '" + sCommandLineBase.Trim().Replace(" ", "").Replace("'", "''") + "' order by 1 desc;");
            }
            return vResult;
        }
        #endregion

        #region SetDealingProtocolKey
        /// <summary>
        /// Method to select the posistion where the rows start being processed from within the Dealing Protocol.
        /// </summary>
        public static int SetDealingProtocolKey(string sCommandLineBase)
        {
            int vResult = 0;
            // Uses the same matching as SetAgentProtocolKey, but against DealingProtocol and only
            // while DealingProtocolKey is 0.
            if (DealingProtocolKey == 0 && !string.IsNullOrEmpty(sCommandLineBase))
            {
                vResult = MainConnector.MetaDataSystem.ExecuteScalar("SELECT top 1 DealingProtocol_Key FROM DealingProtocol  WITH (NOLOCK)  where REPLACE(trim(RequestCommand),' ','') = '" + sCommandLineBase.Trim().Replace(" ", "").Replace("'", "''") + "' order by 1 desc;");
            }
            return vResult;
        }
        #endregion

        #endregion
    }
}
