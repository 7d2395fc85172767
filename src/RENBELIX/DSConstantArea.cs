using System;
using System.Reflection;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Process-wide constants, environment values filled at start-up and the mode flags the
    /// command line and the UI switch; all state is static and shared by every caller.
    /// </summary>
    public static partial class DSConstantArea
    {
        #region Application names and versions

        public const string ETLExecutableName = "PelvoTor ETL Plus"; // file name of the ETL+ executable, also the message title
        public const string ETLExecutableUpgrade = "ETL+ upgrade"; // copy of the executable that performs the upgrade
        public const string AppDSWServiceName = "PelvoTorAgentService";
        public const string AppDSWinServiceDisplayName = "PelvoTor Agent Service";
        public static readonly string ETLVersion = ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(typeof(DSConstantArea).Assembly, typeof(AssemblyFileVersionAttribute))).Version;
        public static readonly string version = ETLVersion;
        public static string ServiceVersion { get; set; } = string.Empty; // version of the agent service targeted by this instance
        public const string zDWlabel = "Data Warehouse";

        #endregion

        #region Text pieces

        public const string gAppCstLineSkip = "\r\n";
        public const string gAppCstLineBreak = "\r\n";
        public const string gAppCstLineTrace = "_";
        public static readonly string SeparatorLine = new string('-', 80);
        public const string gAppCstSlashAsterisk = "/*";
        public const string gAppCstAsteriskSlash = "*/";
        public const string gAppCstSlashAsteriskSQL = "/*";
        public const string gAppCstAsteriskSlashSQL = "*/";
        public const string Comma = ",";
        public static string gAppCstWannelist = string.Empty; // fields whose text exceeds the line limit
        public const string SQLDATEFORMAT = "SET DATEFORMAT ymd;";
        public static string MarksEndBatchBlocks = ";GO;"; // batch separator the command is split on
        public const string EndBatchBlocks = ";GO;";
        public const string DeltaColumnCntrl = "<@CTDELTACNTRL@>"; // placeholder of the delta-control column
        public const string MaxCommandSQL = "MAX(" + DeltaColumnCntrl + ")";
        public static readonly object valueNullable = DBNull.Value;
        public static string Statement_Environment { get; set; } = string.Empty;
        public static string Statement_Info { get; set; } = string.Empty;

        #endregion

        #region Environment, filled at start-up

        public static readonly string EnvrmProcessID = Default.DSDeviceProcessID();
        public static readonly string EnvrmFullNam = Default.DSDeviceFullName();
        public static readonly string EnvrmUserNam = Environment.UserName;
        public static readonly string EnvrmDomnNam = Environment.UserDomainName;
        public static readonly string EnvrmIdPrcss = Environment.MachineName + ":" + EnvrmProcessID; // marks the machine and process that is refreshing
        public static readonly string EnvrmNProper = string.Empty; // machine names with special treatment
        public static readonly int EnvrmPltfmBits = Environment.Is64BitProcess ? 64 : 32;
        public static int EnvrmDeviceKey { get; set; } = 0; // AgentDevice_Key of this device
        public static bool EnvrmDominio_on { get; set; } = false;
        public const string EnvrmDSDWNam = "DW"; // alias reserved for the data warehouse connection
        public static string EnvrmDSDWShm { get; set; } = string.Empty;
        public const string OwnerId = "HS-26092001"; // [LineOwnerID] (varchar 15) of the lines this program writes, as the metadata upgrade stamps them

        #endregion

        #region Mode flags

        public static bool ComandLineAtive { get; set; } = false;
        public static bool IsActiveInterface { get; set; } = false;
        public static bool UIAtive { get; set; } = false;
        public static bool UIADM_on { get; set; } = false;
        public static bool MonitorActive { get; set; } = false;
        public static bool bAsyncMode { get; set; } = false;
        public static int DefaultAsyncThreadLimit { get; set; } = 4;
        public static int Active_Debug_Level { get; set; } = 0;
        public static bool CommandBehavior { get; set; } = false;
        public static bool TruncateTable_on { get; set; } = false;
        public static bool Activate_ColumnEntityId { get; set; } = false;
        public static bool Activate_ColumnUnionId { get; set; } = false;
        public static bool Activate_ColumnTransformedId { get; set; } = false;
        public static bool Activate_TableTransformed { get; set; } = false;
        public const bool DebugMapMActive = false;
        public const bool DebugMntrActive = false;
        public const bool webSocketActive = false;

        #endregion

        #region Times (thread sleeps in ms, command timeouts in s)

        public const int DefaultTimeThreadSleep = 1000;
        public const int DefaultTimeThreadSleepLong = 5000;
        public const int DefaultTimeThreadSleepShort = 500;
        public const int DefaultCommandTimeout = 120;
        public const int DefaultCommandTimeoutSeconds = 120;
        public const int DefaultCommandTimeoutMinutes = 600;
        public const int ShortCommandTimeout = 30;
        public const int TimeOutLockedSeconds = 600;
        public const int AgentDeviceRefreshTime = 300;
        public const double AgentRemoteTimeout = 10;
        public const double DefaultWaitingTimeMinutes = 30;
        public const int MinutestoMilliseconds = 60000;

        #endregion

        #region Numbers

        public const int BulkCopyLinesBatchSize = 5000;
        public const int DefaultJobTypeValueDelta = 2;
        public const int DefaultJobTypeValueMerge = 3;
        public const int NumberVersesRetained = 10;
        public const int IntegerValueZero = 0;
        public const int IntegerValueOne = 1;

        #endregion

        #region Codes

        public enum WorkTokenType { Map = 1, ExecuteRemoteNonQuery = 30, ExecuteRemoteScalar = 31, ExecuteRemoteScalarObj = 32, ExecuteRemoteView = 35 } // the run types SRVCommand hands to ExecuteRequestCommand
        public enum WorkTokenStatus { Pending_Approval = 0, Approved = 1, Finished = 2, Error = 3 }
        public enum ReturnCode { None = 0, Started = 1, Busy = 1, Executed = 2, fail_no_retry = -1 }   // the DealingProtocol/DealingRequest codes (DSReturnCode): ExecuteRemote reads -1 as failure, ClearAgentProtocol closes on 2 and -1
        public enum ProtocolStatus { executed_with_success = 1 }
        public enum WriteFileType { StartLocal = 3, StartWait = 1 }
        public enum TaskToComplete { task2ok = 0 }   // no activity: the caller has stored the work token already
        public enum Tablenoexists { noexistsok = 1 }
        public enum ErrorDescriptor { request_err1 = 1 }
        public enum MaximumTryCount { once = 1 }
        public enum WorkJobType { Mapping = 9 }
        public enum LoadFormat { all = 1, replace = 2, upsert = 3 }
        public enum JobTypes { DataTransfer = 1, Download2csv = 7, Dsobject = 8 }
        public enum EditStatus { Saved = 0, New = 1 }
        public enum StatementBasic { NoMemoryContent = 0, HaveMemoryContent = 1 }
        public enum ImageIndex { Error = 1, RemoteServerProcess = 100 } // DSUtilLog types: error box, user activity
        public enum ConnectionArea { UIProcess = 1 }
        public enum DefaultSpecialIds { ReservedForDSConnection = -1 }
        public enum DataSource_Type { DSXlsxExcel = 3, DSXlsExcel = 3 }
        public enum DSObjectType { JBTable = 1 }

        public static class BuildColumnsListStatus
        {
            public const int Ready = 0;
            public const int Running = 1;
            public const int Done = 2;
            public const int Wait = 3;
        }

        public static class ExetTypeExit
        {
            public const int WaitingTimeout = 55;
        }

        public static class pltfmBits
        {
            public const int x32bits = 32;
        }

        #endregion
    }
}
