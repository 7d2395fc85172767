using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// This only acts when no dictionary device is default, the entity runs locally and admin
        /// mode is on. The given device is flagged default for the entity. Any failure, including a
        /// non-numeric vEntity_Key, is logged and not rethrown.
        /// </summary>
        private static void ResetMasterDeviceToEnviroment(int agKey)
        {
            try
            {
                if (NoDeviceInDictionaryIsDefault() && vEntity_LocalExecution && DSADMMODE)
                {
                    string sql = "UPDATE [EntityAgentDevice] SET IsDefault = 1 WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key";
                    EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                        sql, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                        new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) }
                        });
                    foreach (var item in DSUtil.dicAgentDeviceList)
                    {
                        // In memory, exactly the device matching agKey is marked default and every
                        // other entry is cleared.
                        item.Value.IsDefault = item.Value.AgentDevice_Key == agKey;
                    }

                    // This runs after the flags are set, so it is called with the updated
                    // dictionary.
                    DSUtil.DSSetMasterAgentKeyAndName(DSADMMODE && vEntity_LocalExecution);

                    DSUtilLog(
                               DSSecurity.User_UserName + ", PelvoTor support's editing of Entity : " + vEntity_EntityID + " metadata. Warning, master device has been Inserted compulsorily."
                               , "", gAppCnstETLProdNam, 100
                               , true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive
                               , false);
                }
            }
            catch (System.Exception)
            {
                DSUtilLog(
                    string.Format(" [DS ERROR : {0}] - ResetMasterDeviceToEnviroment - Critical Error.", EvveRo.RENBELIX.DSToolkitBase.LineNumber())
                    , "", gAppCnstETLProdNam, 1
                    , true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive
                    , true);
            }
        }

        /// <summary>
        /// There are three paths. The first covers no default or first registration, with 2
        /// entries. The second covers no default with any other count, where every real device is
        /// linked. The third applies when a default already exists.
        /// </summary>
        private static void NormalizeEnvironmentDevice(string MachineNameForAgentProcess, int userKeyInDb, int agKey, bool register1stEntityAgent)
        {
            if (NoDeviceInDictionaryIsDefault() || register1stEntityAgent)
            {
                if (DSUtil.dicAgentDeviceList.Count == 2 || register1stEntityAgent)
                {
                    if (DSUtil.dicAgentDeviceList.Count > 0)
                    {
                        // First() needs at least one entry whose key is not -1, and throws
                        // otherwise. Count > 0 alone does not ensure that.
                        DSUtil.dicAgentDeviceList.Values.Where(a => a.AgentDevice_Key != -1).First().IsDefault = true;
                    }

                    string sql = @" 
                            IF NOT EXISTS(SELECT AgentDevice_Key 
                             FROM [EntityAgentDevice] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key)
			                    begin
				                    INSERT INTO 
					                    [EntityAgentDevice]
						                    (IsDefault
						                    ,Entity_Key
						                    ,AgentDevice_Key
						                    ,Token
						                    ,ExpiresTokenDate
						                    ,LastRun
                                            ,LastAssign)
					                    VALUES
						                    (1
						                    ,@Entity_Key
						                    ,@AgentDevice_Key
						                    ,@Token
						                    ,GETDATE()+1
						                    ,GETDATE()
                                            ,GETDATE());";
                    if (register1stEntityAgent)
                    {
                        // These statements run only when the link row was just inserted on first
                        // registration. Jobs are reset to -1 before AgentProtocol is updated,
                        // because the AgentProtocol subquery selects jobs whose device key is
                        // already -1. Swapping them would leave protocols on the old device.
                        // Job_Key 0 is excluded from the reset.
                        sql += (@" UPDATE [AgentDevice] WITH (ROWLOCK, UPDLOCK)
					                    SET User_Key = @User_Key
					                    WHERE AgentDevice_Key = @AgentDevice_Key;
				                    UPDATE [DataSource] WITH (ROWLOCK, UPDLOCK) 
					                    SET AgentDevice_Key = -1, DeviceFullName = @DeviceFullName
					                    WHERE Entity_Key = @Entity_Key;
                                    UPDATE [Job] WITH (ROWLOCK, UPDLOCK)
					                    SET AgentDevice_Key = -1, DeviceName = @DeviceFullName
					                    WHERE Job_Key <> 0 AND Entity_Key = @Entity_Key;
                                    UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET AgentDevice_Key = @AgentDevice_Key
									     From [AgentProtocol]  
                                    WHERE [Entity_Key] = @Entity_Key 
                                    AND Job_Key IN (SELECT Job_Key FROM [Job] WHERE [AgentDevice_Key] = -1 and [Entity_Key] = @Entity_Key);");
                    }

                    // If the link already exists, it is only flagged default. Token, dates and the
                    // first-registration updates are skipped.
                    sql += @" END ELSE
								UPDATE [EntityAgentDevice] SET IsDefault = 1 WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key";
                    EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                        sql, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                        new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                        new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                        new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() },
                        new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = MachineNameForAgentProcess }
                        });

                    DSUtilLog(
                          DSSecurity.User_UserName + ",Setting the default device to " + MachineNameForAgentProcess + "," + agKey
                          , "", gAppCnstETLProdNam, 100
                          , true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive
                          , false);

                }
                else
                {
                    // Keys of -1 and 0 are skipped. 0 is what a row that failed to parse is given.
                    foreach (DSAgentDevice item in DSUtil.dicAgentDeviceList.Values)
                    {
                        if (item.AgentDevice_Key > 0)
                        {
                            InsertDeviceInEntityAgentDb(userKeyInDb, item);
                        }
                    }
                }
                // This is reached when the branch above did not leave any dictionary entry
                // default. The first non -1 device becomes default in both the database and the
                // dictionary. Data sources with a NULL key or key -1 do not match "> -1", so they
                // keep their value.
                if (DSUtil.dicAgentDeviceList.Count > 1 && NoDeviceInDictionaryIsDefault())
                {
                    DSAgentDevice ag = DSUtil.dicAgentDeviceList.Values.Where(a => a.AgentDevice_Key != -1).First();
                    if (ag != default(DSAgentDevice))
                    {
                        string sql = @"
                                UPDATE [EntityAgentDevice] 
							       SET [IsDefault] = 1
							       WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key;
							    UPDATE [DataSource]  
								    SET AgentDevice_Key = @AgentDevice_Key, DeviceFullName = @DeviceFullName
								    WHERE Entity_Key = @Entity_Key AND AgentDevice_Key > -1;";
                        EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                            sql, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                            new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = ag.AgentDevice_Key },
                            new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                            new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                            new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = MachineNameForAgentProcess } });
                        DSUtil.dicAgentDeviceList[ag.AgentDevice_Key].IsDefault = true;
                    }
                }
            }
            else
            {
                // A default already exists and this is not a first registration. The current
                // device is linked as non-default only when the link is missing. The device's
                // User_Key is changed only on that insert.
                DSUtil.DSSetMasterAgentKeyAndName(DSADMMODE && vEntity_LocalExecution);
                string sqlUpdateStage = @" IF NOT EXISTS(SELECT AgentDevice_Key 
                         FROM [EntityAgentDevice] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = @AgentDevice_Key)
			                begin
				                INSERT INTO 
					                [EntityAgentDevice]
						                (IsDefault
						                ,Entity_Key
						                ,AgentDevice_Key
						                ,Token
						                ,ExpiresTokenDate
						                ,LastRun)
					                VALUES
						                (0
						                ,@Entity_Key
						                ,@AgentDevice_Key
						                ,@Token
						                ,GETDATE()+1
						                ,GETDATE());
				                UPDATE [AgentDevice] 
					                SET User_Key = @User_Key
					                WHERE AgentDevice_Key = @AgentDevice_Key;
			                end";

                EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                    sqlUpdateStage, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                    new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                    new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() }
                    });

                // Only data sources with no device at all are pointed at the master device. Rows
                // already holding -1 or another key are left alone.
                string sqlUpdateDataSource = @"UPDATE [DataSource] 
										SET [AgentDevice_Key] = @AgentDevice_Key,
                                        [DeviceFullName] = @DeviceFullName
									  WHERE AgentDevice_Key IS NULL AND Entity_Key = @Entity_Key;";
                EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                    sqlUpdateDataSource, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                        new SqlParameter("@DeviceFullName", SqlDbType.NVarChar, 200) { Value = MachineNameForAgentProcess },
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = DSUtil.MasterDevicePK },
                        new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) }
                    });
            }
        }

        /// <summary>
        /// This links the device to the entity as non-default if the link is missing. There is no
        /// -1 fallback here, so a null, empty or non-numeric vEntity_Key throws.
        /// </summary>
        private static void NormalizeEntityAgent(int agKey)
        {
            string sqlUpdateStage = @"IF NOT EXISTS(SELECT AgentDevice_Key 
                         FROM [EntityAgentDevice] WITH (NOLOCK) WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key)
                            BEGIN
				                INSERT INTO 
					                [EntityAgentDevice]
						                (IsDefault
						                ,Entity_Key
						                ,AgentDevice_Key
						                ,Token
						                ,ExpiresTokenDate
						                ,LastRun
                                        ,LastAssign)
					                VALUES
						                (0
						                ,@Entity_Key
						                ,@AgentDevice_Key
						                ,@Token
						                ,GETDATE()+1
						                ,GETDATE()
                                        ,GETDATE());
                            END";
            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                sqlUpdateStage, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(vEntity_Key) },
                    new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() }
                });
        }

        /// <summary>
        /// Returns 0, boxed, when the column is NULL (DBNull prints as empty) or the value does not
        /// parse. Parse errors are logged, not thrown.
        /// </summary>
        private static object FillAgentKeyList(IDataReader reader)
        {
            int agKey = 0;
            try
            {
                if (!string.IsNullOrEmpty(reader["AgentDevice_Key"].ToString()))
                {
                    agKey = int.Parse(reader["AgentDevice_Key"].ToString());
                }
            }
            catch (System.Exception ex)
            {
                DSUtilLog(string.Format(" [DS ERROR : {0} ] FillAgentDeviceDic - Critical Error.", EvveRo.RENBELIX.DSToolkitBase.LineNumber()), ex.Message, gAppCnstETLProdNam, 1, false
                    , DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
            return agKey;
        }

        /// <summary>
        /// This links the device as non-default. Only when the link is new are the entity's data
        /// sources with a NULL device set to -1 with an empty name.
        /// </summary>
        private static void InsertDeviceInEntityAgentDb(int userKeyInDb, DSAgentDevice item)
        {
            string sqlUpdateStage = @"IF NOT EXISTS(SELECT AgentDevice_Key 
							        FROM [EntityAgentDevice] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key)
						            begin
							            INSERT INTO 
								            [EntityAgentDevice]
								               (IsDefault
								               ,Entity_Key
								               ,AgentDevice_Key
								               ,Token
								               ,ExpiresTokenDate
								               ,LastRun)
							             VALUES
								               (0
								               ,@Entity_Key
						                       ,@AgentDevice_Key
						                       ,@Token
								               ,GETDATE() + 1
								               ,GETDATE());
							            UPDATE [DataSource]  
							            SET AgentDevice_Key = -1, DeviceFullName = ''
								            WHERE Entity_Key = @Entity_Key and AgentDevice_Key is null;
						            end";

            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                sqlUpdateStage, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = item.AgentDevice_Key },
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                    new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                    new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) { Value = int.Parse(string.IsNullOrEmpty(DSDataWarehouse.Key) ? "-1" : DSDataWarehouse.Key) },
                    new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() }
                });
        }

        /// <summary>
        /// This is also true for an empty dictionary, since Any() on no items is false.
        /// </summary>
        private static bool NoDeviceInDictionaryIsDefault()
        {
            return !DSUtil.dicAgentDeviceList.Values.Any(a => a.IsDefault);
        }

        /// <summary>
        /// The entry is added under key -1 and is shown as enabled and online with the running
        /// version. Add throws if key -1 is already present.
        /// </summary>
        private static void InsertDefaultMasterAgentInDictionaryDevice(int userKeyInDb, Dictionary<int, DSAgentDevice> deviceDic)
        {
            deviceDic.Add(-1, new DSAgentDevice()
            {
                AgentDevice_Key = -1,
                User_Key = userKeyInDb,
                ExePath = "",
                NetworkPath = "",
                AgentType = "C",
                LastRun = DateTime.Now,
                DeviceFullName = "Master",
                Alias = "Master Device",
                Enabled = true,
                IsOnLine = true,
                Version = DSConstantArea.version
            });
        }

        private static bool IsDeviceDictionaryNullOrEmpty(Dictionary<int, DSAgentDevice> deviceDic)
        {
            return deviceDic == null || deviceDic.Count == 0;
        }

        private static Dictionary<int, DSAgentDevice> PopulateDeviceDictionary(int userKeyInDb, int agKey)
        {
            // The online flag means AgentDevice.LastRun falls within AgentDeviceRefreshTime
            // seconds of now. For example, with 60 and a LastRun 30 s ago, IsOnline is 1. A NULL
            // LastRun counts as one day ago, so it is online only if the refresh time exceeds
            // 86400. LastRun in the result comes from the link row instead. A NULL Version falls
            // back to the running version.
            string strCmd = string.Format(@"SELECT DISTINCT
                     ad.AgentDevice_Key,
                     ad.User_Key,
                     ad.ExePath,
                     ad.NetworkPath,
                     ad.AgentType,
                     ea.LastRun,
                     ad.DeviceFullName,
                     ad.Alias,
                     ad.Enabled, 
                     COALESCE(ea.IsDefault, 0) as [IsDefault], 
                     CASE WHEN (DATEADD(ss, {0}, COALESCE(ad.LastRun, GETDATE() - 1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline, 
                     COALESCE(ad.[Version], '{1}') as [Version], 
                     ea.LastAssign	
                     FROM [AgentDevice] ad WITH (NOLOCK)
                     INNER JOIN  [EntityAgentDevice] ea ON ea.entity_key = @Entity_Key AND ea.AgentDevice_Key = ad.AgentDevice_Key", DSConstantArea.AgentDeviceRefreshTime, DSConstantArea.version);
            return MetadataSystemBase.ExecReaderToDic<DSAgentDevice>(strCmd, EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings, FillAgentDeviceDic,
                new SqlParameter[] { new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) } });
        }

        /// <summary>
        /// This inserts at most one EntityUser row per entity and user pair. A null EntityID is
        /// stored as an empty string, and an empty entity key as -1.
        /// </summary>
        public static void GrantEntityUserExists(int userKeyInDb)
        {
            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                @"IF NOT EXISTS(SELECT EntityUser_Key
                         FROM [EntityUser] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key AND User_Key = @User_Key)
                         INSERT INTO [EntityUser]
                             ([Entity_Key]
                             ,[EntityID]
                             ,[User_Key]
                             ,[UpdatedAt]
                             ,[CreatedAt]
                             ,[ActiveAt])
                         VALUES
                             (@Entity_Key
                             ,@EntityID
                             ,@User_Key
                             ,NULL
                             ,GETDATE()
                             ,NULL)", 0, true, true, new SqlParameter[] {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                    new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                    new SqlParameter("@EntityID", SqlDbType.VarChar) { Value = vEntity_EntityID ?? "" }
                });
        }

        /// <summary>
        /// This finds the AgentDevice row for this machine name, creating it if absent. For an
        /// existing row, the stored version is brought up to date.
        /// </summary>
        private static void RecoverAgentKeyForCurrentDevice(string MachineNameForAgentProcess, int userKeyInDb, out int agKey, out bool register1stEntityAgent)
        {
            try
            {
                register1stEntityAgent = false;
                string sql = "SELECT AgentDevice_Key FROM [AgentDevice] WITH (NOLOCK) WHERE DeviceFullName = @DeviceFullName";
                agKey = EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                    sql, new SqlParameter[] {
                        new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = MachineNameForAgentProcess }
                    });
                // A scalar result of 0 is taken to mean that no AgentDevice row has this machine
                // name. The new row is then read back by name rather than by identity.
                if (agKey == 0)
                {
                    // Version is not written here. The next call finds the row, takes the else
                    // branch and fills it, because that update also matches a NULL Version.
                    sql = @"
                        INSERT INTO [AgentDevice] (User_Key, ExePath, NetworkPath, AgentType, LastRun, DeviceFullName, Alias, Enabled) VALUES
                         (@User_Key, @ExePath,'','C',GETDATE(),@DeviceFullName,@MachineDeviceFullName ,1);
                        SELECT AgentDevice_Key FROM [AgentDevice] WITH (NOLOCK) WHERE DeviceFullName = @DeviceFullName";
                    agKey = EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                        sql, new SqlParameter[] {
                        new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = vEntity_Key },
                        new SqlParameter("@ExePath", SqlDbType.VarChar, 255) { Value = PathDirectoryName },
                        new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = MachineNameForAgentProcess },
                        new SqlParameter("@MachineDeviceFullName", SqlDbType.VarChar, 200) { Value = "Device " + MachineNameForAgentProcess },
                        new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                        new SqlParameter("@Version", SqlDbType.VarChar) { Value = DSConstantArea.version }
                        });
                    // This flag is true only when the device row was created in this call. It then
                    // drives the first-registration path in NormalizeEnvironmentDevice.
                    register1stEntityAgent = true;
                }
                else
                {
                    string sqlUpt = @"
                            UPDATE [AgentDevice] SET [Version] = @Version  
                            WHERE AgentDevice_Key = @AgentDevice_Key AND ([Version] IS NULL or [Version] <> @Version);";
                    EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                        sqlUpt, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                        new SqlParameter("@Version", SqlDbType.VarChar) { Value = DSConstantArea.version }
                        });
                }
            }
            catch
            {
                agKey = 0;
                register1stEntityAgent = false;
            }
            DSConstantArea.EnvrmDeviceKey = agKey;
        }

        /// <summary>
        /// Maps one reader row to a device. Any parse failure is logged, and the item comes back
        /// with key 0 and agentKey 0, with fields after the failure left unset.
        /// </summary>
        public static DSAgentDevice FillAgentDeviceDic(IDataReader Load_Device, out int agentKey)
        {
            DSAgentDevice item = new DSAgentDevice();
            try
            {
                agentKey = int.Parse(Load_Device["AgentDevice_Key"].ToString());
                // A NULL User_Key prints as empty and makes this parse throw, which sends the
                // whole row to the catch with key 0.
                int User_Key = int.Parse(Load_Device["User_Key"].ToString());
                // A stored 0 means no owner, so the current session user is used when known.
                if (User_Key == 0 && !string.IsNullOrEmpty(vUser_Key))
                {
                    User_Key = int.Parse(vUser_Key);
                }
                item.AgentDevice_Key = agentKey;
                item.User_Key = User_Key;
                item.ExePath = Load_Device["ExePath"].ToString();
                item.NetworkPath = Load_Device["NetworkPath"].ToString();
                item.AgentType = Load_Device["AgentType"].ToString();
                item.LastRun = (Load_Device["LastRun"].ToString() == "") ? DateTime.MinValue : DateTime.Parse(Load_Device["LastRun"].ToString());
                item.DeviceFullName = Load_Device["DeviceFullName"].ToString();
                item.Alias = Load_Device["Alias"].ToString();
                // A bit column reads as a bool whose text is "True"; "1" covers numeric or text
                // columns.
                item.Enabled = Load_Device["Enabled"].ToString().ToLower() == "true" || Load_Device["Enabled"].ToString() == "1";
                item.IsOnLine = Load_Device["IsOnline"].ToString().ToLower() == "true" || Load_Device["IsOnline"].ToString() == "1";
                item.IsDefault = Load_Device["IsDefault"].ToString().ToLower() == "true" || Load_Device["IsDefault"].ToString() == "1";
                item.Version = Load_Device["Version"].ToString().ToLower();
                // A NULL column arrives as DBNull, not null. The empty-string test is what maps it
                // to MinValue.
                item.LastAssign = Load_Device["LastAssign"] != null && !string.IsNullOrEmpty(Load_Device["LastAssign"].ToString())
                                        ? DateTime.Parse(Load_Device["LastAssign"].ToString())
                                        : DateTime.MinValue;
            }
            catch (System.Exception ex)
            {
                DSUtilLog(
                           string.Format(" [DS ERROR : {0}] - FillAgentDeviceDic - Critical Error.", EvveRo.RENBELIX.DSToolkitBase.LineNumber())
                           , ex.Message, gAppCnstETLProdNam, 1
                           , false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive
                           , true);
                agentKey = 0;
                item.AgentDevice_Key = agentKey;
            }

            return item;
        }
    }
}
