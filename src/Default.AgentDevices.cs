/*
 * Loads the agent devices linked to the current entity from the metadata database and can force
 * one of them to be the entity's default device. PopulateDeviceDictionary joins AgentDevice to
 * EntityAgentDevice for the entity key and passes FillAgentDeviceDic as the mapper that turns a
 * row into a DSAgentDevice. ResetMasterDeviceToEnviroment writes the default flag to the database,
 * mirrors it into DSUtil.dicAgentDeviceList, and then recomputes the master agent key and name.
 * Both methods read the shared static vEntity_Key and use -1 when it is empty.
 */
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
        private static void ResetMasterDeviceToEnviroment(int agKey)
        {
            try
            {
                // All three conditions must hold: no device in the dictionary is default, the
                // entity runs locally, and DSADMMODE is on. Otherwise nothing in the database or
                // in memory changes.
                if (NoDeviceInDictionaryIsDefault() && vEntity_LocalExecution && DSADMMODE)
                {
                    string sql = "UPDATE [EntityAgentDevice] SET IsDefault = 1 WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key";
                    // The statement only sets IsDefault = 1 on the one entity/device row. It does
                    // not clear the flag on other rows.
                    EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                        sql, DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[] {
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agKey },
                        new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) }
                        });
                    // The in-memory flags are rewritten so that only the device whose key equals
                    // agKey is default, matching the row just updated.
                    foreach (var item in DSUtil.dicAgentDeviceList)
                    {
                        item.Value.IsDefault = item.Value.AgentDevice_Key == agKey;
                    }

                    // This must run after the flags change so that the master key and name come
                    // from the new default device.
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
                // Any failure, including int.Parse on a non-numeric vEntity_Key, is logged and not
                // rethrown, so the caller carries on.
                DSUtilLog(
                    string.Format(" [DS ERROR : {0}] - ResetMasterDeviceToEnviroment - Critical Error.", EvveRo.RENBELIX.DSToolkitBase.LineNumber())
                    , "", gAppCnstETLProdNam, 1
                    , true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive
                    , true);
            }
        }

        private static Dictionary<int, DSAgentDevice> PopulateDeviceDictionary(int userKeyInDb, int agKey)
        {
            // A device counts as online when its LastRun plus AgentDeviceRefreshTime seconds is
            // later than now. For example, with a refresh time of 60 and a LastRun 30 seconds ago,
            // IsOnline is 1. A null LastRun counts as one day ago. A null Version becomes
            // DSConstantArea.version.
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
            // FillAgentDeviceDic is the row mapper here, and it hands each device's key back
            // through its out parameter.
            return MetadataSystemBase.ExecReaderToDic<DSAgentDevice>(strCmd, EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings, FillAgentDeviceDic,
                new SqlParameter[] { new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(vEntity_Key) ? -1 : int.Parse(vEntity_Key) } });
        }

        /// <summary>
        /// If a row cannot be mapped, the error is logged and the item is returned with key 0.
        /// Fields set before the failure are kept.
        /// </summary>
        public static DSAgentDevice FillAgentDeviceDic(IDataReader Load_Device, out int agentKey)
        {
            DSAgentDevice item = new DSAgentDevice();
            try
            {
                agentKey = int.Parse(Load_Device["AgentDevice_Key"].ToString());
                int User_Key = int.Parse(Load_Device["User_Key"].ToString());
                // A stored User_Key of 0 is replaced by the current vUser_Key when that value is
                // set.
                if (User_Key == 0 && !string.IsNullOrEmpty(vUser_Key))
                {
                    User_Key = int.Parse(vUser_Key);
                }
                item.AgentDevice_Key = agentKey;
                item.User_Key = User_Key;
                item.ExePath = Load_Device["ExePath"].ToString();
                item.NetworkPath = Load_Device["NetworkPath"].ToString();
                item.AgentType = Load_Device["AgentType"].ToString();
                // A database null reads as an empty string, which becomes DateTime.MinValue.
                item.LastRun = (Load_Device["LastRun"].ToString() == "") ? DateTime.MinValue : DateTime.Parse(Load_Device["LastRun"].ToString());
                item.DeviceFullName = Load_Device["DeviceFullName"].ToString();
                item.Alias = Load_Device["Alias"].ToString();
                // Both "true" in any letter case and "1" count as set, so bit and text columns
                // read the same way.
                item.Enabled = Load_Device["Enabled"].ToString().ToLower() == "true" || Load_Device["Enabled"].ToString() == "1";
                item.IsOnLine = Load_Device["IsOnline"].ToString().ToLower() == "true" || Load_Device["IsOnline"].ToString() == "1";
                item.IsDefault = Load_Device["IsDefault"].ToString().ToLower() == "true" || Load_Device["IsDefault"].ToString() == "1";
                item.Version = Load_Device["Version"].ToString().ToLower();
                // A null or empty LastAssign becomes DateTime.MinValue instead of being parsed.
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
