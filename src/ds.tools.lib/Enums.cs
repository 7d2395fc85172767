// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
// Codes and states named by the program; the numbers are the order they are listed in.
namespace ds.tools.lib
{
    public enum DSObjectType { Table=1, DSTable=1, View=7, DSView=7, TSQLScript=10, DSSQLScripts=10, Tableau=2, PowerBI=3, Python=4, Label=5, Script=6, CommandLine=8, Export2CSV=9, Job=11, DataSource=12 }
    public enum DSReturnCode { WAIT, PROCESSING, COMPLETED, ERROR }
    public enum TreeLevel { DataSourceLevel, TableLevel, ColumnLevel }
    public enum DSEnumDealingRequestCodeStatus { Wait, Proccessing, Completed, Error, Nottobemade, EndAccept, End }
    public enum DataSourceType { LocalServerDB = 0, ODBC_Database = 1, ODATA_Database = 2, Excel_2007 = 3, CSV_File = 4, Access_Database = 5, Postgres_Database = 6, GSheets_API = 7, MY_Database = 8, Oracle_Database = 9, ClickUp_API = 10, SQlite_Database = 11, MariaDB_Database = 12, PelvotorStatus = 1 }
    public enum DQUERYC { allByObjId, CommandAPIReload }
    public enum RCode { Wait, Completed, Error }
    public enum DSStatusCode { INACTIVE, ACTIVE }
    public enum DSMessageReturn { CommandLineParserError, ArgumentBlockedExit, ArgumentInvalidExit, ArgumentRequestEmptyExit, ArgumentRequestInvalidExit, ArgumentRequestKillExecutionExit, ArgumentMetadataVerificationExit, ArgumentAgentStatusDebugExit, ArgumentClenUpProcessExit }
    public enum LStatus { Idle, Completed, Aborted }
    public enum LoadUpdate_Type { Replace, ReplaceWithClear, Upsert, Append }
    public enum DSProcessStatusRetun { Ok, Err }
    public enum License { PelvoTor, RalviTo, Calreno, JalteNo, MivoFen, AlriLin, DsLightTrial, RuleBased }
    public enum ProcessCode { Job_Processing, User_Activity, Error }
    public enum DSControlStructureType { ETLSubsystemName, ETLDataObjects, ETLHistory }
    public enum DSLoadTablesStatus { LoadCompleted, DataCopyFail, AbortBMCProcess }
    public enum StatusConfirm { UNCONFIRMED, POSITIVELY_CONFIRMED, SYSTEM_ERROR }
    public enum DSEnumDealingRequestCode { DwProccess, desktoplnvoke, Closeconnection }
    public enum DSEnumObjectsSteps { Finalization }
    public enum DSOperationalStatus { Queued, Waiting, Finishing, Failure }
    public enum JobStatus { requested, ready, processing, failed }
    public enum RefreshProtocol { OpenLoadEntity, Agent_Acess, Command_Check_Status, Command_Ping_Protocol }
    public enum AlertType { Invalid_Argument, SQL_Injection }
    public enum DSRequestCode { REQUEST, Kill, Load_Agent_Load_Term }
    public enum DealingRequestItem { Close }
    public enum EndStatus { Null = 0, Running = 1, End = 2, Skip = 3, Abort = 4 }
    public enum DataSourceTypes { MariaDB = 12 }
    public enum GenericStatus { Waiting, Active }
    public enum SocketRequestCode { Job, Schedule }
    public enum SourceEngine { SQLServer }
    public enum CurrentLicense { BasicShare, AccessShare }
    public enum DSEditMode { Refresh, Clear }
    public enum JobType { Full_Refresh, Differential, Tableau }
    public enum ReqCode { ReqCodeDsRefresh }
    public enum RequestType { Refresh }
    public enum Statement_LoadType { User, Upsert }
    public enum StatusValue { Kill }
    public enum JobFlowType { DatasPumpOut, FlowAPI, Files }
    public enum ExportProcessSteps { EndOfRun }
    public enum ObjType { DataSource }
    public enum RefreshType { Table, Synchronize }
    public enum RequestCode { AgentExecutedByUser }
    public enum AgentProtocolStatus { Canceled }
    public enum DSCode { Warning }
    public enum DSEnumObjectsStatus { EndWithError }
    public enum DSExecutionObject { DSETableName }
    public enum DSStatementState { Viewing, SavingTheChanges }
    public enum DataSource_AutenticationType { UsernameAndPassword }
    public enum DortaVikStructureTable { ETLMetaDataSetup }
    public enum EntityLicense { Blocked }
    public enum ExecProcStat { idle, Running }
    public enum ExitCode { Failed00_Stop }
    public enum JobRequestType { Remote }
    public enum ObjectDeviceStats { Completed, Error }
    public enum ProtocolSTAT { Closed }
    public enum RefreshStepObjectType { Activity, Parsec }
    public enum RequestCodeType { RequestActionSyncMetadata }
    public enum ResultType { Critic }
    public enum ReturnCodeType { Executed, Select }
    public enum SelectDSEngine { MySQL }
    public enum SocketRequestCommand { JobRun, CopyFiles }
    public enum VisionLogEvents { Pr39_XD0_Notify, Pr100_ClientInfo_Save }
    public enum AgentRequestCodeActionCommand { CheckCurrentJob }
    public enum AnalyticsApp { PelvoTorOption }
    public enum DSDataSourceAccessVersion { JET4 }
    public enum DSProcessStatus { Work }
    public enum DSProtocol { On }
    public enum DSRefreshStatus { Scheduled }
    public enum DSRequestedAction { DsMetadata }
    public enum DSStatus { Awaiting }
    public enum DSTreeNodeCategory { Section }
    public enum DataWarehouse_ObjectType { API }
    public enum DsClientRead { FINSECTION_READ }
    public enum General { UINonLiteMode }
    public enum InstructionType { JobRefreshStep }
    public enum ObjectReturnCat { ReturnOk }
    public enum ObjectSenseMarkerCat { Don_t_execute }
    public enum OpenUI { AFunction }
    public enum RefreshRequestKind { ETLUpgrade }
    public enum RequestSolicitation { Started }
    public enum DSWSocketIndex { DSClient, DSService }
    public enum LoadCtrlStrategy { FullRefresh = 0, Delta = 1, Upsert = 2, FullKeyRefresh = 3, GrowingFullRefresh = 4 }

    public static class DSEnum
    {
        public enum LogStepStatus { Initialize, ProcessAvailable, ProcessLock }
        public enum ETLStepStatus { StandBY, WAIT_ENQUEUE, RUNNING, RUN_DONE, RUN_NOTATION_END }
        public enum MsgBoxDS { MESSAGEBOX_EXCLAMATION=1 }
        public enum RequestStatus { RUN_ENQUEUE, RUN_IN_PROCESS, RUN_CONCLUDE, RUN_ERROR }
        public enum DSProcessStatus { Progress, Complete }
        public enum LogFormat { Execution, CheckPoint, Error_Exception }
        public enum RequestCode { ETLRefresh, ETLHunt }
        public enum AllEnabled { DISABLED, ENABLED }
        public enum LineOnOff { NO, YES }
        public enum LogObjectsType { DataSource }
    }

    public static class AgentProtocol
    {
        public enum ResultType { Normal, Progress, Critic }
        public enum RequestStatus { REQUEST_OPENED }
        public enum Status { Running = 1 }
    }

    public static class DSCModelBase
    {
        public enum ProcessOnFlag { Off, InProgress, CancelOnProgress, Calceled }
        public enum UpdateStatus { ToDo, Adopted }
        public enum ModelState { Update }
    }

    public static class DSFormScript
    {
        public enum PageType { Statement, SubClass, SQLTask, PyCode, CreateSchema, PowerShell }
    }

    public static class DSDomain
    {
        public enum DSMaestroStatementType { StatementGroup, SubJob, ExecStatement, CallExec }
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
        public enum AgencyEvent { Events }
        public enum Types { GatewayProtocol }
    }

    public static class DataService
    {
        public enum Operations { TableRefresh }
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
        public enum Work_UI { Design }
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

}
