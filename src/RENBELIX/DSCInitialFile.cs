/*
 * Reads and writes small encrypted JSON files under application data folders. Dsrestore takes an
 * already opened reader, disposes it itself, and returns either a deserialized object graph or
 * decrypted text. Dssave writes text, optionally encrypted with DSCCrypto, into the folder
 * resolved by DSCCommonApplicationData and reports success as a bool. StoreLoginInfo and
 * RecoverLoginInfo keep a LoginModel as encrypted JSON in a company folder under the local
 * application data directory, and DSVariableArea holds process-wide static values shared by all
 * callers.
 */
using System;
using System.IO;
using EvveRo.RENBELIX.DatabaseObjects.Model;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Every member is static, so all readers and writers in the process share one value; they
    /// start as false and 0.
    /// </summary>
    public static class DSVariableArea
    {
        // LIST VARIABLE  START
        public static bool HasDataSourceChange { get; set; } = false;

            /// <summary>
            /// Declared nullable but initialized to 0, so null appears only if a caller assigns it.
            /// </summary>
            public static int? ObjectId { get; set; } = 0;

            public static int? ObjectType { get; set; } = 0;

        // LIST VARIABLE END
    }
    public class DSCInitialFile
    {
        /// <summary>
        /// Parses with JavaScriptSerializer.DeserializeObject, which yields dictionaries, arrays
        /// and primitive values rather than a typed object. The reader is disposed here, so the
        /// caller must not read from it afterwards.
        /// </summary>
        public static object Dsrestore(bool isEncrypted, StreamReader sr)
        {

            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                string content = sr.ReadToEnd();
            sr.Dispose();
            string ContentStr = content;
            // Plain text is parsed as read; only an encrypted file goes through DSCCrypto first.
            if (isEncrypted)
            {
                ContentStr = new DSCCrypto().Decrypt(content);
            }
            return serializer.DeserializeObject(ContentStr);
        }

        /// <summary>
        /// Always decrypts and returns the text without parsing it. There is no catch, so a read or
        /// decryption exception still reaches the caller after the finally block has closed the
        /// reader.
        /// </summary>
        public static string? Dsrestore(StreamReader sr)
        {

            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string? ContentStr = null;
            try
            {
                string content = sr.ReadToEnd();
                ContentStr = new DSCCrypto().Decrypt(content);
            }
            finally
            {
                // Errors while closing are ignored, so they never hide the result or an exception
                // from the try block.
                try
                {
                    sr.Close();
                    sr.Dispose();
                }
                catch
                {
                }

            }
            return ContentStr;
        }

        /// <summary>
        /// Overwrites filename inside the folder from DSCCommonApplicationData. Any exception, from
        /// encryption or from the write, is logged and turned into a false return, which
        /// SaveParameters uses to decide whether to retry.
        /// </summary>
        public static bool Dssave(string CompanyDirectory, string ApplicationDirectory, string filename, string content, bool doEncryption)
        {
            bool saveSuccess = false;
            try
            {
                DSCCommonApplicationData CAD = new DSCCommonApplicationData(CompanyDirectory, ApplicationDirectory, true);
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                if (doEncryption)
                {
                    File.WriteAllText(CAD.ApplicationFolderPath + @"\" + filename, new DSCCrypto().Encrypt(content));
                }
                else
                {
                    File.WriteAllText(CAD.ApplicationFolderPath + @"\" + filename, content);
                }
                Default.DSUtilLog("Save config in " + CAD.ApplicationFolderPath + @"\" + filename, "", Default.gAppCnstETLProdNam, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on);

                saveSuccess = true;
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR: ERL Dssave 100105" + DSToolkitBase.LineNumber(89) + "] - " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on);
            }
            return saveSuccess;
        }

        /// <summary>
        /// Creates the company folder when it is missing, then writes the login as encrypted JSON,
        /// overwriting any earlier file of that name; exceptions are not caught here.
        /// </summary>
        public static void StoreLoginInfo(LoginModel login)
        {

            string ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Default.Companyfolder;
            if (!Directory.Exists(ProgramDataPath))
            {
                Default.CreateFolders(ProgramDataPath);
            }

            string fileName = "DsUser2023.ds";
            string fileNameOnly = Path.Combine(ProgramDataPath, fileName);
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string json = serializer.Serialize(login);
            File.WriteAllText(fileNameOnly, new DSCCrypto().Encrypt(json));
        }

        public static LoginModel? RecoverLoginInfo()
        {

            string ContentStr;
            string ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + Default.Companyfolder;
            string fileName = "DsUser2023.ds";
            // Looks first for the file StoreLoginInfo writes, then for a second name, and returns
            // null when neither exists; decryption or JSON errors reach the caller.
            if (!File.Exists(Path.Combine(ProgramDataPath, fileName)))
            {
                fileName = "ds_lg_info.ds";
            }
            if (!File.Exists(Path.Combine(ProgramDataPath, fileName)))
            {
                return null;
            }
            using (StreamReader sr = new StreamReader(Path.Combine(ProgramDataPath, fileName)))
            {
                string content = sr.ReadToEnd();
                ContentStr = content;
                sr.Dispose();
            }
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            string decryptedContent = new DSCCrypto().Decrypt(ContentStr);
            return serializer.Deserialize<LoginModel>(decryptedContent);
        }
    }
}
