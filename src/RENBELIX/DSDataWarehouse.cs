/*
 * Holds the process-wide connection settings of a SQL Server data warehouse, builds the DDL and
 * schema-move scripts run against it, and resolves which schema its tables belong to. Every member
 * is static, so any value set here is seen by all callers. SetDefaultSchemaName_Out resolves a
 * schema through DSWhatIsMySchemaName and copies the result into DefaultSchemaName_Out,
 * TableSchemaName_Out, DSConstantArea.EnvrmDSDWShm and the log-table names held in Default. Most
 * DDL strings carry placeholder tokens that the caller must replace before running them, and
 * DSConstantArea.EndBatchBlocks separates their batches. MovetableSchema and the DDL properties
 * only return SQL text and never execute it.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Because every member is static, there is exactly one warehouse configuration per process,
    /// and assigning any property changes it for all code that reads it later.
    /// </summary>
    public static class DSDataWarehouse
    {
        #region Private Connection variables

        /// <summary>
        /// Process-wide shared instances: a caller that replaces, closes or disposes either one
        /// affects every other caller that uses them.
        /// </summary>
        public static SqlConnection Master_SqlConnection;
        public static SqlCommand Master_SqlCommand;

        #endregion

        public static string Key { get; set; } = string.Empty;
        public static string ServerName { get; set; } = string.Empty;
        public static string DBName { get; set; } = string.Empty; // database name Of defined connection
        /// <summary>
        /// Used as the fallback schema by both resolvers below and as the input to
        /// SetDefaultSchemaName_Out; when it is blank, DSWhatIsMySchemaName falls back to dbo in
        /// single-tenant mode.
        /// </summary>
        public static string Schema_BaseName { get; set; } = "dbo"; // database schema name Of defined connection
        public static string SqlConnString { get; set; } = string.Empty; // explicit connection string of the warehouse, used instead of building one
        public static string Username { get; set; } = string.Empty; // account name used on server connection
        public static string Password { get; set; } = string.Empty; // password used on server account connection
        /// <summary>
        /// When true, DSWhatIsMySchemaName and TBWhatIsMySchemaName ignore every schema argument
        /// and return Default.vEntity_EntityID with its single quotes removed, so each tenant gets
        /// its own schema.
        /// </summary>
        public static bool MultiTenant { get; set; } = false; // indicates if job will run multi or single client
        public static int AutenticationType { get; set; } = 0; // indicates if connection is from SQL (0) Or Windows login (1)
        public static int DW_AgentKey { get; set; } = 0;
        /// <summary>
        /// Written by SetDefaultSchemaName_Out, which keeps it equal to DSConstantArea.EnvrmDSDWShm
        /// and builds the bracketed log-table names from it.
        /// </summary>
        public static string DefaultSchemaName_Out { get; set; } = string.Empty; // Default DataBase Schema Name
        public static string ConnectionStrings { get; set; } = string.Empty;
        public static string DataSource_DictionaryMetadada { get; set; } = string.Empty;
        public static string DataSource_UpdateMDic { get; set; } = string.Empty;
        public static string DW_DeviceFullName { get; set; } = string.Empty; // define current Data Warehouse database Server with full name
        public static string TableName_Out { get; set; } = string.Empty;
        /// <summary>
        /// Only updated when SetDefaultSchemaName_Out actually re-resolves the schema; if the
        /// stored names already match, it keeps whatever value it had before.
        /// </summary>
        public static string TableSchemaName_Out { get; set; } = string.Empty;


        #region Data Warehouse setup Schemas and  names

        //  https://stackoverflow.com/questions/235079/whats-the-equivalent-of-nvl-in-sql-server
        //  https://stackoverflow.com/questions/32458977/how-to-make-a-variable-in-a-select-statement-in-sql-server

        public static void SetDefaultSchemaName_Out()
        {
            // The schema is resolved again when none is stored yet or when
            // DSConstantArea.EnvrmDSDWShm has been changed elsewhere, so after this block all
            // three copies hold the same name. For example, with DefaultSchemaName_Out empty, a
            // single-tenant run and Schema_BaseName "dbo", the result is "dbo".
            if (string.IsNullOrEmpty(DefaultSchemaName_Out) || DSConstantArea.EnvrmDSDWShm != DefaultSchemaName_Out)
            {
                // Schema_BaseName is passed as the data-source schema, so in single-tenant mode a
                // non-blank base name is returned trimmed. A base name that is blank or "null"
                // resolves to dbo.
                var newSchemaName = DSWhatIsMySchemaName(Schema_BaseName);
                DefaultSchemaName_Out = newSchemaName;
                DSConstantArea.EnvrmDSDWShm = newSchemaName;
                TableSchemaName_Out = newSchemaName;
            }
            // Built after the branch so the names always follow the current DefaultSchemaName_Out;
            // "dbo" gives "[dbo].[zLog_ETL]" and "[dbo].[zLog_TableStats]", the tables that the
            // two DDL strings create once their token is replaced with that schema.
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
        /// Creates zLog_ETL under the zPelvoTor token, with a clustered key on zLog_ETL_Key and
        /// indexes on Entity_Key, RefreshRunID, DateTime and ResultType. It then adds SourceError,
        /// StatementID, ObjectTID and ProcessRunID in separate batches, each only when sys.columns
        /// shows that column missing. A freshly created table already has SourceError, so that
        /// guard only matters for older tables, and running the script a second time changes
        /// nothing.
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
        /// Unlike the other DDL strings this one has no zPelvoTor token: existence is checked in
        /// dbo, while the CREATE TABLE statements use unqualified names, so SQL Server places the
        /// tables in the default schema of the connecting user. It creates zEntityAttribute,
        /// zScriptCommand and zProcessRunID, whose bigint identity column is its clustered key. The
        /// zProcessRunID guard needs no Begin/End because its IF controls a single statement.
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
                          AND c.name = N'0_<@EntityID@>'
                          AND s.name = N'zPelvoTor')
         EXEC('ALTER TABLE[zPelvoTor].[zEntity] ADD [0_<@EntityID@>] [nvarchar](100) NULL;')
    " + DSConstantArea.EndBatchBlocks + @"
    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                        WHERE t.name = N'zEntity'
                          AND c.name = N'Entity_Key'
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
        /// Returns, without running it, a script that moves TargetTableName from SchemaNameNow to
        /// SchemaNameNew only if the table exists in SchemaNameNow. Any table already holding that
        /// name in the new schema is dropped first, and ALTER SCHEMA TRANSFER runs inside a
        /// transaction. The outer existence check passes the names through DSUnBracket and
        /// DSQuotMarks, the inner checks only through DSQuotMarks, and the bracketed identifiers
        /// use the arguments unchanged.
        /// </summary>
        public static string MovetableSchema(string SchemaNameNew, string SchemaNameNow, string TargetTableName)
        {
            // If the transfer fails, the CATCH block rolls back any open transaction. It then
            // creates an empty table in the new schema with the source's columns through SELECT
            // TOP 0 INTO, moves the rows there with ALTER TABLE SWITCH, and drops the source table
            // if it still exists. This fallback path runs without an explicit transaction.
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
        /// always used; otherwise Schema_BaseName replaces it, dbo when blank (the schema
        /// EnvironmentTablesBuilder settles for it), and a non-blank DataSource_Schema wins over both.
        /// </summary>
        public static string DSWhatIsMySchemaName(string DataSource_Schema)
        {
            // Turns a null argument into an empty string so the Trim and ToLower calls below
            // cannot throw on it.
            if (DataSource_Schema == null) { DataSource_Schema = string.Empty; }

            // Defines Default Management Master Key 
            string tempName = Default.vEntity_EntityID.ToString().Trim();

            if (DataSource_Schema != null)
            {
                // Input that is blank after trimming, or the text "null" in any case (for example
                // " NULL "), is treated as no data-source schema.
                if (string.IsNullOrEmpty(DataSource_Schema.Trim()) || DataSource_Schema.Trim().ToLower() == "null") { DataSource_Schema = string.Empty; }
            }

            try
            {
                // Only single-tenant mode replaces the entity id taken above. For example,
                // Schema_BaseName "" with DataSource_Schema "null" gives "dbo", and
                // Schema_BaseName "sales" with DataSource_Schema "eu" gives "eu". If
                // Schema_BaseName has been set to null, its ToString call throws, and the catch
                // falls back to the entity id.
                if (!MultiTenant)
                {
                    // isn't necessary DataSource_Schema and Schema_BaseName For Entity Tenant Case
                    tempName = !string.IsNullOrEmpty(Schema_BaseName.ToString().Trim()) ? Schema_BaseName.ToString().Trim() : "dbo";
                    // A non-blank data-source schema overrides both the base name and the dbo
                    // default.
                    if (!string.IsNullOrEmpty(DataSource_Schema.ToString().Trim())) { tempName = DataSource_Schema.ToString().Trim(); }
                }
            }
            catch { tempName = Default.vEntity_EntityID.ToString().Trim(); }
            // Single quotes are removed because callers embed the result in N'...' literals, such
            // as those in the DDL strings, where a quote would end the literal; "ab'c" becomes
            // "abc".
            tempName = tempName.Replace("'", "");
            return tempName;

        }
        /// <summary>
        /// Picks the schema for an output table. In multi-tenant mode the result is always the
        /// entity id, because DSWhatIsMySchemaName ignores its argument there. Otherwise the first
        /// non-blank value wins, checked in this order: table schema, data-source schema, warehouse
        /// schema. When all three are blank, DSWhatIsMySchemaName(Schema_BaseName) decides. For
        /// example, with the table schema blank, the data-source schema "stage" and the warehouse
        /// schema "dw", the result is "stage".
        /// </summary>
        public static string TBWhatIsMySchemaName(string DW_Out_Schema, string DS_Out_Schema, string Tbl_Out_Schema)
        {
            // Null arguments become empty strings. Whitespace-only values are left as they are
            // here, but they are trimmed before each test, so "  " is skipped like an empty value.
            if (string.IsNullOrEmpty(DW_Out_Schema)) { DW_Out_Schema = string.Empty; }
            if (string.IsNullOrEmpty(DS_Out_Schema)) { DS_Out_Schema = string.Empty; }
            if (string.IsNullOrEmpty(Tbl_Out_Schema)) { Tbl_Out_Schema = string.Empty; }

            // Defines Default Management Master Key 
            string tempName = Default.vEntity_EntityID.ToString().Trim();

            // If anything in the selection throws, the result falls back to the trimmed entity id.
            // Every path still ends with single quotes removed, as in DSWhatIsMySchemaName.
            try
            {
                // Passes DW_Out_Schema only to satisfy the signature: with MultiTenant set,
                // DSWhatIsMySchemaName returns the entity id whatever value it receives.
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
            // Strips single quotes a second time, because the table, data-source and warehouse
            // schema branches return their argument without passing it through
            // DSWhatIsMySchemaName.
            tempName = tempName.Replace("'", "");
            return tempName;
        }
        #endregion
    }
}
