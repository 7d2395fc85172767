// Start job (jobs.md §4, 1): `EvveRo.exe -e 1 -j 1`, as a shortcut or the agent starts it: Default.Main reads the
// saved metadata connection, SetCommandLineService the switches, and RefreshControl.SRVCommand opens the entity (the
// user in the entity, its data warehouse, its metadata) and runs the job.
using System;
using System.Reflection;
using Xunit;

namespace EvveRo.Tests
{
    [DialogGuard]
    public class StartTests
    {
        [Fact]
        public void Start_OpensTheEntityAndRunsItsJob()
        {
            CommandLine.Save();
            int last = Convert.ToInt32(CommandLine.Scalar("SELECT COALESCE(MAX(zLog_ETL_Key), 0) FROM [zLog_ETL]"));

            Assert.Equal(0, CommandLine.Run("-e 1 -j 1"));

            // The refresh starts in entity 1 on its warehouse and runs job 1 (seeded without steps).
            Assert.Equal(1, Convert.ToInt32(CommandLine.Scalar($@"SELECT COUNT(*) FROM [zLog_ETL] WHERE zLog_ETL_Key > {last}
                AND Entity_Key = 1 AND Job_Key = 1 AND [Desc] LIKE 'REFRESH START: 1(1),DW:127.0.0.1,{StandIn.Port}, EvveRoDW,%'")));
            Assert.Equal(1, Convert.ToInt32(CommandLine.Scalar($@"SELECT COUNT(*) FROM [zLog_ETL] WHERE zLog_ETL_Key > {last}
                AND Entity_Key = 1 AND [Desc] = 'Job 1 - Job #1'")));
        }

        // A device the metadata does not know yet, met before an entity is open (as `-u` meets it): the start registers it.
        [Fact]
        public void Start_RegistersANewDeviceBeforeAnEntityIsOpen()
        {
            StandIn.Connect();
            string entity = Default.vEntity_Key;
            var args = new object[] { "STARTTESTS.NEWDEVICE", 1, 0, false };
            try
            {
                Default.vEntity_Key = "";
                typeof(Default).GetMethod("RecoverAgentKeyForCurrentDevice", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
                Assert.NotEqual(0, (int)args[2]);
                Assert.Equal((int)args[2], Convert.ToInt32(CommandLine.Scalar("SELECT AgentDevice_Key FROM [AgentDevice] WHERE DeviceFullName = 'STARTTESTS.NEWDEVICE'")));
            }
            finally
            {
                Default.vEntity_Key = entity;
                LoadTests.Exec("EvveRoMetadata", "DELETE FROM [AgentDevice] WHERE DeviceFullName = 'STARTTESTS.NEWDEVICE'");
            }
        }
    }
}
