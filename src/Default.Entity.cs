/*
 * Registers the machine running this process as an agent device and links it to the current entity
 * in the metadata database. It also keeps the in-memory device dictionary,
 * DSUtil.dicAgentDeviceList, in step with the database. RecoverAgentKeyForCurrentDevice finds or
 * creates the AgentDevice row and returns its key plus a first-registration flag, which match the
 * parameters of NormalizeEnvironmentDevice. It also stores that key in
 * DSConstantArea.EnvrmDeviceKey, which InsertGuestAgentInDictionaryDevice uses as its dictionary
 * key, so recovery has to run before that insert. Every statement reads the entity from
 * vEntity_Key, sending -1 when it is empty and parsing it otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using CsvHelper;
using Newtonsoft.Json;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Makes sure the current entity has exactly one default device, in both the database and
        /// dicAgentDeviceList. The path depends on whether the dictionary already holds a default
        /// and whether this is a first registration. With a default already present and no first
        /// registration, the device is linked as non-default and unassigned DataSource rows go to
        /// the master device.
        /// </summary>
        private static void NormalizeEnvironmentDevice(string MachineNameForAgentProcess, int userKeyInDb, int agKey,
            bool register1stEntityAgent)
        {
            string query;
            // An empty dictionary also counts as having no default, since Any returns false on it.
            if (NoDeviceInDictionaryIsDefault() || register1stEntityAgent)
            {
                // A count of two means the master entry under key -1 plus one real device, so that
                // device can become the default directly. With more devices, each one is only
                // linked here, and a default is picked in the block below.
                if (DSUtil.dicAgentDeviceList.Count == 2 || register1stEntityAgent) //2 mean one element to insert default action
                {
                    // Marks the first non-master device as default in memory only; the database
                    // side uses agKey in the statement below. First throws if every entry has key
                    // -1.
                    if (DSUtil.dicAgentDeviceList.Count > 0)
                        DSUtil.dicAgentDeviceList.Values.Where(a => a.AgentDevice_Key != -1).First().IsDefault = true;

                    // The IF NOT EXISTS guard makes the insert idempotent per entity and device
                    // pair. A new link starts as default, gets a fresh GUID token and expires one
                    // day after GETDATE().
                    query = @" 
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

                    // On a first registration, the statements below are appended inside the same
                    // BEGIN block, so they run only when the link row was newly inserted.
                    if (register1stEntityAgent)
                    {
                        // Assigns the device to the user and resets the entity's DataSource and
                        // Job rows to device -1. AgentProtocol rows for the entity's jobs are then
                        // moved to the new device key.
                        query += @" UPDATE [AgentDevice] WITH (ROWLOCK, UPDLOCK)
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
                                    AND Job_Key IN (SELECT Job_Key FROM [Job] WHERE [AgentDevice_Key] <> 0 and [Entity_Key] = @Entity_Key);";
                    }

                    // Closes the BEGIN block. When the link already exists, the ELSE branch only
                    // flips its IsDefault flag to 1.
                    query += @" END ELSE
								    UPDATE [EntityAgentDevice] SET IsDefault = 1 WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key
                                ";
                    // All of the statement's parameters are supplied in one set, including
                    // @User_Key and @DeviceFullName, which the appended first-registration
                    // statements use. A null machine name is sent as an empty string.
                    SqlParameter[] parms =
                    {
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                        new SqlParameter("@Entity_Key", SqlDbType.Int)
                            { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                        new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                        new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() },
                        new SqlParameter("@DeviceFullName", SqlDbType.NVarChar) { Value = MachineNameForAgentProcess ?? string.Empty }
                    };
                    MetaDataSystem.ExecuteNonQuery(
                        query,
                        MetaDataSystem.SQLCommandTimeoutSeconds,
                        MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms);

                    // Logs which device became the default, with the user name and agKey, in the
                    // debug log.
                    DSUtilLog(
                        $"{DSSecurity.User_UserName},Setting the default device to {MachineNameForAgentProcess},{agKey}", "",
                        DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on,
                        DSConstantArea.ComandLineAtive,
                        false, 0, 0);
                }
                else
                {
                    // The master placeholder has key -1, so only entries with a positive key are
                    // linked to the entity.
                    foreach (var item in DSUtil.dicAgentDeviceList.Values)
                    {
                        if (item.AgentDevice_Key > 0)
                        {
                            // Each call inserts a non-default link only when none exists, so
                            // repeated runs add no duplicates.
                            InsertDeviceInEntityAgentDb(userKeyInDb, item);
                        }
                    }
                }

                // Runs after the linking loop when no default was set above. If the first branch
                // marked a device in memory, NoDeviceInDictionaryIsDefault is false and this is
                // skipped.
                if (DSUtil.dicAgentDeviceList.Count > 1 && NoDeviceInDictionaryIsDefault())
                {
                    // Picks the first non-master device in the dictionary's enumeration order as
                    // the default.
                    var firstOrDefault = DSUtil.dicAgentDeviceList.Values.Where(a => a.AgentDevice_Key != -1)
                        .First();

                    if (firstOrDefault != null)
                    {
                        // Marks that device's link as default and points the entity's DataSource
                        // rows at it. Rows that hold -1 (the master) are excluded by
                        // AgentDevice_Key > -1.
                        query = @"
                                UPDATE [EntityAgentDevice] 
							       SET [IsDefault] = 1
							       WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key;
							    UPDATE [DataSource]  
							    SET AgentDevice_Key = @AgentDevice_Key, DeviceFullName = @DeviceFullName
								    WHERE Entity_Key = @Entity_Key AND AgentDevice_Key > -1;";

                        SqlParameter[] parms =
                        {
                            new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = firstOrDefault.AgentDevice_Key },
                            new SqlParameter("@Entity_Key", SqlDbType.Int)
                                { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                            new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                            new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = MachineNameForAgentProcess }
                        };

                        MetaDataSystem.ExecuteNonQuery(
                            query,
                            MetaDataSystem.SQLCommandTimeoutSeconds,
                            MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms);
                        // Mirrors the database change in memory so later
                        // NoDeviceInDictionaryIsDefault checks return false.
                        DSUtil.dicAgentDeviceList[firstOrDefault.AgentDevice_Key].IsDefault = true;
                    }
                }
            }
            else
            {
                // Sets the master device key and name, passing whether the active interface is on
                // and the entity runs locally. The results are then copied to the DataWarehouse
                // writing-device fields.
                DSUtil.DSSetMasterAgentKeyAndName(DSConstantArea.IsActiveInterface && vEntity_LocalExecution);
                DataWarehouse.WritingDevicePK = DSUtil.MasterDevicePK;
                DataWarehouse.WritingDeviceName = DSUtil.MasterDeviceName;
                // Inserts a non-default link (IsDefault 0) without LastAssign. The device is
                // assigned to the user only when that link is new.
                query = @" IF NOT EXISTS(SELECT AgentDevice_Key 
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
                SqlParameter[] parms =
                {
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                    new SqlParameter("@Entity_Key", SqlDbType.Int)
                        { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                    new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                    new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() }
                };

                MetaDataSystem.ExecuteNonQuery(
                    query,
                    MetaDataSystem.SQLCommandTimeoutSeconds,
                    MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms);


                // Only DataSource rows with no device yet get the master device key and the
                // machine name; rows already assigned are left unchanged.
                query = @"UPDATE [DataSource] 
										SET [AgentDevice_Key] = @AgentDevice_Key,
                                        [DeviceFullName] = @DeviceFullName
									  WHERE AgentDevice_Key IS NULL AND Entity_Key = @Entity_Key;";

                SqlParameter[] parms2 =
                {
                    new SqlParameter("@DeviceFullName", SqlDbType.NVarChar, 200) { Value = MachineNameForAgentProcess },
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = DSUtil.MasterDevicePK },
                    new SqlParameter("@Entity_Key", SqlDbType.Int)
                        { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) }
                };

                MetaDataSystem.ExecuteNonQuery(
                    query,
                    MetaDataSystem.SQLCommandTimeoutSeconds,
                    MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms2);
            }
        }
        /// <summary>
        /// Links device agKey to the current entity as a non-default device when no link exists
        /// yet. It does nothing when vEntity_Key is empty, so the int.Parse below only sees a
        /// non-empty key.
        /// </summary>
        private static void NormalizeEntityAgent(int agKey)
        {
            if (string.IsNullOrEmpty(vEntity_Key)) return;

            // Same non-default link insert as elsewhere, but it also stamps LastAssign and leaves
            // AgentDevice and DataSource rows unchanged.
            string query = @"IF NOT EXISTS(SELECT AgentDevice_Key 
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

            SqlParameter[] parms =
            {
                new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(vEntity_Key) },
                new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() }
            };

            MetaDataSystem.ExecuteNonQuery(
                query,
                MetaDataSystem.SQLCommandTimeoutSeconds,
                MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms);
        }
        /// <summary>
        /// Reads the AgentDevice_Key column of the current reader row and returns it boxed as an
        /// int. It returns 0 when the value is empty.
        /// </summary>
        private static object FillAgentKeyList(IDataReader reader)
        {
            int agKey = 0;

            try
            {
                // A DBNull value converts to an empty string through ToString, so a NULL key stays
                // 0 instead of reaching int.Parse.
                if (!string.IsNullOrEmpty(reader["AgentDevice_Key"].ToString()))
                {
                    agKey = int.Parse(reader["AgentDevice_Key"].ToString());
                }
            }
            catch (Exception exception)
            {
                // A read or parse failure, such as a missing column or non-numeric text, is logged
                // as critical and the method returns 0 instead of rethrowing.
                DSUtilLog(
                    $" [DS ERROR : {DSToolkitBase.LineNumber()} ] FillAgentDeviceDic - Critical Error.", exception.Message,
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
            }

            return agKey;
        }

        /// <summary>
        /// Links one dictionary device to the current entity as non-default. When that link is new,
        /// it also sets the entity's unassigned DataSource rows to device -1 with an empty device
        /// name.
        /// </summary>
        private static void InsertDeviceInEntityAgentDb(int userKeyInDb, DSWindowsDevice item)
        {
            // The DataSource update sits inside the BEGIN block, so it runs only when the link row
            // was inserted on this call.
            string query = @"IF NOT EXISTS(SELECT AgentDevice_Key 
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

            SqlParameter[] parms =
            {
                new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = item.AgentDevice_Key },
                new SqlParameter("@Entity_Key", SqlDbType.Int)
                {
                    Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key)
                },
                new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                new SqlParameter("@DataWarehouse_Key", SqlDbType.Int)
                {
                    Value = int.Parse(string.IsNullOrEmpty(DSDataWarehouse.Key) ? "-1" : DSDataWarehouse.Key)
                },
                new SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() }
            };

            MetaDataSystem.ExecuteNonQuery(
                query,
                MetaDataSystem.SQLCommandTimeoutSeconds,
                MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms);
        }

        /// <summary>
        /// Returns true when no device in dicAgentDeviceList is flagged IsDefault, including when
        /// the dictionary is empty.
        /// </summary>
        private static bool NoDeviceInDictionaryIsDefault()
        {
            return !DSUtil.dicAgentDeviceList.Values.Any(a => a.IsDefault);
        }

        /// <summary>
        /// Adds the master placeholder under key -1, with an empty path, type "C" and marked
        /// enabled and online. Dictionary.Add throws ArgumentException if key -1 is already
        /// present, so this must run only once per dictionary.
        /// </summary>
        private static void InsertDefaultMasterAgentInDictionaryDevice(int userKeyInDb,
            Dictionary<int, DSWindowsDevice> deviceDic)
        {
            deviceDic.Add(-1,
                new DSWindowsDevice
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
                    ETLVersion = DSConstantArea.ETLVersion
                });
        }

        /// <summary>
        /// Adds the current machine under DSConstantArea.EnvrmDeviceKey, with the machine name as
        /// alias. That key is 0 when RecoverAgentKeyForCurrentDevice failed, and Add throws if the
        /// key is already in the dictionary.
        /// </summary>
        private static void InsertGuestAgentInDictionaryDevice(int userKeyInDb,
            Dictionary<int, DSWindowsDevice> deviceDic, string MachineNameForAgentProcess)
        {
            deviceDic.Add(
                DSConstantArea.EnvrmDeviceKey,
                new DSWindowsDevice
                {
                    AgentDevice_Key = DSConstantArea.EnvrmDeviceKey,
                    User_Key = userKeyInDb,
                    ExePath = "",
                    NetworkPath = "",
                    AgentType = "C",
                    LastRun = DateTime.Now,
                    DeviceFullName = DSConstantArea.EnvrmFullNam,
                    Alias = MachineNameForAgentProcess,
                    Enabled = true,
                    IsOnLine = true,
                    ETLVersion = DSConstantArea.ETLVersion
                });
        }

        /// <summary>
        /// Treats a null dictionary the same as an empty one, so callers need no separate null
        /// check.
        /// </summary>
        private static bool IsDeviceDictionaryNullOrEmpty(Dictionary<int, DSWindowsDevice> deviceDic)
        {
            return deviceDic == null || deviceDic.Count == 0;
        }

        public static void GrantEntityUserExists(int userKeyInDb)
        {
            if (!string.IsNullOrEmpty(vEntity_Key) || userKeyInDb > 0)
            {
                SqlParameter[] parms =
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int)
                        { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                    new SqlParameter("@EntityID", SqlDbType.NVarChar) { Value = (object)vEntity_EntityID ?? string.Empty },
                    new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb }
                };

                // The insert sets CreatedAt to GETDATE() and leaves UpdatedAt and ActiveAt NULL.
                // The IF NOT EXISTS guard makes repeated calls harmless.
                MetaDataSystem.ExecuteNonQuery(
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
                             ,NULL)",
                    MetaDataSystem.SQLCommandTimeoutSeconds,
                    MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms);
            }
        }

        /// <summary>
        /// Finds the AgentDevice row whose DeviceFullName matches this machine, or creates one. It
        /// reports the key and whether the row was just created. Any exception is swallowed and
        /// reported as key 0 with the flag false.
        /// </summary>
        private static void RecoverAgentKeyForCurrentDevice(string MachineNameForAgentProcess, int userKeyInDb,
            out int agKey, out bool register1stEntityAgent)
        {
            try
            {
                register1stEntityAgent = false;
                // Looks up the device by its full name only; the entity plays no part in the
                // lookup.
                string query = @"SELECT AgentDevice_Key FROM [AgentDevice] WITH (NOLOCK) WHERE DeviceFullName = @DeviceFullName";
                SqlParameter[] parms =
                {
                    new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = MachineNameForAgentProcess },
                };

                agKey = MetaDataSystem.ExecuteScalar(
                    query,
                    parms);

                // A result of 0 is taken as "no such device", which leads to registering it. The
                // flag set at the end of this block is what makes NormalizeEnvironmentDevice run
                // its first-registration statements.
                if (agKey == 0)
                {
                    // Inserts the device with alias "Device " plus the machine name, then selects
                    // the key back by name in the same batch, so ExecuteScalar returns the new
                    // key.
                    query = @"
                        INSERT INTO [AgentDevice] (User_Key, ExePath, NetworkPath, AgentType, LastRun, DeviceFullName, Alias, Enabled) VALUES
                         (@User_Key, @ExePath,'','C',GETDATE(),@DeviceFullName,@MachineDeviceFullName ,1);
                        SELECT AgentDevice_Key FROM [AgentDevice] WITH (NOLOCK) WHERE DeviceFullName = @DeviceFullName";

                    SqlParameter[] parms2 =
                    {
                        new SqlParameter("@Entity_Key", SqlDbType.Int)
                            { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) },
                        new SqlParameter("@ExePath", SqlDbType.VarChar, 255) { Value = PathDirectoryName },
                        new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = MachineNameForAgentProcess },
                        new SqlParameter("@MachineDeviceFullName", SqlDbType.VarChar, 200) { Value = "Device " + MachineNameForAgentProcess },
                        new SqlParameter("@User_Key", SqlDbType.Int) { Value = userKeyInDb },
                        new SqlParameter("@ETLVersion", SqlDbType.VarChar) { Value = DSConstantArea.ETLVersion },
                    };

                    agKey = MetaDataSystem.ExecuteScalar(
                        query,
                        parms2);
                    register1stEntityAgent = true;
                }
                else
                {
                    // For a known device, ETLVersion is written only when it is NULL or differs,
                    // which avoids needless updates on every run.
                    query = @"
                            UPDATE [AgentDevice] SET [ETLVersion] = @ETLVersion  
                            WHERE AgentDevice_Key = @AgentDevice_Key AND ([ETLVersion] IS NULL or [ETLVersion] <> @ETLVersion);";

                    SqlParameter[] parms3 =
                    {
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                        new SqlParameter("@ETLVersion", SqlDbType.VarChar) { Value = DSConstantArea.ETLVersion }
                    };

                    MetaDataSystem.ExecuteNonQuery(
                        query,
                        MetaDataSystem.SQLCommandTimeoutSeconds,
                        MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms3);
                }

            }
            catch
            {
                // On any failure both outputs fall back to "not found", so callers see key 0
                // instead of an exception.
                agKey = 0; register1stEntityAgent = false;
            } 

            // Runs on every path, so EnvrmDeviceKey holds the recovered key, the new key or 0
            // after a failure.
            DSConstantArea.EnvrmDeviceKey = agKey;
        }
    }
}
