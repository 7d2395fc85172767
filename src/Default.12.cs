/*
 * Holds process-wide shared state as static members of the partial Default class: version labels,
 * working paths, the current entity's settings, metadata dictionaries, statement-building lists,
 * file names and download URLs. Every member here gets its value from a field or property
 * initializer. These initializers run during type initialization, in textual order within this
 * file, before any member is first read. Some initializers depend on earlier ones (ChangLstColumn
 * on String_Occurrence, the FileDow paths on PelvotorURLD) or call DSCCrypto and DSQuotMarks, so
 * an exception there surfaces as a TypeInitializationException on every later use of Default.
 * Nearly all members are public and mutable, so any code can reassign them.
 */
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.Model;
using Google.Apis.Http;
using Microsoft.SqlServer.Server;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WinFormsTask = System.Threading.Tasks.Task;
using System.Web;
namespace EvveRo
{
    public static partial class Default
    {

        /// <summary>
        /// Captured once, when the Default type is initialized, not when the process starts. It
        /// reads local time, so an interval measured against it can be off by an hour across a
        /// daylight-saving change.
        /// </summary>
        public static DateTime beginStartupETLPlus { get; set; } = DateTime.Now;

        /// <summary>
        /// Starts empty and is shared by every caller.
        /// </summary>
        public static List<TimeSpan> intervals { get; set; } = new List<TimeSpan>();

        /// <summary>
        /// Starts empty, so reading it by index before anything is added throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static List<bool> DebugOptionsList { get; set; } = new List<bool>();

        public static string gAppCnstETLVersion = "MASTER";

        public static string gAppCnstETLTopVrsn = "MASTER";

        /// <summary>
        /// Set separately from the two strings above, so changing one label does not update the
        /// others.
        /// </summary>
        public static string gAppCnstETLVerFull = "MASTER, 64-bit";

        public static bool isJobFormShow = false;

        public static int sUser_UserType { get; set; } = 0;

        public static string PathDirectoryName { get; set; } = string.Empty;

        public static string PathDirectoryWork = string.Empty;

        public static string PathDirectoryAPPD = string.Empty;

        public static string PathDirectoryUAPP = string.Empty;

        public static string ArgUICode { get; set; } = string.Empty;

        public static string json = EvveRo.Properties.Resources.json;

        /// <summary>
        /// Created here but not started. A BackgroundWorker only runs work after its DoWork handler
        /// is attached and RunWorkerAsync is called.
        /// </summary>
        private static BackgroundWorker bgwLogWriter = new BackgroundWorker();

        /// <summary>
        /// Queue&lt;T&gt; itself does no locking. Code that enqueues or dequeues from more than one
        /// thread needs _logQueueLock around each access.
        /// </summary>
        private static readonly Queue<DSLogObject> _logQueue = new Queue<DSLogObject>();

        private static readonly object _logQueueLock = new object();

        /// <summary>
        /// Created unsignaled. Each Set releases at most one waiting thread, and the event then
        /// resets itself, so several Sets with no waiter in between count as one.
        /// </summary>
        private static readonly AutoResetEvent _logSignal = new AutoResetEvent(false);

        public static string Companyfolder = "PelvoTor Corp";

        public static string Applicationfolder = "PelvoTor ETL Plus";

        public static string fileConf = "DS_Config_2023.ds";

        public static DSCParameters storedParameter = new DSCParameters();

        /// <summary>
        /// Evaluated once at type initialization, giving the DSQuotMarks result for the machine
        /// name, a slash, then the result for the user name. Later changes to either environment
        /// value are not picked up.
        /// </summary>
        public static string gAppEnv_DeviceUserName = Default.DSQuotMarks(Environment.MachineName) + "/" + Default.DSQuotMarks(Environment.UserName);

        /// <summary>
        /// Starts true, so the login reads as failed until other code sets it to false.
        /// </summary>
        public static bool gAppLoginFail = true;

        public static int changeDataSource = -1;

        /// <summary>
        /// One source is shared by the whole class. After Cancel is called, its token stays
        /// cancelled, so later work needs a newly assigned CancellationTokenSource.
        /// </summary>
        public static CancellationTokenSource cancelToken = new CancellationTokenSource();

        /// <summary>
        /// These ArrayLists store elements as object, so readers must cast each item. Nothing here
        /// ties the lengths or positions of the sibling lists together.
        /// </summary>
        public static ArrayList vCtlLstADM_EName { get; set; } = new ArrayList();

        public static ArrayList vCtlLstADM_EID { get; set; } = new ArrayList();

        public static ArrayList vCtlLstADM_EVersion { get; set; } = new ArrayList();

        public static ArrayList vCtlLstADM_EKey { get; set; } = new ArrayList();

        public static ArrayList vCtlLstADM_ELock { get; set; } = new ArrayList();

        /// <summary>
        /// The ADMO lists are separate instances from the ADM lists above, so filling one set
        /// leaves the other unchanged.
        /// </summary>
        public static ArrayList vCtlLstADMO_EName = new ArrayList();

        public static ArrayList vCtlLstADMO_EID = new ArrayList();

        public static ArrayList vCtlLstADMO_EKey = new ArrayList();

        public static ArrayList vCtlLstADMO_EVersion = new ArrayList();

        public static Dictionary<TabSettings, bool> dicTabSettingsChange = new Dictionary<TabSettings, bool>();

        /// <summary>
        /// These four dictionaries use the default string comparer, which is ordinal and
        /// case-sensitive, so keys differing only in case are distinct entries.
        /// </summary>
        public static Dictionary<string, ViewObject> dicDW = new Dictionary<string, ViewObject>();

        public static Dictionary<string, ViewObject> dicETL = new Dictionary<string, ViewObject>();

        public static Dictionary<string, ViewObject> dicMergeDW = new Dictionary<string, ViewObject>();

        public static Dictionary<string, ViewObject> dicMergeETL = new Dictionary<string, ViewObject>();

        public static string GetColumnList_stack = string.Empty;

        public static string vEntity_Key { get; set; } = string.Empty;

        public static string vEntity_Name_Entity { get; set; } = string.Empty;

        public static string vEntity_EntityID { get; set; } = string.Empty;

        public static string vEntity_URL = string.Empty;

        public static string vEntity_SourceSystem = string.Empty;

        public static string vEntity_Phone = string.Empty;

        public static string vEntity_Version = string.Empty;

        public static string vEntity_MetadataETLVersion { get; set; } = string.Empty;

        public static string vEntity_ETL_SavedAt = string.Empty;

        public static string vEntity_Source_SavedAt = string.Empty;

        public static string vEntity_Job_SavedAt = string.Empty;

        public static string vEntity_Page_Setting_SavedAt = string.Empty;

        public static string vEntity_ClientInfo_SavedAt = string.Empty;

        public static string vEntity_UpdatedAt = string.Empty;

        public static string vEntity_LoadedAt { get; set; } = string.Empty;

        /// <summary>
        /// Copied from DSConstantArea.DefaultCommandTimeoutSeconds at initialization. Assigning
        /// this property later does not change that constant, and vice versa.
        /// </summary>
        public static int vEntity_Timeout { get; set; } = DSConstantArea.DefaultCommandTimeoutSeconds;

        public static int vEntity_TimeZone = 0;

        /// <summary>
        /// Set independently of vEntity_TimeZone. Changing the numeric offset does not update this
        /// label.
        /// </summary>
        public static string vEntity_TimeZoneLabel = "PST";

        public static int vEntity_UserDiffGMT2SRV = 0;

        public static int vEntity_UserDiffGMTDefault = 0;

        public static int vEntity_License { get; set; } = 0;

        public static int vEntity_AnalyticsSettings_Tableau { get; set; } = 0;

        public static int vEntity_AnalyticsSettings_PowerBI { get; set; } = 0;

        public static int vEntity_User_Owner_Key = 0;

        public static bool vEntity_Locked { get; set; } = false;

        public static bool vEntity_LocalExecution { get; set; } = false;

        public static bool vEntity_LocalExecutionTemp { get; set; } = false;

        /// <summary>
        /// Holds a fresh zEntityAttribute instance from the start, so it is not null unless some
        /// code assigns null to it.
        /// </summary>
        public static zEntityAttribute vEntity_zEntityAttribute { get; set; } = new zEntityAttribute();

        public static ArrayList vRefreshSchedule_Job_Key { get; set; } = new ArrayList();

        public static ArrayList vRefreshSchedule_Name_RefreshSch { get; set; } = new ArrayList();

        public static ArrayList vRefreshSchedule_JobType = new ArrayList();

        public static ArrayList vRefreshSchedule_Alltables = new ArrayList();

        public static ArrayList vRefreshSchedule_DefaultRefresh = new ArrayList();

        public static ArrayList vRefreshSchedule_TableauSubset = new ArrayList();

        public static ArrayList vRefreshSchedule_RunMissedJobs = new ArrayList();

        public static bool vStatement_Sort = true;

        public static string sSchemabase = string.Empty;

        public static bool isStatementVersionChangedManually = true;

        public static string vMetaData_ServerName = string.Empty;

        /// <summary>
        /// Starts empty, unlike the three log-table names below, which carry bracketed defaults.
        /// </summary>
        public static string vDataWarehouse_zLog_ETLName { get; set; } = string.Empty;

        /// <summary>
        /// Square brackets are SQL Server identifier quoting and are part of the stored value. Code
        /// that adds its own quoting would end up with doubled brackets.
        /// </summary>
        public static string vDataWarehouse_zLog_TableStatsName = "[zLog_TableStats]";

        public static string vMetaDataSystem_zLog_ETLName = "[zLog_ETL]";

        public static string vMetaDataSystem_zLog_TableStatsName = "[zLog_TableStats]";

        /// <summary>
        /// The int-keyed dictionaries start empty. Indexing a missing key throws
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<int, GenericRoot> metadataObj { get; set; } = new Dictionary<int, GenericRoot>();

        public static Dictionary<int, DSStatement> dicStatement { get; set; } = new Dictionary<int, DSStatement>();

        public static Dictionary<int, DSScript> dicScript { get; set; } = new Dictionary<int, DSScript>();

        public static Dictionary<int, DSDatasource> dicDataSource = new Dictionary<int, DSDatasource>();

        public static Dictionary<string, DSPublicKey> dicPubKey { get; set; } = new Dictionary<string, DSPublicKey>();

        /// <summary>
        /// A standalone instance that starts outside dicDataSource. It appears there only if some
        /// code adds it.
        /// </summary>
        public static DSDatasource dataWareHouseSource = new DSDatasource();

        public static int _currentDataSourceKey = 0;

        public static string aliasToDownload { get; set; } = string.Empty;

        public static string pubkeyToUpdate { get; set; } = string.Empty;

        public static string vUser_DataWarehouse_Key = string.Empty;

        public static string vUser_Key { get; set; } = string.Empty;

        public static string DS_ChangLstColumn = string.Empty;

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
        /// Starts with exactly one element, an empty string, so Count is 1, not 0.
        /// </summary>
        public static List<string> String_Occurrence = new List<string> { "" };

        /// <summary>
        /// Assigns the same List instance as String_Occurrence, not a copy. Adding to or clearing
        /// either name changes both. This works only because String_Occurrence is declared earlier
        /// in the file; declared after it, this field would be null.
        /// </summary>
        public static List<string> ChangLstColumn = Default.String_Occurrence;

        public static string DSAdm_Title = string.Empty;

        public static string DSAdm_ID = string.Empty;

        public static ArrayList ODBCList = new ArrayList();

        public static string ODBCName = string.Empty;

        public static string ODBCPass = string.Empty;

        public static string ODBCUser = string.Empty;

        public static string DSFileDownload = string.Empty;

        public static string DSinfo_UserId = string.Empty;

        public static string DSinfo_DS_LMDT = string.Empty;

        public static Dictionary<int, bool> dicProcAwaitActive { get; set; } = new Dictionary<int, bool>();

        public static int EditLog = 0;

        public static string vEditEntity_Name_Entity = string.Empty;

        public static int EditGMain = 0;

        public static string SDataSource_NewName = "New Database Source - ";

        public static string DS_Site_SchTskName = string.Empty;

        public static string DS_Site_SchTskTime = string.Empty;

        public static string DSColumnName = string.Empty;

        public static string DS_DClmnLName = string.Empty;

        public static string DSinfo_Table_CMD = string.Empty;

        public static bool DSLDCVRFLSH { get; set; } = false;

        public static bool bDSMappedTable { get; set; } = false;

        public static string DSCNTGetTConvet = string.Empty;

        public static bool bDSLoadForceVMaxAll = false;

        public static string DSinfo_TableName = string.Empty;

        public static string DSinfo_SchemaTableName = string.Empty;

        public static string DSOdt_DTCNT = string.Empty;

        public static string ComandEndLog = string.Empty;

        public static string DSinfo_CRTClnmURL = string.Empty;

        public static string DSinfo_CRTClnmURF = string.Empty;

        public static string DSinfo_SourceSystem = string.Empty;

        public static string DSinfo_ClientSite = string.Empty;

        public static string DSinfo_ClientSiteName = string.Empty;

        /// <summary>
        /// The only private flag in this section, so only members of the Default class can read or
        /// set it.
        /// </summary>
        private static bool confirmReturn = false;

        public static bool DSADMMODE = false;

        public static bool DSColumnIsKey = false;

        public static bool ForceShedule = false;

        public static bool DSinfoNewUser = false;

        public static bool FthrDownload = false;

        public static bool gAppFlagInstall_Config_Mode = false;

        public static bool gAppFlagSndReg = false;

        /// <summary>
        /// Starts true, so the application begins in locked mode until other code sets this to
        /// false.
        /// </summary>
        public static bool gAppFlagLockedmode { get; set; } = true;

        public static bool gAppFlagLockAtivate = false;

        public static int gAppFlagNewEntity { get; set; } = 0;

        public static int ConfigNavgate = 0;

        public static int iAgentProtocol = 0;

        public static string DXSDateSTART = string.Empty;

        public static string DTBSDateSTART = string.Empty;

        public static string DTBSDateSTARP = string.Empty;

        public static string RLSTSiteUserN = string.Empty;

        public static string RLSTSiteUserP = string.Empty;

        public static string DSPRFX_FKey = string.Empty;

        public static string DSPRFX_FCTDAT = string.Empty;

        public static string sDsLdCtrColumnLst = string.Empty;

        public static string DSinfo_SRVNAME = string.Empty;

        public static string DSinfo_PJTNAME = string.Empty;

        /// <summary>
        /// Module.Name gives the file name of the executing assembly's manifest module without its
        /// directory, for example "App.exe", fixed at initialization.
        /// </summary>
        public static string manifestFileName = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;

        public static string DSinfo_DBNAME = string.Empty;

        public static string DSinfo_DEFKey = string.Empty;

        public static string DSinfo_DEFDT = string.Empty;

        public static ArrayList lDevices { get; set; } = new ArrayList();

        public static int start = 0;

        public static string Uservalidate = string.Empty;

        public static string FileNmShrtCt = string.Empty;

        public static string FileNmShrtCE = string.Empty;

        public static string FileNmCTLINK = string.Empty;

        public static string FileNmAttTxt = string.Empty;

        public static string FileNmAttCSV = string.Empty;

        public static string FileNmAttHTM = string.Empty;

        public static string FileNmAttSCS = string.Empty;

        public static string FileNmAttSHT = string.Empty;

        public static string FileNmAttLOT = string.Empty;

        public static string FileNmAttLOG = string.Empty;

        public static string FileNmAttLGO = string.Empty;

        public static string FileNmResult = string.Empty;

        public static string FileNmSendLg = string.Empty;

        /// <summary>
        /// Read through DSCCrypto.ReadSection when Default is first initialized. If that call
        /// throws, the whole type fails to initialize. The FileDow strings below concatenate this
        /// value directly, so it needs its trailing separator for the joined URLs to be valid.
        /// </summary>
        public static string PelvotorURLD { get; set; } = DSCCrypto.ReadSection("DSUrl");

        /// <summary>
        /// These download paths concatenate PelvotorURLD as it was at initialization. Assigning
        /// PelvotorURLD later does not update them. They rely on being declared after it. Moved
        /// above, they would see null, which C# concatenates as empty, leaving only the bare file
        /// name.
        /// </summary>
        public static string FileDowAgree = Default.PelvotorURLD + "PELVOTOR_ETL_EULA.txt";

        /// <summary>
        /// The space in the file name is already percent-encoded as %20. Encoding the full URL
        /// again would produce %2520.
        /// </summary>
        public static string FileDowDSWIP = Default.PelvotorURLD + "PelvoTor%20IP%202206.exe";

        public static string FileDowAbout = Default.PelvotorURLD + "PELVOTOR_ETL_ABOUT.txt";

        /// <summary>
        /// Reads the same "DSUrl" section as PelvotorURLD, but as a separate read. Changing one
        /// property later does not change the other.
        /// </summary>
        public static string PelvotorURLW { get; set; } = DSCCrypto.ReadSection("DSUrl");

        /// <summary>
        /// These four client file names start empty. Unlike the FileDow paths, they are not derived
        /// from any URL during initialization.
        /// </summary>
        public static string FileCliAbout = string.Empty;

        public static string FileClIAgree = string.Empty;

        public static string FileTClAbout = string.Empty;

        public static string FileTCIAgree = string.Empty;

        /// <summary>
        /// Point and Size are structs, so assigning either field copies the value. Changing the
        /// copy leaves these fields unchanged.
        /// </summary>
        public static Point DSLocation = new Point(0, 0);

        public static Size DSFormSize = new Size(0, 0);

        public static int BuildColumnsList = 0;

        public static string DSRFT_Tablename = string.Empty;

        public static string Mserror = string.Empty;

        public static bool RefreshBat = false;

        public static string DSSSCSVPath = string.Empty;

        public static string MYIP = string.Empty;

        public static bool DSWinServiceInstalled { get; set; } = false;

        /// <summary>
        /// Starts at zero, and other code sets it. No meaning for other values is shown here.
        /// </summary>
        public static int Flgschtasks = 0;

        public static int DSTskbrLGMode = 0;

        /// <summary>
        /// Starts empty and is a plain public string, so whatever query text other code assigns
        /// stays in place until it is reassigned.
        /// </summary>
        public static string sADMQueryControl = string.Empty;
    }
}
