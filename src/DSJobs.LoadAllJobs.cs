/*
 * Rebuilds the in-memory view of one entity's jobs. It first builds a catalogue of statements and
 * scripts in ';'-joined strings, which are split into the dftJobStep_* arrays. It then fills
 * parallel per-job lists with names, schedule fields, status and tooltips, plus per-job step
 * arrays aligned to that catalogue. LoadAllJobs runs only when an entity key is set and ReLoadAll
 * is true. It clears the lists through ClearAllArrays, reads scripts, then jobs and job steps from
 * the metadata database, and matches each job's steps to the catalogue by a type-plus-key string.
 * SetJobStatus later updates status text and tooltips in place by a job's list index, and database
 * errors are logged or swallowed rather than thrown.
 */
using System;
using System.Management;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing.Design;
using System.Text;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// Reloads everything in one pass. ReLoadAll is cleared before any loading starts, so a
        /// load that fails partway is not repeated on the next call until the flag is set again.
        /// </summary>
        private void LoadAllJobs()
        {
            if (string.IsNullOrEmpty(Default.vEntity_Key))
                return;

            if (!ReLoadAll)
                return;
            else
                ReLoadAll = false;

            MainConnector.DataWarehouse.ThisDeviceWork();

            // Empties the parallel lists first, so a job's position in
            // Default.vRefreshSchedule_Job_Key lines up with the same position in all the other
            // lists filled below.
            ClearAllArrays();

            // These ';'-joined accumulators become the catalogue arrays further down. Each
            // receives one entry per statement or script added, so all of them split to the same
            // length n.
            sJobStep_Name_Item = "";
            vJobStep_KeyItem = "";
            sRJobStep_Type = "";
            sJobStep_Parameters = "";
            sJobStep_Line = "";
            sJobStep_Checkd = "";
            sJobStep_TimeOut = "";
            string sJobStep_FCheckd = "";
            sRefreshScheduleTable_LoadType = "";
            sRefreshScheduleTable_DefaultRefresh = "";
            int iLine = 0;

            List<string> TableArray = new List<string>();
            bool bDataSourceVisible = false;
            string sDataSourceNameToADD = "";
            // The data source name is added only when more than one data source exists. Statements
            // whose data source key is 1 or less always get the alias prefix instead.
            if (Default.dicDataSource.Count > 1)
                bDataSourceVisible = true;

            foreach (KeyValuePair<int, DSC.Model.DSStatement> o1 in Default.dicStatement)
            {
                // Any exception while building an entry, such as a failed data source lookup,
                // drops that statement from the catalogue silently.
                try
                {
                    sDataSourceNameToADD = "";
                    if (o1.Value.vStatement_DataSource_Key <= 1)
                    {
                        sDataSourceNameToADD = Default.dicDataSource[o1.Value.vStatement_DataSource_Key].vDataSource_Alias.Trim() + " - ";
                    }
                    else if (bDataSourceVisible)
                    {
                        sDataSourceNameToADD = Default.dicDataSource[o1.Value.vStatement_DataSource_Key].vDataSource_Name.Trim() + " - ";
                    }

                    // Each entry has the form 'prefix name|ID|ObjectType', for example 'Sales -
                    // Orders|12|3'. The sort below acts on the whole string, so catalogue order
                    // follows the displayed name.
                    TableArray.Add(sDataSourceNameToADD + o1.Value.vStatement_Name_Statement + "|" + o1.Value.vStatement_ID.ToString() + "|" + o1.Value.vStatement_ObjectType.ToString());
                }
                catch
                {
                }
            }


            // Sorting before numbering fixes each statement's index, and the combo box items, key
            // list and line numbers all follow this order.
            TableArray.Sort();

            cTablename.DropDownStyle = ComboBoxStyle.DropDownList;
            cTablename.Items.Clear();

            foreach (string s in TableArray)
            {
                var s2 = s.Split('|');
                // A ';' inside a name is replaced with '&#59' because ';' separates every
                // accumulator. The combo box shows the escaped text.
                var sarray = s2[0].Replace(";", "&#59");
                sJobStep_Name_Item += (String.IsNullOrEmpty(sJobStep_Name_Item) ? "" : ";") + sarray;
                cTablename.Items.Add(sarray);
                // Separators depend on whether vJobStep_KeyItem is still empty, and that string is
                // appended last, so the first entry gets no leading ';' in any list.
                sRJobStep_Type += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + this.FunctionObjectType(s2[2].Trim());
                sJobStep_Parameters += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";");
                // Statements are numbered from 0 in sorted order, and their Checkd, FCheckd and
                // TimeOut values start at '0'.
                sJobStep_Line += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + iLine;
                sJobStep_Checkd += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + "0";
                sJobStep_FCheckd += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + "0";

                sJobStep_TimeOut += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + "0";
                // The key is FunctionObjectType of the type followed by the ID. The job-step
                // lookup builds the same form, so a step finds its slot with Array.IndexOf on
                // dftJobStep_KeyItem.
                vJobStep_KeyItem += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + FunctionObjectType(s2[2].Trim()) + s2[1].Trim();
                iLine = iLine + 1;
            }

            var vLoadType = new List<string>();

            try
            {
                using (var conn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        // A failed Open is only logged as 0400M. ExecuteReader below then throws
                        // on the closed connection, and the empty outer catch ends the script
                        // read, leaving only statements in the catalogue.
                        conn.Open();
                    }
                    catch (Exception e)
                    {
                        Default.DSUtilLog("   [DS ERROR : 0400M ] - " + e.Message, Default.GetExceptionInformation(e), EvveRo.RENBELIX.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, EvveRo.RENBELIX.DSConstantArea.ComandLineAtive, true);
                    }

                    var comm = new SqlCommand("", conn);
                    // A timeout of 0 lets the script query wait without limit.
                    comm.CommandTimeout = 0;
                    // Only placeholder {7} is live, because the DELETE lines are SQL comments.
                    // With argument 0 the query reads scripts with Status = 0 and TagIn = 1,
                    // ordered by type, key and name.
                    comm.CommandText = string.Format(@"
                                --DELETE FROM [Job] WITH (ROWLOCK) where Entity_Key = '{0}' and Status = {1};
                                --DELETE FROM [JobStep] WITH (ROWLOCK) where Entity_Key = '{2}' and Status = {3};
                                --DELETE FROM [Script] WITH (ROWLOCK) where Entity_Key = '{4}' and Status = {5} AND TagIn = 1;

                                SELECT [Script_Key],[Type],[ScriptName],[SPName],[Desc],[SPParameters],[Status],ISNULL([timeout],0) as [timeout]
                                    FROM [Script]  WITH (NOLOCK) 
                                WHERE Entity_Key = @Entity_Key 
                                    and Status = {7} AND TagIn = 1 
                                ORDER BY [Type],[Script_Key],[ScriptName];",
                                Default.vEntity_Key, 1,
                                Default.vEntity_Key, 1,
                                Default.vEntity_Key, 1,
                                Default.vEntity_Key, 0);
                    comm.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);

                    SqlDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        // Position is one more than DSToolkitBase.DSCharOccur over the key list,
                        // taken before this row's key is appended, and is stored as the script's
                        // line value.
                        int Position = DSToolkitBase.DSCharOccur(vJobStep_KeyItem, ';') + 1;
                        // A ';' in a script's name or parameters is escaped as in the statement names.
                        sJobStep_Name_Item += (String.IsNullOrEmpty(sJobStep_Name_Item) ? "" : ";") + reader.GetValue(2).ToString().Trim().Replace(";", "&#59");
                        sRJobStep_Type += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + FunctionObjectType(reader.GetValue(1).ToString().Trim());
                        // Parameters pass through RefreshControl.CheckParameters and are then
                        // escaped like names. A NULL column reads as an empty string through
                        // ToString.
                        sJobStep_Parameters += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + RefreshControl.CheckParameters(reader.GetValue(5).ToString().Trim()).Replace(";", "&#59");
                        sJobStep_Line += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + Position;
                        sJobStep_Checkd += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + "0";
                        sJobStep_FCheckd += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + "0";
                        // Timeout comes from the ISNULL'd column, so it is '0' when the script has
                        // none.
                        sJobStep_TimeOut += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + reader.GetValue(7).ToString().Trim();
                        vJobStep_KeyItem += (String.IsNullOrEmpty(vJobStep_KeyItem) ? "" : ";") + FunctionObjectType(reader.GetValue(1).ToString().Trim()) + reader.GetValue(0).ToString().Trim();

                    }
                    // Scripts are appended after all statements, so their catalogue indexes follow
                    // the sorted statements in query order.
                    reader.Close();
                }
            }
            catch { }

            // Splitting yields catalogue arrays that all have length n. With no statements and no
            // scripts, each holds a single empty string, so n is still 1.
            dftJobStep_Name_Item = sJobStep_Name_Item.Split(';');
            dftJobStep_KeyItem = vJobStep_KeyItem.Split(';');
            dftJobStep_Type = sRJobStep_Type.Split(';');
            dftJobStep_Parameters = sJobStep_Parameters.Split(';');
            dftJobStep_Line = sJobStep_Line.Split(';');
            dftJobStep_Checkd = sJobStep_Checkd.Split(';');
            dftJobStep_FCheckd = sJobStep_FCheckd.Split(';');
            dftJobStep_TimeOut = sJobStep_TimeOut.Split(';');

            MainConnector.DataWarehouse.ThisDeviceWork();
            try
            {
                using (var conn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {

                    try
                    {
                        conn.Open();
                    }
                    catch (Exception e)
                    {
                        Default.DSUtilLog("   [DS ERROR : 0400M ] - " + e.Message, Default.GetExceptionInformation(e), EvveRo.RENBELIX.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, EvveRo.RENBELIX.DSConstantArea.ComandLineAtive, true);
                    }

                    var comm = new SqlCommand("", conn);
                    // This command uses the configured timeout, unlike the unlimited one used for
                    // scripts.
                    comm.CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds;
                    // The UPDATE first sets ReturnCode 2 on RequestCode 2 protocol rows whose
                    // LastRefreshBg is null or older than DSConstantArea.TimeOutLockedSeconds
                    // seconds. The SELECT then lists jobs with Status 0 and a begin date other
                    // than 1900-01-01, joined to their RequestCode 2 protocol rows. It skips jobs
                    // that have a RequestCode 1 protocol row with Status below 3. Columns are read
                    // by position below, so their order must not change.
                    comm.CommandText = string.Format(@"
                    UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                            SET [ReturnCode] = {0},[Return] = 'Process Concluded'  
                            From [AgentProtocol] WHERE [RequestCode] = {1} AND 
                                ([LastRefreshBg] IS NULL or DateAdd(ss, {2}, LastRefreshBg) < getdate()) AND 
                                [AgentProtocol].Entity_Key = @Entity_Key 
                    SELECT  J.Job_Key,
                            J.[Name_Job],
                            J.[Enabled],
                            COALESCE(J.[Loadtype],0),
                            J.[Frequency_Type],
                            J.[Frequency_BgDate],
                            J.[Frequency_BgTime],
                            J.[Frequency_Interval],
                            J.[Frequency_Repeat_Every],
	                        J.[Frequency_Monthly_Day],
                            J.[Frequency_Weekly],
                            J.[Frequency_Monthly],
                            J.[Frequency_Daily],
                            COALESCE(J.[Frequency_Recur_Every],0),
                            COALESCE(J.[Frequency_Duration],0),
                            COALESCE(J.[Frequency_Stop_Running],0),
                            COALESCE(J.AllTables,0),
                            COALESCE(J.DS_Agent,1) as DS_Agent,
                            COALESCE(J.DeviceName,'Undefined Server') as DeviceName,
                            J.LatestDateTimeStart,
                            J.NextDateTimeStart, 
                            '' as Status, 
                            'Start ' + REPLACE(REPLACE(CONVERT(nvarchar(15), 
                            CAST(RTRIM(J.[Frequency_BgTime]) AS TIME), 100), 'P', ' P'), 'A', ' A')+CASE WHEN J.[AgentDevice_Key] = 0 THEN '' Else ' ' + @TimeZoneLabel End + ' , recurs every '  + 
                            RTRIM(CAST(J.Frequency_Repeat_Every AS NVARCHAR(10))) + ' day. ' + case when J.Frequency_Recur_Every > 0 THEN  'Repeat every ' + 
                            RTRIM(CAST(J.[Frequency_Recur_Every] AS NVARCHAR(10)))  + ' min, for a duration of ' + RTRIM(CAST(J.[Frequency_Duration] AS NVARCHAR(10))) + 
                            ' hours.' else '' End   as [Triggers] , 
                            COALESCE(FORMAT(DATEADD(MINUTE,@TimeZone,J.[NextDateTimeStart]), 'MMM dd, hh:mm tt') + CASE WHEN J.[AgentDevice_Key] = 0 THEN '' Else ' ' + @TimeZoneLabel End,'-') as [Next Run Time], 
                            COALESCE(FORMAT(J.[LatestDateTimeStart], 'MMM dd, hh:mm tt') + CASE WHEN J.[AgentDevice_Key] = 0 THEN '' Else ' ' + @TimeZoneLabel End,'-') as [Last Run Time] ,
                            COALESCE(AP.[PID],0) as PID,
                            COALESCE(AP.ReturnCode,0) as  ReturnCode,
                            COALESCE(AP.[Return],'Process Concluded') as [Return],
                            COALESCE(AP.RequestCode,0) as RequestCode,
                            COALESCE(AP.AgentProtocol_Key,0) as AgentProtocol_Key,
                            COALESCE(J.AgentDevice_Key,-1) as AgentDevice_Key,
                            COALESCE(AP.End_All_PID,0) as End_All_PID,
							COALESCE(J.[EnableSchedule],1) as EnableSchedule,
							COALESCE(J.[RunMissedJobs],1) as RunMissedJobs
	                    FROM [Job] J WITH (NOLOCK) LEFT JOIN
                             [AgentProtocol] AP WITH (NOLOCK) ON AP.Entity_Key = J.Entity_Key AND AP.Job_Key = J.Job_Key and AP.RequestCode = {3} 
				                   WHERE 
										J.Entity_Key = @Entity_Key and J.[Status] = 0 and J.[Frequency_BgDate] <> '1900-01-01' and 
										J.Job_Key NOT IN (Select AP.Job_Key FROM [AgentProtocol] AP WITH (NOLOCK) WHERE Job_Key IS NOT NULL and AP.RequestCode = 1 AND AP.Status < 3) 
				                    ORDER BY J.[Entity_Key],J.[Job_Key] ",
                                    2, 2, DSConstantArea.TimeOutLockedSeconds, 2);
                    comm.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                    comm.Parameters.AddWithValue("@TimeZoneLabel", Convert.ToString(Default.vEntity_TimeZoneLabel));
                    // A null time zone is sent as DBNull. DATEADD then yields NULL and [Next Run
                    // Time] falls back to '-'. Only the next run time is shifted by @TimeZone
                    // minutes; the last run time is not.
                    comm.Parameters.AddWithValue("@TimeZone", (object)Default.vEntity_TimeZone ?? DBNull.Value);

                    using (var reader = comm.ExecuteReader())
                    {
                        // The tooltip map is rebuilt on every load and keyed by job key.
                        dicJobTooltip = new Dictionary<int, string>();

                        // Statuses are paired with job rows by key, as the LEFT JOIN can return a
                        // job more than once.
                        List<ds.tools.lib.DSJobStatus> jobStatus = GetJobsState();

                        // runnigcontrol counts the jobs added so far, so it equals the index the
                        // current job takes in every parallel list.
                        int runnigcontrol = 0;
                        while (reader.Read())
                        {
                            int Job_Key = Int32.Parse(reader.GetValue(0).ToString());
                            // Splitting '|' gives two empty strings, so a job with no entry from
                            // GetJobsState gets an empty status word.
                            var x = "|".Split('|');
                            var jobState = jobStatus.Find(j => j.Job_Key == Job_Key.ToString());
                            if (jobState != null)
                            {
                                // Only the part before the first '|' of the status word is kept as
                                // the job's status.
                                x = GetStatusWord(jobState).Split('|');
                            }

                            // A job seen for the first time appends one value to every per-job
                            // list. A repeat row from the LEFT JOIN only refreshes status and
                            // tooltip at the job's existing index.
                            if (!Default.vRefreshSchedule_Job_Key.Contains(Job_Key))
                            {
                                Default.vRefreshSchedule_Job_Key.Add(Job_Key);
                                Default.vRefreshSchedule_Name_RefreshSch.Add(reader.GetValue(1).ToString().Trim());
                                vRefreshSchedule_Enabled.Add(Int32.Parse(reader.GetValue(2).ToString().Trim()));
                                vRefreshSchedule_Modify.Add(0);
                                vRefreshSchedule_RefreshLoadType.Add(Int32.Parse(reader.GetValue(3).ToString().Trim()));
                                vRefreshSchedule_Frequency_Type.Add(reader.GetValue(4).ToString().Trim());
                                vRefreshSchedule_Frequency_BgDate.Add(reader.GetValue(5).ToString().Trim());
                                vRefreshSchedule_Frequency_BgTime.Add(reader.GetValue(6).ToString().Trim());
                                vRefreshSchedule_Frequency_Interval.Add(reader.GetValue(7).ToString().Trim());
                                vRefreshSchedule_Frequency_Repeat_Every.Add(Int32.Parse(reader.GetValue(8).ToString().Trim()));
                                // Column 9 is split into its first character and the rest. An
                                // empty value makes Substring throw, which the outer catch logs as
                                // 0400N, ending the load.
                                vRefreshSchedule_Frequency_Monthly_Day.Add(reader.GetValue(9).ToString().Trim().Substring(0, 1));
                                vRefreshSchedule_Frequency_Monthly_DayC.Add(reader.GetValue(9).ToString().Trim().Substring(1));
                                vRefreshSchedule_Frequency_Weekly.Add(reader.GetValue(10).ToString().Trim());
                                vRefreshSchedule_Frequency_Monthly.Add(reader.GetValue(11).ToString().Trim());
                                vRefreshSchedule_Frequency_Daily.Add(reader.GetValue(12).ToString().Trim());
                                vRefreshSchedule_Frequency_Recur_Every.Add(Int32.Parse(reader.GetValue(13).ToString().Trim()));
                                vRefreshSchedule_Frequency_Duration.Add(Int32.Parse(reader.GetValue(14).ToString().Trim()));
                                vRefreshSchedule_Frequency_Stop_Running.Add(Int32.Parse(reader.GetValue(15).ToString().Trim()));
                                vRefreshSchedule_Alltables.Add(Int32.Parse(reader.GetValue(16).ToString().Trim()));
                                vRefreshSchedule_DeviceName.Add(reader.GetValue(18).ToString().Trim());
                                // '{0:s}' writes the sortable yyyy-MM-ddTHH:mm:ss form, and a NULL
                                // date comes out as an empty string.
                                vRefreshSchedule_LastRefresh.Add(string.Format("{0:s}", reader.GetValue(19)));
                                vRefreshSchedule_NextRefresh.Add(string.Format("{0:s}", reader.GetValue(20)));
                                // Columns 22 to 24 are the computed trigger text and the formatted
                                // next and last run times from the query.
                                vRefreshSchedule_StartAt.Add(reader.GetValue(22).ToString().Trim());
                                vRefreshSchedule_NextRun.Add(reader.GetValue(23).ToString().Trim());
                                vRefreshSchedule_LastRun.Add(reader.GetValue(24).ToString().Trim());
                                // Column 29 is AgentProtocol_Key, which is 0 when the job has no
                                // joined protocol row.
                                vRefreshSchedule_RunnigControl.Add(Int32.Parse(reader.GetValue(29).ToString().Trim()));
                                vRefreshSchedule_TableauSubset.Add(0);
                                vRefreshSchedule_EnableSchedule.Add(Int32.Parse(reader["EnableSchedule"].ToString()));
                                vRefreshSchedule_RunMissedJobs.Add(Int32.Parse(reader["RunMissedJobs"].ToString()));
                                // Column 30 is AgentDevice_Key, -1 when NULL. Any positive key is
                                // stored as -1, so only 0 and negative values reach the list.
                                int sJobStep_AgentKey = Int32.Parse(reader.GetValue(30).ToString());
                                if (sJobStep_AgentKey > 0)
                                {
                                    sJobStep_AgentKey = -1;
                                }
                                vRefreshSchedule_AgentKey.Add(sJobStep_AgentKey);
                                vRefreshSchedule_ReturnCodeStatus.Add(Int32.Parse(reader.GetValue(26).ToString().Trim()));
                                vRefreshSchedule_StatusRunning.Add(x[0]);
                                // The tooltip is built after this job's values are appended, using
                                // the index they were appended at.
                                dicJobTooltip.Add(Job_Key, MountToolTip(runnigcontrol));
                                runnigcontrol = runnigcontrol + 1;
                            }
                            else
                            {
                                int iJob = Default.vRefreshSchedule_Job_Key.IndexOf(Job_Key);
                                // The write is guarded by the status list's length before
                                // replacing the status at the job's existing index.
                                if (vRefreshSchedule_StatusRunning.Count > iJob)
                                {
                                    vRefreshSchedule_StatusRunning[iJob] = x[0];
                                    dicJobTooltip[Job_Key] = MountToolTip(iJob);
                                }
                            }
                        }
                    }

                    // Each job gets one set of step arrays, appended to the l* lists so that list
                    // index i belongs to job i. The command object is reused, so @Entity_Key stays
                    // bound for the step query.
                    for (int i = 0; i < Default.vRefreshSchedule_Name_RefreshSch.Count; i++)
                    {
                        sRefreshScheduleTable_LoadType = "";
                        sRefreshScheduleTable_DefaultRefresh = "";
                        // ROW_NUMBER renumbers the job's steps 1 to m by LineID, so gaps in stored
                        // LineID values disappear. Disabled steps are read too, because the
                        // Enabled filter is commented out, and they carry their Enabled value into
                        // Checkd.
                        comm.CommandText = string.Format(@"
						SELECT [Job_Key],[Statement_ID] ,[Script_Key] ,ROW_NUMBER() OVER (ORDER BY [LineID]) AS [LineID] ,[Type],[Enabled] 
                        FROM [JobStep]  WITH (NOLOCK)
        				WHERE 
                            Entity_Key = @Entity_Key and 
                            Job_Key = {0} and 
                            Status = {1} 
							-- and [Enabled] = 1                                                                           
                        order by  [Job_Key],[LineID],[Type],[Script_Key]", Default.vRefreshSchedule_Job_Key[i], 0);

                        int vStatement_Key = 0;
                        // Each template holds n-1 separators, so splitting gives n empty strings.
                        // For example, n = 3 gives ';;' and three empty entries.
                        var dftRefreshScheduleTable_Type = new StringBuilder("").Insert(0, ";", dftJobStep_Type.GetLength(0) - 1).ToString();
                        var dftRefreshScheduleTable_Parameters = new StringBuilder("").Insert(0, ";", dftJobStep_Type.GetLength(0) - 1).ToString();
                        var dftRefreshScheduleTable_Checkd = new StringBuilder("").Insert(0, ";", dftJobStep_Type.GetLength(0) - 1).ToString();
                        var dftRefreshScheduleTable_TimeOut = new StringBuilder("").Insert(0, ";", dftJobStep_Type.GetLength(0) - 1).ToString();
                        // The line template repeats '-1;' n-1 times and ends with '-1', for
                        // example '-1;-1;-1' for n = 3, so every slot starts unassigned.
                        var iRefreshScheduleTable_Line = new StringBuilder("").Insert(0, "-1;", dftJobStep_Type.GetLength(0) - 1).ToString();
                        iRefreshScheduleTable_Line += "-1";

                        var dsRefreshScheduleTable_Type = new String[1] { "" };
                        var dsRefreshScheduleTable_Parameters = new String[1] { "" };
                        var dsRefreshScheduleTable_Line = new String[1] { "" };
                        var dsRefreshScheduleTable_Checkd = new String[1] { "" };
                        var dsRefreshScheduleTable_TimeOut = new String[1] { "" };
                        var dsRefreshScheduleTable_LoadType = new String[1] { "" };
                        var dsRefreshScheduleTable_DefaultRefresh = new String[1] { "" };

                        dsRefreshScheduleTable_Type = dftRefreshScheduleTable_Type.Split(';');
                        dsRefreshScheduleTable_Type = dftRefreshScheduleTable_Type.Split(';');
                        dsRefreshScheduleTable_Parameters = dftRefreshScheduleTable_Parameters.Split(';');
                        dsRefreshScheduleTable_Line = iRefreshScheduleTable_Line.Split(';');
                        dsRefreshScheduleTable_Checkd = dftRefreshScheduleTable_Checkd.Split(';');
                        dsRefreshScheduleTable_TimeOut = dftRefreshScheduleTable_TimeOut.Split(';');
                        dsRefreshScheduleTable_LoadType = dftRefreshScheduleTable_Checkd.Split(';');
                        dsRefreshScheduleTable_DefaultRefresh = dftRefreshScheduleTable_Checkd.Split(';');

                        // Type, parameters, Checkd ('0') and timeout start from the catalogue
                        // defaults. Lines stay '-1' and are not copied from dftJobStep_Line.
                        Array.Copy(dftJobStep_Type, dsRefreshScheduleTable_Type, dftJobStep_Type.GetLength(0));
                        Array.Copy(dftJobStep_Parameters, dsRefreshScheduleTable_Parameters, dftJobStep_Parameters.GetLength(0));
                        Array.Copy(dftJobStep_Checkd, dsRefreshScheduleTable_Checkd, dftJobStep_Checkd.GetLength(0));
                        Array.Copy(dftJobStep_TimeOut, dsRefreshScheduleTable_TimeOut, dftJobStep_TimeOut.GetLength(0));
                        // These two sources are fields, not the locals above. Array.Copy throws if
                        // one holds more than n entries, which ends the load through the outer
                        // catch.
                        Array.Copy(dftRefreshScheduleTable_LoadType, dsRefreshScheduleTable_LoadType, dftRefreshScheduleTable_LoadType.GetLength(0));
                        Array.Copy(dftRefreshScheduleTable_DefaultRefresh, dsRefreshScheduleTable_DefaultRefresh, dftRefreshScheduleTable_DefaultRefresh.GetLength(0));
                        
                        bool bResult = true;


                        using (var readerDet = comm.ExecuteReader())
                        {
                            while (readerDet.Read())
                            {
                                // Statement-type steps are matched by Statement_ID and other steps
                                // by Script_Key. Each is prefixed with FunctionObjectType of the
                                // step type, giving the same key form built into the catalogue.
                                if (Default.IsStatementGroupType(int.Parse(readerDet.GetValue(4).ToString())))
                                {
                                    vStatement_Key = Array.IndexOf(dftJobStep_KeyItem, FunctionObjectType((readerDet.GetValue(4).ToString().Trim())) + readerDet.GetValue(1).ToString().Trim());
                                }
                                else
                                {
                                    vStatement_Key = Array.IndexOf(dftJobStep_KeyItem, FunctionObjectType((readerDet.GetValue(4).ToString().Trim())) + readerDet.GetValue(2).ToString().Trim());
                                }

                                // Steps missing from the catalogue are skipped. A match takes the
                                // job's Enabled value as Checkd and its row number as line, and
                                // also marks slot 0 of DefaultRefresh.
                                if (vStatement_Key >= 0)
                                {
                                    dsRefreshScheduleTable_Checkd[vStatement_Key] = readerDet.GetValue(5).ToString().Trim();
                                    dsRefreshScheduleTable_Line[vStatement_Key] = readerDet.GetValue(3).ToString().Trim();
                                    dsRefreshScheduleTable_DefaultRefresh[vStatement_Key] = "1";
                                    dsRefreshScheduleTable_DefaultRefresh[0] = "1";
                                }
                            }
                        }

                        if (bResult)
                        {
                            // Catalogue entries the job does not use get the lowest line number
                            // from 1 to n not yet taken, in slot order, so the job's own steps
                            // come first. Example: n = 4, with slots 0 and 2 given 2 and 1. Lines
                            // start as 2,-1,1,-1; slot 1 takes 3 and slot 3 takes 4, giving
                            // 2,3,1,4.
                            for (int iSearch = 0; iSearch < dsRefreshScheduleTable_Line.Length; iSearch++)
                            {
                                if (dsRefreshScheduleTable_Line[iSearch] == "-1")
                                {
                                    for (int iAdd = 1; iAdd <= dsRefreshScheduleTable_Line.Length; iAdd++)
                                    {
                                        if (Array.IndexOf(dsRefreshScheduleTable_Line, iAdd.ToString().Trim()) < 0)
                                        {
                                            dsRefreshScheduleTable_Line[iSearch] = iAdd.ToString();
                                            break;
                                        }
                                    }

                                    // If the chosen number is above n, a second search runs
                                    // downward from n-1 to 1 for a free value.
                                    if (int.Parse(dsRefreshScheduleTable_Line[iSearch]) > dsRefreshScheduleTable_Line.Length)
                                    {
                                        for (int iAdd = dsRefreshScheduleTable_Line.Length - 1; iAdd > 0; iAdd--)
                                        {
                                            if (Array.IndexOf(dsRefreshScheduleTable_Line, iAdd.ToString().Trim()) < 0)
                                            {
                                                dsRefreshScheduleTable_Line[iSearch] = iAdd.ToString();
                                                break;
                                            }
                                        }
                                    }  
                                }

                            }
                        }

                        // Name and key arrays are the same full catalogue for every job, and each
                        // split makes a fresh array.
                        lJobStep_Name_Item.Add(sJobStep_Name_Item.Split(';'));
                        lJobStep_KeyItem.Add(vJobStep_KeyItem.Split(';'));
                        vLoadType = new List<string>(dsRefreshScheduleTable_Type);
                        lJobStep_Type.Add((string.Join(";", vLoadType)).Split(';'));
                        vLoadType = new List<string>(dsRefreshScheduleTable_Parameters);
                        // Every 'NULL' substring is removed from the joined parameters, including
                        // inside longer text. Because ';' in values was escaped earlier, the join
                        // and split keeps n entries.
                        lJobStep_Parameters.Add((string.Join(";", vLoadType)).Replace("NULL","").Split(';'));
                        vLoadType = new List<string>(dsRefreshScheduleTable_Line);
                        lJobStep_Line.Add((string.Join(";", vLoadType)).Split(';'));
                        vLoadType = new List<string>(dsRefreshScheduleTable_TimeOut);
                        lJobStep_TimeOut.Add((string.Join(";", vLoadType)).Split(';'));
                        vLoadType = new List<string>(dsRefreshScheduleTable_Checkd);
                        lJobStep_Checkd.Add((string.Join(";", vLoadType)).Split(';'));
                        vLoadType = new List<string>(dsRefreshScheduleTable_LoadType);
                        lRefreshScheduleTable_LoadType.Add((string.Join(";", vLoadType)).Split(';'));
                    }

                    comm.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any failure in the job or step reads, including a failed Open, is logged as
                // 0400N. The lists keep whatever was appended before the failure.
                Default.DSUtilLog("   [DS ERROR : 0400N ] - " + e.Message, Default.GetExceptionInformation(e), EvveRo.RENBELIX.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, EvveRo.RENBELIX.DSConstantArea.ComandLineAtive, true);
            }

        }

        /// <summary>
        /// Empties the per-job lists and per-job step lists together. LoadAllJobs relies on this so
        /// that new entries start at index 0 in each list.
        /// </summary>
        private void ClearAllArrays()
        {
            // Start - Dynamic Arrays
            Default.vRefreshSchedule_Job_Key.Clear();
            Default.vRefreshSchedule_Name_RefreshSch.Clear();
            vRefreshSchedule_Enabled.Clear();
            vRefreshSchedule_EnableSchedule.Clear();
            vRefreshSchedule_RunMissedJobs.Clear();
            vRefreshSchedule_StatusRunning.Clear();
            vRefreshSchedule_StartAt.Clear();
            vRefreshSchedule_Modify.Clear();
            vRefreshSchedule_NextRun.Clear();
            vRefreshSchedule_LastRun.Clear();
            vRefreshSchedule_DeviceName.Clear();
            vRefreshSchedule_AgentKey.Clear();
            vRefreshSchedule_ReturnCodeStatus.Clear();
            vRefreshSchedule_RefreshLoadType.Clear();
            vRefreshSchedule_Frequency_Type.Clear();
            vRefreshSchedule_Frequency_BgDate.Clear();
            vRefreshSchedule_Frequency_BgTime.Clear();
            vRefreshSchedule_Frequency_Interval.Clear();
            vRefreshSchedule_Frequency_Repeat_Every.Clear();
            vRefreshSchedule_Frequency_Weekly.Clear();
            vRefreshSchedule_Frequency_Daily.Clear();
            vRefreshSchedule_Frequency_Monthly_Day.Clear();
            vRefreshSchedule_RunnigControl.Clear();
            vRefreshSchedule_Frequency_Monthly_DayC.Clear();
            vRefreshSchedule_Frequency_Monthly.Clear();
            lJobStep_Name_Item.Clear();
            lJobStep_KeyItem.Clear();
            vRefreshSchedule_LastRefresh.Clear();
            vRefreshSchedule_NextRefresh.Clear();
            vRefreshSchedule_Frequency_Recur_Every.Clear();
            vRefreshSchedule_Frequency_Duration.Clear();
            vRefreshSchedule_Frequency_Stop_Running.Clear();
            vRefreshSchedule_Alltables.Clear();
            vRefreshSchedule_TableauSubset.Clear();

            lJobStep_Type.Clear();
            lJobStep_Parameters.Clear();
            lJobStep_Line.Clear();
            lJobStep_TimeOut.Clear();
            lJobStep_Checkd.Clear();
            lRefreshScheduleTable_LoadType.Clear();
            vRefreshSchedule_DefaultRefresh.Clear();
            // End - Dynamic Arrays
        }
        /// <summary>
        /// GetStatusWord stores each status at the row whose job key matches, as a job with
        /// several protocol rows has several entries in jobStatus.
        /// </summary>
        private void RefreshStatusAndNextRun(List<ds.tools.lib.DSJobStatus> jobStatus)
        {
            // The returned status string is discarded here, so any effect comes from GetStatusWord
            // itself.
            foreach (var item in jobStatus)
            {
                GetStatusWord(item);
            }
        }
        /// <summary>
        /// Index is the job's position in the parallel lists. Only the text before the first '|' of
        /// GetStatusWord becomes the status, and the tooltip is replaced or added under the job
        /// key.
        /// </summary>
        private void SetJobStatus(int Index, ds.tools.lib.DSJobStatus jobStatus)
        {
            // Any exception, such as an Index past the list end or a non-numeric Job_Key, is
            // swallowed. The status may already be written when the tooltip step fails.
            try
            {
                var x = GetStatusWord(jobStatus).Split('|');
                vRefreshSchedule_StatusRunning[Index] = x[0];

                if (dicJobTooltip.ContainsKey(Int32.Parse(jobStatus.Job_Key)))
                {
                    dicJobTooltip[Int32.Parse(jobStatus.Job_Key)] = MountToolTip(Index);
                }
                else
                {
                    dicJobTooltip.Add(Int32.Parse(jobStatus.Job_Key), MountToolTip(Index));
                }
            }
            catch { }
        }

    }
}
