/*
 * Loads the current entity's pending jobs from the metadata database into parallel schedule lists
 * and sets up the refresh type for an active job, compares version strings with the application
 * version, refreshes the row-count progress line shown while a table refreshes, and clears lock
 * columns on Statement rows. GetBatch fills the vRefreshSchedule_* lists, which share one index
 * per job, and writes the active job's name, skip flag and refresh type into RefreshControl,
 * RefreshUIDisplay and DSSecurity. RefreshUpdtline reads the current statement's refresh step from
 * dicStatement, counts the matching work tables and writes the result to RefreshUIDisplay and
 * RefreshControl.Count. ReleaseAccess_Allowed clears lock columns and resets
 * RefreshControl.LockStatement_Key. Query failures in these two methods are caught and ignored, so
 * callers keep running.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;

namespace EvveRo
{
    /// <summary>
    /// Job batch loading, refresh progress display and release of table locks
    /// </summary>
    public static partial class Default
    {

        // =========================================================
        //     Refresh                                             
        // =========================================================

        /// <summary>
        ///  Load Jobs to run in order
        /// </summary>
        public static void GetBatch()
        {
            // Stays false unless a returned row matches the active job key, and is copied into
            // RefreshControl.Job_SkipMissedRuns only after the load succeeds.
            bool vSkipMissedRuns = false;
            // Loading happens only while the job key list is empty, so once jobs are loaded later
            // calls do nothing until that list is emptied elsewhere; a query that returns no rows
            // leaves it empty and the next call queries again.
            if (vRefreshSchedule_Job_Key.Count == 0)
            {
                // The seven lists hold one entry per job at the same index, so they are all
                // cleared together to keep the other lists from running out of step with the key
                // list.
                vRefreshSchedule_Job_Key.Clear();
                vRefreshSchedule_Name_RefreshSch.Clear();
                vRefreshSchedule_JobType.Clear();
                vRefreshSchedule_Alltables.Clear();
                vRefreshSchedule_DefaultRefresh.Clear();
                vRefreshSchedule_TableauSubset.Clear();
                vRefreshSchedule_RunMissedJobs.Clear();
                // Get Jobs to Load
                if (string.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                {
                    // An empty active job key loads every job of the entity; otherwise only that
                    // job is loaded.
                    DSUtilLog($@"Job All Refresh Load [RL {DSToolkitBase.LineNumber()}]", "_", Default.gAppCnstETLProdNam, 39,
                      false, DSLog.bDebug_on, false, false, 0, 0);
                }
                else
                {
                    DSUtilLog($@"Job {RefreshControl.Job_Key_Active} Refresh Load [RL {DSToolkitBase.LineNumber()}]", "_", Default.gAppCnstETLProdNam, 39,
                      false, DSLog.bDebug_on, false, false, 0, 0);
                }
                try
                {

                    using (SqlConnection oConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            oConn.Open();
                            // A successful open resets the failure flag, so the next failed open
                            // is logged again.
                            MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception erp)
                        {
                            // The flag makes repeated open failures log only once until a later
                            // open succeeds.
                            if (!MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                DSUtilLog($@"[DS ERROR: 0400A] - {gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + erp.Message}", GetExceptionInformation(erp).ToString(), gAppCnstETLProdNam, 1,
                                           false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                MainConnector.MetaDataSystem.ConnectionFailure = true;
                            }
                            // Returning leaves the lists empty, so the next call retries the load.
                            return;
                        }

                        // The interpolated {0} puts a literal 0 into the SQL, so only jobs with
                        // Status 0 are read, and columns 4 and 5 are constant zeros.
                        // SkipMissedRuns is 1 when RunMissedJobs is 0 or null and DATEDIFF with
                        // the mm datepart (months in SQL Server) from NextDateTimeStart to now is
                        // above 5. ORDER BY gives ascending Job_Key, which is the order the lists
                        // keep.
                        SqlCommand cCmd = new SqlCommand("",oConn)
                        { CommandTimeout = 0, CommandText = $@"Select Job_Key,Name_Job,JobType,COALESCE(AllTables,0), 0,0 ,
                                                    COALESCE([RunMissedJobs],0) as [RunMissedJobs], 
                                                    CASE WHEN COALESCE([RunMissedJobs],0) = 0  and DATEDIFF(mm,NextDateTimeStart,getdate()) > 5 THEN 1 ELSE 0 END AS SkipMissedRuns
                                                From Job 
                                                    Where Entity_Key = @Entity_Key and 
                                                            Status = {0} {(string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? "" : " and Job_Key = @Job_Key")}
                                                                ORDER BY Entity_Key,Job_Key" };
                        // A null entity key is sent as an empty string.
                        cCmd.Parameters.AddWithValue("@Entity_Key", vEntity_Key ?? "");
                        if (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                        {
                            // The Job_Key parameter is added only when the SQL text above includes
                            // the Job_Key filter.
                            cCmd.Parameters.AddWithValue("@Job_Key", RefreshControl.Job_Key_Active);
                        }
                        SqlDataReader cQuery = cCmd.ExecuteReader();
                        while (cQuery.Read())
                        {
                            // Only the key is parsed as a number; every other column is kept as
                            // trimmed text.
                            vRefreshSchedule_Job_Key.Add(int.Parse(cQuery.GetValue(0).ToString()));
                            vRefreshSchedule_Name_RefreshSch.Add((cQuery.GetValue(1).ToString()).Trim());
                            vRefreshSchedule_JobType.Add((cQuery.GetValue(2).ToString()).Trim());
                            vRefreshSchedule_Alltables.Add((cQuery.GetValue(3).ToString()).Trim());
                            // Always "0", because the query selects constant zeros for these two
                            // columns.
                            vRefreshSchedule_DefaultRefresh.Add((cQuery.GetValue(4).ToString()).Trim());
                            vRefreshSchedule_TableauSubset.Add((cQuery.GetValue(5).ToString()).Trim());
                            vRefreshSchedule_RunMissedJobs.Add((cQuery.GetValue(6).ToString()).Trim());
                            // Check Skip Missed Runs
                            if (cQuery.GetValue(0).ToString() == RefreshControl.Job_Key_Active)
                            {
                                vSkipMissedRuns = (cQuery.GetValue(7).ToString().Trim() == "1");
                            }
                        }
                        cQuery.Close();
                    }
                }
                catch (Exception erp)
                {
                    // A query or read failure is logged and the method returns; rows read before
                    // the failure stay in the lists.
                    DSUtilLog($@"[DS ERROR: 0400B.{DSToolkitBase.LineNumber()}] - {erp.Message}", GetExceptionInformation(erp).ToString(), gAppCnstETLProdNam, 1,
                                   false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    return;
                }

                if (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                {
                    // Job_Key_Active must be numeric here, because int.Parse runs outside the try
                    // blocks; IndexOf gives the first matching position or -1.
                    int vFinIndex = vRefreshSchedule_Job_Key.IndexOf(int.Parse(RefreshControl.Job_Key_Active));
                    if (vFinIndex > -1)
                    {
                        // Writing the key back from the list normalises its text, e.g. "007"
                        // becomes "7".
                        RefreshControl.Job_Key_Active = vRefreshSchedule_Job_Key[vFinIndex].ToString();
                        // The chained assignment sets both the display subtitle and the active job
                        // name.
                        RefreshUIDisplay.DSTskTitleSup = RefreshControl.Job_Name_Active = vRefreshSchedule_Name_RefreshSch[vFinIndex].ToString();
                        RefreshControl.Job_SkipMissedRuns = vSkipMissedRuns;

                        // F maps to full refresh, D to differential and T to Tableau; any other
                        // code, including an empty one, falls back to full refresh.
                        switch (vRefreshSchedule_JobType[vFinIndex] as string)
                        {
                            case "F":
                                DSSecurity.iRefresh_Type = (int)JobType.Full_Refresh;
                                break;
                            case "D":
                                DSSecurity.iRefresh_Type = (int)JobType.Differential;
                                break;
                            case "T":
                                DSSecurity.iRefresh_Type = (int)JobType.Tableau;
                                break;
                            default:
                                DSSecurity.iRefresh_Type = (int)JobType.Full_Refresh;
                                break;
                        };

                    }
                }
            }
        }



        /// <summary>
        /// Returns 1 when versionToCompare is higher than gAppCnstETLVersion, -1 when it is lower
        /// and 0 when they are equal, comparing dot-separated parts as numbers from left to right.
        /// Every 'v' is removed first, and a null string counts as empty.
        /// </summary>
        public static int CompareCurrentVersion(string versionToCompare)
        {
            string[] crParts = (versionToCompare ?? "").Replace("v", "").Split('.');
            string[] myParts = (Default.gAppCnstETLVersion ?? "").Replace("v", "").Split('.');
            for (int i = 0; i < Math.Max(crParts.Length, myParts.Length); i++)
            {
                // Missing or empty parts count as 0, so "1.2" equals "1.2.0", and "v1.10" against
                // "1.9" returns 1 because 10 > 9 in the second part. A non-numeric part makes
                // long.Parse throw.
                long crVersion = i < crParts.Length && crParts[i].Length > 0 ? long.Parse(crParts[i]) : 0;
                long myVersion = i < myParts.Length && myParts[i].Length > 0 ? long.Parse(myParts[i]) : 0;
                if (crVersion != myVersion)
                {
                    return crVersion > myVersion ? 1 : -1;
                }
            }
            return 0;
        }




        



        /// <summary>
        /// Updates the progress text for the table being refreshed, based on the current
        /// statement's step number. It picks a row count from the work table that matches the step,
        /// shows the count when it changes, sends step 1 counts to DSSocket and then runs the
        /// access check.
        /// </summary>
        public static void RefreshUpdtline()
        {
            // V is the refresh step; if the statement is missing from dicStatement, the exception
            // is ignored and step 0 is used.
            int V = 0;
            string cType = "loaded";
            try
            {
                V = dicStatement[RefreshControl.Work_StatementID].Work_RefreshStep;
            }
            catch { }

            // Stop Timer
            DSTimers.RefreshUpdatedLineCounter.Stop();

            // V1 is the row count to show and stays 0 when no count is found or a count fails. The
            // counter timer is stopped just above and restarted at the end, and every step in
            // between has its own try, so the restart is always reached.
            int V1 = 0;
            try
            {
                // Steps above 3 match no case, so V1 stays 0 for them.
                switch (V)
                {
                    // Step 0 leaves V1 at 0, so the block below replaces this text with the
                    // Opening... line in the same call.
                    case 0:  // 'STEP0:Connecting
                        RefreshUIDisplay.DSTskTitleInf = $@"
{DSDataWarehouse.TableName_Out.DSUnBracket()}
Connecting...";
                        break;
                    case 1: // 'STEP1:Populating
                        // check differences from other options
                        if(RefreshControl.ObjectType == (int)RefreshControl.ObjButton.SCR_Audit)
                        {
                            // Data source type 2 uses the bulk copy row count, or counts the
                            // _Temp2 table while that count is still 0; other types use the
                            // statement's Work_TotalRowCount. This branch looks up the statement
                            // by ObjectId, not by Work_StatementID.
                            if(dicDataSource[dicStatement[RefreshControl.ObjectId.Value].vStatement_DataSource_Key].vDataSource_TypeID == 2)
                            {
                                if (RefreshControl.DSBulkCopy_RowCount == 0)
                                {
                                    V1 = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out.DSUnBracket() + "_Temp2",
                                                                        DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);

                                }
                                else
                                {
                                    V1 = RefreshControl.DSBulkCopy_RowCount;
                                }
                            }
                            else // API
                            {
                                V1 = dicStatement[RefreshControl.ObjectId.Value].Work_TotalRowCount;
                            }
 
                        }
                        // Falls back to the _Temp table when the audit path found nothing or the
                        // object is not an audit.
                        if (V1 == 0)
                        {
                            V1 = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out.DSUnBracket() + "_Temp",
                                                            DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                        }
                        cType = "loaded";
                        break;
                    case 2://STEP02:Temp Tables Open 
                        // Steps 2 and 3 count _Temp2 and _TempClone and fall back to _Temp when
                        // that count is 0; cType labels the shown line.
                        V1 = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out.DSUnBracket() + "_Temp2",
                                                       DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                        if (V1 == 0)
                        {
                            V1 = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out.DSUnBracket() + "_Temp",
                                                            DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                        }
                        cType = "Adjusting";
                        break;
                    case 3://STEP2:Accessing Tables Transform 
                        V1 = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out.DSUnBracket() + "_TempClone",
                                                            DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                        if (V1 == 0)
                        {
                            V1 = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out.DSUnBracket() + "_Temp",
                                                            DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                        }
                        cType = "Transforming";
                        break;                     
                }
            }
            catch { }


            try
            {
                if (V1 > 0)
                {
                    // The text is rewritten only when the count differs from the last shown value,
                    // which RefreshControl.Count keeps. The #,##0 format groups thousands, e.g.
                    // 1234567 shows as 1,234,567 rows loaded under an English culture.
                    if (RefreshControl.Count != V1)
                    {
                        RefreshUIDisplay.DSTskTitleInf = $@"{DSDataWarehouse.TableName_Out.DSUnBracket()}
{V1:#,##0} rows {cType}";
                        // Only step 1 counts are sent to DSSocket, and only when a stats row key
                        // exists; a failure there is ignored and Count is still updated.
                        if (RefreshControl.ObjectStats_Key > 0 && V == 1)
                        {
                            try
                            {
                                DSSocket.Updtline(RefreshControl.ObjectStats_Key, V1);
                            }
                            catch
                            {
                            }
                        }
                        RefreshControl.Count = V1;
                    }
                }
                else
                {
                    // With no count, steps 0 and 1 show Opening... and later steps show only the
                    // table name.
                    if (V < 2)
                    {
                        RefreshUIDisplay.DSTskTitleInf = $@"{DSDataWarehouse.TableName_Out.DSUnBracket()}
Opening...";
                    }
                    else
                    {
                        RefreshUIDisplay.DSTskTitleInf = $@"{DSDataWarehouse.TableName_Out.DSUnBracket()}";
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Steps 1 to 9 run the access check for the current statement, and any failure
                // there is ignored.
                if (V > 0 && V < 10)
                {
                    CheckAllowed_access(dicStatement[RefreshControl.Work_StatementID].vStatement_Key, dicStatement[RefreshControl.Work_StatementID].vStatement_Name_Statement);
                }
            }
            catch { }
            // Start Timer
            DSTimers.RefreshUpdatedLineCounter.Start();
        }

        /// <summary>
        /// Release process Allowed in PelvoTor
        /// </summary>
        public static void ReleaseAccess_Allowed(int Statement_Key = 0, string Instance = "",
                                                 string TablesAssociates = "")
        {
            // The unlock work runs when an entity key is set or the metadata connection is not
            // marked failed; either condition alone is enough.
            if (!string.IsNullOrEmpty(vEntity_Key) || !MainConnector.MetaDataSystem.ConnectionFailure)
            {
                try
                {
                    string cCommand = string.Empty;
                    // With a statement key, the WHERE clause targets that statement and its
                    // associated tables; without one, it targets the locked rows of this process
                    // run.
                    if (Statement_Key > 0)
                    {
                        if (string.IsNullOrEmpty(TablesAssociates))
                        {
                            cCommand += $@"
                                        Statement_key = {Statement_Key}";
                        }
                        else
                        {
                            // TablesAssociates may separate keys with ';' or ',' and empty entries
                            // are dropped, e.g. key 12 with "15;18,20" gives Statement_Key IN
                            // (12,15,18,20).
                            cCommand += $@"
                                        Statement_Key IN ({string.Join(",", (Statement_Key + ";" + TablesAssociates).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))})";
                        }
                        // With a device key, only rows that are unlocked or locked by this device
                        // and process are cleared, so rows held by another device or process stay
                        // locked; without a device key, only rows with no device and no PID match.
                        if (DSConstantArea.EnvrmDeviceKey > 0)
                        {
                            cCommand += $@"
                                            AND ((AgentDevice_Key is null AND Lock_PID is null) OR 
                                                 (AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey} AND Lock_PID = {DSConstantArea.EnvrmProcessID}))";
                        }
                        else
                        {
                            cCommand += $@"
                                            AND AgentDevice_Key is null AND Lock_PID is null";
                        }
                        // The same condition drives the NOLOCK EXISTS probe and the UPDATE, so the
                        // update runs only when a matching row is seen, and it sets all five lock
                        // columns to null.
                        cCommand = $@"
                                IF EXISTS(SELECT top(1) 1 FROM [Statement] 
                                        WITH (NOLOCK) WHERE {cCommand})                                
                                    UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) SET [LastRefreshBg] = null, RefreshRunID = null, AgentDevice_Key = null, Lock_PID = null, ProcessRunID = null
                                            From [Statement] 
                                            WHERE {cCommand};";
                        MainConnector.MetaDataSystem.ExecuteNonQuery(cCommand, DSConstantArea.DefaultCommandTimeout,  true, true);
                    } 
                    else
                    {
                        // Without a statement key, the rows are those of this process run at
                        // VersionSequential 0 that still have a refresh start time.
                        cCommand = $@"ProcessRunID = {DSInstanceControl.DSProcessRunID} AND VersionSequential = 0 AND [LastRefreshBg] IS NOT NULL ";
                        if (DSConstantArea.EnvrmDeviceKey > 0)
                        {
                            cCommand += $@"
                                        AND ((AgentDevice_Key is null AND Lock_PID is null) OR 
                                                (AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey} AND Lock_PID = {DSConstantArea.EnvrmProcessID}))";
                        }
                        else
                        {
                            // Without a device key, any such row that still has one of the lock
                            // columns set matches.
                            cCommand += @"
	                                    AND ([LastRefreshBg] IS NOT NULL OR 
                                            RefreshRunID  IS NOT NULL OR  
                                            AgentDevice_Key  IS NOT NULL OR  
                                            Lock_PID  IS NOT NULL OR  
                                            ProcessRunID  IS NOT NULL)";
                        }
                        cCommand = $@"
                                IF EXISTS(SELECT top(1) 1 FROM [Statement] WITH (NOLOCK) WHERE {cCommand})                                
                                    UPDATE  [Statement] WITH (ROWLOCK, UPDLOCK)
                                        SET [LastRefreshBg] = null, RefreshRunID = null , AgentDevice_Key = null, Lock_PID = null, ProcessRunID = null 
                                        From [Statement] 
                                     WHERE {cCommand};";
                        // The leading SQL comment only labels the batch text.
                        cCommand = $@"  -- Table Statement_key({Statement_Key}) Unlocked
                            {cCommand}";
                        SqlParameter[] parameter = new SqlParameter[] {
                               new SqlParameter("@RefreshRunID", SqlDbType.VarChar) { Value = Instance.Trim() }
                              };

                        MainConnector.MetaDataSystem.ExecuteNonQuery(cCommand, DSConstantArea.ShortCommandTimeout,  true, true, parameter);
                    }
                }
                catch { }
                try
                {
                    // This pass needs an entity key and no held lock key; because
                    // LockStatement_Key is then 0, the inner check passes only for calls with
                    // Statement_Key 0.
                    if (!string.IsNullOrEmpty(vEntity_Key) && RefreshControl.LockStatement_Key == 0)
                    {
                        if (RefreshControl.LockStatement_Key ==  Statement_Key)
                        {
                            // Unlock tables held by processes of this device that are no longer running
                            using (SqlConnection cConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                            {
                                cConn.Open();

                                // Reads the rows of this entity locked by this device at
                                // VersionSequential 0 that have a refresh start time.
                                SqlCommand cQuery = new SqlCommand($@"
                            SELECT Lock_PID,Statement_key  FROM[Statement] WITH(NOLOCK) 
                                WHERE Entity_Key = {vEntity_Key} and 
                                        [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey} AND 
                                        VersionSequential = 0 AND 
                                        [LastRefreshBg] IS NOT NULL", cConn);
                                SqlDataReader cReader = cQuery.ExecuteReader();
                                while (cReader.Read())
                                {
                                    // A null Lock_PID has no process to check; the stale-row pass below
                                    // handles that row.
                                    if (cReader["Lock_PID"] is DBNull)
                                        continue;
                                    // A PID that is neither tracked in DependentControl nor
                                    // reported running by DSSocket.IsRunProcess has its statement
                                    // row unlocked, one row per update.
                                    int vLockPidCompare = Convert.ToInt32(cReader["Lock_PID"].ToString());
                                    if (!RefreshControl.DependentControl.ContainsKey(vLockPidCompare) && !DSSocket.IsRunProcess(vLockPidCompare))
                                    {
                                        // Not access Table Unlock
                                        MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                    -- Table Unlock All 
                                        UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) 
                                            SET [LastRefreshBg] = null, RefreshRunID = null ,
                                                ProcessRunID = null, AgentDevice_Key = null, Lock_PID = null 
                                               from [Statement]  WHERE Statement_key = " + cReader["Statement_key"].ToString() + " ;", DSConstantArea.ShortCommandTimeout,  false, true);
                                    }
                                }
                                cConn.Close();

                            }
                            // Every row of the entity whose LastRefreshBg is more than
                            // ShortCommandTimeout seconds old is then cleared, whatever device
                            // holds it; e.g. with a value of 30, a start at 10:00:00 is cleared
                            // after 10:00:30.
                            MainConnector.MetaDataSystem.ExecuteNonQuery($@"-- Table Unlock All  
                                UPDATE  [Statement] WITH (ROWLOCK, UPDLOCK) 
                                    SET [LastRefreshBg] = null, RefreshRunID = null ,
                                        ProcessRunID = null, AgentDevice_Key = null, Lock_PID = null 
                                       from [Statement] WHERE Entity_Key = {vEntity_Key} AND
                                            [LastRefreshBg] is not null AND 
                                            DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate();
                               ", DSConstantArea.ShortCommandTimeout,  false, true);
                        }
                    }
                }
                catch { }
            }
            // Reset on every path, including when the guard above skipped the unlock work, and the
            // ping timer is stopped along with it.
            RefreshControl.LockStatement_Key = 0;
            DSTimers.LoadCntrlPingTableClock.Stop();
        }

    }
}
