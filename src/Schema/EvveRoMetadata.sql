-- EvveRo metadata database: the base tables that no code creates (User, Entity, EntityUser, DataSource, Statement,
-- Job, JobStep, Script, DataWarehouse, AgentProtocol, Settings, AnalyticsSettings), already in the shape that
-- DSMetaData.BuildFunctionalEtlMetada upgrades them to, and the rows a first start needs: data warehouse 1 (the
-- SQL Server stand-in of stubs/sqlserver, database EvveRoDW), administrator "admin" with token "admin" and no
-- password yet (the first login sets it), entity 1 with its first job. DataSource keys start at 2: key 1 is the
-- warehouse's own source, which the program makes itself (Default.AssignVirtualDw).
-- Since Script.Timeout is there, the upgrade ladder's gate stays shut, so the tables, sequences and rows that the ladder
-- and the control-table DDL (DSDataWarehouse.Statement_*, run with dbo) create are here too, in the shape they leave.
-- stubs/sqlserver/start.sh runs this script on a new metadata database (EvveRoMetadata).

CREATE TABLE [dbo].[DataWarehouse] (
    [DataWarehouse_Key] [int] IDENTITY(1,1) NOT NULL,
    [AgentDevice_Key] [int] NULL,
    [AuthenticationType] [int] NULL,
    [AWS_SecurityGroup] [nvarchar](200) NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [DBName] [nvarchar](200) NULL,
    [DeviceFullName] [nvarchar](200) NULL,
    [Enabled] [bit] NULL,
    [MultiTenant] [bit] NULL,
    [Password] [nvarchar](max) NULL,
    [PasswordE] [nvarchar](400) NULL,
    [Schema] [nvarchar](200) NULL,
    [ServerName] [nvarchar](200) NULL,
    [SqlConnString] [varchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [Username] [nvarchar](max) NULL,
    CONSTRAINT [PK_DataWarehouse] PRIMARY KEY CLUSTERED ([DataWarehouse_Key] ASC)
);

CREATE TABLE [dbo].[User] (
    [User_Key] [int] IDENTITY(1,1) NOT NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [DataWarehouse_Key] [int] NULL,
    [Enabled] [bit] NULL,
    [Entity_Default] [int] NULL,
    [IsDesktopUser] [bit] NULL DEFAULT (1),
    [IsExcelUser] [bit] NULL DEFAULT (1),
    [IsWebUser] [bit] NULL DEFAULT (1),
    [ResaleName] [nvarchar](200) NULL,
    [UpdatedAt] [datetime] NULL,
    [UserName] [nvarchar](max) NULL,
    [UserPassword] [nvarchar](max) NULL,
    [UserPasswordE] [nvarchar](150) NULL,
    [UserToken] [nvarchar](max) NULL,
    [UserType] [int] NULL,
    CONSTRAINT [PK_User] PRIMARY KEY CLUSTERED ([User_Key] ASC)
);

CREATE TABLE [dbo].[Entity] (
    [Entity_Key] [int] IDENTITY(1,1) NOT NULL,
    [0_EntityID] [int] NULL,
    [Analytics_Key] [int] NULL,
    [AnalyticsA_Key] [int] NULL,
    [AnalyticsB_Key] [int] NULL,
    [chargespeed] [int] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [DataWarehouse_Key] [int] NULL,
    [DebugLevel] [int] NULL,
    [DebugOptions] [varchar](20) NULL,
    [EditingUser_Key] [int] NULL,
    [EmailNotification] [nvarchar](max) NULL,
    [EmailNotificationSubject] [nvarchar](200) NULL,
    [EmailNotificationType] [int] NULL,
    [Enabled] [bit] NULL,
    [EntityEmailUsername] [nvarchar](200) NULL,
    [EntityID] [nvarchar](200) NULL,
    [ETL_License] [char](2) NULL,
    [LineOwnerID] [varchar](15) NULL,
    [LocalExecution] [bit] NULL,
    [Locked] [bit] NULL,
    [MetadataETLVersion] [char](12) NULL,
    [Name_Entity] [nvarchar](200) NULL,
    [Page_ClientInfo_EditingUser] [nvarchar](200) NULL,
    [Page_ClientInfo_SavedAt] [datetime] NULL,
    [Page_ETL_EditingUser] [nvarchar](200) NULL,
    [Page_ETL_SavedAt] [datetime] NULL,
    [Page_Job_EditingUser] [nvarchar](200) NULL,
    [Page_Job_SavedAt] [datetime] NULL,
    [Page_Setting_EditingUser] [nvarchar](200) NULL,
    [Page_Setting_SavedAt] [datetime] NULL,
    [Page_Source_EditingUser] [nvarchar](200) NULL,
    [Page_Source_SavedAt] [datetime] NULL,
    [Phone] [nvarchar](200) NULL,
    [RefreshingCpuID] [nvarchar](200) NULL,
    [RowMetadata] [varchar](max) NULL,
    [SetColumnEntityId] [bit] NULL,
    [SetColumnTransformedId] [bit] NULL,
    [SetColumnUnionId] [bit] NULL,
    [SetTableTransformed] [bit] NULL,
    [SetTruncateTable] [bit] NULL,
    [SourceSystem] [nvarchar](200) NULL,
    [StatementDate] [datetime] NULL,
    [Tag] [nvarchar](500) NULL,
    [Timeout] [int] NULL,
    [TimeZoneUI_AddMinutes] [int] NULL DEFAULT (0),
    [TimeZoneUI_Label] [char](3) NULL DEFAULT (N'PST'),
    [UpdatedAt] [datetime] NULL,
    [URL] [nvarchar](max) NULL,
    [User_Key] [int] NULL,
    [User_lock_Key] [int] NULL,
    [User_Owner_Key] [int] NULL,
    CONSTRAINT [PK_Entity] PRIMARY KEY CLUSTERED ([Entity_Key] ASC)
);

CREATE TABLE [dbo].[EntityUser] (
    [EntityUser_Key] [int] IDENTITY(1,1) NOT NULL,
    [ActiveAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [Entity_Key] [int] NULL,
    [EntityID] [nvarchar](200) NULL,
    [UpdatedAt] [datetime] NULL,
    [User_Key] [int] NULL,
    CONSTRAINT [PK_EntityUser] PRIMARY KEY CLUSTERED ([EntityUser_Key] ASC)
);

CREATE TABLE [dbo].[DataSource] (
    [DataSource_Key] [int] IDENTITY(2,1) NOT NULL,
    [AccessFilePath] [nvarchar](200) NULL,
    [AccessFileVersion] [int] NULL,
    [AgentDevice_Key] [int] NULL,
    [AllowUnsafeDownload] [bit] NOT NULL DEFAULT 0,
    [ApiExColumnsJson] [varchar](max) NULL,
    [ApiExMainJson] [varchar](max) NULL,
    [AuthenticationType] [int] NULL,
    [ClientId] [nvarchar](255) NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [CsvFileDelimiter] [nvarchar](200) NULL,
    [CsvFileHeader] [bit] NULL,
    [CsvFilePath] [nvarchar](200) NULL,
    [CsvFileType] [int] NULL,
    [CsvFlatFile] [bit] NULL,
    [DBName] [nvarchar](200) NULL,
    [DefaultForTypeID] [int] NULL,
    [DelimiterColumnName] [int] NULL,
    [DelimiterLeftChar] [nvarchar](200) NULL,
    [DelimiterRightChar] [nvarchar](200) NULL,
    [DelimiterTableName] [int] NULL,
    [DeviceFullName] [nvarchar](200) NULL,
    [DNS] [nvarchar](200) NULL,
    [Enabled] [bit] NULL,
    [Encrypt] [varchar](500) NULL,
    [Entity_Key] [int] NULL,
    [ExcelFilePath] [nvarchar](200) NULL,
    [ExcelFileVersion] [int] NULL,
    [FileHeader] [bit] NULL,
    [GSpredsheetID] [nvarchar](200) NULL,
    [isDW] [bit] NULL,
    [LineOwnerID] [varchar](15) NULL,
    [MetadataDictionary] [nvarchar](max) NULL,
    [MetadataETLVersion] [char](12) NULL,
    [Name] [nvarchar](200) NULL,
    [OPause] [int] NULL,
    [ORead] [int] NULL,
    [OSchema] [nvarchar](200) NULL,
    [OURL] [nvarchar](200) NULL,
    [Password] [nvarchar](max) NULL,
    [PasswordE] [nvarchar](400) NULL,
    [RowMetadata] [varchar](max) NULL,
    [Schema] [nvarchar](200) NULL,
    [SchemaName] [nchar](200) NULL,
    [SecretId] [nvarchar](255) NULL,
    [ServerName] [nvarchar](200) NULL,
    [SqlConnString] [varchar](max) NULL,
    [Tag] [nvarchar](500) NULL,
    [TagIn] [bit] NULL DEFAULT (1),
    [Timeout] [int] NULL,
    [ToolTip] [varchar](500) NULL,
    [TrustServerCertificate] [bit] NULL,
    [TypeDesc] [nvarchar](200) NULL,
    [TypeID] [int] NULL,
    [UpdatedAt] [datetime] NULL,
    [UpdateMDictionary] [datetime] NULL,
    [Username] [nvarchar](max) NULL,
    CONSTRAINT [PK_DataSource] PRIMARY KEY CLUSTERED ([DataSource_Key] ASC)
);

CREATE TABLE [dbo].[Statement] (
    [Statement_Key] [int] IDENTITY(1,1) NOT NULL,
    [AgentDevice_Key] [int] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [CreatedAtDW] [varchar](15) NULL,
    [DataSource_Key] [int] NULL,
    [EditingUser_Key] [int] NULL,
    [Enabled] [bit] NULL,
    [Entity_Key] [int] NULL,
    [ExtractionSortExpression] [varchar](max) NULL,
    [ExtractionSortType] [int] NULL,
    [ForceLoadAllOnce] [bit] NULL,
    [isFreeze] [int] NULL,
    [LastDataRefreshAt] [datetime] NULL,
    [LastRefreshBg] [datetime] NULL,
    [LineOwnerID] [varchar](15) NULL,
    [Load_ReplaceColumn] [nvarchar](200) NULL,
    [Load_UpsertColumn] [nvarchar](200) NULL,
    [LoadConstant] [nvarchar](200) NULL,
    [LoadCtrlColumn] [nvarchar](200) NULL,
    [LoadFunction] [nvarchar](200) NULL,
    [LoadOperator] [nvarchar](200) NULL,
    [LoadPKColumns] [nvarchar](max) NULL,
    [LoadType] [int] NULL,
    [Lock_PID] [int] NULL,
    [Name_Statement] [nvarchar](200) NULL,
    [ObjectType] [int] NULL DEFAULT (1),
    [ProcessRunID] [bigint] NULL,
    [RefreshRunID] [nvarchar](50) NULL,
    [RowMetadata] [varchar](max) NULL,
    [SourceName] [nvarchar](200) NULL,
    [SourceName_ID] [nvarchar](200) NULL,
    [SourceSchemaName] [nvarchar](200) NULL,
    [SourceTableName] [nvarchar](200) NULL,
    [SourceTargetColumns] [nvarchar](max) NULL,
    [SQLStatement] [nvarchar](max) NULL,
    [StatementDate] [datetime] NULL,
    [StatementID] [int] NULL,
    [StatementType] [int] NULL,
    [Status] [int] NULL,
    [StructuralModification] [int] NULL,
    [Tag] [nvarchar](500) NULL,
    [TagIn] [bit] NULL,
    [TargetSchemaName] [nvarchar](100) NULL,
    [TargetTableName] [nvarchar](100) NULL,
    [TotalRowCount] [bigint] NULL,
    [UpdatedAt] [datetime] NULL,
    [UpdatedAtDW] [varchar](15) NULL,
    [User_Key] [int] NULL,
    [User_lock_Key] [int] NULL,
    [VersionSequential] [int] NULL,
    CONSTRAINT [PK_Statement] PRIMARY KEY CLUSTERED ([Statement_Key] ASC)
);

CREATE TABLE [dbo].[Job] (
    [Agent_Key] [int] NULL,
    [AgentDevice_Key] [int] NULL,
    [AllTables] [int] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [DeviceID] [int] NULL,
    [DeviceName] [nvarchar](200) NULL,
    [DS_Agent] [int] NULL,
    [Enabled] [int] NULL,
    [EnableSchedule] [int] NULL DEFAULT (1),
    [Entity_Key] [int] NOT NULL,
    [EntityID] [nvarchar](200) NULL,
    [Frequency_BgDate] [nvarchar](200) NULL,
    [Frequency_BgTime] [nvarchar](200) NULL,
    [Frequency_Daily] [nvarchar](200) NULL,
    [Frequency_Days] [nvarchar](200) NULL,
    [Frequency_Duration] [int] NULL,
    [Frequency_Interval] [nvarchar](200) NULL,
    [Frequency_Monthly] [nvarchar](200) NULL,
    [Frequency_Monthly_Day] [nvarchar](200) NULL,
    [Frequency_Recur_Every] [nvarchar](200) NULL,
    [Frequency_Repeat_Every] [nvarchar](200) NULL,
    [Frequency_Stop_Running] [int] NULL,
    [Frequency_Type] [nvarchar](200) NULL,
    [Frequency_Weekly] [nvarchar](200) NULL,
    [JOB_KEY] [int] NULL,
    [JobType] [nvarchar](200) NULL,
    [LatestDateTimeEnd] [datetime] NULL,
    [LatestDateTimeStart] [datetime] NULL,
    [LineOwnerID] [varchar](15) NULL,
    [LoadType] [int] NULL,
    [Name_Job] [nvarchar](200) NULL,
    [NextDateTimeStart] [datetime] NULL,
    [NextRun_DT_UI] [datetime2] NULL,
    [NowDateTimeUpdate] [datetime] NULL,
    [RunMissedJobs] [int] NULL DEFAULT (1),
    [Status] [int] NULL,
    [UpdatedAt] [datetime] NULL,
    [WD_Alert] [bit] NULL,
    [WD_LastNotification] [datetime] NULL,
    [WD_LastRunChecked] [datetime] NULL,
    CONSTRAINT [PK_Job] PRIMARY KEY CLUSTERED ([Entity_Key] ASC, [Job_Key] ASC)
);

CREATE TABLE [dbo].[JobStep] (
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [Enabled] [int] NULL,
    [Entity_Key] [int] NULL,
    [Job_Key] [int] NULL,
    [LineID] [int] NULL,
    [LineOwnerID] [varchar](15) NULL,
    [Script_Key] [int] NULL,
    [Statement_ID] [int] NULL,
    [Statement_Key] [int] NULL,
    [Status] [int] NULL,
    [Type] [int] NULL,
    [UpdatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[Script] (
    [Agent_Key] [int] NULL,
    [AgentDevice_Key] [int] NULL,
    [Analytics_Key] [int] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [Desc] [nvarchar](max) NULL,
    [DeviceName] [nvarchar](200) NULL,
    [Enabled] [int] NULL,
    [Entity_Key] [int] NOT NULL,
    [LineOwnerID] [varchar](15) NULL,
    [ObjectID] [int] NULL,
    [ObjectType] [int] NULL,
    [PyCode] [varchar](max) NULL,
    [PyRequirements] [varchar](max) NULL,
    [RowMetadata] [varchar](max) NULL,
    [Script_Key] [int] NOT NULL,
    [ScriptName] [nvarchar](200) NULL,
    [SPName] [nvarchar](200) NULL,
    [SPParameters] [nvarchar](max) NULL,
    [Status] [int] NULL,
    [Tag] [nvarchar](500) NULL,
    [TagIn] [bit] NULL DEFAULT (1),
    [Timeout] [int] NULL,
    [Type] [int] NOT NULL,
    [UpdatedAt] [datetime] NULL,
    CONSTRAINT [PK_Script] PRIMARY KEY CLUSTERED ([Entity_Key] ASC, [Type] ASC, [Script_Key] ASC)
);

CREATE TABLE [dbo].[AgentProtocol] (
    [AgentProtocol_Key] [int] IDENTITY(1,1) NOT NULL,
    [AgentDevice_Key] [int] NULL DEFAULT (-2),
    [Comment] [varchar](250) NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [DeviceName] [nvarchar](200) NULL,
    [Enabled] [bit] NULL,
    [End_All_PID] [int] NULL,
    [End_This_PID] [int] NULL,
    [Entity_Key] [int] NULL,
    [EntityID] [nvarchar](200) NULL,
    [Job_Key] [int] NULL,
    [LastRefreshBg] [datetime] NULL,
    [LastRun_DT] [datetime] NULL,
    [LineOwnerID] [varchar](15) NULL,
    [NextRun_DT] [datetime] NULL,
    [NextRun_DT_UI] [datetime2] NULL,
    [ObjectID] [int] NULL,
    [ObjectType] [int] NULL,
    [PID] [int] NULL,
    [ProcessRunID] [bigint] NULL,
    [ReceivedAt_DT] [datetime] NULL,
    [RefreshRunID] [nvarchar](50) NULL,
    [RequestCode] [int] NULL,
    [RequestCommand] [nvarchar](max) NULL,
    [Return] [nvarchar](max) NULL,
    [ReturnCode] [int] NULL,
    [Sequential] [int] NULL,
    [Statement] [bigint] NULL,
    [Status] [int] NULL,
    [UpdatedAt] [datetime] NULL,
    [User_Key] [int] NULL,
    CONSTRAINT [AgentProtocol_Key] PRIMARY KEY CLUSTERED ([AgentProtocol_Key] DESC)
);

CREATE TABLE [dbo].[Settings] (
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [Metadata_Key] [int] NULL,
    [Name] [nvarchar](200) NULL,
    [UpdatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[AnalyticsSettings] (
    [Analytics_Key] [int] IDENTITY(1,1) NOT NULL,
    [Alias] [varchar](100) NULL,
    [AuthenticationType] [int] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [Entity_Key] [int] NULL,
    [RefreshToken] [varchar](max) NULL,
    [Type] [int] NULL,
    [UpdatedAt] [datetime] NULL,
    CONSTRAINT [PK_AnalyticsSettings] PRIMARY KEY CLUSTERED ([Analytics_Key] ASC)
);

-- the agents' table of older versions, still written when an entity activates its local agent (Default.SetAgent)
CREATE TABLE [dbo].[Agent] (
    [AgentDevice_Key] [int] IDENTITY(1,1) NOT NULL,
    [Entity_Key] [int] NULL,
    [EntityID] [nvarchar](200) NULL,
    [Activation] [datetime] NULL,
    [LastBoot] [datetime] NULL,
    [DeviceName] [nvarchar](200) NULL,
    [RemoteAccess] [bit] NULL,
    [Status] [int] NULL,
    [Enabled] [bit] NULL,
    CONSTRAINT [PK_Agent] PRIMARY KEY CLUSTERED ([AgentDevice_Key] ASC)
);

-- created by the upgrade ladder and the control-table DDL
CREATE TABLE [dbo].[zLog_TableStats] (
    [zLog_TableStats_Key] [int] IDENTITY(1,1) NOT NULL,
    [TableName] [nvarchar](max) NULL,
    [RefreshRunID] [nvarchar](max) NULL,
    [EntityID] [nvarchar](max) NULL,
    [Entity_Key] [int] NULL,
    [DTBegin] [datetime] NULL DEFAULT (getdate()),
    [DTEnd] [datetime] NULL,
    [RowsBefore] [int] NULL,
    [RowsDeleted] [int] NULL,
    [RowsUpdated] [int] NULL,
    [RowsKept] [int] NULL,
    [RowsInserted] [int] NULL,
    [RowsAfter] [int] NULL,
    [RefreshCriteria] [nvarchar](max) NULL,
    [StatementID] [int] NULL,
    [ObjectTID] [int] NULL,
    [ProcessRunID] [bigint] NULL
);

CREATE TABLE [dbo].[zLog_ETL] (
    [zLog_ETL_Key] [int] IDENTITY(1,1) NOT NULL,
    [DeviceUserName] [nvarchar](max) NULL,
    [Entity_Key] [int] NULL,
    [EntityID] [nvarchar](max) NULL,
    [RefreshRunID] [nvarchar](max) NULL,
    [Job_Key] [int] NULL,
    [User_Key] [int] NULL,
    [DateTime] [datetime] NULL DEFAULT (getdate()),
    [Desc] [nvarchar](max) NULL,
    [SDescription] [nvarchar](max) NULL,
    [SourceError] [nvarchar](max) NULL,
    [ResultType] [int] NULL,
    [MT] [int] NULL,
    [StatementID] [int] NULL,
    [ObjectTID] [int] NULL,
    [ProcessRunID] [bigint] NULL,
    [ObjectType] [int] NULL,
    [ObjectID] [int] NULL,
    [ObjectStats_Key] [int] NULL,
    [DateTime_UI] [datetime2] NULL,
    CONSTRAINT [zLog_ETL_Key] PRIMARY KEY ([zLog_ETL_Key])
);

CREATE TABLE [dbo].[zEntityAttribute] (
    [zEntityAttribute_Key] [int] IDENTITY(1,1) NOT NULL,
    [EntityID] [nvarchar](max) NULL,
    [Entity_Key] [int] NULL,
    [PnLType] [nvarchar](max) NULL,
    [FYrStart_Int2] [int] NULL,
    [CYE_Value] [nvarchar](max) NULL,
    [ReportingDateSelection] [int] NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate())
);

CREATE TABLE [dbo].[zScriptCommand] (
    [zScriptCommand_Key] [int] IDENTITY(1,1) NOT NULL,
    [RefreshRunID] [nvarchar](max) NULL,
    [Name] [nvarchar](max) NULL,
    [Type] [int] NULL,
    [Command] [nvarchar](max) NULL,
    [SP_Command] [nvarchar](max) NULL,
    [Enabled] [int] NULL,
    [Status] [int] NULL,
    [DTRequest] [datetime] NULL,
    [DescLog] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [ProcessRunID] [bigint] NULL
);

CREATE TABLE [dbo].[zProcessRunID] (
    [ProcessRunID] [bigint] IDENTITY(1,1) NOT NULL,
    [Control] [nvarchar](max) NULL,
    CONSTRAINT [PK_zProcessRunID] PRIMARY KEY ([ProcessRunID])
);

CREATE TABLE [dbo].[Tag] (
    [Tag_Key] [int] IDENTITY(1,1) NOT NULL,
    [TagID] [nvarchar](max) NULL,
    [TagDesc] [nvarchar](max) NULL,
    [CreatedAt] [datetime] NULL,
    [UpdatedAt] [datetime] NULL,
    [Entity_Key] [int] NULL,
    CONSTRAINT [TagID_UQ] UNIQUE ([TagID])
);

CREATE TABLE [dbo].[StatementColumn] (
    [StatementColumn_Key] [int] IDENTITY(1,1) NOT NULL,
    [Entity_Key] [int] NOT NULL,
    [StatementID] [int] NOT NULL,
    [ColumnID] [int] NOT NULL,
    [SourceColumnName] [nvarchar](max) NULL,
    [SourceType] [nvarchar](max) NULL,
    [SourceTypeMirrored] [nvarchar](max) NULL,
    [SourcePK] [bit] NOT NULL,
    [SourcePKSequence] [int] NULL,
    [TempType] [nvarchar](max) NULL,
    [TempForceVMax] [bit] NOT NULL,
    [TransformSQL] [nvarchar](max) NULL,
    [TargetColumnName] [nvarchar](max) NULL,
    [TargetType] [nvarchar](max) NULL,
    [TargetIsNulls] [bit] NULL,
    [TargetPK] [bit] NOT NULL,
    [TargetPKSequence] [int] NULL,
    [Load_FilterValue] [nvarchar](max) NULL,
    [Load_ReplaceFilter] [int] NULL,
    [Load_UpsertFilter] [int] NULL,
    [Load_FilterOperator] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [RowMetadata] [nvarchar](max) NULL,
    [LineOwnerID] [nvarchar](max) NULL,
    CONSTRAINT [PK_StatementColumn] PRIMARY KEY ([StatementColumn_Key])
);

CREATE TABLE [dbo].[EntityUserSession] (
    [Entity_Key] [int] NOT NULL,
    [EntityID] [nvarchar](max) NULL,
    [User_Key] [int] NOT NULL,
    [RunID] [nvarchar](max) NULL,
    [ActiveAt] [datetime] NULL,
    [UpdatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[DealingProtocol] (
    [DealingProtocol_Key] [int] IDENTITY(1,1) NOT NULL,
    [Entity_Key] [int] NOT NULL,
    [Job_Key] [int] NULL,
    [DataSource_Key] [int] NULL,
    [EntityID] [nvarchar](max) NULL,
    [RequestCode] [int] NULL,
    [RequestCommand] [nvarchar](max) NULL,
    [ReturnCode] [int] NULL,
    [RefreshRunID] [nvarchar](max) NULL,
    [PID] [int] NULL,
    [Demandant_PID] [int] NULL,
    [Demandant_DeviceName] [nvarchar](max) NULL,
    [DeviceName] [nvarchar](max) NULL,
    [DeviceID] [nvarchar](max) NULL,
    [Return] [nvarchar](max) NULL,
    [Evolution] [nvarchar](max) NULL,
    [Status] [int] NULL,
    [End_This_PID] [int] NULL,
    [End_All_PID] [int] NULL,
    [AgentDevice_Key] [int] NULL,
    [ReceivedAt_DT] [datetime] NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL,
    [ProcessRunID] [bigint] NULL,
    [ObjectType] [int] NULL,
    [ObjectID] [int] NULL,
    [User_Key] [int] NULL,
    [LineOwnerID] [nvarchar](max) NULL,
    [AgentProtocol_Key] [int] NULL,
    [Sequential] [int] NULL,
    CONSTRAINT [DealingProtocol_Key] PRIMARY KEY ([DealingProtocol_Key])
);

CREATE TABLE [dbo].[PublicKey] (
    [PublicKey_Key] [int] IDENTITY(1,1) NOT NULL,
    [Alias] [nvarchar](max) NULL,
    [URL] [nvarchar](max) NULL,
    [PublicKeyString] [nvarchar](max) NOT NULL
);

CREATE TABLE [dbo].[zLog_ObjectStats] (
    [zLog_ObjectStats_Key] [int] IDENTITY(1,1) NOT NULL,
    [ObjectName] [nvarchar](max) NULL,
    [Status] [int] NULL,
    [Step] [int] NULL,
    [ObjectType] [int] NULL,
    [ObjectID] [int] NULL,
    [Entity_Key] [int] NULL,
    [EntityID] [nvarchar](max) NULL,
    [RefreshRunID] [nvarchar](max) NULL,
    [DTBegin] [datetime] NULL,
    [DTSPrepare] [datetime] NULL,
    [DTSLoad] [datetime] NULL,
    [DTSAdequacy] [datetime] NULL,
    [DTSTransformation] [datetime] NULL,
    [DTSProcessed] [datetime] NULL,
    [DTEnd] [datetime] NULL,
    [DeviceID] [nvarchar](max) NULL,
    [RecCount] [int] NULL,
    [RowsBefore] [int] NULL,
    [RowsDeleted] [int] NULL,
    [RowsUpdated] [int] NULL,
    [RowsKept] [int] NULL,
    [RowsInserted] [int] NULL,
    [RowsAfter] [int] NULL,
    [RefreshCriteria] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL,
    [ProcessRunID] [bigint] NULL,
    [index] [int] NULL,
    [AgentDevice_Key] [int] NULL
);

CREATE TABLE [dbo].[EntityTag] (
    [EntityTag_Key] [int] NULL,
    [TagID] [nvarchar](max) NULL,
    [TagAlias] [nvarchar](max) NULL,
    [TagDesc] [nvarchar](max) NULL,
    [Entity_Key] [int] NULL,
    [CreatedAt] [datetime] NULL,
    [UpdatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[TemplateTag] (
    [TemplateTag_Key] [int] NULL,
    [TagID] [nvarchar](max) NULL,
    [TemplateAlias] [nvarchar](max) NULL,
    [TemplateDesc] [nvarchar](max) NULL,
    [CreatedAt] [datetime] NULL,
    [UpdatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[WorkToken] (
    [User_Key] [int] NULL,
    [Entity_Key] [int] NULL,
    [WorkToken] [nvarchar](max) NOT NULL DEFAULT (substring(CONVERT([varchar](40),newid()),(0),(40))),
    [WorkType] [int] NULL,
    [RefreshRunID] [nvarchar](max) NULL,
    [WorkCommand] [nvarchar](max) NULL,
    [WorkTitle] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [ProcessRunID] [bigint] NULL
);

CREATE TABLE [dbo].[DealingRequest] (
    [DealingRequest_Key] [int] IDENTITY(1,1) NOT NULL,
    [WorkToken] [nvarchar](max) NULL,
    [AgentDevice_KeyRequest] [int] NULL,
    [RequestRunID] [nvarchar](max) NULL,
    [RequestCode] [int] NULL,
    [RequestCommand] [nvarchar](max) NULL,
    [Request_PID] [int] NULL,
    [AgentDevice_KeyExecutor] [int] NULL,
    [Executor_PID] [int] NULL,
    [PID] [int] NULL,
    [ReturnCommand] [nvarchar](max) NULL,
    [ReturnCode] [int] NULL,
    [Status] [int] NULL,
    [End_This_PID] [int] NULL,
    [End_All_PID] [int] NULL,
    [ReceivedAt] [datetime] NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL,
    [ProcessRunID] [bigint] NULL,
    [ObjectType] [int] NULL,
    [ObjectID] [int] NULL,
    [LineOwnerID] [nvarchar](max) NULL,
    [DealingProtocol_Key] [int] NULL,
    CONSTRAINT [PK_DealingRequest] PRIMARY KEY ([DealingRequest_Key])
);

CREATE TABLE [dbo].[AnalyticsType] (
    [Name] [nvarchar](max) NULL,
    [Description] [nvarchar](max) NULL,
    [Type] [int] NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[AnalyticsBPISettings] (
    [Analytics_Key] [int] NULL,
    [Analytics_Name] [nvarchar](max) NULL,
    [AnalyticsServer_Key] [int] NULL,
    [AnalyticsServerTenant] [nvarchar](max) NULL,
    [AnalyticsServerClient_ID] [nvarchar](max) NULL,
    [AnalyticsServerClient_Secret] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL
);

CREATE TABLE [dbo].[AnalyticsServer] (
    [AnalyticsServer_Key] [int] NULL,
    [AnalyticsServer_Name] [nvarchar](max) NULL,
    [AnalyticsServerURL] [nvarchar](max) NULL,
    [AnalyticsServerUsername] [nvarchar](max) NULL,
    [AnalyticsServerPasswordE] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL DEFAULT (getdate())
);

CREATE TABLE [dbo].[DataWarehouseDictionary] (
    [DataWarehouse_Key] [int] NOT NULL,
    [Entity_Key] [int] NOT NULL,
    [MetadataDictionary] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [CreatedAt] [datetime] NULL,
    [UpdateMDictionary] [datetime] NULL,
    [Tag] [nvarchar](max) NULL,
    [MetadataETLVersion] [char](12) NULL
);

CREATE TABLE [dbo].[Email] (
    [Mail_Key] [int] IDENTITY(1,1) NOT NULL,
    [Entity_Key] [int] NOT NULL,
    [Host_Name] [nvarchar](max) NULL,
    [Type] [int] NOT NULL,
    [CredentialType] [int] NOT NULL,
    [Port] [int] NOT NULL,
    [User_Name] [nvarchar](max) NULL,
    [UserPassword] [nvarchar](max) NULL,
    [UserPasswordE] [nvarchar](max) NULL,
    [AlwaysSendToEmail] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT (getdate()),
    [CreatedAt] [datetime] NULL DEFAULT (getdate()),
    [SendEmailToSales] [nvarchar](max) NULL,
    [SendEmailToTech] [nvarchar](max) NULL
);

CREATE TABLE [dbo].[DataWarehouse_Info] (
    [DataWarehouse_Key] [int] NOT NULL,
    [Entity_Key] [int] NOT NULL,
    [Collation] [nvarchar](max) NULL,
    [RecoveryModel] [nvarchar](max) NULL,
    [CompatibilityLevel] [int] NOT NULL,
    [UserAccess] [nvarchar](max) NULL,
    [ReadOnly] [bit] NULL,
    [AutoShrink] [bit] NULL,
    [AutoClose] [bit] NULL,
    [Encrypted] [bit] NULL,
    [DBCreate_date] [datetime] NULL,
    [DBSizeMB] [decimal](18,2) NULL,
    [DBUsedMB] [decimal](18,2) NULL,
    [DBFreeMB] [decimal](18,2) NULL,
    [LogSizeMB] [decimal](18,2) NULL,
    [UpdatedAt] [datetime] NULL DEFAULT (getdate()),
    [CreatedAt] [datetime] NULL DEFAULT (getdate())
);

CREATE TABLE [dbo].[AgentDevice] (
    [AgentDevice_Key] [int] IDENTITY(1,1) NOT NULL,
    [User_Key] [int] NOT NULL,
    [ExePath] [nvarchar](max) NULL,
    [NetworkPath] [nvarchar](max) NULL,
    [AgentType] [nvarchar](max) NOT NULL DEFAULT (N'C'),
    [LastRun] [datetime] NULL,
    [DeviceFullName] [nvarchar](max) NOT NULL,
    [Alias] [nvarchar](max) NULL,
    [ETLVersion] [nvarchar](max) NULL,
    [HDSizeMB] [decimal](18,2) NULL,
    [HDUsedMB] [decimal](18,2) NULL,
    [HDFreeMB] [decimal](18,2) NULL,
    [CurrentPath] [nvarchar](max) NULL,
    [DriveLetter] [nvarchar](max) NULL,
    [EnvironmentInfo] [nvarchar](max) NULL,
    [UpdatedAt] [datetime] NULL,
    [Enabled] [bit] NULL DEFAULT (1),
    [Version] [varchar](20) NULL,
    [MasterDefault] [bit] NULL,
    [ServiceVersion] [varchar](20) NULL
);

CREATE TABLE [dbo].[EntityAgentDevice] (
    [EntityAgentDevice_Key] [int] IDENTITY(1,1) NOT NULL,
    [IsDefault] [bit] NOT NULL,
    [Entity_Key] [int] NULL,
    [AgentDevice_Key] [int] NULL,
    [Token] [nvarchar](max) NULL,
    [ExpiresTokenDate] [datetime] NULL,
    [LastRun] [datetime] NULL,
    [LastAssign] [datetime] NULL,
    CONSTRAINT [PK_EntityAgentDevice] PRIMARY KEY ([EntityAgentDevice_Key])
);

CREATE SEQUENCE [dbo].[UniqueRunIDInstance] AS BIGINT START WITH 10 INCREMENT BY 1 MINVALUE 1 NO MAXVALUE CACHE 10;
CREATE SEQUENCE [dbo].[UniqueProcessRunID] AS BIGINT START WITH 11 INCREMENT BY 1 MINVALUE 1 NO MAXVALUE CACHE 10;

INSERT [dbo].[AnalyticsType] ([Type], [Name], [Description], [UpdatedAt], [CreatedAt]) VALUES (1, N'Tableau', NULL, NULL, NULL);
INSERT [dbo].[AnalyticsType] ([Type], [Name], [Description], [UpdatedAt], [CreatedAt]) VALUES (2, N'Power BI', NULL, NULL, NULL);
INSERT [dbo].[PublicKey] ([Alias], [URL], [PublicKeyString]) VALUES (N'pelvotoretlplus', N'https://downloads.vendor.example/etl_plus/PelvoTor%20ETL%20Plus.exe', N'');
INSERT [dbo].[PublicKey] ([Alias], [URL], [PublicKeyString]) VALUES (N'pelvotoretlplus32', N'https://downloads.vendor.example/etl_plus/32bits/PelvoTor%20ETL%20Plus.exe', N'');
INSERT [dbo].[PublicKey] ([Alias], [URL], [PublicKeyString]) VALUES (N'PelvoTorAgentService', N'https://downloads.vendor.example/etl_plus/PelvoTorAgentService.exe', N'');

SET IDENTITY_INSERT [dbo].[DataWarehouse] ON;
INSERT INTO [dbo].[DataWarehouse] ([DataWarehouse_Key], [ServerName], [DBName], [Schema], [Username], [PasswordE], [AuthenticationType], [Enabled], [MultiTenant], [SqlConnString])
    VALUES (1, N'127.0.0.1,14330', N'EvveRoDW', N'dbo', N'sa', N'', 1, 1, 0,
        'Data Source=127.0.0.1,14330;Initial Catalog=EvveRoDW;User ID=sa;Password=standin;Encrypt=False');
SET IDENTITY_INSERT [dbo].[DataWarehouse] OFF;

SET IDENTITY_INSERT [dbo].[User] ON;
INSERT INTO [dbo].[User] ([User_Key], [UserName], [UserToken], [UserPasswordE], [UserType], [Enabled], [DataWarehouse_Key], [Entity_Default], [IsDesktopUser], [IsWebUser], [IsExcelUser])
    VALUES (1, N'admin', N'admin', NULL, 99, 1, 1, 1, 1, 0, 0);
SET IDENTITY_INSERT [dbo].[User] OFF;

SET IDENTITY_INSERT [dbo].[Entity] ON;
INSERT INTO [dbo].[Entity] ([Entity_Key], [Name_Entity], [EntityID], [Enabled], [User_Owner_Key], [User_lock_Key], [User_Key], [DataWarehouse_Key], [DebugLevel], [Locked], [LocalExecution], [MetadataETLVersion], [EntityEmailUsername])
    VALUES (1, N'EvveRo', N'1', 1, 1, 0, 1, 1, 0, 0, 1, '2026.08.046', N'admin');
SET IDENTITY_INSERT [dbo].[Entity] OFF;

INSERT INTO [dbo].[EntityUser] ([Entity_Key], [EntityID], [User_Key], [ActiveAt]) VALUES (1, N'1', 1, getdate());

-- job 1 as the Jobs window writes a new one (DSJobs.Create_Job, Save_Job): on the master device (-1), starting today
INSERT INTO [dbo].[Job] ([Entity_Key], [Job_Key], [Name_Job], [Enabled], [DS_Agent], [JobType], [EntityID], [LoadType], [Frequency_Type], [Frequency_BgDate], [Frequency_BgTime],
        [Frequency_Interval], [Frequency_Repeat_Every], [Frequency_Monthly_Day], [Frequency_Weekly], [Frequency_Monthly], [Frequency_Daily], [Frequency_Recur_Every],
        [Frequency_Duration], [Frequency_Stop_Running], [AllTables], [DeviceName], [Status], [AgentDevice_Key], [NextDateTimeStart], [LineOwnerID], [EnableSchedule], [RunMissedJobs])
    VALUES (1, 1, N'Job #1', 1, 1, N'0', N'1', 0, N'R', CONVERT(nvarchar(10), getdate(), 23), N'03:30:00', N'D', N'1', N'DFI-Sun', N'0000000', N'000000000000',
        N'0000000000000000000000000000000', 0, 0, 0, 1, N'', 0, -1, CAST(CONVERT(nvarchar(10), getdate(), 23) + N' 03:30:00' AS datetime), 'HS-26092001', 1, 1);
