/*
 * Controls the agent Windows service and replaces its executable. It checks whether the service
 * runs, starts it through ServiceController, stops it by killing its process, and downloads a new
 * executable over HTTPS. Download URLs come from Default.dicPubKey, which GetPubKeyInDB fills from
 * the PublicKey table, so that table must be loaded with the alias before any download. A new file
 * lands in Default.PathDirectoryWork first and is then moved into the install folder that
 * GetRegistryValue finds. UpdateAgent chains stop, download and start, and asks the user first
 * only when a UI is active.
 */
using System;
using System.Net;
using System.Net.Security;
using System.ServiceProcess;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using System.IO;
using ds.tools.lib;

using Microsoft.Win32;

namespace EvveRo.RENBELIX
{
    public static class DSAgentServiceControl
    {
        /// <summary>
        /// Reads the file version of the assembly file that holds this class, not the version of
        /// the installed service.
        /// </summary>
        public static string AgentServiceVersion
        {
          get
            {
               return
                FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;   
            }
        }

        /// <summary>
        /// True when Default.DSThisRunningApplication reports one of the names in
        /// Default.AppServiceAgentNameArray as running; start, stop and restart all gate on this
        /// check.
        /// </summary>
        public static bool CheckIfAgentServiceIsRunning()
        {
            return Default.DSThisRunningApplication(Default.AppServiceAgentNameArray);
        }

        /// <summary>
        /// Acts only when the running check reports the service down. Any failure, such as a
        /// missing service or a wait that times out, is logged as an error and swallowed, so
        /// callers get no signal.
        /// </summary>
        public static void StartWindowsService(bool bRequested = false)
        {
          try
            {
                if (CheckIfAgentServiceIsRunning() == false)
                {
                    ServiceController sc = new ServiceController(Default.AppServiceAgentName);
                    // Each wait below gets up to 10000 ms; WaitForStatus throws a
                    // System.ServiceProcess.TimeoutException when the status is not reached in
                    // time, which lands in the catch.
                    TimeSpan timeout = TimeSpan.FromMilliseconds(10000);

                    // Uses the status from the service manager, so a service already Running there
                    // is left alone even when the process check said otherwise.
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                       sc.Close();
                       // A stop still pending after StopWindowsService must finish first; if
                       // Stopped is not reached within the timeout, the start is skipped and the
                       // error logged.
                       sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);                              
                       sc.Start();
                       // Blocks until Running or the timeout, so the caller returns with the
                       // service up or with an error logged.
                       sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                }
            }
            catch 
            {
              Default.DSUtilLog("      " + "Error starting the " + Default.AppServiceAgentName + ".", "_", Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.DSS_ERROR, true, ds.tools.lib.DSLog.bDebug_on, false, true, 0, 0);
            }
        }

        /// <summary>
        /// Stops the service by killing its process through Default.DsKillApp rather than through
        /// the service manager, and only when the running check reports it up.
        /// </summary>
        public static void StopWindowsService()
        {
          if (CheckIfAgentServiceIsRunning())
            {
             Default.DsKillApp(Default.AppServiceAgentName);  
            }
        }

        /// <summary>
        /// Runs the full update: stop, download into place, start. With a UI active it asks first;
        /// on No it does nothing and still returns true. It returns false only when an exception
        /// escapes, because the download and start steps catch their own errors.
        /// </summary>
        public static bool UpdateAgent()
        {
          try
          {
            using (WebClient webc = new WebClient())
            {
              if ((!DSConstantArea.UIAtive) || 
                  (MessageBox.Show("New update available for PelvoTor Agent Service! Do you want install it?", "PelvoTor Update Warning", MessageBoxButtons.YesNo, 
                   MessageBoxIcon.Question) == DialogResult.Yes))
              {
                  // The running executable must be stopped first so that the download step can
                  // delete the old file and move the new one into its place.
                  StopWindowsService();
               
                  Download_PelvoTorAgent();

                  StartWindowsService();
              }
            }
            return true;
          }
          catch
          {
             Default.DSUtilLog("      " + "Error verifying to Update DsAgent Service.", "_", Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, true, 0, 0);
            return false;
          }

        }

        /// <summary>
        /// Stops the agent service and starts it again, so it reads the saved settings.
        /// </summary>
        public static void RestartAgent()
        {
            StopWindowsService();
            // StartWindowsService waits up to 10 seconds for the Stopped status before starting,
            // which covers the delay after the process is killed.
            StartWindowsService(true);
        }

        /// <summary>
        /// Update for an agent service that could not be stopped: its file is in use, so the new
        /// one is only downloaded into the work folder. True when the file is there.
        /// </summary>
        public static bool UpdateAgentAlternative()
        {
            Download_SomeFile("PelvoTorAgentService.exe", "pelvotoragentservice");
            // Success is judged by existence alone, so a file left from an earlier download also
            // gives true.
            return File.Exists(Default.PathDirectoryWork + "PelvoTorAgentService.exe");
        }

        /// <summary>
        /// Built once when the class is first used, from the DSUrl entry that ReadSection decrypts;
        /// if that read fails it holds just the bare file name.
        /// </summary>
        public static string FileDownAgent = RENBELIXCrypto.ReadSection("DSUrl") + "PelvoTorAgentService.exe";

        /// <summary>
        /// Downloads the agent executable into the work folder, then swaps it in for the copy in
        /// the install folder and marks it hidden. A failed first attempt is retried once without
        /// the certificate callback. If the retry throws too, the finally block still runs and the
        /// outer catch logs the error.
        /// </summary>
        public static void Download_PelvoTorAgent()
        {
            try
            {
                // Install folder from GetRegistryValue, always ending in a backslash.
                string pathOrig = GetRegistryValue();
                string _filename = pathOrig + "PelvoTorAgentService.exe";
                string filePathCur = Default.PathDirectoryWork + "PelvoTorAgentService.exe";

                using (WebClient webclt = new WebClient())
                {
                    try
                    {
                        // The callback is attached to ServicePointManager for the whole process,
                        // so it applies to every HTTPS request made while it is attached.
                        ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(Default.SelfSignedForServerHost);

                        // The alias is stored in shared state before the lookup; the URL comes
                        // from the entry that GetPubKeyInDB loaded under that alias.
                        Default.aliasToDownload = "pelvotoragentservice";
                        Uri downloadURL = new Uri(Default.dicPubKey[Default.aliasToDownload].URL);
                        webclt.DownloadFile(downloadURL, filePathCur);
                    }
                    catch (Exception e)
                    {
                        Default.DSUtilLog("      " + "Error trying to download or move AgentService file." + e.Message,
                                 "_", Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);

                        // The retry runs after the callback is detached, so it depends on default
                        // certificate validation.
                        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(Default.SelfSignedForServerHost);

                        Default.DSUtilLog("      " + "Trying FORCED download AgentService file!!",
                                "_", Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);

                        Default.aliasToDownload = "pelvotoragentservice";
                        Uri downloadURL = new Uri(Default.dicPubKey[Default.aliasToDownload].URL);
                        webclt.DownloadFile(downloadURL, filePathCur);

                    }
                    finally
                    {
                        // The swap runs whenever a file sits in the work folder, including one
                        // left over from an earlier run.
                        if (File.Exists(filePathCur))
                        {
                            try
                            {
                                // The old executable must be gone before File.Move, which does not
                                // overwrite. If the delete fails, the error is logged and the
                                // existence check below skips the move, so the new file stays in
                                // the work folder.
                                Default.SafeFileDelete(_filename);
                            }
                            catch
                            {
                                Default.DSUtilLog("      " + "Error trying delete AgentService file.", "_", Default.gAppCnstETLProdNam,(int) DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, true, 0, 0);
                            }


                            if (File.Exists(_filename) == false)
                            {
                                File.Move(filePathCur, _filename);
                                try
                                {
                                    if (File.Exists(_filename))
                                    {
                                        FileAttributes attrib = File.GetAttributes(_filename);

                                        // Tests the flag by its name in the attribute string; for
                                        // example "Archive, Hidden" contains "Hidden".
                                        if (!attrib.ToString().Contains(FileAttributes.Hidden.ToString()))
                                        {
                                            // Set to hidden
                                            attrib |= FileAttributes.Hidden;
                                            File.SetAttributes(@_filename, attrib);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                          Default.DSUtilLog("      " + "Error trying to download AgentService file.", "_",
                                    Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
                        }

                        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(Default.SelfSignedForServerHost);
                    }
                }

            }
            catch
            {

              Default.DSUtilLog("      " + "Error trying to download AgentService file.", "_",
                           Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, true, 0, 0);
             }
        }

        /// <summary>
        /// Downloads the file registered under _aliasToDownload in Default.dicPubKey into the work
        /// folder as _filename. It pauses for 30 percent of DSConstantArea.DefaultTimeThreadSleep
        /// before and after the download; with 1000 ms, each pause is (int)(1000 * .3) = 300 ms.
        /// Errors are logged and swallowed, and the file is never moved.
        /// </summary>
        public static void Download_SomeFile(string _filename, string _aliasToDownload)
        {
            try
            {
                string pathOrig = GetRegistryValue();
                string filePathCur = Default.PathDirectoryWork + _filename;

                using (WebClient webclt = new WebClient())
                {
                    try
                    {
                        // Uses the SelfSignedForServerHostMock callback, not the one the agent
                        // download attaches, and detaches it in the finally block.
                        ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(Default.SelfSignedForServerHostMock);

                        Uri downloadURL = new Uri(Default.dicPubKey[_aliasToDownload].URL);
                        System.Threading.Thread.Sleep((int)(DSConstantArea.DefaultTimeThreadSleep * .3));
                        webclt.DownloadFile(downloadURL, filePathCur);
                        System.Threading.Thread.Sleep((int)(DSConstantArea.DefaultTimeThreadSleep * .3));
                    }
                    catch(Exception e)
                    {

                      Default.DSUtilLog("      " + "Error trying to download mock file." + e.Message, "_",
                          Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
                    }
                    finally
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(Default.SelfSignedForServerHostMock);
                    }
                }
            }
            catch
            {
               Default.DSUtilLog("      " + "Error trying to update public keys.", "_",
                           Default.gAppCnstETLProdNam, (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, true, 0, 0);
            }
        }

        /// <summary>
        /// Opens HKEY_LOCAL_MACHINE in the 64-bit view on a 64-bit OS, so a 32-bit process still
        /// reads the native keys. Returns null when the subkey does not exist and the base key when
        /// keyPath is empty; the caller owns and disposes the result.
        /// </summary>
        public static RegistryKey GetRegistryKey(string keyPath)
        {
            RegistryKey lm =
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32));

            {
                if (!String.IsNullOrEmpty(keyPath))
                    return lm.OpenSubKey(keyPath);
                else
                    return lm;
            }
        }

        /// <summary>
        /// Finds the install folder: the InstallPath value under the software key, or
        /// Default.PathDirectoryAPPD when the key is missing. The result is given a trailing
        /// backslash and is replaced by the running executable's folder when it does not exist.
        /// </summary>
        public static string GetRegistryValue()
        {
            string _name = "InstallPath";
            string _dir = string.Empty;

            using (RegistryKey _rkey = GetRegistryKey("SOFTWARE\\PelvoTor"))
            {
                if (_rkey!=null) { _dir = _rkey.GetValue(_name).ToString();}
                else { _dir = Default.PathDirectoryAPPD; };
            };

            // Adds the separator so callers can append file names; for example "C:\Apps" becomes
            // "C:\Apps\", and an empty value stays empty.
            if ((string.IsNullOrEmpty(_dir) == false) && (!_dir.EndsWith("\\"))) { _dir = _dir + "\\"; }
            // Keeps everything up to and including the last backslash; for example "C:\Apps\x.exe"
            // gives "C:\Apps\".
            if (!Directory.Exists(_dir)) { _dir = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf("\\") + 1); }

            return _dir;
        }

        /// <summary>
        /// Reloads Default.dicPubKey from the PublicKey table. The dictionary is cleared first, so
        /// a failed query leaves it empty or partly filled. An empty alias loads every row;
        /// otherwise only the row matching the lower-cased alias is loaded. Errors are logged, not
        /// thrown.
        /// </summary>
        public static void GetPubKeyInDB(string alias="")
        {
            try
            {
                Default.dicPubKey.Clear();

                string _cmdCommand = "SELECT [Alias],[URL],[PublicKeyString] as PublicKey FROM [PublicKey]";
                // The alias filter is appended only when an alias is given, and its value is
                // passed as a parameter.
                _cmdCommand += ((alias=="")?"": " WHERE [Alias] = @alias");

                using (SqlConnection _conn = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                   _conn.Open();
                  // CommandTimeout 0 lets the command wait without a time limit.
                  using (SqlCommand _cmd = new SqlCommand(_cmdCommand, _conn) { CommandTimeout = 0 })
                  {
                    if (alias != "") { _cmd.Parameters.AddWithValue("@alias", alias.ToLower()); }

                    SqlDataReader _rdr = _cmd.ExecuteReader();
                    while (_rdr.Read())
                    {
                      // Alias and URL are trimmed because Alias is the dictionary key and URL
                      // feeds new Uri; the key text is kept exactly as stored.
                      DSPublicKey _DsPubKey = new DSPublicKey
                      {
                          Alias = _rdr["Alias"].ToString().Trim(),
                          URL = _rdr["URL"].ToString().Trim(),
                          PublicKey = _rdr["PublicKey"].ToString()
                      };

                      Default.dicPubKey.Add(_DsPubKey.Alias, _DsPubKey);
                    }
                  }
                }
            }
            catch (Exception e) 
            {
              Default.DSUtilLog(string.Format("[DS ERROR: GetPubKeyInDB {0}] - {1}", DSToolkitBase.LineNumber(), e.Message), 
                   Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, 
                   (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
            }
        }

        /// <summary>
        /// Writes a key back by alias. Null fields become empty strings, and an alias with no
        /// matching row updates nothing without error. Unlike GetPubKeyInDB, the alias is used as
        /// given and is not lower-cased. Failures are logged, not thrown.
        /// </summary>
        public static void UpdatePubKeyInDB(DSPublicKey pubkey)
        {
            try
            {
                using (SqlConnection _conn = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                   _conn.Open();
                  using (SqlCommand _cmd = new SqlCommand(@"UPDATE [PublicKey] SET [PublicKeyString] = @publicKey WHERE [Alias] = @alias", _conn) { CommandTimeout = 0 })
                  {
                    _cmd.Parameters.AddWithValue("@publicKey", pubkey.PublicKey ?? string.Empty);
                    _cmd.Parameters.AddWithValue("@alias", pubkey.Alias ?? string.Empty);
                    _cmd.ExecuteNonQuery();
                  }
                }
            }
            catch (Exception e) 
            {
              Default.DSUtilLog(string.Format("[DS ERROR: UpdatePubKeyInDB {0}] - {1}", DSToolkitBase.LineNumber(), e.Message),
                   Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, 
                   (int)DatabaseObjects.RegisterEvent.Evento.AgentService, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
            }
        }


    }
}
