/*
 * Loads, applies and saves the program's parameter file, and copies SQL parameters.
 * GetProgramDataParams gets a DSCParameters from GetProgramDataContent, which reads the encrypted
 * JSON file through DSCInitialFile.Dsrestore, then copies its fields into the static DSSecurity
 * and Default state. SaveParameters goes the other way: PrepareEntityParameter takes a snapshot of
 * that state, which is compared with Default.storedParameter, serialized and written encrypted by
 * DSCInitialFile.Dssave. The login wait time uses the same exact date pattern in both directions,
 * so it survives the round trip. SqlParameterHelper builds fresh SqlParameter objects from
 * existing ones.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;


using Microsoft.SqlServer.TransactSql.ScriptDom;

using MySql.Data.MySqlClient;

using Npgsql;


using ds.tools.lib;

using System.Web.Script.Serialization;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// New parameter objects are needed because an SqlParameter already held by one
    /// SqlParameterCollection cannot be added to another.
    /// </summary>
    public class SqlParameterHelper
    {
        public static SqlParameter[] ConvertToSqlParameterArray(SqlParameter[] parameters)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            // A null array throws on Length; an empty array yields an empty result.
            for (int i = 0; i < parameters.Length; i++)
            {
                SqlParameter oSP = parameters[i];
                // Only the properties listed here are copied; any other setting on the source
                // parameter keeps its default on the copy.
                ret.Add(new SqlParameter(oSP.ParameterName, oSP.Value)
                {
                    SqlDbType = oSP.SqlDbType,
                    Size = oSP.Size,
                    Direction = oSP.Direction,
                    IsNullable = oSP.IsNullable,
                    Precision = oSP.Precision,
                    Scale = oSP.Scale,
                    SourceColumn = oSP.SourceColumn,
                    SourceVersion = oSP.SourceVersion
                });
            }
            return ret.ToArray();

        }
    }

    public class DSCParameters: DSCParametersBase
    {
        /// <summary>
        /// Key 0 returns false without a lookup; any other key returns whether it is in
        /// Default.dicDataSource.
        /// </summary>
        public static bool CheckIfExistControlConnectElement(int _DataSource_Key)
        {
            return _DataSource_Key == 0 ? false : Default.dicDataSource.ContainsKey(_DataSource_Key);
        }


        /// <summary>
        /// Replaces conf with the loaded parameters and then pushes them into DSSecurity and
        /// Default. Any exception is logged and leaves conf as a new default DSCParameters, but
        /// static fields assigned before the failure keep their new values.
        /// </summary>
        public static void GetProgramDataParams(DSCCommonApplicationData cad, ref DSCParameters conf)
        {
            try
            {
                // GetProgramDataContent returns a default object rather than null on failure, so
                // the null check below only guards against a null result.
                conf = DSCParameters.GetProgramDataContent(cad);

                if (conf == null)
                {
                    conf = new DSCParameters();
                }



            }
            catch (Exception ex)
            {
                conf = new DSCParameters();
                Default.DSUtilLog(
                    "GetProgramDataParams  failed! " +
                    DSConstantArea.gAppCstLineSkip + " " + ex.Message, "", "Administrator login PelvoTor",
                    1, false, DSLog.bDebug_on, false, false, 0, 0);
            }

            try
            {
                if (!string.IsNullOrEmpty(conf.DSCP_AlternativeMetadata))
                {
                    Default.DSUtilLog(" Alternative Metadata " + conf.DSCP_AlternativeMetadata +
                          "\r\n                        " +
                        conf.DSCP_IsAlternativeMetadata, "", "Administrator login PelvoTor",
                        1, false, DSLog.bDebug_on, false, false, 0, 0);
                }

                // When the stored entity key is null or empty, this branch also parses the login
                // wait time and login count; the other branch leaves those two DSSecurity values
                // unchanged.
                if (string.IsNullOrEmpty(conf.DSCP_Select_Entity_Entity_PK))
                {
                    Default.DSUtilLog("Entity PK1: '" + conf.DSCP_Select_Entity_Entity_PK + "'", "", "Administrator login PelvoTor",
                        1, false, DSLog.bDebug_on, false, false, 0, 0);
                    DSSecurity.User_Select_Entity_Key = conf.DSCP_Select_Entity_Entity_PK;
                    // A different user name replaces name, password and token together; for the
                    // same user, the token and password are replaced only by non-empty stored
                    // values, so blank fields in the file do not erase the current ones.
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

                    // ParseExact accepts only the pattern PrepareEntityParameter writes, for
                    // example "2020-01-31 08:05:09.123"; a null or differently shaped value
                    // throws, and the catch below resets conf.
                    DSSecurity.savepLogin_WaitTime = DateTime.ParseExact(
                        (string)conf.DSCP_Login_WaitTime,
                        "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    // int.Parse throws on null or non-numeric text, which also ends in the catch
                    // below.
                    DSSecurity.iLogin_Count = int.Parse(conf.DSCP_Login_Count);
                    DSSecurity.iOnDemand_StartP = int.Parse(conf.DSCP_OnDemand_StartP);
                    DSSecurity.iRefresh_Type = int.Parse(conf.DSCP_iRefresh_Type);
                    DSSecurity.sAlternativeMetadata = conf.DSCP_AlternativeMetadata;
                    DSSecurity.SqlConnectionString = conf.DSCP_SqlConnString;
                    Default.PathDirectoryWork = conf.DSCP_PathDirectoryWork;
                }
                else
                {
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
                // The single & evaluates both comparisons; a null stored key is not equal to "",
                // so the fallback only runs for an empty string. With vCtlLstADM_EKey holding 7
                // and 9, the entity key becomes "7" and the first name in vCtlLstADM_EName is
                // used.
                if (Default.vEntity_Key == "" & conf.DSCP_Select_Entity_Entity_PK == ""
                    && Default.vCtlLstADM_EKey.Count > 0)
                {
                    Default.vEntity_Key = Default.vCtlLstADM_EKey[0].ToString();
                    Default.vEditEntity_Name_Entity = Default.vCtlLstADM_EName[0].ToString();
                    // Writing the chosen key into DSSecurity means the next PrepareEntityParameter
                    // snapshot, and so the next save, includes it.
                    DSSecurity.User_Select_Entity_Key = Default.vEntity_Key;
                    conf.DSCP_Select_Entity_Entity_PK = Default.vEntity_Key;
                    conf.DSCP_Select_Entity_Name_Entity = Default.vEditEntity_Name_Entity;
                }

                Default.DSUtilLog("Load Config in " + cad.ApplicationFolderPath + @"\" + Default.fileConf + " ",
                    "", "Administrator login PelvoTor", 1, false, DSLog.bDebug_on, false, false, 0, 0);
            }
            catch (Exception ex)
            {
                conf = new DSCParameters();
                Default.DSUtilLog("GetProgramDataParams  failed! " + DSConstantArea.gAppCstLineSkip + " " + ex.Message,
                    "", "Administrator login PelvoTor", 1, false, DSLog.bDebug_on, false, false, 0, 0);
            }
        }

        /// <summary>
        /// Any failure, from a missing file through decryption to JSON errors, is logged and gives
        /// a new default DSCParameters, so this method does not return null.
        /// </summary>
        private static DSCParameters GetProgramDataContent(DSCCommonApplicationData cad)
        {
            object obj = null;
            DSCParameters ret = new DSCParameters();
            try
            {
                Default.DSUtilLog("Get Program DataContent", "", "Administrator login PelvoTor",
                    1, false, DSLog.bDebug_on, false, false, 0, 0);
                try
                {
                    // The path is the application folder plus a trailing backslash, combined with
                    // Default.fileConf.
                    using (StreamReader sr = new StreamReader(
                    Path.Combine(cad.ApplicationFolderPath + @"\" , Default.fileConf)))
                    {
                        obj = DSCInitialFile.Dsrestore(sr);
                        sr.Close();
                        sr.Dispose();
                    }
                }
                catch
                {
                }

                // Read or decryption errors are swallowed above and leave obj null; throwing here
                // sends that case to the outer catch and its default result.
                if (obj == null)
                    throw new InvalidOperationException("undetermined failure to read users file.");
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new
                        System.Web.Script.Serialization.JavaScriptSerializer();

                // Dsrestore(StreamReader) returns the decrypted text as a string, so the cast
                // holds.
                ret = serializer.Deserialize<DSCParameters>((string)obj);
                Default.DSUtilLog("Get Program DataContent,serializer ", "", "Administrator login PelvoTor",
                    1, false, DSLog.bDebug_on, false, false, 0, 0);
            }
            catch (Exception ex)
            {
                ret = new DSCParameters();
                Default.DSUtilLog("Get Program DataContent failed! " + DSConstantArea.gAppCstLineSkip + " " + ex.Message, "", "Administrator login PelvoTor",
                    1, false, DSLog.bDebug_on, false, false, 0, 0);
            }
            // Deserialize can return null, for example when the text is the JSON literal null.
            if (ret == null)
                ret = new DSCParameters();
            return ret;
        }

        /// <summary>
        /// Returns true when the write succeeds, or when the file already exists and its stored
        /// copy equals the current snapshot by DSCParameters.Equals. On a failed write over an
        /// existing file, it deletes that file and tries once more.
        /// </summary>
        public static bool SaveParameters()
        {
            bool retSaveP = false;
            try
            {
                //SAVE Setting
                Settings.Default.Save();

                DSCCommonApplicationData cad = new
                    DSCCommonApplicationData(Default.Companyfolder, Default.Applicationfolder, true);
                // The snapshot is taken after saving Settings.Default, so a failure in that save
                // ends the method with false before anything is written.
                DSCParameters conf = PrepareEntityParameter();
                if (File.Exists(cad.ApplicationFolderPath + @"\" + Default.fileConf))
                {
                    if (Default.storedParameter.Equals(conf))
                    {
                        return true;
                    }
                }
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new
                    System.Web.Script.Serialization.JavaScriptSerializer();
                Default.json = serializer.Serialize(conf);
                retSaveP = DSCInitialFile.Dssave(Default.Companyfolder, Default.Applicationfolder,
                    Default.fileConf, (string)Default.json, true);
                // If the file did not exist before the failed write, there is no retry and false
                // is returned.
                if (!retSaveP)
                {
                    if (File.Exists(cad.ApplicationFolderPath + @"\" + Default.fileConf))
                    {
                        try
                        {
                            // Delete errors are ignored here; the File.Exists check below logs
                            // whether the delete took effect, and the second write runs in both
                            // cases.
                            Default.SafeFileDelete(cad.ApplicationFolderPath + @"\" + Default.fileConf);
                        }
                        catch
                        {
                        }
                        if (File.Exists(cad.ApplicationFolderPath + @"\" + Default.fileConf))
                        {
                            Default.DSUtilLog("File no Deleted " + cad.ApplicationFolderPath + @"\" + Default.fileConf, "", DSConstantArea.ETLExecutableName,
                                1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                        }
                        else
                        {
                            Default.DSUtilLog("File Deleted " + cad.ApplicationFolderPath + @"\" + Default.fileConf, "", DSConstantArea.ETLExecutableName,
                                1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                        }
                        retSaveP = DSCInitialFile.Dssave(Default.Companyfolder, Default.Applicationfolder,
                            Default.fileConf, (string)Default.json, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 18, SaveParameters  failed! " + DSConstantArea.gAppCstLineSkip + ex.Message,
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                    1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            }
            return retSaveP;
        }

        /// <summary>
        /// Prepare a SharedDataTemporaryEntityParameterObject for Saving
        /// </summary>
        private static DSCParameters PrepareEntityParameter()
        {
            // The values come from the static DSSecurity and Default fields at call time. Numbers
            // are stored as text, and the wait time uses the pattern GetProgramDataParams parses.
            return new DSCParameters()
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
                DSCP_SqlConnString = DSSecurity.SqlConnectionString,

                DSCP_PathDirectoryWork = Default.PathDirectoryWork,

            };
        }



    }


}
