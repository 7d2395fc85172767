/*
 * Holds process-wide login and entity-selection state in static fields, and checks credentials
 * against the metadata database's User table. ValidateLogin matches the trimmed user name and the
 * encrypted trimmed password, while Valid_UserNow matches only users whose stored password is
 * NULL. Both reset Default.DSinfoNewUser and Default.vUser_Key before querying, fill them and
 * User_UserToken from the first row, and then call Default.Download_LICENSE unless they returned
 * early. Save_Release saves parameters, records the current entity id, unlocks that entity and
 * clears Default.vEntity_Key. SQLInjectionPurgeReport screens a text argument and stops the run
 * when the check fails.
 */
using System;
using System.Collections;
using System.Data;
using System.Management;

using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    public static class DSSecurity
    {
        public static DateTime savepLogin_WaitTime;
        public static int iLogin_Count = 0;
        public static int iOnDemand_StartP = 0;
        public static int iOnDemand_StartC = 0;
        public static int iRefresh_Type = 0;
        public static string User_Select_Entity_Key { get; set; } = string.Empty;
        public static string User_Select_Entity_Id = string.Empty;
        public static string User_UserToken = string.Empty;
        public static string User_UserName { get; set; } = string.Empty;
        public static string User_UserPassword = string.Empty;
        public static int User_Entity_LastAccessed { get; set; }
        public static string WTS_User = string.Empty;
        public static string WTS_Password = string.Empty;
        public static string IsAlternativeMetadata = string.Empty;
        public static string sAlternativeMetadata = string.Empty;
        public static string SqlConnectionString { get; set; } = string.Empty;
        public static ArrayList AL_EntityID = new ArrayList();
        public static ArrayList AL_Entity_Name_Entity = new ArrayList();
        public static ArrayList AL_Entity_Key = new ArrayList();

        public static ArrayList AL_Licenced_Name = new ArrayList();
        public static ArrayList AL_Licenced_Token = new ArrayList();

        /// <summary>
        /// A null or empty arg is never checked. Otherwise, when Default.DSFreeFrom_SQLInjection
        /// returns false, the alert mail carrying the rejected text is sent first and
        /// Default.ETLExit is called after it.
        /// </summary>
        public static void SQLInjectionPurgeReport(string entityId, string arg, AlertType alertType)
        {
            if (!string.IsNullOrEmpty(arg))
            {

                if (!Default.DSFreeFrom_SQLInjection(arg))
                {
                    DSMail.InvasionAlert(entityId, alertType, arg);

                    Default.ETLExit(0, 54);
                }
            }
        }

        /// <summary>
        /// An empty user name or password returns before any database work, so DSinfoNewUser stays
        /// false and Download_LICENSE is not called.
        /// </summary>
        public static void ValidateLogin(string _UserName, string _UserPassword)
        {
            try
            {
                Default.DSinfoNewUser = false;
                if (string.IsNullOrEmpty(_UserName))
                {
                    return;
                }
                else if (string.IsNullOrEmpty(_UserPassword))
                {
                    return;
                }
                else
                {
                    using (SqlConnection renbelixLogin = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            renbelixLogin.Open();

                            MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception ex)
                        {
                            // ConnectionFailure makes the unable-to-connect message appear once
                            // across repeated failed attempts. A successful Open resets it, so a
                            // later failure is logged again. The return skips the license
                            // download.
                            if (!MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                Default.DSUtilLog($"[DS ERROR: N400V]{MainConnector.MetaDataSystem.Message_Unable_Connect}{DSConstantArea.gAppCstLineSkip}{ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                                MainConnector.MetaDataSystem.ConnectionFailure = true;
                            }
                            return;
                        }

                        string sSQL = @"
                        SELECT top 1 [User].UserToken,[User].User_Key FROM [User] 
                                WHERE [Enabled] = 1 and UserName = @UserName and [UserPasswordE] = @UserPassword";

                        // Clear previous entity data before fetching new login
                        AL_Entity_Name_Entity.Clear();
                        AL_EntityID.Clear();

                        // A CommandTimeout of 0 lets the query wait with no time limit.
                        SqlCommand SQLseq = new SqlCommand(sSQL, renbelixLogin)
                        {
                            CommandTimeout = 0
                        };
                        // "-1" is the no-match value; it stays when the query returns no row.
                        Default.vUser_Key = "-1";

                        // Matching relies on UserPasswordE holding RENBELIXCrypto.Encrypt output
                        // for the same trimmed text, so leading or trailing spaces typed by the
                        // user are ignored.
                        string myPassword = new RENBELIXCrypto().Encrypt(_UserPassword.Trim());
                        
                        SQLseq.Parameters.Add("@UserName", SqlDbType.VarChar, 100).Value = _UserName.Trim();
                        SQLseq.Parameters.Add("@UserPassword", SqlDbType.VarChar).Value = myPassword;

                        SqlDataReader DataReaderTable = SQLseq.ExecuteReader();
                        // TOP 1 and the break mean only the first row is read; DSinfoNewUser
                        // becomes true only when a row is found.
                        while (DataReaderTable.Read())
                        {
                            User_UserToken = DataReaderTable.GetValue(0).ToString().Trim();
                            Default.DSinfoNewUser = true;
                            Default.vUser_Key = DataReaderTable.GetValue(1).ToString().Trim();
                            break;
                        }
                        DataReaderTable.Close();
                    } // SQL connection disposed here
                } // else block closing brace
            } // try block closing brace
            catch (Exception ex)
            {
                // Any failure in the query path is logged and returns here, which also skips
                // Download_LICENSE.
                Default.DSUtilLog("[DS ERROR: ERL 23,] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return;
            }

            // The value returned by Download_LICENSE is discarded.
            _ = Default.Download_LICENSE();
        }

        /// <summary>
        /// There is no empty-argument guard here. A null _UserPassword throws at Trim, and the
        /// outer catch logs it as ERL 24 and returns without a license download.
        /// </summary>
        public static void Valid_UserNow(string _UserName, string _UserPassword)
        {
            try
            {
                Default.DSinfoNewUser = false;
                using (SqlConnection renbelixLogin = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        renbelixLogin.Open();

                        MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }
                    catch (Exception ex)
                    {
                        if (!MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            Default.DSUtilLog($"[DS ERROR: N400V]{MainConnector.MetaDataSystem.Message_Unable_Connect}{DSConstantArea.gAppCstLineSkip}{ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                            MainConnector.MetaDataSystem.ConnectionFailure = true;
                        }
                        return;
                    }

                    // The LEFT JOINs keep users with no EntityUser row (EU.User_Key IS NULL),
                    // while rows for linked but disabled entities are dropped. A user linked only
                    // to disabled entities therefore gets no row. The CASE ranks a row 1 when its
                    // entity is enabled and UserType is below 80, otherwise 2. For example, a
                    // UserType 90 user on an enabled entity ranks 2, the same as an unlinked user.
                    // TOP(1) then keeps the best-ranked row.
                    string sSQL = @"
									SELECT TOP(1)
									U.UserToken,
									U.User_Key
								FROM[User] U
								LEFT JOIN EntityUser EU
									ON U.User_Key = EU.User_Key
								LEFT JOIN Entity E
									ON EU.Entity_Key = E.Entity_Key
								WHERE
									U.UserName = @UserName
									AND U.UserPasswordE IS NULL
									AND U.[Enabled] = 1
									AND (E.Enabled = 1 OR EU.User_Key IS NULL)
								ORDER BY
									CASE
										WHEN E.Enabled = 1
											 AND U.UserType < 80
										THEN 1
										ELSE 2
									END;";

                    // Clear previous entity data before fetching new login
                    AL_Entity_Name_Entity.Clear();
                    AL_EntityID.Clear();

                    SqlCommand SQLseq = new SqlCommand(sSQL, renbelixLogin)
                    {
                        CommandTimeout = 0
                    };
                    Default.vUser_Key = "-1";

                    string myPassword = new RENBELIXCrypto().Encrypt(_UserPassword.Trim());
                    SQLseq.Parameters.Add("@UserName", SqlDbType.VarChar, 100).Value = _UserName.Trim();

                    SqlDataReader DataReaderTable = SQLseq.ExecuteReader();
                    // Token and key come from the single top-ranked row. DSinfoNewUser is set only
                    // when a row exists.
                    while (DataReaderTable.Read())
                    {
                        User_UserToken = DataReaderTable.GetValue(0).ToString().Trim();
                        Default.vUser_Key = DataReaderTable.GetValue(1).ToString().Trim();
                        Default.DSinfoNewUser = true;
                        break;
                    }
                    DataReaderTable.Close();
                } // SQL connection disposed here
            } // try block closing brace
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 24,] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return;
            }

            _ = Default.Download_LICENSE();
        }

        /// <summary>
        /// Release work is delegated to SaveRegister.
        /// </summary>
        public static void Save_Release()
        {
            SaveRegister();
        }

        /// <summary>
        /// The order matters. Parameters are saved first, then the entity id is captured, and
        /// Default.vEntity_Key is cleared only after User_UnLock has received it.
        /// </summary>
        private static void SaveRegister()
        {
            DSCParameters.SaveParameters();
            User_Select_Entity_Id = Default.vEntity_EntityID.ToString().Trim();

            Default.User_UnLock(Default.vEntity_Key);

            // The batch file path is built from PathDirectoryName by replacing ".exe" with
            // "_schtasks.bat", so "app.exe" becomes "app_schtasks.bat".
            Default.SafeFileDelete(Default.PathDirectoryName.Replace(".exe", "_schtasks.bat"));
            Default.vEntity_Key = string.Empty;
        }
    }
}
