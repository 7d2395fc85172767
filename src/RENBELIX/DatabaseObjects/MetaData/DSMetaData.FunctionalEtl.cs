/*
 * Brings the metadata database's schema up to the running program's version in place, through one
 * static method that takes two version numbers and an optional ForceAll flag. Control moves down a
 * chain of nested probes. Each ExecuteScalar check against INFORMATION_SCHEMA.COLUMNS,
 * sys.indexes, sys.sequences or OBJECT_ID decides whether the next batch is sent, so the nesting
 * fixes both which steps run and in what order. Later batches rely on columns and tables that
 * earlier ones create, and the sequence steps write key values read by ExecuteScalar into the SQL
 * they create.
 */
using ds.tools.lib;
using System;
using System.Data;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.Data.SqlClient;
using System.Windows.Forms;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    /// <summary>
    /// Holds the upgrade of the metadata database. All work goes through
    /// MainConnector.MetaDataSystem except the password pass, which opens its own SqlConnection.
    /// </summary>
    partial class DSMetaData
    {
        /// <summary>
        /// Upgrades the metadata schema step by step. Most steps are guarded by a probe for an
        /// object that the step itself creates, so normally each step runs once. ForceAll
        /// short-circuits every probe and version check, so each step is sent even where its
        /// objects already exist.
        /// </summary>
        public static string BuildFunctionalEtlMetada(long currETLplusVersion, long MetaDataVersion, bool ForceAll = false)
        {
            // Command holds the most recent batch built as a string. It stays empty when nothing
            // below runs, and it is what the method returns.
            String Command = "";
            // Upgrade work starts only when the stored metadata version is below the running
            // program's version, or when ForceAll is set. With equal or newer metadata nothing
            // runs and an empty string is returned.
            if (MetaDataVersion < currETLplusVersion | ForceAll)
            {
                // Every later step sits inside this gate. It opens whenever the metadata version
                // is below the program version, under ForceAll, or while dbo.Script lacks a
                // Timeout column. The probe counts as found only when it returns 1.
                if (ForceAll || MetaDataVersion < currETLplusVersion ||  MainConnector.MetaDataSystem.  ExecuteScalar("SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK)  WHERE " +
                                       @"table_name = N'Script' AND TABLE_SCHEMA = N'dbo' AND column_name = N'Timeout'") != 1)
                {
                    // This column is added first. A later version upgrade or ForceAll reaches the
                    // remaining steps again, even after a step below fails.
                    MainConnector.MetaDataSystem.ExecuteNonQuery (@"ALTER TABLE[Script] ADD[Timeout] int NULL;");

                    // Guards the batch that adds AnalyticsSettings.RefreshToken, creates Tag and
                    // adds the DataSource, Script, Entity and dealing columns. The rest of the
                    // upgrade is nested under this probe as well.
                    if (ForceAll || (MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK)  WHERE table_name = N'Tag' AND TABLE_SCHEMA = N'AnalyticsSettings' AND column_name = N'RefreshToken'") != 1))
                    {
                        // Tag.TagID is unique and holds at most 3 characters, so two tags cannot
                        // share an ID.
                        MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                    ALTER TABLE [AnalyticsSettings] ADD [RefreshToken][VARCHAR](MAX) NULL;GO;
                    CREATE TABLE [Tag](
						                    [Tag_Key] [int] IDENTITY(1,1) NOT NULL,
						                    [TagID] [nvarchar](3) NULL,
						                    [TagDesc] [nvarchar](255) NULL,
						                    [CreatedAt] [datetime] NULL,
						                    [UpdatedAt] [datetime] NULL,
						                    [Entity_Key] [int] NULL,
                    CONSTRAINT [TagID_UQ] UNIQUE NONCLUSTERED 
                    (
						                    [TagID] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
                    ) ON [PRIMARY];GO;
                    ALTER TABLE [DataSource] ADD [ApiExMainJson][varchar] (max) NULL;GO;
                    ALTER TABLE [DataSource] ADD [ApiExColumnsJson][varchar] (max) NULL;GO;
                    ALTER TABLE [Script] ADD [PyCode][VARCHAR](MAX) NULL;GO;
                    ALTER TABLE [Script] ADD [PyRequirements][VARCHAR](MAX) NULL;GO;
                    ALTER TABLE [DataSource] ADD [DefaultForTypeID][int] NULL;GO;
                    ALTER TABLE [AgentProtocol] ADD [User_Key][int] NULL;GO;
                    ALTER TABLE [Entity] ADD [DebugOptions][varchar](20) NULL;GO;
                    ALTER TABLE [DataSource] ADD [ClientId][nvarchar] (255) NULL;GO;
                    ALTER TABLE [DataSource] ADD [SecretId][nvarchar] (255) NULL;GO;
                    ALTER TABLE [DealingRequest] ADD [DealingProtocol_Key][int] NULL;GO; ");

                        // AgentProtocol_Key on DealingProtocol is added by the batch just below,
                        // so this probe closes itself after one successful pass. The index and key
                        // rebuild that follows runs only in that same pass.
                        if (ForceAll || (MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'DealingProtocol' AND column_name = N'AgentProtocol_Key' AND TABLE_SCHEMA = N'dbo'") != 1))
                        {
                            // DealingProtocol gets AgentProtocol_Key and Sequential in one ALTER.
                            // If either already exists, SQL Server adds neither.
                            MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                    ALTER TABLE [DealingProtocol] ADD [AgentProtocol_Key][int] NULL, [Sequential][int] NULL;GO;
                    ALTER TABLE [AgentProtocol] ADD [Sequential][int] NULL;GO;
                    ALTER TABLE [DealingRequest] ADD [DealingProtocol_Key][int] NULL;GO; ");
                            // Each primary key is dropped and re-added under the same constraint
                            // name, so the DROP must come before its ADD. The re-added keys are
                            // clustered on the key column in descending order, which stores the
                            // newest rows first. ONLINE = OFF means each table is locked while its
                            // clustered key is rebuilt.
                            MainConnector.MetaDataSystem.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX[DSX_zLog_ETL_ProcessRun] ON[dbo].[zLog_ETL]
		                                                (
		                                                    [ProcessRunID] DESC
		                                                )
		                                                INCLUDE([zLog_ETL_Key], [DateTime], [Entity_Key], [ResultType]) 
		                                                    WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, 
		                                                    DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, 
		                                                    ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY];
		                                             GO;
		                                            CREATE NONCLUSTERED INDEX [DSX_zLog_ObjectStats] ON [dbo].[zLog_ObjectStats]
		                                            (
			                                            [ProcessRunID] DESC
		                                            )
		                                            INCLUDE([zLog_ObjectStats_Key],[UpdatedAt],[Entity_Key],[ObjectType],[ObjectID]) 
		                                                    WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, 
		                                                    DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, 
		                                                    OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
		                                            GO;
		                                            ALTER TABLE [dbo].[DealingRequest] DROP CONSTRAINT [PK_DealingRequest] WITH ( ONLINE = OFF )
		                                           GO;

		                                            ALTER TABLE [dbo].[DealingRequest] ADD  CONSTRAINT [PK_DealingRequest] PRIMARY KEY CLUSTERED 
		                                            (
			                                            [DealingRequest_Key] DESC
		                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
		                                           GO;
		                                            ALTER TABLE [dbo].[DealingProtocol] DROP CONSTRAINT [DealingProtocol_Key] WITH ( ONLINE = OFF )
		                                            GO;


		                                            ALTER TABLE [dbo].[DealingProtocol] ADD  CONSTRAINT [DealingProtocol_Key] PRIMARY KEY CLUSTERED 
		                                            (
			                                            [DealingProtocol_Key] DESC
		                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]

		                                            ALTER TABLE [dbo].[AgentProtocol] DROP CONSTRAINT [AgentProtocol_Key] WITH ( ONLINE = OFF )
		                                            GO;


		                                            ALTER TABLE [dbo].[AgentProtocol] ADD  CONSTRAINT [AgentProtocol_Key] PRIMARY KEY CLUSTERED 
		                                            (
			                                            [AgentProtocol_Key] DESC
		                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
		                                            GO;
		                                            CREATE NONCLUSTERED INDEX[DSX_zLog_ETL_ProcessRun] ON[dbo].[zLog_ETL]
		                                                (
		                                                    [ProcessRunID] DESC
		                                                )
		                                                INCLUDE([zLog_ETL_Key], [DateTime], [Entity_Key], [ResultType]) 
		                                                    WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, 
		                                                    DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, 
		                                                    ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY];
		                                             GO;
		                                                CREATE NONCLUSTERED INDEX[DSX_AgentProtocol_ProcessRunID] ON[dbo].[AgentProtocol]
		                                                (
		                                                    [ProcessRunID] DESC
		                                                )
		                                                INCLUDE([AgentProtocol_Key], [UpdatedAt], [Entity_Key], [RefreshRunID]) 
		                                                    WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, 
		                                                    DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, 
		                                                    ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY];
		                                                     GO;
		                                                CREATE NONCLUSTERED INDEX[DSX_DealingRequest_ProcessRunID] ON[dbo].[DealingRequest]
		                                                (
		                                                    [ProcessRunID] DESC
		                                                )
		                                                INCLUDE([DealingRequest_Key], [UpdatedAt], [WorkToken], [RequestCode]) 
		                                                    WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, 
		                                                    DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, 
		                                                    ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY];

                                                    GO;
                                                CREATE NONCLUSTERED INDEX[DSX_DealingProtocol_ProcessRunID] ON[dbo].[DealingProtocol]
                                                (
                                                    [ProcessRunID] DESC
                                                )
                                                INCLUDE([DealingProtocol_Key], [UpdatedAt], [Entity_Key], [RequestCode]) 
                                                    WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, 
                                                    DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, 
                                                    ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY];
                                             GO;");

                            // Version 2026.6.44
                            if (ForceAll || (MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1
                            FROM sys.indexes
                            WHERE name = 'zLog_ObjectStats_ProcessRunID'
                              AND object_id = OBJECT_ID('dbo.zLog_ObjectStats')") != 1))
                            {
                                // Runs while the zLog_ObjectStats_ProcessRunID index is absent.
                                // The batch creates that index inside its own IF NOT EXISTS, so
                                // one successful pass closes this probe. AgentDevice rows without
                                // an ETLVersion get DSConstantArea.ETLVersion. The primary key on
                                // zLog_ObjectStats is added only when the table has none, because
                                // a table can hold at most one primary key. Unlike the batches
                                // above, this call passes the metadata connection's command
                                // timeout, logging and retry settings.
                                MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                               ALTER TABLE [AgentProtocol] ADD [ObjectType][int] NULL;GO;
                                 ALTER TABLE [AgentProtocol] ADD [ObjectID][int] NULL;GO;

		                        ALTER TABLE [Statement] ADD [ExtractionSortExpression] [varchar](max) NULL;GO;
		                        ALTER TABLE [Statement] ADD [ExtractionSortType] [int] NULL;GO;

		                        ALTER TABLE [AgentDevice] ADD [MasterDefault][bit] NULL;GO;

		                        ALTER TABLE [DataSource] ADD [MetadataETLVersion] [char](12) NULL;GO;
		                        ALTER TABLE [DataWarehouseDictionary] ADD [MetadataETLVersion] [char](12) NULL;GO; 

		                        ALTER TABLE [AgentDevice] ADD [ETLVersion][varchar](20) NULL;GO;
		                        UPDATE [AgentDevice] SET [ETLVersion] = '" + DSConstantArea.ETLVersion + @"' WHERE [ETLVersion] IS NULL;GO;
		                        ALTER TABLE [AgentDevice] ADD [ServiceVersion][varchar](20) NULL;GO;

		                        IF NOT EXISTS (
		                            SELECT 1
		                            FROM sys.key_constraints kc
		                            WHERE kc.[type] = 'PK'
		                              AND kc.parent_object_id = OBJECT_ID('dbo.zLog_ObjectStats')
		                        )
		                        BEGIN
		                            ALTER TABLE dbo.zLog_ObjectStats
		                            ADD CONSTRAINT PK_zLog_ObjectStats
		                                PRIMARY KEY CLUSTERED (zLog_ObjectStats_Key);
		                        END;GO;

		                        IF NOT EXISTS (
		                            SELECT 1
		                            FROM sys.indexes
		                            WHERE name = 'zLog_ObjectStats_ProcessRunID'
		                              AND object_id = OBJECT_ID('dbo.zLog_ObjectStats')
		                        )
		                        BEGIN
		                            CREATE NONCLUSTERED INDEX zLog_ObjectStats_ProcessRunID
		                            ON dbo.zLog_ObjectStats (ProcessRunID, ObjectType, ObjectID)
		                            INCLUDE (Status, Step, UpdatedAt);
		                        END;
		                        GO;
		                        CREATE NONCLUSTERED INDEX DealingProtocol_RefreshRunID
		                        ON DealingProtocol (RefreshRunID DESC, ProcessRunID DESC);
		                        GO;
		                        CREATE NONCLUSTERED INDEX zLog_ETL_RefreshRunID
		                        ON zLog_ETL (RefreshRunID DESC, ProcessRunID DESC);
		                        GO;
		                        CREATE NONCLUSTERED INDEX AgentProtocol_RefreshRunID
		                        ON AgentProtocol (RefreshRunID DESC, ProcessRunID DESC);

		                        GO;

		                        CREATE INDEX zLog_ObjectStats_ProcessRunID_UpdatedAt
		                        ON zLog_ObjectStats (ProcessRunID desc, UpdatedAt desc)
		                        INCLUDE (Entity_Key,ObjectType,ObjectID);
		                          GO;
		                        CREATE NONCLUSTERED INDEX [Statements_ProcessRunID_UpdatedAt] ON [dbo].[Statement]
		                        (
			                        [Statement_Key] ASC,
			                        [UpdatedAt] desc,
			                        [ProcessRunID] desc,
			                        [Lock_PID] ASC
		                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF)


                        ", MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On);

                                // Many columns already exist from the Entity Job Auto Execute implementation (without hardcode)
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'EntityAgentDevice' AND column_name = N'EntityAgentDevice_Key' AND TABLE_SCHEMA = N'dbo'") != 1)
                                {
                                    // zLog_ETL.ObjectStats_Key is added as the very last step of
                                    // this block, so its presence means the block has finished.
                                    if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'zLog_ETL' AND column_name = N'ObjectStats_Key' AND TABLE_SCHEMA = N'dbo'") != 1)
                                    {
                                        // Entity.LocalExecution is added by the large batch
                                        // further down, so the timestamp batch runs only on
                                        // databases that have never reached that batch.
                                        if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'Entity' AND column_name = N'LocalExecution' AND TABLE_SCHEMA = N'dbo'") != 1)
                                        {
                                            // The order inside the batch is: add the columns, then
                                            // the getdate() defaults, then fill NULLs. A default
                                            // only covers rows inserted later, so the UPDATEs are
                                            // what give existing rows a value. Those rows get the
                                            // upgrade time as CreatedAt and UpdatedAt, not their
                                            // real creation time.
                                            Command = @"
                            ALTER TABLE [AgentProtocol] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [AnalyticsSettings] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [DataSource] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [DataWarehouse] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [Entity] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [EntityUser] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [Job] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [JobStep] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [Script] ADD [UpdatedAt][datetime] NULL, [CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [Settings] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [Statement] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [StatementColumn] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [User] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [zEntityAttribute] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [zScriptCommand] ADD [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL;GO;
                            ALTER TABLE [AgentProtocol] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [AnalyticsSettings] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [DataSource] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [DataWarehouse] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [Entity] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [EntityUser] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [Job] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [JobStep] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [Script] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [Settings] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [Statement] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [StatementColumn] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [User] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [zEntityAttribute] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            ALTER TABLE [zScriptCommand] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                            UPDATE [AgentProtocol] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [AnalyticsSettings] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [DataSource]  SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [DataWarehouse] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [Entity] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [EntityUser] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [Job] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [JobStep] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [Script] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [Settings] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [Statement] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [StatementColumn] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [User] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [zEntityAttribute] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [zScriptCommand] SET [CreatedAt] = getdate() WHERE [CreatedAt] is NULL;GO;
                            UPDATE [AgentProtocol] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [AnalyticsSettings] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [DataSource]  SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [DataWarehouse] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [Entity] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [EntityUser] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [Job] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [JobStep] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [Script] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [Settings] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [Statement] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [StatementColumn] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [User] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [zEntityAttribute] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;
                            UPDATE [zScriptCommand] SET [UpdatedAt] = getdate() WHERE [UpdatedAt] is NULL;GO;";

                                            // ExecuteCore gets only the text, without the timeout,
                                            // logging and retry arguments that the ExecuteNonQuery
                                            // calls in this method pass. A few steps below, in
                                            // this same block, Command is always given the
                                            // password-column batch, so this text is never what
                                            // the method returns. The password UPDATEs later set
                                            // UpdatedAt = getdate() on User, DataSource and
                                            // DataWarehouse rows, so they need the UpdatedAt
                                            // columns this batch creates, or an older schema that
                                            // already has them.
                                            MainConnector.MetaDataSystem.ExecuteCore(Command);
                                        }

                                        // Statement.isFreeze is added by this batch, so the probe
                                        // is false once it has run. Existing statements start with
                                        // 0.
                                        if (ForceAll || (MainConnector.MetaDataSystem.ExecuteScalar(@" SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE " +
                                   @"table_name = N'Statement' AND column_name = N'isFreeze' AND TABLE_SCHEMA = N'dbo'") != 1))
                                        {
                                            // The ten Entity page columns are added in a single
                                            // ALTER. If any one of them already exists, SQL Server
                                            // adds none of them.
                                            Command = @"ALTER TABLE [Statement] ADD [isFreeze][int] NULL;GO;
                            UPDATE [Statement] SET [isFreeze] = 0 WHERE [isFreeze] is NULL;GO;
                            ALTER TABLE [Entity] ADD Page_ETL_SavedAt[datetime] NULL,Page_ETL_EditingUser[int] NULL,Page_Source_SavedAt[datetime] NULL,Page_Source_EditingUser[int] NULL,
                            Page_Job_SavedAt[datetime] NULL,Page_Job_EditingUser[int] NULL, Page_Setting_SavedAt[datetime] NULL,Page_Setting_EditingUser[int] NULL,
                            Page_ClientInfo_SavedAt[datetime] NULL,Page_ClientInfo_EditingUser[int] NULL;GO;";
                                            // Inside the text, the isFreeze ADD comes before its
                                            // UPDATE, so the backfill has a column to write to.
                                            // The ten Entity page columns get no default and no
                                            // backfill, so existing entities read NULL in every
                                            // Page_*_SavedAt and Page_*_EditingUser column. As
                                            // with the timestamp batch, Command is assigned again
                                            // later in this block, so the method never returns
                                            // this text.
                                            MainConnector.MetaDataSystem.ExecuteCore(Command);
                                        }

                                        // Statement.Load_ReplaceColumn is added by this batch, so
                                        // the probe closes after one pass.
                                        if (ForceAll || (MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) " +
                                           @"WHERE table_name = N'Statement' AND column_name = N'Load_ReplaceColumn' AND TABLE_SCHEMA = N'dbo'") != 1))
                                        {
                                            // Load_ReplaceColumn and Load_UpsertColumn start as
                                            // copies of LoadCtrlColumn, so existing statements
                                            // keep the same control column for both load modes.
                                            // VersionSequential starts at 0.
                                            Command = @"ALTER TABLE [StatementColumn] ADD [Load_ReplaceFilter][int] NULL;GO;
                            ALTER TABLE [StatementColumn] ADD [Load_UpsertFilter][int] NULL;GO;
                            ALTER TABLE [Statement] ADD [Load_ReplaceColumn][nvarchar] (200) NULL;GO;
                            UPDATE [Statement] SET [Load_ReplaceColumn] = LoadCtrlColumn WHERE [Load_ReplaceColumn] is NULL;GO;
                            ALTER TABLE [Statement] ADD [Load_UpsertColumn][nvarchar] (200) NULL;GO;
                            UPDATE [Statement] SET [Load_UpsertColumn] = LoadCtrlColumn WHERE [Load_UpsertColumn] is NULL;GO;
                            ALTER TABLE [Statement] ADD [VersionSequential][int] NULL;GO;
                            UPDATE [Statement] SET [VersionSequential] = 0 WHERE [VersionSequential] is NULL;GO;";
                                            // The two UPDATEs read LoadCtrlColumn, so Statement
                                            // must already have that column for this batch to fill
                                            // Load_ReplaceColumn and Load_UpsertColumn. For
                                            // example, a statement whose LoadCtrlColumn is
                                            // 'ModifiedOn' ends up with 'ModifiedOn' in both new
                                            // columns. One with a NULL LoadCtrlColumn stays NULL
                                            // in both, because copying NULL into a NULL column
                                            // changes nothing. The two new StatementColumn filter
                                            // columns get neither a default nor a backfill.
                                            MainConnector.MetaDataSystem.ExecuteCore(Command);
                                        }

                                        // THE END OF REQUIED BLOCK FOR COMPATIBILITY WITH ALL VERSIONS  ==============================================================================================

                                        Command = @"ALTER TABLE [user] ADD [UserPasswordE]nvarchar(150) NULL;GO;
                        ALTER TABLE [DataSource] ADD [PasswordE]nvarchar(400) NULL;GO;
                        ALTER TABLE [DataWarehouse] ADD [PasswordE]nvarchar(400) NULL;GO;
                        ALTER TABLE [Statement] ADD [TagIn] [bit] NULL;GO;
                        ALTER TABLE [DataSource] ADD [TagIn] [bit] NULL;GO;
                        ALTER TABLE [Script] ADD [TagIn] [bit] NULL;GO;
                        ALTER TABLE [Statement] ADD  CONSTRAINT [DF_Statement_TagIn]  DEFAULT ((1)) FOR [TagIn];GO;
                        ALTER TABLE [DataSource] ADD  CONSTRAINT [DF_DataSource_TagIn]  DEFAULT ((1)) FOR [TagIn];GO;
                        ALTER TABLE [Script] ADD  CONSTRAINT [DF_Script_TagIn]  DEFAULT ((1)) FOR [TagIn];GO;
                        UPDATE [Statement] SET TagIn = 1 WHERE TagIn IS NULL;GO;
                        UPDATE [DataSource]  SET TagIn = 1 WHERE TagIn IS NULL;GO;
                        UPDATE [Script] SET TagIn = 1 WHERE TagIn IS NULL;GO;
                        ALTER TABLE [DataSource] ADD [AllowUnsafeDownload][bit] NOT NULL DEFAULT 0;GO;";

                                        // The PasswordE and UserPasswordE columns must exist
                                        // before the encryption step below selects them.
                                        // AllowUnsafeDownload is NOT NULL with a default, so SQL
                                        // Server fills every existing row with 0 as it adds the
                                        // column. TagIn gets a default of 1 for new rows, and the
                                        // UPDATEs set 1 on existing ones.
                                        MainConnector.MetaDataSystem.ExecuteCore(Command);

                                        // Any failure in the encryption step is logged and the
                                        // upgrade carries on. Rows already encrypted keep their
                                        // values. Rows whose encrypted column is still NULL are
                                        // picked up by the same queries on a later run that
                                        // reaches this step.
                                        try
                                        {
                                            // A dedicated connection serves the readers, while the
                                            // UPDATEs go through MetaDataSystem. A SqlConnection
                                            // with an open DataReader cannot run another command
                                            // on itself.
                                            using (SqlConnection cn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                                            {
                                                // An error in one table's pass skips the tables
                                                // after it. The outer catch only sees errors raised
                                                // while building the connection.
                                                try
                                                {
                                                    // Open sits inside the inner try, so a failure to
                                                    // reach the server here is logged by the inner
                                                    // catch, and none of the three tables is processed
                                                    // on this pass. cn uses the connection string that
                                                    // MetaDataSystem exposes, so the readers and the
                                                    // writers reach the same database over two separate
                                                    // connections. cn begins no transaction, so each
                                                    // UPDATE below stands on its own.
                                                    cn.Open();
                                                    // User
                                                    SqlCommand cmd = new SqlCommand(@"
                                                    SELECT User_Key, [UserPassword] FROM [User] 
                                                            where [UserPasswordE] is NULL and [UserPassword] is not NULL and [UserPassword] <>''"
                                                        , cn)
                                                    {
                                                        CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                                                    };

                                                    // Only users with a non-empty plain password and no
                                                    // encrypted one are read. A rerun therefore does not
                                                    // encrypt a row twice, and users with an empty
                                                    // password stay without an encrypted value.
                                                    SqlDataReader sr = cmd.ExecuteReader();
                                                    // The loop reads the selected users one at a time
                                                    // and sends one UPDATE per row while the reader is
                                                    // still open, so 40 qualifying users cost 40 UPDATE
                                                    // round trips. Rows whose UserPasswordE is already
                                                    // set, or whose UserPassword is NULL or empty, never
                                                    // reach the loop. An exception inside the loop ends
                                                    // the whole pass, and the open reader is released
                                                    // when the using block disposes cn.
                                                    while (sr.Read())
                                                    {
                                                        // key holds the encrypted text of the current row
                                                        // only. Because it is declared inside the loop body,
                                                        // nothing from one user can carry over into the next
                                                        // user's UPDATE.
                                                        String key;
                                                        // A new RENBELIXCrypto is built for each row, so
                                                        // encrypting one password never depends on instance
                                                        // state left by the previous row. The DataSource and
                                                        // DataWarehouse loops below follow the same pattern.
                                                        RENBELIXCrypto dscript = new RENBELIXCrypto();

                                                        // User passwords go through Encrypt exactly as
                                                        // stored, without trimming, while the connection
                                                        // passwords below use PSencrypt on trimmed text.
                                                        key = dscript.Encrypt(sr.GetValue(1).ToString());
                                                        // The two parameters are bound to the UPDATE text by
                                                        // their names, @UserPasswordE and @User_Key, not by
                                                        // their slots in this array. Slot 0 carries the
                                                        // encrypted text and slot 1 the row key read from
                                                        // column 0 of the reader.
                                                        SqlParameter[] sp = new SqlParameter[2];
                                                        // The parameter is sized to 150 characters, the
                                                        // width of User.UserPasswordE, so the encrypted text
                                                        // must fit in 150.
                                                        sp[0] = new SqlParameter("@UserPasswordE", SqlDbType.VarChar, 150) { Value = key };
                                                        // The key is passed back exactly as read, so the
                                                        // UPDATE touches only the row the reader returned.
                                                        sp[1] = new SqlParameter("@User_Key", SqlDbType.Int) { Value = sr.GetValue(0) };

                                                        // This call passes 0 and two false flags where the
                                                        // late upgrade steps pass 0, true, true, and the
                                                        // array sp supplies the values. UpdatedAt is stamped
                                                        // in the same statement, so each encrypted user
                                                        // shows the time of this pass. If a user's key is
                                                        // gone between the read and the write, the UPDATE
                                                        // matches zero rows, which the SQL itself does not
                                                        // treat as an error.
                                                        MainConnector.MetaDataSystem.ExecuteNonQuery("UPDATE [User] SET [UserPasswordE] = @UserPasswordE,UpdatedAt = getdate() where User_Key = @User_Key", 0, false, false, sp);

                                                    }
                                                    // The reader must be closed before a new one is
                                                    // opened on cn, because the connection allows one
                                                    // open reader at a time.
                                                    sr.Close();

                                                    // DataSource
                                                    cmd = new SqlCommand(@"SELECT DataSource_Key,[Password] FROM [DataSource]  where [PasswordE] is NULL and [Password] is not NULL and [Password] <>''"
                                                        , cn)
                                                    {
                                                        CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                                                    };

                                                    // Same selection rule as for users, applied to
                                                    // DataSource: a non-empty Password and a NULL
                                                    // PasswordE.
                                                    sr = cmd.ExecuteReader();
                                                    // The DataSource loop works like the user loop: one
                                                    // UPDATE per selected row while the reader stays
                                                    // open. SQL Server ignores trailing spaces when
                                                    // comparing strings, so a Password of three spaces
                                                    // equals '' in the WHERE clause. Such a row is never
                                                    // read, keeps a NULL PasswordE, and later gets
                                                    // AuthenticationType 0.
                                                    while (sr.Read())
                                                    {
                                                        // key receives the PSencrypt output for this
                                                        // DataSource row only and is dropped at the end of
                                                        // the iteration.
                                                        String key;
                                                        // One RENBELIXCrypto instance per DataSource row, as
                                                        // in the user loop. Here PSencrypt is called with
                                                        // true as its second argument, rather than Encrypt.
                                                        RENBELIXCrypto dscript = new RENBELIXCrypto();

                                                        // Passwords are trimmed before PSencrypt, so leading
                                                        // or trailing spaces in the stored text do not reach
                                                        // PasswordE.
                                                        key = dscript.PSencrypt( sr.GetValue(1).ToString().Trim(),true);

                                                        // This is the same two-slot parameter array as in
                                                        // the user pass. The names inside it, not the
                                                        // positions, tie each value to the UPDATE text
                                                        // below.
                                                        SqlParameter[] sp = new SqlParameter[2];
                                                        // The parameter is sized to 150 characters, so the
                                                        // text written to PasswordE is limited to that
                                                        // length although the column allows 400.
                                                        sp[0] = new SqlParameter("@UserPasswordE", SqlDbType.VarChar, 150) { Value = key };
                                                        // The key comes straight from column 0 of the reader
                                                        // and is typed SqlDbType.Int to match the
                                                        // DataSource_Key comparison in the UPDATE.
                                                        sp[1] = new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = sr.GetValue(0) };

                                                        // The parameter named @UserPasswordE fills
                                                        // DataSource.PasswordE here, because the name only
                                                        // has to match the UPDATE text. The encrypted value
                                                        // and UpdatedAt = getdate() are written in one
                                                        // statement keyed on DataSource_Key. That needs
                                                        // DataSource.UpdatedAt from the timestamp batch and
                                                        // PasswordE from the password-column batch, both of
                                                        // which run earlier in this block.
                                                        MainConnector.MetaDataSystem.ExecuteNonQuery("UPDATE [DataSource]  SET [PasswordE] = @UserPasswordE, UpdatedAt = getdate() where DataSource_Key = @DataSource_Key", 0, false, false, sp);

                                                    }
                                                    // Closed before the DataWarehouse reader opens on
                                                    // the same connection.
                                                    sr.Close();

                                                    // DataWarehouse
                                                    cmd = new SqlCommand(@"SELECT DataWarehouse_Key,[Password] FROM [DataWarehouse]  where [PasswordE] is NULL and [Password] is not NULL and [Password] <>''"
                                                        , cn)
                                                    {
                                                        CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                                                    };

                                                    // Same selection rule again, applied to
                                                    // DataWarehouse.
                                                    sr = cmd.ExecuteReader();
                                                    // DataWarehouse rows go through the third and last
                                                    // loop, chosen by the same rule on Password and
                                                    // PasswordE. This pass runs only when the user and
                                                    // DataSource passes ended without an exception,
                                                    // because any error above jumps to the inner catch.
                                                    while (sr.Read())
                                                    {
                                                        // Holds the encrypted DataWarehouse password for the
                                                        // current row only.
                                                        String key;
                                                        // Created once per row, as in the two loops above.
                                                        RENBELIXCrypto dscript = new RENBELIXCrypto();

                                                        // Trimmed and encrypted the same way as the
                                                        // DataSource passwords.
                                                        key = dscript.PSencrypt(sr.GetValue(1).ToString().Trim(), true);

                                                        // Parameters for the DataWarehouse UPDATE, bound by
                                                        // name as in the earlier passes.
                                                        SqlParameter[] sp = new SqlParameter[2];
                                                        // Same 150-character cap as the DataSource pass.
                                                        sp[0] = new SqlParameter("@UserPasswordE", SqlDbType.VarChar, 150) { Value = key };
                                                        // Carries the DataWarehouse_Key from column 0 of the
                                                        // reader, so the UPDATE writes back to the row that
                                                        // was read.
                                                        sp[1] = new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) { Value = sr.GetValue(0) };

                                                        // Writes PasswordE and UpdatedAt for one
                                                        // DataWarehouse row, with the same 0, false, false
                                                        // arguments as the other password UPDATEs. Once a
                                                        // warehouse is written, the AuthenticationType step
                                                        // below picks it out by its non-NULL PasswordE.
                                                        MainConnector.MetaDataSystem.ExecuteNonQuery("UPDATE [DataWarehouse] SET [PasswordE] = @UserPasswordE,UpdatedAt = getdate() where DataWarehouse_Key = @DataWarehouse_Key", 0,false,false,sp);

                                                    }
                                                    // Last reader closed; the using block then disposes
                                                    // cn.
                                                    sr.Close();
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logs the value of DSToolkitBase.LineNumber(), the
                                                    // exception message and
                                                    // Default.GetExceptionInformation(ex) under
                                                    // DSConstantArea.ETLExecutableName. The exception is
                                                    // not rethrown. Control leaves the using block, cn
                                                    // is disposed, and the method goes on to the
                                                    // AuthenticationType probe, so a failed encryption
                                                    // pass never stops the upgrade.
                                                    Default.DSUtilLog("[DS ERROR: " + DSToolkitBase.LineNumber() + "] Encrypting the stored passwords - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName);
                                                }
                                            }
                                        }

                                        catch (Exception ex)
                                        {
                                            // Writes the same message text as the inner handler,
                                            // so both failures look alike in the log apart from
                                            // the DSToolkitBase.LineNumber() value. It catches
                                            // what the inner try does not cover, such as an
                                            // exception thrown while constructing or disposing cn.
                                            Default.DSUtilLog("[DS ERROR: " + DSToolkitBase.LineNumber() + "] Encrypting the stored passwords - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName);
                                        }

                                        // Must run after the encryption step. Rows that now have
                                        // PasswordE are marked AuthenticationType 1, and every
                                        // remaining NULL becomes 0. Swapping the two UPDATE pairs
                                        // would set every NULL row to 0.
                                        if (ForceAll ||
                                            MainConnector.MetaDataSystem.ExecuteScalar(
                                                @"
                                SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                    WHERE table_name = N'DataSource' AND column_name = N'AuthenticationType' AND TABLE_SCHEMA = N'dbo'") != 1)
                                        {
                                            // Indicate change for new connection controls
                                            Command = @"
                                        ALTER TABLE [DataSource] ADD [AuthenticationType][int] NULL;GO;
                                        ALTER TABLE [DataWarehouse] ADD [AuthenticationType][int] NULL;GO;
                                        Update [DataWarehouse]Set [AuthenticationType] = 1 WHERE [AuthenticationType]  IS NULL And PasswordE is not NULL;GO;
                                        UPDATE [DataSource] Set [AuthenticationType] = 1 WHERE [AuthenticationType]  IS NULL And PasswordE is not NULL;GO;
                                        Update [DataWarehouse]Set [AuthenticationType] = 0 WHERE [AuthenticationType] IS NULL;GO;
                                        UPDATE [DataSource] Set [AuthenticationType] = 0 WHERE [AuthenticationType] IS NULL;GO;";
                                            // Example: a DataSource with Password 'abc' had
                                            // PasswordE set by the encryption pass, so it gets
                                            // AuthenticationType 1. One with an empty Password was
                                            // never read, keeps a NULL PasswordE and gets 0. If
                                            // the encryption pass stopped part way, the rows it
                                            // had not reached also get 0. Both UPDATE pairs fill
                                            // only NULL values, so a repeat under ForceAll does
                                            // not change types already assigned.
                                            MainConnector.MetaDataSystem.ExecuteCore(Command);
                                        }


                                        // Load_ReplaceFilter is also added to StatementColumn by
                                        // the Load_ReplaceColumn batch above, so after that batch
                                        // this drop is skipped. When it does run, StatementColumn
                                        // is dropped with all its rows and rebuilt empty. The
                                        // empty-table check further down then clears
                                        // MetadataDictionary on the current entity's data sources.
                                        if (ForceAll ||
                                            MainConnector.MetaDataSystem.ExecuteScalar(
                                                " \r\n                                    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) " +
                                                @"WHERE table_name = N'StatementColumn' AND column_name = N'Load_ReplaceFilter' AND TABLE_SCHEMA = N'dbo'") != 1)
                                        {
                                            // CONTROL FOR DIMENSION
                                            Command = @"IF  EXISTS (SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[StatementColumn]') AND type in (N'U')) DROP TABLE [StatementColumn];GO;

                            CREATE TABLE [StatementColumn] ([StatementColumn_Key][int] IDENTITY(1, 1) NOT NULL,
                                                                [Entity_Key] [int] NOT NULL,[StatementID] [int] NOT NULL,[ColumnID] [int] NOT NULL,
                                                                [SourceColumnName] [nvarchar] (200) NULL,[SourceType][nvarchar] (30) NULL,[SourceTypeMirrored][char](1) NULL,
	                                                            [SourcePK][bit] NOT NULL,[SourcePKSequence] [int] NULL,[TempType][nchar] (30) NULL,[TempForceVMax][bit] NOT NULL,
                                                                [TransformSQL] [nvarchar] (200) NULL,[TargetColumnName][nvarchar] (200) NULL,[TargetType][nvarchar] (30) NULL,
	                                                            [TargetIsNulls][bit] NULL,[TargetPK][bit] NOT NULL,[TargetPKSequence] [int] NULL,[Load_FilterValue][nvarchar] (200) NULL,
                                                                [Load_ReplaceFilter][int] NULL,[Load_UpsertFilter][int] NULL,[Load_FilterOperator][nvarchar] (2) NULL,
                                                                [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL,
                                                                CONSTRAINT[PK_StatementColumn] Primary Key CLUSTERED( [StatementColumn_Key] ASC )WITH(PAD_INDEX = OFF, 
                                    STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY]) ON[PRIMARY];GO;
                            ALTER TABLE [StatementColumn] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;";
                                            // The rebuilt table already has Load_ReplaceFilter,
                                            // Load_UpsertFilter, UpdatedAt and CreatedAt, so after
                                            // this batch the probe above finds its column and the
                                            // drop does not repeat. SourcePK, TempForceVMax and
                                            // TargetPK are NOT NULL with no defaults, so every
                                            // insert into the new table must supply them.
                                            // CreatedAt is the only column given a default here.
                                            MainConnector.MetaDataSystem.ExecuteCore(Command);
                                        }

                                        // Tables created with IF NOT EXISTS keep their data, but
                                        // WorkToken is always dropped and recreated, so its rows
                                        // do not survive this batch. The WorkToken default
                                        // converts NEWID() to text, 36 characters, which fits
                                        // nvarchar(40). Entity.LocalExecution, added here, closes
                                        // the probe on the timestamp batch above. Every user row
                                        // gets 1 in whichever of IsDesktopUser, IsWebUser and
                                        // IsExcelUser is NULL, each time this batch runs. JobStep
                                        // Statement_ID and Statement_Key are copied into each
                                        // other wherever one side is NULL. The AnalyticsSettings
                                        // alias uses STR, which right-aligns in 10 characters: key
                                        // 7 gives the prefix, nine padding spaces, then 7.
                                        Command = @"ALTER TABLE [DataSource] ADD [SchemaName][nchar] (200) NULL;GO;
                        ALTER TABLE [DataSource] ADD [DeviceFullName][nvarchar] (200) NULL;GO;
                        ALTER TABLE [DataSource] ADD [UpdateMDictionary][datetime] NULL;GO;
                        UPDATE [DataSource]  SET [UpdateMDictionary] = [UpdatedAt] WHERE [MetadataDictionary] IS NOT NULL AND [UpdateMDictionary] <> [UpdatedAt];GO;
                        ALTER TABLE [EntityUser] ADD [ActiveAt][datetime] NULL;GO;
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[EntityUserSession]') AND type in (N'U')) 
                                    CREATE TABLE [EntityUserSession] ([Entity_Key][int] NOT NULL,[EntityID] [nvarchar] (200) NULL,[User_Key][int] NOT NULL,[RunID] [nvarchar](50) NULL,[ActiveAt] [datetime] NULL,[UpdatedAt] [datetime] NULL) ON[PRIMARY];GO;
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[DealingProtocol]') AND type in (N'U')) 
                                    CREATE TABLE [DealingProtocol] ([DealingProtocol_Key][int] IDENTITY(1, 1) NOT NULL, [Entity_Key] [int] NOT NULL, [Job_Key] [int] NULL,DataSource_Key [int] NULL, [EntityID][nvarchar] (200) NULL,
																[RequestCode][int] NULL,[RequestCommand][nvarchar] (600) NULL, [ReturnCode][int] NULL,[RefreshRunID][nvarchar] (50) NULL,[PID][int] NULL,[Demandant_PID][int] NULL,[Demandant_DeviceName][nvarchar] (200) NULL,[DeviceName][nvarchar] (200) NULL,
																[DeviceID][nvarchar] (200) NULL,[Return][nvarchar] (max) NULL,Evolution [nvarchar](max) NULL,[Status][int] NULL,[End_This_PID][int] NULL,[End_All_PID][int] NULL,[AgentDevice_Key][int] NULL,
																[ReceivedAt_DT][datetime] NULL,[UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL, CONSTRAINT[DealingProtocol_Key] PRIMARY KEY CLUSTERED ([DealingProtocol_Key] ASC) ON[PRIMARY]) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY];GO;
                        ALTER TABLE [JobStep] ADD [Statement_ID] [int] NULL;GO;
                        UPDATE [JobStep] Set [Statement_ID] = [Statement_Key] where [Statement_ID] is NULL and Statement_Key is not NULL;GO;
                        CREATE TABLE [PublicKey] ([PublicKey_Key][int] IDENTITY(1, 1) NOT NULL,[Alias][varchar](50) NULL,[URL] [varchar] (max) NULL,[PublicKeyString] [varchar] (max) NOT NULL) ON[PRIMARY];GO;
										INSERT[PublicKey] ([Alias], [URL], [PublicKeyString]) VALUES(N'pelvotoretlplus', N'https://downloads.vendor.example/etl_plus/PelvoTor%20ETL%20Plus.exe', N'');GO;
										INSERT[PublicKey] ([Alias], [URL], [PublicKeyString]) VALUES(N'pelvotoretlplus32', N'https://downloads.vendor.example/etl_plus/32bits/PelvoTor%20ETL%20Plus.exe', N'');GO;
										INSERT[PublicKey] ([Alias], [URL], [PublicKeyString]) VALUES(N'" + DSConstantArea.AppDSWServiceName + "', N'https://downloads.vendor.example/etl_plus/" + DSConstantArea.AppDSWServiceName + @".exe', N'');GO;
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[zLog_ObjectStats]') AND type in (N'U')) 
										Begin
										CREATE TABLE [zLog_ObjectStats]([zLog_ObjectStats_Key][int] IDENTITY(1, 1) NOT NULL, [ObjectName][nvarchar](200) NULL, [Status][int] NULL,[Step][int] NULL,
											[ObjectType][int] NULL, [ObjectID][int] NULL, [Entity_Key][int] NULL, [EntityID][nvarchar](100) NULL, [RefreshRunID][nvarchar](100) NULL,
											[DTBegin][datetime] NULL, [DTSPrepare][datetime] NULL, [DTSLoad][datetime] NULL, [DTSAdequacy][datetime] NULL, [DTSTransformation][datetime] NULL,
											[DTSProcessed][datetime] NULL,[DTEnd][datetime] NULL,[DeviceID][nvarchar] (200) NULL, [RecCount] [int] NULL, [RowsBefore] [int] NULL, [RowsDeleted] [int] NULL,
											[RowsUpdated] [int] NULL,[RowsKept] [int] NULL,[RowsInserted] [int] NULL,[RowsAfter] [int] NULL,[RefreshCriteria] [nvarchar](200) NULL,[UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL
										) ON[PRIMARY]
										End;GO;
                        ALTER TABLE [Statement] ADD [ForceLoadAllOnce] [bit] NULL;GO;
                        CREATE TABLE [EntityTag] ([EntityTag_Key] [int] NULL ,[TagID][nchar](2) NULL,[TagAlias] [nchar](50) NULL,[TagDesc] [nchar](255) NULL,[Entity_Key] [int] NULL,[CreatedAt] [datetime] NULL,[UpdatedAt] [datetime] NULL) ON [PRIMARY];GO;
                        CREATE TABLE [TemplateTag] ([TemplateTag_Key][int] NULL,[TagID][nchar](2) NULL,[TemplateAlias][nchar] (50) NULL,[TemplateDesc][nchar] (255) NULL,[CreatedAt][datetime] NULL,[UpdatedAt][datetime] NULL) ON[PRIMARY];GO;
                        ALTER TABLE [DataSource] ADD [Tag][nvarchar](500) NULL;GO;
                        ALTER TABLE [Statement] ADD [Tag][nvarchar](500) NULL;GO;
                        ALTER TABLE [Script] ADD [Tag][nvarchar](500) NULL;GO;
										ALTER TABLE [DataSource] ADD [RowMetadata][varchar](max) NULL;GO;
										ALTER TABLE [Statement] ADD [RowMetadata][varchar](max) NULL;GO;
                        ALTER TABLE [StatementColumn] ADD [RowMetadata][varchar](max) NULL;GO;
										ALTER TABLE [Script] ADD [RowMetadata][varchar](max) NULL;GO;
										ALTER TABLE [Entity] ADD [RowMetadata][varchar](max) NULL;GO;
										IF EXISTS(SELECT* FROM sys.objects WHERE object_id = OBJECT_ID(N'[WorkToken]') AND type in (N'U')) DROP TABLE [WorkToken];GO;
                        CREATE TABLE [WorkToken] ([User_Key][int] NULL,[Entity_Key][int] NULL,[WorkToken][nvarchar] (40) not NULL, [WorkType] [int] NULL, 
														[RefreshRunID][nvarchar] (50) NULL, [WorkCommand][nvarchar] (400) NULL, [WorkTitle][nvarchar] (400) NULL, [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL) ON[PRIMARY]
														ALTER TABLE [WorkToken] ADD DEFAULT(substring(CONVERT([varchar](40),newid()),(0),(40))) FOR[WorkToken]
														ALTER TABLE [WorkToken] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                        Create table DealingRequest(DealingRequest_Key int identity(1, 1),WorkToken nvarchar(40)NULL,AgentDevice_KeyRequest int NULL,
														RequestRunID nvarchar(50) NULL,RequestCode int NULL,RequestCommand varchar(Max) NULL,Request_PID int NULL,AgentDevice_KeyExecutor
														int NULL,Executor_PID int NULL,ReturnCommand nvarchar(Max) NULL,ReturnCode int NULL,Status int NULL,End_This_PID int NULL,End_All_PID int NULL,ReceivedAt  datetime NULL,
														UpdatedAt datetime NULL,CreatedAt datetime NULL, CONSTRAINT [PK_DealingRequest] PRIMARY KEY CLUSTERED (	[DealingRequest_Key] ASC )WITH (PAD_INDEX = OFF, 
														STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY];GO;
                        ALTER TABLE [AgentProtocol] ADD [ProcessRunID] [bigint] NULL;GO;
                        ALTER TABLE [DealingProtocol] ADD [ProcessRunID] [bigint] NULL;GO;
                        ALTER TABLE [WorkToken] ADD [ProcessRunID] [bigint] NULL;GO;
                        ALTER TABLE [zLog_ETL] ADD [ProcessRunID] [bigint] NULL;GO;
                        ALTER TABLE [zLog_ObjectStats] ADD [ProcessRunID] [bigint] NULL;GO;
                        ALTER TABLE [zLog_TableStats] ADD [ProcessRunID] [bigint] NULL;GO;
                        ALTER TABLE [zScriptCommand] ADD [ProcessRunID] [bigint] NULL;GO;
                        IF NOT EXISTS (SELECT 1 FROM sys.objects WHERE object_id = OBJECT_ID(N'[zProcessRunID]') AND type in (N'U')) CREATE TABLE [zProcessRunID] ( [ProcessRunID][bigint] IDENTITY(1, 1) NOT NULL, [Control] [nchar] (1) NULL, CONSTRAINT[PK_zProcessRunID] PRIMARY KEY CLUSTERED ([ProcessRunID] ASC )WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY]) ON[PRIMARY];GO;
                        CREATE CLUSTERED INDEX DealingProtocol_Key ON DealingProtocol(DealingProtocol_Key;GO;
                        CREATE CLUSTERED INDEX DataWarehouse_Key ON DataWarehouse(DataWarehouse_Key);GO;
                        CREATE CLUSTERED INDEX zLog_ObjectStats_Key ON zLog_ObjectStats(zLog_ObjectStats_Key);GO;
                        CREATE CLUSTERED INDEX zProcessRunID_Key ON zProcessRunID(ProcessRunID);GO;
                        CREATE CLUSTERED INDEX EntityUserSession_Key ON EntityUserSession([RunID] ASC,[Entity_Key] ASC);GO;
                        CREATE NONCLUSTERED INDEX[zLog_ObjectStats_Step] ON[zLog_ObjectStats]([Entity_Key] ASC,[RefreshRunID] ASC,[ObjectID] ASC,[ObjectType] ASC,[Step] ASC)WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY];GO;
                        ALTER TABLE [Statement] ADD [TargetTableName][nvarchar](100) NULL;GO;
                        ALTER TABLE [Statement] ADD [TargetSchemaName][nvarchar](100) NULL;GO;
                        UPDATE [Statement] SET [TargetTableName] = [Name_Statement] WHERE [TargetTableName] is NULL;GO;
                        ALTER TABLE [User] ADD [IsDesktopUser] [bit] NULL;GO;
                        ALTER TABLE [User] ADD [IsWebUser] [bit] NULL;GO;
                        ALTER TABLE [User] ADD [IsExcelUser] [bit] NULL;GO;
                        ALTER TABLE [User] ADD CONSTRAINT[DF_User_IsDesktopUser]  DEFAULT(1) FOR[IsDesktopUser];GO;
                        ALTER TABLE [User] ADD CONSTRAINT[DF_User_IsWebUser]  DEFAULT(1) FOR[IsWebUser];GO;
                        ALTER TABLE [User] ADD CONSTRAINT[DF_User_IsExcelUser]  DEFAULT(1) FOR[IsExcelUser];GO; 
										UPDATE [User] SET [IsDesktopUser] = ISNULL([IsDesktopUser], 1) ,[IsWebUser] = ISNULL([IsWebUser], 1) ,[IsExcelUser] = ISNULL([IsExcelUser], 1);GO;
                        UPDATE [JobStep] Set [Statement_Key] = [Statement_ID]  where [Statement_key] is NULL and Statement_ID is not NULL;GO;
                        ALTER TABLE [Settings] ADD [Metadata_Key][int] NULL,[Name][varchar](15) NULL;GO;
                        ALTER TABLE [AnalyticsSettings] ADD [Type][int] NULL;GO;
                        
                        EXEC sp_rename 'DataSource.DeviceName', 'DeviceFullName', 'COLUMN';GO;
                        EXEC sp_rename 'DataWarehouse.DeviceName', 'DeviceFullName', 'COLUMN';GO;
                        ALTER TABLE [Script] ADD [DeviceName][nvarchar](200) NULL;GO;
                        CREATE TABLE [AnalyticsType] ([Name][varchar](30) NULL,[Description][varchar](300) NULL,[Type][int] NULL, [UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL );GO;
										INSERT [AnalyticsType] ([Type], [Name], [Description], [UpdatedAt], [CreatedAt]) VALUES (1, N'Tableau', NULL, NULL, NULL);GO;
										INSERT [AnalyticsType] ([Type], [Name], [Description], [UpdatedAt], [CreatedAt]) VALUES (2, N'Power BI', NULL, NULL, NULL);GO;
                        CREATE TABLE [AnalyticsBPISettings] (
											[Analytics_Key][int] NULL,
											[Analytics_Name][varchar](100)  NULL,
											[AnalyticsServer_Key][int] NULL,
											[AnalyticsServerTenant][varchar](100) NULL,
											[AnalyticsServerClient_ID][varchar](100) NULL,
											[AnalyticsServerClient_Secret][varchar](100) NULL,
											[UpdatedAt][datetime] NULL,
											[CreatedAt][datetime] NULL
										) ON[PRIMARY]
										ALTER TABLE [AnalyticsSettings] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                        CREATE TABLE [AnalyticsServer](
											[AnalyticsServer_Key][int] NULL,
											[AnalyticsServer_Name][varchar](100)  NULL,
											[AnalyticsServerURL][varchar](250) NULL,
											[AnalyticsServerUsername][varchar](100) NULL,
											[AnalyticsServerPasswordE][varchar](400) NULL,
											[UpdatedAt][datetime] NULL,
											[CreatedAt][datetime] NULL
										) ON[PRIMARY]
										ALTER TABLE [AnalyticsServer] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;

                        
                        ALTER TABLE [Entity] ADD [SetTruncateTable][bit] NULL;GO;
                        ALTER TABLE [Entity] ADD [SetColumnEntityId][bit] NULL;GO;
                        ALTER TABLE [Entity] ADD [SetColumnUnionId][bit] NULL;GO;
                        ALTER TABLE [Entity] ADD [SetColumnTransformedId][bit] NULL;GO;
                        ALTER TABLE [Entity] ADD [SetTableTransformed][bit] NULL;GO;
                        
                        UPDATE [Entity] SET [SetTruncateTable] = 1 where [SetTruncateTable] is NULL;GO;
                        UPDATE [Entity] SET [SetColumnEntityId] = 1 where [SetColumnEntityId] is NULL;GO;
                        UPDATE [Entity] SET [SetColumnUnionId] = 1 where [SetColumnUnionId] is NULL;GO;
                        UPDATE [Entity] SET [SetColumnTransformedId] = 0 where [SetColumnTransformedId] is NULL;GO;
                        UPDATE [Entity] SET [SetTableTransformed] = 0 where [SetTableTransformed] is NULL;GO;
                        ALTER TABLE [Statement] ADD [TotalRowCount] [bigint] NULL;GO;
                        ALTER TABLE [Statement] ADD [LastDataRefreshAt] [datetime] NULL;GO;
                        CREATE TABLE [DataWarehouseDictionary] ([DataWarehouse_Key][int] NOT NULL, [Entity_Key] [int] NOT NULL,[MetadataDictionary] [nvarchar] (max)NULL,
                                        						[UpdatedAt][datetime] NULL,[CreatedAt][datetime] NULL,[UpdateMDictionary][datetime] NULL,[Tag][nvarchar](500) NULL);GO;


		                        ALTER TABLE [DealingRequest] ADD [ProcessRunID][bigint] NULL;GO;
		                        ALTER TABLE [DataWarehouse] ADD [DeviceFullName][nvarchar](200) NULL;GO;

		                        EXEC sp_rename 'DealingRequest.InstallatioKeyRequest', 'AgentDevice_KeyRequest', 'COLUMN';GO;
		                        EXEC sp_rename 'DealingRequest.InstallationKeyExecutor', 'AgentDevice_KeyExecutor', 'COLUMN';GO;
		                        EXEC sp_rename 'DealingRequest.[AgentDevice_KeyRequest]', 'AgentDevice_KeyRequest', 'COLUMN';GO;
		                        EXEC sp_rename 'DealingRequest.[AgentDevice_KeyExecutor]', 'AgentDevice_KeyExecutor', 'COLUMN';GO;
		                        UPDATE [DataSource] SET [Schema] = NULL WHERE [Schema] = 'NULL';GO;
		                        ALTER TABLE [Entity] ADD [Locked][bit] NULL;GO;
		                        ALTER TABLE [AnalyticsSettings] ADD [Alias][varchar](100) NULL;GO;
		                        ALTER TABLE [AnalyticsSettings] ADD [Entity_Key][int] NULL;GO;
		                        ALTER TABLE [AnalyticsSettings] ADD [AuthenticationType][int] NULL;GO;
		                        UPDATE [AnalyticsSettings] Set [Alias] = 'Pelvotor ' + STR([Analytics_Key]) WHERE [Alias] IS NULL;GO;
		                        ALTER TABLE [zLog_ObjectStats] ADD [index][int] NULL;GO;

		                        ALTER TABLE [AgentProtocol] ADD [Statement] [bigint] NULL;GO;
		                        ALTER TABLE [Statement] ADD [ProcessRunID][bigint] NULL;GO;
		                        ALTER TABLE [Statement] ADD [Lock_PID][int] NULL;GO;
		                        ALTER TABLE [Entity] ADD [LocalExecution][bit] NULL;GO;
		                        ALTER TABLE [Entity] ADD [Tag][nvarchar](500) NULL;GO;
		                        ALTER TABLE DealingProtocol ADD [ObjectType][int] NULL;GO;
		                        ALTER TABLE DealingProtocol ADD [ObjectID][int] NULL;GO;
		                        ALTER TABLE DealingRequest ADD [ObjectType][int] NULL;GO;
		                        ALTER TABLE DealingRequest ADD [ObjectID][int] NULL;GO;
		                        ALTER TABLE [DealingRequest] ADD [ObjectID][int] NULL;GO;
		                        ALTER TABLE [DataSource] ADD [CsvFlatFile] [bit] NULL;GO;

		                        EXEC sp_rename 'Mail','Email';GO;
		                        CREATE TABLE [Email](
			                        [Mail_Key] [int] IDENTITY(1,1) NOT NULL,
			                        [Entity_Key] [int] NOT NULL,
			                        [Host_Name] [varchar](100) NULL,
			                        [Type] [int] NOT NULL,
			                        [CredentialType] [int] NOT NULL,
			                        [Port] [int] NOT NULL,
			                        [User_Name] [varchar](100) NULL,
		                            [UserPassword] [varchar](150) NULL,
			                        [UserPasswordE] [varchar](100) NULL,
		                            [AlwaysSendToEmail][varchar](max) NULL,
			                        [UpdatedAt] [datetime] NULL,
			                        [CreatedAt] [datetime] NULL
		                        ) ON [PRIMARY];GO;
		                        ALTER TABLE [Email] ADD DEFAULT (getdate()) FOR [UpdatedAt];GO;
		                        ALTER TABLE [Email] ADD DEFAULT (getdate()) FOR [CreatedAt];GO;
		                        ALTER TABLE [Email] ADD [AlwaysSendToEmail][varchar](max) NULL;GO;
		                        ALTER TABLE [Email] ADD [SendEmailToSales][varchar](max) NULL;GO;
		                        ALTER TABLE [Email] ADD [SendEmailToTech][varchar](max) NULL;GO;
		                        CREATE TABLE [DataWarehouse_Info] (
		                            [DataWarehouse_Key][int] NOT NULL,
		                            [Entity_Key] [int] NOT NULL,
		                            [Collation] [nvarchar] (200) NULL,
			                        [RecoveryModel][nvarchar](50) NULL,
		                            [CompatibilityLevel] [int] NOT NULL,
			                        [UserAccess][nvarchar](100) NULL,
			                        [ReadOnly][bit] NULL,
			                        [AutoShrink][bit] NULL,
			                        [AutoClose][bit] NULL,
			                        [Encrypted][bit] NULL,
			                        [DBCreate_date][datetime] NULL,
			                        [DBSizeMB][decimal](18, 2) NULL,
			                        [DBUsedMB][decimal](18, 2) NULL,
			                        [DBFreeMB][decimal](18, 2) NULL,
			                        [LogSizeMB][decimal](18, 2) NULL,
			                        [UpdatedAt][datetime] NULL,
			                        [CreatedAt][datetime] NULL
		                        ) ON[PRIMARY];GO;";

                                        // The PublicKey INSERTs in this batch have no existence
                                        // check, so each pass that reaches this line adds the
                                        // three rows again.
                                        MainConnector.MetaDataSystem.ExecuteCore(Command);

                                        //Query to a DS version ----------------------------------------
                                        var VersionDS = Default.gAppCnstETLVerFull;
                                        // Counts StatementColumn rows only for
                                        // Default.vEntity_Key. Zero rows, for example right after
                                        // the rebuild above, clears that entity's
                                        // MetadataDictionary values.
                                        if (MainConnector.MetaDataSystem.ExecuteScalar(@"
                                SELECT Count(*) as Total  FROM [StatementColumn]  WITH (NOLOCK) WHERE Entity_Key = " + Default.vEntity_Key) == 0)
                                        { // Clear clumns for ETL version conversation
                                            // Both UpdatedAt and UpdateMDictionary are stamped
                                            // with the current time, and only rows of the current
                                            // entity are touched.
                                            Command = "UPDATE [DataSource]  SET [MetadataDictionary] = Null, UpdatedAt = getdate(), UpdateMDictionary = getdate() " +
                                                  "WHERE Entity_Key = " + Default.vEntity_Key + ";";
                                            // Logging and retry are switched off for this one
                                            // statement.
                                            MainConnector.MetaDataSystem.ExecuteNonQuery(Command, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOff, MainConnector.MetaDataSystem.RetryCommand_Off, null, false);
                                            // Writes a warning that the dictionary was cleared,
                                            // then the program version VersionDS in a second line.
                                            Default.DSUtilLog("[DS Warning] Cleaning MetadataDictionary ", "_", DSConstantArea.ETLExecutableName, 100);
                                            // The second log line appends VersionDS, read from
                                            // Default.gAppCnstETLVerFull before the count, to its
                                            // text. Both calls pass '_' as the detail argument and
                                            // DSConstantArea.ETLExecutableName as the source. When
                                            // the entity already has StatementColumn rows, neither
                                            // line is written and MetadataDictionary is left as it
                                            // is.
                                            Default.DSUtilLog("Conversation from version " + VersionDS, "_", DSConstantArea.ETLExecutableName, 39);
                                        }

                                        // The DataWarehouse_Info defaults need the table created
                                        // by the batch above, so this batch must follow it. The
                                        // trigger drop and the index creations carry no existence
                                        // checks.
                                        Command = @"ALTER TABLE [DataWarehouse_Info] ADD DEFAULT(getdate()) FOR[UpdatedAt];GO;
                        ALTER TABLE [DataWarehouse_Info] ADD DEFAULT(getdate()) FOR[CreatedAt];GO;
                        ALTER TABLE [AgentDevice] ADD [HDSizeMB] [decimal](18, 2) NULL;GO;
                        ALTER TABLE [AgentDevice] ADD [HDUsedMB] [decimal](18, 2) NULL;GO;
                        ALTER TABLE [AgentDevice] ADD [HDFreeMB] [decimal](18, 2) NULL;GO;
                        ALTER TABLE [AgentDevice] ADD [CurrentPath] [varchar](250) NULL;GO;
                        ALTER TABLE [AgentDevice] ADD [DriveLetter] [varchar](10) NULL;GO;
                        ALTER TABLE [AgentDevice] ADD [EnvironmentInfo] [varchar](max) NULL;GO;
                        ALTER TABLE [AgentDevice] ADD [UpdatedAt][datetime] NULL;GO;
                        DROP TRIGGER [trg_set_AgentProtocol_after_insert];GO;
                        CREATE NONCLUSTERED INDEX DSX_StatementColumn_Entity_Statement ON StatementColumn(Entity_Key, StatementID);GO;
                        CREATE NONCLUSTERED INDEX DSX_Statement_Enabled_Version ON Statement (StatementID, Enabled, VersionSequential);GO;
                        CREATE NONCLUSTERED INDEX DSX_zLog_ETL_Entity_Job_Run ON zLog_ETL(Entity_Key, Job_Key, RefreshRunID) INCLUDE( zLog_ETL_Key, User_Key, DateTime, ResultType, StatementID, ObjectTID, ProcessRunID);GO;
                        CREATE NONCLUSTERED INDEX DSX_zLog_ETL_DateTime ON zLog_ETL(DateTime DESC) INCLUDE( Entity_Key, Job_Key, RefreshRunID, ResultType, StatementID);GO;
                        CREATE NONCLUSTERED INDEX DSX_zLog_ETL_ProcessRun ON zLog_ETL(ProcessRunID) INCLUDE( zLog_ETL_Key,DateTime, Entity_Key, ResultType);GO;

		                        CREATE NONCLUSTERED INDEX DSX_DealingProtocol_EntityJobSource ON DealingProtocol(Entity_Key, Job_Key, DataSource_Key) INCLUDE(DealingProtocol_Key,Status,RequestCode,RefreshRunID,CreatedAt,UpdatedAt);GO;
		                        CREATE NONCLUSTERED INDEX DSX_DealingProtocol_StatusTime ON DealingProtocol(Status, UpdatedAt DESC)INCLUDE(AgentDevice_Key,PID,RequestCode,ReturnCode,DeviceName,Demandant_DeviceName,Return);GO;
		                        CREATE NONCLUSTERED INDEX DSX_DealingProtocol_ExecProcess ON DealingProtocol(ProcessRunID, RequestCode)INCLUDE(PID,ReturnCode,Evolution,CreatedAt,Status);GO;
		                        CREATE NONCLUSTERED INDEX DSX_DealingProtocol_PendingOnly ON DealingProtocol(Status) INCLUDE(RequestCode, AgentDevice_Key, UpdatedAt) WHERE Status = 1;GO;
		                        ALTER TABLE DealingProtocol ADD [User_Key][int] NULL;GO;
		                        CREATE NONCLUSTERED INDEX[DSX_Entity_Job] ON [Job]( [Entity_Key] ASC, [Job_Key] ASC )WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY];GO;";

                                        // ExecuteCore receives this whole text on each pass
                                        // through the block. It must run after the large batch,
                                        // which creates DataWarehouse_Info. It also comes before
                                        // the sequence steps below, which read zLog_ETL and insert
                                        // into zProcessRunID, a table the large batch creates when
                                        // it is missing. This batch also gives AgentDevice its
                                        // disk and environment columns and DealingProtocol a
                                        // User_Key column.
                                        MainConnector.MetaDataSystem.ExecuteCore(Command);

                                        // Sequences start above the highest keys already in use
                                        int StartValue = MainConnector.MetaDataSystem.ExecuteScalar(@"Select top 1 [zLog_ETL_Key]  FROM[zLog_ETL] WITH(ROWLOCK) order by 1 desc;") + 10;
                                        // The start value is the highest zLog_ETL_Key plus 10, so
                                        // a top key of 4,200 gives 4,210 and new IDs begin above
                                        // values already logged. The sequence is created only if
                                        // absent, so an existing one keeps its position. With
                                        // CACHE 10, cached values can be skipped after an
                                        // unexpected server shutdown.
                                        MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"
                            IF NOT EXISTS(SELECT * FROM sys.sequences WHERE name = 'UniqueRunIDInstance')
                            BEGIN
                                CREATE SEQUENCE UniqueRunIDInstance
                                    START WITH {0}
                                    INCREMENT BY 1
                                    MINVALUE 1
                                    NO MAXVALUE
                                    CACHE 10;
                             END;", StartValue), 0, false, false, null, false);

                                        // Inserting a default row takes the next zProcessRunID
                                        // identity value. Deleting the row leaves the table as it
                                        // was, but that identity value stays used. Example: last
                                        // identity 311 gives @MarkKey 312 and a start of 322, and
                                        // the next real insert gets 313.
                                        StartValue = MainConnector.MetaDataSystem.ExecuteScalar(@"            
                                Declare @MarkKey int = 0;
                                INSERT INTO [zProcessRunID] DEFAULT VALUES;
                                SET @MarkKey = SCOPE_IDENTITY();
                                DELETE FROM  [zProcessRunID] WHERE [ProcessRunID] = @MarkKey;
                                Select @MarkKey") + 10;
                                        // UniqueProcessRunID starts 10 above that identity value
                                        // and, like the sequence above, is created only when
                                        // absent.
                                        MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"
                            IF NOT EXISTS(SELECT * FROM sys.sequences WHERE name = 'UniqueProcessRunID')
                            BEGIN
                                CREATE SEQUENCE UniqueProcessRunID
                                    START WITH {0}
                                    INCREMENT BY 1
                                    MINVALUE 1
                                    NO MAXVALUE
                                    CACHE 10;
                             END;", StartValue), 0, false, false, null, false);

                                        // Added on its own, with no existence probe.
                                        MainConnector.MetaDataSystem.ExecuteNonQuery(@"ALTER TABLE [AgentProtocol] ADD [Comment] [varchar](250) NULL", 0, false, false, null, false);

                                        // ObjectStats_Key must stay the last column added in this
                                        // block, because the probe at the top of the block treats
                                        // its presence as the block being complete.
                                        Command = @"
                    ALTER TABLE zLog_ETL ADD [ObjectType][int] NULL;GO;
                    ALTER TABLE zLog_ETL ADD [ObjectID][int] NULL;GO;
                    ALTER TABLE zLog_ETL ADD [ObjectStats_Key][int] NULL;GO;";
                                        // After this call zLog_ETL holds ObjectType, ObjectID and
                                        // ObjectStats_Key, which the zLog_ETL_LoadDetail view
                                        // built further down selects and joins on. That view step
                                        // sits outside this block, so these columns must exist
                                        // before any pass in which the view is missing.
                                        MainConnector.MetaDataSystem.ExecuteCore(Command);
                                    }
                                }

                                // Update 2025.08.25
                                if (ForceAll || int.Parse("25082101") < currETLplusVersion)
                                {
                                    // The gate above compares the running version with 25082101 as
                                    // plain numbers. This step creates AgentDevice and
                                    // EntityAgentDevice only while dbo.EntityAgentDevice does not
                                    // exist.
                                    if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"
                            IF OBJECT_ID(N'dbo.EntityAgentDevice', N'U') IS NOT NULL
                                Select 1;
                            Else 
                                Select 0;") != 1)
                                    {
                                        // Old agent rows are copied with IDENTITY_INSERT ON, so
                                        // AgentDevice_Key equals the old Agent_Key and
                                        // EntityAgentDevice_Key equals AgentEntity_Key. The
                                        // UPDATEs that copy Agent_key into the new AgentDevice_Key
                                        // columns rely on those keys matching. Each copy runs only
                                        // when its target table is empty, so a repeat does not
                                        // duplicate rows. Only one table per session can have
                                        // IDENTITY_INSERT ON, so each copy switches it OFF before
                                        // the next. Every Job row gets -1, and new AgentProtocol
                                        // rows default to -2.
                                        Command = @" 
                            CREATE TABLE [AgentDevice] (
                                [AgentDevice_Key][int] IDENTITY(1, 1) NOT NULL,
                                [User_Key] [int] NOT NULL,
                                [ExePath] [varchar] (255) NULL,
								[NetworkPath][varchar](255) NULL,
								[AgentType][char](1) NOT NULL,
                                [LastRun] [datetime] NULL,
								[DeviceFullName][varchar](200) NOT NULL,
                                [Alias] [varchar] (250) NULL,
                                [ETLVersion][varchar](20) NULL,
                                [HDSizeMB] [decimal](18, 2) NULL,
                                [HDUsedMB] [decimal](18, 2) NULL,
                                [HDFreeMB] [decimal](18, 2) NULL,
                                [CurrentPath] [varchar](250) NULL,
                                [DriveLetter] [varchar](10) NULL,
                                [EnvironmentInfo] [varchar](max) NULL,
                                [UpdatedAt][datetime] NULL,
								[Enabled][bit] NULL) ON [PRIMARY];
                            GO;
                            ALTER TABLE[AgentDevice] ADD CONSTRAINT[DF_AgentDevice_AgentType]  DEFAULT('C') FOR[AgentType];
                            GO;
                            ALTER TABLE[AgentDevice] ADD CONSTRAINT[DF_AgentDevice_Enabled]  DEFAULT((1)) FOR[Enabled];
                            GO;

	                            CREATE TABLE [EntityAgentDevice](
	                                [EntityAgentDevice_Key][int] IDENTITY(1, 1) NOT NULL,
	                                [IsDefault] [bit] NOT NULL,
	                                [Entity_Key] [int] NULL,
										[AgentDevice_Key][int] NULL,
										[Token][varchar](255) NULL,
										[ExpiresTokenDate][datetime] NULL,
										[LastRun][datetime] NULL,
										[LastAssign][datetime] NULL,
										CONSTRAINT[PK_EntityAgentDevice] PRIMARY KEY CLUSTERED
	                            ([EntityAgentDevice_Key] ASC) 
	                                WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY]
										) ON[PRIMARY];
	                            GO;

	                            CREATE INDEX idx_AgentProtocol_AgentDeviceKey ON AgentProtocol(AgentDevice_Key);
	                            GO;
	                            CREATE INDEX idx_EntityAgentDevice_AgentDeviceKey ON EntityAgentDevice(AgentDevice_Key);
	                            GO;

	                            ALTER TABLE [AgentProtocol] ADD [AgentDevice_Key]int NULL; 
								GO;
	                            ALTER TABLE [DataSource] ADD [AgentDevice_Key] [int] NULL;
	                            GO;
	                            ALTER TABLE [Statement] ADD [AgentDevice_Key][int] NULL;
	                            GO;
	                            ALTER TABLE [Script] ADD [AgentDevice_Key] [int] NULL;
	                            GO;
	                            ALTER TABLE [DealingRequest] ADD [AgentDevice_KeyExecutor] [int] NULL;
	                            GO;
	                            ALTER TABLE [DealingRequest] ADD [AgentDevice_KeyRequest] [int] NULL;
	                            GO;
	                            ALTER TABLE [DealingProtocol] ADD [AgentDevice_Key] [int] NULL;
	                            GO;
	                            ALTER TABLE [DataWarehouse] ADD [AgentDevice_Key][int] NULL;
	                            GO;
	                            ALTER TABLE [zLog_ObjectStats] ADD [AgentDevice_Key][int] NULL;
	                            GO;
	                            ALTER TABLE [Job] ADD [AgentDevice_Key][int] NULL;
	                            GO;
	                            UPDATE [AgentProtocol] SET [AgentDevice_Key] = [Agent_key];
	                            GO;
	                            UPDATE [DataSource] SET [AgentDevice_Key] = [Agent_key];   
	                            GO;
	                            UPDATE [Statement] SET [AgentDevice_Key] = [Agent_key];  
	                            GO;
	                            UPDATE [Script] SET [AgentDevice_Key] = [Agent_key];
	                            GO;
	                            UPDATE [DealingRequest] SET [AgentDevice_KeyExecutor] = [Agent_KeyExecutor]; 
	                            GO;
	                            UPDATE [DealingRequest] SET [AgentDevice_KeyRequest] = [Agent_KeyRequest];
	                            GO;
	                            UPDATE [DealingProtocol] SET [AgentDevice_Key] = [Agent_key];  
	                            GO;
	                            UPDATE [DataWarehouse] SET [AgentDevice_Key] = [Agent_key];  
	                            GO;
	                            UPDATE [zLog_ObjectStats] SET  [AgentDevice_Key] = [Agent_key];  
	                            GO;
	                            UPDATE [Job] SET [AgentDevice_Key] = -1; 
	                            GO;
	                            CREATE NONCLUSTERED INDEX DSX_DealingRequest_AgentProcess ON DealingRequest(AgentDevice_KeyExecutor, ProcessRunID) INCLUDE( DealingRequest_Key,Status,RequestRunID,UpdatedAt,CreatedAt);
	                            GO;
	                            CREATE NONCLUSTERED INDEX DSX_DealingRequest_StatusTime ON DealingRequest(Status, UpdatedAt DESC) INCLUDE( RequestRunID,AgentDevice_KeyRequest,Request_PID,Executor_PID,ReturnCode);
	                            GO;
	                            CREATE NONCLUSTERED INDEX DSX_DealingRequest_PendingOnly ON DealingRequest(Status)INCLUDE(RequestRunID, AgentDevice_KeyExecutor, UpdatedAt) WHERE Status = 1;
	                            GO;
	                            CREATE NONCLUSTERED INDEX DSX_DealingRequest_RequestCode ON DealingRequest(RequestCode)INCLUDE(RequestRunID,WorkToken,ReturnCommand,Status);
	                            GO;
	                            UPDATE [AgentDevice] SET [ETLVersion] = '" + DSConstantArea.ETLVersion + @"' WHERE [ETLVersion] IS NULL;GO;
								GO;
	                            ALTER TABLE [AgentProtocol] ADD DEFAULT (-2) FOR [AgentDevice_Key];
	                            GO;
	                            IF NOT EXISTS(SELECT 1 FROM [AgentDevice])
	                            BEGIN    
	                                SET IDENTITY_INSERT[AgentDevice] ON;
	                                INSERT INTO [AgentDevice]
	                                    ([AgentDevice_Key]
	                                    ,[User_Key]
	                                    ,[ExePath]
	                                    ,[NetworkPath]
	                                    ,[AgentType]
	                                    ,[LastRun]
	                                    ,[DeviceFullName]
	                                    ,[Alias]
	                                    ,[ETLVersion]
	                                    ,[HDSizeMB]
	                                    ,[HDUsedMB]
	                                    ,[HDFreeMB]
	                                    ,[CurrentPath]
	                                    ,[DriveLetter]
	                                    ,[EnvironmentInfo]
	                                    ,[UpdatedAt]
	                                    ,[Enabled])
	                                SELECT[Agent_Key]
	                                    ,[User_Key]
	                                    ,[ExePath]
	                                    ,[NetworkPath]
	                                    ,[AgentType]
	                                    ,[LastRun]
	                                    ,[DeviceFullName]
	                                    ,[Alias]
	                                    ,[ETLVersion]
	                                    ,[HDSizeMB]
	                                    ,[HDUsedMB]
	                                    ,[HDFreeMB]
	                                    ,[CurrentPath]
	                                    ,[DriveLetter]
	                                    ,[EnvironmentInfo]
	                                    ,[UpdatedAt]
	                                    ,[Enabled] 
	                                FROM [AgentDevices];
	                                SET IDENTITY_INSERT [AgentDevice] OFF;
	                            END;GO;

                            IF NOT EXISTS(SELECT 1 FROM [EntityAgentDevice])
                            BEGIN
                                SET IDENTITY_INSERT [EntityAgentDevice] ON;
                                INSERT INTO [EntityAgentDevice]
                                    ([EntityAgentDevice_Key]
                                    ,[IsDefault]
                                    ,[Entity_Key]
                                    ,[AgentDevice_Key]
                                    ,[Token]
                                    ,[ExpiresTokenDate]
                                    ,[LastRun]
                                    ,[LastAssign])
                                SELECT [AgentEntity_Key]
                                    ,[IsDefault]
                                    ,[Entity_Key]
                                    ,[Agent_Key]
                                    ,[Token]
                                    ,[ExpiresTokenDate]
                                    ,[LastRun]
                                    ,[LastAssign] FROM [EntityAgent];
                                SET IDENTITY_INSERT [EntityAgentDevice] OFF;
                            END;GO;";
                                        // Command keeps this migration text after the call, and no
                                        // later step assigns Command, so whenever this step runs
                                        // its text is what the method returns. For the version
                                        // gate, currETLplusVersion 25082101 fails the strict
                                        // comparison and skips the step, while 25082102 or above
                                        // passes. The copies read AgentDevices and EntityAgent,
                                        // and the UPDATEs read Agent_key, Agent_KeyExecutor and
                                        // Agent_KeyRequest, so those sources must exist for the
                                        // new columns to be filled.
                                        MainConnector.MetaDataSystem.ExecuteCore(Command);
                                    }
                                }

                                // BEGEN CONTROL OF COLUMN ADDITIONS
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'DataWarehouse' AND column_name = N'SqlConnString' AND TABLE_SCHEMA = N'dbo'") != 1)
                                {
                                    // DataWarehouse.SqlConnString is the last column this batch
                                    // adds, so the probe closes after a full pass. Entity rows
                                    // with no label get Default.vEntity_TimeZoneLabel in a char(3)
                                    // column and an offset of 0, and new rows default to the same
                                    // values. zLog_ETL.DateTime_UI starts as a copy of DateTime.
                                    // zLog_ETL_LoadDetail is dropped here so the CREATE VIEW
                                    // further down, which runs only when the view is missing,
                                    // rebuilds it with the new columns.
                                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                            ALTER TABLE [Statement] ADD [ObjectType][int] NULL;GO;
											                        ALTER TABLE [Statement] ADD  CONSTRAINT [DF_Statement_ObjectType]  DEFAULT ((1)) FOR [ObjectType];GO;
                                         
                                            ALTER TABLE [Entity] ADD [TimeZoneUI_AddMinutes][int] NULL;GO;
											                        ALTER TABLE [Entity] ADD  CONSTRAINT [DF_Entity_TimeZoneUI_AddMinutes]  DEFAULT ((0)) FOR [TimeZoneUI_AddMinutes];GO;
                                          
                                            ALTER TABLE [Entity] ADD [TimeZoneUI_Label][Char](3) NULL;GO;
											                        ALTER TABLE [Entity] ADD  CONSTRAINT [DF_Entity_TimeZoneUI_Label]  DEFAULT (('" + Default.vEntity_TimeZoneLabel + @"')) FOR [TimeZoneUI_Label];GO;
                                          
                                            ALTER TABLE [AgentProtocol] ADD [NextRun_DT_UI][datetime2] NULL;GO;
                                            ALTER TABLE [zLog_ETL] ADD [DateTime_UI][datetime2] NULL;GO;
											                        ALTER TABLE [Job] ADD [NextRun_DT_UI][datetime2] NULL;GO;

		                                            UPDATE[Entity]  WITH (ROWLOCK, UPDLOCK) SET [TimeZoneUI_AddMinutes] = 0,[TimeZoneUI_Label] = '" + Default.vEntity_TimeZoneLabel + @"'  WHERE [TimeZoneUI_Label] is null;GO; 
		                                            UPDATE[zLog_ETL]  WITH (ROWLOCK, UPDLOCK) SET [DateTime_UI] = [DateTime]  WHERE [DateTime_UI] is null ;GO; 

		                                            ALTER TABLE [DataSource] ADD [RowMetadata][varchar](max) NULL;GO;
											                        ALTER TABLE [Statement] ADD [RowMetadata][varchar](max) NULL;GO;
		                                            ALTER TABLE [StatementColumn] ADD [RowMetadata][varchar](max) NULL;GO;

		                                            ALTER TABLE [Entity] ADD [LineOwnerID][varchar](15) NULL;GO;
		                                            ALTER TABLE [AgentProtocol] ADD [LineOwnerID][varchar](15) NULL;GO;
		                                            ALTER TABLE [Job] ADD [LineOwnerID][varchar](15) NULL;GO;
		                                            ALTER TABLE [JobStep] ADD [LineOwnerID][varchar](15) NULL;GO;
		                                            ALTER TABLE [Script] ADD [LineOwnerID][varchar](15) NULL;GO;
		                                            ALTER TABLE [DataSource] ADD [LineOwnerID][varchar](15) NULL;GO;
											                        ALTER TABLE [Statement] ADD [LineOwnerID][varchar](15) NULL;GO;
		                                            ALTER TABLE [StatementColumn] ADD [LineOwnerID][varchar](15) NULL;GO;

		                                            UPDATE [Entity]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is NULL;GO;
		                                            UPDATE [AgentProtocol]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is NULL;GO;
		                                            UPDATE [Job]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is NULL;GO;
		                                            UPDATE [JobStep]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is NULL;GO;
		                                            UPDATE [Script]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is NULL;GO;
		                                            UPDATE [DataSource]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is NULL;GO;
											                        UPDATE [Statement]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is NULL;GO;
		                                            UPDATE [StatementColumn]  WITH (ROWLOCK, UPDLOCK) SET [LineOwnerID] = 'HS-26092001'  WHERE [LineOwnerID] is null;GO;

		                                            DROP VIEW[zLog_ETL_LoadDetail];GO;
		                                            ALTER TABLE [DataSource] ADD [ToolTip][varchar](500) NULL;GO;
		                                            ALTER TABLE [Statement] ADD [UpdatedAtDW][varchar](15) NULL;GO;
		                                            ALTER TABLE [Statement] ADD [CreatedAtDW][varchar](15) NULL;GO;

											                        ALTER TABLE [DataSource] ADD [SqlConnString][varchar](max) NULL;GO;
											                        ALTER TABLE [DataSource] ADD [TrustServerCertificate][bit] NULL;GO;
											                        ALTER TABLE [DataSource] ADD [Encrypt][varchar](500) NULL;GO;
                                            
                                            ALTER TABLE [DataWarehouse] ADD [SqlConnString] [varchar](max) NULL;GO;", 0, true, true, null, false);
                                }


                                // Runs only when dbo.UniqueRunIDInstance is absent, or under
                                // ForceAll. Both sequences are dropped and recreated 1000 above
                                // the newest zLog_ETL row that has both IDs: a last ProcessRunID
                                // of 58,000 gives a start of 59,000. With no such row, both
                                // variables keep 1 and both sequences start at 1,001. CREATE
                                // SEQUENCE needs a constant START WITH, so the values are written
                                // into text and run through sp_executesql.
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM sys.sequences
                                                    WHERE name = 'UniqueRunIDInstance'AND schema_id = SCHEMA_ID('dbo')") != 1)
                                {
                                    // In one time only execution
                                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                            Declare @RRunID bigint = 1 ,@PRunID bigint = 1,@sql NVARCHAR(MAX);

		                                            SELECT top 1
		                                                  @RRunID = [RefreshRunID],
		                                                  @PRunID  = [ProcessRunID]
		                                              FROM [dbo].[zLog_ETL] 
		                                              where 
		                                                [RefreshRunID] is not null and 
		                                                [ProcessRunID] is not null 
		                                                    order by [zLog_ETL_Key] desc 

		                                            IF EXISTS (
		                                                SELECT 1
		                                                FROM sys.sequences
		                                                WHERE name = 'UniqueRunIDInstance'
		                                                  AND schema_id = SCHEMA_ID('dbo')
		                                            )
		                                                DROP SEQUENCE [dbo].[UniqueRunIDInstance];

		                                            IF EXISTS (
		                                                SELECT 1
		                                                FROM sys.sequences
		                                                WHERE name = 'UniqueProcessRunID'
		                                                  AND schema_id = SCHEMA_ID('dbo')
		                                            )
		                                                DROP SEQUENCE [dbo].[UniqueProcessRunID];

                                              SET @sql = '
                                                CREATE SEQUENCE [dbo].[UniqueRunIDInstance] 
                                                    AS BIGINT
                                                    START WITH ' + CAST(@RRunID + 1000 AS NVARCHAR(50)) + '
                                                    INCREMENT BY 1
                                                    MINVALUE 1
                                                    MAXVALUE 9223372036854775807
                                                    CACHE 10;
                                                CREATE SEQUENCE [dbo].[UniqueProcessRunID] 
                                                    AS BIGINT
                                                    START WITH ' + CAST(@PRunID + 1000 AS NVARCHAR(50)) + '
                                                    INCREMENT BY 1
                                                    MINVALUE 1
                                                    MAXVALUE 9223372036854775807
                                                    CACHE 10;';
        
                                            EXEC sp_executesql @sql;", 0, true, true, null, false);
                                }

                                // recreate if changes
                                MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                            IF OBJECT_ID(N'dbo.zLog_ETL_LoadDetail', N'V') IS NULL
                                            EXEC('CREATE VIEW[zLog_ETL_LoadDetail]
                                            AS
                                            SELECT TOP(5000) zLog_ETL.zLog_ETL_Key, zLog_ETL.Entity_Key, zLog_ETL.EntityID, zLog_ETL.Job_Key, zLog_ETL.User_Key, zLog_ETL.DateTime, zLog_ETL.DateTime_UI,
                                                                zLog_ETL.[Desc], zLog_ETL.ResultType, zLog_ETL.SourceError, zLog_ETL.ProcessRunID, zLog_ETL.ObjectType, zLog_ETL.ObjectID, 
                                                                zLog_ObjectStats.[index],zLog_ObjectStats.ObjectType as [_ObjectType] ,zLog_ObjectStats.ObjectID as [_ObjectID], zLog_ObjectStats.AgentDevice_Key,
                                                                zLog_ETL.ObjectStats_Key,zLog_ObjectStats.CreatedAt, zLog_ObjectStats.UpdatedAt, zLog_ObjectStats.Status, zLog_ObjectStats.RecCount, zLog_ObjectStats.Step, 
                                                                zLog_ObjectStats.DTBegin, zLog_ObjectStats.DTSPrepare, zLog_ObjectStats.DTSLoad, zLog_ObjectStats.DTSAdequacy, zLog_ObjectStats.DTSTransformation, 
                                                                zLog_ObjectStats.DTSProcessed, zLog_ObjectStats.DTEnd,  zLog_ObjectStats.RowsBefore, zLog_ObjectStats.RowsDeleted, zLog_ObjectStats.RowsUpdated, 
                                                                zLog_ObjectStats.RowsKept, zLog_ObjectStats.RowsInserted, zLog_ObjectStats.RowsAfter, zLog_ObjectStats.RefreshCriteria
                                            FROM     [zLog_ETL] LEFT OUTER JOIN
                                                                [zLog_ObjectStats] ON zLog_ETL.ObjectStats_Key = zLog_ObjectStats.zLog_ObjectStats_Key
                                            ORDER BY zLog_ETL.ProcessRunID DESC, zLog_ETL.zLog_ETL_Key')", 0, true, true, null, false);

                                // UPDATE
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'Script' AND column_name = N'ObjectType' AND TABLE_SCHEMA = N'dbo'") != 1)
                                {
                                    // Script rows of Type 5 without an ObjectID get the text of
                                    // SPParameters from the second character up to the first
                                    // comma, and ObjectType 1. Example: '#42,7' has its comma at
                                    // position 4, so 2 characters from position 2 give '42'. Each
                                    // such row needs a comma after position 2, since a missing
                                    // comma makes the length negative and SUBSTRING raises an
                                    // error. The extracted text must also convert to int.
                                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                                    ALTER TABLE Script ADD [ObjectType][int] NULL;GO;
                                                    ALTER TABLE Script ADD [ObjectID][int] NULL;GO;GO;
                                             
                                                    UPDATE [dbo].[Script]
                                                         SET [ObjectID] = Substring([SPParameters],2,CHARINDEX(',', [SPParameters])-2 ) ,  
                                                                [ObjectType] = 1
                                                             Where Type = 5 and [ObjectID] is null ;GO;", 0, true, true, null, false);
                                }

                                // This step and the ones after it sit outside the zLog_ETL and
                                // EntityAgentDevice probes. Each is reached on every pass through
                                // the enclosing gates and closes itself through the column it
                                // adds. The table name is compared as N'JOB' under the database
                                // collation, so on a case-insensitive collation it matches the Job
                                // table named elsewhere in this method. The call passes true for
                                // the two flags that the password UPDATEs set to false.
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'JOB' AND column_name = N'EnableSchedule' AND TABLE_SCHEMA = N'dbo'") != 1)
                                {
                                    // The default covers new jobs and the UPDATE sets 1 on
                                    // existing ones, so no job is left with NULL in
                                    // EnableSchedule.
                                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                                    ALTER TABLE JOB ADD [EnableSchedule][bit] NULL;GO;
                                                    ALTER TABLE [JOB] ADD DEFAULT (1) FOR [EnableSchedule];GO;
                                                    UPDATE [dbo].[JOB]
                                                        SET EnableSchedule = 1
                                                            Where [EnableSchedule] is null;", 0, true, true, null, false);
                                }

                                // Adds a nullable Timeout to DataSource and Entity; existing rows
                                // keep NULL.
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'Entity' AND column_name = N'Timeout' AND TABLE_SCHEMA = N'dbo'") != 1)
                                {
                                    //DataSource
                                    //Entity
                                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                                     ALTER TABLE[DataSource] ADD[Timeout] int NULL;GO;
                                                     ALTER TABLE[Entity] ADD[Timeout] int NULL;GO;", 0, true, true, null, false);
                                }


                                // Only DealingProtocol.LineOwnerID is probed, although the batch
                                // also adds and fills DealingRequest.LineOwnerID. Once
                                // DealingProtocol has the column, the DealingRequest part is sent
                                // again only under ForceAll. The ROWLOCK and UPDLOCK hints match
                                // those of the earlier LineOwnerID backfill.
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'DealingProtocol' AND column_name = N'LineOwnerID' AND TABLE_SCHEMA = N'dbo'") != 1)
                                {
                                    // Dealing rows get the same LineOwnerID value as the backfill
                                    // of the other tables above, and only where it is still NULL.
                                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"
                                                    ALTER TABLE[DealingProtocol] ADD [LineOwnerID][varchar](15) NULL;GO;
                                                    UPDATE [DealingProtocol] WITH(ROWLOCK, UPDLOCK) SET[LineOwnerID] = 'HS-26092001'  WHERE[LineOwnerID] is NULL;GO;
                                                    ALTER TABLE [DealingRequest] ADD [LineOwnerID][varchar](15) NULL;GO;
                                                    UPDATE [DealingRequest] WITH(ROWLOCK, UPDLOCK) SET[LineOwnerID] = 'HS-26092001'  WHERE[LineOwnerID] is NULL;GO;", 0, true, true, null, false);
                                }

                                // This is the last step of the upgrade and, like the rest, is
                                // reached only through the version or ForceAll gates above. The
                                // text opens with '--- Skip missed runs', a T-SQL comment that
                                // ends at the line break, so the ALTER on the next line is still
                                // part of the batch. This step never touches Command, so it does
                                // not change the return value.
                                if (ForceAll || MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) 
                                           WHERE table_name = N'JOB' AND column_name = N'RunMissedJobs' AND TABLE_SCHEMA = N'dbo'") != 1)
                                {
                                    // Same pattern as EnableSchedule: default 1 for new jobs, and
                                    // 1 written into existing ones.
                                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"  --- Skip missed runs
                                                    ALTER TABLE JOB ADD [RunMissedJobs][bit] NULL;GO;
                                                    ALTER TABLE [JOB] ADD DEFAULT (1) FOR [RunMissedJobs];GO;
                                                    UPDATE [dbo].[JOB]
                                                        SET RunMissedJobs = 1
                                                            Where [RunMissedJobs] is null;", 0, true, true, null, false);

                                }
                            }
                        }
                    }

                }

            }

            // Returns the last SQL text assigned to Command, not a record of everything run.
            // Batches passed straight to ExecuteNonQuery are never stored, so after the late steps
            // the result is still the last assigned batch, such as the AgentDevice migration. It
            // is an empty string when the outer gates skip the upgrade.
            return Command;
        }
    }
}
