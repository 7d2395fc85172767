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
        public static void EnvironmentTablesBuilder()
        {
            Default.vEntity_zEntityAttribute.GetZEntityAtribute(int.Parse(Default.vEntity_Key));
            if (string.IsNullOrEmpty(DSDataWarehouse.Schema_BaseName))
            {
                if (DSDataWarehouse.MultiTenant)
                    DSDataWarehouse.Schema_BaseName = Default.vEntity_EntityID.ToString().Trim();
                else
                    DSDataWarehouse.Schema_BaseName = "dbo";
                DSDataWarehouse.DefaultSchemaName_Out = DSConstantArea.EnvrmDSDWShm = string.Empty;
            }

            string PelvoTorSchema = string.Empty;
            DSConstantArea.Statement_Environment = string.Empty;
            DSDataWarehouse.SetDefaultSchemaName_Out();
            if (!string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out)) PelvoTorSchema = "[" + DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim().DSUnBracket(false) + "].";
            if ((DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate))
            {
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
                string str1 = string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "dbo" : DSDataWarehouse.DefaultSchemaName_Out;
                DSConstantArea.Statement_Environment = DSConstantArea.Statement_Environment.Replace("zPelvoTor", str1);
            }
            Default.vEntity_zEntityAttribute.GetZEntityAtribute(int.Parse(Default.vEntity_Key));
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

            DSConstantArea.Statement_Info = (@"
                            " + DSConstantArea.Statement_Environment + @"
                            " + DSConstantArea.Statement_Info + @"
                            " + DSDataWarehouse.Statement_zEntity)
                                    .Replace("<@Entity_Key@>", Default.vEntity_Key.ToString())
                                    .Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim())
                                    .Replace("<@Entity_Key@>", Default.vEntity_Key.ToString());
        }

        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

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
                DSUtilLog($"[DS ERROR: 1460,{DSToolkitBase.LineNumber(3579)}] - " + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)ETLEventId.WMIInvalidParameter, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
            }
        }

        public static void GetAdmList(string CommandText)
        {
            Default.vCtlLstADM_EName.Clear();
            Default.vCtlLstADM_EID.Clear();
            Default.vCtlLstADM_EKey.Clear();
            Default.vCtlLstADM_EVersion.Clear();
            Default.vCtlLstADM_ELock.Clear();
            using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    conn.Open();
                    DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                    using (SqlCommand cmd = new SqlCommand(CommandText, conn) { CommandTimeout = 0 })
                    {
                        using (Microsoft.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Default.vCtlLstADM_EKey.Add((object)dr.GetValue(0).ToString().Trim());
                                Default.vCtlLstADM_EName.Add((object)dr.GetValue(1).ToString().Trim());
                                Default.vCtlLstADM_EID.Add((object)dr.GetValue(2).ToString().Trim());
                                Default.vCtlLstADM_EVersion.Add((object)dr.GetValue(3).ToString().Trim());
                                Default.vCtlLstADM_ELock.Add((object)dr.GetValue(4).ToString().Trim());
                            }
                            dr.Close();
                        }
                    }
                }
                catch (System.Exception eventException)
                {
                    DSConstantArea.ComandLineAtive = false;
                    DSDataWarehouse.ConnectionStrings = string.Empty;
                    if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR : 2021] " + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect, false, Default.GetExceptionInformation(eventException));
                        Default.DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult + eventException.Message, Default.GetExceptionInformation(eventException), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }
            }
        }

        public static void GetAdmOList(string CommandText)
        {
            Default.vCtlLstADMO_EName.Clear();
            Default.vCtlLstADMO_EID.Clear();
            Default.vCtlLstADMO_EKey.Clear();
            Default.vCtlLstADMO_EVersion.Clear();
            using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    conn.Open();
                    DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                    using (SqlCommand cmd = new SqlCommand(CommandText, conn) { CommandTimeout = 0 })
                    {
                        using (Microsoft.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Default.vCtlLstADMO_EName.Add((object)dr.GetValue(1).ToString().Trim());
                                Default.vCtlLstADMO_EID.Add((object)dr.GetValue(2).ToString().Trim());
                                Default.vCtlLstADMO_EKey.Add((object)dr.GetValue(0).ToString().Trim());
                                Default.vCtlLstADMO_EVersion.Add((object)dr.GetValue(3).ToString().Trim());
                            }
                            dr.Close();
                        }
                    }
                }
                catch (System.Exception eventException)
                {
                    DSConstantArea.ComandLineAtive = false;
                    DSDataWarehouse.ConnectionStrings = string.Empty;
                    if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR : 2070] " + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect, false, Default.GetExceptionInformation(eventException));
                        Default.DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult + eventException.Message, Default.GetExceptionInformation(eventException), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }
            }
        }

        public static void GetDataWarehouse(string CommandText)
        {
            DSDataWarehouse.ServerName = string.Empty;

            try
            {
                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        conn.Open();
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }
                    catch (System.Exception ex)
                    {
                        if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            Default.DSUtilLog("[DS ERROR: 1447] - " + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)ETLEventId.WMIInvalidParameter, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                            DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                        }
                    }
                    using (SqlCommand cmd = new SqlCommand(CommandText, conn) { CommandTimeout = 0 })
                    {
                        using (Microsoft.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                DSCCrypto dSAdvANSICrypto = new DSCCrypto();
                                bool isvalid = true;
                                var decrpt = dSAdvANSICrypto.PSDecrypt(dr["PasswordE"].ToString(), ref isvalid);
                                DSDataWarehouse.AutenticationType = int.Parse(dr.GetValue(1).ToString());
                                DSDataWarehouse.Username = dr.GetValue(0).ToString();
                                DSDataWarehouse.Password = decrpt;
                                DSDataWarehouse.DBName = dr.GetValue(3).ToString();
                                DSDataWarehouse.ServerName = dr.GetValue(4).ToString();
                                DSDataWarehouse.Schema_BaseName = dr.GetValue(5).ToString();
                                DSDataWarehouse.Key = dr.GetValue(6).ToString();
                                DSDataWarehouse.MultiTenant = dr.GetValue(7).ToString() == "1";
                                DSDataWarehouse.DataSource_DictionaryMetadada = ("");
                                DSDataWarehouse.DataSource_UpdateMDic = ("");
                                DSDataWarehouse.DW_DeviceFullName = ds.tools.lib.DSUtil.MasterDeviceName;
                                DSDataWarehouse.DW_AgentKey = -1;
                                DSDataWarehouse.SqlConnString = dr["SqlConnString"].ToString();
                                break;
                            }
                        }
                        if (string.IsNullOrEmpty(DSDataWarehouse.ServerName) && !DSDataWarehouse.ServerName.Contains("."))
                            DatabaseObjects.MainConnector.DataWarehouse.Message_Unable_Connect = "Unable to connect to the Data Warehouse(" + DSDataWarehouse.ServerName + ":" + DSDataWarehouse.DBName + ").Please check the Data Warehouse connection configuration, IP firewall, and anti-malware.";
                        cmd.CommandText = string.Format(@"
                                SELECT TOP 1 
                                       [MetadataDictionary], 
                                        Replace(CASE WHEN [UpdateMDictionary] IS NULL THEN '' ELSE Convert(char(23), DATEADD(MINUTE,{0},[UpdateMDictionary]), 126) END, 'T', ' ') as [UpdateMDictionary]  
                                FROM 
                                       [DataWarehouseDictionary] 
                                WHERE 
                                        Entity_Key = {1} order by UpdateMDictionary desc", Default.vEntity_TimeZone, Default.vEntity_Key);

                        using (Microsoft.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                DSDataWarehouse.DataSource_DictionaryMetadada = (dr.GetValue(0).ToString());
                                DSDataWarehouse.DataSource_UpdateMDic = (dr.GetValue(1).ToString());
                                break;
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(DSDataWarehouse.ServerName)) Default.ActivateDataWarehouse();
            }
            catch (Exception eventException)
            {
                Default.DSUtilLog("[DS ERROR: 3217] - " + DatabaseObjects.MainConnector.DataWarehouse.Message_Unable_Connect, Default.GetExceptionInformation(eventException) + $@"
            {CommandText}", DSConstantArea.ETLExecutableName, (int)ETLEventId.WMIInvalidObjectType, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
        }

        public static string NewEntityKey()
        {
            string Entity_Key = string.Empty;
            using (Microsoft.Data.SqlClient.SqlConnection Conn = new Microsoft.Data.SqlClient.SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    Conn.Open();
                    DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                }
                catch (Exception ex)
                {
                    if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: N400]" + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    return Entity_Key;
                }
                try
                {
                    using (Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(@"
                                    " + DSConstantArea.SQLDATEFORMAT + @"
                                    Declare @DS_EtryNEW_Key int = 0; 
                                    INSERT INTO [Entity] (Name_Entity,RefreshingCpuID,Enabled,User_Owner_Key,DataWarehouse_Key,User_lock_Key, MetadataETLVersion)
                                        VALUES('Record reserved in edition, wait!' ,@RefreshingCpuID,0,@User_Key,1,@User_Key, @MetadataETLVersion);
                                    SELECT @DS_EtryNEW_Key = IDENT_CURRENT('[Entity]')
                                    INSERT INTO [Job] (Entity_Key, Job_Key,[Name_Job],[Enabled], LoadType,[EntityID],[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],[Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running], AllTables, Status)
                                        VALUES(@DS_EtryNEW_Key, 1, 'PelvoTor #1', 1, 0, '', 'F', 'R', '1900-01-01', '03:30:00', 'D', '1', 'DFI-Sun', '0000000', '000000000000', '0000000000000000000000000000000', 0, 0, 0, 1, 0)
                                    SELECT [Entity_Key]  FROM [Entity]
                                        Where EntityID is null and Enabled = 0 and RefreshingCpuID = @RefreshingCpuID and User_Owner_Key = @User_Key and 
                                                        User_lock_Key = @User_Key", Conn))
                    {
                        cmd.Parameters.AddWithValue("@RefreshingCpuID", (object)DSConstantArea.EnvrmIdPrcss ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@User_Key", (object)vUser_Key ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@MetadataETLVersion", gAppCnstETLVersion.Replace("v", ""));
                        using (Microsoft.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Entity_Key = dr.GetValue(0).ToString().Trim();
                            }
                        }
                    }
                    gAppFlagNewEntity = 1;
                }
                catch (Exception ex)
                {
                    if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: N401]" + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }
                sInterface_footnote = "User:  " + DSSecurity.User_UserName.ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Entity: New";
            }
            return Entity_Key;
        }

        public static bool CheckEntityID(string EntityID)
        {
            using (Microsoft.Data.SqlClient.SqlConnection Conn = new Microsoft.Data.SqlClient.SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    Conn.Open();
                    DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                }
                catch (System.Exception ex)
                {
                    if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: N4001]" + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    return false;
                }
                try
                {
                    bool result = false;
                    Microsoft.Data.SqlClient.SqlParameter[] parms = new Microsoft.Data.SqlClient.SqlParameter[]
                    {
                            new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
                            new Microsoft.Data.SqlClient.SqlParameter("@EntityID", SqlDbType.VarChar, 200) { Value = (Default.vEntity_EntityID.ToString().Trim() + ".") }
                    };
                    using (Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(@"
                                SELECT count(*) FROM [Entity] WITH (NOLOCK) 
                                            where [Entity_Key] <> @Entity_Key and 
                                                  EntityID = @EntityID And 
                                                  Entity.Enabled = 1", Conn))
                    {
                        cmd.Parameters.AddRange(parms);
                        result = ((int)cmd.ExecuteScalar()) == 0;
                    }
                    return result;
                }
                catch (System.Exception ex)
                {
                    if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: N4011]" + DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message
                            , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }
                sInterface_footnote = "User:  " + DSSecurity.User_UserName.ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Entity: New";
            }
            return false;
        }
    }
}
