// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
// Codes and states named by the program; unless given, the numbers follow the order listed.
namespace ds.tools.lib
{
    public enum DSObjectType { Table = 1, DSTable = 1, Tableau = 2, Script = 3, CommandLine = 4, Export2CSV = 5, PowerBI = 6, View = 7, DSView = 7, Label = 8, Python = 9, TSQLScript = 10, DSSQLScripts = 10, DataSource = 11, Job = 18 }
    public enum TreeLevel { DataSourceLevel, TableLevel, ColumnLevel }
    public enum DSEnumDealingRequestCodeStatus { Wait, Proccessing, Completed, Error, Nottobemade, EndAccept, End }
    public enum DataSourceType { LocalServerDB = 0, ODBC_Database = 1, ODATA_Database = 2, Excel_2007 = 3, CSV_File = 4, Access_Database = 5, Postgres_Database = 6, GSheets_API = 7, MY_Database = 8, Oracle_Database = 9, ClickUp_API = 10, SQlite_Database = 11, MariaDB_Database = 12, PelvotorStatus = 1 }
    public enum DQUERYC { allByObjId, CommandAPIReload }
    public enum RCode { Wait, Completed, Error }
    public enum DSMessageReturn { CommandLineParserError, ArgumentBlockedExit, ArgumentInvalidExit, ArgumentRequestEmptyExit, ArgumentRequestInvalidExit, ArgumentRequestKillExecutionExit, ArgumentMetadataVerificationExit, ArgumentAgentStatusDebugExit, ArgumentClenUpProcessExit }
    public enum LStatus { Aborted = -1, Idle = 0, Completed = 2 }   // an object row's Status: -1 ends it failed (the monitor's and IsObjctfailed's read), 2 complete (KeepErrorStatus' final states)
    public enum LoadUpdate_Type { Replace = 1, ReplaceWithClear, Upsert, Append }
    public enum DSProcessStatusRetun { Ok, Err }
    public enum License { PelvoTor, RalviTo, Calreno, JalteNo, MivoFen, AlriLin, DsLightTrial, RuleBased }
    public enum ProcessCode { Job_Processing, User_Activity, Error }
    public enum DSControlStructureType { ETLSubsystemName, ETLDataObjects, ETLHistory }
    public enum DSLoadTablesStatus { AbortBMCProcess = -1, DataCopyFail = 0, LoadCompleted = 1 }   // the loaders' BulkCopyStatus: 0 until copied, only 1 counts as done, -1 skips the commit
    public enum StatusConfirm { UNCONFIRMED, POSITIVELY_CONFIRMED, SYSTEM_ERROR }
    public enum DSEnumDealingRequestCode { DwProccess, desktoplnvoke, Closeconnection }
    public enum DSEnumObjectsSteps { Finalization = 10 }   // the step DSSocket.Update's "Step(10)" branch names
    public enum DSOperationalStatus { Queued, Waiting, Finishing, Failure }
    public enum JobStatus { requested, ready, processing, failed }
    public enum RefreshProtocol { OpenLoadEntity = 1, Agent_Acess = 2, Command_Check_Status = 3, Command_Ping_Protocol = 4 }
    public enum AlertType { Invalid_Argument, SQL_Injection }
    public enum DealingRequestItem { Close }
    public enum EndStatus { End = 0, Running = 1, Skip = 2, Abort = 3, Null = 4 }
    public enum DataSourceTypes { MariaDB = 12 }
    public enum GenericStatus { Waiting, Active }
    public enum SocketRequestCode { Job, Schedule = 2 }   // Schedule: the RequestCode of a job's schedule row (JobScheduleNextStart)
    public enum SourceEngine { SQLServer }
    // ControlUIBlockUse: BasicShare is the read-only tier 8 ("ru", and the watchdog block DSMain.EditConfirm.cs/DSJobs set);
    // AccessShare is given no value by the code: 9, which neither the trial (0) nor a licence tier (1-8) uses.
    public enum CurrentLicense { BasicShare = 8, AccessShare = 9 }
    public enum JobType { Full_Refresh, Differential, Tableau }
    public enum ReqCode { ReqCodeDsRefresh }
    public enum RequestType { Refresh = 7 }   // the RequestCode of a source refresh (Add_Activity_Code.AddRefreshDataSourceLista)
    public enum Statement_LoadType { User, Upsert }
    public enum StatusValue { Kill }
    public enum JobFlowType { DatasPumpOut, FlowAPI, Files }
    public enum ExportProcessSteps { EndOfRun = 10 }   // the last Step of a run's object rows, as DSSocket.CloseObjectControl() sets it
    public enum ObjType { DataSource }
    public enum RefreshType { Table, Synchronize }
    public enum RequestCode { AgentExecutedByUser }
    public enum AgentProtocolStatus { Canceled }
    public enum DSCode { Warning }
    public enum DSEnumObjectsStatus { EndWithError = -1 }   // the Status a failed object row ends with (ObjectDeviceStats.Error)
    public enum DSStatementState { Viewing, SavingTheChanges }
    public enum DataSource_AutenticationType { UsernameAndPassword }
    public enum DortaVikStructureTable { ETLMetaDataSetup }
    public enum EntityLicense { Blocked = 8 }   // the watchdog's Main block: the read-only tier DSMain.EditConfirm.cs and DSJobs test for
    public enum ExecProcStat { idle, Running = 2 }   // Running: the [Status] the run's closing leaves on its DealingProtocol row, what the window takes as a finished reply (UpdateStatus.ToDo); 1 is the -rd worker's "mapping started" report
    public enum ExitCode { Failed00_Stop }
    public enum JobRequestType { Remote = 1 }   // behaviour 1 (AgentProtocol) and activity 1 (monitor) of DSSocket.StartProtocol
    public enum ObjectDeviceStats { Completed = 2, Error = -1 }   // a step's Status: 2 complete (CloseObjectControl), -1 error; the final states KeepErrorStatus keeps
    public enum ProtocolSTAT { Closed }
    public enum RefreshStepObjectType { Activity, Parsec }
    public enum RequestCodeType { RequestActionSyncMetadata }
    public enum ResultType { Critic }
    public enum ReturnCodeType { Executed, Select }
    public enum SelectDSEngine { MySQL = 1 }   // RenameTable compares Editmode with it where its siblings test Editmode == 1 (pending edits)
    // Passed to DSSocket.StartProtocol as the object type: a job run is a Job object (StartProtocol fills Job_Key only for those).
    public enum SocketRequestCommand { JobRun = (int)DSObjectType.Job, CopyFiles }
    public enum VisionLogEvents { Pr39_XD0_Notify, Pr100_ClientInfo_Save }
    public enum AgentRequestCodeActionCommand { CheckCurrentJob }
    public enum AnalyticsApp { PelvoTorOption }
    public enum DSDataSourceAccessVersion { JET4 }
    public enum DSProcessStatus { Work }
    public enum DSProtocol { On }
    public enum DSRefreshStatus { Scheduled }
    public enum DSTreeNodeCategory { Section }
    public enum DataWarehouse_ObjectType { API }
    public enum DsClientRead { FINSECTION_READ = 10 }   // the closing DSSocket.Update of a load (RefreshControl.LoadSteps.cs): Step 10 closes every row of the run, as ExportProcessSteps.EndOfRun
    public enum General { UINonLiteMode }
    public enum InstructionType { JobRefreshStep }
    public enum ObjectReturnCat { ReturnOk }
    public enum ObjectSenseMarkerCat { Don_t_execute = -1 }
    public enum OpenUI { AFunction }
    public enum RefreshRequestKind { ETLUpgrade }
    public enum RequestSolicitation { Started }
    public enum DSWSocketIndex { DSClient = 1, DSService = 3 }   // StartProtocol's behaviours: 1 through the agent, 3 a local instance
    public enum eDataSource { MS_SQL_Server = 0, ODBC = 1, OData = 2, MS_Excel = 3, CSV = 4, MS_Access = 5, Postgres = 6, GSheet = 7, MySQL = 8 }
    public enum eDataSourceProcess { Read = 3, DriveRead = 4 }
    public enum eDataSourceAuthenticationType { Windows_Authentication = 0 }
    public enum eTimer { New, Load, Refresh, Remote, Execution, Data_Out, Data_Process, Data_Process_1 }
    public enum eTaskStatus { None, New, Modify }
    public enum eStatus { Stopped, Enabled }
    public enum eHeaderInformation { No, Yes }
    public enum eExcelOpenXMLType { Microsoft_Open_XML }
    public enum eCsvFileType { Standard }
    public enum DSOperationType { REFRESH = 1 }   // StartProtocol's activity 1: the progress monitor
    public enum DSScope { SERVICE = 8 }   // the RequestCode of a refresh request
    public enum LoadCtrlStrategy { FullRefresh = 0, Delta = 1, Upsert = 2, FullKeyRefresh = 3, GrowingFullRefresh = 4 }

    public static class DSEnum
    {
        public enum LogStepStatus { Initialize = 0, ProcessLock = 1, ProcessAvailable = 2 }
        public enum ETLStepStatus { StandBY, WAIT_ENQUEUE, RUNNING, RUN_DONE, RUN_NOTATION_END }
        public enum MsgBoxDS { MESSAGEBOX_EXCLAMATION=1 }
        public enum RequestStatus { RUN_ENQUEUE, RUN_IN_PROCESS, RUN_CONCLUDE, RUN_ERROR }
        public enum DSProcessStatus { Progress = 1, Complete = 2 }
        public enum LogFormat { Execution, CheckPoint, Error_Exception }
        public enum RequestCode { ETLRefresh, ETLHunt }
        public enum AllEnabled { DISABLED, ENABLED }
        public enum LineOnOff { NO, YES }
        public enum LogObjectsType { DataSource = 1 }   // a table of a data source: zLog_ObjectStats.ObjectType and RefreshControl.ObjectType 1, as DSSocket and Default.CheckAllowed_access test it
    }

    public static class AgentProtocol
    {
        public enum ResultType { Normal, Progress, Critic }
        public enum RequestStatus { REQUEST_OPENED }
        public enum Status { Running = 0 }
    }

    public static class DSCModelBase
    {
        public enum ProcessOnFlag { Off, InProgress, CancelOnProgress, Calceled }
        public enum UpdateStatus { ToDo = 2, Adopted = 3 }   // 2: the worker has written its Return (MappingDatasource reports its result with status 2, the run's closing leaves ExecProcStat.Running); 3: the UI has taken it (GetReturnDataSource takes an error reply from 2 to 3)
        public enum ModelState { Update = 1 }
    }

    public static class DSFormScript
    {
        public enum PageType { Statement, SubClass, SQLTask, PyCode, CreateSchema, PowerShell }
    }

    public static class DSDomain
    {
        // Step types whose key is a Statement_ID (IsStatementGroupType): the job's table steps are type 1
        // (DSConstantArea.DSObjectType.JBTable); the other kinds must not take the script step types 2-10.
        public enum DSMaestroStatementType { StatementGroup = 1, SubJob = -1, ExecStatement = -2, CallExec = -3 }
        public enum AgentProtocol_Status { Inprogress, SuccessWarning, ExecStatement }
        public enum AgentProtocol_ReturnCode { Inprogress, Success }
        public enum AgentRequest { RoundTrip }
        public enum Job_Status { Success }
    }

    public static class Job
    {
        public enum JobType { Full, Delta, IncrementalTask }
        public enum eStatus { Disabled, Enabled }
    }

    public static class DSConnector
    {
        public enum EnmTypeUpdateMethod { REPLACE, UPSERT }
        public enum EnmETLQuerieType { SCRIPT }
    }

    public static class DSTables
    {
        public enum CommandTabs { Load, Jobs }
    }

    public static class LogControl
    {
        public enum Mode { DataSource, DW }
    }

    public static class Trk
    {
        public enum AgencyEvent { Events = 1 }
        public enum Types { GatewayProtocol = 18 }
    }

    public static class DataService
    {
        public enum Operations { TableRefresh = 8 }
    }

    public static class SchedulerControl
    {
        public enum SchFilterOp { OutEnabled }
    }

    public static class DSHWServerSocket
    {
        public enum ProtocolStatus { Job }
    }

    public static class DSMarkerSocket
    {
        public enum MarkerSocketStat { Working }
    }

    public static class TransitLog
    {
        public enum TransitLogResultType { RUN_INFO }
    }

    public static class Protocols
    {
        public enum DealingRequest { DealingRequest_Key, RequestRunID, Status, PID, Executor_PID, RequestCode, RequestCommand, End_This_PID, End_All_PID }
        public enum DealingProtocol { DealingProtocol_Key, RefreshRunID, ReturnCode, PID, ProcessRunID, Return, AgentProtocol_Key }
    }

    /// <summary>Layers of the data-warehouse tree of the main form.</summary>
    public static class EvveRoLayer
    {
        public const int tvwTree = 1;               // tree level of the tables
        public enum Work_UI { Design = 1 }        // the rename handler reads the statement id of the table node with it (level 1)
    }

    public static class ETLEnv
    {
        public static class Ambient
        {
            public static class Shared
            {
                public enum ExecProcStat { Running = 1, Completed = 2 }
            }
        }
    }

    /// <summary>Message types of the agent protocol log.</summary>
    public static class LogMessageType
    {
        public const int Error = 1;
        public const int Information = 2;
        public const int Warning = 3;
        public const int Exception = 4;
        public const int Operation = 5;
        public const int Debug = 6;
        public const int Trace = 7;
        public const int Tracker = 8;
    }

    public static class LoadStatementStatus
    {
        public const int Ready = 0;
        public const int Progress = 1;
    }

    /// <summary>What the view synchronisation found: nothing, or changes to merge.</summary>
    public static class SyncAction
    {
        public const int None = 0;
        public const int Merge = 1;
    }

    public static class DSDataMoveMode
    {
        public const int OneToOne = 1;
        public const int TwoToTwo = 2;
    }

    public static class DSEnvironment
    {
        public static int BkoNathorization = 0;   // backoffice authorisation attempts
    }

    /// <summary>Object types of the job steps, as the step tags number them.</summary>
    public static class eObjectType
    {
        public const int Extract = 1;
        public const int QVDTableau = 2;
        public const int Job = 18;
    }

    /// <summary>[ReturnCode] of the dealing protocol and request rows.</summary>
    public static class DSReturnCode
    {
        public const int ERROR = -1;
        public const int WAIT = 0;
        public const int PROCESSING = 1;
        public const int COMPLETED = 2;
    }

    /// <summary>[Status] of the dealing protocol and request rows (the same codes as DStatus).</summary>
    public static class DSStatusCode
    {
        public const int ACTIVE = 1;
        public const int INACTIVE = 2;
    }

    /// <summary>[RequestCode] of the dealing requests.</summary>
    public static class DSRequestCode
    {
        public const int REQUEST = 1;
        public const int Kill = 2;
        public const int Load_Agent_Load_Term = 3;
    }

}
