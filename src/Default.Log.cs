/*
 * Loads the enabled jobs of the current entity into the static schedule lists and sets the active
 * job's name, missed-run flag and refresh type. It also checks data source names, compares dotted
 * version strings, finishes a self-upgrade and appends lines to the text log and debug log,
 * retrying when the file is busy. Statement column lists are rebuilt through the DSCMapping
 * helpers, log calls made while a log call is already running are queued, and a statement row lock
 * is taken in the metadata database before loading. Most methods share static state of the partial
 * class Default and of RefreshControl, such as the vRefreshSchedule lists, FileNmAttLOG,
 * dicStatement, vEntity_Key and Job_Key_Active, so each call's result depends on what earlier
 * calls left there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Summary:
        ///     Configure a Job.
        /// </summary>
        public static void LoadJob()
        {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
            // Filled only from the row whose key matches Job_Key_Active, then copied to
            // RefreshControl.Job_SkipMissedRuns once that job is found in the list.
            bool vRefreshSchedule_SkipMissedRuns = false;
#pragma warning restore IDE0059 // Unnecessary assignment of a value

            // The load runs only while the key list is empty, so later calls reuse what is already
            // cached. The seven lists are parallel: index i in each describes the same job row, so
            // they are cleared together and filled together.
            if (vRefreshSchedule_Job_Key.Count == 0)
            {
                vRefreshSchedule_Job_Key.Clear();
                vRefreshSchedule_Name_RefreshSch.Clear();
                vRefreshSchedule_JobType.Clear();
                vRefreshSchedule_Alltables.Clear();
                vRefreshSchedule_DefaultRefresh.Clear();
                vRefreshSchedule_TableauSubset.Clear();
                vRefreshSchedule_RunMissedJobs.Clear();

                // The log line shows whether all enabled jobs of the entity are loaded or only the
                // one named by Job_Key_Active.
                if (String.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                    DSUtilLog($"Job All Refresh Load [RL {DSToolkitBase.LineNumber()}]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
                else
                    DSUtilLog($"Job {RefreshControl.Job_Key_Active} Refresh Load [RL {DSToolkitBase.LineNumber()}]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);

                try
                {
                    using (SqlConnection mySqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            // A successful open clears the shared failure flag, so a later failure
                            // is reported again.
                            mySqlConnection.Open();
                            MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception e)
                        {
                            // Only the first failure in a run of failed opens is logged, so
                            // repeated calls don't flood the log. Returning here leaves the lists
                            // empty, so the next call tries the load again.
                            if (!MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                Default.DSUtilLog("[DS ERROR: 0400A] - " + MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + e.Message, GetExceptionInformation(e), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                MainConnector.MetaDataSystem.ConnectionFailure = true;
                            }
                            return;
                        }

                        SqlCommand mySqlInterrogator = new SqlCommand("", mySqlConnection);
                        // Columns 4 and 5 are literal zeros, so DefaultRefresh and TableauSubset
                        // always receive "0". SkipMissedRuns is 1 when RunMissedJobs is 0 and
                        // NextDateTimeStart lies more than five months back (T-SQL mm is months).
                        // For example, a job with RunMissedJobs 0 whose next start is seven months
                        // old gets 1. The Status value is the integer of Job.eStatus.Enabled. The
                        // Job_Key filter is added only when an active job is set.
                        mySqlInterrogator.CommandText = String.Format(@"Select Job_Key,Name_Job,JobType,COALESCE(AllTables,0), 0,0 ,
                                                    COALESCE([RunMissedJobs],0) as [RunMissedJobs], 
                                                    CASE WHEN COALESCE([RunMissedJobs],0) = 0  and DATEDIFF(mm,NextDateTimeStart,getdate()) > 5 THEN 1 ELSE 0 END AS SkipMissedRuns
                                                From Job 
                                                    Where Entity_Key = @Entity_Key and 
                                                            Status = {0} {1}
                                                                ORDER BY Entity_Key,Job_Key", (int)Job.eStatus.Enabled, (String.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? "" : " and Job_Key = @Job_Key"));
                        // A null entity key is sent as an empty string, which matches no
                        // Entity_Key.
                        mySqlInterrogator.Parameters.AddWithValue("@Entity_Key", vEntity_Key ?? "");
                        if (!String.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                            mySqlInterrogator.Parameters.AddWithValue("@Job_Key", RefreshControl.Job_Key_Active);
                        // Disposes the command once the reader is done. The connection is closed
                        // by the outer using.
                        using (mySqlInterrogator)
                        {
                            using (SqlDataReader drJob = mySqlInterrogator.ExecuteReader())
                            {
                                while (drJob.Read())
                                {
                                    // A key that is not an integer throws here, and the outer
                                    // catch ends the load. The lists then keep the rows read so
                                    // far, and because they are no longer empty, later calls do
                                    // not reload them.
                                    vRefreshSchedule_Job_Key.Add(int.Parse(drJob.GetValue(0).ToString()));
                                    vRefreshSchedule_Name_RefreshSch.Add(drJob.GetValue(1).ToString().Trim());
                                    vRefreshSchedule_JobType.Add(drJob.GetValue(2).ToString().Trim());
                                    vRefreshSchedule_Alltables.Add(drJob.GetValue(3).ToString().Trim());
                                    vRefreshSchedule_DefaultRefresh.Add(drJob.GetValue(4).ToString().Trim());
                                    vRefreshSchedule_TableauSubset.Add(drJob.GetValue(5).ToString().Trim());
                                    vRefreshSchedule_RunMissedJobs.Add(drJob.GetValue(6).ToString().Trim());
                                    // The match against the active job is a text comparison of the
                                    // key column with Job_Key_Active.
                                    if (drJob.GetValue(0).ToString() == RefreshControl.Job_Key_Active)
                                        vRefreshSchedule_SkipMissedRuns = (drJob.GetValue(7).ToString().Trim() == "1");
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs the failure and returns without choosing a job. The lists keep whatever
                    // was added before the failure.
                    DSUtilLog("[DS ERROR: 0400B." + DSToolkitBase.LineNumber().ToString() + "] - " + e.Message, GetExceptionInformation(e), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    return;
                }

                // Process an especific schedule in a job

                if (!String.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                {
                    // This parse is outside the try, so a non-numeric Job_Key_Active throws to the
                    // caller. IndexOf returns -1 when the job was not returned, for example
                    // because it is disabled or belongs to another entity, and then nothing below
                    // is set.
                    int iJob = vRefreshSchedule_Job_Key.IndexOf(int.Parse(RefreshControl.Job_Key_Active));
                    if (iJob > -1)
                    {
                        // Rewrites the active key from the parsed integer, so it holds the digits
                        // exactly as stored.
                        RefreshControl.Job_Key_Active = vRefreshSchedule_Job_Key[iJob].ToString();
                        // One chained assignment sets both the job name shown in the UI title and
                        // RefreshControl.Job_Name_Active.
                        RefreshUIDisplay.DSTskTitleSup = RefreshControl.Job_Name_Active = vRefreshSchedule_Name_RefreshSch[iJob].ToString();
                        RefreshControl.Job_SkipMissedRuns = vRefreshSchedule_SkipMissedRuns;

                        // Maps the one-letter job type to the refresh mode: F is full, D is delta
                        // and T is incremental task. Any other value, including an empty string,
                        // falls back to full.
                        switch (vRefreshSchedule_JobType[iJob] as string)
                        {
                            case "F":
                                DSSecurity.iRefresh_Type = (int)Job.JobType.Full;
                                break;
                            case "D":
                                DSSecurity.iRefresh_Type = (int)Job.JobType.Delta;
                                break;
                            case "T":
                                DSSecurity.iRefresh_Type = (int)Job.JobType.IncrementalTask;
                                break;
                            default:
                                DSSecurity.iRefresh_Type = (int)Job.JobType.Full;
                                break;
                        }
                    }
                }
            }
        }
        #region DataSource
        /// <summary>
        /// SearchSameDsn
        /// </summary>
        /// <param name="tDNS"></param>
        /// <param name="text"></param>
        /// <param name="dsKey"></param>
        /// <returns></returns>
        public static bool SearchSameDsn(string tDNS, string text, int dsKey)
        {
            // Returns true when another enabled data source of the same entity, with a key other
            // than dsKey, has this name. The user is warned once, with text as the caption. The
            // connection is opened without a try, so open or query failures reach the caller.
            bool found = false;
            using (SqlConnection mySqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                mySqlConnection.Open();
                // UPPER applies only to the stored name. tDNS is compared exactly as passed, and a
                // null tDNS is sent as an empty string.
                SqlCommand mySqlInterrogator = new SqlCommand(@"SELECT DataSource_Key, Name FROM [DataSource] WITH (NOLOCK) WHERE Enabled = 1 AND 
                                         Entity_Key = @Entity_Key AND DataSource_Key <> @DataSource_Key AND UPPER(Name) = @Name", mySqlConnection);
                mySqlInterrogator.Parameters.AddWithValue("@Entity_Key", vEntity_Key ?? "");
                mySqlInterrogator.Parameters.AddWithValue("@DataSource_Key", dsKey);
                mySqlInterrogator.Parameters.AddWithValue("@Name", tDNS ?? "");
                using (SqlDataReader drs = mySqlInterrogator.ExecuteReader())
                {
                    while (drs.Read())
                    {
                        // The loop body runs at most once, because the first matching row is
                        // enough to report a duplicate.
                        MessageBox.Show("The name '" + tDNS + "' is already used in this Entity!", text,
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// ValidTextName
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool ValidTextName(string text)
        {
            // Accepts one or more ASCII letters, digits, whitespace characters or the listed
            // punctuation. An empty string fails, and a null text makes IsMatch throw. For
            // example, "Sales DB-1" matches, while "a:b" fails because the colon is not in the
            // set.
            System.Text.RegularExpressions.Regex rt = new System.Text.RegularExpressions.
                                                       Regex(@"^[A-Za-z0-9*&!_^%$#!~@,=+\-,./\|}{)(~`'?\s]+$", RegexOptions.IgnoreCase);
            return rt.IsMatch(text);
        }
        #endregion
        #region Version
        /// <summary>
        /// CompareCurrentVersion
        /// </summary>
        /// <param name="versionToCompare"></param>
        /// <param name="versionToCompare_Atual"></param>
        /// <returns></returns>
        public static int CompareCurrentVersion(string versionToCompare, string versionToCompare_Atual)
        {
            // Both strings are turned into plain integers by GetCurrentVersion. The result is 1
            // when the first is larger, 0 when equal and -1 when smaller. The integers are the
            // concatenated digits, so "v2.1.10" becomes 2110 and "v2.2.1" becomes 221, which
            // returns 1.
            long lVersionToCompare = GetCurrentVersion(versionToCompare);
            long lVersionAtual = GetCurrentVersion(versionToCompare_Atual);

            if (lVersionToCompare > lVersionAtual)
                return 1;
            else if (lVersionToCompare == lVersionAtual)
                return 0;
            else
                return -1;
        }

        /// <summary>
        /// GetCurrentVersion
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static long GetCurrentVersion(string version)
        {
            // Strings starting with "v202" lose their first three characters. For example,
            // "v2024.1.5" becomes "24.1.5", and the dots are then removed, giving 2415. A null
            // version throws here.
            if (version.StartsWith("v202"))
                version = version.Substring(3);

            // An empty string gives 0. Any character other than digits, "." and "v" makes
            // long.Parse throw.
            if (!String.IsNullOrEmpty(version))
                return long.Parse(version.Replace(".", "").Replace("v", ""));
            else
                return 0;
        }
        #endregion
        #region Release Access
        /// <summary>
        /// Release Control Access - Agent Protocol
        /// </summary>
        public static void ReleaseAccess_Job()
        {
            try
            {
                // Clears the job's agent protocol entry only when both an entity and an active job
                // are set. Any exception from parsing or the socket call is swallowed, so release
                // never stops the caller.
                if (!String.IsNullOrEmpty(vEntity_Key) && !String.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                    DSSocket.ClearAgentProtocol("", (int)DSHWServerSocket.ProtocolStatus.Job, 0, (String.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? -1 : int.Parse(RefreshControl.Job_Key_Active)));
            }
            catch
            { }
        }
        #endregion

        /// <summary>
        /// Runs after an upgrade. It stops the related processes, deletes the upgrade executable,
        /// makes sure the agent service runs, brings the metadata schema of this device's default
        /// entities up to the running version and records that version, then exits with code 0.
        /// </summary>
        public static void SRV_Update_Confirm()
        {
            // Define caminho do executável de upgrade
            string startupPath = Application.ExecutablePath.Replace(System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToString() + ".exe", DSConstantArea.ETLExecutableUpgrade + ".exe");

            // Força vários killers
            DSWinOperatingSystem.DsKillProcess(DSConstantArea.ETLExecutableUpgrade);
            // The kills target, by name, the upgrade executable, the main executable and the
            // current process, and the sleep that follows gives them time to end before the file
            // is deleted.
            DSWinOperatingSystem.DsKillProcess(DSConstantArea.ETLExecutableName);
            DSWinOperatingSystem.DsKillProcess(System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToString());
            Thread.Sleep((int)(DSConstantArea.DefaultTimeThreadSleep * 5));

            // Tenta remover o executável de upgrade, caso não consiga registra o erro
            try
            {
                // The path of the upgrade executable is the current executable path with the
                // current process name plus ".exe" replaced by the upgrade name. A delete failure
                // is logged and the upgrade continues.
                SafeFileDelete(startupPath);
            }
            catch (Exception e)
            {
                DSUtilLog("[DS ERROR : UPG 0010] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + Default.gAppCnstETLVersion + ")",
                          GetExceptionInformation(e),
                          DSConstantArea.ETLExecutableName,
                          1, true, false, true, false);
            }

            // Verifica se o Agente está ativo, caso contrário o inicia
            if (!DSWindowsServiceControl.CheckIfAgentServiceIsRunning())
                DSWindowsServiceControl.StartWindowsService(false);

            GetAgentDevice();

            // Lists the entities that have this device as their default agent device. FillEntities
            // turns each row into an int.
            var Entities = MetadataSystemBase.ExecReaderToList<int>($@"SELECT [Entity_Key] FROM [etl_metadata].[dbo].[EntityAgentDevice] WHERE [IsDefault] = 1 AND [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey}",
                                                                      MainConnector.MetaDataSystem.ConnectionStrings,
                                                                      FillEntities);

            // Without default entities no schema upgrade runs, but the success message is still
            // logged and the process still exits.
            if (Entities.Count > 0)
            {
                try
                {
                    // Both versions become integers by removing the dots (and the "v" from the
                    // running version). The stored one is the largest MetadataETLVersion text
                    // among the entities, and MAX on text compares in string order.
                    long metadataETLVersionLong = long.Parse(Default.gAppCnstETLVersion.Replace(".", "").Replace("v", ""));
                    var metadataETLVersion = MainConnector.MetaDataSystem.ExecuteScalar_String("SELECT MAX(COALESCE([MetadataETLVersion],'0')) FROM [Entity] WHERE [Entity_Key] IN (" + string.Join(",", Entities) + ")");

                    // Executa Script de Upgrade de Banco de Dados
                    DSMetaData.BuildFunctionalEtlMetada(metadataETLVersionLong, long.Parse(metadataETLVersion.Replace(".", "")));

                    // After the schema script, every default entity is stamped with the running
                    // version without its "v". Any failure in parsing, the script or this update
                    // is logged, and the method continues to the success message and exit.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"UPDATE [Entity]
                                                       SET 
                                                            [MetadataETLVersion] = '" + Default.gAppCnstETLVersion.Replace("v", "") + @"'
                                                       WHERE 
                                                            [Entity_Key] IN (" + string.Join(",", Entities) + ")",
                                                                 MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                                                 MainConnector.MetaDataSystem.LogOn,
                                                                 MainConnector.MetaDataSystem.RetryCommand_On,
                                                                 null, false);
                }
                catch (Exception e)
                {
                    DSUtilLog("[DS Error 001 - ETL+ upgraded error! - SRV_Update_Confirm",
                              GetExceptionInformation(e), DSConstantArea.ETLExecutableName,
                              39,
                              true,
                              false, true, false);
                }
            }

            DSUtilLog(gAppEnv_DeviceUserName + ": ETL+ upgraded successfully completed.", "", DSConstantArea.ETLExecutableName,
                      39,
                      true,
                      false, true, false);

            // Ends the process, so nothing after this call in the caller runs.
            Default.ETLExit(0, 45);
        }

        /// <summary>
        /// Row mapper for the entity query. It returns the Entity_Key as an int, or 0 when the
        /// value is empty or cannot be parsed, in which case the error is logged.
        /// </summary>
        private static object FillEntities(IDataReader reader)
        {
            int DSEntity = 0;
            try
            {
                if (!String.IsNullOrEmpty(reader["Entity_Key"].ToString()))
                    DSEntity = int.Parse(reader["Entity_Key"].ToString());
            }
            catch (Exception e)
            {
                DSUtilLog($" [DS ERROR : {DSToolkitBase.LineNumber()} ] FillEntities - Critical Error.", e.Message,
                          DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
            }

            return DSEntity;
        }

        /// <summary>
        /// Write a line to the debug log file
        /// </summary>
        /// <param name="stringCommand"></param>
        /// <returns></returns>
        public static bool DSDebugMode(this string stringCommand)
        {
            // Writes only when forced local file writing is on. A blank message returns true
            // without writing. A null string throws, because the method is called as an extension
            // on it.
            if (!DSLog.bForceWriteLocalFile ||
                 String.IsNullOrEmpty(stringCommand.ToString().Trim()))
                return true;

            int iCntTentativas = 0;
            bool fgPrinter = false;
            string FileNmAttLOG2 = "";

            // The debug file name comes from the main log name. For example, "Run .txt" becomes
            // "Run.txt" and then "Run_Debug.txt".
            FileNmAttLOG2 = FileNmAttLOG.Replace(" .txt", ".txt")
                                        .Replace(".txt", "_Debug.txt");

            try
            {
                // Up to 50 attempts. The loop breaks after the first successful write, and the
                // method returns false only when no attempt wrote the line.
                for (int icnt = 0; icnt < 50; icnt++)
                {
                    try
                    {
                        iCntTentativas++;
                        using (FileStream FileStream = new FileStream(GetSafePath(FileNmAttLOG2), FileMode.Append))
                        {
                            using (StreamWriter stmWriter = new StreamWriter(FileStream))
                            {
                                // A timestamp is prefixed unless the text already starts with
                                // today's date. Because the check is repeated on each retry, the
                                // prefix is added only once.
                                if (!stringCommand.StartsWith(DateTime.Now.ToString("yyyy-MM-dd ")))
                                    stringCommand = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "   " + stringCommand;

                                stmWriter.WriteLine(stringCommand);
                                fgPrinter = true;
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Errors whose details mention access or the debug file name are treated
                        // as a locked or missing file. The work path is reset when the file does
                        // not exist, and the next attempt starts without a sleep.
                        string erroDetail = GetExceptionInformation(ex);

                        // Caso o erro seja de Acesso ou arquivo em uso, aguarda e recria o atributo
                        if (erroDetail.ToLower().Contains("acesso") || erroDetail.ToLower().Contains("access") ||
                            erroDetail.ToLower().Contains(FileNmAttLOG2.ToLower()))
                        {
                            // Assegura um caminho de Gravação
                            if (!File.Exists(FileNmAttLOG2))
                                SetPathDirectoryWork();

                            // The counter rises by one per attempt and drops back to 0 on each
                            // access error while it is below 3. The early return happens only when
                            // two other failures came first. For example, with other, other, then
                            // access, the counter reads 1, 2, 3, and the method returns false.
                            if (iCntTentativas < 3)
                            {
                                iCntTentativas = 0;
                                continue;
                            }
                            else
                                return fgPrinter;
                        }
                        else
                        {
                            // Any other error waits one default sleep and retries. The continue
                            // skips the longer sleep at the end of the loop.
                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                            continue;
                        }
                    }

                    if (fgPrinter)
                        break;

                    Thread.Sleep((int)(DSConstantArea.DefaultTimeThreadSleep * 1.5));
                }
            }
            catch (Exception e)
            {
                // A failure outside the retry loop is sent to DSUtilLog as type 40 rather than
                // written here, and the method returns whether a line was written.
                DSUtilLog("DS Error [996] - DSDebugMode - " + e.Message,
                          GetExceptionInformation(e),
                          DSConstantArea.ETLExecutableName, 40,
                          DSLog.gAppFlagDebugO_on,
                          DSLog.bDebug_on,
                          false, false);
            }

            return fgPrinter;
        }
        /// <summary>
        /// Log file writer
        /// </summary>
        /// <param name="stringCommand"></param>
        /// <returns></returns>
        public static bool DSlogNow(this string stringCommand, bool FgPrinter)
        {
            // FgPrinter is the caller's switch: false returns true without writing. After that, it
            // is reused to report whether the line was actually written.
            if (!FgPrinter ||
                 String.IsNullOrEmpty(stringCommand.ToString().Trim()))
                return true;

            FgPrinter = false;

            int iCntTentativas = 0;

            // Para entrada no DB processRun, cada Thread gera o seu
            //  possibilitando a execução paralelas de operações de cada Thread
            //   e distinguir no agente qual o processo do DataFlow
            if (DSLog.SegmentedFile &&
                DSInstanceControl.DSProcessRunID > 0)
            {
                // With segmented logging and a known process run, the shared log name gets "_<run
                // id>" once, so each run writes its own file. For example, "Run .txt" with run 57
                // becomes "Run_57.txt". The check looks for the id's digits anywhere in the name.
                if (FileNmAttLOG.Contains(DSInstanceControl.DSProcessRunID.ToString()) == false)
                    FileNmAttLOG = FileNmAttLOG.Replace(" .txt", ".txt")
                                               .Replace(".txt", String.Format("_{0}.txt", DSInstanceControl.DSProcessRunID));
            }

            // Same retry scheme as the debug writer (50 attempts, break on success), but with no
            // timestamp prefix. This field change also moves the debug file name, since that name
            // is derived from FileNmAttLOG.
            for (int icnt = 0; icnt < 50; icnt++)
            {
                try
                {
                    iCntTentativas++;
                    using (FileStream FileStream = new FileStream(GetSafePath(FileNmAttLOG), FileMode.Append))
                    {
                        using (StreamWriter stmWriter = new StreamWriter(FileStream))
                        {
                            stmWriter.WriteLine(stringCommand);
                            FgPrinter = true;
                        }
                    }
                }
                catch (System.OverflowException)
                {
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    continue;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    continue;
                }
                catch (Exception ex)
                {
                    string erroDetail = GetExceptionInformation(ex);

                    // Caso o erro seja de Acesso ou arquivo em uso, aguarda e recria o atributo
                    if (erroDetail.ToLower().Contains("acess") || erroDetail.ToLower().Contains("access") ||
                        erroDetail.ToLower().Contains(FileNmAttLOG.ToLower()))
                    {
                        // On an access-type error the work path is reset every time, not only when
                        // the file is missing, before retrying at once.
                        SetPathDirectoryWork();

                        // The counter goes back to 0 on access errors while below 3. A return with
                        // false needs two earlier failures of another kind.
                        if (iCntTentativas < 3)
                        {
                            iCntTentativas = 0;
                            continue;
                        }
                        else
                            return FgPrinter;
                    }
                    else
                    {
                        // Other errors, OverflowException and ThreadAbortException all wait one
                        // default sleep and retry.
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                        continue;
                    }
                }

                if (FgPrinter)
                    break;

                Thread.Sleep((int)(DSConstantArea.DefaultTimeThreadSleep * 1.5));
            }

            return FgPrinter;
        }

        public static void DSPopulateColumnList(int DataSource_Key)
        {
            // Works only for data sources that have dictionary metadata. Within them, only
            // statements without a control column list are rebuilt.
            if (!String.IsNullOrEmpty(dicDataSource[DataSource_Key].vDataSource_DictionaryMetadada))
            {
                // Encontra somente AS Statements deste DataSource
                foreach (DSStatement d in dicStatement.Values.Where(s => s.vStatement_DataSource_Key == DataSource_Key).ToList())
                {
                    // The filtered statements are copied to a list before the loop, so writing
                    // back into dicStatement inside it doesn't change the collection being
                    // enumerated.
                    DSStatement ds = d;

                    if (ds.vStatement_DataSource_Key == DataSource_Key)
                    {
                        // Shows the statement being processed in the UI progress line.
                        RefreshUIDisplay.DSTskEvCpLine = ds.vStatement_Name_Statement;

                        if (String.IsNullOrEmpty(ds.Work_CtrlColumnSList))
                        {
                            // RemapReset is raised before Work_Statement runs, and the call only
                            // happens while the column list is still empty.
                            ds.Work_Ctrl_RemapReset = true;

                            if (String.IsNullOrEmpty(ds.Work_CtrlColumnSList))
                                DSC.DatabaseObjects.DSCMapping.Work_Statement(ds);

                            // Holds the list produced by GetColumnList_byStatement so it can be
                            // put back if later steps leave the column list empty. It stays empty
                            // when that branch doesn't run.
                            string tGetCtrlColumnSList = "";

                            // Faz Mapping de Coluna caso esteja sem, apenas em caso de não haver "Ctrl Columns"
                            if (ds.vStamentColumnsList.Count == 0 && !string.IsNullOrEmpty(ds.vStatement_SQLStatement))
                            {
                                DSUtilLog($@"              *1  Dictionary statement Column (ColumnsList)is null.",
                                          "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_Mapping, false, false);

                                // Derives the column list from the load statement only when the
                                // statement has SQL but no columns. Remapping and RemapReset are
                                // set to true around MappingNativeTable and cleared right after
                                // it.
                                tGetCtrlColumnSList = ds.Work_CtrlColumnSList = DSC.DatabaseObjects.DSCMapping.GetColumnList_byStatement(ds.Work_LoadStatement, ds);
                                ds.Work_Ctrl_Remapping = ds.Work_Ctrl_RemapReset = true;

                                DSC.DatabaseObjects.DSCMapping.MappingNativeTable(ds, true);

                                ds.Work_Ctrl_Remapping = ds.Work_Ctrl_RemapReset = false;
                            }

                            // After polishing, the list is validated against the load statement
                            // only when columns exist.
                            DSC.DatabaseObjects.DSCMapping.PolishingCtrlColumn(ds, false);

                            if (ds.vStamentColumnsList.Count > 0)
                                DSC.DatabaseObjects.DSCMapping.ValidCtrColumnLst(ds, ds.Work_LoadStatement);

                            // If polishing or validation emptied the list, the saved list is put
                            // back and ClearCtrlColumn is run on the statement.
                            if (String.IsNullOrEmpty(ds.Work_CtrlColumnSList))
                            {
                                ds.Work_CtrlColumnSList = tGetCtrlColumnSList;
                                DSC.DatabaseObjects.DSCMapping.ClearCtrlColumn(ds);
                            }
                        }
                    }

                    // Stores the processed statement back under its id.
                    dicStatement[d.vStatement_ID] = ds;
                }
            }
        }

        /// <summary>
        /// DSUtilError
        /// </summary>
        /// <param name="error"></param>
        public static void DSUtilError(this Exception error, bool showMessage = true)
        {
            // The tag inside the brackets is the text after the last space in the stack trace. An
            // exception that was never thrown has a null StackTrace, and a trace with no space
            // gives -1, so either case throws here. The log goes to the database and to the file,
            // and showMessage chooses whether it is displayed.
            DSUtilLog("DS Error [ 104," + error.StackTrace.Substring(error.StackTrace.LastIndexOf(' ')) + "]" + error.Message + "\n" + error.Source + "\n" + error.StackTrace,
                      "_",
                      DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, showMessage);
        }

        /// <summary>
        /// Write log function
        /// </summary>
        /// <param name="DSUL_MSN">DS message (Normal Expectation of processing)</param>
        /// <param name="DSUL_MSN2">DS message, Sys.message, StackStrace detail (Processing status not expected)</param>
        /// <param name="DSUL_MSNTitle">Message title (MessageBox -> msg title)</param>
        /// <param name="DSUL_Type">1-MessageBox Error;2-MessageBox Information</param>
        /// <param name="DSUL_WDatabase">Content gravation on Database, Ds_Log table</param>
        /// <param name="DSUL_Write">Forcible content gravation on file</param>
        /// <param name="DSUL_DisplayMessage">Display message</param>
        /// <param name="DSUL_Debug">** Include debug</param>
        public static void DSUtilLog(string DSUL_MSN, string DSUL_MSN2 = "_", string DSUL_MSNTitle = DSConstantArea.ETLExecutableName, int DSUL_Type = 39, bool DSUL_WDatabase = true, bool DSUL_Debug = false, bool DSUL_Write = false, bool DSUL_DisplayMessage = false, int TimeAutoClose = 0, int Control = 0)
        {
            // Re-entry guard: a call made while a log call is already running is queued with all
            // its arguments instead of running nested. Otherwise DSUtilLogRun does the work at
            // once.
            if (IsInDSUtilLog)
            {
                _logQueue.Enqueue(new DSLogObject
                {
                    DSUL_MSN = DSUL_MSN,
                    DSUL_MSN2 = DSUL_MSN2,
                    DSUL_MSNTitle = DSUL_MSNTitle,
                    DSUL_Type = DSUL_Type,
                    DSUL_WDatabase = DSUL_WDatabase,
                    DSUL_Debug = DSUL_Debug,
                    DSUL_Write = DSUL_Write,
                    DSUL_DisplayMessage = DSUL_DisplayMessage,
                    TimeAutoClose = TimeAutoClose,
                    Control = Control
                });
            }
            else
                DSUtilLogRun(DSUL_MSN, DSUL_MSN2, DSUL_MSNTitle, DSUL_Type, DSUL_WDatabase, DSUL_Debug, DSUL_Write, DSUL_DisplayMessage, TimeAutoClose, Control);
        }

        // carried from Default_sos.cs (left out of the build)
        /// <summary>
        /// Refresh API code is checking for possible active Refresh
        /// RefreshRunID will be set, when active.
        /// </summary>
        public static void CheckAllowed_access(int Statement_Key = 0, string CAATableName = "", string TablesAssociates = "")
        {
            // Waits until this process holds the row lock on a statement and any associated
            // statements, then releases stale locks held by others. The lock is kept in the
            // Statement columns LastRefreshBg, RefreshRunID, ProcessRunID, AgentDevice_Key and
            // Lock_PID. Nothing happens when Statement_Key is 0 or less.
            string SQLCommand = "";
            string ObjectStatsFilter = "";
            // The previous instance run id is sent both trimmed, for the ObjectStats filter, and
            // as-is, as the RefreshRunID written when a lock is taken.
            SqlParameter[] parameters = { new SqlParameter("@RefreshRunID", SqlDbType.VarChar) { Value = DSInstanceControl.RunIDInstance_Old.Trim() },
                                          new SqlParameter("@FRefreshRunID", SqlDbType.VarChar) { Value = DSInstanceControl.RunIDInstance_Old } };
            if (Statement_Key > 0 )
            {
                DatabaseObjects.LoadControl.RefreshControl.LockStatement_Key = Statement_Key;
                // CR and LF are replaced so the table name can sit inside a "--" SQL comment
                // without ending it and turning the rest of the name into SQL.
                string SafeTableName = (CAATableName ?? "").Replace("\r", " ").Replace("\n", " ");
                string SQLCommand1 = $"Statement_Key <> {Statement_Key} ";
                string SQLCommand2 = $"Statement_Key = {Statement_Key} ";
                if (!string.IsNullOrEmpty(TablesAssociates))
                {
                    // The associated-table list keeps only digits, semicolons and commas before it
                    // is put into the SQL. For example, "12; 15,x7" becomes "12,15,7", giving
                    // "Statement_Key IN (5,12,15,7)" for statement 5 and "NOT IN" for the release
                    // step.
                    string AssociatesList = string.Join(",", Regex.Replace(TablesAssociates, "[^0-9;,]", "").Replace(";", ",").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    if (AssociatesList.Length > 0)
                    {
                        SQLCommand1 = $"Statement_Key NOT IN ({Statement_Key},{AssociatesList}) ";
                        SQLCommand2 = $"Statement_Key IN ({Statement_Key},{AssociatesList}) ";
                    }
                }

                bool SomethingStrange = true;
                bool FirstPass = false;
                bool showlog = true;
                string whoIs = "";
                // Each wait is 50 ms shorter than the last and starts over at the default once it
                // would drop below 100. With a default of 500, the waits are 500, 450, down to
                // 100, then 500 again.
                int TimeThreadSleep = DSConstantArea.DefaultTimeThreadSleep;
                while (SomethingStrange)
                {
                    SQLCommand = $@"-- Table {SafeTableName} Locked  
                        Declare @RightNow DATETIME = GETDATE();
                        BEGIN TRANSACTION;";

                    if (!string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active) && Statement_Key == 0)
                    {
                        SQLCommand += $@"
                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [LastRefreshBg] = @RightNow, [ReturnCode] = {1} , [Comment] = null
                             From [AgentProtocol] WHERE {(DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey > 0 ? $" [AgentProtocol_Key] = {DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey}" : "Entity_Key = " + vEntity_Key + @" and End_This_PID is null 
                            " + (string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active) ? "" : "and Job_Key = " + DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active))}";
                    }
                    // For statement objects with a positive id, the ObjectStats row is marked as
                    // preparing. It is found by its own key when the statement has one, and
                    // otherwise by run id, object id and type, with lookup errors ignored.
                    if (DatabaseObjects.LoadControl.RefreshControl.ObjectType == 1 && DatabaseObjects.LoadControl.RefreshControl.ObjectId is int ObjectId && ObjectId > 0)
                    {
                        ObjectStatsFilter = $@"Trim(RefreshRunID) = @RefreshRunID  And 
                            [ObjectID] = {DatabaseObjects.LoadControl.RefreshControl.ObjectId} And 
                            [ObjectType] = {DatabaseObjects.LoadControl.RefreshControl.ObjectType}";
                        try
                        {
                            if (dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].ObjectStats_Key > 0)
                            {
                                ObjectStatsFilter = $"[zLog_ObjectStats_Key] = {dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].ObjectStats_Key}";
                            }
                        }
                        catch {}

                        // Step is raised to at least 2, and timestamps are filled only where
                        // empty. When Step is above 3, the object name gets the "Awaiting access
                        // release" suffix. Only open rows (Status below 2) of this device are
                        // touched.
                        SQLCommand += $@"
                       -- DSSocket.Update ObjectStats Step({SafeTableName}) 
                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                SET [Step] = CASE WHEN COALESCE([Step],0) > 2
                                                THEN COALESCE([Step],0) 
                                                Else 2
                                                End , 
                                                [ObjectName] = CASE WHEN COALESCE([Step],0) > 3
                                                THEN {(dicStatement.ContainsKey(ObjectId) ? $"'{DSQuotMarks(dicStatement[ObjectId].vStatement_Name_Statement.Trim())}, Awaiting access release...'" : "[ObjectName]")} 
                                                Else [ObjectName]
                                                End , 
                                                [DTSPrepare] = COALESCE([DTSPrepare],@RightNow) ,
                                                [DTBegin] = COALESCE([DTBegin],@RightNow) ,
                                                [UpdatedAt] = COALESCE([UpdatedAt],@RightNow), 
                                                Status = 1
                                 From [zLog_ObjectStats]  WHERE {ObjectStatsFilter} and Status < 2 and [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey} ;";
                    }
                    // Three cases in one transaction. If this PID and run already hold the lock,
                    // LastRefreshBg is refreshed as a heartbeat. If the row is unowned, this
                    // process claims it. If the holder's LastRefreshBg is older than
                    // ShortCommandTimeout seconds, the lock is taken over. For example, with a
                    // 30-second timeout, a heartbeat 45 seconds old lets this process take the
                    // lock. The final SELECT returns 1 only if this process now holds it.
                    SQLCommand += $@"
                        
                       -- Table {SafeTableName} Locked 

                         IF EXISTS( SELECT top(1) 1  FROM [Statement] WITH (NOLOCK)  WHERE {SQLCommand2} AND Lock_PID = {DSConstantArea.EnvrmProcessID} AND ProcessRunID = {DSInstanceControl.DSProcessRunID} ) 
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Just Pinging
                                SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                    THEN @RightNow ELSE LastRefreshBg end
                                    From [Statement]  WHERE {SQLCommand2};
                        Else
                         IF EXISTS( SELECT top(1)  1  FROM [Statement] WITH (NOLOCK)  WHERE {SQLCommand2} AND (ProcessRunID IS NULL OR LastRefreshBg IS NULL))
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Activating the Lock (object available)
                                SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                                THEN @RightNow ELSE COALESCE([LastRefreshBg],@RightNow) end, 
                                    RefreshRunID = CASE WHEN ProcessRunID IS NULL
                                                THEN @FRefreshRunID ELSE RefreshRunID end, 
                                    ProcessRunID = CASE WHEN ProcessRunID IS NULL or LastRefreshBg IS NULL
                                                THEN {DSInstanceControl.DSProcessRunID} ELSE ProcessRunID end ,
                                    AgentDevice_Key = CASE WHEN ProcessRunID IS NULL
                                                THEN {DSConstantArea.EnvrmDeviceKey} ELSE AgentDevice_Key end ,
                                    Lock_PID = CASE WHEN ProcessRunID IS NULL
                                                THEN {DSConstantArea.EnvrmProcessID} ELSE Lock_PID end 
                            From [Statement] WHERE {SQLCommand2}
                        Else
                         IF EXISTS( SELECT 1  FROM [Statement] WITH (NOLOCK) WHERE {SQLCommand2} AND [LastRefreshBg] is not null 
                                    AND DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate()) 
                             UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Stealing for Yourself (obsolete use)
                                    SET [LastRefreshBg] = @RightNow , RefreshRunID = @FRefreshRunID , ProcessRunID = {DSInstanceControl.DSProcessRunID} ,
                                            AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey} , Lock_PID = {DSConstantArea.EnvrmProcessID} 
                                       from [Statement] WHERE {SQLCommand2} AND
                                            [LastRefreshBg] is not null AND 
                                            DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate();
                        COMMIT TRANSACTION;

                        -- Use a CASE expression to directly return locked/unlocked status

                        SELECT CASE 
                                 WHEN EXISTS(
                                       SELECT 1  FROM [Statement] WITH (NOLOCK) 
                                            WHERE {SQLCommand2}
                                                AND Lock_PID = {DSConstantArea.EnvrmProcessID} AND ProcessRunID = {DSInstanceControl.DSProcessRunID} 
                                       )
                                   THEN 1 -- Locked
                                 ELSE 0  -- Unlocked
                               END AS LockStatus;";

                    // A result of 0 means another process holds the lock, so the loop waits and
                    // tries again.
                    SomethingStrange = (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(SQLCommand, parameters) == 0);
                    if (SomethingStrange)
                    {
                        DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvCpLine = $"         {CAATableName} - Another ETL+ is loading this table. Waiting for table release...";
                        // "Access Denied" is logged only on the first failed attempt. showlog
                        // staying false afterwards also triggers the "Access Granted" line once
                        // the wait ends.
                        if (showlog)
                        {
                            DSUtilLog($"          Access Denied {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.RunIDInstance_Old.Trim()}{(string.IsNullOrEmpty(whoIs) ? "" : ", Another service in '" + whoIs.Trim().Replace("JOB # 0", "UI") + "'")}", "_", gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false);
                        }
                        showlog = false;
                        Thread.Sleep(TimeThreadSleep); // give try the table for release...
                        DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvCpLine = $"         {CAATableName} - Checking table release...";
                        TimeThreadSleep -= 50;
                        if (TimeThreadSleep < 100)
                        {
                            TimeThreadSleep = DSConstantArea.DefaultTimeThreadSleep;
                        }

                        // Looks up the current holder's user and job through zLog_ETL, for the log
                        // text. Job 0 is shown as "UI".
                        SQLCommand = $@"
                                    SELECT TOP 1
                                            [DeviceUserName] + ', JOB # ' + CAST(COALESCE([Job_Key], 0) AS NVARCHAR(30))
                                    FROM Statement WITH (NOLOCK) 
                                    INNER JOIN zLog_ETL WITH (NOLOCK) 
                                        ON Statement.Entity_Key = zLog_ETL.Entity_Key
                                        AND Statement.RefreshRunID = zLog_ETL.RefreshRunID
                                    WHERE Statement.{SQLCommand2}
                                        AND Statement.RefreshRunID IS NOT NULL
                                    ORDER BY 1 DESC";
                        whoIs = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(SQLCommand);
                        if (FirstPass)
                        {
                            FirstPass = false;
                            DSUtilLog($"          *Load marker, (Sleep) {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.RunIDInstance_Old.Trim()}{(string.IsNullOrEmpty(whoIs) ? "" : ", Another service in '" + whoIs.Trim().Replace("JOB # 0", "UI") + "'")}", "_", gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false);
                        }

                        // When no holder can be found through zLog_ETL, the wait ends without
                        // another lock attempt.
                        if (string.IsNullOrEmpty(whoIs))
                        {
                            SomethingStrange = false;
                        }
                    }

                    // A metadata connection failure ends the method at once, with no release step
                    // and no ping.
                    if (DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure) { return; }
                }
                if (!showlog)
                {// Loging when Access is Denied
                    DSUtilLog($"          Access Granted {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.RunIDInstance_Old.Trim()}{(string.IsNullOrEmpty(whoIs) ? "" : ", Another service in '" + whoIs.Trim().Replace("JOB # 0", "UI") + "'")}", "_", gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false);
                }
                // A normal loop exit leaves SomethingStrange false, so the ping timer is started
                // when a job key is active.
                if (SomethingStrange || !string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active))
                {
                    DSTimers.LoadPingTableON();
                }

                try
                {
                    // Clears locks on other statements of the entity, excluding this statement and
                    // its associates, whose heartbeat is older than ShortCommandTimeout seconds.
                    // When an ObjectStats filter was built, the object name is also reset to the
                    // plain statement name. Any failure here, including a missing dicStatement
                    // entry or a null entity key, is swallowed.
                    SQLCommand = $@"
                                -- Table {SafeTableName}, releasing other tables (Timeout)... 
                                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)
                                    SET [LastRefreshBg] = null, RefreshRunID = null ,
                                        ProcessRunID = null,AgentDevice_Key = null,Lock_PID = null 
                                        from [Statement]  
                                            WHERE Entity_Key = {vEntity_Key.Trim()} AND [LastRefreshBg] is not null AND 
                                            DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate() AND
                                            {SQLCommand1};
                                    {(string.IsNullOrEmpty(ObjectStatsFilter) ? "" : $@"
                                -- DSSocket.Update ObjectStats Step({SafeTableName}) 
                                UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                    SET [ObjectName] = 
                                                '{DSQuotMarks(dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].vStatement_Name_Statement.Trim())}' 
                                    From [zLog_ObjectStats]  WHERE {ObjectStatsFilter} and Status < 2 and [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey};")}
                                ";

                    _ = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(SQLCommand, paramCollection: parameters);
                }
                catch { }
            }
        }
    }
}
