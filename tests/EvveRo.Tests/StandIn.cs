// Points the program at the SQL Server stand-in (bash stubs/sqlserver/start.sh, run by .ci/run) the way
// a saved metadata connection does, and opens the seeded entity through the program's own calls, as an
// unattended run (RefreshControl.SRVCommand) does: the user in the entity, this device, then the entity's
// metadata, whose load finds and activates the entity's data warehouse. On a new database this device is
// then made the master the way the README tells a new user: Settings > Devices, Master, Save.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using Xunit;


namespace EvveRo.Tests
{
    public static class StandIn
    {
        public static string Port => Environment.GetEnvironmentVariable("EVVERO_SQLSERVER_PORT") ?? "14330";

        public static string Connection(string database) =>
            $"Data Source=127.0.0.1,{Port};Initial Catalog={database};User ID=sa;Password=standin;Encrypt=False";

        public static void Connect()
        {
            DSConstantArea.ComandLineAtive = true;
            MetaDataSystem.ConnectionStrings = Connection("EvveRoMetadata");
            MetaDataSystem.ConnectionFailure = false;
        }

        /// <summary>Opens entity 1 as the seeded administrator, as SRVCommand does before a load.</summary>
        public static void OpenEntity(string entityKey = "1")
        {
            Connect();
            DSSecurity.User_UserName = "admin";
            DSSecurity.User_Select_Entity_Key = entityKey;
            string key = entityKey, id = "";
            Assert.True(Default.ValidUserInEntity(DSSecurity.User_UserName, ref key, ref id));
            Default.vEntity_Key = DSSecurity.User_Select_Entity_Key;
            if (DSUtil.dicAgentDeviceList.Count == 0)
                Default.GetAgentDevice();
            DSMetaData.Load(false);
            if (DSUtil.NoMasterSelected)
                MakeThisDeviceMaster();
        }

        /// <summary>Settings > Devices: the Master box of this device clicked, then Save.</summary>
        internal static void MakeThisDeviceMaster()
        {
            using (var form = new Form())
            {
                var devices = new TBDevices { Dock = DockStyle.Fill };
                form.Controls.Add(devices);
                form.Show();
                Application.DoEvents();
                var grid = (DataGridView)typeof(TBDevices).GetField("dgvAgentDefault", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(devices);
                var master = grid.Rows.Cast<DataGridViewRow>().Single(r => (int)r.Cells["AgentDevice_Key"].Value == DSConstantArea.EnvrmDeviceKey).Cells["IsDefault"];
                grid.CurrentCell = master;
                typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(master.ColumnIndex, master.RowIndex) });
                ((Button)typeof(TBDevices).GetField("bSave", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(devices)).PerformClick();
            }
            Assert.False(DSUtil.NoMasterSelected);
        }
    }
}
