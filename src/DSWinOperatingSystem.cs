/*
 * Stops and starts instances of this application and related processes on Windows. DSKillETL scans
 * running processes whose names start with the product name and reads each one's arguments through
 * GetCommandLine, which uses WMI. From those arguments it decides whether the process belongs to
 * the current run, the old instance or an entity, kills the chosen ones, then resets the matching
 * protocol and request rows in the metadata database and logs the PIDs the database still held.
 * DsKillApp stops a Windows service by name and falls back to DsKillProcess, while DSTaskKill
 * forces termination through taskkill. StartDsInstance launches a child instance with tracker and
 * debug switches appended, and records children started with -ui, -om, -pm or -l in the shared
 * DependentControl map, which DSKillETL reads and clears.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using ds.tools.lib;

using static ds.tools.lib.ClsIni;
using static EvveRo.Default;

namespace EvveRo
{
    /// <summary>
    /// Static helpers with no fields of their own; the state they read and change lives in
    /// DSInstanceControl, DSConstantArea, DSLog and the DependentControl map.
    /// </summary>
    public static class DSWinOperatingSystem
    {
        /// <summary>
        /// Sets the caption of another process's window; StartDsInstance uses it to show the alias
        /// name on the child's main window, and the return value is not checked.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowText")]
        static extern int SetWindowText(IntPtr hWnd, string text);


        //**************************************** Function for Kill process
        public static void DSTaskKill(string ProcessName)
        {
            try
            {
                // For ProcessName "Foo" the arguments become "/IM Foo.exe /F", so the name is
                // passed without its .exe suffix; /F forces the termination.
                ProcessStartInfo ioPSI = new ProcessStartInfo()
                {//A janela do prompt de comando vai ficar escondida                
                    FileName = "taskkill",
                    Arguments = "/IM " + ProcessName + ".exe /F",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    Verb = "runas", //Run as Administrator
                    CreateNoWindow = true,
                };
                using (Process Proc = Process.Start(ioPSI))
                {
                    // Both streams are read to the end before waiting, so taskkill's output is
                    // consumed; the text itself is discarded.
                    Proc.StandardOutput.ReadToEnd();
                    Proc.StandardError.ReadToEnd();
                    Proc.WaitForExit();
                };
            }
            catch (Exception ex)
            {
                // Any failure is only traced; the method returns normally and the caller cannot
                // tell whether the kill happened.
                DSSocket.LineTracker("    Exception in DSTaskKill Stop Service: " + ex.Message + " - " + ex.StackTrace, DSToolkitBase.LineNumber());
            }
        }
//***************************************************

        public static void DSKillETL(string Entity_ID, string ArgumentFull)
        {
            // With a run id, a fresh instance id is stored in RunIDInstance_Old, and the
            // command-line test below compares each process against it.
            if (DSInstanceControl.DSProcessRunID > 0)
            {//<---------------- New process SET Instance
                // An old id shorter than 10 characters after trimming also clears
                // RunIDInstance_Force; the local variable only receives the chained assignment.
                if (DSInstanceControl.RunIDInstance_Old.Trim().Length < 10)
                {
                    string RunIDInstanceCC = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_Old = "";
                }
                DSInstanceControl.RunIDInstance_Old = DSInstanceControl.NewInstance();
            }
            //Kill all open processes
            string sProcesseName = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToString();

            // A snapshot taken once; processes started after this call are not examined.
            System.Diagnostics.Process[] _Processes = System.Diagnostics.Process.GetProcesses();
            // Declared once for the whole scan and cleared for each process, so a kill decision
            // never carries on to a later process.
            bool CloseDependent = false;
            for (int i = 0; i < _Processes.Length; i++)
            {
                CloseDependent = false;
                // Case-insensitive prefix match, which already covers the equality test: product
                // "Foo" matches "Foo" and "FooAgent" but not "MyFoo".
                if (_Processes[i].ProcessName.ToLower() == Application.ProductName.ToLower() ||
                    _Processes[i].ProcessName.ToLower().StartsWith(Application.ProductName.ToLower()))
                {
                    string sQuery = string.Format("SELECT CommandLine FROM Win32_Process WHERE ProcessId = {0}", _Processes[i].Id);

                    string ArgumentInProcess = string.Empty;
                    try
                    {
                        // The continue skips both the kill and the database cleanup below for the
                        // environment agent.
                        if (_Processes[i].Id.ToString() == DSConstantArea.EnvrmProcessID.ToString())
                        {//Not kill envrironment agent
                            continue;
                        }
                        // With no run id, nothing in this branch sets CloseDependent. Entity_ID
                        // alone therefore never marks a process for a kill. With neither value, every matching process
                        // except the environment agent is marked for a kill.
                        if (DSInstanceControl.DSProcessRunID > 0 || !string.IsNullOrEmpty(Entity_ID))
                        {
                            // Only the argument part is returned, with a leading space when the
                            // executable path was quoted, which the space-prefixed tests below
                            // rely on.
                            ArgumentInProcess = GetCommandLine(_Processes[i].Id);

                            if (!string.IsNullOrEmpty(ArgumentInProcess))
                            {
                                if (DSInstanceControl.DSProcessRunID > 0)
                                {//When new ProcessRun came, not kill child in execution 
                                    // With a run id, children started with -ui, -om, -pm or -l are
                                    // left running, and continue skips the database cleanup for
                                    // them as well. "-l " needs its trailing space, so a command
                                    // line ending in "-l" does not count as dependent.
                                    if (ArgumentInProcess.Contains("-ui") || ArgumentInProcess.Contains("-om") || ArgumentInProcess.Contains("-pm") || ArgumentInProcess.Contains("-l "))
                                    {//Dependent
                                        continue;
                                    }
                                    // CloseDependent is still false at this point, so only the
                                    // old-instance condition decides this test.
                                    if (CloseDependent == false)
                                        if (!string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Old) && DSInstanceControl.RunIDInstance_Old.Trim() != "0")
                                        {//old instance
                                            // Plain substring test on the old instance id preceded
                                            // by a space.
                                            if (ArgumentInProcess.Contains(" " + DSInstanceControl.RunIDInstance_Old.Trim()))
                                            {
                                                CloseDependent = true;
                                            }
                                        }
                                    if (CloseDependent == false && DSInstanceControl.DSProcessRunID > 0)
                                    {//New, KC APP                                            
                                        // Example with run id 42: " -r 42" and " 42 -x" match,
                                        // while " 420" does not, because the id must be followed
                                        // by whitespace or the end.
                                        if (Regex.IsMatch(ArgumentInProcess, string.Format(@" {0}(\s|$)", DSInstanceControl.DSProcessRunID)))
                                        {
                                            CloseDependent = true;
                                        }
                                    }
                                }

                                // The entity filter runs after the run-id tests and can only clear
                                // a mark, never set one.
                                if (!string.IsNullOrEmpty(Entity_ID))
                                {
                                    if (CloseDependent)
                                    {
                                        if (ArgumentInProcess.Contains("-ui") || ArgumentInProcess.Contains("-om") || ArgumentInProcess.Contains("-pm") || ArgumentInProcess.Contains("-l "))
                                        {//Dependents parents close
                                            CloseDependent = false;
                                        }
                                    }
                                    // Example: Entity_ID "7" keeps a marked process whose
                                    // arguments contain " 7"; being a substring test, " 71" also
                                    // passes.
                                    if (CloseDependent && !ArgumentInProcess.Contains(" " + Entity_ID))
                                    {//Not close a Dependent
                                        CloseDependent = false;
                                    }
                                }
                            }
                        }
                        else
                            CloseDependent = true;
                    }
                    catch
                    { }

                    // The empty catch above leaves CloseDependent as it stood when the exception
                    // hit, so a process already marked is still killed.
                    if (CloseDependent)
                    {//New, KC APP = shouldCloseprocess)
                        try
                        {
                            // Refetches only when the decision step never read the command line.
                            if (!string.IsNullOrEmpty(Entity_ID) && string.IsNullOrEmpty(ArgumentInProcess))
                            {
                                ArgumentInProcess = GetCommandLine(_Processes[i].Id);
                            }
                            // If building or writing this log line throws, continue skips the kill
                            // and the database cleanup for this process.
                            DSUtilLog(string.Format("Kill, {0} {1} ({2})", _Processes[i].ProcessName, ArgumentInProcess, _Processes[i].Id), "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, false);
                        }
                        catch { continue; }

                        try
                        {
                            // Waits for the exit so the process is gone before its rows are reset;
                            // a failure here also skips the database step for this process.
                            _Processes[i].Kill();
                            _Processes[i].WaitForExit();
                            _Processes[i].Dispose();
                        }
                        catch { continue; }
                    }
                    // The cleanup runs inside the scan, once for each matching process that
                    // reaches this point, not once per call.
                    if (!string.IsNullOrEmpty(sProcesseName))
                    {
                        string _SQLWhere = null;
                        // The run id takes precedence; otherwise the untrimmed old id must be
                        // longer than 10 characters. An old id of exactly 10 characters with no
                        // run id falls to the last branch.
                        if (DSInstanceControl.DSProcessRunID > 0)
                        {
                            _SQLWhere = string.Format(" [ProcessRunID] = {0}", DSInstanceControl.DSProcessRunID);
                        }
                        else if (DSInstanceControl.RunIDInstance_Old.Length > 10)
                        {
                            // Single quotes are doubled so the id stays inside the SQL string
                            // literal.
                            _SQLWhere = " trim([RefreshRunID]) = '" + DSInstanceControl.RunIDInstance_Old.Trim().Replace("'", "''") + "'";
                        }
                        else
                        {
                            // 1<>1 matches no rows, so the updates change nothing and the query
                            // returns an empty string.
                            _SQLWhere = "1<>1";
                        }
                        // The batch joins with ", " every non-null PID or End_This_PID of matching
                        // AgentProtocol rows and PID of matching DealingProtocol rows still
                        // Queued. It then resets AgentProtocol rows with RequestCode 2 to Waiting
                        // and the rest to Finishing, clearing PIDs, comment and return.
                        // DealingProtocol rows go to Failure with Failed00_Stop, and
                        // DealingRequest gets the same with RequestRunID in place of RefreshRunID.
                        // Matching rows leave Queued, so a later pass with the same filter
                        // collects no PIDs from them.
                        string RefreshRunIDG
                            = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                                string.Format(@"
                                             Declare @RefreshRunIDG varchar(max) = '';
                                        With RefreshRunIDG as 
                                        (
                                        SELECT  STRING_AGG(PID, ', ') AS PID FROM [AgentProtocol] WITH (NOLOCK) 
                                                WHERE   {0} and
                                                        [PID] is not null and 
                                                        [Status] = {1} 
                                         Union
                                         SELECT  STRING_AGG(End_This_PID, ', ') AS PID FROM [AgentProtocol] WITH (NOLOCK) 
                                                WHERE  {2} and
                                                        [End_This_PID] is not null and 
                                                        [Status] = {3}
                                         Union
                                         SELECT  STRING_AGG(PID, ', ') AS PID FROM [DealingProtocol] WITH (NOLOCK) 
                                                WHERE  {4} and
                                                        [PID] is not null and 
                                                        [Status] = {5})

                                        SELECT @RefreshRunIDG = ISNULL(STRING_AGG(PID, ', '), '') From RefreshRunIDG WHERE [PID] is not null 
                                        
                                        UPDATE [AgentProtocol] SET [End_This_PID] = null,End_All_PID = null, PID = null,
																	            Status = {6}, 
                                                                [Comment] = NULL, [Return] = null,
																	            [ReturnCode] = null, 
                                                                [ReceivedAt_DT] = Getdate()
																	            From [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                                WHERE   {7} and 
                                                        [RequestCode] = 2;
                            
                                        UPDATE [AgentProtocol] SET [End_This_PID] = null,End_All_PID = null, PID = null,
																	            Status = {8}, 
                                                                [Comment] = NULL, [Return] = null,
																	            [ReturnCode] = null, 
                                                                [ReceivedAt_DT] = Getdate()
																	            From [AgentProtocol] WITH (ROWLOCK, UPDLOCK) WHERE 
																				            {9} and [RequestCode] <> 2;

                                        UPDATE [DealingProtocol]  SET [End_This_PID] = null,End_All_PID = null, [PID] = null,    
																						            Status = {10}, 
																						            [ReturnCode] = {11}, 
                                                                [ReceivedAt_DT] = Getdate()
																		            From [DealingProtocol] WITH (ROWLOCK, UPDLOCK) WHERE 
																					            {12};

																	            UPDATE [DealingRequest]
																	            SET [End_This_PID] = null,End_All_PID = null,  
                                            Status = {13},
                                            [ReturnCode] = {14}
																	            WHERE 
																					            {15};
                                       
                                        SELECT @RefreshRunIDG;",
_SQLWhere, (int)DSOperationalStatus.Queued,
_SQLWhere, (int)DSOperationalStatus.Queued,
_SQLWhere, (int)DSOperationalStatus.Queued,

(int)DSOperationalStatus.Waiting, _SQLWhere, (int)DSOperationalStatus.Finishing,
_SQLWhere, (int)DSOperationalStatus.Failure, (int)ExitCode.Failed00_Stop,
_SQLWhere, (int)DSOperationalStatus.Failure, (int)ExitCode.Failed00_Stop,
_SQLWhere.Replace("RefreshRunID", "RequestRunID")), true, null
                               );

                        // Example: "101, 202" splits into "101" and " 202"; each entry is trimmed
                        // before parsing, and an entry that fails to parse is skipped by the inner
                        // catch.
                        if (!string.IsNullOrEmpty(RefreshRunIDG))
                        {
                            try
                            {
                                List<string> _PIDG = RefreshRunIDG.Split(',').ToList();
                                for (int v = 0; v < _PIDG.Count; v++)
                                {
                                    try
                                    {
                                        // The skip test looks at the command line of the process
                                        // from the outer scan, not at the PID taken from the
                                        // database. ContainsKey also keeps the Add
                                        // below from throwing on a PID already recorded.
                                        if ((DSC.DatabaseObjects.LoadControl.RefreshControl.DependentControl.Count>0 &&
                                             DSC.DatabaseObjects.LoadControl.RefreshControl.DependentControl.ContainsKey(int.Parse(_PIDG[v].Trim()))))
                                        {
                                            continue;
                                        }
                                        else if (ArgumentInProcess.Contains("-ui") ||
                                            ArgumentInProcess.Contains("-om") || ArgumentInProcess.Contains("-pm") || ArgumentInProcess.Contains("-l "))
                                        {//(Parent Process) Opened dont close parent
                                            // The test is on the outer process, so when it carries
                                            // a dependent flag, every PID in the list is passed
                                            // over.
                                            continue;
                                        }
                                        // Maps the database PID to this process's own name, not to
                                        // the name of the process with that PID.
                                        DSC.DatabaseObjects.LoadControl.RefreshControl.DependentControl.Add(int.Parse(_PIDG[v].Trim()), sProcesseName);
                                        // Once filled for one PID, the text is kept for the
                                        // remaining entries of the list.
                                        if (string.IsNullOrEmpty(ArgumentInProcess))
                                        {
                                            ArgumentInProcess = GetCommandLine(int.Parse(_PIDG[v].Trim()));
                                        }
                                        // The trailing * marks PIDs taken from the database rather
                                        // than from the process scan.
                                        DSUtilLog("Kill, " + sProcesseName + " " + ArgumentInProcess + " (" + _PIDG[v].Trim() + ")*", "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, false);
                                    }
                                    catch
                                    { }
                                }
                            }
                            catch { }
                        }
                        // Called while the PIDs recorded above are still in DependentControl. The
                        // Clear that follows empties the shared map, including entries
                        // StartDsInstance added, before the next matching process.
                        ETLEndDependentClose();
                        DSC.DatabaseObjects.LoadControl.RefreshControl.DependentControl.Clear();
                    }
                }
            }
            // Runs once after the whole scan, with the run id even when it is 0.
            DSSocket.SocketProcessEnd(DSInstanceControl.DSProcessRunID);
            DSSocket.CloseObjectControl();
        }

        /// <summary>
        /// Returns the arguments of a process's command line, or an empty string when WMI finds no
        /// process, the line is null or empty, or the query throws.
        /// </summary>
        public static string GetCommandLine(int processId)
        {
            try
            {
                string sQuery = string.Format("SELECT CommandLine FROM Win32_Process WHERE ProcessId = {0}", processId);

                // Create the ManagementObjectSearcher object
                string ArgumentInProcess = string.Empty;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery);
                foreach (ManagementObject obj in searcher.Get())
                {
                    // A null CommandLine, which WMI can report for processes it cannot read, is
                    // treated as empty.
                    ArgumentInProcess = (string)obj["CommandLine"] ?? "";
                    if (string.IsNullOrEmpty(ArgumentInProcess))
                    {
                        break;
                    }
                    else
                    {
                        // Keeps the text after the last double quote: "\"C:\\app\\x.exe\" -r 42"
                        // gives " -r 42". With no quote, LastIndexOf gives -1 and the whole line
                        // is kept, and a quoted argument drops everything up to its closing quote.
                        ArgumentInProcess = ArgumentInProcess.Substring(ArgumentInProcess.LastIndexOf("\"") + 1);
                        return ArgumentInProcess;
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Returns true when the named service is stopped or already stopped; otherwise the result
        /// comes from DsKillProcess.
        /// </summary>
        static public bool DsKillApp(string sApplicationName)
        {
            bool Killed = false;
            DSSocket.LineTracker("    Starting to Kill app ", DSToolkitBase.LineNumber());
            // Kills the process named by AppDSWServiceName first, whatever sApplicationName is.
            DSTaskKill(DSConstantArea.AppDSWServiceName);
            try
            {
                //Wait 5 seconds for completion
                TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                DSSocket.LineTracker("    Get Services list ", DSToolkitBase.LineNumber());
                ServiceController[] scServices;
                scServices = ServiceController.GetServices();
                for (int i = 0; i < scServices.Length; i++)
                {
                	   // Exact, case-insensitive match on the service name, not the display name.
                	   if (scServices[i].ServiceName.ToLower() == sApplicationName.ToLower())
                    {
                        if (scServices[i].CanStop == true && scServices[i].Status != ServiceControllerStatus.Stopped)
                        {
                            try
                            {
                                scServices[i].Stop();
                                // If the service does not stop within 5 seconds, WaitForStatus
                                // throws; the catch breaks with Killed still false, so the process
                                // fallback runs.
                                scServices[i].WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                                Killed = true;
                                break;
                            }
                            catch {break;}
                        }
                        else if (scServices[i].Status == ServiceControllerStatus.Stopped)
                        {
                            // A matching service that cannot stop and is not stopped leaves Killed
                            // false, which also leads to the fallback.
                            Killed = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DSSocket.LineTracker("    Exception in DsKillApp Stop Service: " + ex.Message + " - " + ex.StackTrace, DSToolkitBase.LineNumber());
                DSUtilLog("DS Error [DsKillApp," + DSToolkitBase.LineNumber() + "]  Failed stop agent service! " + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, true, false);
            }
            //
            if (Killed)
            {
                return Killed;
            }
            Killed = DsKillProcess(sApplicationName);
            return Killed;
        }

        static public bool DsKillProcess(string sApplicationName)
        {
            // The result is false only when an exception ends the scan; it stays true when no
            // process matches the name.
            bool NotKilled = true;
            try
            {
                Process[] p = Process.GetProcesses();
                for (int i = 0; i < p.Length; i++)
                {
                    if (p[i].ProcessName.ToLower() == sApplicationName.ToLower())
                    {
                        // The environment agent is never killed, even when its name matches.
                        if (p[i].Id.ToString() != DSConstantArea.EnvrmProcessID.ToString())
                        {//Not kill envrironment agent
                            p[i].Kill();
                            p[i].WaitForExit();
                            p[i].Dispose();
                            NotKilled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the scan, so matching processes after the failing one are
                // left running.
                NotKilled = false;
                DSSocket.LineTracker("    Exception in DsKillApp Stop Process: " + ex.Message + " - " + ex.StackTrace, DSToolkitBase.LineNumber());
                DSUtilLog("DS Error [DsKillApp," + DSToolkitBase.LineNumber() + "]  Failed stop agent process! " + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, true, false);
            }
            return NotKilled;
        }

        public static void StartInstanceDebug(string sNewInstance)
        {
            // Accepts an optional minus, digits and an optional decimal part: "123", "-5" and
            // "3.14" pass, while "1e5" and "" do not.
            if (Regex.IsMatch(sNewInstance.Trim(), @"^-?\d+(\.\d+)?$"))
            {//RunIDInstance_Force - Generate a new debug
                // The untrimmed value is stored in both fields.
                DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_Old = sNewInstance;
                // The flag is set only for the duration of the refresh call.
                DSConstantArea.ComandLineAtive=true;
                Default.RefreshOnDemand();
                DSConstantArea.ComandLineAtive = false;
            }
            else
            {
                DSUtilLog("[DS ERROR: ERL " + DSToolkitBase.LineNumber() + "] - " + "Invalid Instance ID", "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, false);
            }
        }

//*************************************************** Start a new App with smartflow
        public static void StartDsInstance(string execparam, string AlternateExecutableFullName = "", string AlternateAliasName = "")
        {
            if (string.IsNullOrEmpty(AlternateExecutableFullName))
            {
                // With no alternate, the current executable is started again.
                AlternateExecutableFullName = Application.ExecutablePath;
            }
            else if (!File.Exists(AlternateExecutableFullName))
            {
                // A path given without its extension is retried with ".exe" appended; if neither
                // exists, nothing is started.
                if (!File.Exists(AlternateExecutableFullName + ".exe"))
                {
                    DSUtilLog(string.Format("[DS ERROR: Start Instance {0}] - {1}\\{2}.exe not found", DSToolkitBase.LineNumber(), AlternateExecutableFullName, AlternateAliasName),
                "", DSConstantArea.ETLExecutableName, 1, true, false, false, false);
                    return;
                }
                AlternateExecutableFullName += ".exe";
            }
            //This proc its used in AgentProc and All related
            if (DSLog.TrackerDet && !execparam.Contains(" -dt"))
            {
                // TrackerDet takes priority over Tracker, and either is skipped when the arguments
                // already contain " -dt", a test " -dtd" also passes.
                execparam += " -dtd";
            }
            else if (DSLog.Tracker && !execparam.Contains(" -dt"))
            {
                execparam +=" -dt";
            }

            if (DSLog.bDebug_on && !execparam.Contains(" -d "))
            {
                // Example: "-r 42" with TrackerDet on, debug on and level 3 becomes "-r 42 -dtd -d
                // 3"; the " -d " test needs a trailing space, so a " -d" at the very end is not
                // detected.
                execparam += " -d";
                if (DSConstantArea.Active_Debug_Level > 0)
                {
                    execparam += string.Format(" {0}", DSConstantArea.Active_Debug_Level);
                }
            }
            DSSocket.LineTracker("    Start Instance ('" + AlternateExecutableFullName + "' " + execparam + ")", DSToolkitBase.LineNumber());
            DSUtilLog("              Run -> " + AlternateExecutableFullName + " with " + execparam, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_Mapping, false, false);
            // Created outside the try so the catch can dispose it.
            Process proc = new Process();
            try
            {
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                proc.StartInfo.FileName = AlternateExecutableFullName;
                // Shell execute must be off for standard output to be redirected.
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.Verb = "runas"; //Run as Administrator
                //
                if (!string.IsNullOrEmpty(execparam))
                {
                    proc.StartInfo.Arguments = execparam;
                }
                proc.Start();
                // No OutputDataReceived handler is attached here, so the lines are read and
                // dropped, which keeps the child's output pipe drained.
                proc.BeginOutputReadLine();
                try
                {
                    if (!string.IsNullOrEmpty(AlternateAliasName))
                    {
                        // SpinUntil has no timeout, so this returns only once the child shows a
                        // main window or has exited without one.
                        SpinWait.SpinUntil(() => proc.HasExited || proc.MainWindowHandle != IntPtr.Zero);

                        // The rename happens only when the child is still running.
                        if (!proc.HasExited)
                        {
                            SetWindowText(proc.MainWindowHandle, AlternateAliasName);
                        }
                    }
                    // The child is registered as dependent with the same -ui, -om, -pm and "-l "
                    // flags DSKillETL uses to spare processes.
                    if (proc.Id > 0)
                    {
                        if (execparam.Contains("-ui") ||
                    execparam.Contains("-om") || execparam.Contains("-pm") || execparam.Contains("-l "))
                        {//Dependents
                            // A PID already in the map, or a child that has exited before
                            // ProcessName is read, throws here and is ignored by the empty catch.
                            DSC.DatabaseObjects.LoadControl.RefreshControl.DependentControl.Add(int.Parse(proc.Id.ToString().Trim()), proc.ProcessName);
                        }
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Start failures are logged with the executable and arguments, and the method
                // returns without a signal to the caller.
                DSUtilLog(string.Format("[DS ERROR: Start Instance {0}] - {1}, {2} with {3}", DSToolkitBase.LineNumber(), ex.Message, AlternateExecutableFullName, execparam), GetExceptionInformation(ex),
    DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false);
                try
                { proc.Dispose(); }
                catch { }
            }
        }
    }
}
