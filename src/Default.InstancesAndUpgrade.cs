/*
 * Provides process and upgrade helpers for the application: stopping sibling instances and
 * services, launching new instances with command-line switches, refreshing public keys, and
 * replacing the running executable with a downloaded build. Kill decisions read each candidate's
 * command line through WMI and compare it against the shared run-instance values in
 * DSInstanceControl and an optional entity id. The upgrade runs in two phases through
 * SRV_Update_ETL: with no device name it copies the current executable and relaunches that copy;
 * with a device name it downloads the new build, swaps it in for the old file, and restarts
 * through StartDsInstance. A case-insensitive string replace extension closes the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using static EvveRo.RENBELIX.DSAgentServiceControl;
using ds.tools.lib;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Net.Http;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Returns true only when a certificate and chain are present, there are no SSL policy
        /// errors, the sender is an HttpWebRequest whose host equals the "DSHostUrl" section from
        /// DSCCrypto.ReadSection, and the certificate is an X509Certificate2. Because it demands
        /// SslPolicyErrors.None, it can only narrow what default validation accepts, never widen
        /// it.
        /// </summary>
        public static bool SelfSignedForServerHostEasy(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (certificate == null)
                return false;
            if (chain == null)
                return false;

            // Check for SSL policy errors
            if (sslPolicyErrors != SslPolicyErrors.None)
                return false;
            // Any other sender type, including null, falls through to the final false.
            var request = sender as System.Net.HttpWebRequest;
            if (request != null)
                return (request.RequestUri.Host == DSCCrypto.ReadSection("DSHostUrl")) && certificate is System.Security.Cryptography.X509Certificates.X509Certificate2;

            return false;
        }

        /// <summary>
        /// Entity_ID = Object that will be filtered
        /// If DSProcessRunID is 0 and Entity_ID is empty, it will be terminate all processes but the current one.</summary>
        public static void DSKillETL(string Entity_ID, string ArgumentFull)
        {
            // When a run id is active, RunIDInstance_Old is set from
            // DSInstanceControl.NewInstance() before scanning, and the loop below then matches
            // command lines against that value.
            if (DSInstanceControl.DSProcessRunID > 0)
            {
                // Use new instance to kill ETL's execution  
                DSInstanceControl.RunIDInstance_Old = DSInstanceControl.NewInstance();
            }

            // Takes one snapshot of all processes; processes started after this point are not
            // considered.
            var totlprocess = Process.GetProcesses();
            for (int i = 0; i < totlprocess.Length; i++)
            {
                bool a_equals_b = false;
                // Matches processes whose name equals the product name or starts with it, ignoring
                // case, so renamed copies such as "<product> upgrade" are included.
                if (totlprocess[i].ProcessName.ToLower() == Application.ProductName.ToLower()
                    || totlprocess[i].ProcessName.ToLower().StartsWith(Application.ProductName.ToLower()))
                {
                    // The current process is never killed; ids are compared as strings against
                    // DSConstantArea.EnvrmProcessID.
                    if (totlprocess[i].Id.ToString() != DSConstantArea.EnvrmProcessID.ToString())
                    {
                        // Command-line filtering applies only when a run id or an entity id is
                        // given. With neither, the else branch marks every matching process except
                        // the current one for killing.
                        if (DSInstanceControl.DSProcessRunID > 0 || !(string.IsNullOrEmpty(Entity_ID)))
                        {
                            // WMI is the source of the command line because Process does not
                            // expose other processes' arguments.
                            var query = string.Format("SELECT CommandLine FROM Win32_Process WHERE ProcessId = {0}", totlprocess[i].Id);
                            string commandLine = string.Empty;

                            // A WMI failure is swallowed and leaves commandLine empty, so that
                            // process is not matched and stays alive.
                            try
                            {
                                using (var searcher = new ManagementObjectSearcher(query))
                                using (var results = searcher.Get())
                                {
                                    foreach (var mo in results)
                                    {
                                        commandLine = mo["CommandLine"]?.ToString();
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                            }

                            if (!string.IsNullOrEmpty(commandLine))
                            {
                                if (DSInstanceControl.DSProcessRunID > 0)
                                {
                                    // a_equals_b is still false here, so this test always passes.
                                    // It matches when the command line contains a space followed
                                    // by the trimmed old instance id, skipping empty values and
                                    // "0".
                                    if (!a_equals_b)// From Service Only
                                    {
                                        if (!string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Old) && DSInstanceControl.RunIDInstance_Old.Trim() != "0")
                                        {
                                            if (commandLine.Contains(" " + DSInstanceControl.RunIDInstance_Old.Trim()))
                                                a_equals_b = true;
                                        }
                                    }
                                    // Otherwise it matches on a space followed by the current
                                    // DSProcessRunID.
                                    if (!a_equals_b)
                                        if (DSInstanceControl.DSProcessRunID > 0 && commandLine.Contains(string.Format(" {0}", DSInstanceControl.DSProcessRunID)))
                                            a_equals_b = true;
                                }
                                // With an entity id, the result ends up equal to whether the
                                // command line contains a space plus Entity_ID, whatever the
                                // run-id checks found. For example, with run id 42 and entity E1,
                                // "... 42 -e E1" is killed and "... 42 -e E2" is spared.
                                if (!string.IsNullOrEmpty(Entity_ID))
                                {
                                    if (!a_equals_b && commandLine.Contains(" " + Entity_ID)) a_equals_b = true;
                                    else if (a_equals_b && !commandLine.Contains(" " + Entity_ID)) a_equals_b = false;
                                }
                            }
                        }
                        else
                        { a_equals_b = true; }

                        if (a_equals_b)
                        {
                            // Kill is followed by WaitForExit so that files held by the process
                            // are released before the caller continues. Errors, such as the
                            // process having already exited, are ignored.
                            try
                            { totlprocess[i].Kill(); totlprocess[i].WaitForExit(); totlprocess[i].Dispose(); }
                            catch
                            { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Kills at most one process whose name matches sApplicationName case-insensitively, then
        /// stops any Windows service with exactly that service name. Each stage logs its own
        /// failure, and a failure in the first stage does not prevent the second.
        /// </summary>
        public static void DsKillApp(string sApplicationName)
        {
            try
            {
                var totlprocess = Process.GetProcesses();
                for (int i = 0; i < totlprocess.Length; i++)
                {
                    if (totlprocess[i].ProcessName.ToLower() == sApplicationName.ToLower())
                    {
                        totlprocess[i].Kill(); totlprocess[i].WaitForExit(); totlprocess[i].Dispose();
                        // The break stops after the first match, so further processes with the
                        // same name keep running.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DSUtilLog(string.Format("DS Error [DsKillApp,{0}]  Failed stop agent process! {1}", DSToolkitBase.LineNumber(), ex.Message), GetExceptionInformation(ex), gAppCnstETLProdNam, 1,
                    false, DSLog.bDebug_on, true);
            }

            // Stop agent service
            try
            {
                // Waits at most five seconds for the service to report Stopped.
                TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                var totlservice = ServiceController.GetServices();
                for (int i = 0; i < totlservice.Length; i++)
                {
                    // The service name comparison is ordinal and case-sensitive, unlike the
                    // process name comparison above.
                    if (totlservice[i].ServiceName == sApplicationName)
                    {
                        if (totlservice[i].CanStop && totlservice[i].Status != ServiceControllerStatus.Stopped)
                        {
                            totlservice[i].Stop();
                            // WaitForStatus throws a timeout exception if Stopped is not reached
                            // within the timeout, and the catch below logs it.
                            totlservice[i].WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DSUtilLog(string.Format("DS Error [DsKillApp,{0}]  Failed stop agent service! {1}", DSToolkitBase.LineNumber(), ex.Message), GetExceptionInformation(ex), gAppCnstETLProdNam, 1,
                    false, DSLog.bDebug_on, true);
            }
        }

        /// <summary>
        /// Change the way that to will determine the time communication between "Mapping" and "Repository".
        /// This information is used to determine to change the Instance
        /// </summary>
        public static void StartInstanceDebug(string sNewInstance)
        {
            // Accepts an optional minus sign, digits and an optional decimal part, such as "12",
            // "-3" or "1.5". Values like "12a" or "" are logged as invalid. A null argument throws
            // at Trim.
            if (Regex.IsMatch(sNewInstance.Trim(), @"^-?\d+(\.\d+)?$"))
            {
                string sInst = sNewInstance;
                // The untrimmed input is stored as both the forced and the old instance id.
                DSInstanceControl.RunIDInstance_Force = sInst;
                DSInstanceControl.RunIDInstance_Old = sInst;
                // ComandLineAtive is raised only for the duration of RefreshOnDemand.
                DSConstantArea.ComandLineAtive = true;
                RefreshOnDemand();
                DSConstantArea.ComandLineAtive = false;
            }
            else
            {
                DSUtilLog("[DS ERROR: ERL " + DSToolkitBase.LineNumber() + "] - Invalid Instance ID", "",
                            gAppCnstETLProdNam, 1, false, DSLog.bDebug_on);
            }
        }
        /// <summary>
        /// Launches an executable with execparam, defaulting to this application's path. When an
        /// alias is given, it renames the new window to the alias. Launches carrying the -ui, -om,
        /// -pm or "-l " switches are registered as dependent processes in RefreshControl.
        /// </summary>
        public static void StartDsInstance(string execparam, string AlternateExecutableFullName = "", string AlternateAliasName = "")
        {
            Process proc = new Process();
            // allow execute aleternet Application full name
            if (string.IsNullOrEmpty(AlternateExecutableFullName))
                AlternateExecutableFullName = Application.ExecutablePath;
            else
                if (!File.Exists(AlternateExecutableFullName))
            {
                // A missing alternate path is retried with ".exe" appended. For example,
                // "C:\App\Helper" resolves to "C:\App\Helper.exe" if that file exists; otherwise
                // the error is logged and nothing starts.
                if (!File.Exists(AlternateExecutableFullName + ".exe"))
                {
                    DSUtilLog(
                    string.Format("[DS ERROR: Start Instance {0}] - {1}\\{2}.exe not found",
                        DSToolkitBase.LineNumber(), AlternateExecutableFullName, AlternateAliasName),
                    "", gAppCnstETLProdNam, 1, true);
                    return;
                }
                AlternateExecutableFullName += ".exe";
            }
            DSUtilLog("              Run -> " + AlternateExecutableFullName + " with " + execparam, "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_Mapping);
            // Parameters are saved before the launch so that the child reads current values.
            DSCParameters.SaveParameters();
            try
            {
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                proc.StartInfo.FileName = AlternateExecutableFullName;
                // Output redirection requires UseShellExecute to be false.
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.Verb = "runas";
                if (!string.IsNullOrEmpty(execparam))
                {
                    proc.StartInfo.Arguments = execparam;
                }
                proc.Start();
                // Standard output is read asynchronously so the redirected pipe keeps draining. No
                // OutputDataReceived handler is attached in this method.
                proc.BeginOutputReadLine();
                try
                {
                    if (!string.IsNullOrEmpty(AlternateAliasName))
                    {
                        // SpinUntil has no timeout here, so the call blocks until the child either
                        // exits or creates a main window.
                        SpinWait.SpinUntil(() => proc.HasExited || proc.MainWindowHandle != IntPtr.Zero);
                        if (!proc.HasExited)
                            SetWindowText(proc.MainWindowHandle, AlternateAliasName);

                    }
                    if (proc.Id > 0)
                    {
                        // Only launches with these switches are tracked in DependentControl, keyed
                        // by process id and storing the process name.
                        if (execparam.Contains("-ui") || execparam.Contains("-om") || execparam.Contains("-pm") || execparam.Contains("-l "))
                        {
                            // The id round-trips through a string back to int; the value is
                            // unchanged.
                            DatabaseObjects.LoadControl.RefreshControl.DependentControl.Add(int.Parse(proc.Id.ToString().Trim()), proc.ProcessName);
                        }
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                DSUtilLog(
                    string.Format("[DS ERROR: Start Instance {0}] - {1}, {2} with {3}",
                        DSToolkitBase.LineNumber(), ex.Message, AlternateExecutableFullName, execparam),
                    GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
                // The Process object is disposed only on a failed start. Errors inside the inner
                // try, such as a null execparam at Contains, are silently swallowed.
                try { proc.Dispose(); } catch { }
            }
        }

        #region Upgrade ETL
        /// <summary>
        /// Reloads public-key entries through GetPubKeyInDB, then downloads each entry's file by
        /// URL. Whenever pubkeyToUpdate is non-empty afterwards, it stores that key on the entry
        /// and writes the entry back through UpdatePubKeyInDB.
        /// </summary>
        public static void UpdatePublicKey()
        {
            DSAgentServiceControl.GetPubKeyInDB("");
            // ToList iterates a copy of the entries, so changes made to dicPubKey during the loop
            // do not break enumeration.
            foreach (var item in dicPubKey.ToList())
            {
                // The file name is the last '/' segment of the URL; for "a/b/c.pub", kv ends with
                // "c.pub".
                var kv = item.Value.URL.Split('/');
                Download_SomeFile(kv[kv.Length - 1], item.Value.Alias);
                // pubkeyToUpdate is read after every download, so a value left from an earlier
                // entry would also apply to later ones.
                if (!string.IsNullOrEmpty(pubkeyToUpdate))
                {
                    item.Value.PublicKey = pubkeyToUpdate;
                    DSAgentServiceControl.UpdatePubKeyInDB(item.Value);
                }
            }
        }
        /// <summary>
        /// Runs UpdateAgent, then logs success or failure according to whether the agent service is
        /// running afterwards.
        /// </summary>
        public static void SRV_Update_Agent(string EntityID, string EntityKey)
        {
            DSAgentServiceControl.UpdateAgent();
            if (DSAgentServiceControl.CheckIfAgentServiceIsRunning())
                DSUtilLog(gAppEnv_DeviceUserName + ": DsAgent Service upgraded successfully completed.", "",
                    gAppCnstETLProdNam, 39, true, false, true);
            else
                DSUtilLog(gAppEnv_DeviceUserName + ": DsAgent Service upgraded failue.", "",
                    gAppCnstETLProdNam, 39, true, false, true);
        }
        /// <summary>
        /// Two-phase self-upgrade. With an empty Devicename, it copies the running executable to a
        /// sibling file and starts that copy with -ue, -dv and -ex (the current process name), then
        /// returns. Otherwise, it downloads the build selected by DSUL_Type, kills matching
        /// processes, backs up the old executable under OldVersions, moves the new file into place,
        /// and restarts with -uc.
        /// </summary>
        public static void SRV_Update_ETL(string Devicename, string AlternateName, int DSUL_Type, string EntityID, string EntityKey)
        {
            try
            { 
                // PathDirectoryWork is concatenated directly with "OldVersions\", so it must end
                // with a backslash.
                if (!Directory.Exists(PathDirectoryWork + @"OldVersions\"))
                {
                    CreateFolders(PathDirectoryWork + @"OldVersions\");
                }
                string AgPath = string.Empty;
                // Example: with the executable at C:\App\Tool.exe and AlternateName "Helper", the
                // name becomes "C:\App\Helper.exe". An empty name becomes "ETL+ upgrade.exe".
                if (string.IsNullOrEmpty(AlternateName))
                    AlternateName = "ETL+ upgrade.exe";
                else
                    if (!string.IsNullOrEmpty(AlternateName) && !AlternateName.ToLower().Contains(".exe"))
                    AlternateName = Application.ExecutablePath.Replace(System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToString() + ".exe",
                        AlternateName + ".exe");

                
                // AgPath is the executable's directory including the trailing backslash, for
                // example "C:\App\".
                AgPath = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(@"\") + 1);
                if (!Directory.Exists(AgPath))
                {
                    CreateFolders(AgPath);
                }
                // These two steps reduce any form of the name to a bare file name without ".exe",
                // for example "Helper" or "ETL+ upgrade".
                if (AlternateName.Contains("\\"))
                {
                    AlternateName = AlternateName.Substring(AlternateName.LastIndexOf(@"\") + 1);
                }
                if (AlternateName.ToLower().EndsWith(".exe"))
                    AlternateName = AlternateName.Substring(0, AlternateName.Length - 4);

                // The Windows service is stopped before either phase, including the
                // copy-and-relaunch phase.
                DSAgentServiceControl.StopWindowsService();

                var docPath = AgPath + AlternateName + ".exe";
                if (string.IsNullOrEmpty(Devicename))
                {
                    try
                    {
                        // Deleting first and then testing existence catches a locked file: if it
                        // survives the delete, UPG 0006 is logged and no copy is launched.
                        SafeFileDelete(docPath);
                        if (!File.Exists(docPath))
                        {
                            File.Copy(Application.ExecutablePath, docPath);
                            // The copy runs from AgPath under the alternate name, so it can
                            // replace the original executable, which is no longer the running
                            // file.
                            StartDsInstance(
                                (string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Id) ? "" : "-e " + DSSecurity.User_Select_Entity_Id + " ")
                                + "-ue -dv " + gAppEnv_DeviceUserName + " -ex " + System.Diagnostics.Process.GetCurrentProcess().ProcessName, docPath);
                        }
                        else
                            DSUtilLog("[DS ERROR : UPG 0006] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 1, true, false, true);
                    }
                    catch
                    {
                        DSUtilLog("[DS ERROR : UPG 0005] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 1, true, false, true);
                    }
                    return;
                }
                // Pauses for 1.5 times DefaultTimeThreadSleep before starting the replacement
                // phase.
                Thread.Sleep((int)(1.5 * DSConstantArea.DefaultTimeThreadSleep));
                // The target version is looked up only if it is not already known. Lookup order is
                // EntityKey, then EntityID, then vEntity_Key, restricted to enabled entities; a
                // NULL version reads as ''.
                if (string.IsNullOrEmpty(vEntity_MetadataETLVersion))
                {
                    if (!string.IsNullOrEmpty(EntityKey))
                        vEntity_MetadataETLVersion = MainConnector.MetaDataSystem.ExecuteScalar_String(
                            "SELECT Top 1 COALESCE([MetadataETLVersion],'') FROM Entity WITH (NOLOCK) " +
                            " WHERE Entity.[Enabled] = 1 " +
                            " AND Entity.Entity_Key = '" + EntityKey.DSQuotMarks() + "'", true);
                    else
                        if (!string.IsNullOrEmpty(EntityID))
                        vEntity_MetadataETLVersion = MainConnector.MetaDataSystem.ExecuteScalar_String(
                            "SELECT Top 1 COALESCE([MetadataETLVersion],'') FROM Entity WITH (NOLOCK) " +
                            " WHERE Entity.[Enabled] = 1 " +
                            " AND Entity.EntityID = '" + EntityID.DSQuotMarks() + "'", true);
                    else
                        if (!string.IsNullOrEmpty(vEntity_Key))
                        vEntity_MetadataETLVersion = MainConnector.MetaDataSystem.ExecuteScalar_String(
                            "SELECT Top 1 COALESCE([MetadataETLVersion],'') FROM Entity WITH (NOLOCK) " +
                            " WHERE Entity.[Enabled] = 1 " +
                            " AND Entity.Entity_Key = '" + vEntity_Key.DSQuotMarks() + "'", true);
                }
                string ETLPlusUpgradeSourceFile = AlternateName;
                // DSUL_Type 32 selects the "pelvotoretlplus32" key entry; any other value selects
                // "pelvotoretlplus".
                aliasToDownload = DSUL_Type == 32 ? "pelvotoretlplus32" : "pelvotoretlplus";

                // If dicPubKey has no such alias, the indexer throws and the outer catch logs UPG
                // 0004.
                string etldestiny = dicPubKey[aliasToDownload].URL;
                // From here on, AgPath is the directory returned by GetRegistryValue rather than
                // the executable's own folder.
                AgPath = GetRegistryValue();
                if (!Directory.Exists(AgPath))
                {
                    CreateFolders(AgPath);
                }
                try
                {
                    // Spaces become underscores, followed by a timestamp suffix with milliseconds,
                    // so each attempt gets distinct download and backup names.
                    string NmFileEspecific = string.Format("{0}{1:_yyyyMMdd_HHmmss.fff}", AlternateName.Replace(" ", "_"), DateTime.Now);
                    // docPath_Old is the file being replaced, docPath_New is the download target
                    // in the work folder, and docPath_OldVersions is the backup location.
                    var docPath_Old = AgPath + ETLPlusUpgradeSourceFile + ".exe";
                    var docPath_New = PathDirectoryWork + NmFileEspecific + ".exe";
                    var docPath_OldVersions = PathDirectoryWork + @"OldVersions\" + NmFileEspecific + "_Old.exe";

                    SafeFileDelete(docPath_New);
                    // If the download target cannot be cleared, UPG 0001 is logged but the code
                    // carries on, and the existence check below then proceeds with the file
                    // already there.
                    if (!File.Exists(docPath_New))
                    {
                        // Donwload from DSServer
                        try
                        {
                            using (WebClient client = new WebClient())
                            {
                                try
                                {
                                    // Registers the SelfSignedForServerHost callback globally for
                                    // the duration of the first download attempt.
                                    ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(SelfSignedForServerHost);

                                    client.DownloadFile(new Uri(etldestiny), docPath_New);
                                }
                                catch (Exception E)
                                {
                                    DSUtilLog("      Error trying to download or move ETL+ file." + E.Message, "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_Mapping);
                                    // On failure, the callback is removed and the download is
                                    // tried once more without it. If this retry throws, the outer
                                    // catch logs UPG 0004 and returns.
                                    ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(SelfSignedForServerHost);
                                    DSUtilLog("      Trying FORCED download ETL+ file!!", "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_Mapping);
                                    client.DownloadFile(new Uri(etldestiny), docPath_New);
                                }
                                finally
                                {
                                    // Delegate equality by target and method means this new
                                    // instance removes the one added earlier; removing one that is
                                    // absent has no effect.
                                    ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(SelfSignedForServerHost);
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            DSUtilLog("[DS ERROR : UPG 0004] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ") (" + etldestiny + ")", GetExceptionInformation(ex1).ToString(),
                                gAppCnstETLProdNam, 1, true, false, true);
                            return;
                        }
                    }
                    else
                    {
                        DSUtilLog("[DS ERROR : UPG 0001] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "",
                            gAppCnstETLProdNam, 1, true, false, true);
                    }
                    if (File.Exists(docPath_New))
                    {
                        // file found , try move, if already exist
                        // we believe the file is down in full, so, its a valid
                        // file...

                        // Stop service / close all process ETL
                        try
                        {
                            // Every process whose name equals or starts with the target name,
                            // ignoring case, is killed and waited for, so the old file is no
                            // longer locked.
                            Process[] totlprocess = Process.GetProcesses();
                            for (int i = 0; i < totlprocess.Length; i++)
                            {
                                if (totlprocess[i].ProcessName.ToLower() == ETLPlusUpgradeSourceFile.ToLower()
                                    || totlprocess[i].ProcessName.ToLower().StartsWith(ETLPlusUpgradeSourceFile.ToLower()))
                                { totlprocess[i].Kill(); totlprocess[i].WaitForExit(); totlprocess[i].Dispose(); }
                                // The backup move is attempted inside the loop on each pass; once
                                // it succeeds, File.Exists turns false and no further moves
                                // happen.
                                if (File.Exists(docPath_Old))
                                {
                                    try
                                    { File.Move(docPath_Old, docPath_OldVersions); }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception ex3)
                        {
                            DSUtilLog("[DS ERROR : UPG 0011] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(ex3).ToString(),
                                gAppCnstETLProdNam, 1, true, false, true);
                        }
                        if (File.Exists(docPath_New))
                        {
                            try
                            {
                                // The move is attempted again after the loop in case the file was
                                // still locked during the loop or the loop ended early.
                                if (File.Exists(docPath_Old))
                                {
                                    try
                                    { File.Move(docPath_Old, docPath_OldVersions); }
                                    catch
                                    {
                                    }
                                }
                                // If no backup exists at this point, the running executable is
                                // copied there instead.
                                if (!File.Exists(docPath_OldVersions))
                                {
                                    try
                                    { File.Copy(Application.ExecutablePath, docPath_OldVersions); }
                                    catch
                                    {
                                    }
                                }
                                // File.Move fails if docPath_Old still exists, for example when
                                // the backup move failed; that failure is logged as UPG 0009.
                                File.Move(docPath_New, docPath_Old);
                            }
                            catch (Exception ex2)
                            {
                                DSUtilLog("[DS ERROR : UPG 0009] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(ex2).ToString(),
                                    gAppCnstETLProdNam, 1, true, false, true);
                            }
                        }
                    }
                    else
                    {
                        DSUtilLog("[DS ERROR : UPG 0002] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "",
                            gAppCnstETLProdNam, 1, true, false, true);
                        return;
                    }
                    // Clear tempoary files 

                    SafeFileDelete(docPath_New);

                }
                catch (Exception ex)
                {
                    // Something could not be happened
                    DSUtilLog("[DS ERROR : UPG 0003] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(ex).ToString() + etldestiny,
                        gAppCnstETLProdNam, 1, true, false, true);
                    return;
                }
                // Logs the new version if it is known, then restarts the upgraded executable from
                // AgPath with the -uc switch and the device name.
                DSUtilLog(gAppEnv_DeviceUserName + ": ETL+ upgraded " + (string.IsNullOrEmpty(vEntity_MetadataETLVersion) ? "" : "to  " + vEntity_MetadataETLVersion + " ")
                    + " (from " + gAppCnstETLVersion + ")", "",
                    gAppCnstETLProdNam, 39, true, false, true);
                // re-open current instance  
                StartDsInstance(
                    (string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Id) ? "" : "-e " + DSSecurity.User_Select_Entity_Id + " ")
                    + "-uc " + gAppEnv_DeviceUserName, AgPath + AlternateName + ".exe");
            }
            catch (Exception ex4)
            {
                // Something could not be happened
                DSUtilLog("[DS ERROR : UPG 0004] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(ex4).ToString(),
                    gAppCnstETLProdNam, 1, true, false, true);
            }
        }
        #endregion Upgrade ETL

        #region String Extension

        /// <summary>
        /// Method Replace, Change old for new, Insensitive.</summary>
        public static string DSReplace(this string stringBase, string oldChar, string newChar, StringComparison sComparison)
        {
            // Replaces every occurrence of oldChar using the given comparison. For example,
            // "aXbx".DSReplace("x", "yy", OrdinalIgnoreCase) yields "ayybyy".
            string ii = stringBase;
            int i = ii.IndexOf(oldChar, sComparison);
            for (; i != -1; i = ii.IndexOf(oldChar, i, sComparison))
            {
                ii = ii.Remove(i, oldChar.Length);
                ii = ii.Insert(i, newChar);
                // Advancing past the inserted text keeps the next search from matching inside
                // newChar. In the example, i moves from 1 to 3, then from 4 to 6, where the search
                // returns -1.
                i += newChar.Length;
            }
            return ii;
        }
        #endregion
    }
}
