/*
 * Coordinates shared state between this desktop application, a metadata SQL Server database and
 * the local machine. Entity rows carry a user lock column and a process marker column. User_Lock
 * claims or checks the lock and compares the stored statement date with the in-memory version,
 * User_UnLock clears locks, and MarkerCpuID stamps the row with the current process ID. Other
 * helpers build the shared work folder, detect and update the agent Windows service, and download
 * files over HTTPS while a certificate validation callback is attached. Most methods read and
 * write static fields of the partial class and report failures through DSUtilLog rather than
 * throwing.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using ds.tools.lib;
using System.ServiceProcess;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Does nothing when either the process ID or the key is null or empty. The key is parsed
        /// with int.Parse and interpolated into the SQL text, so a non-numeric key throws
        /// FormatException before any query runs. The process ID travels as a parameter.
        /// </summary>
        static public void MarkerCpuID(this string sEntity_Key)
        {
            if (string.IsNullOrEmpty(DSConstantArea.EnvrmIdPrcss) || string.IsNullOrEmpty(sEntity_Key)) { return; }

            // there is no Party here so we should not prefix databasename
            string SQL = $@"-- Marker Cpu ID, review to use AgentId code* 
                UPDATE [Entity] SET RefreshingCpuID = @RefreshingCpuID, UpdatedAt = getdate() 
                                WHERE Entity_Key = {int.Parse(sEntity_Key)} and 
                                (RefreshingCpuID <> @RefreshingCpuID or RefreshingCpuID is null);";

            // The same parameter feeds both SET and WHERE. A row that already holds this process
            // ID is skipped, so its UpdatedAt stays unchanged. A null marker still counts as
            // different.
            SqlParameter[] Cpu_Para = { new SqlParameter("@RefreshingCpuID", SqlDbType.NChar, 200) { Value = DSConstantArea.EnvrmIdPrcss } };
            // The affected-row result is discarded, so callers cannot tell a missing Entity row
            // from a successful stamp.
            _ = MainConnector.MetaDataSystem.ExecuteNonQuery(SQL,
                            MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                            MainConnector.MetaDataSystem.LogOn,
                            MainConnector.MetaDataSystem.RetryCommand_On,
                            Cpu_Para);
        }

        /// <summary>  
        /// Locks or releases the entity for the current user
        /// </summary>
        /// <param name="sEntity_Key"></param>
        /// <param name="sEntity_lock"></param>
        static public bool User_Lock(this string sEntity_Key, bool sEntity_lock)
        {
            // Returns false without touching the database when the user key or entity key is
            // blank, or when an earlier call left ConnectionFailure set. A null sEntity_Key throws
            // here because ToString is called on it.
            if (vUser_Key.ToString().Trim() == "" || sEntity_Key.ToString().Trim() == "" || (MainConnector.MetaDataSystem.ConnectionFailure))
            { return false; }

            // vQry_lock ends up holding the lock holder's user key from the first result row. It
            // stays empty when no row comes back, so the holder check below fails and the message
            // shows an empty name.
            string vQry_lock = string.Empty;
            string vUserName = string.Empty;
            string vEntString = string.Empty;

            // Opens its own connection instead of using MainConnector's ExecuteNonQuery, because a
            // result row has to be read back.
            using (SqlConnection sqlconnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    sqlconnection.Open();
                    // A successful Open clears the failure flag that the entry guard and the catch
                    // block rely on.
                    MainConnector.MetaDataSystem.ConnectionFailure = false;

                    string locksql;
                    if (sEntity_lock)   // if lock 
                    {
                        // Claims the row only when it is free or already held by this user. Then
                        // it always selects the current holder joined to User. If another user
                        // holds the row, that user's key comes back. If the row ends up unlocked,
                        // the inner join returns no row.
                        locksql = @"IF EXISTS(SELECT [Entity_Key] FROM [Entity] where Entity_Key = @Entity_Key and (User_lock_Key is null or User_lock_Key = @User_Key)) 
								UPDATE [Entity] SET User_lock_Key =@User_Key where Entity_Key = @Entity_Key;
								SELECT [User].User_Key,Entity.Name_Entity,[User].UserName,Replace(convert(char(23), COALESCE(Entity.[StatementDate], @Entity_Version) , 126), 'T', ' ') FROM Entity INNER JOIN [User] ON Entity.User_lock_Key = [User].User_Key where Entity.Entity_Key = @Entity_Key";
                    }
                    else                // else if lock is false, remove
                    {
                        // Leaves the row unchanged and only reports. When the row is free or held
                        // by this user, it returns this user's key, an empty name and the
                        // in-memory version, so every later check passes. Otherwise it returns the
                        // holder's key, name and stored date.
                        locksql = @"IF EXISTS(SELECT [Entity_Key] FROM [Entity] where Entity_Key = @Entity_Key and (User_lock_Key is null or User_lock_Key = @User_Key)) 
										SELECT @User_Key,Entity.Name_Entity,'',@Entity_Version FROM Entity Where Entity.Entity_Key = @Entity_Key and (Entity.User_lock_Key is null or Entity.User_lock_Key = @User_Key)
										 Else 
										SELECT[User].User_Key,Entity.Name_Entity,[User].UserName,Replace(convert(char(23), COALESCE(Entity.[StatementDate], @Entity_Version), 126), 'T', ' ') FROM Entity INNER JOIN[User] ON Entity.User_lock_Key = [User].User_Key where Entity.Entity_Key = @Entity_Key";
                    }

                    // SQLDATEFORMAT is prepended so it runs as part of the same batch, ahead of
                    // the lock SQL. StatementDate is converted with style 126 and its T separator
                    // replaced by a space, so yyyy-mm-ddThh:mi:ss.mmm becomes yyyy-mm-dd
                    // hh:mi:ss.mmm. COALESCE falls back to the in-memory version when
                    // StatementDate is null.
                    using (SqlCommand scom = new SqlCommand(DSConstantArea.SQLDATEFORMAT + locksql, sqlconnection))
                    {
                        // @Entity_Key takes the static vEntity_Key, not the sEntity_Key argument.
                        // The argument only gates entry and is passed on to User_UnLock. If
                        // vUser_Key is non-numeric, Convert.ToInt32 throws, and the catch below
                        // treats that as a connection failure.
                        var SQLParametersQuery = new SqlParameter[] {
                            new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = vEntity_Key },
                            new SqlParameter("@Entity_Version", SqlDbType.VarChar,200) { Value = vEntity_Version },
                            new SqlParameter("@User_Key", SqlDbType.Int) { Value = Convert.ToInt32(vUser_Key) }
                        };
                        scom.Parameters.AddRange(SQLParametersQuery);
                        using (SqlDataReader sdr = scom.ExecuteReader())
                        {
                            // Only the first row matters; the break stops after reading it.
                            while (sdr.Read())
                            {
                                vQry_lock = (sdr.GetValue(0)).ToString().Trim();
                                _ = (sdr.GetValue(1)).ToString().Trim();
                                vUserName = (sdr.GetValue(2)).ToString().Trim();
                                vEntString = (sdr.GetValue(3)).ToString().Trim();
                                break;
                            }
                        }
                    }  // closes SqlCommand object

                    // The returned key must equal this user's key, otherwise the entity is treated
                    // as read-only for this session.
                    if (vQry_lock.ToString().Trim() != vUser_Key.ToString().Trim())
                    {
                        _ = MessageBox.Show(vUserName.ToString().Trim() + " is currently editing this entity. You can only view it. To re-load the modified entity, exit and re-enter ETL+.", DSAdm_Title.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                    // When the stored date equals this fixed literal and the in-memory version is
                    // empty, the version takes the literal, so the comparison that follows
                    // succeeds.
                    if (vEntString == ("1900-01-01 00:00:00") && vEntity_Version == "")
                    { vEntity_Version = "1900-01-01 00:00:00"; }

                    // A stored date that differs from the loaded version means the metadata
                    // changed since it was read, unless isStatementVersionChangedManually is set.
                    // User_UnLock then releases every lock this user holds, not just this one.
                    if (vEntString != vEntity_Version && !isStatementVersionChangedManually)
                    {
                        User_UnLock(sEntity_Key);
                        _ = MessageBox.Show((String)"ETL+ metadata has changed. In order to edit your ETL+, please exit and re-enter to re-load your metadata.", DSAdm_Title.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                        return false;
                    }
                    return true;
                }
                catch (System.Exception ex)
                {
                    // Logs only the first failure in a streak. Any exception, including parse
                    // errors, sets ConnectionFailure, and both User_Lock and User_UnLock then
                    // return false until a later successful Open clears it.
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DSUtilLog($@"[DS ERROR: N403]" + MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                        1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    return false;
                }

            }

        }

        /// <summary>
        /// Clears every lock held by the current user. When sEntity_Key is non-empty, it also
        /// clears the lock on the vEntity_Key row whoever holds it, using -1 as the key when
        /// vEntity_Key is empty. A non-numeric vEntity_Key throws FormatException from int.Parse.
        /// The user key is sent as NVarChar(200).
        /// </summary>
        static public bool User_UnLock(this string sEntity_Key)
        {
            bool ret = false;
            if (vUser_Key.ToString().Trim() == "" || MainConnector.MetaDataSystem.ConnectionFailure) { return ret; }

            ret = MainConnector.MetaDataSystem.ExecuteNonQuery(
                " \r\n                -- All Unlocked by User\r\n                " +
                "UPDATE [Entity] SET User_lock_Key = NULL \r\n                " +
                @"    where User_lock_Key = @User_Key;" +
                (!string.IsNullOrEmpty(sEntity_Key)
                    ? $@"
                UPDATE [Entity] SET User_lock_Key = NULL 
                    where Entity_Key = {(string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key))};"
                    : ""),
                MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                MainConnector.MetaDataSystem.LogOn,
                MainConnector.MetaDataSystem.RetryCommand_Off,
                new SqlParameter[] { new SqlParameter("@User_Key", SqlDbType.NVarChar, 200) { Value = vUser_Key } }
                                );
            // Only a successful command switches the application flags, setting locked mode on and
            // lock activation off.
            if (ret)
            {
                gAppFlagLockedmode = true;
                gAppFlagLockAtivate = false;
            }
            return ret;
        }

        ///Creates folders and Sets Permissions to all users to be able to access
        public static void CreateFolders(string Path)
        {
            // The built-in Users group receives Modify rights on each folder this method creates.
            SecurityIdentifier sidToAddOnFolder = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

            string part = "";
            // Splitting on backslash and skipping empty pieces builds the path cumulatively. For
            // example, C:\Users\Public\X\ yields C:, C:\Users, C:\Users\Public and
            // C:\Users\Public\X. Only folders that did not already exist get the new rule.
            foreach (string str in Path.Split('\\'))
            {
                if (str == "") { continue; }
                if (!Directory.Exists((part + str)))
                {
                    DirectoryInfo directoryInfo = Directory.CreateDirectory((part + str));
                    try
                    {
                        DirectorySecurity ds = directoryInfo.GetAccessControl();
                        // With InheritOnly, the rule reaches subfolders and files inside the new
                        // folder but not the folder itself.
                        FileSystemAccessRule fsAccessRule = new FileSystemAccessRule(sidToAddOnFolder, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                        // Add merges the rule into the existing ACL. The modified flag is ignored,
                        // and SetAccessControl then writes the ACL back.
                        _ = ds.ModifyAccessRule(AccessControlModification.Add, fsAccessRule, out bool modified);
                        directoryInfo.SetAccessControl(ds);
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // Mono has no Windows access rules; the folder stays with the rights it was created with.
                    }
                }
                part = part + str + "\\";
            }
        }

        /// <summary>
        /// Find if actual Device has ETLService Installed 
        /// </summary>
        /// <returns></returns>
        public static bool IsDSWinServiceInstalled()
        {
            try
            {
                // Service names are compared after ToLower on both sides, so the match ignores
                // case. If enumeration throws, the method logs and reports that the service is not
                // installed.
                System.ServiceProcess.ServiceController[] Services = ServiceController.GetServices();
                for (int i = 0; i < Services.Length; i++)
                {
                    if (DSConstantArea.AppDSWServiceName.ToLower() == Services[i].ServiceName.ToLower()) { return true; }
                }
            }
            catch
            {
                DSUtilLog(DSConstantArea.AppDSWinServiceDisplayName + " process not installed!", "_", DSConstantArea.ETLExecutableName, 0, false, DSLog.bDebug_Mapping, false, true);
            }
            return false;
        }

        public static void SetPathDirectoryWork()
        {
            try
            {
                // The application folder that App Folder opens and the device row records.
                PathDirectoryName = Application.StartupPath;
                // PathDirectoryWork is assigned before the folder is created, so it keeps the
                // computed path even if CreateFolders later throws. An exception before the
                // assignment leaves the earlier value in place.
                string docu = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                // The last folder of CommonDocuments is dropped. For example,
                // "C:\Users\Public\Documents" gives the work folder
                // "C:\Users\Public\<Companyfolder>\". Without CommonDocuments (Mono) the work
                // folder is <CommonApplicationData>\<Companyfolder>\.
                docu = string.IsNullOrEmpty(docu) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : docu.Substring(0, docu.LastIndexOf("\\"));

                string PathToSave = docu + "\\" + Companyfolder + "\\";
                if (!PathToSave.EndsWith("\\")) { PathToSave += "\\"; }

                PathDirectoryWork = PathToSave;

                if (!Directory.Exists(PathDirectoryWork))
                {
                    CreateFolders(PathDirectoryWork.ToString());
                }
            }
            catch (System.Exception ex)
            {
                DSUtilLog("Set Path Directory Work Error!" + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);
            }
        }

        static public void DownloadFileSecure(string pathDestiny, string pathOrigin)
        {
            // Does nothing when the destination file already exists. The file name is the last
            // backslash segment of the destination.
            string TempPathDown = pathDestiny;
            string FileName = pathDestiny.Split('\\').Last();

            if (!File.Exists(TempPathDown))
            {
                try
                {
                    // Setting a Trusted connection
                    using (WebClient myWebClient = new WebClient())
                    {
                        try
                        {
                            // ServicePointManager is process-wide, so every HTTPS request in the
                            // process sees this callback until the finally block removes it.
                            // Removal with a new delegate instance works because delegates compare
                            // equal by target and method.
                            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);
                            // pathOrigin is a section name, not a URL. The section's value is the
                            // base address, and the file name is appended directly, so the stored
                            // value must end with a separator. An empty value skips the download
                            // silently.
                            string HostAdresPath = DSCCrypto.ReadSection(pathOrigin);
                            if (!string.IsNullOrEmpty(HostAdresPath))
                            {
                                Uri pathURL = new Uri(HostAdresPath + FileName);  // Download URL
                                myWebClient.DownloadFile(pathURL, TempPathDown);  // start dowload
                            }
                        }
                        finally
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);
                        }
                    }
                    // Written after the WebClient block even when nothing was downloaded because
                    // the base address was empty.
                    DSUtilLog("                Environment Change " + gAppEnv_DeviceUserName + ", Log and working file folders are now in " + PathDirectoryWork, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_Mapping, false);
                }
                catch (System.Exception ex)
                {
                    DSUtilLog("[DS ERROR : UPG 0005] Failed to establish the working directory(" + PathDirectoryWork + "), if the failure persists, contact support@vendor.example for assistance." +
                            " Device(" + gAppEnv_DeviceUserName + ") Version(" + gAppCnstETLVersion + "). -->" + TempPathDown, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false);
                }

                // Success is judged by the file now existing. Only then are parameters saved and
                // the file name list refreshed.
                if (File.Exists(TempPathDown))
                {
                    DSCParameters.SaveParameters();
                    GetFilenames("");
                }
            }
        }

        /// <summary>
        /// Here pathOrigin is a full URL. Returns true only when DownloadFile completes. It returns
        /// false when the destination already exists, when the URI is malformed, or when the
        /// download fails, and the last two cases are logged.
        /// </summary>
        static public bool DownloadFileUpgrade(string pathDestiny, string pathOrigin)
        {
            bool ret = false;
            string TempPathDown = pathDestiny;

            if (!File.Exists(TempPathDown))
            {
                try
                {
                    // Setting a Trusted connection
                    using (WebClient myWebClient = new WebClient())
                    {
                        try
                        {
                            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);
                            Uri pathURL = new Uri(pathOrigin);  // Download URL
                            DSUtilLog($@"  Try download file in: {TempPathDown}", "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_Mapping, true);
                            myWebClient.DownloadFile(pathURL, TempPathDown);    // start dowload
                            ret = true;

                        }
                        finally
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);
                        }
                    }
                    DSUtilLog($@"  Environment Change " + gAppEnv_DeviceUserName + ", Log and working file folders are now in " + PathDirectoryWork, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_Mapping, false);
                }
                catch (System.Exception ex)
                {
                    DSUtilLog("[DS ERROR : UPG 0005] Failed to establish the working directory(" + PathDirectoryWork + "), if the failure persists, contact support@vendor.example for assistance." +
                            " Device(" + gAppEnv_DeviceUserName + ") Version(" + gAppCnstETLVersion + "). -->" + TempPathDown, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false);
                }
            }
            return ret;
        }

        /// <summary>
        /// Accepts a server certificate only when all of these hold: chain validation reported no
        /// errors, the sender is an HttpWebRequest whose host equals the DSHostUrl section, the
        /// certificate is an X509Certificate2, and its public key hex string equals the key stored
        /// under aliasToDownload. A missing alias throws KeyNotFoundException, which the catch
        /// turns into rejection.
        /// </summary>
        public static bool SelfSignedForServerHost(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool validacao;
            try
            {
                if (certificate == null || chain == null)
                {
                    return false;
                }
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    return false;
                }

                string publicKey = dicPubKey[aliasToDownload].PublicKey;  // Obtem pubKey do dicionario

                string pubkeyOrigin;
                pubkeyOrigin = certificate.GetPublicKeyString();

                HttpWebRequest sendReq = sender as HttpWebRequest;
                validacao = sendReq != null && sendReq.RequestUri.Host == DSCCrypto.ReadSection("DSHostUrl") && certificate is X509Certificate2 && pubkeyOrigin == publicKey;
            }
            catch
            {
                validacao = false;
            }
            return validacao;
        }

        /// <summary>
        /// Accepts any certificate that passes standard chain validation and has a non-empty public
        /// key. As a side effect, it stores that key in pubkeyToUpdate for the caller to read after
        /// the request.
        /// </summary>
        public static bool SelfSignedForServerHostMock(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (certificate == null || chain == null)
                {
                    return false;
                }
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    return false;
                }

                string pubkeyOrigin;
                pubkeyOrigin = certificate.GetPublicKeyString();
                pubkeyToUpdate = pubkeyOrigin;
                return pubkeyOrigin != "";
            }
            catch
            {

            }
            return false;

        }

        static public void SRV_Update_Agent()
        {
            try
            {
                // Works in stages. It stops the agent service, asks a still-running agent to
                // release through the socket protocol, polls until it stops, and then runs the
                // normal or the alternative updater. Exceptions are logged, not rethrown.
                int count = 0;
                DSSocket.LineTracker("    Validating is Agent is running", DSToolkitBase.LineNumber());
                bool nserviceStat = DSWindowsServiceControl.CheckIfAgentServiceIsRunning();
                DSSocket.LineTracker("    Result to Agent is running: " + nserviceStat.ToString(), DSToolkitBase.LineNumber());

                // Stop Agent
                while (nserviceStat)
                {
                    count++;
                    DSSocket.LineTracker("    Trying to STOP Agent #" + count, DSToolkitBase.LineNumber());
                    DSWindowsServiceControl.StopWindowsService();
                    nserviceStat = DSWindowsServiceControl.CheckIfAgentServiceIsRunning();
                    // count goes 1, 2, 3, 4 and breaks when 4 > 3, so there are at most four stop
                    // attempts before falling through.
                    if (!nserviceStat || count > 3) { break; }
                }

                DSSocket.LineTracker("    #2 Result to Agent is running: " + nserviceStat.ToString(), DSToolkitBase.LineNumber());

                // Release Agent  
                if (nserviceStat)
                {
                    DSSocket.LineTracker("    Getting Agent device info", DSToolkitBase.LineNumber());
                    // Device information is loaded first, because StartProtocol addresses the
                    // agent with DSConstantArea values for device and process.
                    GetAgentDevice();
                    DSSocket.LineTracker("    Starting protocol", DSToolkitBase.LineNumber());

                    DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, false, 1, 0, 15, 0, 15, 17, DSConstantArea.EnvrmDeviceKey, "", "-kae " + DSConstantArea.EnvrmProcessID, "", "");
                }

                // Wait for the Agent to stop
                count = 0;
                // count is reset here; it reaches 10 before 10 > 9 breaks, so there are at most
                // ten polls. Each poll sleeps DefaultTimeThreadSleep * 5 milliseconds.
                while (nserviceStat)
                {
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep * 5);
                    DSSocket.LineTracker("    #2 Validating is Agent is running", DSToolkitBase.LineNumber());
                    nserviceStat = DSWindowsServiceControl.CheckIfAgentServiceIsRunning();
                    count++;
                    if (count > 9) { break; }
                }

                //only if the service is off and service controll can work on it
                if (!nserviceStat)
                {
                    DSSocket.LineTracker("    Trying to UPDATE Agent", DSToolkitBase.LineNumber());
                    // The success line below is logged whatever UpdateAgent returns.
                    bool resultUpdater = DSWindowsServiceControl.UpdateAgent();
                    DSSocket.LineTracker("    Result to UPDATE Agent #" + resultUpdater.ToString(), DSToolkitBase.LineNumber());
                    DSUtilLog(gAppEnv_DeviceUserName + ": " + DSConstantArea.AppDSWinServiceDisplayName + " upgraded successfully completed.", "", DSConstantArea.ETLExecutableName, 39, true, false, true);
                }
                else
                {
                    DSSocket.LineTracker("    Trying to UPDATE Alternative Agent", DSToolkitBase.LineNumber());
                    // Chosen when the service still runs after both stop phases. Its result is
                    // only traced, not logged as success or failure.
                    bool resultUpdater = DSWindowsServiceControl.UpdateAgentAlternative();
                    DSSocket.LineTracker("    Result to UPDATE Alternative Agent #" + resultUpdater.ToString(), DSToolkitBase.LineNumber());
                }
            }
            catch (System.Exception ex)
            {
                // The trace message and the log entry both carry the failure, the latter with full
                // exception details from GetExceptionInformation.
                DSSocket.LineTracker("    Critical Error Updating Agent " + ex.Message, DSToolkitBase.LineNumber());
                DSUtilLog(gAppEnv_DeviceUserName + ": " + DSConstantArea.AppDSWinServiceDisplayName + " failure.", GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, true, false, true);
            }

        }

    }

}
