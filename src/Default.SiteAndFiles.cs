/*
 * Loads the entities a user may open from the metadata database and sets the administrator flags,
 * moves the About and Agree texts from downloaded files into application settings, downloads
 * remote files into a work folder, and builds OLE DB connection strings for spreadsheet and
 * delimited-text files by trying provider versions in turn. The methods share static state of the
 * partial class. DSFileDownload carries the local path from Download_file back to the two checking
 * methods, and Mserror carries the last error text, which those methods clear at the start and
 * test at the end. Download_LICENSE writes the two agreement files and then calls
 * Create_AGREEMENT, which reads them into settings and deletes them. Failures are logged through
 * DSUtilLog and reported as a false or empty return, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Security.Policy;
using System.Windows.Forms;

using ds.tools.lib;

using EvveRo.RENBELIX;

using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;

using AppCst = EvveRo.RENBELIX.DSConstantArea;

namespace EvveRo {
    public static partial class Default {

        /// <summary>
        /// Rebuilds the three parallel DSSecurity entity lists for the user in RLSTSiteUserN and
        /// RLSTSiteUserP, then sets UIADM_on and EnvrmDominio_on from the user type and environment
        /// names. It returns false only when the connection or the query throws. A user with no
        /// matching rows still gives true with empty lists, so callers must check the list counts.
        /// </summary>
        public static bool ReloadListSite() {

            try {

                #region - Start Entity -
                // The using block disposes the connection on every path, including the early
                // return when Open fails.
                using (SqlConnection SOURCECnn = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings)) {
                    try {
                        SOURCECnn.Open();
                        // The failure flag is cleared only after Open succeeds; when Open throws,
                        // the method logs and returns false without touching the flag.
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;

                    } catch (Exception ex) {

                        DSUtilLog("[DS ERROR: ERL 16," + DSToolkitBase.LineNumber().ToString() + "] - " + ex.Message,
                            GetExceptionInformation(ex), AppCst.ETLExecutableName, 1, false, DSLog.bDebug_on,
                            AppCst.ComandLineAtive, false, 0, 0);
                        return false;
                    }

                    // The trimmed password is encrypted with DSCCrypto before the query, because
                    // the batch compares it to the stored UserPasswordE column; only an identical
                    // encrypted value can match.
                    string EncryptedPassword = new DSCCrypto().Encrypt($"{RLSTSiteUserP.ToString().Trim()}");

                    // The batch first loads the user's type, key and default entity into
                    // variables. A type above 80 lists every enabled entity with Entity_Default
                    // forced to 0; any other type lists only enabled entities linked through
                    // EntityUser. When no user matches, @UserType is NULL, NULL > 80 is not true,
                    // and the ELSE branch runs with @UserKey NULL, so no rows come back. The
                    // reader below reads the columns by position, so their order must stay name,
                    // ID, key, default, type.
                    string sql = @"
                      --Declare @UserType int = 0
                      --SELECT @UserType = [User].[UserType] FROM [User] WHERE [User].UserName = @pUserName
                      --if @UserType > 80
                      --   Begin
                      --    SELECT Distinct Entity.Name_Entity, Entity.EntityID, Entity.Entity_Key,0, @UserType FROM Entity WHERE Entity.Enabled = 1  order by Entity.EntityID
                      --   End
                      --Else
                      --   Begin
                      --    SELECT Distinct Entity.Name_Entity, Entity.EntityID, Entity.Entity_Key,[User].Entity_Default,[User].[UserType] FROM [User] 
                      --                    INNER JOIN EntityUser ON [User].User_Key = EntityUser.User_Key
                      --                    INNER JOIN Entity ON EntityUser.Entity_Key = Entity.Entity_Key  
                      --            WHERE Entity.Enabled = 1  and [User].UserName = @pUserName and [User].UserPasswordE = @pUserPasswordE order by Entity.EntityID
                      --    End

                    DECLARE @UserName NVARCHAR(100) = @pUserName, 
		                      @UserPasswordE NVARCHAR(256) = @pUserPasswordE,
		                      @UserType INT, @UserKey INT,
		                      @EntityDefault INT;

                    SELECT 
                        @UserType = U.UserType,
                        @UserKey = U.User_Key,
                        @EntityDefault = U.Entity_Default
                    FROM [User] U
                    WHERE U.UserName = @UserName AND U.UserPasswordE = @UserPasswordE;

                    IF @UserType > 80
                    BEGIN
                        SELECT 
                            E.Name_Entity,
                            E.EntityID,
                            E.Entity_Key,
                            0 AS Entity_Default,
                            @UserType AS UserType
                        FROM Entity E WITH(NOLOCK)
                        WHERE E.Enabled = 1
                        ORDER BY E.EntityID;
                    END
                    ELSE
                    BEGIN
                        SELECT 
                            E.Name_Entity,
                            E.EntityID,
                            E.Entity_Key,
                            @EntityDefault AS Entity_Default,
                            @UserType AS UserType
                        FROM EntityUser I WITH(NOLOCK)
                        INNER JOIN Entity E WITH(NOLOCK) ON I.Entity_Key = E.Entity_Key
                        WHERE 
                            I.User_Key = @UserKey
                            AND E.Enabled = 1
                            AND EXISTS (
                                SELECT 1 FROM [User] U 
                                WHERE U.User_Key = @UserKey AND U.UserPasswordE = @UserPasswordE
                            )
                        ORDER BY E.EntityID;
                    END";

                    // The lists are emptied before the query, so a failed or empty query leaves
                    // them empty instead of holding the previous user's entities.
                    DSSecurity.AL_Entity_Name_Entity.Clear();
                    DSSecurity.AL_EntityID.Clear();
                    DSSecurity.AL_Entity_Key.Clear();
                    // Stays empty when no rows are read, which keeps UIADM_on false below.
                    string c_UserType = string.Empty;

                    using (SqlCommand cmd = new SqlCommand(sql, SOURCECnn)) {
                        // Name and encrypted password are bound as parameters; the name is trimmed
                        // the same way it is trimmed in the domain test further down.
                        cmd.Parameters.AddWithValue("@pUserName", RLSTSiteUserN.ToString().Trim());
                        cmd.Parameters.AddWithValue("@pUserPasswordE", EncryptedPassword);

                        // Both flags are reset before reading so each call recomputes them; if the
                        // query throws, they stay false.
                        AppCst.UIADM_on = false;
                        AppCst.EnvrmDominio_on = false;

                        using (SqlDataReader reader = cmd.ExecuteReader()) {
                            while (reader.Read()) {
                                // Each row appends to all three lists, so index i in each list
                                // refers to the same entity; values are stored as trimmed strings.
                                DSSecurity.AL_Entity_Name_Entity.Add(reader.GetValue(0).ToString().Trim());
                                DSSecurity.AL_EntityID.Add(reader.GetValue(1).ToString().Trim());
                                DSSecurity.AL_Entity_Key.Add(reader.GetValue(2).ToString().Trim());
                                // Every row carries the same user type, so the last row read
                                // decides it; column 3, the default entity, is not read here.
                                c_UserType = reader.GetValue(4).ToString().Trim();
                            }
                        }

                    }
                    // The connection is closed early and any error from closing is ignored; the
                    // enclosing using disposes it again, which has no further effect.
                    try {
                        SOURCECnn.Close();
                        SOURCECnn.Dispose();
                    }
                    catch { }

                    // Only types 99 and 98 turn administrator mode on. The query's own threshold
                    // is separate: a user of type 85 receives every enabled entity but UIADM_on
                    // stays false.
                    if (c_UserType == "99" || c_UserType == "98") {
                        AppCst.UIADM_on = true;
                    }

                    if (AppCst.UIADM_on) {
                        // Domain mode needs both tests at once: the user name starts with
                        // EnvrmUserNam and EnvrmDomnNam equals the fixed domain name, both trimmed
                        // and upper-cased. For example, with EnvrmUserNam "ab" the user "AB.lee"
                        // passes the first test.
                        AppCst.EnvrmDominio_on = (RLSTSiteUserN.ToString().Trim().ToUpper().StartsWith(AppCst.EnvrmUserNam.ToUpper().Trim())
                            && AppCst.EnvrmDomnNam.Trim().ToUpper() == "PELVOTOR");

                        if (!AppCst.EnvrmDominio_on) {
                            // Reports each test separately so the log shows which one failed. The
                            // third line checks whether the lower-cased EnvrmFullNam appears in
                            // EnvrmNProper; it is only reported and does not affect the flag.
                            DSUtilLog($@"
|--------------------------------------------------------------------------
|    {(RLSTSiteUserN.ToString().Trim().ToUpper().StartsWith(AppCst.EnvrmUserNam.ToUpper().Trim()) ? "This user belongs to pelvotor.com domain." : "This user does not belong to pelvotor.com domain.")}.
|    {(AppCst.EnvrmDomnNam.Trim().ToUpper().Equals("PELVOTOR") ? "This OS belongs to pelvotor.com domain." : "This OS does not belong to pelvotor.com domain.")}.
|    {(AppCst.EnvrmNProper.IndexOf(AppCst.EnvrmFullNam.ToLower()) >= 0 ? "This OS is in our special list" : "This OS not found in our special list")}.
|--------------------------------------------------------------------------
"
                                , "_", AppCst.ETLExecutableName, 39, false, DSLog.bDebug_on, false);
                        }
                        else {
                            DSUtilLog($@"
|--------------------------------------------------------------------------
|    This OS belongs to pelvotor.com domain.
|--------------------------------------------------------------------------
"
                                , "_", AppCst.ETLExecutableName, 39, false, DSLog.bDebug_on, false);
                        }

                    }
                    else {
                        // Outside administrator mode the banner text is fixed and the full SQL
                        // batch is written to the log after it.
                        DSUtilLog(
                            $@"
|--------------------------------------------------------------------------
|    This user belongs to pelvotor.com domain.
|--------------------------------------------------------------------------
{sql}
"
                            , "_", AppCst.ETLExecutableName, 39, false, DSLog.bDebug_on, false);
                    }
                    //--------------------------------------------------------------------------
                    #endregion - Start Entity -
                }
            }
            catch (Exception ex) {

                // Errors from the command or the reader are logged with code ERL 17, distinct from
                // the ERL 16 used for a failed Open.
                DSUtilLog("[DS ERROR: ERL 17," + DSToolkitBase.LineNumber().ToString() + "] - " + ex.Message,
                    GetExceptionInformation(ex), AppCst.ETLExecutableName, 1, false, DSLog.bDebug_on,
                    AppCst.ComandLineAtive, false, 0, 0);
                return false;
            }

            // True means the query ran, not that the user was found.
            return true;
        }

        /// <summary>
        /// Creates Agreement files.
        /// </summary>
        public static bool Create_AGREEMENT() {

            //Read TCI Agreements loaded in configuration file............
            try {
                // The About text is loaded only when its setting is still empty, so an existing
                // value is kept; the file is deleted below either way. The setting is changed in
                // memory only, since this method does not call Save.
                if ((string.IsNullOrEmpty(Properties.Settings.Default.txDoc_About)) && (File.Exists(FileTClAbout))) {
                    using (StreamReader getfileTCIABout = File.OpenText(FileTClAbout)) {
                        string s_TCIAb = getfileTCIABout.ReadToEnd();
                        Properties.Settings.Default.txDoc_About = s_TCIAb.ToString();
                    }
                }

                // The Agree text, unlike About, replaces the setting whenever its file exists.
                if (File.Exists(FileTCIAgree)) {
                    using (StreamReader getfileTCIAgree = File.OpenText(FileTCIAgree)) {
                        Properties.Settings.Default.txDoc_IAgree = getfileTCIAgree.ReadToEnd();
                    }
                }

                // Both files are deleted after being read, so they carry text into settings only
                // once; delete errors are ignored so a locked file does not turn the method's
                // result into false.
                try {
                    if (File.Exists(FileTClAbout)) {
                        File.Delete(FileTClAbout);
                    }

                    if (File.Exists(FileTCIAgree)) {
                        File.Delete(FileTCIAgree);
                    }
                }
                catch (Exception) {
                }

            }
            catch (Exception ex) {
                // A read error skips the deletions, so the files stay on disk and are read again
                // on the next call.
                DSUtilLog("[DS ERROR: ERL 18," + DSToolkitBase.LineNumber().ToString() + "] - " + ex.Message,
                    GetExceptionInformation(ex), AppCst.ETLExecutableName, 1, false, DSLog.bDebug_on,
                    AppCst.ComandLineAtive, false, 0, 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloads Default Agreement files.
        /// </summary>
        public static bool Download_LICENSE() {

            try {
                // Runs only when the Agree setting is empty and no Agree file is waiting;
                // otherwise it returns true without network access.
                if ((string.IsNullOrEmpty(Properties.Settings.Default.txDoc_IAgree)) && !File.Exists(FileTCIAgree)) {

                    using (var WebClient = new System.Net.WebClient()) {
                        try {
                            // ServicePointManager is process-wide, so the handler is added for the
                            // downloads only and removed in finally, keeping repeated calls from
                            // stacking handlers.
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);

                            var uri = new System.Uri(FileDowAbout);
                            // The whole response is held in memory and then written out;
                            // FileMode.Create overwrites any earlier file of the same name.
                            using (var stream = new MemoryStream(WebClient.DownloadData(uri))) {
                                using (System.IO.FileStream file = new FileStream(FileTClAbout, FileMode.Create, FileAccess.Write)) {
                                    stream.CopyTo(file);
                                }
                            }

                            // If the About download throws, the Agree download is not attempted
                            // and the outer catch returns false. Create_AGREEMENT runs only after
                            // both files are written, and its own result is not checked.
                            uri = new System.Uri(FileDowAgree);
                            using (var stream = new MemoryStream(WebClient.DownloadData(uri))) {
                                using (System.IO.FileStream file = new FileStream(FileTCIAgree, FileMode.Create, FileAccess.Write)) {
                                    stream.CopyTo(file);
                                }
                            }
                        }
                        finally {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= new System.Net.Security.RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);

                        }
                    }
                    //create Agreement files.....
                    Create_AGREEMENT();
                }
            }
            catch (Exception ex) {
                // Shares the ERL 18 code with Create_AGREEMENT, so the line number in the message
                // is what tells them apart.
                DSUtilLog("[DS ERROR: ERL 18," + DSToolkitBase.LineNumber().ToString() + "] - " + ex.Message,
                    GetExceptionInformation(ex), AppCst.ETLExecutableName, 1, false, DSLog.bDebug_on,
                    AppCst.ComandLineAtive, false, 0, 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads the specified website file 
        ///    On the hard drive.
        /// </summary>
        /// <param name="dwfile"> indicates the path of the internet with the file name to download.</param>
        /// <param name="DWDfile"> indicates the directory where the file will be downloaded.</param>
        public static bool Download_file(string dwfile, string DWDfile) {

            // Downloads dwfile into folder DWDfile under PathDirectoryWork and leaves the local
            // path in DSFileDownload, which DSExcelChecking and DSCSVChecking read after a true
            // return. It also prunes old files in that folder and keeps a timestamped copy of each
            // download.
            DSFileDownload = string.Empty;
            string PathAndFileCopy = "";
            string server_ETLimport = string.Empty;

            string PathAndFileDownload = Path.Combine(PathDirectoryWork, DWDfile);

            try {

                // Only the %20 escape is decoded; other percent escapes stay in the name.
                DSFileDownload = dwfile.ToString().Trim().Replace("%20", " ");

                if (DSFileDownload.Contains("/")) {
                    DSFileDownload = Path.GetFileName(DSFileDownload);
                }

                // The folder is created only when the name has a dot; Directory.GetFiles below
                // expects it to exist and otherwise throws into the outer catch.
                if (DSFileDownload.Contains(".")) {
                    if (!Directory.Exists(PathAndFileDownload)) {
                        CreateFolders(PathAndFileDownload);
                    }

                    string PathAndFileExtError = Path.GetFileName(dwfile);
                    // The local name is taken again from the last segment of dwfile as it was
                    // passed in, then joined to the target folder.
                    DSFileDownload = Path.Combine(PathAndFileDownload, PathAndFileExtError);
                }

                // Trims an extension longer than three letters, as when a query string follows.
                // ".xlsx?a=1" has length 9, so the fourth letter after the dot decides: if it
                // matches any PSWUpperChar entry four letters are kept (".xlsx"), otherwise three.
                // A name with no dot makes LastIndexOf return -1, Substring throws, and the method
                // returns false.
                if (DSFileDownload.Substring(DSFileDownload.LastIndexOf(".")).Length > 4) {
                    bool FileKWfind = false;
                    for (int i = 0; i < DSKeyword.PSWUpperChar.Count; i++) {
                        if (DSFileDownload.Substring(DSFileDownload.LastIndexOf(".") + 4, 1).ToUpper()
                            .Contains(DSKeyword.PSWUpperChar[i].ToString().ToUpper())) {
                            FileKWfind = true;
                            break;
                        }
                    }
                    if (FileKWfind) {
                        DSFileDownload = DSFileDownload.Substring(0, (DSFileDownload.LastIndexOf(".") + 5));
                    }
                    else {
                        DSFileDownload = DSFileDownload.Substring(0, (DSFileDownload.LastIndexOf(".") + 4));
                    }
                }

                // Inserts "_" plus a yyyyMMddHHmmss stamp before the last dot, turning
                // "...\Book.xlsx" into "...\Book_<stamp>.xlsx"; server_ETLimport is empty, so it
                // adds no prefix.
                PathAndFileCopy = server_ETLimport + DSFileDownload.Insert(DSFileDownload.LastIndexOf("."), "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                foreach (var item in Directory.GetFiles(PathAndFileDownload)) {
                    FileInfo FileInf = new FileInfo(item);
                    // Any file in the folder last accessed more than one month ago is deleted,
                    // older timestamped copies included; a delete error ends the method with
                    // false.
                    if (FileInf.LastAccessTime < DateTime.Now.AddMonths(-1)) {
                        FileInf.Delete();
                    }
                }

                DSUtilLog("   Download file - " + DSFileDownload, "_", AppCst.ETLExecutableName, 39, false, DSLog.bDebug_on, false);

                // Removes an earlier file of the same name so the download is fresh.
                // SafeFileDelete never throws, so the Exists check decides: if the old file could
                // not be removed, no download happens and the method still returns true with the
                // old file.
                SafeFileDelete(DSFileDownload);
                if (!File.Exists(DSFileDownload)) {

                    using (var WebClient = new System.Net.WebClient()) {

                        try {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);
                            var uri = new System.Uri(dwfile);
                            // WebClient writes straight to DSFileDownload, overwriting nothing
                            // since the file was just removed.
                            WebClient.DownloadFile(uri, DSFileDownload);
                        }
                        catch (Exception exDownload) {
                            // A failed download is logged with ERL 19 and returns false; the
                            // finally block still removes the certificate handler.
                            DSUtilLog(String.Format("[DS ERROR: ERL 19,{0}] - {1}", DSToolkitBase.LineNumber(), exDownload.Message), "_", AppCst.ETLExecutableName, 1, true, DSLog.bDebug_on, AppCst.ComandLineAtive, false, 0, 0);
                            return false;
                        }
                        finally {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= new System.Net.Security.RemoteCertificateValidationCallback(SelfSignedForServerHostEasy);
                        }
                        // Set only after a successful download.
                        FthrDownload = true;

                        // The timestamped copy is tried up to three times, sleeping two seconds
                        // after an IOException; other exceptions retry at once without the pause.
                        if (!File.Exists(PathAndFileCopy)) {
                            try {
                                int retries = 3;
                                while (retries-- > 0) {
                                    try {
                                        File.Copy(DSFileDownload, PathAndFileCopy);
                                        break;
                                    }
                                    catch (IOException) {
                                        System.Threading.Thread.Sleep(2000);
                                    }
                                    catch {
                                        // ignore other errors
                                    }
                                }
                                // retries is decremented on every test of the loop condition, so a
                                // first-try success leaves it at 2 and reaching -1 means all three
                                // attempts failed.
                                if (retries < 0) {
                                    throw new Exception("Unable to copy file in: " + DSFileDownload);
                                }
                            }
                            catch (Exception exCopy) {
                                // A failed copy is only recorded in Mserror; the download itself
                                // succeeded, so the method still returns true.
                                Mserror = string.Format("[DS ERROR : 0933.{0}] {1} file is in use by another application or instance, try again later.",
                                                                    DSToolkitBase.LineNumber(), DSFileDownload.ToString().Trim()) + AppCst.gAppCstLineSkip + exCopy.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // The copy path in the message shows which timestamped target was in use when the
                // error happened.
                DSUtilLog(String.Format("[DS ERROR: ERL 20,{0}] - {1} {2}", DSToolkitBase.LineNumber(), ex.Message, PathAndFileCopy), "_", AppCst.ETLExecutableName, 1, true, DSLog.bDebug_on, AppCst.ComandLineAtive, false, 0, 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks and cleans the specified path and file name for security purposes.
        /// </summary>
        public static string GetSafePath(string pathandfileName) {
            System.IO.Path.GetDirectoryName(pathandfileName);
            // Only the final name segment is tested: empty or blank names and names containing
            // "..", ";", "/" or "\" throw ArgumentException, and a path that passes is returned
            // unchanged.
            string FileName = System.IO.Path.GetFileName(pathandfileName);

            //--------------------------------------------------------------------------
            if (string.IsNullOrWhiteSpace(FileName)
                || FileName.Contains("..")
                || FileName.Contains(";")
                || FileName.Contains("/")
                || FileName.Contains("\\")) {
                throw new ArgumentException("Invalid file name.");
            }
            //--------------------------------------------------------------------------
            return pathandfileName;
        }

        /// <summary>
        /// Deletes a file with up to three attempts and never throws: null or empty input returns
        /// at once, and an ArgumentException from GetSafePath falls into the outer empty catch, so
        /// an invalid name results in nothing being done.
        /// </summary>
        public static void SafeFileDelete(string pathandfileName) {
            try {
                if (string.IsNullOrEmpty(pathandfileName))
                    return;

                string safePath = GetSafePath(pathandfileName);

                if (File.Exists(safePath)) {
                    try {
                        int retries = 3;
                        // Same retry pattern as the copy in Download_file: two-second pause on
                        // IOException, and retries ends at -1 only after three failures.
                        while (retries-- > 0) {
                            try {
                                File.Delete(safePath);
                                break;
                            }
                            catch (IOException) {
                                System.Threading.Thread.Sleep(2000);
                            }
                            catch {
                                // ignore other errors
                            }
                        }
                        if (retries < 0) {
                            throw new Exception("Unable to delete file in: " + safePath);
                        }
                    }
                    catch (Exception ex) {
                        // A final failure is both stored in Mserror and logged, unlike the copy
                        // failure in Download_file, which is only stored.
                        Mserror = string.Format("[DS ERROR : 0933.{0}] {1} file is in use by another application or instance, try again later.",
                                                            DSToolkitBase.LineNumber(), DSFileDownload.ToString().Trim()) + AppCst.gAppCstLineSkip + ex.Message;

                        DSUtilLog(Mserror, "_", AppCst.ETLExecutableName, 1, true, DSLog.bDebug_on, AppCst.ComandLineAtive, true, 0, 0);
                    }
                }
            }
            catch {
            }
        }

        public static bool IsSafePath(string path) {

            string PathAndFileDownload = PathDirectoryWork;

            // True when the path, after GetSafePath passes, starts with PathDirectoryWork in a
            // case-insensitive comparison; an ArgumentException from GetSafePath reaches the
            // caller.
            return GetSafePath(path).StartsWith(PathAndFileDownload, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks for the existence of the selected file of the sFilePath path if any error is encountered in the process.          
        /// Standard OS 32 and 64 bits for MS-Access Data Base Engine.
        /// What is the Microsoft Access Database Engine 2010 Redistributable?.
        /// */ microsoft.ace.oledb.12.0 or microsoft.ace.oledb.14.0/
        /// http://www.microsoft.com/en-us/download/details.aspx?id=13255.
        /// Note: The 64-bit components enable access from 64-bit applications or user-created Microsoft VBA.        
        /// </summary>
        /// <parameter sFilePath> you can send either the location where the file is found. You can send the entire location using an URL to locate the file.            
        /// 
        /// <returns>It returns the connection string for the file, or an empty string if the file could not be opened.</returns>
        public static string DSExcelChecking(string sFilePath, string SPropHDR, string SPropIMEX) {

            // Returns an OLE DB connection string that opened the workbook, or an empty string
            // with the reason in Mserror.
            string Result = string.Empty;
            // Mserror is cleared so the test at the end reflects only this call.
            Mserror = string.Empty;

            if (sFilePath.ToString().ToUpper().Trim().Contains("WWW.") || sFilePath.ToString().ToUpper().Trim().Contains("Htt")
                || sFilePath.ToString().ToUpper().Trim().Contains("/")) {
                DSFileDownload = string.Empty;
                //Downloads the specified website file On the hard drive....
                if (Download_file(sFilePath, "DS_SourceFiles")) {
                    sFilePath = DSFileDownload.ToString().Trim();
                }
                else {
                    // A failed download returns right away, without the engine download at the
                    // end.
                    Mserror = string.Format("[DS ERROR : 0401.{0}] ", DSToolkitBase.LineNumber()) + DSFileDownload.ToString().Trim()
                                                        + " file not available for opening, its location" + AppCst.gAppCstLineSkip;
                    return Result;
                }
            }

            // The tail closes the quoted Extended Properties value. For book.xlsx with HDR "YES"
            // and IMEX "1" the full value reads 'Excel 12.0 Xml;HDR=YES;IMEX=1'; .xlsm adds "
            // Macro" and .xlsb adds nothing, and neither passes IMEX.
            string SPropertiesE;
            if (sFilePath.ToString().Trim().ToUpper().EndsWith(".XLSM")) {
                SPropertiesE = " Macro;HDR=" + SPropHDR + "';";
            }
            else if (sFilePath.ToString().Trim().ToUpper().EndsWith(".XLSB")) {
                SPropertiesE = ";HDR=" + SPropHDR + "';";
            }
            else {
                SPropertiesE = " Xml;HDR=" + SPropHDR + ";IMEX=" + SPropIMEX + "';";
            }

            // Mode=Read is appended after the closing quote, so it is a connection keyword rather
            // than part of Extended Properties.
            SPropertiesE += "Mode=Read;"; //readonly access....

            // A missing local file returns an empty string with a message, again without the
            // engine download.
            if (!File.Exists(sFilePath)) {
                Mserror = "File Not Found ("
                            + sFilePath.ToString() + ") Check The File Name And Try Again.";
                return Result;
            }

            try {
                //Driver initialization failure
                //http://www.microsoft.com/en-us/download/details.aspx?id=13255.
                string ProvOLEDB = "12.0";
                // Each attempt opens and closes a connection only to prove that the string works;
                // the string itself is what the caller receives.
                Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim()
                    + ";Data Source= " + sFilePath.ToString().Trim()
                     + ";Extended Properties ='Excel " + ProvOLEDB.ToString().Trim() + SPropertiesE.ToString();

                using (OleDbConnection MyConn = new OleDbConnection(Result)) {                    
                    MyConn.Open();
                    MyConn.Close();
                }
            }
            catch (Exception Ex) {

                // Errors are sorted by their message text. A message containing both "permiss" and
                // "exclus" is recorded as it is, one containing "Microsoft" or "ISAM" moves on to
                // the next provider, and anything else is recorded. The providers are tried in the
                // order ACE 12.0, 15.0, 12.0 again, then Jet 4.0.
                if (!(Ex.Message.Contains("permiss") && Ex.Message.Contains("exclus"))) {

                    if (Ex.Message.Contains("Microsoft") || Ex.Message.Contains("ISAM")) {
                        try {
                            //Driver initialization failure
                            //http://www.microsoft.com/en-us/download/details.aspx?id=23734.
                            string ProvOLEDB = "15.0";
                            Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim()
                                + ";Data Source= " + sFilePath.ToString().Trim()
                                 + ";Extended Properties ='Excel " + ProvOLEDB.ToString().Trim() + SPropertiesE.ToString();
                            using (OleDbConnection MyConn = new OleDbConnection(Result)) {

                                MyConn.Open();
                                MyConn.Close();
                            }
                        }
                        catch (Exception Ex15) {
                            if (!(Ex15.Message.Contains("permiss") && Ex15.Message.Contains("exclus"))) {
                                if (Ex15.Message.Contains("Microsoft") || Ex15.Message.Contains("ISAM")) {
                                    try {
                                        //Driver initialization failure
                                        //http://www.microsoft.com/en-us/download/details.aspx?id=13255.
                                        string ProvOLEDB = "12.0";
                                        Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim()
                                            + ";Data Source= " + sFilePath.ToString().Trim()
                                             + ";Extended Properties ='Excel " + ProvOLEDB.ToString().Trim() + SPropertiesE.ToString();

                                        using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                                            MyConn.Open();
                                            MyConn.Close();
                                        }
                                    }
                                    catch (Exception Ex12) {

                                        if (Ex12.Message.Contains("Microsoft") || Ex12.Message.Contains("ISAM")) {
                                            if (!(Ex12.Message.Contains("permiss") && Ex12.Message.Contains("exclus"))) {

                                                try {
                                                    //indications that this is probably an 32-bit or 64-bit system without the Microsoft Access 2010 Database Engine....                                                                                                     
                                                    //First lets try with the Jet engine....
                                                    Result = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sFilePath.ToString().Trim() + "; Extended Properties=\"Excel 8.0;HDR=" + SPropHDR.ToString() + ";IMEX=" + SPropIMEX.ToString() + "\"";
                                                    // The Jet attempt uses Excel 8.0 with its own HDR
                                                    // and IMEX values and does not use SPropertiesE, so
                                                    // it carries no Mode=Read.
                                                    using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                                                        MyConn.Open();
                                                        MyConn.Close();
                                                    }
                                                }
                                                catch (Exception ExJet) {
                                                    // Result is cleared because the last string tried
                                                    // did not open.
                                                    Result = string.Empty;
                                                    // A driver-type message gets the install advice;
                                                    // otherwise a path not ending in .xls gets the
                                                    // format message, and an .xls path keeps the raw Jet
                                                    // message.
                                                    if (!(ExJet.Message.Contains("permiss") && ExJet.Message.Contains("exclus"))
                                                        && ExJet.Message.Contains("Microsoft")) {
                                                        Mserror = "||Driver initialization failure, see the most current or most suitable version for your access database engine files. " +
                                                            "This download will install a set of components that can be used to facilitate the " +
                                                            "transfer of data between Microsoft Office System files and non-Microsoft Office applications.";
                                                    }
                                                    else if (!sFilePath.ToString().Trim().ToUpper().EndsWith(".XLS")) {
                                                        Mserror = "||This file is not in the expected format, so it was not " +
                                                                        "possible to establish a stable connection, check the file name or its format and try again.";
                                                    }
                                                    else {
                                                        Mserror = ExJet.Message;
                                                    }
                                                }

                                            }
                                            else if (sFilePath.ToString().Trim().ToUpper().EndsWith(".XLS")) {
                                                // Reached when the ACE message also matched
                                                // "permiss" and "exclus"; for .xls paths the
                                                // conversion advice is prefixed to the raw message.
                                                Mserror = "||File opening failed (" + sFilePath +
                                                    ") you are trying to access .xls files, an alternative may be to convert the file to .xlsx format, the installed access driver no longer supports this file format. " + Ex12.Message;
                                            }
                                            else {
                                                Mserror = Ex12.Message;
                                            }
                                        }
                                        else {
                                            Mserror = Ex12.Message;
                                        }
                                    }
                                }
                                else {
                                    Mserror = Ex15.Message;
                                }
                            }
                            else {
                                Mserror = Ex15.Message;
                            }

                        }
                    }
                    else {
                        Mserror = Ex.Message;
                    }
                }
                else {
                    Mserror = Ex.Message;
                }

            }

            // Any recorded message, including a locking one, starts the engine download and
            // empties Result. A string is returned only when some attempt opened without a message
            // being set.
            if (Mserror != string.Empty) {//Install the Microsoft Access Database Engine


                Download_AccessDatabaseEngine();

                Result = string.Empty;
            }

            return Result;
        }

        /// <summary>
        /// Check for the existence of the delimited csv path and file name selected by the sFilePath path.
        /// to use the ACE database engine, change the ProvOLEDB variable.
        /// the driver works for .txt .csv files.
        /// The ACE driver is faster. JET is about 20% slower. http://www.codeproject.com/KB/recipes/ReadingCSVFASTERUsingOleDb.aspx
        /// 
        /// 64-bit driver installation is the same.
        /// 
        /// Standard OS 32 and 64 bits for MS-Access Data Base Engine.
        /// What is the Microsoft Access Database Engine 2010 Redistributable?.
        /// Microsoft.ACE.OLEDB.15.0 or Microsoft.ACE.OLEDB.14.0
        /// http://www.microsoft.com/en-us/download/details.aspx?id=13255.
        /// Note: The 64-bit components enable access from 64-bit applications or user-created Microsoft VBA .
        /// 
        /// </summary>
        /// 
        /// <param name="sFilePath"> you can send either the location where the file is found. You can send the entire location using an URL to locate the file.                    
        /// <param name="SPropHDR">it is to determine if the header of the file has or has not been configured !!!
        /// <returns>It returns the connection string for the file, or an empty string if the file could not be opened.
        public static string DSCSVChecking(this string sFilePath, string SPropHDR) {

            // Extension method returning an ACE or Jet text-driver connection string for the
            // file's folder, or an empty string with the reason in Mserror.
            string Result = string.Empty;
            Mserror = string.Empty;

            if (sFilePath.ToString().ToUpper().Trim().Contains("WWW.") || sFilePath.ToString().ToUpper().Trim().Contains("Htt")
                || sFilePath.ToString().ToUpper().Trim().Contains("/")) {
                DSFileDownload = string.Empty;
                //Downloads the specified website file On the hard drive....
                if (Download_file(sFilePath, "DS_SourceFiles")) {
                    if (DSFileDownload.Contains("\\")) {
                        // The text driver takes a folder as Data Source, so a downloaded
                        // "C:\w\DS_SourceFiles\data.csv" becomes "C:\w\DS_SourceFiles\" with its
                        // trailing backslash.
                        sFilePath = DSFileDownload.Substring(0, DSFileDownload.LastIndexOf("\\") + 1);
                    }
                    else {
                        sFilePath = DSFileDownload.ToString().Trim();
                    }
                }
                else {
                    Mserror = string.Format("[DS ERROR : 0401.{0}] ", DSToolkitBase.LineNumber()) + DSFileDownload.ToString().Trim()
                                                    + " file not available for opening, its location" + AppCst.gAppCstLineSkip;
                    return Result;
                }
            }

            int FileFormat = 0;
            // Code page 65001 is UTF-8. With HDR "YES" and FileFormat 0 the tail becomes
            // ";HDR=YES;CharacterSet=65001;Mode=Read;FMT=Delimited'", where the final quote closes
            // the value opened after "text".
            string SProperties = ";HDR=" + SPropHDR.ToString() + ";CharacterSet=65001;Mode=Read";
            switch (FileFormat) {
                case 0: //default...
                    SProperties = SProperties + ";FMT=Delimited'";
                    break;
                case 1: //posição, col.......
                    SProperties = SProperties + ";FMT=Fixed'";
                    break;
                case 2:// /t=table
                    SProperties = SProperties + ";FMT=TabDelimited'";
                    break;
                default: //default...
                    SProperties = SProperties + "'";
                    break;
            }

            try {

                // Providers are tried as ACE 12.0, 16.0, 15.0, 14.0, 13.0, 12.0 again, then Jet
                // 4.0. Only messages containing "Microsoft" move on to the next one; there is no
                // locking test here, unlike DSExcelChecking.
                string ProvOLEDB = "12.0";//driver version....
                Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim() +
                                    ";Data Source= " + sFilePath.ToString().Trim() +
                                    ";Extended Properties ='text" + SProperties.ToString();

                // Opening proves that the driver accepts the folder and properties; no file is
                // read here.
                using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                    MyConn.Open();
                    MyConn.Close();
                }

            }
            catch (Exception Ex) {
                if (Ex.Message.Contains("Microsoft")) {
                    try {
                        string ProvOLEDB = "16.0";//driver version....
                        Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim() +
                                            ";Data Source= " + sFilePath.ToString().Trim() + ";Extended Properties ='text" + SProperties.ToString();

                        using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                            MyConn.Open();
                            MyConn.Close();
                        }
                    }
                    catch (Exception Ex16) {
                        if (Ex16.Message.Contains("Microsoft")) {
                            try {

                                string ProvOLEDB = "15.0";//driver version....
                                Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim() +
                                                    ";Data Source= " + sFilePath.ToString().Trim() + ";Extended Properties ='text" + SProperties.ToString();

                                using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                                    MyConn.Open();
                                    MyConn.Close();
                                }

                            }
                            catch (Exception Ex15) {
                                if (Ex15.Message.Contains("Microsoft")) {
                                    try {
                                        string ProvOLEDB = "14.0";//driver version....
                                        Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim() +
                                                            ";Data Source= " + sFilePath.ToString().Trim() + ";Extended Properties ='text" + SProperties.ToString();

                                        using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                                            MyConn.Open();
                                            MyConn.Close();
                                        }
                                    }
                                    catch (Exception Ex14) {
                                        if (Ex14.Message.Contains("Microsoft")) {
                                            try {
                                                string ProvOLEDB = "13.0";//driver version....
                                                Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim() +
                                                                    ";Data Source= " + sFilePath.ToString().Trim() + ";Extended Properties ='text" + SProperties.ToString();

                                                using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                                                    MyConn.Open();
                                                    MyConn.Close();
                                                }

                                            }
                                            catch (Exception Ex13) {
                                                if (Ex13.Message.Contains("Microsoft")) {
                                                    try {
                                                        string ProvOLEDB = "12.0";//driver version....
                                                        Result = "Provider=Microsoft.ACE.OLEDB." + ProvOLEDB.ToString().Trim() +
                                                                            ";Data Source= " + sFilePath.ToString().Trim() + ";Extended Properties ='text" + SProperties.ToString();

                                                        using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                                                            MyConn.Open();
                                                            MyConn.Close();
                                                        }

                                                    }
                                                    catch (Exception Ex12) {
                                                        if (Ex12.Message.Contains("Microsoft")) {
                                                            try {
                                                                //indications that this is probably an 32-bit or 64-bit system without the Microsoft Access 2010/2013/2016 Database Engine....                                                                                                     
                                                                //First lets try with the Jet engine....
                                                                Result = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sFilePath.ToString().Trim() + "; Extended Properties='text" + SProperties.ToString();
                                                                using (OleDbConnection MyConn = new OleDbConnection(Result)) {
                                                                    MyConn.Open();
                                                                    MyConn.Close();
                                                                }
                                                            }
                                                            catch (Exception ExJet) {
                                                                // Result is cleared because no provider opened the
                                                                // source.
                                                                Result = string.Empty;
                                                                if (ExJet.Message.Contains("Microsoft")) {
                                                                    Mserror = "Driver initialization failure, see the most current or most suitable version for your access database engine files. " +
                                                                        "This download will install a set of components that can be used to facilitate the " +
                                                                        "transfer of data between Microsoft Office System files and non-Microsoft Office applications.";
                                                                }
                                                                else {
                                                                    // A Data Source not ending in .CSV gets the format
                                                                    // message. A folder path from a download ends in a
                                                                    // backslash, so it always takes this branch rather
                                                                    // than keeping the raw Jet message.
                                                                    if (!sFilePath.ToString().Trim().ToUpper().EndsWith(".CSV")) {
                                                                        Mserror = "This file is not in the expected format, so it was not " +
                                                                                            "possible to establish a stable connection, check the file name or its format and try again.";
                                                                    }
                                                                    else {
                                                                        Mserror = ExJet.Message;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else {
                                                            Mserror = Ex12.Message;

                                                        }
                                                    }
                                                }
                                                else {
                                                    Mserror = Ex13.Message;

                                                }
                                            }
                                        }
                                        else {
                                            Mserror = Ex14.Message;

                                        }
                                    }
                                }
                                else {
                                    Mserror = Ex15.Message;

                                }
                            }

                        }
                        else {
                            Mserror = Ex16.Message;

                        }
                    }
                }
                else {
                    Mserror = Ex.Message;

                }

            }

            // As in DSExcelChecking, any recorded message starts the engine download and makes the
            // result empty.
            if (Mserror != string.Empty) {
                //Install the Microsoft Access Database Engine 
                Download_AccessDatabaseEngine();
                Result = string.Empty;
            }

            return Result;
        }

    }//End public static class Default.
}//End namespace EvveRo.
