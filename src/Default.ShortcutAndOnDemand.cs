/*
 * Reads the current entity's enabled jobs from the metadata database, then writes a launcher
 * shortcut and/or a Windows Task Scheduler entry for each one. It also shows the license dialog on
 * first run and wraps an on-demand refresh between a start check and an end cleanup.
 * DSCreateMShortcut loads the job rows into parallel lists that share one row index, then walks
 * those lists once for shortcuts and once for SchTasks.exe calls, collecting a text report.
 * RefreshOnDemand and RefreshOnDemandAsync both call ROnDemandBegin first, and run the refresh and
 * ROnDemandEnd only when it returns true. The static state they share lives on Default,
 * DSSecurity, DSDataWarehouse and RefreshControl.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using IWshRuntimeLibrary;
using System;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using Google.Apis.Services;
using System.Text;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Returns the accumulated scheduling report, one block per job, or an empty string when
        /// scheduling is off or nothing was reached. When MkBtchSchAsUser is non-empty, the given
        /// credentials are written into DSSecurity and saved after all work finishes, even if
        /// errors occurred. An empty Job_Key handles every matching job of the entity. A non-empty
        /// Job_Key restricts the run to that one job.
        /// </summary>
        public static string DSCreateMShortcut(bool DSCWTSchedule, bool DSCShortcut, string MkBtchSchAsUser, string MkBtchSchAsPasw, string Job_Key)
        {
            string DSCreateMShortcut = string.Empty;
            // Each list below holds one column, and index i in every list belongs to the same job
            // row, in Entity_Key, Job_Key order. The date and time lists are later overwritten in
            // place per row.
            ArrayList Job_Name = new ArrayList();
            ArrayList Enabled = new ArrayList();
            ArrayList JobType = new ArrayList();
            ArrayList Frequency_Type = new ArrayList();
            ArrayList Frequency_BgDate = new ArrayList();
            ArrayList Frequency_BgTime = new ArrayList();
            ArrayList Frequency_Interval = new ArrayList();
            ArrayList Frequency_Repeat_Every = new ArrayList();
            ArrayList Frequency_Monthly_Day = new ArrayList();
            ArrayList Frequency_Weekly = new ArrayList();
            ArrayList Frequency_Monthly = new ArrayList();
            ArrayList Frequency_Daily = new ArrayList();
            ArrayList Frequency_Monthly_Day_Detail = new ArrayList();
            ArrayList DSJob_Key = new ArrayList();
            ArrayList Frequency_Recur_Every = new ArrayList();
            ArrayList Frequency_Duration = new ArrayList();
            ArrayList Frequency_Stop_Running = new ArrayList();

            // Errors not caught by the inner handlers land here and are logged. The report built
            // so far is still returned, and the credential save below still runs.
            try
            {
                // The connection stays open for the whole method, including shortcut and task
                // creation, and is disposed when the using block ends.
                using (SqlConnection DSCGetPattern = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    // A failed open is logged only when the failure flag was clear, so repeated
                    // failures are not logged again. Execution then continues, and ExecuteReader
                    // on the closed connection throws into the outer handler.
                    try
                    {
                        DSCGetPattern.Open();
                        MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }
                    catch (Exception erro)
                    {
                        if (!MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            DSUtilLog("[DS ERROR: N400K]" + EvveRo.Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + erro.Message, GetExceptionInformation(erro).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                            MainConnector.MetaDataSystem.ConnectionFailure = true;
                        }
                    }

                    // A CommandTimeout of 0 lets the query run without a time limit.
                    SqlCommand DSCmdGetPattern = new SqlCommand("", DSCGetPattern)
                    {
                        CommandTimeout = 0
                    };
                    // The filter keeps only rows for the entity with Status 0 and Enabled 1. The
                    // Job_Key clause is added only when a key was passed. When shortcuts are not
                    // requested, rows are limited to DS_Agent = 0. COALESCE turns null in the last
                    // three columns into 0 so the int.Parse calls in the scheduling loop do not
                    // fail on them.
                    DSCmdGetPattern.CommandText = "Select[Name_Job],[Enabled],[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],Job_Key,COALESCE([Frequency_Recur_Every],0),COALESCE([Frequency_Duration],0),COALESCE([Frequency_Stop_Running],0) FROM [Job] where Entity_Key =  @Entity_Key  and Status = 0 and [Enabled] = 1 " + (string.IsNullOrEmpty(Job_Key) ? "" : "and [Job_Key] = @Job_Key ") + (DSCShortcut ? "" : "and [DS_Agent] = 0") + " ORDER BY Entity_Key,Job_Key";
                    // Both values go through parameters; only the fixed optional clauses are
                    // concatenated into the SQL text.
                    DSCmdGetPattern.Parameters.AddWithValue("@Entity_Key", vEntity_Key.ToString());
                    if (!string.IsNullOrEmpty(Job_Key))
                    {
                        DSCmdGetPattern.Parameters.AddWithValue("@Job_Key", Job_Key);
                    }
                    SqlDataReader DSCDataReader = DSCmdGetPattern.ExecuteReader();

                    while (DSCDataReader.Read())
                    {
                        Job_Name.Add(DSCDataReader.GetValue(0).ToString().Trim());
                        // int.Parse throws on a non-numeric value, which ends reading and skips
                        // all later steps through the outer handler.
                        Enabled.Add(int.Parse(DSCDataReader.GetValue(1).ToString().Trim()));
                        JobType.Add(DSCDataReader.GetValue(2).ToString().Trim());
                        Frequency_Type.Add(DSCDataReader.GetValue(3).ToString().Trim());
                        Frequency_BgDate.Add(DSCDataReader.GetValue(4).ToString().Trim());
                        Frequency_BgTime.Add(DSCDataReader.GetValue(5).ToString().Trim());
                        Frequency_Interval.Add(DSCDataReader.GetValue(6).ToString().Trim());
                        Frequency_Repeat_Every.Add(int.Parse(DSCDataReader.GetValue(7).ToString().Trim()));
                        // Column 8 is split into its first character and the remainder, so "abc"
                        // gives "a" and "bc". An empty value makes Substring(0, 1) throw and ends
                        // reading the same way.
                        Frequency_Monthly_Day.Add(DSCDataReader.GetValue(8).ToString().Trim().Substring(0, 1));
                        Frequency_Monthly_Day_Detail.Add(DSCDataReader.GetValue(8).ToString().Trim().Substring(1));
                        Frequency_Weekly.Add(DSCDataReader.GetValue(9).ToString().Trim());
                        Frequency_Monthly.Add(DSCDataReader.GetValue(10).ToString().Trim());
                        Frequency_Daily.Add(DSCDataReader.GetValue(11).ToString().Trim());
                        DSJob_Key.Add(DSCDataReader.GetValue(12).ToString().Trim());
                        Frequency_Recur_Every.Add(DSCDataReader.GetValue(13).ToString().Trim());
                        Frequency_Duration.Add(DSCDataReader.GetValue(14).ToString().Trim());
                        Frequency_Stop_Running.Add(DSCDataReader.GetValue(15).ToString().Trim());
                    }
                    DSCDataReader.Close();

                    // One shortcut per job, created in the work directory and launching this same
                    // executable.
                    if (DSCShortcut)
                    {
                        for (int Count = 0; Count < Job_Name.Count; Count++)
                        {
                            try
                            {
                                string WorkPath = EvveRo.Default.PathDirectoryWork;
                                string DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop).ToString();
                                string Origem = string.Empty;
                                string Destino = string.Empty;

                                // Rows with a blank job name get no shortcut.
                                if (Job_Name[Count].ToString().Trim() != "")
                                {
                                    // The shortcut is saved first as Batch_<job key>.lnk and then
                                    // renamed to <job name>.lnk. Both names are deleted beforehand
                                    // so the shortcut is rebuilt each run.
                                    Origem = WorkPath + "\\" + "Batch_" + DSJob_Key[Count].ToString().Trim() + ".lnk";
                                    Destino = WorkPath + "\\" + Job_Name[Count].ToString().Trim() + ".lnk";

                                    try
                                    {
                                        // Delete errors are ignored here. If a file survives, the
                                        // existence check below skips creation.
                                        EvveRo.Default.SafeFileDelete(Origem);
                                        EvveRo.Default.SafeFileDelete(Destino);
                                    }
                                    catch (Exception) { }

                                    if (!File.Exists(Origem)
                                        && !File.Exists(Destino))
                                    {
                                        WshShell WshShell = new WshShell();
                                        IWshShortcut Shortcut = WshShell.CreateShortcut(Origem) as IWshShortcut;

                                        // Builds the launch flags -e entity id and -j job key,
                                        // plus -async with the thread limit when async mode is on
                                        // and -d when debug is on. For entity 7 and job 12 with
                                        // both off this gives "-e 7 -j 12" followed by three
                                        // spaces.
                                        Shortcut.Arguments = "-e " + EvveRo.RENBELIX.DSSecurity.User_Select_Entity_Id.ToString().Trim() + " -j " + DSJob_Key[Count].ToString().Trim() + " " + (EvveRo.RENBELIX.DSConstantArea.bAsyncMode ? string.Format(" -async {0}", EvveRo.RENBELIX.DSConstantArea.DefaultAsyncThreadLimit) : "") + "  " + (DSLog.bDebug_on ? " -d " : "");

                                        Shortcut.TargetPath = Application.ExecutablePath;
                                        Shortcut.WindowStyle = 1;
                                        Shortcut.Description = Job_Name[Count].ToString().Trim();
                                        Shortcut.WorkingDirectory = WorkPath;
                                        Shortcut.Save();

                                        // Marks that at least one shortcut was written. Nothing in
                                        // this method resets it.
                                        EvveRo.Default.Flgschtasks = 1;

                                        DSUtilLog("   Create Shortcut - " + Job_Name[Count].ToString().Trim(), "_", EvveRo.Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                    }

                                    // Renames only when the target name is free. If Origem was
                                    // never saved because an old file survived, Move throws and
                                    // the catch below logs the failure for this job only.
                                    if (!System.IO.File.Exists(Destino))
                                    {
                                        System.IO.File.Move(Origem, Destino);
                                    }
                                }
                            }
                            catch (Exception Erroable)
                            {
                                DSUtilLog("Shortcut Creation Failed: " + DSConstantArea.gAppCstLineSkip + Erroable.Message, GetExceptionInformation(Erroable).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                            }
                        }
                    }

                    // One scheduled task per job. Each is deleted, then created, then queried to
                    // build the report.
                    if (DSCWTSchedule)
                    {
                        for (int Count = 0; Count < Job_Name.Count; Count++)
                        {
                            try
                            {
                                // The helper batch file beside the executable is removed at the
                                // start of each job and again in the finally block.
                                EvveRo.Default.SafeFileDelete(System.Windows.Forms.Application.ExecutablePath.Replace(".exe", "_schtasks.bat"));

                                if (Job_Name[Count].ToString().Trim() != "")
                                {
                                    DSUtilLog("   WSTasks - " + Job_Name[Count].ToString().Trim(), "_", EvveRo.Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                    try
                                    {
                                        try
                                        {
                                            string Query_ScEx = "/Delete ";
                                            string Query_task = string.Empty;

                                            Query_task = "/Create /SC ";

                                            // Maps the interval code to the /SC schedule type: T
                                            // gives Minute, H gives Hourly, D gives Daily, W gives
                                            // Weekly and M gives Monthly. Any other or empty value
                                            // falls back to Daily.
                                            switch (Frequency_Interval[Count].ToString().Trim())
                                            {
                                                case "T":
                                                    Query_task += "Minute";
                                                    break;
                                                case "H":
                                                    Query_task += "Hourly";
                                                    break;
                                                case "D":
                                                    Query_task += "Daily";
                                                    break;
                                                case "W":
                                                    Query_task += "Weekly";
                                                    break;
                                                case "M":
                                                    Query_task += "Monthly";
                                                    break;
                                                default:
                                                    Query_task += "Daily";
                                                    break;
                                            }

                                            // /MO is written only for a positive Repeat_Every, so
                                            // 0 leaves the schedule's own default modifier.
                                            if (int.Parse(Frequency_Repeat_Every[Count].ToString()) > 0)
                                            {
                                                Query_task += " /MO " + Frequency_Repeat_Every[Count].ToString();
                                            }

                                            // /RI is added only when Recur_Every is above zero,
                                            // /DU only alongside /RI, and /K only alongside /DU.
                                            // The duration in hours is written as HHHH:MM, so 12
                                            // becomes "0012:00".
                                            if (int.Parse(Frequency_Recur_Every[Count].ToString()) > 0)
                                            {
                                                Query_task += " /RI " + Frequency_Recur_Every[Count].ToString();

                                                if (int.Parse(Frequency_Duration[Count].ToString()) > 0)
                                                {
                                                    Query_task += " /DU " + int.Parse(Frequency_Duration[Count].ToString()).ToString("0000") + ":00";
                                                    if (int.Parse(Frequency_Stop_Running[Count].ToString()) > 0)
                                                    {
                                                        Query_task += " /K ";
                                                    }
                                                }
                                            }

                                            // In install/config mode, the start becomes today at
                                            // the site's configured time, using its first five
                                            // characters, so "21:30:00" becomes "21:30". The loop
                                            // also stops after the first job in this mode.
                                            if (EvveRo.Default.gAppFlagInstall_Config_Mode)
                                            {
                                                Frequency_BgDate[Count] = DateTime.Now.ToString("yyyy-MM-dd");
                                                Frequency_BgTime[Count] = EvveRo.Default.DS_Site_SchTskTime.ToString().Trim().Substring(0, 5);
                                            }

                                            // Takes the first five characters and drops a trailing
                                            // colon, so "09:30:00" gives "09:30" and "9:30:00"
                                            // gives "9:30". A value shorter than five characters
                                            // throws, which the erroA handler logs before the loop
                                            // moves to the next job.
                                            string Local_Start_Time = Frequency_BgTime[Count].ToString().Trim().Substring(0, 5);
                                            Local_Start_Time = Local_Start_Time.EndsWith(":")
                                                                ? Local_Start_Time.Substring(0, Local_Start_Time.Length - 1)
                                                                : Local_Start_Time;

                                            // An empty or past start date is replaced with today
                                            // in yyyy-MM-dd form.
                                            if (string.IsNullOrEmpty(Frequency_BgDate[Count].ToString())
                                                || DateTime.Parse(Frequency_BgDate[Count].ToString()) < DateTime.Now)
                                            {
                                                Frequency_BgDate[Count] = DateTime.Now.ToString("yyyy-MM-dd");
                                            }

                                            // If today's start time has already passed, the date
                                            // moves to tomorrow. With the clock at 14:00 and a
                                            // start of 09:30, the task starts tomorrow at 09:30.
                                            if (DateTime.Parse(Frequency_BgDate[Count].ToString() + " " + Local_Start_Time) < DateTime.Now)
                                            {
                                                Frequency_BgDate[Count] = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                                            }

                                            // /SD is written only when the start date is not
                                            // today.
                                            if (Frequency_BgDate[Count].ToString().Trim() != DateTime.Now.ToString("yyyy-MM-dd").Trim())
                                            {
                                                // The yyyy-MM-dd value is rearranged to match the
                                                // first letter of the current culture's short date
                                                // pattern. Y keeps yyyy-MM-dd, M gives MM/dd/yyyy
                                                // from characters 5–6, 8–9 and 0–3, and D gives
                                                // dd/MM/yyyy. Any other first letter writes no /SD
                                                // at all.
                                                switch (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToUpper().Substring(0, 1))
                                                {
                                                    case "Y":
                                                        Query_task = Query_task + " /SD " + Frequency_BgDate[Count];
                                                        break;
                                                    case "M":
                                                        Query_task = Query_task + " /SD " + Frequency_BgDate[Count].ToString().Trim().Substring(5, 2) + "/" + Frequency_BgDate[Count].ToString().Trim().Substring(8, 2) + "/" + Frequency_BgDate[Count].ToString().Trim().Substring(0, 4);
                                                        break;
                                                    case "D":
                                                        Query_task = Query_task + " /SD " + Frequency_BgDate[Count].ToString().Trim().Substring(8, 2) + "/" + Frequency_BgDate[Count].ToString().Trim().Substring(5, 2) + "/" + Frequency_BgDate[Count].ToString().Trim().Substring(0, 4);
                                                        break;
                                                }
                                            }

                                            // The create command names the task after the trimmed
                                            // job name and uses /f to overwrite an existing one.
                                            // The matching delete command targets the same name
                                            // with /F so it does not prompt.
                                            Query_task = Query_task + " /ST " + Local_Start_Time + "  /TN \"" + Job_Name[Count].ToString().Trim() + "\"  /f ";
                                            Query_ScEx = Query_ScEx + "  /TN \"" + Job_Name[Count].ToString().Trim() + "\"  /F ";

                                            // Create uses /ru and /rp for the account the task
                                            // runs as, while delete uses /U and /P. Both are added
                                            // only when a user name was given.
                                            if (MkBtchSchAsUser.Trim() != "")
                                            {
                                                Query_task = Query_task + " /ru \"" + MkBtchSchAsUser + "\" /rp \"" + MkBtchSchAsPasw + "\" ";
                                                Query_ScEx = Query_ScEx + " /U \"" + MkBtchSchAsUser + "\" /P \"" + MkBtchSchAsPasw + "\" ";
                                            }

                                            // Requests the highest run level for the task.
                                            Query_task += " /rl HIGHEST";

                                            // The task action is the quoted executable path
                                            // followed by three quoted positional arguments: the
                                            // entity id from vEntity_EntityID, a literal 0, and
                                            // the job key. The backslash-escaped quotes let the
                                            // whole command line survive as one /TR value.
                                            Query_task = Query_task + " /TR \"\\\"" + Application.ExecutablePath.ToString() + "\\\" \\\"\"" + EvveRo.Default.vEntity_EntityID.ToString().Trim() + "\\\"\" \\\"\"0\\\"\" \\\"\"" + DSJob_Key[Count].ToString().Trim() + "\\\"\"";

                                            try
                                            {
                                                string query_showdetails = string.Empty;

                                                try
                                                {
                                                    // The old task is deleted first. A failure here is
                                                    // only logged, and creation still proceeds. The
                                                    // runas verb with shell execute asks for elevation,
                                                    // and the window is hidden.
                                                    ProcessStartInfo Delete_schtasks = new ProcessStartInfo()
                                                    {
                                                        UseShellExecute = true,
                                                        WindowStyle = ProcessWindowStyle.Hidden,
                                                        FileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\SchTasks.exe",
                                                        Arguments = Query_ScEx,
                                                        CreateNoWindow = true,
                                                        Verb = "runas"
                                                    };

                                                    // Builds the log text for the delete command. The
                                                    // user name and password are replaced with asterisks
                                                    // only when both are non-empty. This text is logged
                                                    // after the delete has run.
                                                    query_showdetails = Delete_schtasks.FileName + " " + Delete_schtasks.Arguments;

                                                    if (!string.IsNullOrEmpty(MkBtchSchAsPasw) && !string.IsNullOrEmpty(MkBtchSchAsUser))
                                                    {
                                                        query_showdetails = query_showdetails.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                                                    }

                                                    using (Process Proc_schtasks = Process.Start(Delete_schtasks))
                                                    {
                                                        Proc_schtasks.WaitForExit();
                                                        Proc_schtasks.Close();
                                                    }
                                                }
                                                catch (Exception erro)
                                                {
                                                    DSUtilLog(erro.Message, GetExceptionInformation(erro).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                                }

                                                // Same elevated, hidden launch as the delete, but
                                                // with the create arguments.
                                                ProcessStartInfo Start_schtasks = new ProcessStartInfo()
                                                {
                                                    UseShellExecute = true,
                                                    WindowStyle = ProcessWindowStyle.Hidden,
                                                    FileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\SchTasks.exe",
                                                    Arguments = Query_task,
                                                    CreateNoWindow = true,
                                                    Verb = "runas"
                                                };

                                                DSUtilLog(query_showdetails, "_", EvveRo.Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false, false, 0, 0);

                                                query_showdetails = Start_schtasks.FileName + " " + Start_schtasks.Arguments;

                                                if (!string.IsNullOrEmpty(MkBtchSchAsPasw) && !string.IsNullOrEmpty(MkBtchSchAsUser))
                                                {
                                                    query_showdetails = query_showdetails.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                                                }

                                                DSUtilLog(query_showdetails, "_", EvveRo.Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false, false, 0, 0);

                                                // Waits for creation to finish without reading an
                                                // exit code. Success is judged by the query that
                                                // follows.
                                                using (Process Proc_schtasks = Process.Start(Start_schtasks))
                                                {
                                                    Proc_schtasks.WaitForExit();
                                                    Proc_schtasks.Close();
                                                }

                                                // The same start info is reused for /Query in list
                                                // format. Shell execute is turned off because
                                                // redirecting standard output and error requires it.
                                                Start_schtasks.UseShellExecute = false;
                                                Start_schtasks.RedirectStandardError = true;
                                                Start_schtasks.StandardErrorEncoding = System.Text.Encoding.UTF8;
                                                Start_schtasks.RedirectStandardOutput = true;
                                                Start_schtasks.StandardOutputEncoding = System.Text.Encoding.UTF8;
                                                Start_schtasks.RedirectStandardInput = true;
                                                Start_schtasks.Arguments = "/Query /TN \"" + Job_Name[Count].ToString().Trim() + "\" /FO list ";

                                                using (Process Proc_schtasks_details = Process.Start(Start_schtasks))
                                                {
                                                    using (StreamReader myOutput = Proc_schtasks_details.StandardOutput)
                                                    {
                                                        // Standard output is read to the end before standard
                                                        // error, and the process is then awaited after the
                                                        // streams are drained.
                                                        string faviconText = myOutput.ReadToEnd();
                                                        Proc_schtasks_details.StandardOutput.ReadToEnd();
                                                        string schtasks_err = Proc_schtasks_details.StandardError.ReadToEnd();

                                                        // Drops the text up to the first line separator
                                                        // found from position 2 onward, advancing two
                                                        // characters past where it starts.
                                                        if (faviconText.Contains(DSConstantArea.gAppCstLineSkip))
                                                        {
                                                            faviconText = faviconText.Substring(faviconText.IndexOf(DSConstantArea.gAppCstLineSkip, 2) + 2);
                                                        }

                                                        // Repeats until no colon is followed by two spaces,
                                                        // so "Status:    Ready" collapses to "Status:
                                                        // Ready".
                                                        while (faviconText.Contains(":  "))
                                                        {
                                                            faviconText = faviconText.Replace(":  ", ": ");
                                                        }

                                                        // Empty query output counts as failure, and the
                                                        // report then includes the error stream. Otherwise
                                                        // the report records success with the list output,
                                                        // minus runs of six spaces.
                                                        if (faviconText.Trim() == "")
                                                        {
                                                            DSCreateMShortcut += "Schedule Creation failed. Run ETL+ \"As Admin\" and repeat this step." + DSConstantArea.gAppCstLineSkip + Job_Name[Count].ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Details: " + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + schtasks_err + DSConstantArea.gAppCstLineSkip;
                                                        }
                                                        else
                                                        {
                                                            DSCreateMShortcut += "Task Scheduled successfully!" + DSConstantArea.gAppCstLineSkip + Job_Name[Count].ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Details: " + DSConstantArea.gAppCstLineSkip + faviconText.Replace("      ", "") + DSConstantArea.gAppCstLineSkip;
                                                        }
                                                    }

                                                    Proc_schtasks_details.WaitForExit();
                                                    Proc_schtasks_details.Close();
                                                }
                                            }
                                            catch (Exception erroB)
                                            {
                                                DSUtilLog("Schedule creation failed. Run ETL+ \"As Admin\" and repeat this step. - " + erroB.Message, GetExceptionInformation(erroB).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                                                DSUtilLog("Schedule creation failed. Run ETL+ \"As Admin\" and repeat this step.", GetExceptionInformation(erroB).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, true, false, DSConstantArea.ComandLineAtive, true, 0, 0);
                                                break;
                                            }
                                        }
                                        catch (Exception erroA)
                                        {
                                            DSUtilLog("Task Scheduler failed to start: " + DSConstantArea.gAppCstLineSkip + erroA.Message, GetExceptionInformation(erroA).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                        }
                                    }
                                    finally
                                    {
                                        // Runs whether or not scheduling succeeded and removes the
                                        // helper batch file if it exists.
                                        if (File.Exists(System.Windows.Forms.Application.ExecutablePath.Replace(".exe", "_schtasks.bat")))
                                        {
                                            File.Delete(System.Windows.Forms.Application.ExecutablePath.Replace(".exe", "_schtasks.bat"));
                                        }
                                    }
                                }
                            }
                            catch (Exception erro)
                            {
                                DSUtilLog("Task Scheduler failed to start: " + DSConstantArea.gAppCstLineSkip + erro.Message, GetExceptionInformation(erro).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                            }

                            // In install/config mode only the first job is processed.
                            if (EvveRo.Default.gAppFlagInstall_Config_Mode)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                DSUtilLog("[DS ERROR: 0400L] - " + erro.Message, "_", EvveRo.Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
            }

            // The comparison trims both sides, but the untrimmed values are stored. SaveParameters
            // runs only when the user or password actually changed.
            if (!string.IsNullOrEmpty(MkBtchSchAsUser))
            {
                if (EvveRo.RENBELIX.DSSecurity.WTS_User.Trim() != MkBtchSchAsUser.Trim()
                    || EvveRo.RENBELIX.DSSecurity.WTS_Password.Trim() != MkBtchSchAsPasw.Trim())
                {
                    EvveRo.RENBELIX.DSSecurity.WTS_User = MkBtchSchAsUser;
                    EvveRo.RENBELIX.DSSecurity.WTS_Password = MkBtchSchAsPasw;
                    DSCParameters.SaveParameters();
                }
            }

            return DSCreateMShortcut;
        }

        /// <summary>
        /// Runs only while the agreement setting is empty. It fetches the license, creates the
        /// agreement, and removes four document files when the About setting is non-empty. Outside
        /// install/config mode it shows the license dialog modally, then clears the selected entity
        /// key. Any exception is logged as a local-access problem naming the device user.
        /// </summary>
        public static void DSLicenseandAgree()
        {
            try
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.txDoc_IAgree))
                {
                    Download_LICENSE();

                    Create_AGREEMENT();

                    if (!string.IsNullOrEmpty(Properties.Settings.Default.txDoc_About))
                    {
                        SafeFileDelete(FileTCIAgree);
                        SafeFileDelete(FileTClAbout);
                        SafeFileDelete(FileCliAbout);
                        SafeFileDelete(FileClIAgree);
                    }

                    if (!Default.gAppFlagInstall_Config_Mode)
                    {
                        EvveRo.DSLicense DSLicense = new EvveRo.DSLicense();
                        DSLicense.ShowDialog();
                    }

                    DSC.DSSecurity.User_Select_Entity_Key = string.Empty;
                }

            }
            catch (Exception erro)
            {
                string MessLocalAdmUserWin = "PelvoTor ETL+ requires local access. User " + gAppEnv_DeviceUserName + " is unavailable, please update. Contact support@vendor.example for assistance.";
                DSUtilLog(MessLocalAdmUserWin, GetExceptionInformation(erro).ToString(), "Login PelvoTor", 0, true, false, DSConstantArea.ComandLineAtive, true, 0, 0);
            }
        }

        /// <summary>
        /// Synchronous refresh: ROnDemandBegin, then RefreshProcess, then ROnDemandEnd. A false
        /// start is always logged with the control's command result. An exception in the refresh
        /// skips ROnDemandEnd, so its cleanup does not run.
        /// </summary>
        public static void RefreshOnDemand()
        {
            try
            {
                if (!ROnDemandBegin())
                {
                    DSUtilLog(string.Format("Refresh On Demand [General Job Initialization Failure  {0}]{1}{2}", DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip, RefreshControl.ComandResult), "_", EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true, DSConstantArea.UIAtive, 0, 0);
                    return;
                }

                RefreshProcess();

                ROnDemandEnd();
            }
            catch (Exception erro)
            {
                DSUtilLog("Refresh On Demand [General Job Initialization Failure  " + DSToolkitBase.LineNumber().ToString() + "]" + erro.Message, GetExceptionInformation(erro).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true, DSConstantArea.UIAtive, 0, 0);
            }
        }

        /// <summary>
        /// Asynchronous counterpart of RefreshOnDemand that runs the refresh through a new
        /// DSControlMetaData instance. A false start is logged only when a job key is active, so an
        /// idle start with no job stays quiet. ROnDemandEnd runs only after the awaited refresh
        /// completes without throwing.
        /// </summary>
        public static async Task RefreshOnDemandAsync()
        {
            try
            {
                // Dispose the previous CancellationTokenSource before creating a new one
                cancelToken.Dispose();
                // A fresh token source is stored in the shared static field for each run, so a
                // cancel request applies to the current refresh.
                cancelToken = new CancellationTokenSource();

                if (!ROnDemandBegin())
                {
                    if (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active))
                    {
                        DSUtilLog(string.Format("Refresh On Demand [General Job Initialization Failure  {0}]{1}{2}", DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip, RefreshControl.ComandResult), "_", EvveRo.Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, true, DSConstantArea.UIAtive, 0, 0);
                    }
                    return;
                }

                DSControlMetaData dsControlData = new DSControlMetaData();
                await dsControlData.AsyncRefreshProcess();

                ROnDemandEnd();
            }
            catch (Exception erro)
            {
                DSUtilLog(string.Format("Refresh On Demand [General Job Initialization Failure {0}]", DSToolkitBase.LineNumber()) + erro.Message, GetExceptionInformation(erro).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, true, DSConstantArea.UIAtive, 0, 0);
            }
        }

        /// <summary>
        /// Gate for a refresh run; every false return is logged first. It requires command-line
        /// mode, then activates the data warehouse when the connection string or server name is
        /// empty, possibly twice. It fails if the connection string is still empty. Otherwise it
        /// loads the batch with GetBatch and fails when there is neither an active job key nor any
        /// scheduled job key. Finally it returns the live connection check.
        /// </summary>
        public static bool ROnDemandBegin()
        {
            // Start
            DSUtilLog("Refresh On Demand [RL " + DSToolkitBase.LineNumber().ToString() + "]", "_", EvveRo.Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

            if (!DSConstantArea.ComandLineAtive)
            {
                DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber().ToString() + "] " + Default.gAppCnstMessIPv4DataWarehouse, DSDataWarehouse.ConnectionStrings, EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return false;
            }

            if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            {
                ActivateDataWarehouse();
            }

            if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
            {
                ActivateDataWarehouse();
            }

            if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            {
                DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber().ToString() + "] " + Default.gAppCnstMessIPv4DataWarehouse, DSDataWarehouse.ConnectionStrings, EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return false;
            }

            GetBatch();

            if (string.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active)
                && vRefreshSchedule_Job_Key.Count == 0)
            {
                DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber().ToString() + "] " + Default.gAppCnstMessIPv4DataWarehouse, DSDataWarehouse.ConnectionStrings, EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return false;
            }

            // The check runs only when a connection string is present after GetBatch; otherwise
            // the environment statement is cleared and the start is reported as failed.
            if (!string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            {
                return MainConnector.DataWarehouse.CheckConnection();
            }

            DSConstantArea.Statement_Environment = string.Empty;
            DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber().ToString() + "] " + Default.gAppCnstMessIPv4DataWarehouse, DSDataWarehouse.ConnectionStrings, EvveRo.Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);

            return false;
        }

        /// <summary>
        /// Accepts only rooted paths with no ".." anywhere in the text. "C:\\data\\x" passes,
        /// "data\\x" fails as not rooted, and "C:\\a\\..\\b" fails, as does a plain name like
        /// "a..b" under a rooted folder. A null path throws.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            return !path.Contains("..") && Path.IsPathRooted(path);
        }

        /// <summary>
        /// Removes the four work files of a run and logs the end marker. All deletions share one
        /// try, so an exception stops the remaining deletions, but the end marker is still logged.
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
            catch (Exception erro)
            {
                DSUtilLog("[DS ERROR: ERL 31," + DSToolkitBase.LineNumber().ToString() + "] - " + erro.Message, GetExceptionInformation(erro).ToString(), EvveRo.Default.gAppCnstETLProdNam, 39, false, DSLog.gAppFlagDebugFilelog_on, false, false, 0, 0);
            }

            DSUtilLog("End  [RL " + DSToolkitBase.LineNumber().ToString() + "]", "_", EvveRo.Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
        }

        // carried from Default.8.2.cs (left out of the build)
        /// <summary>
        /// This returns an empty string unless debug is on. It prefers the core library's file
        /// version and falls back to Environment.Version when that attribute is absent.
        /// </summary>
        public static string GetRunningFrameworkVersion()
        {
            if (DSLog.bDebug_on)
            {
                string frameworkVersion = Environment.Version.ToString();
                // typeof(object) belongs to the core runtime library, so its file version
                // describes the runtime build actually loaded.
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
    }
}
