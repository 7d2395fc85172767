/*
 * Loads and saves the encrypted application configuration and moves its values into and out of the
 * static DSSecurity and Default state. GetProgramDataParams reads the file through
 * GetProgramDataContent, which decrypts it via DSCInitialFile.Dsrestore and deserializes it into a
 * DSCParameters, then copies the DSCP_ string fields into that static state, parsing the numeric
 * and date ones. SaveParameters goes the other way: PrepareEntityParameter snapshots the static
 * state, which is serialized and written encrypted through DSCInitialFile.Dssave unless the stored
 * file already equals it. The save-side formats must match the load-side parsing.
 */
using System;
using ds.tools.lib;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.ServiceProcess;
using System.Management;
using System.Globalization;

namespace EvveRo.RENBELIX
{
    public class DSCParameters : ds.tools.lib.DSCParametersBase
    {
        // Verify if Control Element has connections defined - 0 ERROR, 1 OK;
        public static bool CheckIfExistControlConnectElement(int _DataSource_Key)
        {
            // Returns true only for a non-zero key present in dicDataSource; a key of 0 returns
            // false without a dictionary lookup.
            bool pretcode = false;
            if (_DataSource_Key != 0)
            {
                if (EvveRo.Default.dicDataSource.ContainsKey(_DataSource_Key))
                {
                    pretcode = true;
                }
                else
                {
                    pretcode = false;
                }
            }
            return pretcode;
        }
        /// <summary>
        /// Loads the configuration file and pushes its values into DSSecurity and Default. Loading
        /// and copying are in separate try blocks, so a failed load still continues with a default
        /// instance and the copy phase runs anyway.
        /// </summary>
        public static void GetProgramDataParams(DSCCommonApplicationData cad)
        {
            DSCParameters retPD = new DSCParameters();
            try
            {
                // GetProgramDataContent already swallows read and parse errors and returns a
                // default instance, so this catch only sees exceptions that escape it.
                retPD = GetProgramDataContent(cad);
                if (retPD == null)
                {
                    retPD = new DSCParameters();
                }
            }
            catch (Exception ex)
            {
                retPD = new DSCParameters();
                EvveRo.Default.DSUtilLog("GetProgramDataParams  failed! " + DSConstantArea.gAppCstLineSkip + " " + ex.Message, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
            }
            // Any exception from here on, including a parse failure, is logged by the catch below
            // instead of reaching the caller.
            try
            {
                if (retPD == null)
                {
                    retPD = new DSCParameters();
                }

                if (!string.IsNullOrEmpty(retPD.DSCP_AlternativeMetadata))
                {
                    EvveRo.Default.DSUtilLog(" Alternative Metadata " + retPD.DSCP_AlternativeMetadata + "\r\n                        " + retPD.DSCP_IsAlternativeMetadata, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                }

                // The two branches differ by whether the stored entity key is empty. Both copy the
                // entity key, the credentials and the metadata settings; only the empty-key branch
                // also parses DSCP_Login_WaitTime and DSCP_Login_Count, so with a stored key those
                // two DSSecurity values keep whatever they held before.
                if (string.IsNullOrEmpty(retPD.DSCP_Select_Entity_Entity_PK))
                {
                    EvveRo.Default.DSUtilLog("Entity PK1: '" + retPD.DSCP_Select_Entity_Entity_PK + "'", "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                    DSC.DSSecurity.User_Select_Entity_Key = retPD.DSCP_Select_Entity_Entity_PK;
                    DSC.DSSecurity.User_Select_Entity_Id = retPD.DSCP_Select_Entity_Name_Entity;
                    // A different stored user name replaces name, password and token together. For
                    // the same user, a stored token or password replaces the current one only when
                    // non-empty, so an empty field in the file cannot blank a credential already
                    // in memory.
                    if (DSC.DSSecurity.User_UserName != retPD.DSCP_User_UserName)
                    {
                        DSC.DSSecurity.User_UserName = retPD.DSCP_User_UserName;
                        DSC.DSSecurity.User_UserPassword = retPD.DSCP_User_UserPassword;
                        DSC.DSSecurity.User_UserToken = retPD.DSCP_User_UserToken;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(retPD.DSCP_User_UserToken))
                            DSC.DSSecurity.User_UserToken = retPD.DSCP_User_UserToken;
                        if (!string.IsNullOrEmpty(retPD.DSCP_User_UserPassword))
                            DSC.DSSecurity.User_UserPassword = retPD.DSCP_User_UserPassword;
                    }
                    DSC.DSSecurity.WTS_User = retPD.DSCP_WTS_User;
                    DSC.DSSecurity.WTS_Password = retPD.DSCP_WTS_Password;
                    // ParseExact accepts only the exact pattern PrepareEntityParameter writes:
                    // four-digit year, two-digit month and day, 24-hour time and three millisecond
                    // digits. Any other text, or a non-numeric count for int.Parse, throws into
                    // the catch below; static fields assigned before the throw keep their new
                    // values.
                    DSC.DSSecurity.savepLogin_WaitTime = DateTime.ParseExact(retPD.DSCP_Login_WaitTime, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    DSC.DSSecurity.iLogin_Count = int.Parse(retPD.DSCP_Login_Count);
                    DSC.DSSecurity.iOnDemand_StartP = int.Parse(retPD.DSCP_OnDemand_StartP);
                    DSC.DSSecurity.iRefresh_Type = int.Parse(retPD.DSCP_iRefresh_Type);
                    DSC.DSSecurity.sAlternativeMetadata = retPD.DSCP_AlternativeMetadata;
                    DSC.DSSecurity.IsAlternativeMetadata = retPD.DSCP_IsAlternativeMetadata;
                    EvveRo.Default.PathDirectoryWork = retPD.DSCP_PathDirectoryWork;
                }
                else
                {
                    // With a stored key, the saved wait time and login count are not read, so
                    // their text need not parse in this branch.
                    EvveRo.Default.DSUtilLog("Entity PK2: '" + retPD.DSCP_Select_Entity_Entity_PK + "'", "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                    DSC.DSSecurity.User_Select_Entity_Key = retPD.DSCP_Select_Entity_Entity_PK;
                    DSC.DSSecurity.User_Select_Entity_Id = retPD.DSCP_Select_Entity_Name_Entity;
                    if (DSC.DSSecurity.User_UserName != retPD.DSCP_User_UserName)
                    {
                        DSC.DSSecurity.User_UserName = retPD.DSCP_User_UserName;
                        DSC.DSSecurity.User_UserPassword = retPD.DSCP_User_UserPassword;
                        DSC.DSSecurity.User_UserToken = retPD.DSCP_User_UserToken;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(retPD.DSCP_User_UserToken))
                            DSC.DSSecurity.User_UserToken = retPD.DSCP_User_UserToken;
                        if (!string.IsNullOrEmpty(retPD.DSCP_User_UserPassword))
                            DSC.DSSecurity.User_UserPassword = retPD.DSCP_User_UserPassword;
                    }
                    DSC.DSSecurity.WTS_User = retPD.DSCP_WTS_User;
                    DSC.DSSecurity.WTS_Password = retPD.DSCP_WTS_Password;
                    DSC.DSSecurity.iOnDemand_StartP = int.Parse(retPD.DSCP_OnDemand_StartP);
                    DSC.DSSecurity.iRefresh_Type = int.Parse(retPD.DSCP_iRefresh_Type);
                    DSC.DSSecurity.sAlternativeMetadata = retPD.DSCP_AlternativeMetadata;
                    DSC.DSSecurity.IsAlternativeMetadata = retPD.DSCP_IsAlternativeMetadata;
                    EvveRo.Default.PathDirectoryWork = retPD.DSCP_PathDirectoryWork;
                }

                                // When no entity is selected in memory or in the file and the
                                // administrator key list is not empty, the first list entry
                                // becomes the selection. For key lists holding "7","9" and names
                                // "A","B", vEntity_Key becomes "7" and the entity name "A", and
                                // both are also written into the loaded parameters. Index 0 of the
                                // name list is read as well.
                                if (EvveRo.Default.vEntity_Key == "" &&
                    retPD.DSCP_Select_Entity_Entity_PK == "" &&
                    EvveRo.Default.vCtlLstADM_EKey.Count > 0)
                {
                    EvveRo.Default.vEntity_Key = EvveRo.Default.vCtlLstADM_EKey[0].ToString();
                    EvveRo.Default.vEditEntity_Name_Entity = EvveRo.Default.vCtlLstADM_EName[0].ToString();

                    DSC.DSSecurity.User_Select_Entity_Key = EvveRo.Default.vEntity_Key;

                    retPD.DSCP_Select_Entity_Entity_PK = EvveRo.Default.vEntity_Key;
                    retPD.DSCP_Select_Entity_Name_Entity = EvveRo.Default.vEditEntity_Name_Entity;
                }

                EvveRo.Default.DSUtilLog("Load Config in " + cad.ApplicationFolderPath + @"\" + EvveRo.Default.fileConf + " ", "", "Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
            }
            catch (Exception ex)
            {
                // The exception is logged; static fields assigned before the failure keep their
                // new values.
                retPD = new DSCParameters();
                EvveRo.Default.DSUtilLog("GetProgramDataParams  failed! " + DSConstantArea.gAppCstLineSkip + " " + ex.Message, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Returns a non-null DSCParameters in every case: read errors are swallowed, a failed read
        /// becomes an InvalidOperationException, and any deserialization failure is logged and
        /// replaced by a default instance.
        /// </summary>
        private static DSCParameters GetProgramDataContent(DSCCommonApplicationData cad)
        {
            dynamic dataContent = null;
            DSCParameters PDC = new DSCParameters();
            try
            {
                EvveRo.Default.DSUtilLog("Get Program DataContent", "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                try
                {
                    // The folder path already ends in a backslash, so Path.Combine adds no
                    // separator of its own; Dsrestore decrypts the content before it is returned.
                    using (StreamReader sr = new StreamReader(Path.Combine(cad.ApplicationFolderPath + @"\", EvveRo.Default.fileConf)))
                    {
                        dataContent = DSCInitialFile.Dsrestore(sr);
                        sr.Close();
                        sr.Dispose();
                    }
                }
                catch
                {
                }


                try
                {
                    // A missing or unreadable file leaves dataContent null; throwing here sends
                    // that case to the catch below so it is logged like a parse failure.
                    if (dataContent == null)
                        throw new InvalidOperationException("undetermined failure to read users file.");
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // dataContent holds the decrypted JSON text, bound by property name onto a new
                    // DSCParameters.
                    PDC = serializer.Deserialize<DSCParameters>(dataContent);
                                        EvveRo.Default.DSUtilLog("Get Program DataContent,serializer ", "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                }
                catch (Exception ex)
                {
                    PDC = new DSCParameters();
                    EvveRo.Default.DSUtilLog("Get Program DataContent failed! " + DSConstantArea.gAppCstLineSkip + " " + ex.Message, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                }
            }
            catch (Exception ex)
            {
                PDC = new DSCParameters();
                EvveRo.Default.DSUtilLog("Get Program DataContent failed! " + DSConstantArea.gAppCstLineSkip + " " + ex.Message, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
            }
            // Deserialize can return null for JSON text "null", so this keeps the non-null result.
            if (PDC == null)
            {
                PDC = new DSCParameters();
            }
            return PDC;
        }

        /// <summary>
        /// Returns true when the file already matches the current values or a write succeeded, and
        /// false when the writes fail or an exception is caught and logged.
        /// </summary>
        public static bool SaveParameters()
        {
            bool saveSuccess = false;
            try
            {
                // Application settings are persisted first, independently of whether the
                // configuration file is written.
                EvveRo.Properties.Settings.Default.Save();

                DSCCommonApplicationData cad = new DSCCommonApplicationData(EvveRo.Default.Companyfolder, EvveRo.Default.Applicationfolder, true);
                                DSCParameters p3 = PrepareEntityParameter();
                                // Reads what is on disk now, decrypted and deserialized, for
                                // comparison with the snapshot.
                                DSCParameters p4 = GetProgramDataContent(cad);
                                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Default.json is filled before the comparison, so it holds the current snapshot
                // even when no write follows.
                EvveRo.Default.json = serializer.Serialize(p3);
                // The write is skipped only when the file exists and DSCParameters.Equals reports
                // the stored values equal to the snapshot; a missing file always leads to a write.
                if (File.Exists(cad.ApplicationFolderPath + @"\" + EvveRo.Default.fileConf) &&
                    p4.Equals(p3))
                {
                                        return true;
                }

                // The last argument asks Dssave to encrypt, matching the decryption
                // GetProgramDataContent performs when reading.
                saveSuccess = DSCInitialFile.Dssave(EvveRo.Default.Companyfolder
                                                , EvveRo.Default.Applicationfolder
                                                , EvveRo.Default.fileConf, EvveRo.Default.json, true);
                
                                // After a failed first write with the file still present, the file
                                // is deleted with errors ignored, the outcome is logged, and the
                                // write is tried once more; the second result is what the method
                                // returns.
                                if (!saveSuccess && File.Exists(cad.ApplicationFolderPath + @"\" + EvveRo.Default.fileConf))
                {
                                                try
                        {
                            EvveRo.Default.SafeFileDelete(cad.ApplicationFolderPath + @"\" + EvveRo.Default.fileConf);
                        }
                        catch
                        {
                        }

                        // Deletion errors are swallowed above, so existence is checked again to
                        // log what actually happened.
                        if (File.Exists(cad.ApplicationFolderPath + @"\" + EvveRo.Default.fileConf))
                        {
                            EvveRo.Default.DSUtilLog("File no Deleted " + cad.ApplicationFolderPath + @"\" + EvveRo.Default.fileConf, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                        }
                        else
                        {
                            EvveRo.Default.DSUtilLog("File Deleted " + cad.ApplicationFolderPath + @"\" + EvveRo.Default.fileConf, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on);
                        }

                    // This second write's success replaces the first one's failure in saveSuccess.
                    saveSuccess = DSCInitialFile.Dssave(EvveRo.Default.Companyfolder,
                                                   EvveRo.Default.Applicationfolder,
                                                   EvveRo.Default.fileConf, EvveRo.Default.json, true);

                    // Rereads the file after the retry, through the same decrypt and deserialize
                    // path as before.
                    p4 = GetProgramDataContent(cad);

                }
            }
            catch (Exception ex)
            {
                EvveRo.Default.DSUtilLog("SaveParameters  failed! " + DSConstantArea.gAppCstLineSkip + ex.Message, "", @"Administrator login PelvoTor", 1, false, ds.tools.lib.DSLog.bDebug_on, true);
            }
            return saveSuccess;
        }

        /// <summary>
        /// Snapshots the live static state into string fields, using the formats the load side
        /// parses: an iLogin_Count of 3 is stored as "3" and read back by int.Parse as 3, and the
        /// wait time uses the same date pattern given to ParseExact.
        /// </summary>
        private static DSCParameters PrepareEntityParameter()
        {
            DSCParameters p8 = new DSCParameters()
            {
                DSCP_Select_Entity_Entity_PK = DSSecurity.User_Select_Entity_Key.ToString(),
                DSCP_Select_Entity_Name_Entity = DSSecurity.User_Select_Entity_Id,
                DSCP_User_UserToken = DSSecurity.User_UserToken,
                DSCP_User_UserName = DSSecurity.User_UserName,
                DSCP_User_UserPassword = DSSecurity.User_UserPassword,
                DSCP_WTS_User = DSSecurity.WTS_User,
                DSCP_WTS_Password = DSSecurity.WTS_Password,
                DSCP_Login_WaitTime = DSSecurity.savepLogin_WaitTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                DSCP_Login_Count = DSSecurity.iLogin_Count.ToString(),
                DSCP_OnDemand_StartP = DSSecurity.iOnDemand_StartP.ToString(),
                DSCP_pOnDemand_StartC = DSSecurity.iOnDemand_StartC.ToString(),
                DSCP_iRefresh_Type = DSSecurity.iRefresh_Type.ToString(),
                DSCP_AlternativeMetadata = DSSecurity.sAlternativeMetadata,
                DSCP_IsAlternativeMetadata = DSSecurity.IsAlternativeMetadata,
                DSCP_PathDirectoryWork = EvveRo.Default.PathDirectoryWork
            };
            return p8;
        }
        // carried over from FDSC_Params.cs
        /// <summary>
        /// conf is never left null. Any read or parse failure yields a default instance, so the
        /// following code can read its properties directly.
        /// </summary>
        public static void GetProgramDataParams(DSCCommonApplicationData cad, ref DSCParameters conf)
        {
            try
            {
                // Assigning through ref replaces the caller's variable even when loading fails,
                // since GetProgramDataContent returns a default instance on read errors.
                conf = DSCParameters.GetProgramDataContent(cad);

                if (conf == null)
                {
                    conf = new DSCParameters();
                }



            }
            catch (Exception ex)
            {
                // Logs with the longer DSUtilLog argument list used throughout this overload.
                conf = new DSCParameters();
                Default.DSUtilLog(
                    "GetProgramDataParams  failed! " +
                    DSConstantArea.gAppCstLineSkip + " " + ex.Message, "", "Administrator login PelvoTor",
                    1, false, DSLog.bDebug_on, false, false, 0, 0);
            }

            // As in the overload without ref, loading and copying are separate, so the copy phase
            // runs even after a failed load.
            try
            {
                if (!string.IsNullOrEmpty(conf.DSCP_AlternativeMetadata))
                {
                    Default.DSUtilLog(" Alternative Metadata " + conf.DSCP_AlternativeMetadata +
                          "\r\n                        " +
                        conf.DSCP_IsAlternativeMetadata, "", "Administrator login PelvoTor",
                        1, false, DSLog.bDebug_on, false, false, 0, 0);
                }

                // Unlike the overload without ref, this one also copies DSCP_SqlConnString into
                // DSSecurity.SqlConnectionString in both branches, and sets neither
                // User_Select_Entity_Id nor IsAlternativeMetadata.
                if (string.IsNullOrEmpty(conf.DSCP_Select_Entity_Entity_PK))
                {
                    Default.DSUtilLog("Entity PK1: '" + conf.DSCP_Select_Entity_Entity_PK + "'", "", "Administrator login PelvoTor",
                        1, false, DSLog.bDebug_on, false, false, 0, 0);
                    DSSecurity.User_Select_Entity_Key = conf.DSCP_Select_Entity_Entity_PK;
                    if (DSSecurity.User_UserName != conf.DSCP_User_UserName)
                    {
                        DSSecurity.User_UserName = conf.DSCP_User_UserName;
                        DSSecurity.User_UserPassword = conf.DSCP_User_UserPassword;
                        DSSecurity.User_UserToken = conf.DSCP_User_UserToken;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(conf.DSCP_User_UserToken))
                            DSSecurity.User_UserToken = conf.DSCP_User_UserToken;
                        if (!string.IsNullOrEmpty(conf.DSCP_User_UserPassword))
                            DSSecurity.User_UserPassword = conf.DSCP_User_UserPassword;
                    }
                    DSSecurity.WTS_User = conf.DSCP_WTS_User;
                    DSSecurity.WTS_Password = conf.DSCP_WTS_Password;

                    // Same exact pattern PrepareEntityParameter writes; a mismatch throws into the
                    // catch at the end, which replaces conf.
                    DSSecurity.savepLogin_WaitTime = DateTime.ParseExact(
                        conf.DSCP_Login_WaitTime,
                        "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    DSSecurity.iLogin_Count = int.Parse(conf.DSCP_Login_Count);
                    DSSecurity.iOnDemand_StartP = int.Parse(conf.DSCP_OnDemand_StartP);
                    DSSecurity.iRefresh_Type = int.Parse(conf.DSCP_iRefresh_Type);
                    DSSecurity.sAlternativeMetadata = conf.DSCP_AlternativeMetadata;
                    // The connection string is taken as stored, with no check for an empty value.
                    DSSecurity.SqlConnectionString = conf.DSCP_SqlConnString;
                    Default.PathDirectoryWork = conf.DSCP_PathDirectoryWork;
                }
                else
                {
                    // With a stored key, the wait time and login count are left untouched, as in
                    // the other overload.
                    Default.DSUtilLog("Entity PK2: '" + conf.DSCP_Select_Entity_Entity_PK + "'", "", "Administrator login PelvoTor",
                        1, false, DSLog.bDebug_on, false, false, 0, 0);
                    DSSecurity.User_Select_Entity_Key = conf.DSCP_Select_Entity_Entity_PK;
                    if (DSSecurity.User_UserName != conf.DSCP_User_UserName)
                    {
                        DSSecurity.User_UserName = conf.DSCP_User_UserName;
                        DSSecurity.User_UserPassword = conf.DSCP_User_UserPassword;
                        DSSecurity.User_UserToken = conf.DSCP_User_UserToken;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(conf.DSCP_User_UserToken))
                            DSSecurity.User_UserToken = conf.DSCP_User_UserToken;
                        if (!string.IsNullOrEmpty(conf.DSCP_User_UserPassword))
                            DSSecurity.User_UserPassword = conf.DSCP_User_UserPassword;
                    }
                    DSSecurity.WTS_User = conf.DSCP_WTS_User;
                    DSSecurity.WTS_Password = conf.DSCP_WTS_Password;

                    DSSecurity.iOnDemand_StartP = int.Parse(conf.DSCP_OnDemand_StartP);
                    DSSecurity.iRefresh_Type = int.Parse(conf.DSCP_iRefresh_Type);
                    DSSecurity.sAlternativeMetadata = conf.DSCP_AlternativeMetadata;
                    DSSecurity.SqlConnectionString = conf.DSCP_SqlConnString;
                    Default.PathDirectoryWork = conf.DSCP_PathDirectoryWork;
                }
                // Same first-entry fallback as the other overload; here the chosen key and name
                // land in conf, which the caller sees through ref.
                if (Default.vEntity_Key == "" & conf.DSCP_Select_Entity_Entity_PK == ""
                    && Default.vCtlLstADM_EKey.Count > 0)
                {
                    Default.vEntity_Key = Default.vCtlLstADM_EKey[0].ToString();
                    Default.vEditEntity_Name_Entity = Default.vCtlLstADM_EName[0].ToString();
                    DSSecurity.User_Select_Entity_Key = Default.vEntity_Key;
                    conf.DSCP_Select_Entity_Entity_PK = Default.vEntity_Key;
                    conf.DSCP_Select_Entity_Name_Entity = Default.vEditEntity_Name_Entity;
                }

                Default.DSUtilLog("Load Config in " + cad.ApplicationFolderPath + @"\" + Default.fileConf + " ",
                    "", "Administrator login PelvoTor", 1, false, DSLog.bDebug_on, false, false, 0, 0);
            }
            catch (Exception ex)
            {
                // Resetting conf discards the loaded values and any entity fallback written into
                // it, while DSSecurity and Default fields set before the exception keep their new
                // values.
                conf = new DSCParameters();
                Default.DSUtilLog("GetProgramDataParams  failed! " + DSConstantArea.gAppCstLineSkip + " " + ex.Message,
                    "", "Administrator login PelvoTor", 1, false, DSLog.bDebug_on, false, false, 0, 0);
            }
        }
    }
}
