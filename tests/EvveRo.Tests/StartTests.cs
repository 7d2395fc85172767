// Starting a job: `EvveRo.exe -e 1 -j 1`, as a shortcut or the agent starts it: Default.Main reads the
// saved metadata connection, SetCommandLineService the switches, and RefreshControl.SRVCommand opens the entity (the
// user in the entity, its data warehouse, its metadata) and runs the job.
using System;
using System.Reflection;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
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

        // The metadata upgrade (DSMetaData.BuildFunctionalEtlMetada, run as Maintenance_Interface runs it before a new
        // entity) on a database an earlier upgrade left with dbo.Script.Timeout but without a column a later step adds:
        // the step adds it, and the metadata already there stays as it was; a second run changes nothing.
        [Fact]
        public void Upgrade_AddsALaterStepsColumnAndKeepsTheMetadata()
        {
            StandIn.Connect();
            const string column = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'Script' AND COLUMN_NAME = N'PyRequirements'";
            const string metadata = @"SELECT CONCAT((SELECT COUNT(*) FROM [Entity]), '/', (SELECT COUNT(*) FROM [User]), '/', (SELECT COUNT(*) FROM [DataSource]),
                '/', (SELECT COUNT(*) FROM [Statement]), '/', (SELECT COUNT(*) FROM [StatementColumn]), '/', (SELECT COUNT(*) FROM [Job]),
                '/', (SELECT COUNT(*) FROM [PublicKey]), '/', (SELECT COUNT(*) FROM [Email]), '/', (SELECT COUNT(*) FROM [User] WHERE IsDesktopUser = 1))";
            LoadTests.Exec("EvveRoMetadata", "ALTER TABLE [Script] DROP COLUMN [PyRequirements]");
            try
            {
                string before = (string)CommandLine.Scalar(metadata);
                long version = long.Parse(Default.gAppCnstETLVersion.Replace(".", "").Replace("v", ""));
                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.BuildFunctionalEtlMetada(version, 0);
                Assert.Equal(1, Convert.ToInt32(CommandLine.Scalar(column)));
                Assert.Equal(before, (string)CommandLine.Scalar(metadata));

                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.BuildFunctionalEtlMetada(version, 0);
                Assert.Equal(before, (string)CommandLine.Scalar(metadata));
            }
            finally
            {
                if (Convert.ToInt32(CommandLine.Scalar(column)) == 0)
                    LoadTests.Exec("EvveRoMetadata", "ALTER TABLE [Script] ADD [PyRequirements] [varchar](max) NULL");
            }
        }

        // A first start of a run (StartInstance, as the main window's Connect calls it) before any process run, the
        // previous run identifier still the start-up stamp: the run takes a new identifier, and its log lines carry it.
        [Fact]
        public void Connect_StartsTheRunUnderANewIdentifier()
        {
            StandIn.Connect();
            var saved = (DSInstanceControl.RunIDInstance_Old, DSInstanceControl.RunIDInstance_Force, DSInstanceControl.DSProcessRunID, DSInstanceControl.DSProcessRunID_Force);
            string stamp = DateTime.Now.ToString("yyMMddHHmmssfffffff");
            try
            {
                (DSInstanceControl.RunIDInstance_Old, DSInstanceControl.RunIDInstance_Force, DSInstanceControl.DSProcessRunID, DSInstanceControl.DSProcessRunID_Force) = (stamp, "", 0, 0);
                DSInstanceControl.StartInstance();
                Default.DSUtilLog("StartTests: the run of Connect");
                Assert.NotEqual(stamp, (string)CommandLine.Scalar($@"SELECT MAX(TRIM(RefreshRunID)) FROM [zLog_ETL]
                    WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID} AND [Desc] = 'StartTests: the run of Connect'"));
            }
            finally
            {
                (DSInstanceControl.RunIDInstance_Old, DSInstanceControl.RunIDInstance_Force, DSInstanceControl.DSProcessRunID, DSInstanceControl.DSProcessRunID_Force) = saved;
            }
        }

        // An instance started with an alias for its window (as an upgrade starts "-uc" with one), the child ending without
        // a window: the start returns.
        [Fact]
        public void StartInstance_WithAnAlias_ReturnsWhenTheChildEndsWithoutAWindow()
        {
            StandIn.Connect();
            var start = System.Threading.Tasks.Task.Run(() => DSWinOperatingSystem.StartDsInstance("-uc", "/bin/true", "EvveRo"));
            Assert.True(start.Wait(60000), "the start still waits for a window of a child that has ended");
        }

        // A line the program writes to its local log file (DSUL_Write) after its metadata connection failed: it is in the file.
        [Fact]
        public void Log_KeepsTheLocalLineWhenTheMetadataConnectionFailed()
        {
            StandIn.Connect();
            var saved = (ds.tools.lib.DSLog.bForceWriteLocalFile, EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure, Default.FileNmAttLOG);
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "StartTestsLog.txt");
            System.IO.File.Delete(file);
            try
            {
                ds.tools.lib.DSLog.bForceWriteLocalFile = true;
                EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                Default.FileNmAttLOG = file;
                Default.DSUtilLogRun("StartTests: a local line", "_", "EvveRo", 1, false, false, true, false);
                Assert.True(System.IO.File.Exists(Default.FileNmAttLOG) && System.IO.File.ReadAllText(Default.FileNmAttLOG).Contains("StartTests: a local line"));
            }
            finally
            {
                (ds.tools.lib.DSLog.bForceWriteLocalFile, EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure, Default.FileNmAttLOG) = saved;
            }
        }

        // A metadata command of several batches (;GO;) whose middle batch fails, as a caller of
        // MetaDataSystem.ExecuteNonQuery sends it: the call reports the failure, though the batches around it commit.
        [Fact]
        public void Metadata_ReportsAFailedBatchAmongSeveral()
        {
            StandIn.Connect();
            try
            {
                Assert.False((bool)Metadata("ExecuteNonQuery", "INSERT INTO [Tag] ([TagID], [TagDesc]) VALUES (N'ST1', N'StartTests');GO;" +
                    "INSERT INTO [Tag] ([TagID], [TagDesc]) VALUES (N'ST1', N'StartTests');GO;UPDATE [Tag] SET [TagDesc] = N'StartTests 2' WHERE [TagID] = N'ST1';GO;", 0, true, true, null, false));
                Assert.Equal("StartTests 2", (string)CommandLine.Scalar("SELECT [TagDesc] FROM [Tag] WHERE [TagID] = N'ST1'"));
            }
            finally
            {
                LoadTests.Exec("EvveRoMetadata", "DELETE FROM [Tag] WHERE [TagID] = N'ST1'");
            }
        }

        // A metadata query that fails on both attempts (a table the metadata does not hold), as callers of
        // MetaDataSystem.ExecuteScalar, ExecuteScalar_String and ExecuteScalar_Obj send one: each call leaves the
        // error in ExceptionMessage, so its caller can tell the failure from a real 0, "" or value.
        [Fact]
        public void Metadata_ReportsAFailedQuery()
        {
            StandIn.Connect();
            const string query = "SELECT COUNT(*) FROM [StartTestsNoSuchTable]";
            Assert.Equal(0, (int)Metadata("ExecuteScalar", query, null));
            Assert.NotEqual("", MetaDataSystem.ExceptionMessage);
            Assert.Equal("", (string)Metadata("ExecuteScalar_String", query, true, null));
            Assert.NotEqual("", MetaDataSystem.ExceptionMessage);
            Assert.Null(Metadata("ExecuteScalar_Obj", query, 0, null));
            Assert.NotEqual("", MetaDataSystem.ExceptionMessage);
        }

        static object Metadata(string method, params object[] args) => typeof(MetaDataSystem).GetMethod(method).Invoke(null, args);
    }
}
