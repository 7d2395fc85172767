/*
 * Stores and loads small text files, optionally encrypted, in the application's data folder.
 * Dssave writes plain or encrypted text to a file under the folder that DSCCommonApplicationData
 * resolves, and each Dsrestore overload reads a stream back. StoreLoginInfo and RecoverLoginInfo
 * keep one login model as encrypted JSON under the local application data folder. Dssave writes
 * with RENBELIXCrypto.Encrypt, and the Dsrestore overloads and RecoverLoginInfo read with its
 * Decrypt, so a file can only be read back in the same form it was written.
 */
using System;
using System.IO;



namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Summary description for InitialFile.
    /// </summary>
    public class DSCInitialFile
    {
        #region savefile

        /// <summary>
        /// Reads the whole stream, decrypts it only when isEncrypted is true, and parses the text
        /// as JSON. JavaScriptSerializer.DeserializeObject gives a Dictionary&lt;string, object&gt;
        /// for a JSON object and object[] for an array, not a typed model.
        /// </summary>
        public static object Dsrestore(bool isEncrypted, StreamReader sr)
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string txtResult = sr.ReadToEnd();
            // The reader is disposed here, so the caller must not read from it after this call.
            sr.Dispose();
            string txtSerializer = txtResult;
            if (isEncrypted)
            {
                txtSerializer = new RENBELIXCrypto().Decrypt(txtResult);
            }
            return serializer.DeserializeObject(txtSerializer);
        }

        /// <summary>
        /// Unlike the other overload, this one always decrypts and returns the decrypted text
        /// unparsed, leaving JSON parsing to the caller. GetProgramDataContent uses it for the
        /// parameter file.
        /// </summary>
        public static string Dsrestore(StreamReader sr)
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string txtResult = null;
            try
            {
                string txtSerializer = sr.ReadToEnd();
                // The stored content is encrypted
                txtResult = new RENBELIXCrypto().Decrypt(txtSerializer);
            }
            finally
            {
                // Closes the reader even when reading or decryption throws; that exception still
                // reaches the caller, while errors from closing are swallowed.
                try
                {
                    sr.Close();
                    sr.Dispose();
                }
                catch
                {
                }
                finally
                {
                    sr.Dispose();
                }
            }
            return txtResult;
        }

        /// <summary>
        /// To save of the init file
        /// </summary>
        /// <param name="CompanyDirectory">company folder name</param>
        /// <param name="ApplicationDirectory">application folder name</param>
        /// <param name="filename">file name with extention</param>
        /// <param name="content">text to save</param>
        /// <param name="doEncryption">encrypt the text before saving</param>
        /// <returns></returns>
        public static bool Dssave(string CompanyDirectory, string ApplicationDirectory,  string filename, string content, bool doEncryption)
        {

            bool lstRet = false;
            try
            {
                DSCCommonApplicationData cadDA = new DSCCommonApplicationData(CompanyDirectory, ApplicationDirectory, c_bResourceLoad: true);
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                if (doEncryption)
                {

                    // WriteAllText creates the file or replaces its whole content; the folder
                    // itself must already exist.
                    File.WriteAllText(cadDA.ApplicationFolderPath + @"\" + filename, 
                        new RENBELIXCrypto().Encrypt(content));

                }
                else
                {
                    File.WriteAllText(cadDA.ApplicationFolderPath + @"\" + filename, content);
                }
                Default.DSUtilLog("Save config in " + cadDA.ApplicationFolderPath + @"\" + filename, "", DSConstantArea.ETLExecutableName,
                    39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, false, false, 0, 0);
                // Set only after both the write and the log call succeed; any exception, including
                // one from logging, is logged and yields false.
                lstRet = true;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("[DS ERROR: ERL Dssave 100105{0}] - {1}", DSToolkitBase.LineNumber(88), ex.Message), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                    39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, false, false, 0, 0);
            }
            return lstRet;
        }
        /// <summary>
        /// Creates the company folder under LocalApplicationData if it is missing, then writes the
        /// JSON of the given model, encrypted. Each call replaces the file's previous content, so
        /// only the last model stored can be read back.
        /// </summary>
        public static void StoreLoginInfo(DatabaseObjects.Model.LoginModel login)
        {
            string proDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Default.Companyfolder;

            if (!Directory.Exists(proDataFolderPath))
            {
                Default.CreateFolders(proDataFolderPath);
            }

            // user info file, storing login details for all relevent users that have logged on at
            // least once to ETL using this computer.  
            string userDataFileName = "DsUser2023.ds";
            string _UserDataFilePath = Path.Combine(proDataFolderPath, userDataFileName);

            System.Web.Script.Serialization.JavaScriptSerializer serializer = new
                System.Web.Script.Serialization.JavaScriptSerializer();

            string txtResult = serializer.Serialize(login);
            File.WriteAllText(
                _UserDataFilePath,
                new RENBELIXCrypto().Encrypt(txtResult));
        }

        /// <summary>
        /// Reads the file written by StoreLoginInfo and falls back to the older file name when it
        /// is absent. Returns null when neither file exists; decryption and JSON errors are not
        /// caught and reach the caller.
        /// </summary>
        public static DatabaseObjects.Model.LoginModel RecoverLoginInfo()
        {
            string txtResult;
            string companyDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                + @"\" + Default.Companyfolder;
            string userDataFileName = "DsUser2023.ds";
            //
            //  Look for the current user data file first
            if (!File.Exists(Path.Combine(companyDataPath, userDataFileName)))
            {
                // if it does not exist, look for ds_lg_info.ds, the older name for 
                // storage of login information.  
                userDataFileName = "ds_lg_info.ds";
            }
            if (!File.Exists(Path.Combine(companyDataPath, userDataFileName)))
            {
                // no login information stored
                return null;
            }

            using (StreamReader sr = new StreamReader(Path.Combine(
                companyDataPath, userDataFileName)))
            {
                txtResult = sr.ReadToEnd();
                sr.Dispose();
                System.Web.Script.Serialization.JavaScriptSerializer
                    serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                // Decryption must come before deserializing, because the file holds the encrypted
                // form of the JSON.
                txtResult = new RENBELIXCrypto().Decrypt(
                            txtResult);

                return serializer.Deserialize<DatabaseObjects.Model.LoginModel>(txtResult);
            };
        }

        #endregion
    }
}
