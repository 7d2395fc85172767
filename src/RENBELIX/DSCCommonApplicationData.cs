using System;
using System.IO;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// The program's folder under the common application data folder
    /// (e.g. C:\ProgramData\Company\Application), where its configuration file lives.
    /// </summary>
    public class DSCCommonApplicationData
    {
        public string ApplicationFolderPath { get; private set; }

        /// <param name="c_bResourceLoad">create the folder when it does not exist yet</param>
        public DSCCommonApplicationData(string companyFolder, string applicationFolder, bool c_bResourceLoad)
        {
            ApplicationFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyFolder, applicationFolder);
            if (c_bResourceLoad && !Directory.Exists(ApplicationFolderPath))
                Directory.CreateDirectory(ApplicationFolderPath);
        }
    }
}
