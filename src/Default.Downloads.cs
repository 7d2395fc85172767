/*
 * Locates, downloads and runs two external installers, builds the per-run work file paths, and
 * drives the data source edit dialog. Download_AccessDatabaseEngine picks a 32- or 64-bit
 * installer and downloads it on a background thread. Once the download finishes it offers to run
 * the installer elevated. Download_PelvoTorIP downloads a fresh copy, runs it elevated on the
 * calling thread and then deletes it. GetFilenames fills the shared FileNm* fields and clears
 * stale output files, retrying while files are locked. ConfigDTSource opens the right modal editor
 * for a data source type, reloads dicDataSource, and then either moves tables to a changed output
 * schema or reverts the name.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Npgsql;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Returns false only when an exception escapes the outer try. The download and install run
        /// on a separate thread, so true means only that the work was started or was not needed.
        /// </summary>
        public static bool Download_AccessDatabaseEngine()
        {
            try
            {
                // The leading backslash lets the name be appended straight to PathDirectoryWork.
                // It is stripped again when the download URL is built.
                var Downloadfilaname = string.Concat(@"\", "AccessDatabaseEngine_X64.exe");
                // On a 32-bit environment the non-X64 installer is used, so EnvrmPltfmBits 32
                // gives "\AccessDatabaseEngine.exe" and any other value keeps
                // "\AccessDatabaseEngine_X64.exe".
                if (DSConstantArea.EnvrmPltfmBits == 32)
                {
                    Downloadfilaname = string.Concat(@"\", "AccessDatabaseEngine.exe");
                }

                // The download only happens when the installer is not already in the work
                // directory. If it is there, the else branch only rewrites Mserror and nothing is
                // installed.
                if (File.Exists(PathDirectoryWork + Downloadfilaname) == false)
                {
                    // FthrDownload is shared static state. It is cleared before the thread starts
                    // and set true only after DownloadFile returns without throwing.
                    FthrDownload = false;
                    // Runs on a background thread so the caller is not blocked by the download.
                    // The install prompt also appears from this thread once the file is written.
                    Thread thread = new Thread(() =>
                    {
                            using (WebClient wc = new WebClient())
                            {
                                try
                                {
                                    ServicePointManager.ServerCertificateValidationCallback -= SelfSignedForServerHostEasy;

                                    // The backslash is removed so only the bare file name is
                                    // appended to the download folder URL.
                                    var urlDW = "https://download.microsoft.com/download/3/5/C/35C84C36-661A-44E6-9324-8786B8DBE231/" + Downloadfilaname.Replace(@"\", "");

                                    Uri url = new Uri(urlDW);
                                    // DownloadFile blocks this worker thread until the whole file
                                    // is written to the work directory.
                                    wc.DownloadFile(url, PathDirectoryWork + Downloadfilaname);
                                }
                                catch (Exception errorDownload)
                                {
                                    // On a download error the failure is logged and the thread
                                    // exits. The finally block still runs, and FthrDownload stays
                                    // false, so no install prompt is shown.
                                    DSUtilLog(errorDownload.Message, GetExceptionInformation(errorDownload), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                    return;
                                }
                                finally
                                {
                                    // Reativa a ref do TLS para a instancia Principal
                                    ServicePointManager.ServerCertificateValidationCallback -= SelfSignedForServerHostEasy;
                                }
                                // Reached only when DownloadFile did not throw. This is what
                                // allows the install step below to run.
                                FthrDownload = true;
                            }

                            if (FthrDownload)
                            {

                                // In interactive mode the user is asked before installing. In
                                // command-line mode only a message with the installer path is
                                // recorded in RefreshControl.
                                if (DSConstantArea.ComandLineAtive == false)
                                {

                                    DSUtilLog("Excel extraction requires the installation of the Microsoft Access Database Engine " + DSConstantArea.EnvrmPltfmBits.ToString() + "-bit.", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                    if (MessageBox.Show("Excel extraction requires the installation of the Microsoft Access Database Engine " + DSConstantArea.EnvrmPltfmBits.ToString() + "bit.", DSConstantArea.ETLExecutableName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                    {
                                        try
                                        {
                                            // The "runas" verb asks for elevation, which needs
                                            // UseShellExecute set to true. "/quiet" is passed to
                                            // the installer as its argument.
                                            System.Diagnostics.Process process = new System.Diagnostics.Process();
                                            process.StartInfo.UseShellExecute = true;
                                            process.StartInfo.FileName = PathDirectoryWork + Downloadfilaname;
                                            process.StartInfo.CreateNoWindow = true;
                                            process.StartInfo.Verb = "runas";
                                            process.StartInfo.Arguments = "/quiet";
                                            process.Start();
                                            // Polls the installer every 100 ms and pumps Windows
                                            // messages between checks until it exits.
                                            while (!process.WaitForExit(100))
                                            {
                                                Application.DoEvents();
                                            }

                                            process.Close();
                                        }
                                        catch (Exception errorDownload)
                                        {
                                            // Errors from starting the installer, such as a
                                            // declined elevation prompt, are logged rather than
                                            // rethrown.
                                            DSUtilLog(errorDownload.Message, GetExceptionInformation(errorDownload), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                        }
                                    }
                                }
                                else
                                {
                                    // Adds the 5047 message in front of the existing ComandResult,
                                    // naming where the downloaded installer sits so it can be
                                    // installed manually.
                                    RefreshControl.SetMessageResult("[DS ERROR: 5047] There is an unexpected problem with starting the Microsoft Access Database Engine driver, install as administrator, look in the main Pelvotor ETL Plus directory, you will find '" + PathDirectoryWork + Downloadfilaname + "'."+ DSConstantArea.gAppCstLineSkip + RefreshControl.ComandResult, false, "");
                                }
                            }

                        return;
                    });
                    thread.Start();
                }
                else // If the file FW: System.Oledb is already existing
                {

                    // Sobreposiçaoo 'posterior para avaliaçãoo da falha OldDb'
                    if (Mserror !="" && (Mserror.ToLower().Contains("extern") && Mserror.ToLower().Contains("component")))
                    {

                        // This runs only when the installer already exists and the last error
                        // mentions both "extern" and "component" in any case. The error is then
                        // replaced with the 5056 message pointing at the installer.
                        Mserror = $"[DS ERROR: 5056] There is an unexpected problem with the installation of the Microsoft Access Database Engine, possibly there is a platform conflict, another driver or no permission, install as administrator, look in the main Pelvotor ETL Plus directory, you will find '" + PathDirectoryWork + Downloadfilaname + "'";

                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures in the synchronous part only. Exceptions inside the thread are
                // handled there.
                DSUtilLog("[DS ERROR: ERL 21," + DSToolkitBase.LineNumber(5517).ToString() + "] - " + e.Message, GetExceptionInformation(e), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                return false;
            }

            return true;
        }



        /// <summary>
        /// Works synchronously: it deletes any earlier copy, downloads again, runs the program
        /// elevated and waits for it, then deletes it. It returns false only when the download or
        /// other code outside the inner catches throws.
        /// </summary>
        public static bool Download_PelvoTorIP()
        {
            try
            {
                var DownloadfilanameLocal = @"\PelvoTor IP.exe";

                // Ultima Versão do IP
                try
                {
                    // Removing the old copy first makes the File.Exists check below fail, so a
                    // fresh file is fetched on each call. Delete errors are ignored.
                    SafeFileDelete(PathDirectoryWork + DownloadfilanameLocal);
                }
                catch
                {

                }

                // The file is still present here only if the delete above failed. In that case the
                // existing copy is run without downloading.
                if (File.Exists(PathDirectoryWork + DownloadfilanameLocal) == false)
                {
                    FthrDownload = false;
                    using (WebClient wc = new WebClient())
                    {
                        try
                        {
                            // These ServicePointManager settings are process-wide and stay in
                            // effect after this method. SystemDefault lets the operating system
                            // choose the TLS version.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                            // The validation callback is attached only for this download and
                            // detached in finally, because ServicePointManager callbacks apply to
                            // every connection in the process.
                            ServicePointManager.ServerCertificateValidationCallback += SelfSignedForServerHost;

                            Uri url = new Uri(FileDowDSWIP);
                            // There is no local catch here, so a download failure skips the run
                            // and the final delete and goes to the outer catch, which returns
                            // false.
                            wc.DownloadFile(url, PathDirectoryWork + DownloadfilanameLocal);
                        }
                        finally
                        {
                            // Reativa a ref do TLS para a instancia Principal
                            ServicePointManager.ServerCertificateValidationCallback -= SelfSignedForServerHost;
                        }
                        // Set only after a successful download. The run step below does not check
                        // it.
                        FthrDownload = true;
                    }
                }

                try
                {
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.UseShellExecute = true;

                    process.StartInfo.FileName = PathDirectoryWork + DownloadfilanameLocal;

                    process.StartInfo.CreateNoWindow = true;
                    // The program is started elevated with "/quiet", and the wait loop keeps the
                    // UI responsive exactly as in the engine installer.
                    process.StartInfo.Verb = "runas";
                    process.StartInfo.Arguments = "/quiet";
                    process.Start();
                    while (!process.WaitForExit(100))
                    {
                        Application.DoEvents();
                    }

                    // Exit code 1 is treated as a cancel and clears
                    // MetaDataSystem.ConnectionFailure. Any other exit code leaves that flag as it
                    // was.
                    if (process.ExitCode == 1) // Process cancel - No IP
                    {
                        MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }

                    process.Close();
                }
                catch (Exception errorDownload)
                {
                    DSUtilLog(errorDownload.Message, GetExceptionInformation(errorDownload), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                }

                // Apagar no final do processo (User Atual)
                try
                {
                    // Deletes the executable after it has run so it is not left in the work
                    // directory. Errors are ignored.
                    SafeFileDelete(PathDirectoryWork + DownloadfilanameLocal);
                }
                catch
                {

                }
            }
            catch (Exception e)
            {
                // Logs with the ERL 22 code and reports failure to the caller.
                DSUtilLog("[DS ERROR: ERL 22," + DSToolkitBase.LineNumber(5593).ToString() + "] - " + e.Message, GetExceptionInformation(e), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                return false;
            }

            return true;
        }



        /// <summary>
        /// Sets the shared FileNm* and FileTC* path fields and deletes leftover output files. The
        /// fields end up pointing at PathDirectoryUAPP, except the log files, which stay in
        /// PathDirectoryWork.
        /// </summary>
        public static void GetFilenames(string argEntityId = "")
        {
            if (string.IsNullOrEmpty(argEntityId))
            {
                // With no active job the id is "ETL Environment"; otherwise it is site, job key
                // and previous run id joined by underscores. For example, site "A", job "7" and
                // run "12" give "A_7_12".
                argEntityId = string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? "ETL Environment" : DSinfo_ClientSite + "_" + RefreshControl.Job_Key_Active.ToString().Trim() + "_" + DSInstanceControl.RunIDInstance_Old.ToString().Trim();
            }
            // Adds a leading space and trims only the end, so file names read like "Log
            // A_7_12.txt" or "attachment ETL Environment.csv".
            argEntityId = (" " + argEntityId).TrimEnd();

            // Adds a trailing backslash to both directories when missing, so later concatenation
            // and the Replace of PathDirectoryWork in the link path both match.
            if (!PathDirectoryWork.EndsWith(@"\")) PathDirectoryWork = PathDirectoryWork + @"\";
            if (!PathDirectoryUAPP.EndsWith(@"\")) PathDirectoryUAPP = PathDirectoryUAPP + @"\";

            // Allows up to ten passes. A pass ends with break on success; failures at i 0 to 7
            // sleep and continue, and the failure at i 8 logs and stops.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // Local
                    FileNmCTLINK = Application.ExecutablePath.Replace(".exe", "_" + argEntityId.Trim() + ".ink");
                    FileNmAttTxt = Path.Combine(PathDirectoryWork, "attachment" + argEntityId + ".txt");
                    FileNmAttCSV = Path.Combine(PathDirectoryWork, "attachment" + argEntityId + ".csv");
                    FileNmAttHTM = Path.Combine(PathDirectoryWork, "attachment" + argEntityId + ".html");
                    FileNmAttSCS = Path.Combine(PathDirectoryWork, "Refresh Summary" + argEntityId + ".csv");
                    FileNmAttSHT = Path.Combine(PathDirectoryWork, "Refresh Summary" + argEntityId + ".html");
                    FileNmAttLOT = Path.Combine(PathDirectoryWork, "Log output" + argEntityId + ".txt");
                    FileNmAttLOG = Path.Combine(PathDirectoryWork, "Log" + argEntityId + ".txt");
                    FileNmAttLGO = Path.Combine(PathDirectoryWork, "Log geral" + argEntityId + ".txt");
                    FileNmResult = Path.Combine(PathDirectoryWork, "Result" + argEntityId + ".dat");
                    FileNmSendLg = Path.Combine(PathDirectoryWork, "SendLog" + argEntityId + ".txt");
                    FileTClAbout = Path.Combine(PathDirectoryWork, "About.txt");
                    FileTCIAgree = Path.Combine(PathDirectoryWork, "EULA.txt");

                    // Deletes the previous link and summary files in the work directory. A failure
                    // here usually means another run still holds them.
                    try
                    {
                        SafeFileDelete(FileNmCTLINK);
                        SafeFileDelete(FileNmAttSHT);
                        SafeFileDelete(FileNmAttSCS);
                    }
                    catch (Exception exErrorClear)
                    {
                        // For i 0 to 7 it waits DefaultTimeThreadSleep and retries the whole pass.
                        // At i 8 it logs ERL 26 and leaves the fields pointing at the work
                        // directory.
                        if (i < 8)
                        {
                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                            continue;
                        }
                        else
                        {
                            DSUtilLog("[DS ERROR: ERL 26," + DSToolkitBase.LineNumber(5637).ToString() + "] - " + exErrorClear.Message, GetExceptionInformation(exErrorClear), DSConstantArea.ETLExecutableName, 39, false, DSLog.gAppFlagDebugFilelog_on, false, false, 0, 0);
                        }
                        break;
                    }

                    // UAPP
                    FileNmCTLINK = Application.ExecutablePath.Replace(".exe", "_" + argEntityId + ".ink").Replace(PathDirectoryWork, PathDirectoryUAPP);
                    FileNmAttTxt = Path.Combine(PathDirectoryUAPP, "attachment" + argEntityId + ".txt");
                    FileNmAttCSV = Path.Combine(PathDirectoryUAPP, "attachment" + argEntityId + ".csv");
                    FileNmAttHTM = Path.Combine(PathDirectoryUAPP, "attachment" + argEntityId + ".html");
                    FileNmAttSCS = Path.Combine(PathDirectoryUAPP, "Refresh Summary" + argEntityId + ".csv");
                    FileNmAttSHT = Path.Combine(PathDirectoryUAPP, "Refresh Summary" + argEntityId + ".html");
                    FileNmAttLOG = Path.Combine(PathDirectoryWork, "Log" + argEntityId + ".txt");
                    FileNmAttLGO = Path.Combine(PathDirectoryWork, "Log geral" + argEntityId + ".txt");
                    FileNmResult = Path.Combine(PathDirectoryUAPP, "Result" + argEntityId + ".dat");
                    FileNmSendLg = Path.Combine(PathDirectoryUAPP, "SendLog" + argEntityId + ".txt");
                    FileTClAbout = Path.Combine(PathDirectoryUAPP, "About.txt");
                    FileTCIAgree = Path.Combine(PathDirectoryUAPP, "EULA.txt");

                    // Remoto
                    string[] files = Directory.GetFiles(PathDirectoryUAPP, "*.txt");

                    try
                    {

                        foreach (var file in files)
                        {
                            SafeFileDelete(file);
                        }

                    }
                    catch { }

                    files = Directory.GetFiles(PathDirectoryUAPP, "*.dat");

                    try
                    {

                        foreach (var file in files)
                        {
                            SafeFileDelete(file);
                        }

                    }
                    catch { }

                    files = Directory.GetFiles(PathDirectoryUAPP, "*.html");

                    try
                    {

                        foreach (var file in files)
                        {
                            SafeFileDelete(file);
                        }

                    }
                    catch { }

                    files = Directory.GetFiles(PathDirectoryUAPP, "*.csv");

                    try
                    {

                        foreach (var file in files)
                        {
                            SafeFileDelete(file);
                        }

                    }
                    catch { }

                    files = Directory.GetFiles(PathDirectoryUAPP, "*.ink");

                    try
                    {

                        foreach (var file in files)
                        {
                            SafeFileDelete(file);
                        }

                    }
                    catch { }

                    try
                    {

                        // With an active job, the UAPP link and summary files are deleted again by
                        // name. Errors here use the same retry rule as the work directory pass.
                        if (string.IsNullOrEmpty(RefreshControl.Job_Key_Active) == false)
                        {

                            SafeFileDelete(FileNmCTLINK);
                            SafeFileDelete(FileNmAttSHT);
                            SafeFileDelete(FileNmAttSCS);
                        }
                    }
                    catch (Exception exErrorClear)
                    {
                        // A debug trace is written only when EnvrmIdPrcss equals this one value.
                        if (DSConstantArea.EnvrmIdPrcss == "1F8BFBFF000906EA")
                        {
                            DSDebugMode("[DS ERROR: ERL 27," + DSToolkitBase.LineNumber(5701).ToString() + "] - " + exErrorClear.Message);
                        }

                        if (i < 8)
                        {
                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                            continue;
                        }
                        else
                        {
                            DSUtilLog("[DS ERROR: ERL 28," + DSToolkitBase.LineNumber(5707).ToString() + "] - " + exErrorClear.Message, GetExceptionInformation(exErrorClear), DSConstantArea.ETLExecutableName, 39, false, DSLog.gAppFlagDebugFilelog_on, false, false, 0, 0);
                        }
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a GetFiles error, is retried the same way: passes
                    // 0 to 7 sleep and continue, and pass 8 reports and stops.
                    if (i < 8)
                    {
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                        continue;
                    }
                    else
                    {
                        // With an active job the final failure is reported as another running
                        // instance, with a log entry and a user-facing notice. Without one it is
                        // logged as ERL 30.
                        if (string.IsNullOrEmpty(RefreshControl.Job_Key_Active) == false)
                        {
                            DSUtilLog("   (" + DSinfo_ClientSite + ") The apllication is already running!", GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.gAppFlagDebugFilelog_on, false, false, 0, 0);
                            DSUtilLog("   (" + DSinfo_ClientSite + ") The application is already running, wait for the process to finish before running again!", "_", "PelvoTor ETL Plus - Multiple Executions", 0, false, false, true, !DSConstantArea.ComandLineAtive, 0, 0);
                        }
                        else
                        {
                            DSUtilLog("[DS ERROR: ERL 30," + DSToolkitBase.LineNumber(5727).ToString() + "] - " + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.gAppFlagDebugFilelog_on, false, false, 0, 0);
                        }
                    }
                    break;
                }
                // A pass that reaches here finished without an exception, so the loop ends after
                // the first successful pass.
                break;
            }
        }

        /// <summary>
        /// Runs after the user picks a data source to edit. The schema name is read before the
        /// dialog and again after reloading. If the schema changed in a single-tenant warehouse,
        /// the user either confirms moving every table of this source or has the name reverted.
        /// </summary>
        public static void ConfigDTSource(DataSource_Type _DataSourceTypeID, int dsKey)
        {
            string sDataSource_DescriptionAux = "";

            // ConfirmReturn stays false unless the DSDatasourceEdit callback runs and sets it to
            // true.
            Default.ConfirmReturn = false;

            // Mont SQL
            string APP_PlaceHolders = "";
            // APP_PlaceHolders stays empty when the key is unknown or the alias is blank. An empty
            // value still counts as different from a later non-empty schema.
            if (dicDataSource.ContainsKey(dsKey))
            {
                if (!string.IsNullOrEmpty(dicDataSource[dsKey].vDataSource_Alias))
                {
                    // A blank vDataSource_Schema falls back to
                    // DSDataWarehouse.DefaultSchemaName_Out before being resolved by
                    // DSWhatIsMySchemaName.
                    APP_PlaceHolders = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(dicDataSource[dsKey].vDataSource_Schema) ? dicDataSource[dsKey].vDataSource_Schema.ToString().Trim() : DSDataWarehouse.DefaultSchemaName_Out);

                }
            }

            // The UI watchdog is paused while modal dialogs are open and turned back on near the
            // end of the method.
            DSTimers.AsyncUICntrlUserWatchDog_Off();
            switch (_DataSourceTypeID)
            {
                case DataSource_Type.MSSQL:
                    CTDataSSQL formCTDataSSQL = new CTDataSSQL(dsKey);
                    formCTDataSSQL.ShowDialog();
                    // The description is built after the dialog closes, so it shows the values as
                    // edited. The dicDataSource indexer throws if dsKey is missing.
                    sDataSource_DescriptionAux = "MS SQL : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case DataSource_Type.ODBC:
                    CTDataSODBC_DNSs formCTDataSODBCDns = new CTDataSODBC_DNSs(dsKey);
                    formCTDataSODBCDns.ShowDialog();
                    sDataSource_DescriptionAux = "ODBC : " + dicDataSource[dsKey].vDataSource_ODBC_DNS;
                    break;
                case DataSource_Type.ODATA:
                    CTDataSOdata formCTDataSOdata = new CTDataSOdata(dsKey);
                    formCTDataSOdata.ShowDialog();
                    sDataSource_DescriptionAux = "OData : " + dicDataSource[dsKey].vDataSource_OURL;
                    break;
                case DataSource_Type.EXCEL:
                    CTDataSExcel formCTDataSExcel = new CTDataSExcel(dsKey);
                    formCTDataSExcel.ShowDialog();
                    sDataSource_DescriptionAux = "MS Excel : " + dicDataSource[dsKey].vDataSource_ExcelFilePath;
                    break;
                // Excel Online uses the same CTDataSExcel dialog as local Excel files and only
                // differs in the description prefix.
                case DataSource_Type.EXCEL_ONLINE:
                    CTDataSExcel formCTDataSExcel_Or = new CTDataSExcel(dsKey);
                    formCTDataSExcel_Or.ShowDialog();
                    sDataSource_DescriptionAux = "MS Excel Online : " + dicDataSource[dsKey].vDataSource_ExcelFilePath;
                    break;
                case DataSource_Type.CSV:
                    CTDataSTextCSV formCTDataSCSV = new CTDataSTextCSV(dsKey);
                    formCTDataSCSV.ShowDialog();
                    sDataSource_DescriptionAux = "Text(csv) : " + dicDataSource[dsKey].vDataSource_CsvFilePath;
                    break;
                case DataSource_Type.ACCESS:
                    CTDataAccess ctDataAccess = new CTDataAccess(dsKey);
                    ctDataAccess.ShowDialog();
                    sDataSource_DescriptionAux = "MS Access : " + dicDataSource[dsKey].vDataSource_AccessFilePath;
                    break;
                case DataSource_Type.POSTGRES:
                    CTDataSPostgres ctDataSPostgres = new CTDataSPostgres(dsKey);
                    ctDataSPostgres.ShowDialog();
                    sDataSource_DescriptionAux = "Postgres : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case DataSource_Type.GSHEET:
                    CTDataSGSheet ctDataSGSheet = new CTDataSGSheet(dsKey);
                    ctDataSGSheet.ShowDialog();
                    sDataSource_DescriptionAux = "Google Sheets : " + dicDataSource[dsKey].vDataSource_GSpredsheetID;
                    break;
                case DataSource_Type.MYSQL:
                    CTDataSMySql ctDataSMysql = new CTDataSMySql(dsKey);
                    ctDataSMysql.ShowDialog();
                    sDataSource_DescriptionAux = "MySQL : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case DataSource_Type.ORACLE:
                    CTDataSOracle ctDataSOracle = new CTDataSOracle(dsKey);
                    ctDataSOracle.ShowDialog();
                    sDataSource_DescriptionAux = "Oracle : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case DataSource_Type.CLICKUP:
                    CTDataClickup ctDataClickup = new CTDataClickup(dsKey);
                    ctDataClickup.ShowDialog();
                    sDataSource_DescriptionAux = "ClickUp : " + dicDataSource[dsKey].vDataSource_AccessFilePath;
                    break;
                case DataSource_Type.MARIADB:
                    CTDataSMariaDb ctDataSMariaDb = new CTDataSMariaDb(dsKey);
                    ctDataSMariaDb.ShowDialog();
                    sDataSource_DescriptionAux = "MariaDB : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case DataSource_Type.SQLITE:
                    CTDataSQLite ctDataSQLite = new CTDataSQLite(dsKey);
                    ctDataSQLite.ShowDialog();
                    sDataSource_DescriptionAux = "SQLite : " + dicDataSource[dsKey].vDataSource_AccessFilePath;
                    break;
                // Extract_API opens no dialog and leaves the description empty.
                case DataSource_Type.Extract_API:
                    break;
                default:
                    // Unlisted types only get a log message and a placeholder description, but the
                    // edit and schema steps below still run.
                    DSUtilLog("This datasource is under development, it is not possible to use it right now.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_Mapping, DSConstantArea.ComandLineAtive, true, 0, 0);
                    sDataSource_DescriptionAux = "Undefined connection.";
                    break;
            }

            // When the callback runs, dicDataSource is replaced with a new dictionary and refilled
            // from the database, BkoNathorization is incremented, and ConfirmReturn is set. Later
            // lines read the reloaded entry for dsKey.
            DSToolkit.DSDatasourceEdit(dsKey, new DSToolkit.DSDatasourceActionResult(intResult =>
            {
                dicDataSource = new Dictionary<int, DSDatasource>();
                DSToolkit.GetDataSourcesInDB();
                ds.tools.lib.DSEnvironment.BkoNathorization++;

                Default.ConfirmReturn = true;
            }));

            #region Testar switch de schema 

            // Blanks the cached connection string on the entry before the schema comparison.
            dicDataSource[dsKey].vDataSource_ConnectionStrings = "";

            // Schema moves are handled only when MultiTenant is false. In multi-tenant mode a
            // schema change is left as edited.
            if (DSDataWarehouse.MultiTenant == false)
            {
                string APP_PlaceHoldersAfter = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(dicDataSource[dsKey].vDataSource_Schema) ? dicDataSource[dsKey].vDataSource_Schema.ToString().Trim() : DSDataWarehouse.DefaultSchemaName_Out);
                // Acts only when the new schema is non-empty and differs from the old one, for
                // example "sales" before and "finance" after.
                if (!string.IsNullOrEmpty(APP_PlaceHoldersAfter) && APP_PlaceHolders != APP_PlaceHoldersAfter)
                {
                    if (MessageBox.Show("Attention, you have just changed the output schema of all tables in this data source from '" + APP_PlaceHolders + "' to '" + APP_PlaceHoldersAfter + "', can you confirm the process?", sDataSource_DescriptionAux, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        DSUtilLog(DSSecurity.User_UserName + ",DataSource modified: " + dicDataSource[dsKey].vDataSource_Name + " - Switching from '" + APP_PlaceHolders + "' to '" + APP_PlaceHoldersAfter + "' schema, with all tables involved.", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                        // Saves the forced run instance and assigns a new one for the schema
                        // batch. The saved value is restored once the remote call returns.
                        var instanceBK = DSInstanceControl.RunIDInstance_Force;
                        DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance(false);

                        // Alterar tudo com a ref do DS Key e trocar dentro dos statments ...
                        string strRenameSchemaTable = string.Empty;
                        // Only statements whose vStatement_DataSource_Key matches this data source
                        // are moved.
                        foreach (var dicDtStatement in dicStatement.Where(vars => vars.Value.vStatement_DataSource_Key == dsKey))
                        {
                            // Aqui atuliza o destino para fixar em desenho mudanças de +1 day_base
                            if (string.IsNullOrEmpty(dicDtStatement.Value.TargetTableName))
                            {
                                dicDtStatement.Value.TargetTableName = dicDtStatement.Value.vStatement_Name_Statement;
                            }

                            if (dicDtStatement.Value.TargetTableName != dicDtStatement.Value.vStatement_Name_Statement)
                            {
                                dicDtStatement.Value.TargetTableName = dicDtStatement.Value.vStatement_Name_Statement;
                            }

                            DSUtilLog(DSSecurity.User_UserName + ",Table modified: " + dicDtStatement.Value.TargetTableName + " - Switching from '" + APP_PlaceHolders + "' to '" + APP_PlaceHoldersAfter + "' schema.", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                            // Each table gets two moves, the table itself and its "_InvalidData"
                            // companion. The new schema is passed first, and each move is followed
                            // by the MarksEndBatchBlocks separator.
                            strRenameSchemaTable += $@"
                                    {DSDataWarehouse.MovetableSchema(APP_PlaceHoldersAfter, APP_PlaceHolders, dicDtStatement.Value.TargetTableName)}
                                    {DSConstantArea.MarksEndBatchBlocks}
                                    {DSDataWarehouse.MovetableSchema(APP_PlaceHoldersAfter, APP_PlaceHolders, dicDtStatement.Value.TargetTableName + "_InvalidData")}
                                    {DSConstantArea.MarksEndBatchBlocks}";
                        }

                        // Sets the watchdog notice so the running schema exchange is visible while
                        // the remote batch executes.
                        DSInstanceControl.WatchDog_Notify = "Schema exchange " + APP_PlaceHolders + " -> " + APP_PlaceHoldersAfter + ".";

                        // The schema-creation prefix is left out when the new schema is "dbo" in
                        // any case. Otherwise the schema is created if missing, then all moves are
                        // sent in the same remote call.
                        if (MainConnector.DataWarehouse.ExecuteRemoteNonQuery($@"{(APP_PlaceHoldersAfter.ToLower().Equals("dbo") == true ? "" : $@"IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'{DSToolkitBase.DSUnBracket(DSQuotMarks(APP_PlaceHoldersAfter), false)}')
                                      EXECUTE('CREATE SCHEMA[{DSToolkitBase.DSUnBracket(DSQuotMarks(APP_PlaceHoldersAfter), false)}] AUTHORIZATION[dbo]'); 
                                    {DSConstantArea.MarksEndBatchBlocks}")} 
                                   {strRenameSchemaTable} ", MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.NewInstance_On, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off, null))
                        {
                            DSUtilLog($"Remote process Completed Success!({DSToolkitBase.LineNumber(5887)})", "", DSConstantArea.ETLExecutableName, 300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false, 0, 0);
                        }
                        else
                        {
                            // On failure, the current ComandResult is logged as the detail. The
                            // in-memory data source still holds the new schema.
                            DSUtilLog($"Remote process General failure!({DSToolkitBase.LineNumber(5889)})", RefreshControl.ComandResult, DSConstantArea.ETLExecutableName, 300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false, 0, 0);
                        }

                        DSInstanceControl.RunIDInstance_Force = instanceBK;
                    }
                    else
                    {
                        // The user declined, so Name is reset to the old schema value. Schema is
                        // reset too, but the second UPDATE only changes it when the stored Schema
                        // is not null.
                        string SQL_APP = $@" 
                                UPDATE [DataSource] SET [Name] = @Name where DataSource_Key = @DS_Key; 
                                UPDATE [DataSource] SET [Schema]= @Name where DataSource_Key = @DS_Key and [Schema] is not null;";

                        SqlParameter[] SqlParameters =
                        {
                            new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(DSSecurity.User_Select_Entity_Key)},
                            new SqlParameter("@DS_Key", SqlDbType.Int) { Value = dsKey },
                            new SqlParameter("@Name", SqlDbType.NVarChar, 128) { Value = APP_PlaceHolders },
                        };
                        MainConnector.MetaDataSystem.ExecuteNonQuery(SQL_APP, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, SqlParameters, false);

                        // Keeps the in-memory entry in line with the reverted metadata row,
                        // setting both name and alias to the old schema value.
                        dicDataSource[dsKey].vDataSource_Name = APP_PlaceHolders;
                        dicDataSource[dsKey].vDataSource_Alias = APP_PlaceHolders;
                    }
                }
            }
            // Turns the watchdog back on to match the Off call made before the dialogs were
            // opened.
            DSTimers.AsyncUICntrlUserWatchDog_On();

            #endregion

            // Logs the data source description from the reloaded entry, not the
            // sDataSource_DescriptionAux built above.
            DSUtilLog("           - DataSource is " + dicDataSource[dsKey].sDataSource_Description, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_Mapping, false, false, 0, 0);
        }
    }
}
