/*
 * Builds the SQL text that prepares a data warehouse for one entity and stores it in shared static
 * fields; nothing here runs SQL itself. EnvironmentTablesBuilder first works out the target
 * schema, then fills Statement_Environment with control-table DDL and a conditional zEntity
 * insert, and finally wraps that text around a script that removes stale zEntity rows and inserts
 * or updates the current one, leaving the result in Statement_Info. Default.vEntity_Key must be
 * numeric text before the builder runs. SetDataWarehouse passes a settings query for one warehouse
 * key to GetDataWarehouse and records any failure in ConnectionFailure.
 */
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using IComparer = System.Collections.IComparer;
using EvveRo.RENBELIX;

namespace EvveRo
{
	public static partial class Default
	{
        /// <summary>
        /// The results are left only in DSConstantArea.Statement_Environment and
        /// DSConstantArea.Statement_Info, so callers read them after this returns. int.Parse throws
        /// FormatException before anything is built if Default.vEntity_Key is not an integer.
        /// </summary>
        public static void EnvironmentTablesBuilder()
        {
            // Loads the entity attributes (PnLType, FYrStart_Int2, CYE_Value,
            // ReportingDateSelection) that are formatted into the SQL below.
            Default.vEntity_zEntityAttribute.GetZEntityAtribute(int.Parse(Default.vEntity_Key));
            // Only applies when no base schema is configured: multi-tenant warehouses use the
            // trimmed entity ID as the schema name, and all others use "dbo".
            if (string.IsNullOrEmpty(DSDataWarehouse.Schema_BaseName))
            {
                if (DSDataWarehouse.MultiTenant)
                    DSDataWarehouse.Schema_BaseName = Default.vEntity_EntityID.ToString().Trim();
                else
                    DSDataWarehouse.Schema_BaseName = "dbo";
                // The chained assignment clears both the output schema and EnvrmDSDWShm, so
                // SetDefaultSchemaName_Out below starts from an empty output schema once the base
                // name has changed.
                DSDataWarehouse.DefaultSchemaName_Out = DSConstantArea.EnvrmDSDWShm = string.Empty;
            }

            // PelvoTorSchema holds a bracketed schema prefix with a trailing dot, or an empty
            // string, in which case object names stay unqualified.
            string PelvoTorSchema = string.Empty;
            DSConstantArea.Statement_Environment = string.Empty;
            DSDataWarehouse.SetDefaultSchemaName_Out();
            // For example, a DefaultSchemaName_Out of "sales" gives the prefix "[sales].".
            if (!string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out)) PelvoTorSchema = "[" + DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim().DSUnBracket(false) + "].";
            // When ControlTableCreate is off, Statement_Environment stays empty and Statement_Info
            // carries only its own statements.
            if ((DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate))
            {
                // Places the table-stats, ETL-log and zEntity statements ahead of an insert of the
                // current entity's zEntity row, made only when that Entity_Key is absent. The
                // entity name is escaped by doubling quotes and the other text values by
                // EscapeSqlLiteral. FYrStart_Int2 and vEntity_Key go in unquoted, so they must be
                // numeric.
                DSConstantArea.Statement_Environment = @"
                    " + DSDataWarehouse.Statement_TableStats + @"
                    " + DSDataWarehouse.Statement_Log_ETL + @"
                    " + DSDataWarehouse.Statement_zEntity + @"
                    " + String.Format("IF NOT EXISTS(SELECT 1 FROM [{0}].[zEntity] WITH (NOLOCK) WHERE [Entity_Key] = {1})" + @"
                            INSERT INTO [{2}].[zEntity]([Entity_Key],[EntityName],[EntityID],[DT_LatestLoadStart],[0_UnionID],
                                    [PnLType] ,[FYrStart_Int2],[CYE_Value]) 
                                VALUES({3},'{4}' ,'{5}',
                                GETDATE(),'{6}',
                                '{7}',{8},'{9}')",
                                                                    DSDataWarehouse.DefaultSchemaName_Out.DSUnBracket(false),
                                                                    Default.vEntity_Key,
                                                                    DSDataWarehouse.DefaultSchemaName_Out.DSUnBracket(false),
                                                                    Default.vEntity_Key,
                                                                    Default.vEntity_Name_Entity.ToString().Trim().Replace("'", "''"),
                                                                    EscapeSqlLiteral(Default.vEntity_EntityID.ToString().Trim()),
                                                                    EscapeSqlLiteral(DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim()),
                                                                    EscapeSqlLiteral(Default.vEntity_zEntityAttribute.PnLType),
                                                                    Default.vEntity_zEntityAttribute.FYrStart_Int2,
                                                                    EscapeSqlLiteral(Default.vEntity_zEntityAttribute.CYE_Value));
                // With a schema, only the <@EntityID@> and <@Entity_Key@> tokens are substituted.
                // With no schema, the "schema_Name(schema_id) = N'zPelvoTor' and" filter is
                // removed first, and then every remaining zPelvoTor token is deleted, so that text
                // no longer names a schema.
                if (!string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out))
                {
                    DSConstantArea.Statement_Environment = DSConstantArea.Statement_Environment
                        .Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim())
                        .Replace("<@Entity_Key@>", Default.vEntity_Key.ToString());

                    PelvoTorSchema = "[" + DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim().DSUnBracket(false) + "].";
                }
                else
                {
                    DSConstantArea.Statement_Environment = DSConstantArea.Statement_Environment
                        .Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim())
                        .Replace("<@Entity_Key@>", Default.vEntity_Key.ToString())
                        .Replace("schema_Name(schema_id) = N'zPelvoTor' and", "")
                        .Replace("zPelvoTor", "");
                }
                // In the no-schema branch every zPelvoTor token is already gone, so this
                // replacement only has an effect when a schema is set, where the token becomes
                // that schema name.
                string str1 = string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "dbo" : DSDataWarehouse.DefaultSchemaName_Out;
                DSConstantArea.Statement_Environment = DSConstantArea.Statement_Environment.Replace("zPelvoTor", str1);
            }
            Default.vEntity_zEntityAttribute.GetZEntityAtribute(int.Parse(Default.vEntity_Key));
            // The script loops deleting other zEntity rows that share this EntityID, in batches of
            // SQLBlockSize1K rows, until @@ROWCOUNT is 0. It then fills null keys, sets PK_Entity
            // if that column exists, and inserts or updates the current row, including a column
            // named "0_" plus the EntityID, with "]" doubled because the name sits inside
            // brackets. Finally it repeats the delete. ReportingDateSelection 0 gives today and 1
            // gives yesterday. Any other value gives the last day of the previous month: on the
            // 15th, subtracting day(getdate())=15 days lands on that day.
            DSConstantArea.Statement_Info = string.Format(@"
                    WHILE (1 = 1)
                    BEGIN
                        DELETE TOP({0}) FROM {1}[zEntity] WITH (ROWLOCK)
                            WHERE [Entity_Key] <> {2} And EntityID = '{3}';

                        IF @@ROWCOUNT = 0
                            BREAK;
                    END
                    {4}
                    IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'zEntity' and schema_Name(schema_id) = N'{5}')
                        UPDATE {6}[zEntity] SET [Entity_Key] = {7} WHERE [Entity_Key] is null
                    {8}
                    IF EXISTS (SELECT 1 FROM sys.columns c
                                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                        WHERE t.name = N'zEntity'
                                          AND c.name = N'PK_Entity'
                                          AND s.name = N'{9}')
                        UPDATE {10}[zEntity] SET [PK_Entity] = {11} WHERE [Entity_Key] = {12}
                    {13}
                        IF NOT EXISTS(SELECT 1 FROM {14}[zEntity] WITH (NOLOCK) WHERE [Entity_Key] = {15})
                            INSERT INTO {16}[zEntity]([Entity_Key],[EntityName],[EntityID],[DT_LatestLoadStart],[0_UnionID],
                                    [PnLType] ,[FYrStart_Int2],[CYE_Value],[ReportingDate],[0_{17}]) 
                                VALUES({18},'{19}' ,'{20}',GETDATE(),'{21}',
                                '{22}',{23},'{24}',{25},'{26}')
                        Else
                            UPDATE {27}[zEntity] SET [EntityName] = '{28}' ,[DT_LatestLoadStart] = GETDATE(), 
                                    [PnLType] = '{29}',[FYrStart_Int2] = {30},
                                    [CYE_Value] = '{31}', [0_{32}] = '{33}',
                                    [ReportingDate] = {34} 
                                        WHERE [Entity_Key] = {35};
                    {36}
                    WHILE (1 = 1)
                    BEGIN
                        DELETE TOP({37}) FROM {38}[zEntity] WITH (ROWLOCK)
                            WHERE [Entity_Key] <> {39} And EntityID = '{40}';

                        IF @@ROWCOUNT = 0
                            BREAK;
                    END
                    {41}
", DatabaseObjects.LoadControl.RefreshControl.SQLBlockSize1K, PelvoTorSchema.ToString().Trim(), Default.vEntity_Key, EscapeSqlLiteral(Default.vEntity_EntityID.ToString().Trim()), DSConstantArea.EndBatchBlocks
                    , EscapeSqlLiteral(PelvoTorSchema.ToString().Trim().Replace("[", "").Replace("].", "")), PelvoTorSchema.ToString().Trim(), Default.vEntity_Key, DSConstantArea.EndBatchBlocks
                    , EscapeSqlLiteral(PelvoTorSchema.ToString().Trim().Replace("[", "").Replace("].", "")), PelvoTorSchema.ToString().Trim(), Default.vEntity_Key, Default.vEntity_Key, DSConstantArea.EndBatchBlocks
                    , PelvoTorSchema.ToString().Trim(), Default.vEntity_Key, PelvoTorSchema.ToString().Trim(), Default.vEntity_EntityID.ToString().Trim().Replace("]", "]]"), Default.vEntity_Key, Default.vEntity_Name_Entity.ToString().Trim().Replace("'", "''"), EscapeSqlLiteral(Default.vEntity_EntityID.ToString().Trim()), EscapeSqlLiteral(DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim()), EscapeSqlLiteral(Default.vEntity_zEntityAttribute.PnLType), Default.vEntity_zEntityAttribute.FYrStart_Int2, EscapeSqlLiteral(Default.vEntity_zEntityAttribute.CYE_Value)
                    , Default.vEntity_zEntityAttribute.ReportingDateSelection == 0 ? "CONVERT(date,getdate())" : Default.vEntity_zEntityAttribute.ReportingDateSelection == 1 ? "CONVERT(date,getdate()-1)" : "CONVERT(date,dateadd(d,-(day(getdate())),getdate()))"
                    , EscapeSqlLiteral(Default.vEntity_EntityID.ToString().Trim()), PelvoTorSchema.ToString().Trim(), Default.vEntity_Name_Entity.ToString().Trim().Replace("'", "''"), EscapeSqlLiteral(Default.vEntity_zEntityAttribute.PnLType), Default.vEntity_zEntityAttribute.FYrStart_Int2, EscapeSqlLiteral(Default.vEntity_zEntityAttribute.CYE_Value), Default.vEntity_EntityID.ToString().Trim().Replace("]", "]]"), EscapeSqlLiteral(Default.vEntity_EntityID.ToString().Trim())
                    , Default.vEntity_zEntityAttribute.ReportingDateSelection == 0 ? "CONVERT(date,getdate())" : Default.vEntity_zEntityAttribute.ReportingDateSelection == 1 ? "CONVERT(date,getdate()-1)" : "CONVERT(date,dateadd(d,-(day(getdate())),getdate()))"
                    , Default.vEntity_Key, DSConstantArea.EndBatchBlocks, DatabaseObjects.LoadControl.RefreshControl.SQLBlockSize1K, PelvoTorSchema.ToString().Trim(), Default.vEntity_Key, EscapeSqlLiteral(Default.vEntity_EntityID.ToString().Trim()), DSConstantArea.EndBatchBlocks);

            // Statement_Info ends up as environment script, then info script, then
            // Statement_zEntity. The placeholder replacement covers the whole combined text,
            // including tokens in Statement_zEntity, which is appended only here.
            DSConstantArea.Statement_Info = (@"
                            " + DSConstantArea.Statement_Environment + @"
                            " + DSConstantArea.Statement_Info + @"
                            " + DSDataWarehouse.Statement_zEntity)
                                    .Replace("<@Entity_Key@>", Default.vEntity_Key.ToString())
                                    .Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim())
                                    .Replace("<@Entity_Key@>", Default.vEntity_Key.ToString());
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string. Doubling single quotes lets the value
        /// sit inside a '...' literal: O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Selects one DataWarehouse row with COALESCE defaults and echoes the current vEntity_Key
        /// as a constant Entity_Key column. DataWarehouse_Key is concatenated without quotes, so it
        /// must be numeric text.
        /// </summary>
        public static void SetDataWarehouse(string DataWarehouse_Key)
        {
            try
            {
                GetDataWarehouse(@"
                        SELECT 
                                Username, 
                                COALESCE([AuthenticationType],0) as AuthenticationType, 
                                COALESCE(PasswordE, '') AS PasswordE, 
                                DBName, 
                                ServerName, 
                                [Schema], 
                                DataWarehouse_Key, 
                                MultiTenant, 
                                " + Default.vEntity_Key + @" as Entity_Key, 
                                COALESCE(DeviceFullName,'') as DeviceFullName, 
                                COALESCE(AgentDevice_Key,0) as AgentDevice_Key,
                                COALESCE(SqlConnString,'') as SqlConnString
                            FROM [DataWarehouse] WITH (NOLOCK)    
                            WHERE 
                                (DataWarehouse_Key = " + DataWarehouse_Key + ")");
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. Callers learn of the failure only
                // through MetaDataSystem.ConnectionFailure, which is set to true here.
                DSUtilLog($"[DS ERROR: 1460,{DSToolkitBase.LineNumber(3579)}] - " + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)ETLEventId.WMIInvalidParameter, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
            }
        }
    }
}
