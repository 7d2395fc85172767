// The command-line switches (parsed by Default.SetCommandLineService, joined in Default.Main and
// RefreshControl.SRVCommand): each ends through Default.ETLExit (Environment.Exit), so EvveRo.exe runs as a child
// process, as the agent or a user's shortcut starts it. The child reads its metadata connection from the saved,
// encrypted config, which the fixture saves through the Metadata Server dialog's Advanced > Save in this process.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.GALVAZA.Mains;
using EvveRo.GALVAZA.Settings;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>EvveRo.exe started with switches, from the program's build folder, on the display of the test run.</summary>
    public static class CommandLine
    {
        static bool entityOpened;

        /// <summary>
        /// What a user holds before a command-line run: the entity opened once in the program (this device made
        /// the master) and the metadata server saved by Metadata Server > Advanced > Save, again before each run,
        /// since any run of the program saves its parameters over the same file.
        /// </summary>
        public static void Save()
        {
            if (!entityOpened) StandIn.OpenEntity();
            entityOpened = true;
            using (var f = new DSAdvancedMetadata())
            {
                f.Show();
                Application.DoEvents();
                f.Controls.Find("tServerName", true)[0].Text = "127.0.0.1," + StandIn.Port;
                f.Controls.Find("tDBName", true)[0].Text = "EvveRoMetadata";
                f.Controls.Find("tLogin", true)[0].Text = "sa";
                f.Controls.Find("tPassword", true)[0].Text = "standin";
                ((Button)f.Controls.Find("bSave", true)[0]).PerformClick();
                Assert.Equal(DialogResult.OK, f.DialogResult);
            }
        }

        static string Folder
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "src", "EvveRo.csproj"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "src", "bin", "Debug", "net48");
            }
        }

        /// <summary>Starts `mono EvveRo.exe args`; its output is kept in the returned builder.</summary>
        public static Process Start(string args, StringBuilder output)
        {
            Save();
            var start = new ProcessStartInfo("mono", "EvveRo.exe " + args)
            {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var p = Process.Start(start);
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Runs `mono EvveRo.exe args` to its end (at most two minutes) and gives its exit code.</summary>
        public static int Run(string args)
        {
            var output = new StringBuilder();
            using (var p = Start(args, output))
            {
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    Assert.True(false, "EvveRo.exe " + args + " still ran after two minutes\n" + output);
                }
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public static object Scalar(string sql, string database = "EvveRoMetadata")
        {
            using (var c = new System.Data.SqlClient.SqlConnection(StandIn.Connection(database)))
            using (var cmd = new System.Data.SqlClient.SqlCommand(sql, c))
            {
                c.Open();
                return cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// One test a switch. The source table, its statement and job are LoadTests' (a source table a user holds, the
    /// rows the forms write); requests are written by the handlers that write them, then run as the agent runs them.
    /// </summary>
    [DialogGuard]
    public class CommandLineTests : IDisposable
    {
        static int Stm => LoadTests.Stm;
        static string T(string table) => LoadTests.T(table);

        public void Dispose() => new LoadTests().Dispose();

        static int Source() => Convert.ToInt32(CommandLine.Scalar($"SELECT DataSource_Key FROM [DataSource] WHERE Entity_Key = 1 AND [Name] = N'LoadPgSrc{LoadTests.Job}'"));

        static void Table(string table)
        {
            LoadTests.PgSource(table, "(1, 'one', 10), (2, 'two', 20)");
            LoadTests.Model(table, 1);
        }

        /// <summary>The agent's part: the request row a handler wrote, run as EvveRo.exe with its command.</summary>
        internal static void RunRequest(string command)
        {
            string line = (string)CommandLine.Scalar($@"SELECT TOP 1 TRIM([RequestCommand]) FROM [DealingProtocol]
                WHERE [RequestCommand] LIKE N'%{command}%' ORDER BY DealingProtocol_Key DESC");
            Assert.NotNull(line);
            Assert.Equal(0, CommandLine.Run(line));
        }

        // -ls <statement>: the statement's table, loaded without a job.
        [Fact]
        public void Ls_LoadsTheStatementsTable()
        {
            Table(T("cl_ls"));
            Assert.Equal(0, CommandLine.Run($"-e 1 -ls {Stm}"));
            Assert.Equal("1:one:10,2:two:20", LoadTests.Rows(T("cl_ls")));
            // Its row ends at Step 10, which Load Now's monitor (-om) reads as the run's end.
            Assert.Equal(10, Convert.ToInt32(CommandLine.Scalar($"SELECT MIN(COALESCE([Step], 0)) FROM [zLog_ObjectStats] WHERE ProcessRunID = (SELECT MAX(ProcessRunID) FROM [zLog_ObjectStats] WHERE ObjectName LIKE N'%{T("cl_ls")}%')")));
        }

        // -ld <source>: the tables of the source.
        [Fact]
        public void Ld_LoadsTheSourcesTables()
        {
            Table(T("cl_ld"));
            Assert.Equal(0, CommandLine.Run($"-e 1 -ld {Source()}"));
            Assert.Equal("1:one:10,2:two:20", LoadTests.Rows(T("cl_ld")));
        }

        // -rd <source>: the Connect of a source's dialog asks the agent to read its tables and columns.
        [Fact]
        public void Rd_FillsTheSourcesMetadataDictionary()
        {
            Table(T("cl_rd"));
            StandIn.OpenEntity();
            int ds = Source();
            DSDatasource.Connect(ds);
            RunRequest($"-rd {ds}");
            Assert.Contains(T("cl_rd"), (string)CommandLine.Scalar($"SELECT COALESCE(MetadataDictionary, '') FROM [DataSource] WHERE DataSource_Key = {ds}"));
        }

        // -rd 1 from a shortcut (no request row of its own): the warehouse's dictionary is written to its own refresh
        // requests only; a pending refresh request of source 10 keeps its empty return.
        [Fact]
        public void Rd_OfTheWarehouse_LeavesTheRequestOfSource10Alone()
        {
            CommandLine.Scalar("IF OBJECT_ID('dbo.ClRdWarehouse') IS NULL EXEC('CREATE TABLE dbo.ClRdWarehouse (Id int)'); SELECT 1", "EvveRoDW");   // a table in the warehouse
            StandIn.OpenEntity();
            long run = DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = DSInstanceControl.CreateInstance(true);
            // source 10's refresh request, as DSDatasource.RefreshDataSourceFull writes it
            long other = DSSocket.StartProtocol(run, true, 1, (int)Add_Activity_Code.Monitor, (int)Add_Activity_Code.AddRefreshDataSourceLista, 0,
                (int)GenericStatus.Waiting, 10, DSUtil.MasterDevicePK, "", "-rd 10", "-e 1");
            Assert.True(other > 0);
            Assert.Equal(0, CommandLine.Run("-e 1 -rd 1"));
            Assert.Contains("ClRdWarehouse", (string)CommandLine.Scalar("SELECT COALESCE(MAX(MetadataDictionary), '') FROM [DataWarehouseDictionary] WHERE Entity_Key = 1"));
            Assert.Equal("", (string)CommandLine.Scalar($"SELECT COALESCE([Return], '') FROM [DealingProtocol] WHERE DealingProtocol_Key = {other}"));
        }
        // -ps <statement> -i <run>: the preview service that the main window's Preview (RemotePreview) asks the agent for
        // writes the statement's rows into the request row, and the preview window of the run (-pm <run>) shows them.
        [Fact]
        public void Ps_WritesThePreviewRowsThePreviewWindowShows()
        {
            Table(T("cl_ps"));
            StandIn.OpenEntity();
            long run = DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = DSInstanceControl.CreateInstance(true);
            DSSocket.StartProtocol(run, false, 1, 2, 5, 0, DSMain.IconCode_DSDW, Stm, DSUtil.MasterDevicePK, "", $" -ps {Stm} -i {run}", "-e 1", T("cl_ps"));
            RunRequest($"-ps {Stm} -i {run}");
            Assert.Contains("two", (string)CommandLine.Scalar($"SELECT COALESCE(MAX([Return]), '') FROM [DealingProtocol] WHERE ProcessRunID = {run}"));

            using (var f = new DSPreview())
            {
                f.Show();
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                var grid = (DataGridView)f.Controls.Find("PreviewShow", true)[0];
                Assert.Equal("two", grid.Rows[1].Cells["name"].Value?.ToString());
            }
        }

        // -om <run>: the monitor of a run opens its entity and shows the run's objects in its window (Remote Execution
        // Monitoring) while a step of the run is pending; after a successful run it closes itself. A failed run keeps it
        // on "This process failed to execute" (a message shown for 80 seconds).
        [Fact]
        public void Om_ShowsTheRunsSuccessAndCloses()
        {
            Table(T("cl_om"));
            Assert.Equal(0, CommandLine.Run($"-e 1 -j {LoadTests.Job}"));
            long run = Convert.ToInt64(CommandLine.Scalar($"SELECT MAX(ProcessRunID) FROM [zLog_ObjectStats] WHERE Entity_Key = 1 AND ObjectName LIKE N'%{T("cl_om")}%'"));
            int last = Convert.ToInt32(CommandLine.Scalar("SELECT COALESCE(MAX(zLog_ETL_Key), 0) FROM [zLog_ETL]"));

            var output = new StringBuilder();
            using (var p = CommandLine.Start($"-e 1 -om {run}", output))
            {
                bool closed = p.WaitForExit(60000);
                if (!closed) p.Kill();
                Assert.True(closed, "the monitor of a successful run was still open after a minute\n" + output);
            }
            // What the monitor read as the run's result: every object finished (Step 10), none failed (Status -1).
            Assert.Equal(0, Convert.ToInt32(CommandLine.Scalar($"SELECT COUNT(*) FROM [zLog_ObjectStats] WHERE ProcessRunID = {run} AND ([Status] = -1 OR COALESCE([Step], 0) < 10)")));
            Assert.Equal("", CommandLine.Scalar($"SELECT COALESCE(STRING_AGG([Desc], ' | '), '') FROM [zLog_ETL] WHERE zLog_ETL_Key > {last} AND ProcessRunID = {run} AND [Desc] LIKE '%ERROR%'"));
        }

        // The monitor of a running load closed with Yes ("complete the execution of this task"): the load, run as the agent
        // runs it, stops; its stats row ends aborted (Status -1), its log says so, the kill requests name the entity and
        // no _Temp table of the load is left in the warehouse. Two million source rows keep a slow first run still copying
        // when the Yes comes.
        [Fact]
        public void Om_YesOnARunningLoadAbortsIt()
        {
            string table = T("cl_cancel");
            LoadTests.PgSource(table, $"(1, 'one', 10); INSERT INTO {table} SELECT g, 'row ' || g, g FROM generate_series(2, 2000000) g");
            LoadTests.Model(table, 1);
            StandIn.OpenEntity();
            long run = DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = DSInstanceControl.CreateInstance(true);
            // Load Now's StartProgressMonitor: the monitor's request row (its window is this test's), then the load as the agent runs it.
            new EvveRo.RENBELIX.DatabaseObjects.Model.WebCommunication().CreateAndStoreWorkToken(DSInstanceControl.RunIDInstance_Old, run, DSUtil.MasterDevicePK, table, "", 20);
            var output = new StringBuilder();
            using (var p = CommandLine.Start($"-e 1 -i {run} -ls {Stm}", output))
            {
                for (int i = 0; i < 1200 && !p.HasExited && Convert.ToInt64(CommandLine.Scalar($"SELECT COALESCE(MAX([RecCount]), 0) FROM [zLog_ObjectStats] WHERE ProcessRunID = {run} AND ObjectType = 1")) == 0; i++)
                    System.Threading.Thread.Sleep(100);
                Assert.False(p.HasExited, "the load ended before it was cancelled\n" + output);
                using (var f = new DSMonitor())   // its window closed by the user: FormClosing, "Confirm" answered Yes
                    JobTests.Answering(() => typeof(DSMonitor).GetMethod("DSRunning_FormClosing", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(f, new object[] { f, new FormClosingEventArgs(CloseReason.UserClosing, false) }));
                bool ended = p.WaitForExit(60000);
                if (!ended) p.Kill();
                Assert.True(ended, "the load still ran a minute after the monitor's Yes\n" + output);
            }
            try
            {
                Assert.Equal(-1, Convert.ToInt32(CommandLine.Scalar($"SELECT [Status] FROM [zLog_ObjectStats] WHERE ProcessRunID = {run} AND ObjectType = 1")));
                Assert.NotEqual(0, Convert.ToInt32(CommandLine.Scalar($"SELECT COUNT(*) FROM [zLog_ETL] WHERE ProcessRunID = {run} AND [Desc] = 'Operation Aborted By User (Socket)!'")));
                Assert.Equal($"-e 1 -k {run} -mkz 103", CommandLine.Scalar($"SELECT MIN(TRIM([RequestCommand])) FROM [AgentProtocol] WHERE ProcessRunID = {run} AND [Comment] LIKE 'Process hunter%'"));
                Assert.Null(CommandLine.Scalar($"SELECT OBJECT_ID(N'dbo.{table}_Temp', 'U')", "EvveRoDW") as int?);
            }
            finally { CommandLine.Scalar($"DELETE FROM [AgentProtocol] WHERE ProcessRunID = {run}; SELECT 0"); }
        }

        // -vs <statement>: the structural inspection makes the statement's table in the warehouse without its rows.
        [Fact]
        public void Vs_MakesTheTableWithoutRows()
        {
            Table(T("cl_vs"));
            Assert.Equal(0, CommandLine.Run($"-e 1 -vs {Stm}"));
            Assert.Equal(3, Convert.ToInt32(CommandLine.Scalar($"SELECT COUNT(*) FROM sys.columns WHERE object_id = OBJECT_ID(N'dbo.{T("cl_vs")}')", "EvveRoDW")));
            Assert.Equal("", LoadTests.Rows(T("cl_vs")));
        }

        // -ue: the self-upgrade copies the program to 'ETL+ upgrade.exe' beside it and starts the copy by its full path
        // (-ue -ex EvveRo), which tries the download of the [PublicKey] address; offline it fails there, with that address in the log.
        [Fact]
        public void Ue_TriesTheDownloadOfThePublicKeyAddress()
        {
            string url = (string)CommandLine.Scalar("SELECT [URL] FROM [PublicKey] WHERE [Alias] = 'pelvotoretlplus'");
            int last = Convert.ToInt32(CommandLine.Scalar("SELECT COALESCE(MAX(zLog_ETL_Key), 0) FROM [zLog_ETL]"));
            CommandLine.Run("-ue");
            string log = "";
            for (int i = 0; i < 60 && !log.Contains(url); i++, System.Threading.Thread.Sleep(1000))
                log = (string)CommandLine.Scalar($"SELECT COALESCE(STRING_AGG([Desc], ' | '), '') FROM [zLog_ETL] WHERE zLog_ETL_Key > {last}");
            Assert.Contains(url, log);
        }

        // -dri <run>: a statement the program sends to the warehouse through the agent (ExecuteRemoteNonQuery).
        [Fact]
        public void Dri_RunsTheRemoteStatement()
        {
            string table = T("cl_dri");
            LoadTests.Exec("EvveRoDW", $"IF OBJECT_ID(N'dbo.{table}', 'U') IS NOT NULL DROP TABLE dbo.{table};");
            StandIn.OpenEntity();
            // Called by its public name: its SqlParameter[] argument's assembly is the program's, not referenced here.
            typeof(DataWarehouse).GetMethod("ExecuteRemoteNonQuery").Invoke(null, new object[] { $"CREATE TABLE dbo.{table} (id int NULL)", 0, true, true, true, false, null });
            RunRequest("-dri ");
            try
            {
                Assert.NotNull(CommandLine.Scalar($"SELECT OBJECT_ID(N'dbo.{table}', 'U')", "EvveRoDW") as int?);
            }
            finally { LoadTests.Exec("EvveRoDW", $"IF OBJECT_ID(N'dbo.{table}', 'U') IS NOT NULL DROP TABLE dbo.{table};"); }
        }

        // -drs <run>: a scalar the program asks of the warehouse through the agent (ExecuteRemoteScalar), which waits for it.
        [Fact]
        public void Drs_ReturnsTheRemoteScalar()
        {
            StandIn.OpenEntity();
            int last = Convert.ToInt32(CommandLine.Scalar("SELECT COALESCE(MAX(DealingProtocol_Key), 0) FROM [DealingProtocol]"));
            var asked = Task.Run(() => "SELECT 41 + 1".ExecuteRemoteScalar());
            for (int i = 0; i < 100 && Convert.ToInt32(CommandLine.Scalar($"SELECT COUNT(*) FROM [DealingProtocol] WHERE DealingProtocol_Key > {last} AND [RequestCommand] LIKE N'%-drs %'")) == 0; i++)
                System.Threading.Thread.Sleep(100);
            RunRequest("-drs ");
            Assert.True(asked.Wait(120000), "ExecuteRemoteScalar still waits");
            Assert.Equal(42, asked.Result);
        }

        // -ei <entity key> of a user the entity is not assigned to (ValidUserInEntity, as SRVCommand asks it): no access.
        [Fact]
        public void Ei_RefusesAnEntityNotAssignedToTheUser()
        {
            StandIn.Connect();
            LoadTests.Exec("EvveRoMetadata", @"IF NOT EXISTS (SELECT 1 FROM [User] WHERE UserName = 'commandlinetests.clerk')
                INSERT INTO [User] (UserName, UserToken, UserType, Enabled, Entity_Default, DataWarehouse_Key, IsDesktopUser)
                    VALUES ('commandlinetests.clerk', 'commandlinetests-token', 1, 1, 1, 1, 1);");
            var saved = (DSSecurity.User_UserName, Default.vUser_Key, Default.DSADMMODE);
            try
            {
                DSSecurity.User_UserName = "commandlinetests.clerk";
                Default.vUser_Key = "";
                Default.DSADMMODE = false;
                string key = "1", id = "";
                Assert.False(Default.ValidUserInEntity(DSSecurity.User_UserName, ref key, ref id));
            }
            finally
            {
                (DSSecurity.User_UserName, Default.vUser_Key, Default.DSADMMODE) = saved;
                string key = "1", id = "";
                Default.ValidUserInEntity(DSSecurity.User_UserName, ref key, ref id);
            }
        }

        // -tk <PID>: the talk request a run sends the agent of a remote device (SocketTalkProcessIsOn's AddProtocol,
        // behaviour 1): the agent's request row is saved.
        [Fact]
        public void Tk_TheTalkRequestReachesTheAgent()
        {
            StandIn.OpenEntity();
            string command = $"-e {Default.vEntity_EntityID} -tk 7000001";
            try
            {
                DSSocket.AddProtocol(1, 14, DSReturnCode.WAIT, 0, 0, DSUtil.MasterDevicePK, DSUtil.DSWSFullName(DSUtil.MasterDevicePK), "talk7000001", "% 7000001%", command);
                Assert.Equal(1, Convert.ToInt32(CommandLine.Scalar($"SELECT COUNT(*) FROM [AgentProtocol] WHERE TRIM([RequestCommand]) = N'{command}'")));
            }
            finally { CommandLine.Scalar("DELETE FROM [AgentProtocol] WHERE [RequestCommand] LIKE N'% -tk 7000001'; DELETE FROM [DealingProtocol] WHERE [RequestCommand] LIKE N'% -tk 7000001'; SELECT 0"); }
        }

        // The talk request's key, which SocketTalkProcessIsOn waits on: the key of the protocol row it saved.
        [Fact]
        public void Tk_TheTalkRequestGivesItsProtocolKey()
        {
            StandIn.OpenEntity();
            string command = $"-e {Default.vEntity_EntityID} -tk 7000002";
            try
            {
                long key = DSSocket.AddProtocol(1, 14, DSReturnCode.WAIT, 0, 0, DSUtil.MasterDevicePK, DSUtil.DSWSFullName(DSUtil.MasterDevicePK), "talk7000002", "% 7000002%", command);
                Assert.Equal(Convert.ToInt64(CommandLine.Scalar($"SELECT COALESCE(MAX(DealingProtocol_Key), 0) FROM [DealingProtocol] WHERE TRIM([RequestCommand]) = N'{command}'")), key);
                Assert.True(key > 0);
            }
            finally { CommandLine.Scalar("DELETE FROM [AgentProtocol] WHERE [RequestCommand] LIKE N'% -tk 7000002'; DELETE FROM [DealingProtocol] WHERE [RequestCommand] LIKE N'% -tk 7000002'; SELECT 0"); }
        }
    }
}
