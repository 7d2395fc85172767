/*
 * Loads and creates entity records in the metadata SQL Server database named by
 * MainConnector.MetaDataSystem.ConnectionStrings, and checks the local Windows service list. Each
 * query method opens its own SqlConnection and writes its results into shared static lists or the
 * static DSDataWarehouse settings rather than returning them. The methods share the
 * MainConnector.MetaDataSystem.ConnectionFailure flag: a successful open clears it, and the first
 * failure logs and sets it, so a run of failures is logged once until a later open succeeds.
 * GetDataWarehouse also reads the dictionary row for Default.vEntity_Key, so that key and
 * vEntity_TimeZone must be set before it is called.
 */
using EvveRo.RENBELIX;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;

namespace EvveRo
{
    /// <summary>
    /// Represents the default configuration and utility class for the application.
    /// </summary>
    public static partial class Default
    {
        /// <summary>
        /// Fills the five parallel vCtlLstADM_* lists from CommandText, which is run exactly as the
        /// caller built it. The columns must come in the order key, name, ID, version, lock. Index
        /// i in every list then refers to the same row.
        /// </summary>
        public static void GetAdmList(string CommandText)
        {
            
            // The lists are cleared before connecting, so a failed open leaves them empty. A read
            // that fails partway leaves them holding only the rows read so far.
            vCtlLstADM_EName.Clear();
            vCtlLstADM_EID.Clear();
            vCtlLstADM_EKey.Clear();
            vCtlLstADM_EVersion.Clear();
            vCtlLstADM_ELock.Clear();
            using (SqlConnection vConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    vConn.Open();
                    MainConnector.MetaDataSystem.ConnectionFailure = false;
                    using (SqlCommand cmd = new SqlCommand(CommandText, vConn))
                    {
                        // A timeout of 0 means no limit, so the call waits for the server however
                        // long the query runs.
                        cmd.CommandTimeout = 0; //Tempo de execução para o banco de dados.
                        SqlDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            // ToString on a DBNull gives an empty string, so NULL columns become
                            // "" instead of throwing.
                            vCtlLstADM_EKey.Add(dr.GetValue(0).ToString().Trim());
                            vCtlLstADM_EName.Add(dr.GetValue(1).ToString().Trim());
                            vCtlLstADM_EID.Add(dr.GetValue(2).ToString().Trim());
                            vCtlLstADM_EVersion.Add(dr.GetValue(3).ToString().Trim());
                            vCtlLstADM_ELock.Add(dr.GetValue(4).ToString().Trim());
                        }
                        dr.Close();
                    }

                }
                catch (Exception ex)
                {
                    // These two resets happen on every failure, even when the error was already
                    // logged. ConnectionFailure suppresses only the message and the log entry.
                    DSConstantArea.ComandLineAtive = false;
                    EvveRo.RENBELIX.DSDataWarehouse.ConnectionStrings = "";
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR : 2021] " + gAppCnstMessIPv4Metadata, false);
                        // The log text is RefreshControl.ComandResult followed by the exception
                        // message.
                        DSUtilLog(LoadControl.RefreshControl.ComandResult + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }


            }
        }
        /// <summary>
        /// Same flow as GetAdmList, but it fills four lists and reads no lock column. The column
        /// positions are still key 0, name 1, ID 2 and version 3, even though the Add calls run in
        /// a different order.
        /// </summary>
        public static void GetAdmOList(string CommandText)
        {
           
            vCtlLstADMO_EName.Clear();
            vCtlLstADMO_EID.Clear();
            vCtlLstADMO_EKey.Clear();
            vCtlLstADMO_EVersion.Clear();
            using (SqlConnection vConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    vConn.Open();
                    MainConnector.MetaDataSystem.ConnectionFailure = false;

                    using (SqlCommand cmd = new SqlCommand(CommandText, vConn))
                    {
                        cmd.CommandTimeout = 0;
                        SqlDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            vCtlLstADMO_EName.Add(dr.GetValue(1).ToString().Trim());
                            vCtlLstADMO_EID.Add(dr.GetValue(2).ToString().Trim());
                            vCtlLstADMO_EKey.Add(dr.GetValue(0).ToString().Trim());
                            vCtlLstADMO_EVersion.Add(dr.GetValue(3).ToString().Trim());
                            
                        }
                        dr.Close();

                    }

                }
                catch (Exception ex)
                {
                    DSConstantArea.ComandLineAtive = false;
                    EvveRo.RENBELIX.DSDataWarehouse.ConnectionStrings = "";
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        // Differs from GetAdmList's handler only in the error code it reports.
                        EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR : 2070] " + gAppCnstMessIPv4Metadata, false);
                        DSUtilLog(LoadControl.RefreshControl.ComandResult + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }


            }

        }

    
        /// <summary>
        /// Copies the first row of CommandText into DSDataWarehouse and decrypts its password. It
        /// then reuses the same command to fetch the newest dictionary row for the current entity.
        /// ServerName is blanked first, so an empty result can be detected at the end.
        /// </summary>
        public static void GetDataWarehouse(string CommandText)
        {
            DSDataWarehouse.ServerName = "";
            try
            {
                using (SqlConnection vConnWH = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    // An open failure is logged here but not rethrown. ExecuteReader then runs on
                    // a closed connection and throws into the outer catch, which logs error 3217.
                    try
                    {
                        vConnWH.Open();
                        MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }
                    catch (Exception ex)
                    {
                        if (!MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            DSUtilLog("[DS ERROR: 1447] - " + gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                            MainConnector.MetaDataSystem.ConnectionFailure = true;
                        }
                    }
                    using (SqlCommand cmd = new SqlCommand(CommandText, vConnWH))
                    {
                        cmd.CommandTimeout = 0; //Tempo de execução para o banco de dados.
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // decrypt is passed by reference, but its value after the call is
                                // not read here.
                                bool decrypt = true;
                                DSCCrypto dsCrypto = new DSCCrypto();
                                // The password is read by the column name "PasswordE". The other
                                // fields are read by position: 0 user, 1 authentication type, 3
                                // database, 4 server, 5 schema, 6 key and 7 multi-tenant flag.
                                String DecryptPsw = dsCrypto.PSDecrypt(dr["PasswordE"].ToString(), ref decrypt);
                                // int.Parse throws on an empty or non-numeric column 1, which
                                // sends the whole load into the outer catch.
                                DSDataWarehouse.AutenticationType = int.Parse(dr.GetValue(1).ToString());
                                DSDataWarehouse.Username = dr.GetValue(0).ToString();
                                DSDataWarehouse.Password = DecryptPsw;

                                DSDataWarehouse.DBName = dr.GetValue(3).ToString();
                                DSDataWarehouse.ServerName = dr.GetValue(4).ToString();

                                DSDataWarehouse.Schema_BaseName = dr.GetValue(5).ToString();

                                DSDataWarehouse.Key = dr.GetValue(6).ToString();
                                // Only the exact text "1" sets MultiTenant; any other text, such
                                // as " 1", gives false.
                                DSDataWarehouse.MultiTenant = dr.GetValue(7).ToString() == "1";

                                // The dictionary fields are cleared here so that they stay empty
                                // when the second query finds no row, instead of keeping values
                                // from an earlier call.
                                DSDataWarehouse.DataSource_DictionaryMetadada = "";
                                DSDataWarehouse.DataSource_UpdateMDic = "";

                                DSDataWarehouse.DW_DeviceFullName = DSUtil.MasterDeviceName;
                                DSDataWarehouse.DW_AgentKey = -1;

                                // Only the first row is used.
                                break;
                            }
                        }
                        // The first reader has been disposed, so the command can be reused. The
                        // time-zone value is written into the SQL text as minutes added to
                        // UpdateMDictionary. Style 126 gives yyyy-mm-ddThh:mi:ss.mmm, and
                        // replacing 'T' turns it into yyyy-mm-dd hh:mi:ss.mmm. A NULL timestamp
                        // becomes '', and the descending order puts the latest row first.
                        cmd.CommandText = String.Format("SELECT top 1 [MetadataDictionary] ,Replace(CASE WHEN [UpdateMDictionary] IS NULL THEN '' ELSE Convert(char(23), DATEADD(MINUTE,{0},[UpdateMDictionary]), 126) END, 'T', ' ') as [UpdateMDictionary]  FROM [DataWarehouseDictionary] where Entity_Key = @Entity_Key order by UpdateMDictionary desc", Default.vEntity_TimeZone);
                        // The parameter is added only now, because the first query's text takes
                        // none.
                        cmd.Parameters.Add(new SqlParameter("@Entity_Key", SqlDbType.VarChar, 200) { Value = Default.vEntity_Key });
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                DSDataWarehouse.DataSource_DictionaryMetadada = dr.GetValue(0).ToString();
                                DSDataWarehouse.DataSource_UpdateMDic = dr.GetValue(1).ToString();
                                break;
                            }
                        }
                    }
                }
                // An empty server name means the first query returned no row or a blank column 4.
                // Any exception from ActivateDataWarehouse also lands in the catch below.
                if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                {
                    ActivateDataWarehouse();
                }
            }
            catch (Exception ex)
            {
                gAppCnstMessIPv4DataWarehouse = "ETL+ can't connect to its data warehouse (" + DSDataWarehouse.DBName.ToString().Trim() + " - " + Default.vEntity_Key + "). On-premises dw: check ETL+ dw configuration, and access to your SQL instance. Cloud dw: check your internet connection, PelvoTor IP whitelisting, and firewall (whitelist PelvoTor ETL+ outbound access via SSL SQL procotol). ";
                DSUtilLog("[DS ERROR: 3217] - " + gAppCnstMessIPv4DataWarehouse, GetExceptionInformation(ex) + "\r\n            " + CommandText, gAppCnstETLProdNam, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
            }
        }

        /// <summary>
        /// Reserves a new entity by inserting a disabled placeholder [Entity] row and a default
        /// [Job] row in one batch, then returns the new key as a string. It returns an empty string
        /// when the connection cannot open, the batch throws, or no placeholder row is read.
        /// </summary>
        public static string NewEntityKey()
        {
            string vEntity_Key_New = string.Empty;
            using (SqlConnection vConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    // Não conseguiu abrir a conexão - ETLN500 - Erro na Cadeia de Conexão ou Falha no Banco de Dados
                    vConn.Open();
                    MainConnector.MetaDataSystem.ConnectionFailure = false;
                }
                catch (Exception ex)
                {
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DSUtilLog("[DS ERROR: N400]" + gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    // Returning here also skips the footnote update further down.
                    return vEntity_Key_New;
                }
                // if Connection OK - ETL_EDIT2: *Erro falha na ERP Database - Falha no banco de dados
                try
                {
                    // The job row is tied to the entity through SCOPE_IDENTITY after the [Entity] insert. The
                    // final SELECT finds reservations by their placeholder state, not by that
                    // identity value.
                    using (SqlCommand cmd = new SqlCommand("\r\n                                    " + DSConstantArea.SQLDATEFORMAT + "\r\n" +
                                                                 @"Declare @DS_EtryNEW_Key int = 0; 
                                    INSERT INTO [Entity] (Name_Entity,RefreshingCpuID,Enabled,User_Owner_Key,DataWarehouse_Key,User_lock_Key, MetadataETLVersion)
                                        VALUES('Record reserved in edition, wait!' ,@RefreshingCpuID,0,@User_Key,1,@User_Key, @MetadataETLVersion);
                                    SELECT @DS_EtryNEW_Key = SCOPE_IDENTITY()
                                    INSERT INTO [Job] (Entity_Key, Job_Key,[Name_Job],[Enabled], LoadType,[EntityID],[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],[Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running], AllTables, Status)
                                        VALUES(@DS_EtryNEW_Key, 1, 'PelvoTor #1', 1, 0, '', 'F', 'R', '1900-01-01', '03:30:00', 'D', '1', 'DFI-Sun', '0000000', '000000000000', '0000000000000000000000000000000', 0, 0, 0, 1, 0)
                                    SELECT [Entity_Key]  FROM [Entity]
                                        Where EntityID is null and Enabled = 0 and RefreshingCpuID = @RefreshingCpuID and User_Owner_Key = @User_Key and 
                                                        User_lock_Key = @User_Key"
                        , vConn))
                    {
                        cmd.CommandTimeout = 0; //Tempo de execução para o banco de dados.
                        // A null EnvrmIdPrcss is sent as "", and the final SELECT in the batch
                        // matches on this same value.
                        cmd.Parameters.Add(new SqlParameter("@RefreshingCpuID", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmIdPrcss ?? "" });
                        // vUser_Key must parse as an int. Otherwise the FormatException goes to
                        // the catch below and the returned key stays empty.
                        cmd.Parameters.Add(new SqlParameter("@User_Key", SqlDbType.Int) { Value = int.Parse(vUser_Key) });
                        cmd.Parameters.Add(new SqlParameter("@MetadataETLVersion", SqlDbType.VarChar, 200) { Value = Default.gAppCnstETLVersion.Replace("v", "") });
                        SqlDataReader dr = cmd.ExecuteReader();
                        // Each row read overwrites the previous one. When several placeholder rows
                        // match this process and user, the key returned is whichever row the
                        // server sends last, because the query has no ORDER BY.
                        while (dr.Read())
                        {
                            vEntity_Key_New = dr.GetValue(0).ToString().Trim();
                        }
                    }
                    // Set whenever the batch ran without an exception, even if no row was read.
                    gAppFlagNewEntity = 1;
                }
                catch (Exception ex)
                {
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DSUtilLog("[DS ERROR: N401]" + gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }

                // Reached after both a successful and a failed insert, as long as the connection
                // opened.
                sInterface_footnote = "User:  " + DSSecurity.User_UserName.ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Entity: New";
            }
            return vEntity_Key_New;

        }

        /// <summary>
        /// Returns true when no other enabled entity already holds the current entity ID. The value
        /// compared is vEntity_EntityID, trimmed and with "." appended, and the row whose key is
        /// vEntity_Key is excluded.
        /// </summary>
        public static bool CheckEntityID(string EntityID)
        {
            using (SqlConnection vConnSys = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    vConnSys.Open();
                    MainConnector.MetaDataSystem.ConnectionFailure = false;
                }
                catch (Exception ex)
                {
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DSUtilLog("[DS ERROR: N4001]" + gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    return false;
                }


                try
                {
                    SqlParameter[] parameters =
                                    {
                                    new SqlParameter("@Entity_Key", SqlDbType.Int) {  Value =  vEntity_Key },
                                    new SqlParameter("@EntityID", SqlDbType.VarChar, 200) {  Value =  vEntity_EntityID.ToString().Trim()+"."},
                                    };
                    using (SqlCommand cmdS3 = new SqlCommand(@"SELECT count(*) FROM [Entity] WITH (NOLOCK) where [Entity_Key] <> @Entity_Key and EntityID = @EntityID And Entity.Enabled = 1", vConnSys))
                    {
                        cmdS3.CommandTimeout = 0;
                        cmdS3.Parameters.AddRange(parameters);
                        // count(*) comes back as an int, so the cast holds. The result is true
                        // only for a count of zero.
                        return (int)cmdS3.ExecuteScalar() == 0;
                    }

                }
                catch (Exception ex)
                {
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DSUtilLog("[DS ERROR: N4011]" + gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                }

                // Reached only when the count query threw, because the success path returns inside
                // the using block.
                sInterface_footnote = "User:  " + DSSecurity.User_UserName.ToString().Trim() + DSConstantArea.gAppCstLineSkip + "Entity: New";
            }
            // Any failure therefore reads as "ID not available".
            return false;

        }

        /// <summary>
        /// Scans the installed Windows services for the first one whose name appears in
        /// ProductName. It stores that name in AppServiceAgentName and returns whether the service
        /// is running. It returns false when nothing matches or when enumerating the services
        /// throws.
        /// </summary>
        public static bool DSThisRunningApplication(String[] ProductName)
        {
            bool DSThisRunningApplication = false;
            try
            {
                ServiceController[] scServices;
                scServices = ServiceController.GetServices();
                for (int scIndex = 0; scIndex < scServices.Length; scIndex++)
                {
                    // LINQ Contains on a string array uses exact, case-sensitive equality, so
                    // "Agent" does not match "agent".
                    if (ProductName.Contains(scServices[scIndex].ServiceName))
                    {
                        AppServiceAgentName = scServices[scIndex].ServiceName;
                        DSThisRunningApplication = scServices[scIndex].Status == ServiceControllerStatus.Running;
                        // Only the first match, in the order GetServices returns them, is
                        // considered. If nothing matches, AppServiceAgentName keeps its earlier
                        // value.
                        break;
                    }
                }
            }
            catch
            {
                // Only an exception is logged here; finding no matching service returns false
                // silently.
                DSUtilLog("Agent process not found!", "_", gAppCnstETLProdNam, 0, false, DSLog.bDebug_Mapping, false, true, 0, 0);
            }


            return DSThisRunningApplication;
        }


    }
}
