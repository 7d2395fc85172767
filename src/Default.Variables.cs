using System;
using System.ComponentModel;
using System.Threading;
using ds.tools.lib;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.Model;

namespace EvveRo {
    /// <summary>
    /// Default variables for the application
    /// </summary>
    public static partial class Default {
        public static string gAppCnstETLVersion = "v" + DSConstantArea.ETLVersion; // "v2026.08.046.0000", from AssemblyFileVersion
        public static string gAppCnstETLTopVrsn = gAppCnstETLVersion;
        public static string gAppCnstETLVerFull = DSConstantArea.ETLVersion + ", " + DSConstantArea.EnvrmPltfmBits + "-bit";
        public static bool isJobFormShow = false;
        /// <summary>
        /// Set when Default is first touched, not when the process starts. It is local time, so it
        /// follows the machine's time zone and daylight saving.
        /// </summary>
        public static DateTime beginStartupETLPlus { get; set; } = DateTime.Now;
        public static List<TimeSpan> intervals { get; set; } = new List<TimeSpan>();
        /// <summary>
        /// Module.Name is the file name of the module holding this code, with its extension and
        /// without its folder.
        /// </summary>
        public static String manifestFileName = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;
        public static Dictionary<DSC.TabSettings, Boolean> dicTabSettingsChange = new Dictionary<DSC.TabSettings, bool>();
        public static int sUser_UserType { get; set; } = 0; /* User type and privilege of the current logged user */
        public static string PathDirectoryName { get; set; } = String.Empty;
        public static string PathDirectoryWork = String.Empty;
        public static string PathDirectoryAPPD = String.Empty;
        public static string PathDirectoryUAPP = String.Empty;

        /// <summary>
        /// Use this parameter to pass the Entity UI code to the Entity form
        /// </summary>
        public static string ArgUICode { get; set; } = System.String.Empty;

        /// <summary>
        /// Company Name Directory for local application settings location
        /// </summary>
        public static string Companyfolder = "PelvoTor Corporation";

        /// <summary>
        /// Application Directory for local application settings location
        /// </summary>
        public static string Applicationfolder = "PelvoTor ETL Plus";

        /// <summary>
        /// The embedded resource string is read once at type initialization.
        /// </summary>
        public static string json = EvveRo.Properties.Resources.json;

        public static string fileConf = "DS_Config_2023.ds";

        public static string gAppCnstETLProdNam = "PelvoTor ETL Plus";

        /// <summary>
        /// Evaluated once at type initialization, so it holds the machine and user names of that
        /// moment. DSQuotMarks runs during static initialization, and any static field it reads
        /// from another part of this partial class may still hold its default, since initializer
        /// order across files is not defined.
        /// </summary>
        public static string gAppEnv_DeviceUserName = DSQuotMarks(System.Environment.MachineName)
            + "/" + DSQuotMarks(System.Environment.UserName);

        public static string gAppCnstMessIPv4Metadata = "ETL+ can't connect to PelvoTor ETL+ cloud metadata. Please check your internet connection, PelvoTor IP whitelisting (check with support@etlvendor.example), and firewall (whitelist PelvoTor ETL+ outbound access via SSL SQL protocol).";

        public static string gAppCnstMessIPv4DataWarehouse = "ETL+ can't connect to the data warehouse. Check the data warehouse configuration settings, internet access, PelvoTor IP whitelisting, and firewall (outbound HTTPS and SSL SQL protocols)";

        /// <summary>
        /// Starts true, so the state reads as failed until code clears it after a successful login.
        /// </summary>
        public static bool gAppLoginFail = true;
        public static int changeDataSource = -1;
        /// <summary>
        /// A CancellationTokenSource cannot be reset. Once Cancel is called, every token from it
        /// stays cancelled, so later work needs a new source assigned here.
        /// </summary>
        public static System.Threading.CancellationTokenSource cancelToken = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// These are five separate lists, and nothing here keeps their lengths or order in step.
        /// Code that indexes them together relies on every writer adding to all of them.
        /// </summary>
        public static ArrayList vCtlLstADM_EName { get; set; } = new ArrayList();
        public static ArrayList vCtlLstADM_EID { get; set; } = new ArrayList();
        public static ArrayList vCtlLstADM_EVersion { get; set; } = new ArrayList();
        public static ArrayList vCtlLstADM_EKey { get; set; } = new ArrayList();
        public static ArrayList vCtlLstADM_ELock { get; set; } = new ArrayList();
        public static ArrayList vCtlLstADMO_EName = new ArrayList();
        public static ArrayList vCtlLstADMO_EID = new ArrayList();
        public static ArrayList vCtlLstADMO_EKey = new ArrayList();
        public static ArrayList vCtlLstADMO_EVersion = new ArrayList();
        public static string GetColumnList_stack = String.Empty;
        public static string vEntity_Key { get; set; } = String.Empty;
        public static string vEntity_Name_Entity { get; set; } = String.Empty;
        public static string vEntity_EntityID { get; set; } = String.Empty;
        public static string vEntity_URL = String.Empty;
        public static string vEntity_SourceSystem = String.Empty;
        public static string vEntity_Phone = String.Empty;
        public static string vEntity_Version = String.Empty;
        public static string vEntity_MetadataETLVersion = String.Empty;
        public static string vEntity_ETL_SavedAt = String.Empty;
        public static string vEntity_Source_SavedAt = String.Empty;
        public static string vEntity_Job_SavedAt = String.Empty;
        public static string vEntity_Page_Setting_SavedAt = String.Empty;
        public static string vEntity_ClientInfo_SavedAt = String.Empty;
        public static string vEntity_UpdatedAt = String.Empty;
        public static string vEntity_LoadedAt = String.Empty;
        public static int vEntity_License { get; set; } = 0;
        public static int vEntity_AnalyticsSettings_Tableau { get; set; } = 0;
        public static int vEntity_AnalyticsSettings_PowerBI { get; set; } = 0;
        /// <summary>
        /// Settings for a database command execution timeout
        /// </summary>
        public static int vEntity_Timeout = DSConstantArea.DefaultCommandTimeout;
        public static int vEntity_User_Owner_Key = 0;
        public static int vEntity_TimeZone = 0;
        /// <summary>
        /// The label is a separate value, and nothing here keeps it in step with vEntity_TimeZone,
        /// which starts at 0.
        /// </summary>
        public static string vEntity_TimeZoneLabel = "PST";
        /// <summary>
        /// Difference local user with GMT
        /// </summary>
        public static int vEntity_UserDiffGMT2SRV = 0;
        /// <summary>
        /// Difference default timezone with GMT
        /// </summary>
        public static int vEntity_UserDiffGMTDefault = 0;
        public static bool vEntity_Locked { get; set; } = false;
        public static bool vEntity_LocalExecution { get; set; } = false;
        public static zEntityAttribute vEntity_zEntityAttribute = new zEntityAttribute();

        /// <summary>
        /// Current active refresh schedule
        /// </summary>
        public static ArrayList vRefreshSchedule_Job_Key { get; set; } = new ArrayList();
        public static ArrayList vRefreshSchedule_Name_RefreshSch { get; set; } = new ArrayList();
        public static ArrayList vRefreshSchedule_JobType = new ArrayList();
        public static ArrayList vRefreshSchedule_Alltables = new ArrayList();
        public static ArrayList vRefreshSchedule_DefaultRefresh = new ArrayList();
        public static ArrayList vRefreshSchedule_TableauSubset = new ArrayList();
        public static ArrayList vRefreshSchedule_RunMissedJobs = new ArrayList();

        
        public static bool vStatement_Sort = true;
        public static string sSchemabase = String.Empty; /* For metadata source mapping */
        public static bool isStatementVersionChangedManually = true;

        /// <summary>
        /// Name of the Server used to connect on metadata
        /// </summary>
        public static string vMetaData_ServerName = String.Empty;
        

        /// <summary>
        /// The current ETL Log table name on actual destination assiciated with the data source
        /// </summary>
        public static string vDataWarehouse_zLog_ETLName { get; set; } = String.Empty;
        /// <summary>
        /// The square brackets are part of the value, as in T-SQL quoted names, so these go into
        /// SQL text as they are and must not be wrapped again.
        /// </summary>
        public static string vDataWarehouse_zLog_TableStatsName = "[zLog_TableStats]";
        public static string vMetaDataSystem_zLog_ETLName = "[zLog_ETL]";
        public static string vMetaDataSystem_zLog_TableStatsName = "[zLog_TableStats]";

        /// <summary>
        /// @START @Definition Metadata and Connection Tasks
        /// </summary>
        public static Dictionary<int, GenericRoot> metadataObj { get; set; } = new Dictionary<int, GenericRoot>();
        /// <summary>
        /// These collections are shared by screens and background tasks. Dictionary, List and
        /// ArrayList allow concurrent readers only while no thread writes, so writers on other
        /// threads need outside locking.
        /// </summary>
        public static Dictionary<int, DSStatement> dicStatement { get; set; } = new Dictionary<int, DSStatement>();


        public static Dictionary<int, DSDatasource> dicDataSource = new Dictionary<int, DSDatasource>();
        public static Dictionary<string, DSPublicKey> dicPubKey { get; set; } = new Dictionary<string, DSPublicKey>();
        public static DSDatasource dataWareHouseSource = new DSDatasource();

        public static int _currentDataSourceKey = 0; /* Current active data source key to be used for filtering */
        public static int CurrentDataSourceKeyDW { get => _currentDataSourceKey; set => _currentDataSourceKey = value; }
        /// <summary>A data source waits while a metadata refresh of it runs (Connect marks it Busy).</summary>
        public static bool VerifyIfDataSourceIsInAwait(int dataSourceKey) => dicDataSource.ContainsKey(dataSourceKey) && dicDataSource[dataSourceKey].vDataSource_Status == DataSourceStatus.Busy;
        /// <summary>Actions of the UI's timed processes; "DsRefresh" is cleared when a source refresh ends.</summary>
        public static Dictionary<string, TimerProcess> TimersProcesses = new Dictionary<string, TimerProcess> { ["DsRefresh"] = new TimerProcess() };
        public class TimerProcess { public string Action { get; set; } = string.Empty; }

        public static string aliasToDownload { get; set; } = string.Empty;
        public static string pubkeyToUpdate { get; set; } = string.Empty;
        /// @END @Definition of Metadata and Connection Tasks

        /// <summary>
        /// @STRT @Definition Database Control Variables
        /// </summary>
        public static string vUser_DataWarehouse_Key = String.Empty;
        public static string vUser_Key = String.Empty;
        public static string DS_ChangLstColumn = String.Empty;
        /// @END @Definition Database Control Variables

        /// <summary>
        /// @STRT @Definition KEY STATEMENT VARIABLES
        /// </summary>
        public static ArrayList sStatement_Target_Structure = new ArrayList();
        public static ArrayList sStatement_Select_Fields = new ArrayList();
        public static ArrayList sStatement_Select_Conversion = new ArrayList();
        public static ArrayList sStatement_Insert_Command = new ArrayList();
        public static ArrayList sStatement_Sort_Fields = new ArrayList();
        public static ArrayList sStatement_Control_Fields = new ArrayList();
        public static ArrayList sStatement_Control_URL_Value = new ArrayList();
        public static ArrayList sStatement_Control_URL_Field = new ArrayList();
        public static ArrayList ConvetColumn = new ArrayList();
        /// <summary>
        /// The list starts with one empty string, so Count is 1, not 0, before anything is added.
        /// </summary>
        public static List<string> String_Occurrence = new List<string> { "" };
        /// <summary>
        /// This assigns the same list object, not a copy, so adding to or clearing ChangLstColumn
        /// also changes String_Occurrence, and the reverse.
        /// </summary>
        public static List<string> ChangLstColumn = String_Occurrence;
        /// @END @Definition KEY STATEMENT VARIABLES



        /// <summary>
        /// @START @Definition USER AREA
        /// </summary>
        public static string DSAdm_Title = String.Empty;
        public static string DSAdm_ID = String.Empty;

        /// <summary>
        /// Lists all ODBC drivers installed in your system
        /// </summary>
        public static ArrayList ODBCList = new ArrayList();
        public static string ODBCName = String.Empty;
        public static string ODBCPass = String.Empty;
        public static string ODBCUser = String.Empty;
        public static string DSFileDownload = String.Empty;

        public static Dictionary<int, bool> dicProcAwaitActive { get; set; } = new Dictionary<int, bool>();

        public static int EditClienmodel = -1;
        public static int EditLog = 0;
        public static string vEditEntity_Name_Entity = String.Empty;
        public static int EditGMain = 0;
        /// <summary>
        /// Ends with a dash and a space so a suffix can be appended directly.
        /// </summary>
        public static string SDataSource_NewName = "New Database Source - ";
        public static string DS_Site_SchTskName = String.Empty;
        public static string DS_Site_SchTskTime = String.Empty;
        public static string DSColumnName = String.Empty;
        public static string DS_DClmnLName = String.Empty;
        public static string DSinfo_UserId = String.Empty;
        public static string DSinfo_DS_LMDT = String.Empty;
        public static string DSinfo_Table_CMD = String.Empty;
        public static bool DSLDCVRFLSH = false;
        public static bool bDSMappedTable = false;
        public static string DSCNTGetTConvet = string.Empty;
        public static bool bDSLoadForceVMaxAll = false;
        public static string DSinfo_TableName = string.Empty;
        public static string DSinfo_SchemaTableName = string.Empty;
        public static string DSOdt_DTCNT = String.Empty;
        public static string ComandEndLog = String.Empty;
        public static string DSinfo_CRTClnmURL = String.Empty;
        public static string DSinfo_CRTClnmURF = String.Empty;
        public static string DSinfo_SourceSystem = string.Empty;
        public static string DSinfo_ClientSite = string.Empty;
        public static string DSinfo_ClientSiteName = string.Empty;

        private static bool confirmReturn = false;
        public static bool DSADMMODE = false;

        /// <summary>
        /// If it is set to true if the column is KEY into the source table or DS COLUMN UNIQUE key on metatada
        /// </summary>
        public static bool DSColumnIsKey = false;

        public static bool ForceShedule = false;
        public static bool DSinfoNewUser = false;
        public static bool FthrDownload = false;
        /* Security Button Variable */
        public static bool gAppFlagInstall_Config_Mode = false;
        public static bool gAppFlagSndReg = false;
        /// <summary>
        /// Starts true, so locked mode is in effect until something clears it.
        /// </summary>
        public static bool gAppFlagLockedmode = true;
        public static bool gAppFlagLockAtivate = false;
        public static int gAppFlagNewEntity { get; set; } = 0;
        public static int ConfigNavgate = 0;
        public static int iAgentProtocol = 0;
        public static string DXSDateSTART = String.Empty; //Begin of Query and Load based on date
        public static string DTBSDateSTART = String.Empty; //Begin of Query and Load based on date    
        public static string DTBSDateSTARP = String.Empty; //Begin of Query and Load based on date    
        public static string RLSTSiteUserN = String.Empty;
        public static string RLSTSiteUserP = String.Empty;
        public static string DSPRFX_FKey = String.Empty;
        public static string DSPRFX_FCTDAT = String.Empty;
        public static string sDsLdCtrColumnLst = string.Empty;
        public static string DSinfo_SRVNAME = String.Empty;
        public static string DSinfo_PJTNAME = String.Empty;
        public static string DSinfo_DBNAME = String.Empty;
        public static string DSinfo_DEFKey = String.Empty;
        public static string DSinfo_DEFDT = String.Empty;
        public static ArrayList lDevices { get; set; } = new ArrayList();
        public static int start = 0;
        public static string Uservalidate = String.Empty;
        public static string FileNmShrtCt = String.Empty;
        public static string FileNmShrtCE = String.Empty;
        public static string FileNmCTLINK = String.Empty;
        /// <summary>
        /// Default files located into the PelvoTor URL
        /// </summary>
        public static string PelvotorURLD { get; set; } = DSCCrypto.ReadSection("DSUrl");
        /// <summary>
        /// Url download PelvoTor IP
        /// </summary>
        public static string PelvotorURLW { get; set; } = DSCCrypto.ReadSection("DSUrl");

        /// <summary>
        /// These three addresses are built once, at type initialization, from the value
        /// PelvotorURLD had then. PelvotorURLD is declared earlier in this file, so it is already
        /// set, but assigning it later does not rebuild them. The file name is joined with no
        /// separator, so a slash sits between them only if the base value already ends with one.
        /// </summary>
        public static string FileDowAgree = PelvotorURLD + "PELVOTOR_ETL_EULA.txt";
        /// <summary>
        /// The space in the file name is already percent-encoded as %20, so this string must not be
        /// encoded again before use.
        /// </summary>
        public static string FileDowDSWIP = PelvotorURLD + "PelvoTor%20IP%202206.exe"; //getting the IP address
        public static string FileDowAbout = PelvotorURLD + "PELVOTOR_ETL_ABOUT.txt";

        /// <summary>
        /// This info belong to the client it's local cache
        /// </summary>
        public static string FileCliAbout = String.Empty;
        public static string FileClIAgree = String.Empty;
        /// <summary>
        /// This info belong methadata location
        /// </summary>
        public static string FileTClAbout = String.Empty;
        public static string FileTCIAgree = String.Empty;

        public static string FileNmAttTxt = String.Empty;
        public static string FileNmAttCSV = String.Empty;
        public static string FileNmAttHTM = String.Empty;
        public static string FileNmAttSCS = String.Empty;
        public static string FileNmAttSHT = String.Empty;
        public static string FileNmAttLOT = String.Empty;
        public static string FileNmAttLOG = String.Empty;
        public static string FileNmAttLGO = String.Empty;
        public static string FileNmResult = String.Empty;
        public static string FileNmSendLg = String.Empty;
        public static Point DSLocation = new Point(0, 0);
        public static Size DSFormSize = new Size(0, 0);
        public static int BuildColumnsList = 0;
        public static string DSRFT_Tablename = String.Empty;
        public static string InsTablename = String.Empty;

        /// <summary>
        /// DS system error details log
        /// </summary>
        public static string Mserror = String.Empty;

        /// <summary>
        /// User Control when the this variables is applied user shoud click Refresh
        /// </summary>
        public static bool RefreshBat = false;

        /// <summary>
        /// Default folder for schema security files
        /// </summary>
        public static string DSSSCSVPath = String.Empty;

        /// <summary>
        /// Your current IP address
        /// </summary>
        public static string MYIP = String.Empty;

        /// <summary>
        /// The property has no setter, but the array elements can still be overwritten through it.
        /// The default service name below equals the third entry.
        /// </summary>
        public static string[] AppServiceAgentNameArray { get; } = { "PelvoTor Agent Service", "DsAgent", "PelvoTorAgentService" };

        /// <summary>
        /// Name for Windows Service and Program Execution Use
        /// </summary>
        public static string AppServiceAgentName { get; set; } = "PelvoTorAgentService";

        public static bool DSAgentRunning = false;
        public static bool DSCNTCONVETVERS = true;
        /// <summary>
        /// Has no initializer, so it starts at 0 like the other int fields.
        /// </summary>
        public static int Flgschtasks;
        public static int DSTskbrLGMode = 0;

        /// <summary>
        /// Variable Manage many queries to be run for the control system queue <queueSQlADMmanager> class
        /// </summary>
        public static String sADMQueryControl = String.Empty;

        // carried from Default.12.cs (left out of the build)
        public static List<bool> DebugOptionsList { get; set; } = new List<bool>();
        // [Entity].[DebugOptions] as DSMetaData reads it: one '1'/'0' per entry of DebugOptionsList.
        public static string vEntity_DebugOptions { get; set; } = string.Empty;

        /// <summary>
        /// The log queue is a plain Queue&lt;T&gt;, which is not thread-safe, so every enqueue and
        /// dequeue must hold _logQueueLock.
        /// </summary>
        private static BackgroundWorker bgwLogWriter = new BackgroundWorker();

        private static readonly Queue<DSLogObject> _logQueue = new Queue<DSLogObject>();

        private static readonly object _logQueueLock = new object();

        /// <summary>
        /// AutoResetEvent starts unsignaled and releases one waiter per Set. Several enqueues
        /// before the waiter runs collapse into one wake, so a consumer has to drain the whole
        /// queue each time it wakes.
        /// </summary>
        private static readonly AutoResetEvent _logSignal = new AutoResetEvent(false);

        public static DSCParameters storedParameter = new DSCParameters();

        public static Dictionary<string, ViewObject> dicDW = new Dictionary<string, ViewObject>();

        public static Dictionary<string, ViewObject> dicETL = new Dictionary<string, ViewObject>();

        public static Dictionary<string, ViewObject> dicMergeDW = new Dictionary<string, ViewObject>();

        public static Dictionary<string, ViewObject> dicMergeETL = new Dictionary<string, ViewObject>();

        public static bool vEntity_LocalExecutionTemp { get; set; } = false;

        public static Dictionary<int, DSScript> dicScript { get; set; } = new Dictionary<int, DSScript>();

        public static bool DSWinServiceInstalled { get; set; } = false;
        /// @END @Definition USER AREA  
    }
}
