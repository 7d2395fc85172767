using System;
using System.Data;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Process-wide warehouse connection settings and the schema-resolution rules; all state is
    /// static and shared by every caller.
    /// </summary>
    public static class DSDataWarehouse
    {
        #region Private Connection variables

        public static SqlConnection Master_SqlConnection;
        public static SqlCommand Master_SqlCommand;

        #endregion

        public static string Key { get; set; } = string.Empty;
        public static string ServerName { get; set; } = string.Empty;
        public static string DBName { get; set; } = string.Empty; // database name Of defined connection
        public static string Schema_BaseName { get; set; } = "dbo"; // database schema name Of defined connection
        public static string Username { get; set; } = string.Empty; // account name used on server connection
        public static string Password { get; set; } = string.Empty; // password used on server account connection
        public static bool MultiTenant { get; set; } = false; // indicates if job will run multi or single client
        public static int AutenticationType { get; set; } = 0; // indicates if connection is from SQL (0) Or Windows login (1)
        public static int DW_AgentKey { get; set; } = 0;
        public static string DefaultSchemaName_Out { get; set; } = string.Empty; // Default DataBase Schema Name
        public static string ConnectionStrings { get; set; } = string.Empty;
        public static string DataSource_DictionaryMetadada { get; set; } = string.Empty;
        public static string DataSource_UpdateMDic { get; set; } = string.Empty;
        public static string DW_DeviceFullName { get; set; } = string.Empty; // define current Data Warehouse database Server with full name
        public static string TableName_Out { get; set; } = string.Empty;
        public static string TableSchemaName_Out { get; set; } = string.Empty;


        #region Data Warehouse setup Schemas and  names

        //  https://stackoverflow.com/questions/235079/whats-the-equivalent-of-nvl-in-sql-server
        //  https://stackoverflow.com/questions/32458977/how-to-make-a-variable-in-a-select-statement-in-sql-server

        public static void SetDefaultSchemaName_Out()
        {
            // The schema is recomputed when none is set yet or when it no longer matches
            // DSConstantArea.EnvrmDSDWShm; the three fields then receive the same value so they
            // stay in step.
            if (string.IsNullOrEmpty(DefaultSchemaName_Out) || DSConstantArea.EnvrmDSDWShm != DefaultSchemaName_Out)
            {
                var newSchemaName = DSWhatIsMySchemaName(Schema_BaseName);
                DefaultSchemaName_Out = newSchemaName;
                DSConstantArea.EnvrmDSDWShm = newSchemaName;
                TableSchemaName_Out = newSchemaName;
            }
            // Log table names are rebuilt on every call, e.g. schema dbo gives [dbo].[zLog_ETL]
            // and [dbo].[zLog_TableStats].
            Default.vDataWarehouse_zLog_ETLName = "[" + DefaultSchemaName_Out + "].[" + "zLog_ETL" + "]";
            Default.vDataWarehouse_zLog_TableStatsName = "[" + DefaultSchemaName_Out + "].[" + "zLog_TableStats" + "]";
        }

        /// <summary>
        /// Re-runnable DDL: each table and each added column is guarded by an existence check.
        /// zPelvoTor is a schema token that callers replace before execution, as NewInstance and
        /// CreateInstance do with dbo. DSConstantArea.EndBatchBlocks separates the batches.
        /// </summary>
        public static string Statement_TableStats { get; set; } = @"
            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'zPelvoTor' and name = N'zLog_TableStats')
            Begin
            CREATE TABLE[zPelvoTor].[zLog_TableStats] ([zLog_TableStats_Key][int] IDENTITY(1,1) NOT NULL,[TableName] [nvarchar] (200) NULL,[RefreshRunID] [nvarchar] (100) NULL,
            [EntityID] [nvarchar] (100) NULL,[Entity_Key] [int] NULL,[DTBegin] [datetime] NULL DEFAULT(getdate()), [DTEnd] [datetime] NULL,[RowsBefore] [int] NULL,
            [RowsDeleted] [int] NULL,[RowsUpdated] [int] NULL,[RowsKept] [int] NULL,[RowsInserted] [int] NULL,[RowsAfter] [int] NULL,[RefreshCriteria] [nvarchar] (200) NULL) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_TableStats_Entity_Key] ON[zPelvoTor].[zLog_TableStats] ([Entity_Key] ASC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_TableStats_RefreshRunID] ON[zPelvoTor].[zLog_TableStats] ([RefreshRunID] ASC) ON[PRIMARY];
                CREATE NONCLUSTERED INDEX[zLog_TableStats_DTBegin] ON[zPelvoTor].[zLog_TableStats]([DTBegin] ASC) ON[PRIMARY];
            End
            " + DSConstantArea.EndBatchBlocks + @"
            IF NOT EXISTS(SELECT 1 FROM sys.columns c
                            INNER JOIN sys.tables t ON c.object_id = t.object_id
                            INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                WHERE t.name = N'zLog_TableStats'
                                  AND c.name = N'StatementID'
                                  AND s.name = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zLog_TableStats] ADD [StatementID] [int] NULL;'); 

            " + DSConstantArea.EndBatchBlocks + @"
            IF NOT EXISTS(SELECT 1 FROM sys.columns c
                            INNER JOIN sys.tables t ON c.object_id = t.object_id
                            INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                WHERE t.name = N'zLog_TableStats'
                                  AND c.name = N'ObjectTID'
                                  AND s.name = N'zPelvoTor')
                 EXEC('ALTER TABLE[zPelvoTor].[zLog_TableStats] ADD [ObjectTID] [int] NULL;'); 
            " + DSConstantArea.EndBatchBlocks;

        /// <summary>
        /// Same pattern as Statement_TableStats; the later column checks bring an older zLog_ETL up
        /// to the current layout, including ProcessRunID as bigint, which CreateInstance reads
        /// back.
        /// </summary>
        public static string Statement_Log_ETL { get; set; } = @"
    IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'zPelvoTor' and name = N'zLog_ETL')
    Begin
        CREATE TABLE[zPelvoTor].[zLog_ETL]([zLog_ETL_Key] [int] IDENTITY(1,1) NOT NULL,[DeviceUserName] [nvarchar](200) NULL,[Entity_Key] [int] NULL,
    [EntityID] [nvarchar] (100) NULL,[RefreshRunID] [nvarchar](50) NULL,[Job_Key] [int] NULL,[User_Key] [int] NULL,[DateTime] [datetime] NULL DEFAULT(getdate()),
    [Desc] [nvarchar](max) NULL,[SDescription] [nvarchar](max) NULL,[SourceError] [nvarchar](max) NULL,[ResultType] [int] NULL,[MT] [int] NULL,CONSTRAINT [zLog_ETL_Key] Primary Key CLUSTERED ([zLog_ETL_Key] ASC)) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY]
        CREATE NONCLUSTERED INDEX[zLog_ETL_Entity_Key] ON[zPelvoTor].[zLog_ETL]([Entity_Key] ASC) ON[PRIMARY];
        CREATE NONCLUSTERED INDEX[zLog_ETL_RefreshRunID] ON[zPelvoTor].[zLog_ETL]([RefreshRunID] ASC) ON[PRIMARY];
        CREATE NONCLUSTERED INDEX[zLog_ETL_DTBegin] ON[zPelvoTor].[zLog_ETL] ([DateTime] ASC) ON[PRIMARY];
        CREATE NONCLUSTERED INDEX[zLog_ETL_ResultType] ON[zPelvoTor].[zLog_ETL] ([ResultType] ASC) ON[PRIMARY];
    End
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS(SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zLog_ETL'
                          AND c.name = N'SourceError'
                          AND s.name = N'zPelvoTor')
         EXEC('ALTER TABLE[zPelvoTor].[zLog_ETL] ADD [SourceError] [nvarchar](max) NULL;')
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS(SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zLog_ETL'
                          AND c.name = N'StatementID'
                          AND s.name = N'zPelvoTor')
         EXEC('ALTER TABLE[zPelvoTor].[zLog_ETL] ADD [StatementID] [int] NULL;'); 
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS(SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zLog_ETL'
                          AND c.name = N'ObjectTID'
                          AND s.name = N'zPelvoTor')
         EXEC('ALTER TABLE[zPelvoTor].[zLog_ETL] ADD [ObjectTID] [int] NULL;');
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS(SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zLog_ETL'
                          AND c.name = N'ProcessRunID'
                          AND s.name = N'zPelvoTor')
         EXEC('ALTER TABLE[zPelvoTor].[zLog_ETL] ADD [ProcessRunID] [bigint] NULL;');
    " + DSConstantArea.EndBatchBlocks + @"
    ";
        /// <summary>
        /// These tables are created without a schema prefix, so SQL Server places them in the
        /// connecting user's default schema. zProcessRunID supplies fallback process ids in
        /// CreateInstance.
        /// </summary>
        public static string Statement_EntityAttribute { get; set; } = @"
    IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'dbo' and name = N'zEntityAttribute')
    Begin
        CREATE TABLE [zEntityAttribute] ([zEntityAttribute_Key] [int] IDENTITY(1,1) NOT NULL, [EntityID] [nvarchar](100) NULL, [Entity_Key] [int] NULL,	[PnLType] [char](1) NULL, 
                [FYrStart_Int2] [int] NULL, [CYE_Value] [varchar](50) NULL, [ReportingDateSelection] [int] NULL, [UpdatedAt] [datetime] NULL,	[CreatedAt] [datetime] NULL )
        CREATE NONCLUSTERED INDEX[zEntityAttribute_Entity_Key] ON[zEntityAttribute]([Entity_Key] ASC) ON[PRIMARY]
    End
     " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'dbo' and name = N'zScriptCommand')
    Begin
        CREATE TABLE [zScriptCommand]([zScriptCommand_Key][int] IDENTITY(1,1) NOT NULL,[RefreshRunID] [nvarchar] (50) NULL,[Name] [nvarchar] (50) NULL,[Type] [int] NULL,
                [Command][nvarchar](max) NULL,[SP_Command] [nvarchar](max) NULL,[Enabled] [int] NULL,[Status] [int] NULL,[DTRequest] [datetime] NULL,
                [DescLog] [nvarchar] (150) NULL) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY];
        CREATE NONCLUSTERED INDEX[zScriptCommand_Key] ON[zScriptCommand] ([zScriptCommand_Key] DESC) ON[PRIMARY];
        CREATE NONCLUSTERED INDEX[zScriptCommand_RefreshRunID] ON[zScriptCommand] ([RefreshRunID] ASC) ON[PRIMARY];
    End 
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS (SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'dbo' and name = N'zProcessRunID') 
        CREATE TABLE [zProcessRunID] ([ProcessRunID][bigint] IDENTITY(1, 1) NOT NULL, [Control] [nchar] (1) NULL, 
            CONSTRAINT[PK_zProcessRunID] PRIMARY KEY CLUSTERED ([ProcessRunID] ASC )WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, 
            IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON[PRIMARY]) ON[PRIMARY] 
    " + DSConstantArea.EndBatchBlocks;
        public static string Statement_zEntity { get; set; } = @"
    IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'zPelvoTor' and name = N'zEntity')
    Begin
        CREATE TABLE[zPelvoTor].[zEntity] ([Entity_Key] [int] NULL,[PK_Entity] [int] NULL,[EntityName] [nvarchar](100) NULL,[EntityID] [nvarchar](100) NULL,
                [DT_LatestLoadStart] [datetime] NOT NULL DEFAULT(getdate()) ,[0_UnionID] [nvarchar](100) NULL,
                [PnLType] [char](1) NULL,[FYrStart_Int2] [int] NULL,[CYE_Value] [nvarchar] (50) NULL, [ReportingDate] [Date] NULL,[0_<@EntityID@>] [nvarchar](100) NULL)
        CREATE NONCLUSTERED INDEX[zEntity_Entity_Key] ON[zPelvoTor].[zEntity] ([Entity_Key] ASC) ON[PRIMARY];
    End
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zEntity'
                          AND c.name = N'PK_Entity'
                          AND s.name = N'zPelvoTor')
         EXEC('ALTER TABLE[zPelvoTor].[zEntity] ADD [0_<@EntityID@>] [nvarchar](100) NULL;')
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zEntity'
                          AND c.name = N'PK_Entity'
                          AND s.name = N'zPelvoTor')
    Begin
         EXEC('ALTER TABLE[zPelvoTor].[zEntity] ADD [Entity_Key] [int] NULL;')
         
         IF EXISTS (SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zEntity'
                          AND c.name = N'PK_Entity'
                          AND s.name = N'zPelvoTor')
           EXEC('UPDATE [zPelvoTor].[zEntity] SET [Entity_Key] = <@Entity_Key@>;')

        IF EXISTS (SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zEntity'
                          AND c.name = N'PK_Entity'
                          AND s.name = N'zPelvoTor')
            EXEC('UPDATE [zPelvoTor].[zEntity] SET [Entity_Key] = <@Entity_Key@>;')
    End
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zEntity'
                          AND c.name = N'PK_Entity'
                          AND s.name = N'zPelvoTor')
    Begin
         EXEC('ALTER TABLE[zPelvoTor].[zEntity] ADD [PK_Entity] [int] NULL;')
         IF EXISTS (SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zEntity'
                          AND c.name = N'PK_Entity'
                          AND s.name = N'zPelvoTor')
            EXEC('UPDATE [zPelvoTor].[zEntity] SET [PK_Entity] = <@Entity_Key@>;')
         IF EXISTS (SELECT 1 FROM sys.columns c
                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                            WHERE t.name = N'zEntity'
                            AND c.name = N'PK_Entity'
                            AND s.name = N'zPelvoTor')
            EXEC('UPDATE [zPelvoTor].[zEntity] SET [PK_Entity] = <@Entity_Key@>;')
    End
    " + DSConstantArea.EndBatchBlocks + @"
    ";

        /// <summary>
        /// Builds, but does not run, a script that moves TargetTableName from SchemaNameNow to
        /// SchemaNameNew. A table of that name already in the target schema is dropped first. The
        /// DDL puts the names between [ ] as given, so pass them without brackets.
        /// </summary>
        public static string MovetableSchema(string SchemaNameNew, string SchemaNameNow, string TargetTableName)
        {
            // If the transfer fails, the transaction is undone and the move is forced: an empty
            // copy is made with SELECT TOP 0 INTO, the rows are moved by ALTER TABLE SWITCH, and
            // the source table is dropped. SWITCH requires both tables to match in structure, and
            // SELECT INTO copies columns only, not indexes or constraints.
            return @" 
    IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
								WHERE schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(SchemaNameNow)) + @"' And 
											            name = N'" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(TargetTableName)) + @"')
    Begin 
        BEGIN TRY -- 'Move table to Schema'
            BEGIN TRANSACTION;
                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
			            WHERE schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(SchemaNameNew) + @"' and name = N'" + DSToolkitBase.DSQuotMarks(TargetTableName) + @"') 
                    DROP TABLE[" + SchemaNameNew + "].[" + TargetTableName + @"];
                    ALTER SCHEMA[" + SchemaNameNew + "] TRANSFER[" + SchemaNameNow + "].[" + TargetTableName + @"];
            COMMIT TRANSACTION;
        END TRY
        BEGIN CATCH -- 'Force Move table to Schema'
            IF @@TRANCOUNT > 0
               ROLLBACK TRANSACTION;
            SELECT top 0 * into [" + SchemaNameNew + "].[" + TargetTableName + "] From [" + SchemaNameNow + "].[" + TargetTableName + @"] WITH (NOLOCK);        
            ALTER TABLE [" + SchemaNameNow + "].[" + TargetTableName + "] SWITCH TO [" + SchemaNameNew + "].[" + TargetTableName + @"];
            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
			    WHERE schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(SchemaNameNow) + @"' and name = N'" + DSToolkitBase.DSQuotMarks(TargetTableName) + @"') 
                DROP TABLE[" + SchemaNameNow + "].[" + TargetTableName + @"];
        END CATCH
    End;";
        }
        /// <summary>
        /// Resolves a schema name. Null, blank or the text "null" in any case count as no
        /// data-source schema. In multi-tenant mode the entity id from Default.vEntity_EntityID is
        /// always used; otherwise a non-blank Schema_BaseName replaces it, and a non-blank
        /// DataSource_Schema wins over both.
        /// </summary>
        public static string DSWhatIsMySchemaName(string DataSource_Schema)
        {
            if (DataSource_Schema == null) { DataSource_Schema = string.Empty; }

            // Defines Default Management Master Key 
            string tempName = Default.vEntity_EntityID.ToString().Trim();

            if (DataSource_Schema != null)
            {
                if (string.IsNullOrEmpty(DataSource_Schema.Trim()) || DataSource_Schema.Trim().ToLower() == "null") { DataSource_Schema = string.Empty; }
            }

            // A null Schema_BaseName throws inside this block, and the catch falls back to the
            // entity id.
            try
            {
                if (!MultiTenant)
                {
                    // isn't necessary DataSource_Schema and Schema_BaseName For Entity Tenant Case
                    if (!string.IsNullOrEmpty(Schema_BaseName.ToString().Trim())) { tempName = Schema_BaseName.ToString().Trim(); }
                    if (!string.IsNullOrEmpty(DataSource_Schema.ToString().Trim())) { tempName = DataSource_Schema.ToString().Trim(); }
                }
            }
            catch { tempName = Default.vEntity_EntityID.ToString().Trim(); }
            // Single quotes are stripped, e.g. ab'c becomes abc.
            tempName = tempName.Replace("'", "");
            return tempName;

        }
        /// <summary>
        /// Picks the output schema for a table. Multi-tenant always ends with the entity id through
        /// DSWhatIsMySchemaName. Single-tenant takes the first non-blank of table, data-source and
        /// warehouse schema, then Schema_BaseName, then the entity id; e.g. ("dw", "", "tbl") gives
        /// "tbl" and ("dw", "", "") gives "dw".
        /// </summary>
        public static string TBWhatIsMySchemaName(string DW_Out_Schema, string DS_Out_Schema, string Tbl_Out_Schema)
        {
            if (string.IsNullOrEmpty(DW_Out_Schema)) { DW_Out_Schema = string.Empty; }
            if (string.IsNullOrEmpty(DS_Out_Schema)) { DS_Out_Schema = string.Empty; }
            if (string.IsNullOrEmpty(Tbl_Out_Schema)) { Tbl_Out_Schema = string.Empty; }

            // Defines Default Management Master Key 
            string tempName = Default.vEntity_EntityID.ToString().Trim();

            try
            {
                if (MultiTenant)
                { tempName = DSWhatIsMySchemaName(DW_Out_Schema); }
                else
                {
                    // isn't necessary DataSource_Schema and Schema_BaseName For Entity Tenant Case
                    if (!string.IsNullOrEmpty(Tbl_Out_Schema.ToString().Trim()))
                    { tempName = Tbl_Out_Schema.ToString().Trim(); }
                    else if (!string.IsNullOrEmpty(DS_Out_Schema.ToString().Trim()))
                    { tempName = DS_Out_Schema.ToString().Trim(); }
                    else if (!string.IsNullOrEmpty(DW_Out_Schema.ToString().Trim()))
                    { tempName = DW_Out_Schema.ToString().Trim(); }
                    else
                    { tempName = DSWhatIsMySchemaName(Schema_BaseName); }
                }
            }
            catch { tempName = Default.vEntity_EntityID.ToString().Trim(); }
            tempName = tempName.Replace("'", "");
            return tempName;
        }
        #endregion
    }

    /// <summary>
    /// Issues the run id (RefreshRunID text) and the process id (ProcessRunID number) for each load
    /// run, honouring forced values when set.
    /// </summary>
    public static class DSInstanceControl
    {
        /// <summary>
        /// Starts as a 19-digit local timestamp, so it is non-empty before any database-issued run
        /// id exists.
        /// </summary>
        public static string RunIDInstance_Old { get; set; } = DateTime.Now.ToString("yyMMddHHmmssfffffff");
        public static string RunIDInstance_Force { get; set; } = string.Empty;
        public static long RunIDInstance_ForceT { get; set; } = 0;

        public static long DSProcessRunID { get; set; } = 0;
        public static long DSProcessRunID_Force { get; set; } = 0;

        public static string CTL_UI_WDogActive = string.Empty;
        public static string CTL_UI_WDogNotify = string.Empty;
        public static string CTL_UI_WDogMkBlock = string.Empty;
        public static bool CTL_UI_WDogEnabled { get; set; } = false;

        public static bool CTL_UI_Refresh_On = false;
        public static int CTL_UI_TimerInterval = 2000;
        public static int CTL_UI_TimeMXIntervl = 45000;
        public static int CyclicTimerInterval = 8000;

        /// <summary>
        /// Starts a new load run: issues a new run id and a process id and makes both current.
        /// </summary>
        public static bool StartInstance()
        {
            // reset Run Instance Control to a new Instance
            string instOld = RunIDInstance_Old;
            RunIDInstance_Old = NewInstance();

            // The second if is the whole body of the first. The forced process id is dropped only
            // when a real previous run id existed and a different one was just issued, so
            // CreateInstance allocates a fresh process id instead of reusing the forced one.
            if (!string.IsNullOrEmpty(instOld) && instOld.Trim() != "0" && instOld != RunIDInstance_Old)
            if (DSProcessRunID_Force > 0) ResetInstance();

            long newProcID = CreateInstance();

            // Both fields take the new id; while DSProcessRunID_Force is above 0, later
            // CreateInstance calls return it unchanged until ResetInstance.
            DSProcessRunID = newProcID;
            DSProcessRunID_Force = newProcID;

            // True when NewInstance produced a run id different from the one held before the call.
            return instOld != RunIDInstance_Old;
        }

        public static string NewInstance()
        {
            // An empty or "0" forced run id means none is set. When only a forced process id is
            // known, the run id is recovered from a zLog_ETL row with that ProcessRunID and
            // adopted as both the forced and the current id.
            if (RunIDInstance_Force == string.Empty || RunIDInstance_Force.Trim() == "0")
            {
                // By Redefining the Control
                if (DSProcessRunID_Force > 0)
                {
                    // check if Control Setup was not Secured
                    if (string.IsNullOrEmpty(RunIDInstance_Force) || RunIDInstance_Force.Trim() == "0")
                    {
                        // load last instance based on latest RunID
                        string qryRes = MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format(@"SELECT TOP 1 [RefreshRunID] 
								FROM [zLog_ETL] WITH (NOLOCK) 
							Where [ProcessRunID] = {0} 
							Order by ProcessRunID Desc;", DSProcessRunID_Force),true,null);
                        RunIDInstance_Force = qryRes;
                        RunIDInstance_Old = qryRes;
                    }
                }
            }

            string instanceID = "";
            instanceID = GetInstance();

            string oldInstID = RunIDInstance_Old;
            // Set when RunIDInstance_Old is overwritten only for the calls below and has to be
            // restored afterwards.
            bool clearInstID = false;

            // Only an empty forced id takes this branch; a forced id still equal to "0" here takes
            // the else branch and comes back as "0" padded to 50 characters.
            if (RunIDInstance_Force == string.Empty)
            {
                if (string.IsNullOrEmpty(RunIDInstance_Old))
                {
                    RunIDInstance_Old = instanceID;
                    clearInstID = true;
                }
                else if (DSProcessRunID == 0)
                {
                    RunIDInstance_Old = instanceID;
                    clearInstID = true;
                }

                // The control-table scripts run once per ControlTableCreate request. zPelvoTor is
                // replaced with dbo, so they create dbo.zLog_ETL and dbo.zLog_TableStats plus the
                // tables of Statement_EntityAttribute. Clearing the flag stops later calls from
                // running them again.
                if (MainConnector.MetaDataSystem.ControlTableCreate)
                {
                    RunIDInstance_Old = instanceID;
                    MainConnector.MetaDataSystem.ExecuteNonQuery((@"
                        " + DSDataWarehouse.Statement_TableStats + @"
                        " + DSDataWarehouse.Statement_Log_ETL + @"
                        " + DSDataWarehouse.Statement_EntityAttribute).Replace("zPelvoTor", "dbo"),DSConstantArea.DefaultCommandTimeout,false,true,null,false); 
                    MainConnector.MetaDataSystem.ControlTableCreate = false;
                }

                if (DSTimers.LoadCntrlPingTableClock.Enabled)
                { Default.ReleaseAccess_Allowed(0, RunIDInstance_Old); }

                // A second id is drawn and released, and this is the value returned, so this
                // branch calls GetInstance twice per call.
                instanceID = GetInstance();
                Default.ReleaseAccess_Allowed(0, instanceID);

                // Restores the run id held before the call, or the returned id when there was
                // none.
                if (clearInstID)
                {
                    if (!string.IsNullOrEmpty(oldInstID))
                    { RunIDInstance_Old = oldInstID; }
                    else
                    { RunIDInstance_Old = instanceID; }
                }
            }
            else
            {
                SqlParameter[] parametersNew = new SqlParameter[]
                { new SqlParameter("@ForceRunID", SqlDbType.VarChar) { Value = RunIDInstance_Force }, };
                // The forced id is round-tripped through a parameterised SELECT and normalised to
                // exactly 50 characters, left-padded with spaces or cut to its first 50.
                instanceID = MainConnector.MetaDataSystem.ExecuteScalar_String(@" Select @ForceRunID AS current_identity_value;",false,parametersNew).ToString().PadLeft(50, ' ').Substring(0, 50);
            }
            return instanceID;
        }

        private static string GetInstance()
        {
            string instID = "";

            try
            {
                instID = MainConnector.MetaDataSystem.ExecuteScalar_String(@"SELECT NEXT VALUE FOR UniqueRunIDInstance AS Instance;",true,null).ToString();
                if (instID == "0")
                {
                    // Fallback when the sequence yields "0": an identity value is reserved by
                    // inserting and deleting one row of the log table in a single transaction.
                    // SCOPE_IDENTITY still returns the deleted row's key, and that identity value
                    // is not handed out again, so each call gets a distinct number.
                    instID = (MainConnector.MetaDataSystem.ExecuteScalar_String((@" 
                            Declare @MarkKey int = 0;
							BEGIN TRANSACTION;
								INSERT INTO " + Default.vMetaDataSystem_zLog_ETLName + @" DEFAULT VALUES;
								SET @MarkKey = SCOPE_IDENTITY();
								DELETE FROM  " + Default.vMetaDataSystem_zLog_ETLName + @" WITH (ROWLOCK) 
									WHERE [zLog_ETL_Key] = @MarkKey;
							COMMIT TRANSACTION;
                            Select @MarkKey AS current_identity_value;").Replace("zPelvoTor", "dbo"), false, null).ToString() + System.DateTime.Now.ToString("yyMMddHHmmssfffffff").Substring(15)).PadLeft(50, ' ').Substring(0, 50);
                }
                else
                {
                    // The 19-character stamp yyMMddHHmmssfffffff keeps only its last four
                    // characters, the final four digits of the seven-digit fraction. With sequence
                    // value 1234 and a fraction ending 4567 the id is "12344567", then padded on
                    // the left with 42 spaces to exactly 50 characters; a longer id keeps only its
                    // first 50.
                    instID = (instID + System.DateTime.Now.ToString("yyMMddHHmmssfffffff").Substring(15)).PadLeft(50, ' ').Substring(0, 50);
                }
            }
            catch { }

            // Any failure is swallowed, so callers get an empty string rather than an exception.
            return instID;
        }

        public static void ResetInstance()
        {
            DSProcessRunID_Force = 0;
        }

        public static long CreateInstance()
        {
            long res = 0;
            // A forced run id without a forced process id is mapped to the highest ProcessRunID
            // logged under that run id. No row gives 0, and a query or parse failure resets to 0;
            // both fall through to allocating a new id.
            if (DSProcessRunID_Force == 0 && !string.IsNullOrEmpty(RunIDInstance_Force))
            {
                try
                {
                    SqlParameter[] parametersNew = new SqlParameter[]
                    { new SqlParameter("@ForceRunID", SqlDbType.VarChar) { Value = RunIDInstance_Force }, };
                    // Trim is applied on both sides because issued run ids are left-padded with
                    // spaces to 50 characters, while a forced id may be set without padding.
                    string temp = MainConnector.MetaDataSystem.ExecuteScalar_String(@"
								SELECT TOP 1 [ProcessRunID] FROM [zLog_ETL] WITH (NOLOCK) 
										where Trim(RefreshRunID) = Trim(@ForceRunID)
									order by ProcessRunID Desc;",true,parametersNew);
                    DSProcessRunID_Force = long.Parse(string.IsNullOrEmpty(temp) ? "0": temp);
                }
                catch { ResetInstance(); }
            }

            if (DSProcessRunID_Force == 0)
            {
                if (MainConnector.MetaDataSystem.ControlTableCreate && DSProcessRunID == 0)
                {
                    DSProcessRunID = res;
                    MainConnector.MetaDataSystem.ExecuteNonQuery((@"
                        " + DSDataWarehouse.Statement_TableStats + @"
                        " + DSDataWarehouse.Statement_Log_ETL + @"
                        " + DSDataWarehouse.Statement_EntityAttribute).Replace("zPelvoTor", "dbo"), DSConstantArea.DefaultCommandTimeout, false, true, null, false);
                    MainConnector.MetaDataSystem.ControlTableCreate = false;
                }

                if (DSTimers.LoadCntrlPingTableClock.Enabled)
                { Default.ReleaseAccess_Allowed(0, RunIDInstance_Old); }

                res = long.Parse(MainConnector.MetaDataSystem.ExecuteScalar_Obj(@"SELECT NEXT VALUE FOR UniqueProcessRunID AS Instance;",0,null).ToString());
                if (res == 0)
                {
                    // Same insert-and-delete reservation on zProcessRunID, which
                    // Statement_EntityAttribute creates, used when UniqueProcessRunID yields 0.
                    // long.Parse is outside any try, so a non-numeric result throws to the caller.
                    res = long.Parse(MainConnector.MetaDataSystem.ExecuteScalar_Obj(@" 
                            Declare @MarkKey int = 0;
							BEGIN TRANSACTION;
								INSERT INTO [zProcessRunID] DEFAULT VALUES;
								SET @MarkKey = SCOPE_IDENTITY(); 
                                DELETE FROM [zProcessRunID] WITH (ROWLOCK) 
										WHERE [ProcessRunID] = @MarkKey;
                            COMMIT TRANSACTION;
                            Select @MarkKey AS current_identity_value;",0,null).ToString());
                }

                Default.ReleaseAccess_Allowed(0, RunIDInstance_Old);
            }
            else
            {
                // A forced process id is reused as is, without touching the database.
                res = DSProcessRunID_Force;
            }

            return res;
        }
    }
}
