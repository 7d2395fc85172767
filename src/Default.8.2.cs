/*
 * Runs shared housekeeping for a job-running application: reading enabled jobs from the metadata
 * database, creating desktop shortcuts and Windows scheduled tasks for them, the license
 * acceptance step, and the on-demand refresh cycle. The job data is read once into parallel lists,
 * and those lists then drive two separate loops, one for shortcuts and one for SchTasks.exe calls.
 * The refresh entry points share one order: ROnDemandBegin validates the warehouse connection and
 * loads the job, the refresh runs, and then ROnDemandEnd removes temporary files and logs the end.
 * These methods read and write static state declared elsewhere in the class, such as the entity
 * key, the selected job key and the warehouse connection settings.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Net.Http;
using System.Globalization;
using System.Threading.Tasks;
using ds.tools.lib;
using System.Timers;
using System.ServiceProcess;
using System.Text;
using System.Collections;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using System.Linq;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Returns a runtime version string only when debug logging is on, and an empty string
        /// otherwise. It starts from Environment.Version and, when the core library assembly (the
        /// one defining object) carries an AssemblyFileVersionAttribute, returns that file version
        /// instead.
        /// </summary>
        public static string GetRunningFrameworkVersion()
        {
            if (DSLog.bDebug_on)
            {
                string frameworkVersion = Environment.Version.ToString();
                // typeof(object) resolves to the core runtime library, so its file version
                // reflects the runtime that is actually loaded, not this application's own
                // assembly.
                Assembly assembly = typeof(object).GetTypeInfo().Assembly;
                if(assembly != null)
                {
                    AssemblyFileVersionAttribute version = assembly.GetCustomAttribute(typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
                    if (version != null)
                    {
                        frameworkVersion = version.Version;
                    }
                }
                return frameworkVersion;
            }
            return "";
        }

        /// <summary>
        /// Reads the entity's enabled jobs, then optionally writes a .lnk shortcut per job
        /// (DSCShortcut) and optionally registers a Windows scheduled task per job through
        /// SchTasks.exe (DSCWTSchedule). It returns the accumulated success or failure text from
        /// the task queries, which is empty when scheduling is off or nothing was queried. A
        /// non-empty Job_Key restricts the work to that one job. Supplied scheduler credentials are
        /// stored afterwards when they differ from the saved ones.
        /// </summary>
        public static string DSCreateMShortcut(bool DSCWTSchedule, bool DSCShortcut, string MkBtchSchAsUser, string MkBtchSchAsPasw, string Job_Key)
        {
            // Collects one block of text per scheduled job and is returned to the caller; only the
            // scheduling loop appends to it.
            string Comp_Msg = string.Empty;
            // The following ArrayLists are parallel: index i in every list describes the same
            // database row, so they must all be filled in the same order and never reordered
            // separately.
            ArrayList vDSC_Job_Name = new ArrayList();
            ArrayList vDSC_Job_Enabled = new ArrayList();
            ArrayList vDSC_Job_Type = new ArrayList();
            ArrayList vDSC_Job_Frq_Type = new ArrayList();
            ArrayList vDSC_Job_Frq_Bgd = new ArrayList();
            ArrayList vDSC_Job_Frq_Bgt = new ArrayList();
            ArrayList vDSC_Job_Frq_Int = new ArrayList();
            ArrayList vDSC_Job_Frq_Repeat_Every = new ArrayList();
            ArrayList vDSC_Job_Frq_MD = new ArrayList();
            ArrayList vDSC_Job_Frq_W = new ArrayList();
            ArrayList vDSC_Job_Frq_M = new ArrayList();
            ArrayList vDSC_Job_Frq_D = new ArrayList();
            ArrayList vDSC_Job_Frq_MDays = new ArrayList();
            ArrayList vDSC_JobKey = new ArrayList();
            ArrayList vDSC_JobFrqRecurEvry = new ArrayList();
            ArrayList vDSC_JobFrqDuration = new ArrayList();
            ArrayList vDSC_JobFrqStopRun = new ArrayList();

            try
            {
                // A single connection serves the whole method; the read and both loops run inside
                // this using block.
                using (SqlConnection vConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        // A failed open is logged only on the first failure while
                        // ConnectionFailure is false, so repeated calls do not flood the log. The
                        // method then carries on, and the query below throws on the closed
                        // connection, which ends up in the outer catch.
                        vConn.Open();
                        MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }
                    catch (Exception ex)
                    {
                        if (MainConnector.MetaDataSystem.ConnectionFailure == false)
                        {
                            DSUtilLog("[DS ERROR: N400K]" + MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                            MainConnector.MetaDataSystem.ConnectionFailure = true;
                        }
                    }

                    // Only active (Status 0) and enabled rows for the current entity are read. The
                    // Job_Key filter is added only when a key was passed, and when shortcuts are
                    // not requested, rows with DS_Agent set are excluded. COALESCE turns null
                    // recur, duration and stop values into 0, so the later int.Parse calls get a
                    // number.
                    using (SqlCommand vCmd = new SqlCommand("", vConn) { CommandTimeout = 0, CommandText = "Select" +
                                        "[Name_Job],[Enabled],[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],Job_Key,COALESCE([Frequency_Recur_Every],0),COALESCE([Frequency_Duration],0),COALESCE([Frequency_Stop_Running],0) FROM [Job] where Entity_Key = @Entity_Key and Status = 0 and [Enabled] = 1 " + (String.IsNullOrEmpty(Job_Key) ? "" : "and [Job_Key] = @Job_Key ") + (DSCShortcut ? "" : "and [DS_Agent] = 0") + " ORDER BY Entity_Key,Job_Key" })
                    {
                        // The entity key comes from class state, not from a parameter, so it must
                        // be set before this method is called.
                        vCmd.Parameters.AddWithValue("@Entity_Key", vEntity_Key.ToString());
                        if (!String.IsNullOrEmpty(Job_Key))
                            vCmd.Parameters.AddWithValue("@Job_Key", Job_Key);
                        using (SqlDataReader vDR = vCmd.ExecuteReader())
                        {
                            while (vDR.Read())
                            {
                                vDSC_Job_Name.Add(vDR.GetValue(0).ToString().Trim());
                                // Enabled and Repeat_Every are parsed to int right away, so a
                                // non-numeric value throws here, stops the read and lands in the
                                // outer catch.
                                vDSC_Job_Enabled.Add(int.Parse(vDR.GetValue(1).ToString().Trim()));
                                vDSC_Job_Type.Add(vDR.GetValue(2).ToString().Trim());
                                vDSC_Job_Frq_Type.Add(vDR.GetValue(3).ToString().Trim());

                                vDSC_Job_Frq_Bgd.Add(vDR.GetValue(4).ToString().Trim());
                                vDSC_Job_Frq_Bgt.Add(vDR.GetValue(5).ToString().Trim());
                                vDSC_Job_Frq_Int.Add(vDR.GetValue(6).ToString().Trim());
                                vDSC_Job_Frq_Repeat_Every.Add(int.Parse(vDR.GetValue(7).ToString().Trim()));
                                // Column 8 is split in two: its first character goes into one list
                                // and the rest of the text into another. For example, a value
                                // "X12" yields "X" and "12". An empty value makes Substring(0, 1)
                                // throw.
                                vDSC_Job_Frq_MD.Add(vDR.GetValue(8).ToString().Trim().Substring(0, 1));
                                vDSC_Job_Frq_MDays.Add(vDR.GetValue(8).ToString().Trim().Substring(1));
                                vDSC_Job_Frq_W.Add(vDR.GetValue(9).ToString().Trim());
                                vDSC_Job_Frq_M.Add(vDR.GetValue(10).ToString().Trim());
                                vDSC_Job_Frq_D.Add(vDR.GetValue(11).ToString().Trim());
                                vDSC_JobKey.Add(vDR.GetValue(12).ToString().Trim());
                                vDSC_JobFrqRecurEvry.Add(vDR.GetValue(13).ToString().Trim());
                                vDSC_JobFrqDuration.Add(vDR.GetValue(14).ToString().Trim());
                                vDSC_JobFrqStopRun.Add(vDR.GetValue(15).ToString().Trim());
                            }
                        }
                    }

                    if(DSCShortcut)
                    {
                        // Each job gets its own try, so a failure on one shortcut is logged and
                        // the loop moves on to the next job.
                        for (int i = 0; i < vDSC_Job_Name.Count; i++)
                        {
                            try
                            {
                                string  vFileDir = PathDirectoryWork;

                                string vShortcutAddress = string.Empty;
                                string vShortcutAddress_clea = string.Empty;
                                // Rows with a blank job name get no shortcut.
                                if (vDSC_Job_Name[i].ToString().Trim() != "")
                                {
                                    // The shortcut is first saved under a key-based name,
                                    // "Batch_<key>.lnk", and then renamed to "<job name>.lnk".
                                    // Both are deleted first so a fresh shortcut replaces any old
                                    // one.
                                    vShortcutAddress = vFileDir + "\\" + "Batch_" + vDSC_JobKey[i].ToString().Trim() + ".lnk";
                                    vShortcutAddress_clea = vFileDir + "\\" + vDSC_Job_Name[i].ToString().Trim() + ".lnk";
                                    try
                                    {
                                        SafeFileDelete(vShortcutAddress);
                                        SafeFileDelete(vShortcutAddress_clea);
                                    }
                                    catch (Exception) { }
                                    // If either old file could not be deleted (delete errors are
                                    // swallowed just above), creation is skipped for this job.
                                    if (File.Exists(vShortcutAddress) == false && File.Exists(vShortcutAddress_clea) == false)
                                    {
                                        IWshRuntimeLibrary.WshShell vWshShell = new IWshRuntimeLibrary.WshShell();
                                        IWshRuntimeLibrary.IWshShortcut vShortcut = vWshShell.CreateShortcut(vShortcutAddress) as IWshRuntimeLibrary.IWshShortcut;
                                        // The shortcut passes the selected entity id with -e and
                                        // the job key with -j. It adds -async with the default
                                        // thread limit when async mode is on, and -d when debug
                                        // logging is on.
                                        vShortcut.Arguments = "-e " + DSSecurity.User_Select_Entity_Id.ToString().Trim() + " -j " + vDSC_JobKey[i].ToString().Trim() + " "
                                            + (DSConstantArea.bAsyncMode ? String.Format(" -async {0}", DSConstantArea.DefaultAsyncThreadLimit) : "")
                                            + "  " + (DSLog.bDebug_on ? " -d " : "");
                                        // The shortcut targets this same executable, with the work
                                        // directory as its working folder.
                                        vShortcut.TargetPath = Application.ExecutablePath;
                                        vShortcut.WindowStyle = 1;
                                        vShortcut.Description = vDSC_Job_Name[i].ToString().Trim();

                                        vShortcut.WorkingDirectory = vFileDir;
                                        vShortcut.Save();
                                        // Flgschtasks is set to 1 after each saved shortcut.
                                        Flgschtasks = 1;
                                        DSUtilLog("   Create Shortcut - " + vDSC_Job_Name[i].ToString().Trim(), "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
                                    }
                                    // The rename happens only if no file with the job name exists
                                    // yet. If the key-based file was never created, File.Move
                                    // throws and the per-job catch logs it.
                                    if (File.Exists(vShortcutAddress_clea) == false)
                                    { File.Move(vShortcutAddress, vShortcutAddress_clea); }
                                }
                            }
                            catch (Exception ex) { DSUtilLog("Shortcut Creation Failed: " + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true); }
                        }
                    }


                        // Each job is scheduled with two SchTasks.exe runs, a /Delete for any task
                        // of the same name and then a /Create. A third /Query run reads back the
                        // result for the returned message.
                        if (DSCWTSchedule)
                    {
                        for (int i = 0; i < vDSC_Job_Name.Count; i++)
                        {
                            try
                            {
                                // Any leftover "_schtasks.bat" next to the executable is removed
                                // before each job; the finally below removes it again.
                                SafeFileDelete(Application.ExecutablePath.Replace(".exe", "_schtasks.bat"));
                                if (vDSC_Job_Name[i].ToString().Trim() != "")
                                {
                                    DSUtilLog("   WSTasks - " + vDSC_Job_Name[i].ToString().Trim(), "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
                                    try
                                    {
                                        string vSchAction = String.Empty;
                                        string vSchTime = String.Empty;
                                        /// take off seconds
                                        string vValidTime = vDSC_Job_Frq_Bgt[i].ToString().Trim().Substring(0, 5);
                                        // A stored time whose hour has one digit, such as
                                        // "9:30:00", gives a five-character prefix of "9:30:". The
                                        // trailing colon shows that seconds were reached, so it is
                                        // cut to "9:30". "14:05:00" simply gives "14:05".
                                        if (vValidTime.EndsWith(":"))
                                            vValidTime = vValidTime.Substring(0, 4);
                                        ///
                                        vSchTime = "/Create /SC ";

                                        // The interval code picks the /SC schedule type. T gives
                                        // Minute, H Hourly, D Daily, W Weekly and M Monthly, and
                                        // any other code falls back to Daily.
                                        switch (vDSC_Job_Frq_Int[i].ToString().Trim())
                                        {
                                            case "T":
                                                vSchTime += "Minute";
                                                break;
                                            case "H":
                                                vSchTime += "Hourly";
                                                break;
                                            case "D":
                                                vSchTime += "Daily";
                                                break;
                                            case "W":
                                                vSchTime += "Weekly";
                                                break;
                                            case "M":
                                                vSchTime += "Monthly";
                                                break;
                                            default:
                                                vSchTime += "Daily";
                                                break;
                                        }

                                        // /MO sets the modifier for the schedule type; for
                                        // example, Daily with a repeat of 3 means every third day.
                                        // A value of 0 leaves SchTasks to its default.
                                        if (int.Parse(vDSC_Job_Frq_Repeat_Every[i].ToString()) > 0)
                                        {
                                            vSchTime += " /MO " + vDSC_Job_Frq_Repeat_Every[i].ToString();
                                        }

                                        // Repetition is nested: /RI is added only when the recur
                                        // value is positive, /DU only when /RI was added, and /K
                                        // only when /DU was added.
                                        if (int.Parse(vDSC_JobFrqRecurEvry[i].ToString()) > 0)
                                        {
                                            vSchTime = vSchTime + " /RI " + vDSC_JobFrqRecurEvry[i].ToString();
                                            ///Duratioon
                                            if (int.Parse(vDSC_JobFrqDuration[i].ToString()) > 0)
                                            {
                                                // The duration in hours is written as HHHH:MM, so 12
                                                // becomes "0012:00" and 5 becomes "0005:00".
                                                vSchTime = vSchTime + " /DU " + int.Parse(vDSC_JobFrqDuration[i].ToString()).ToString("0000") + ":00";
                                                ///Stop Running
                                                if (int.Parse(vDSC_JobFrqStopRun[i].ToString()) > 0)
                                                { vSchTime += " /K "; }
                                                ///
                                            }
                                            ////
                                        }


                                        ///Delete
                                        vSchAction = "/Delete ";
                                        ///
                                        if (gAppFlagInstall_Config_Mode)
                                        {
                                            // In install-config mode the stored start is ignored:
                                            // the task starts today at the site-wide time, cut to
                                            // five characters. Only the first job is processed in
                                            // this mode (see the break at the end of the loop).
                                            vDSC_Job_Frq_Bgd[i] = DateTime.Now.ToString("yyyy-MM-dd");
                                            vDSC_Job_Frq_Bgt[i] = DS_Site_SchTskTime.ToString().Trim().Substring(0, 5); ;
                                        }
                                        else
                                        {
                                            // Outside install-config mode, an empty begin date or
                                            // one before now is moved to today, keeping the stored
                                            // time. The date is parsed with the current culture.
                                            if (String.IsNullOrEmpty(vDSC_Job_Frq_Bgd[i].ToString()) || DateTime.Parse(vDSC_Job_Frq_Bgd[i].ToString()) < DateTime.Now)
                                            {
                                                vDSC_Job_Frq_Bgd[i] = DateTime.Now.ToString("yyyy-MM-dd");
                                            }
                                        }
                                        // If today's date combined with the start time has already
                                        // passed, the start moves to tomorrow, so the first run is
                                        // not placed in the past. For example, a "9:30" start
                                        // checked at 10:00 moves to the next day.
                                        if (DateTime.Parse(vDSC_Job_Frq_Bgd[i].ToString() + " " + (vDSC_Job_Frq_Bgt[i].ToString().Trim().Substring(0, 5).EndsWith(":") ? vDSC_Job_Frq_Bgt[i].ToString().Trim().Substring(0, 4) : vDSC_Job_Frq_Bgt[i].ToString().Trim().Substring(0, 5))) < DateTime.Now)
                                        {
                                            vDSC_Job_Frq_Bgd[i] = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                                        }

                                        // /SD is written only when the start date is not today;
                                        // for today, SchTasks uses its own default date.
                                        if (vDSC_Job_Frq_Bgd[i].ToString().Trim() != DateTime.Now.ToString("yyyy-MM-dd").Trim())
                                        {
                                            // SchTasks expects the date in the machine's short
                                            // date order, so the stored yyyy-MM-dd text is
                                            // rearranged by the first letter of that pattern. Y
                                            // keeps yyyy-MM-dd, M gives MM/dd/yyyy from the
                                            // substrings at 5, 8 and 0, and D gives dd/MM/yyyy.
                                            // Any other pattern adds no /SD.
                                            switch (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToUpper().Substring(0, 1))
                                            {
                                                case "Y":
                                                    vSchTime = vSchTime + " /SD " + vDSC_Job_Frq_Bgd[i];
                                                    break;
                                                case "M":
                                                    vSchTime = vSchTime + " /SD " + vDSC_Job_Frq_Bgd[i].ToString().Trim().Substring(5, 2) + "/" + vDSC_Job_Frq_Bgd[i].ToString().Trim().Substring(8, 2) + "/" + vDSC_Job_Frq_Bgd[i].ToString().Trim().Substring(0, 4);
                                                    break;
                                                case "D":
                                                    vSchTime = vSchTime + " /SD " + vDSC_Job_Frq_Bgd[i].ToString().Trim().Substring(8, 2) + "/" + vDSC_Job_Frq_Bgd[i].ToString().Trim().Substring(5, 2) + "/" + vDSC_Job_Frq_Bgd[i].ToString().Trim().Substring(0, 4);
                                                    break;
                                                default:
                                                    break;

                                            }
                                        }
                                        // The start time uses the same colon trimming as above.
                                        // /TN names the task after the job, and /f overwrites an
                                        // existing task without prompting.
                                        vSchTime = vSchTime + " /ST " + (vDSC_Job_Frq_Bgt[i].ToString().Trim().Substring(0, 5).EndsWith(":") ? vDSC_Job_Frq_Bgt[i].ToString().Trim().Substring(0, 4) : vDSC_Job_Frq_Bgt[i].ToString().Trim().Substring(0, 5)) + "  /TN \"" + vDSC_Job_Name[i].ToString().Trim() + "\"  /f ";
                                        vSchAction = vSchAction + "  /TN \"" + vDSC_Job_Name[i].ToString().Trim() + "\"  /F ";
                                        // With a user given, the create command runs the task as
                                        // that account (/ru, /rp) and the delete command connects
                                        // with the same account (/U, /P).
                                        if (MkBtchSchAsUser.Trim() != "")
                                        {
                                            vSchTime = vSchTime + " /ru \"" + MkBtchSchAsUser + "\" /rp \"" + MkBtchSchAsPasw + "\" ";
                                            vSchAction = vSchAction + " /U \"" + MkBtchSchAsUser + "\" /P \"" + MkBtchSchAsPasw + "\" ";
                                        }
                                        // The task is registered to run with the highest
                                        // privileges available to its account.
                                        vSchTime += " /rl HIGHEST";
                                        // /TR runs this executable with three quoted arguments:
                                        // the entity id, a literal "0" and the job key. The
                                        // backslash-escaped quotes keep paths with spaces together
                                        // inside the outer quoted /TR value.
                                        vSchTime = vSchTime + " /TR \"\\\"" + Application.ExecutablePath.ToString() + "\\\" \\\"\"" + vEntity_EntityID.ToString().Trim() + "\\\"\" \\\"\"0\\\"\" \\\"\"" + vDSC_JobKey[i].ToString().Trim() + "\\\"\"";

                                        try
                                        {
                                            string Prt_log = string.Empty;
                                            try
                                            {
                                                // The delete runs first and waits for exit. Its
                                                // errors are only logged, so a missing task or a
                                                // failed delete does not stop creation.
                                                ProcessStartInfo psisd = new ProcessStartInfo
                                                {
                                                    UseShellExecute = false,
                                                    WindowStyle = ProcessWindowStyle.Hidden,
                                                    FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\SchTasks.exe",
                                                    Arguments = vSchAction,
                                                    CreateNoWindow = true,
                                                    Verb = "runas"
                                                };
                                                // The command line is kept for logging with the user
                                                // name and password replaced by asterisks. It is
                                                // written to the log just before the create runs.
                                                Prt_log = psisd.FileName + " " + psisd.Arguments;
                                                if (!string.IsNullOrEmpty(MkBtchSchAsPasw) && !string.IsNullOrEmpty(MkBtchSchAsUser))
                                                {
                                                    Prt_log = Prt_log.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                                                }
                                                using (Process exeProcess = Process.Start(psisd))
                                                {
                                                    exeProcess.WaitForExit();
                                                    exeProcess.Close();
                                                }

                                            }
                                            catch (Exception exr)
                                            {
                                                DSUtilLog(exr.Message, GetExceptionInformation(exr), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                            }

                                            ProcessStartInfo psi = new ProcessStartInfo
                                            {
                                                UseShellExecute = false,
                                                WindowStyle = ProcessWindowStyle.Hidden,
                                                FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\SchTasks.exe",
                                                Arguments = vSchTime,
                                                CreateNoWindow = true,
                                                Verb = "runas"
                                            };
                                            // This logs the masked delete command saved above;
                                            // Prt_log is then reused for the masked create
                                            // command.
                                            DSUtilLog(Prt_log, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, false, false);
                                            Prt_log = psi.FileName + " " + psi.Arguments;
                                            if (!string.IsNullOrEmpty(MkBtchSchAsPasw) && !string.IsNullOrEmpty(MkBtchSchAsUser))
                                            {
                                                Prt_log = Prt_log.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                                            }
                                            DSUtilLog(Prt_log, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, false, false);
                                            // The create must finish before the query, or the
                                            // query could miss the new task.
                                            using (Process exeProcess = Process.Start(psi))
                                            {
                                                exeProcess.WaitForExit();
                                                exeProcess.Close();
                                            }
                                            // The same start info is reused for the /Query run,
                                            // now with output and error redirected as UTF-8 so the
                                            // list-format details can be read back.
                                            psi.UseShellExecute = false;
                                            psi.RedirectStandardError = true;
                                            psi.StandardErrorEncoding = System.Text.Encoding.UTF8;
                                            psi.RedirectStandardOutput = true;
                                            psi.StandardOutputEncoding = System.Text.Encoding.UTF8;
                                            psi.RedirectStandardInput = true;
                                            psi.Arguments = "/Query /TN \"" + vDSC_Job_Name[i].ToString().Trim() + "\" /FO list ";

                                            using (Process process = Process.Start(psi))
                                            {

                                                using (StreamReader reader = process.StandardOutput)
                                                {

                                                    /// Start Message confirmation
                                                    string result = reader.ReadToEnd();
                                                    string serr = process.StandardOutput.ReadToEnd();
                                                    string errorResult = process.StandardError.ReadToEnd();
                                                    // When the output contains the line separator, the
                                                    // text is cut at the first separator found from
                                                    // index 2 onward, and two more characters are
                                                    // skipped. This drops the leading line or lines
                                                    // before the task fields.
                                                    if (result.Contains(DSConstantArea.gAppCstLineSkip))
                                                    {
                                                        result = result.Substring(result.IndexOf(DSConstantArea.gAppCstLineSkip, 2) + 2);
                                                    }
                                                    // Runs of spaces after a colon shrink to one. For
                                                    // example, "Status:    Ready" becomes "Status:
                                                    // Ready" after repeated passes.
                                                    while (result.Contains(":  "))
                                                    {
                                                        result = result.Replace(":  ", ": ");
                                                    }
                                                    // An empty query result means the task was not
                                                    // found, so a failure block is appended to the
                                                    // result together with the captured standard error
                                                    // text. Otherwise a success block is appended with
                                                    // the query details, with six-space runs removed.
                                                    if (result.Trim() == "")
                                                    {
                                                        Comp_Msg += "Schedule Creation failed. Run ETL+ \"As Admin\" and repeat this step." + DSConstantArea.gAppCstLineSkip + vDSC_Job_Name[i].ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Details: " + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + errorResult + DSConstantArea.gAppCstLineSkip;
                                                    
                                                    }
                                                    else
                                                    {
                                                        Comp_Msg += "Task Scheduled successfully!" + DSConstantArea.gAppCstLineSkip + vDSC_Job_Name[i].ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Details: " + DSConstantArea.gAppCstLineSkip + result.Replace("      ", "") + DSConstantArea.gAppCstLineSkip;
                                                 
                                                    }
                                                }


                                                ///End Message confirmation
                                                process.WaitForExit();
                                                process.Close();
                                            }
                                        }
                                        catch (Exception vExSch)
                                        {
                                            // Two log entries are written: the first carries the
                                            // exception message under the debug flag, the second
                                            // is the short notice for the user. The break then
                                            // stops scheduling for all remaining jobs.
                                            DSUtilLog("Schedule creation failed. Run ETL+ \"As Admin\" and repeat this step. - " + vExSch.Message, GetExceptionInformation(vExSch), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false);
                                            DSUtilLog("Schedule creation failed. Run ETL+ \"As Admin\" and repeat this step.", GetExceptionInformation(vExSch), DSConstantArea.ETLExecutableName, 1, true, false, DSConstantArea.ComandLineAtive, true);
                                            break;
                                        }

                                    }
                                    catch (Exception vExStd)
                                    {
                                        DSUtilLog("Task Scheduler failed to start: " + DSConstantArea.gAppCstLineSkip + vExStd.Message, GetExceptionInformation(vExStd), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                    }
                                    finally
                                    {
                                        // The finally removes the batch file whether scheduling
                                        // succeeded or not.
                                        if (File.Exists(Application.ExecutablePath.Replace(".exe", "_schtasks.bat")) == true)
                                        { File.Delete(Application.ExecutablePath.Replace(".exe", "_schtasks.bat")); }
                                    }
                                }
                            }
                            catch (Exception ex) { DSUtilLog("Task Scheduler failed to start: " + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true); }
                            // In install-config mode the loop ends after its first pass, so only
                            // the first job row is scheduled.
                            if (gAppFlagInstall_Config_Mode)
                            { break; }
                        }
                    }
                }
            }
            catch (Exception ex) { DSUtilLog("[DS ERROR: 0400L] - " + ex.Message, "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true); }
            // This runs even when scheduling failed. Supplied credentials are saved only if the
            // user or password differs, after trimming, from the stored values, which avoids a
            // save when they match.
            if (!string.IsNullOrEmpty(MkBtchSchAsUser))
            {
                if (DSSecurity.WTS_User.Trim() != MkBtchSchAsUser.Trim() || DSSecurity.WTS_Password.Trim() != MkBtchSchAsPasw.Trim())
                {
                    DSSecurity.WTS_User = MkBtchSchAsUser;
                    DSSecurity.WTS_Password = MkBtchSchAsPasw;
                    DSCParameters.SaveParameters();
                }
            }
            return Comp_Msg;
        }

        /// <summary>
        /// Runs the first-use license step only while the stored agreement setting is empty: it
        /// downloads the license, creates the agreement, and shows the license dialog unless in
        /// install-config mode. Any exception is logged with a notice about local access for the
        /// current device user.
        /// </summary>
        public static void DSLicenseandAgree()
        {
            try
            {
                if (String.IsNullOrEmpty(Properties.Settings.Default.txDoc_IAgree))
                {
                    Download_LICENSE();
                    Create_AGREEMENT();
                    // The four cached agreement and about files are deleted only when the about
                    // text setting is already filled.
                    if (!(String.IsNullOrEmpty(Properties.Settings.Default.txDoc_About)))
                    {
                        SafeFileDelete(FileTCIAgree);
                        SafeFileDelete(FileTClAbout);
                        SafeFileDelete(FileCliAbout);
                        SafeFileDelete(FileClIAgree);
                    }
                    if (!gAppFlagInstall_Config_Mode)
                    {
                        DSLicense vDSLicense = new DSLicense();
                        vDSLicense.ShowDialog();
                    }
                    // The selected entity key is cleared after the license step, so an entity has
                    // to be selected again.
                    DSSecurity.User_Select_Entity_Key = string.Empty;
                }
            }
            catch (Exception vex)
            {
                DSUtilLog("PelvoTor ETL+ requires local access. User " + gAppEnv_DeviceUserName + " is unavailable, please update. Contact support@vendor.example for assistance.", GetExceptionInformation(vex), "Login PelvoTor", 0, true, false, DSConstantArea.ComandLineAtive, true);
            }
        }
        /// <summary>
        /// Runs one synchronous refresh. ROnDemandEnd runs only when ROnDemandBegin returns true
        /// and RefreshProcess does not throw. A false from Begin is logged with the refresh
        /// control's command result.
        /// </summary>
        public static void RefreshOnDemand()
        {
            try
            {
                if (ROnDemandBegin())
                {
                    RefreshProcess();
                    ROnDemandEnd();
                }
                else
                {
                    DSUtilLog(String.Format("Refresh On Demand [General Job Initialization Failure  {0}]{1}{2}", DSToolkitBase.LineNumber() - 8, DSConstantArea.gAppCstLineSkip, LoadControl.RefreshControl.ComandResult), "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, DSConstantArea.IsActiveInterface);
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("Refresh On Demand [General Job Initialization Failure  " + (DSToolkitBase.LineNumber() - 7).ToString() + "]" + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, DSConstantArea.IsActiveInterface);
            }
        }

        /// <summary>
        /// Asynchronous counterpart of RefreshOnDemand. It swaps the shared cancelToken for a new
        /// source before each run, so a cancel from an earlier run does not carry over. The refresh
        /// runs on a new DSControlMetaData instance.
        /// </summary>
        public static async Task RefreshOnDemandAsync()
        {
            try
            {
                // The previous source is disposed before it is replaced; the field must already
                // hold a source, or Dispose throws and the catch logs a failure.
                cancelToken.Dispose();
                cancelToken = new System.Threading.CancellationTokenSource();
                if (ROnDemandBegin())
                {
                    DSControlMetaData vROnD = new DSControlMetaData();
                    await vROnD.AsyncRefreshProcess();
                    ROnDemandEnd();
                }
                else
                {
                    // Unlike the synchronous version, a false from Begin is logged only when a job
                    // key is active.
                    if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Job_Key_Active))
                    {
                        DSUtilLog(String.Format("Refresh On Demand [General Job Initialization Failure  {0}]{1}{2}", DSToolkitBase.LineNumber() - 7, DSConstantArea.gAppCstLineSkip, LoadControl.RefreshControl.ComandResult), "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, true, DSConstantArea.IsActiveInterface);
                    }
                }
            }
            catch (Exception ex)
            {
                DSUtilLog(String.Format("Refresh On Demand [General Job Initialization Failure {0}]", DSToolkitBase.LineNumber() - 6) + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, true, DSConstantArea.IsActiveInterface);
            }
        }

        /// <summary>
        /// Returns true only when the refresh can run. It requires command-line mode and a data
        /// warehouse connection string, calling ActivateDataWarehouse when the connection string or
        /// server name is missing. When a job key is active, it loads that job and requires either
        /// the key to survive or a schedule key list that is not empty.
        /// </summary>
        public static bool ROnDemandBegin()
        {
            DSUtilLog("Refresh On Demand [RL " + (DSToolkitBase.LineNumber() - 13).ToString() + "]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
            // Outside command-line mode the method fails right away, before any warehouse setup.
            if (!DSConstantArea.ComandLineAtive)
            {
                DSUtilLog("[DS ERROR: DW404," + (DSToolkitBase.LineNumber() - 9).ToString() + "] " + MainConnector.DataWarehouse.Message_Unable_Connect, DSDataWarehouse.ConnectionStrings, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return false; // critical error
            }
            /////////////////////////////

            if(String.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            { ActivateDataWarehouse(); }


            // Both checks can trigger activation, so ActivateDataWarehouse may run twice when the
            // first call leaves the server name empty.
            if(String.IsNullOrEmpty(DSDataWarehouse.ServerName))
            {ActivateDataWarehouse();}


            //////////////////////////
            if (String.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            {
                DSUtilLog("[DS ERROR: DW404," + (DSToolkitBase.LineNumber() - 10).ToString() + "] " + MainConnector.DataWarehouse.Message_Unable_Connect, DSDataWarehouse.ConnectionStrings, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return false; // critical error
            }

            if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Job_Key_Active))
            {
                // LoadJob may clear the active job key; the check below treats that as fatal only
                // when no schedule job keys are queued either.
                LoadJob();

                if (string.IsNullOrEmpty(LoadControl.RefreshControl.Job_Key_Active) && vRefreshSchedule_Job_Key.Count == 0)
                {
                    DSUtilLog("[DS ERROR: DW404," + (DSToolkitBase.LineNumber() - 13).ToString() + "] " + MainConnector.DataWarehouse.Message_Unable_Connect, DSDataWarehouse.ConnectionStrings, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    return false; // critical error
                }

            }

            // A final check after LoadJob. On failure it clears the statement environment and, for
            // an active job, asks the refresh control to set the job's next scheduled start before
            // reporting failure.
            if (String.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            {
                DSConstantArea.Statement_Environment = String.Empty;
                DSUtilLog("[DS ERROR: DW404," + (DSToolkitBase.LineNumber() - 7).ToString() + "] " + MainConnector.DataWarehouse.Message_Unable_Connect, DSDataWarehouse.ConnectionStrings, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Job_Key_Active))
                    LoadControl.RefreshControl.JobScheduleNextStart(vEntity_Key, LoadControl.RefreshControl.Job_Key_Active);
                return false; // critical error
            }
            return true;
        }
        /// <summary>
        /// True only for a rooted path with no ".." anywhere in the string. For example,
        /// "C:\\data\\x.txt" passes, "data\\x.txt" fails because it is relative, and "C:\\a\\..\\b"
        /// fails. A null path throws on Contains.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            return !path.Contains("..") && Path.IsPathRooted(path);
        }
        /// <summary>
        /// Ends a refresh by deleting the four temporary attachment, send-log and result files. A
        /// delete error is logged under the file-log debug flag and does not stop the closing "End"
        /// log entry.
        /// </summary>
        public static void ROnDemandEnd()
        {

            try
            {
                SafeFileDelete(FileNmAttSHT);
                SafeFileDelete(FileNmAttSCS);
                SafeFileDelete(FileNmSendLg);
                SafeFileDelete(FileNmResult);
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 31," + (DSToolkitBase.LineNumber() - 9).ToString() + "] - " + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.gAppFlagDebugFilelog_on, false, false);
            }
            DSUtilLog("End  [RL " + (DSToolkitBase.LineNumber() - 5).ToString() + "]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
        }

    }
}
