/*
 * Reads the saved parameters and work folder, then the metadata connection string. When nothing is
 * saved and no switch was given, it asks for the connection in a form. SetCommandLineService then
 * fills the Arg* strings by reference, and ArgProcType with the run switches picks one branch. The
 * window branch repeats login and Maintenance_Interface until a user key is set. The other
 * branches hand the parsed values to RefreshControl.SRVCommand or to a helper.
 * RefreshControl.Job_Key_Active is set before any branch, and all branches reach the ETLExit at
 * the end.
 */
using System;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.GALVAZA.Mains;
using EvveRo.GALVAZA.Settings;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// The start: saved parameters and work folder, the metadata connection, the switches, then the
        /// window (Maintenance_Interface), an unattended run (RefreshControl.SRVCommand) or one of the
        /// log, preview, view and monitor helpers; every way ends through ETLExit.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // All switches start as empty strings, so the tests below can use string.IsNullOrEmpty
            // and the case "" without a null check.
            string ArgEntity_ID = "", ArgStartC = "", ArgJobID = "", ArgRequest = "", ArgProcType = "", ArgDevicename = "", ArgExecutablename = "", ArgEntity_KEY = "",
                ArgDatabaseId = "", ArgTableName = "", ArgString = "", ArgStatementId = "", ArgDataSourceId = "", ArgObjectId = "", ArgKeyProtocol = "", ArgForceInstance = "";

            // The saved parameters are loaded before anything below reads
            // DSSecurity.sAlternativeMetadata.
            DSCParameters.GetProgramDataParams(new DSCCommonApplicationData(Companyfolder, Applicationfolder, true));
            SetPathDirectoryWork();

            MainConnector.MetaDataSystem.ConnectionStrings = DSSecurity.sAlternativeMetadata;
            // The connection form appears only for a bare start; with any argument given, an empty
            // connection string is passed on as it is.
            if (string.IsNullOrEmpty(MainConnector.MetaDataSystem.ConnectionStrings) && args.Length == 0)
            {
                Application.Run(new DSTokenMetaConn());
                // Still empty after the form, the start goes no further.
                if (string.IsNullOrEmpty(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    ETLExit();
                }
            }

            SetCommandLineService(args, ref ArgEntity_ID, ref ArgStartC, ref ArgJobID, ref ArgRequest, ref ArgProcType, ref ArgDevicename, ref ArgExecutablename, ref ArgEntity_KEY,
                ref ArgDatabaseId, ref ArgTableName, ref ArgString, ref ArgStatementId, ref ArgDataSourceId, ref ArgObjectId, ref ArgKeyProtocol, ref ArgForceInstance);

            // Any job, statement, data-source or object switch counts as a request to run, which
            // turns the default ProcType "" or "0" into an unattended run instead of the window.
            bool bRunRequested = !string.IsNullOrEmpty(ArgJobID) || !string.IsNullOrEmpty(ArgStatementId) || !string.IsNullOrEmpty(ArgDataSourceId) || !string.IsNullOrEmpty(ArgObjectId);
            // Set on every path, so it is an empty string when no job was given.
            RefreshControl.Job_Key_Active = ArgJobID;
            switch (ArgProcType)
            {
                case "":
                case "0":
                case "2":
                case "5":
                case "6":
                case "12":
                    // Example: ProcType "0" with a job key jumps to default, where int.TryParse
                    // gives run type 0; ProcType "5" with a job key still opens the window.
                    if (bRunRequested && (ArgProcType == "" || ArgProcType == "0"))
                    {
                        goto default;
                    }
                    // The licence step runs once, before the label, so a repeated login does not
                    // show it again.
                    DSLicenseandAgree();
                Login:
                    if (!gAppFlagInstall_Config_Mode && ArgProcType != "2")
                    {
                        DialogResult LoginResult;
                        // DialogResult.No from the form shows it again; any final result other
                        // than OK ends the program.
                        do
                        {
                            DSLoginId vDSLoginId = new DSLoginId();
                            vDSLoginId.ShowDialog();
                            LoginResult = vDSLoginId.OperationResult;
                            // Disposed now with the message boxes it owns; left to the finalizer, Mono lays it out at exit after GDI+ is gone.
                            vDSLoginId.Dispose();
                        } while (LoginResult == DialogResult.No);
                        if (LoginResult != DialogResult.OK)
                        {
                            ETLExit();
                        }
                    }
                    // The entity arguments go by reference because ValidUserInEntity, called
                    // inside, may change them.
                    Maintenance_Interface(ArgProcType, ref ArgEntity_KEY, ref ArgEntity_ID);
                    // A user the metadata does not know is refused there ([DS ERROR : 0002]) with vUser_Key left empty: the login form comes back.
                    if (string.IsNullOrEmpty(vUser_Key) && !gAppFlagInstall_Config_Mode && ArgProcType != "2")
                    {
                        goto Login;
                    }
                    break;
                case "7":
                    SRV_Update_ETL(DSConstantArea.EnvrmPltfmBits, ArgExecutablename);
                    break;
                case "8":
                    SRV_Update_Confirm();
                    break;
                case "11":
                    // -rd: the source key comes in ArgKeyProtocol.
                    RefreshControl.SRVCommand(11, ArgEntity_ID, ArgEntity_KEY, ArgStatementId, ArgKeyProtocol, ArgObjectId, false, -1);
                    break;
                case "25":
                    ShowLogForm();
                    break;
                case "27":
                    DSWinOperatingSystem.DSKillETL(ArgEntity_ID, string.Join(" ", args));
                    break;
                case "28":
                    CreateView(ArgString);
                    break;
                case "29":
                    // This case needs a numeric ArgEntity_KEY, since int.Parse throws otherwise.
                    GetDwViews(int.Parse(ArgEntity_KEY), DSInstanceControl.DSProcessRunID);
                    break;
                case "20":
                case "21":
                case "22":
                    // -dri, -drs, -dro: the remote command of the request, run as SRVCommand's 30, 31, 32.
                    RefreshControl.SRVCommand(int.Parse(ArgProcType) + 10, ArgEntity_ID, ArgEntity_KEY, ArgStatementId, ArgDataSourceId, ArgObjectId, false, -1);
                    break;
                default:
                    // Any other ProcType runs as that number; a non-numeric one runs as 0.
                    RefreshControl.SRVCommand(int.TryParse(ArgProcType, out int RunType) ? RunType : 0, ArgEntity_ID, ArgEntity_KEY, ArgStatementId, ArgDataSourceId, ArgObjectId, false, -1);
                    break;
            }
            ETLExit();
        }
    }
}
