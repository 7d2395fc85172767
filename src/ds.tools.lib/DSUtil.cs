// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
// The older forms name the device class DSAgentDevice, the newer ones DSWindowsDevice: one class.
global using DSAgentDevice = ds.tools.lib.DSWindowsDevice;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using EvveRo;
using EvveRo.RENBELIX;

namespace ds.tools.lib
{
    /// <summary>
    /// Registry of the agent devices (the PCs that run the agent service) of the entity, and the
    /// master device among them.
    /// </summary>
    public static class DSUtil
    {
        #region Registry
        /// <summary>
        /// Keyed by AgentDevice_Key. Every lookup below also copes with the dictionary being null.
        /// </summary>
        public static Dictionary<int, DSWindowsDevice> dicAgentDeviceList = new Dictionary<int, DSWindowsDevice>();
        /// <summary>
        /// -1 means no master.
        /// </summary>
        public static int MasterDevicePK = -1;
        public static string MasterDeviceName = string.Empty;
        public static bool ForceMasterHere = false;     // -fmh
        /// <summary>Device name that stands for "run from the command line of this PC".</summary>
        public static string CommandLine = "CommandLine";

        /// <summary>
        /// Also true when the stored key has vanished from the registry. For example,
        /// MasterDevicePK 7 after a reload that no longer contains device 7 counts as no master.
        /// </summary>
        public static bool NoMasterSelected
        {
            get { return MasterDevicePK <= 0 || !dicAgentDeviceList.ContainsKey(MasterDevicePK); }
        }

        /// <summary>DSUtilLog types of the mapping messages.</summary>
        public static class LogMessageType
        {
            public const int Critical = 1;
            public const int Information = 2;
            public const int Failed = 50;
        }
        #endregion

        #region Lookups
        /// <summary>
        /// Returns null for an unknown key or a null registry, so the lookups built on it return an
        /// empty string or false instead of throwing.
        /// </summary>
        private static DSWindowsDevice Device(int key)
        {
            DSWindowsDevice device;
            if (dicAgentDeviceList != null && dicAgentDeviceList.TryGetValue(key, out device))
                return device;
            return null;
        }

        public static string DSWSFullName(int key)
        {
            return Device(key)?.DeviceFullName ?? string.Empty;
        }

        public static string DSAgentFullName(int key)
        {
            return DSWSFullName(key);
        }

        /// <summary>
        /// An int extension, so a key can be written as key.DSWSAlias(); an empty alias falls back
        /// to the full name.
        /// </summary>
        public static string DSWSAlias(this int key)
        {
            var device = Device(key);
            if (device == null) return string.Empty;
            return string.IsNullOrEmpty(device.Alias) ? device.DeviceFullName : device.Alias;
        }

        /// <summary>
        /// Matches the trimmed name against full name or alias, ignoring case; the first match in
        /// dictionary order wins, and 0 means no device was found.
        /// </summary>
        public static int DSGetAgentKeybyName(string name)
        {
            if (string.IsNullOrEmpty(name) || dicAgentDeviceList == null) return 0;
            var device = dicAgentDeviceList.Values.FirstOrDefault(d =>
                string.Equals(d.DeviceFullName, name.Trim(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(d.Alias, name.Trim(), StringComparison.OrdinalIgnoreCase));
            return device == null ? 0 : device.AgentDevice_Key;
        }

        /// <summary>
        /// Uses the Enabled and IsOnLine values as loaded; it does not query the database again.
        /// </summary>
        public static bool isDSWSActive(int key)
        {
            var device = Device(key);
            return device != null && device.Enabled && device.IsOnLine;
        }

        /// <summary>True when the device runs the given version of the program.</summary>
        public static bool DSAgentVersion(int key, string version)
        {
            var device = Device(key);
            if (device == null) return false;
            // ETLVersion wins over Version. The comparison trims both sides, ignores case and
            // treats null as empty.
            string deviceVersion = string.IsNullOrEmpty(device.ETLVersion) ? device.Version : device.ETLVersion;
            return string.Equals((deviceVersion ?? "").Trim(), (version ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when both the ETL and the agent service of the device are at the given version.</summary>
        public static bool isETLandServiceVersionEqual(int key, string version)
        {
            var device = Device(key);
            if (device == null) return false;
            // The service version must match as well as the ETL version.
            return DSAgentVersion(key, version)
                && string.Equals((device.ServiceVersion ?? "").Trim(), (version ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public static string DSGetDeviceVersion(int key)
        {
            var device = Device(key);
            if (device == null) return string.Empty;
            return string.IsNullOrEmpty(device.ETLVersion) ? device.Version : device.ETLVersion;
        }

        public static bool ExistsAnyDSWS(string deviceName)
        {
            // Matches by alias too, unlike DSAgentContains, which matches only the full name.
            return DSGetAgentKeybyName(deviceName) != 0;
        }

        public static bool DSAgentContains(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName) || dicAgentDeviceList == null) return false;
            return dicAgentDeviceList.Values.Any(d => string.Equals(d.DeviceFullName, deviceName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string DSDeviceFullName()
        {
            return Default.DSDeviceFullName();
        }
        #endregion

        #region Master device
        /// <summary>
        /// The master is this PC when <paramref name="local"/> (interface active and entity run
        /// locally); otherwise the device marked default for the entity, else the "Master" entry.
        /// </summary>
        public static int DSGetAgentMasterKey(bool local)
        {
            // Order of choice: this PC's key when local and positive, then the first device marked
            // default with a positive key, else -1.
            if (local && DSConstantArea.EnvrmDeviceKey > 0)
                return DSConstantArea.EnvrmDeviceKey;
            if (dicAgentDeviceList != null)
            {
                var device = dicAgentDeviceList.Values.FirstOrDefault(d => d.IsDefault && d.AgentDevice_Key > 0);
                if (device != null)
                    return device.AgentDevice_Key;
            }
            return -1;
        }

        public static string DSGetAgentMasterFullName(bool local)
        {
            int key = DSGetAgentMasterKey(local);
            // The local case takes its name from EnvrmFullNam, not from the registry. An unknown
            // key, including -1, yields "Master".
            if (key == DSConstantArea.EnvrmDeviceKey && local)
                return DSConstantArea.EnvrmFullNam;
            string name = DSWSFullName(key);
            return string.IsNullOrEmpty(name) ? "Master" : name;
        }

        public static void DSSetMasterAgentKeyAndName(bool local)
        {
            // Key and name are worked out separately with the same flag; the name is not read back
            // from the stored key.
            MasterDevicePK = DSGetAgentMasterKey(local);
            MasterDeviceName = DSGetAgentMasterFullName(local);
        }

        /// <summary>Devices without an alias are shown by their name.</summary>
        public static void DSWSDefaultAlias()
        {
            if (dicAgentDeviceList == null) return;
            foreach (var device in dicAgentDeviceList.Values)
            {
                // After this, DSWSAlias always returns the alias and no longer falls back to the
                // full name.
                if (string.IsNullOrEmpty(device.Alias))
                    device.Alias = "Device " + device.DeviceFullName;
            }
        }
        #endregion
    }

    /// <summary>One agent device (row of AgentDevice joined to EntityAgentDevice).</summary>
    public class DSWindowsDevice
    {
        public int AgentDevice_Key { get; set; }
        public int User_Key { get; set; }
        public string ExePath { get; set; }
        public string NetworkPath { get; set; }
        public string AgentType { get; set; }
        public DateTime LastRun { get; set; }
        public string DeviceFullName { get; set; }
        public string Alias { get; set; }
        public bool Enabled { get; set; }
        public bool IsOnLine { get; set; }
        public bool IsDefault { get; set; }
        public string Version { get; set; }
        public string ETLVersion { get; set; }
        public string ServiceVersion { get; set; }
        public DateTime LastAssign { get; set; }

        /// <summary>
        /// Loads the devices of the entity from the metadata database, keyed by AgentDevice_Key.
        /// A device counts as online when its LastRun is within AgentDeviceRefreshTime seconds.
        /// </summary>
        public static Dictionary<int, DSWindowsDevice> PopulateDeviceDictionary(int entityKey, string connectionStrings)
        {
            // The INNER JOIN keeps only devices linked to the entity. A device is online when
            // ad.LastRun plus @RefreshTime seconds is later than now; for example, with 120
            // seconds and a LastRun 90 seconds ago it is online. A NULL LastRun counts as one day
            // ago, so such a device is offline unless the refresh time is at least 86400 seconds.
            // A NULL ETLVersion takes the running program's version.
            string sql = @"SELECT DISTINCT ad.AgentDevice_Key, ad.User_Key, ad.ExePath, ad.NetworkPath, ad.AgentType, ea.LastRun,
                     ad.DeviceFullName, ad.Alias, ad.Enabled, COALESCE(ea.IsDefault, 0) as [IsDefault],
                     CASE WHEN (DATEADD(ss, @RefreshTime, COALESCE(ad.LastRun, GETDATE() - 1)) > GETDATE()) THEN 1 ELSE 0 END as IsOnline,
                     COALESCE(ad.[ETLVersion], @Version) as [ETLVersion], COALESCE(ad.[ServiceVersion], '') as [ServiceVersion], ea.LastAssign
                     FROM [AgentDevice] ad WITH (NOLOCK)
                     INNER JOIN [EntityAgentDevice] ea ON ea.Entity_Key = @Entity_Key AND ea.AgentDevice_Key = ad.AgentDevice_Key";
            // ExecReaderToDic places each device under the key that FillDevice returns through its
            // out parameter.
            return MetadataSystemBase.ExecReaderToDic<DSWindowsDevice>(sql, connectionStrings, FillDevice, new SqlParameter[] {
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = entityKey },
                new SqlParameter("@RefreshTime", SqlDbType.Int) { Value = Convert.ToInt32(DSConstantArea.AgentDeviceRefreshTime) },
                new SqlParameter("@Version", SqlDbType.VarChar, 20) { Value = DSConstantArea.ETLVersion ?? "" }
            });
        }

        /// <summary>
        /// NULL keys and dates become 0 and DateTime.MinValue, and NULL flags become false. Version
        /// and ETLVersion are both read from the same column.
        /// </summary>
        private static DSWindowsDevice FillDevice(IDataReader reader, out int key)
        {
            key = Convert.ToInt32(reader["AgentDevice_Key"]);
            return new DSWindowsDevice
            {
                AgentDevice_Key = key,
                User_Key = reader["User_Key"] == DBNull.Value ? 0 : Convert.ToInt32(reader["User_Key"]),
                ExePath = reader["ExePath"].ToString(),
                NetworkPath = reader["NetworkPath"].ToString(),
                AgentType = reader["AgentType"].ToString(),
                LastRun = reader["LastRun"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["LastRun"]),
                DeviceFullName = reader["DeviceFullName"].ToString(),
                Alias = reader["Alias"].ToString(),
                Enabled = reader["Enabled"] != DBNull.Value && Convert.ToBoolean(reader["Enabled"]),
                IsDefault = reader["IsDefault"] != DBNull.Value && Convert.ToBoolean(reader["IsDefault"]),
                IsOnLine = reader["IsOnline"] != DBNull.Value && Convert.ToInt32(reader["IsOnline"]) == 1,
                ETLVersion = reader["ETLVersion"].ToString(),
                Version = reader["ETLVersion"].ToString(),
                ServiceVersion = reader["ServiceVersion"].ToString(),
                LastAssign = reader["LastAssign"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["LastAssign"])
            };
        }

        /// <summary>True when the agent service of the device reported in within AgentDeviceRefreshTime seconds.</summary>
        public static bool IsAgentDeviceOnline(int agentDeviceKey, string connectionStrings)
        {
            try
            {
                // Same online rule as PopulateDeviceDictionary, but asked afresh for one device;
                // any count above 0 means online.
                return MetadataSystemBase.ExecuteScalar(
                    @"SELECT COUNT(1) FROM [AgentDevice] WITH (NOLOCK)
                      WHERE AgentDevice_Key = @AgentDevice_Key AND DATEADD(ss, @RefreshTime, COALESCE(LastRun, GETDATE() - 1)) > GETDATE()",
                    connectionStrings, new SqlParameter[] {
                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agentDeviceKey },
                        new SqlParameter("@RefreshTime", SqlDbType.Int) { Value = Convert.ToInt32(DSConstantArea.AgentDeviceRefreshTime) }
                    }) > 0;
            }
            catch (Exception ex)
            {
                // A failed query is logged as 7101 and reported as offline rather than thrown.
                Default.DSUtilLog("[DS ERROR : 7101] IsAgentDeviceOnline failed.", ex.Message, DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                return false;
            }
        }
    }
}
