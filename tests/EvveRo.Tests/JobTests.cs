// The job manager (DSJobs), its steps, scheduling, shortcuts, agents and
// the ETL log, each driven through the handler its button, menu or switch calls.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using Xunit;

namespace EvveRo.Tests
{
    [DialogGuard]
    public class JobTests
    {
        static bool opened;

        /// <summary>Entity 1 opened once; this machine registered as its agent device, as DSJobs' Load does.</summary>
        static void Open()
        {
            if (!opened)
            {
                StandIn.Connect();
                Default.vUser_Key = "1";   // the login sets the user before the entity opens
                StandIn.OpenEntity();
                opened = true;
            }
            StandIn.Connect();
            Default.vUser_Key = "1";   // the seeded admin, as the login (Default.Maintenance.cs) sets it
            Default.ArgUICode = "";
            DataWarehouse.ThisDeviceWork();
            Default.GetAgentDevice();
            Assert.False(DSUtil.NoMasterSelected);
            // Jobs left by earlier runs of these tests.
            Sql(@"DELETE FROM [JobStep] WHERE Entity_Key = 1 AND Job_Key IN (SELECT Job_Key FROM [Job] WHERE Entity_Key = 1 AND Name_Job LIKE 'JT %');
                  DELETE FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key IN (SELECT Job_Key FROM [Job] WHERE Entity_Key = 1 AND Name_Job LIKE 'JT %');
                  DELETE FROM [Job] WHERE Entity_Key = 1 AND Name_Job LIKE 'JT %';
                  DELETE FROM [JobStep] WHERE Entity_Key = 1 AND Script_Key IN (SELECT Script_Key FROM [Script] WHERE Entity_Key = 1 AND ScriptName LIKE 'JT %');
                  DELETE FROM [Script] WHERE Entity_Key = 1 AND ScriptName LIKE 'JT %';");
        }

        static object Call(object o, string name, params object[] a) =>
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, a);

        static T Ctl<T>(object f, string name) =>
            (T)f.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(f);

        /// <summary>The program's SQL client (Microsoft.Data.SqlClient, beside EvveRo.exe) on the metadata DB.</summary>
        static DbConnection Metadata()
        {
            var c = (DbConnection)Activator.CreateInstance(Type.GetType("Microsoft.Data.SqlClient.SqlConnection, Microsoft.Data.SqlClient", true), StandIn.Connection("EvveRoMetadata"));
            c.Open();
            return c;
        }

        static DataTable Rows(string sql)
        {
            var t = new DataTable();
            using (var c = Metadata())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var r = cmd.ExecuteReader()) t.Load(r);
            }
            return t;
        }

        static void Sql(string sql)
        {
            using (var c = Metadata())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The job manager as DSMain.InstatiateJobForm opens it (shown, its Load run).</summary>
        static DSJobs OpenJobs()
        {
            var f = new DSJobs();
            f.Show();
            Application.DoEvents();
            return f;
        }

        static DataGridView Grid(DSJobs f) => Ctl<DataGridView>(f, "BatchList");

        static void Select(DSJobs f, int row)
        {
            Grid(f).CurrentCell = Grid(f)["Batch_Name", row];
            Call(f, "BatchList_changer", f, EventArgs.Empty);
        }

        /// <summary>"Add job", its name typed into the grid, then "Save": returns the new job's key.</summary>
        static int AddJob(DSJobs f, string name)
        {
            Call(f, "bAdd1_Click", f, EventArgs.Empty);
            var grid = Grid(f);
            int row = grid.CurrentCell.RowIndex;
            grid.EndEdit();
            grid.Rows[row].Cells["Batch_Name"].Value = name;
            Call(f, "BatchList_CellEndEdit", f, new DataGridViewCellEventArgs(grid.Columns["Batch_Name"].Index, row));
            Call(f, "Save_Job", f, EventArgs.Empty);
            int i = Default.vRefreshSchedule_Name_RefreshSch.Cast<object>().Select(o => o.ToString().Trim()).ToList().IndexOf(name);
            Assert.True(i >= 0, "job not in the list after Save");
            return int.Parse(Default.vRefreshSchedule_Job_Key[i].ToString());
        }

        /// <summary>
        /// Runs a handler that opens a modal window (a message box, the log viewer): a timer inside its
        /// message loop shows each modal form to look, then answers Yes/OK or closes it.
        /// </summary>
        internal static void Answering(Action act, Action<Form> look = null)
        {
            // DialogGuard's own timer waits meanwhile, so this one sees the window first.
            var guard = (Timer)typeof(DialogGuardAttribute).GetField("timer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            guard?.Stop();
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(o => o.Modal).ToList())
                {
                    look?.Invoke(open);
                    var yes = open.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Yes" || b.Text == "OK");
                    if (yes != null) yes.PerformClick(); else open.Close();
                }
            };
            t.Start();
            try { act(); }
            finally { t.Dispose(); guard?.Start(); }
        }

        static int RowOf(int jobKey) =>
            Default.vRefreshSchedule_Job_Key.Cast<object>().Select(o => int.Parse(o.ToString())).ToList().IndexOf(jobKey);

        [Fact]
        public void OpenJobManager_ListsTheEntityJobs()
        {
            Open();
            Sql(@"INSERT INTO [Job] ([Entity_Key], [Job_Key], [Name_Job], [Enabled], [LoadType], [EntityID], [JobType], [Frequency_Type], [Frequency_BgDate], [Frequency_BgTime],
                    [Frequency_Interval], [Frequency_Repeat_Every], [Frequency_Monthly_Day], [Frequency_Weekly], [Frequency_Monthly], [Frequency_Daily], [Frequency_Recur_Every],
                    [Frequency_Duration], [Frequency_Stop_Running], [AllTables], [Status])
                  VALUES (1, 9051, N'JT listed', 1, 0, N'1', N'F', N'R', N'2026-01-01', N'03:30:00', N'D', N'1', N'DFI-Sun', N'0000000', N'000000000000',
                    N'0000000000000000000000000000000', 0, 0, 0, 1, 0)");
            using (var f = OpenJobs())
            {
                var names = Grid(f).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Batch_Name"].Value?.ToString().Trim()).ToList();
                Assert.Contains("JT listed", names);
                Assert.Equal(Default.vRefreshSchedule_Job_Key.Count, names.Count);
            }
        }

        [Fact]
        public void AddRenameDeleteJob_WritesTheJobRow()
        {
            Open();
            using (var f = OpenJobs())
            {
                int key = AddJob(f, "JT added");
                Assert.Equal("JT added", Rows($"SELECT Name_Job FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}").Rows[0][0].ToString().Trim());

                // Rename: the name cell edited, then saved.
                Select(f, RowOf(key));
                Call(f, "b_Rename_Click", f, EventArgs.Empty);
                if (Grid(f).EditingControl != null) Grid(f).EditingControl.Text = "JT renamed";
                else Grid(f).CurrentCell.Value = "JT renamed";
                Grid(f).EndEdit();
                Call(f, "Save_Job", f, EventArgs.Empty);
                Assert.Equal("JT renamed", Rows($"SELECT Name_Job FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}").Rows[0][0].ToString().Trim());

                // Delete ("Confirm Deletion?" answered Yes), then Save.
                Select(f, RowOf(key));
                Answering(() => Call(f, "bdelete", f, EventArgs.Empty));
                Call(f, "Save_Job", f, EventArgs.Empty);
                Assert.Null(Scalar($"SELECT Name_Job FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
            }
        }
    
        static string Scalar(string sql) => Rows(sql).Rows.Count == 0 ? null : Rows(sql).Rows[0][0].ToString().Trim();

        /// <summary>A step of the kind the menu item opens, its fields typed, then "Save" (bAddConfirm) and the job saved.</summary>
        static void AddStep(DSJobs f, string menuHandler, string name, string project)
        {
            Call(f, menuHandler, f, EventArgs.Empty);
            Assert.True(Ctl<Panel>(f, "pAddItens").Enabled, "the step panel opened disabled");
            Ctl<TextBox>(f, "tTableauDS").Text = name;
            Ctl<TextBox>(f, "tProject_Name").Text = project;
            Call(f, "bAddConfirm_Click", f, EventArgs.Empty);
            Call(f, "Save_Job", f, EventArgs.Empty);
        }

        /// <summary>
        /// Label, Tableau and Command Line steps added to job 1, which holds table steps (statements 2 and 4, whose rows'
        /// text ",1,2,NULL,1," and ",1,4,NULL,1," holds the two scripts' keys), kept after Save and reopening; then a
        /// Download-to-CSV step on a warehouse table, picked in the step's drop-down and saved with a job of its own (its
        /// tables unticked), which `EvveRo.exe -e 1 -j` runs.
        /// </summary>
        [Fact]
        public void AddSteps_WriteScriptAndJobStep()
        {
            Open();
            Default.SetPathDirectoryWork();   // as the start sets the work folder
            LoadTests.Exec("EvveRoDW", @"IF OBJECT_ID(N'dbo.JtCsv', 'U') IS NOT NULL DROP TABLE dbo.JtCsv;
                CREATE TABLE dbo.JtCsv (Id int NOT NULL, Name nvarchar(20) NULL); INSERT INTO dbo.JtCsv VALUES (1, N'one'), (2, N'two');");
            Sql(@"DELETE FROM [Statement] WHERE Entity_Key = 1 AND StatementID = 9070;
                  INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[DataSource_Key],[Enabled],[Status],[VersionSequential],[ObjectType],[TagIn],[SQLStatement])
                  VALUES (1, 9070, N'JtCsv', 1, 1, 0, 0, 1, 1, N'SELECT Id, Name FROM dbo.JtCsv')");
            foreach (int id in new[] { 2, 4 })
                Sql($@"IF NOT EXISTS (SELECT 1 FROM [Statement] WHERE Entity_Key = 1 AND StatementID = {id})
                  INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[DataSource_Key],[Enabled],[Status],[VersionSequential],[ObjectType],[TagIn],[SQLStatement])
                  VALUES (1, {id}, N'JT table {id}', 1, 1, 0, 0, 1, 1, N'SELECT Id, Name FROM dbo.JtCsv')");
            string csv = Default.PathDirectoryWork + @"DS_Downloads\dbo.JtCsv.csv";
            File.Delete(csv);
            try
            {
                DSMetaData.Load(false);   // the model read again, as after the table was added
                int csvJob;
                using (var f = OpenJobs())
                {
                    int key = 1;
                    foreach (var step in new[] { Tuple.Create("Label_Click", "JT label", DSObjectType.Label), Tuple.Create("Tableau_Click", "JT extract", DSObjectType.Tableau),
                                                 Tuple.Create("Command_Line_Click", "JT command", DSObjectType.CommandLine) })
                    {
                        Select(f, RowOf(key));
                        AddStep(f, step.Item1, step.Item2, "Sales");
                        var script = Rows($"SELECT Script_Key, [Type], SPParameters FROM [Script] WHERE Entity_Key = 1 AND ScriptName = '{step.Item2}'");
                        Assert.True(1 == script.Rows.Count, string.Join(" | ", DialogGuardAttribute.Shown));
                        Assert.Equal(((int)step.Item3).ToString(), script.Rows[0][1].ToString());
                        Assert.StartsWith(step.Item2 + ",Sales", script.Rows[0][2].ToString());
                        // Checked in the job it was added to.
                        Assert.Equal("1", Scalar($"SELECT [Enabled] FROM [JobStep] WHERE Entity_Key = 1 AND Job_Key = {key} AND [Type] = {(int)step.Item3} AND Script_Key = {script.Rows[0][0]}"));
                    }
                    Assert.Equal("2", Scalar("SELECT COUNT(*) FROM [JobStep] WHERE Entity_Key = 1 AND Job_Key = 1 AND [Type] = 1 AND Statement_ID IN (2, 4)"));

                    csvJob = AddJob(f, "JT csv");
                    Select(f, RowOf(csvJob));
                    Ctl<TreeView>(f, "CtrlTVRoot").Nodes[0].Checked = false;   // "All Data Warehouse Tables" unticked
                    Call(f, "ExportCSV_Click", f, EventArgs.Empty);
                    var tables = Ctl<ComboBox>(f, "cTablename");
                    tables.SelectedIndex = tables.Items.Cast<object>().ToList().FindIndex(o => o.ToString().EndsWith(" - JtCsv"));
                    Call(f, "bAddConfirm_Click", f, EventArgs.Empty);
                    Call(f, "Save_Job", f, EventArgs.Empty);
                    Select(f, RowOf(csvJob));
                    Call(f, "mEnabled_Click", f, EventArgs.Empty);
                }
                using (var f = OpenJobs())   // reopened: job 1 still lists every step
                {
                    Select(f, RowOf(1));
                    var steps = Ctl<TreeView>(f, "CtrlTVNodes").Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => n.Text).ToList();
                    foreach (string name in new[] { "JT label", "JT extract", "JT command", "JT table 2", "JT table 4" })
                        Assert.Contains(steps, n => n.Contains(name));
                }
                Assert.Equal(0, CommandLine.Run($"-e 1 -j {csvJob}"));
                Assert.Equal(new[] { "Id,Name", "1,one", "2,two" }, File.ReadAllLines(csv));
            }
            finally
            {
                Sql("DELETE FROM [Statement] WHERE Entity_Key = 1 AND (StatementID = 9070 OR Name_Statement LIKE 'JT table %'); DELETE FROM [JobStep] WHERE Entity_Key = 1 AND Job_Key = 1");
                DSMetaData.Load(false);
            }
        }

        [Fact]
        public void MoveStepToTop_SavesTheNewOrder()
        {
            Open();
            using (var f = OpenJobs())
            {
                int key = AddJob(f, "JT ordered");
                Select(f, RowOf(key));
                AddStep(f, "Label_Click", "JT first", "a");
                Select(f, RowOf(key));
                AddStep(f, "Label_Click", "JT second", "b");
                Select(f, RowOf(key));
                var tree = Ctl<TreeView>(f, "CtrlTVNodes");
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text.Contains("JT second"));
                Call(f, "bToTop_Click", f, EventArgs.Empty);
                Call(f, "Save_Job", f, EventArgs.Empty);
                var order = Rows($@"SELECT s.ScriptName FROM [JobStep] j INNER JOIN [Script] s ON s.Entity_Key = j.Entity_Key AND s.Script_Key = j.Script_Key AND s.[Type] = j.[Type]
                                    WHERE j.Entity_Key = 1 AND j.Job_Key = {key} AND s.ScriptName LIKE 'JT %' ORDER BY j.LineID").Rows.Cast<DataRow>().Select(r => r[0].ToString().Trim()).ToList();
                Assert.Equal(new[] { "JT second", "JT first" }, order);
            }
        }

        /// <summary>
        /// A weekly job set to start later today on a day that is not today's must not be due today:
        /// its next run is the first chosen weekday at the start time.
        /// </summary>
        [Fact]
        public void ScheduleWeeklyJob_NextRunIsTheChosenWeekday()
        {
            Open();
            using (var f = OpenJobs())
            {
                int key = AddJob(f, "JT weekly");
                Select(f, RowOf(key));
                Call(f, "mEnabled_Click", f, EventArgs.Empty);
                Call(f, "SetPropertiesJob");
                Ctl<ComboBox>(f, "Freq_occur").SelectedIndex = 1;      // weekly
                DateTime tomorrow = DateTime.Today.AddDays(1);
                string[] days = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
                Ctl<CheckBox>(f, days[((int)tomorrow.DayOfWeek + 6) % 7]).Checked = true;
                DateTime start = DateTime.Today.AddHours(23).AddMinutes(59);
                Ctl<DateTimePicker>(f, "dtpStart").Value = start.AddMinutes(Default.vEntity_TimeZone);
                Call(f, "Save_Job", f, EventArgs.Empty);

                Assert.Equal("W", Scalar($"SELECT Frequency_Interval FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
                var next = DateTime.Parse(Scalar($"SELECT NextRun_DT FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {key} AND RequestCode = 2"));
                Assert.Equal(tomorrow.AddHours(23).AddMinutes(59), next);
            }
        }

        /// <summary>A monthly job on tomorrow's day of the month, starting later today, is next due tomorrow.</summary>
        [Fact]
        public void ScheduleMonthlyJob_NextRunIsTheChosenDay()
        {
            Open();
            using (var f = OpenJobs())
            {
                int key = AddJob(f, "JT monthly");
                Select(f, RowOf(key));
                Call(f, "mEnabled_Click", f, EventArgs.Empty);
                Call(f, "SetPropertiesJob");
                Ctl<ComboBox>(f, "Freq_occur").SelectedIndex = 2;      // monthly
                DateTime tomorrow = DateTime.Today.AddDays(1);
                Ctl<CheckBox>(f, "D" + tomorrow.Day.ToString("00")).Checked = true;
                Ctl<DateTimePicker>(f, "dtpStart").Value = DateTime.Today.AddHours(23).AddMinutes(59).AddMinutes(Default.vEntity_TimeZone);
                Call(f, "Save_Job", f, EventArgs.Empty);

                Assert.Equal(new string('0', tomorrow.Day - 1) + "1" + new string('0', 31 - tomorrow.Day),
                    Scalar($"SELECT Frequency_Daily FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
                var next = DateTime.Parse(Scalar($"SELECT NextRun_DT FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {key} AND RequestCode = 2"));
                Assert.Equal(tomorrow.AddHours(23).AddMinutes(59), next);
            }
        }

        /// <summary>
        /// A monthly job on "the first Wednesday", then "the first Sunday": each weekday is saved, and shown again when the
        /// job is selected anew.
        /// </summary>
        [Fact]
        public void ScheduleMonthlyJob_KeepsTheChosenWeekday()
        {
            Open();
            int key;
            using (var f = OpenJobs())
            {
                key = AddJob(f, "JT weekday");
                Select(f, RowOf(key));
                Call(f, "SetPropertiesJob");
                Ctl<ComboBox>(f, "Freq_occur").SelectedIndex = 2;      // monthly
                Ctl<RadioButton>(f, "RMonthThe").Checked = true;
                Ctl<ComboBox>(f, "CWeek").SelectedIndex = 2;
                Assert.Equal("Wednesday", Ctl<ComboBox>(f, "CWeek").SelectedItem);
                Call(f, "Save_Job", f, EventArgs.Empty);
                Assert.Equal("TFI-Wed", Scalar($"SELECT Frequency_Monthly_Day FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
            }
            using (var f = OpenJobs())
            {
                Select(f, RowOf(key));
                Assert.Equal("Wednesday", Ctl<ComboBox>(f, "CWeek").SelectedItem);
                Ctl<ComboBox>(f, "CWeek").SelectedIndex = 6;
                Call(f, "Save_Job", f, EventArgs.Empty);
                Assert.Equal("TFI-Sun", Scalar($"SELECT Frequency_Monthly_Day FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
            }
        }

        /// <summary>
        /// The job list shows each job its own status: a job with two schedule rows of a run in progress does not lend
        /// its "RUN" or its tooltip slot to the job after it, and a schedule row left running without a stamp is concluded.
        /// </summary>
        [Fact]
        public void OpenJobManager_ShowsEachJobsOwnStatus()
        {
            Open();
            foreach (var job in new[] { "9081, N'JT running'", "9082, N'JT after'", "9083, N'JT stuck'" })
                Sql($@"INSERT INTO [Job] ([Entity_Key], [Job_Key], [Name_Job], [Enabled], [LoadType], [EntityID], [JobType], [Frequency_Type], [Frequency_BgDate], [Frequency_BgTime],
                    [Frequency_Interval], [Frequency_Repeat_Every], [Frequency_Monthly_Day], [Frequency_Weekly], [Frequency_Monthly], [Frequency_Daily], [Frequency_Recur_Every],
                    [Frequency_Duration], [Frequency_Stop_Running], [AllTables], [Status], [AgentDevice_Key])
                  VALUES (1, {job}, 1, 0, N'1', N'F', N'R', N'2026-01-01', N'03:30:00', N'D', N'1', N'DFI-Sun', N'0000000', N'000000000000',
                    N'0000000000000000000000000000000', 0, 0, 0, 1, 0, -1)");
            Sql(@"INSERT INTO [AgentProtocol] ([Entity_Key], [Job_Key], [RequestCode], [PID], [ReturnCode], [LastRefreshBg], [Status], [Enabled])
                  VALUES (1, 9081, 2, 4242, 1, getdate(), 0, 1), (1, 9081, 2, 4243, 1, getdate(), 0, 1), (1, 9083, 2, 4244, 1, NULL, 0, 1)");
            using (var f = OpenJobs())
            {
                var status = Ctl<System.Collections.ArrayList>(f, "vRefreshSchedule_StatusRunning");
                var tips = Ctl<System.Collections.Generic.Dictionary<int, string>>(f, "dicJobTooltip");
                Assert.Equal("RUN", status[RowOf(9081)]);
                Assert.NotEqual("RUN", status[RowOf(9082)]);
                Assert.StartsWith("Status: " + status[RowOf(9082)], tips[9082]);
                Assert.Equal("2", Scalar("SELECT ReturnCode FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = 9083"));
                Assert.NotEqual("RUN", status[RowOf(9083)]);
            }
        }

        /// <summary>
        /// A job saved without a name gets no row in the job list: the enabled job after it still opens green on its own row.
        /// </summary>
        [Fact]
        public void OpenJobManager_AfterAJobWithoutAName_ColoursTheJobsOwnRow()
        {
            Open();
            Sql("DELETE FROM [Job] WHERE Entity_Key = 1 AND Job_Key = 9091");
            foreach (var job in new[] { "9091, N'', 0", "9092, N'JT after unnamed', 1" })
                Sql($@"INSERT INTO [Job] ([Entity_Key], [Job_Key], [Name_Job], [Enabled], [LoadType], [EntityID], [JobType], [Frequency_Type], [Frequency_BgDate], [Frequency_BgTime],
                    [Frequency_Interval], [Frequency_Repeat_Every], [Frequency_Monthly_Day], [Frequency_Weekly], [Frequency_Monthly], [Frequency_Daily], [Frequency_Recur_Every],
                    [Frequency_Duration], [Frequency_Stop_Running], [AllTables], [Status])
                  VALUES (1, {job}, 0, N'1', N'F', N'R', N'2026-01-01', N'03:30:00', N'D', N'1', N'DFI-Sun', N'0000000', N'000000000000',
                    N'0000000000000000000000000000000', 0, 0, 0, 1, 0)");
            try
            {
                using (var f = OpenJobs())
                {
                    var rows = Grid(f).Rows.Cast<DataGridViewRow>().ToList();
                    Assert.Equal(System.Drawing.Color.Green, rows.Single(r => "JT after unnamed".Equals(r.Cells["Batch_Name"].Value?.ToString().Trim())).DefaultCellStyle.ForeColor);
                    Assert.DoesNotContain(rows, r => r.DefaultCellStyle.ForeColor == System.Drawing.Color.Green && r.Cells["Status"].Value.ToString().Substring(2, 1) != "E");
                }
            }
            finally
            {
                Sql("DELETE FROM [Job] WHERE Entity_Key = 1 AND Job_Key = 9091");
            }
        }

        [Fact]
        public void EnableAndDisableJob_SetsJobAndAgentRows()
        {
            Open();
            using (var f = OpenJobs())
            {
                int key = AddJob(f, "JT toggled");
                Select(f, RowOf(key));
                Call(f, "mEnabled_Click", f, EventArgs.Empty);
                Assert.Equal("1", Scalar($"SELECT CAST([Enabled] AS int) FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
                Assert.Equal("1", Scalar($"SELECT count(*) FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {key} AND RequestCode = 2"));
                Call(f, "mDisable_Click", f, EventArgs.Empty);
                Assert.Equal("0", Scalar($"SELECT CAST([Enabled] AS int) FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
                Assert.Equal("0", Scalar($"SELECT count(*) FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {key} AND [Enabled] = 1"));
            }
        }

        [Fact]
        public void CreateShortcut_WritesTheJobLink()
        {
            Open();
            Default.SetPathDirectoryWork();   // as the start sets the work folder
            int key;
            using (var f = OpenJobs())
            {
                key = AddJob(f, "JT short");
                Select(f, RowOf(key));
                Call(f, "mEnabled_Click", f, EventArgs.Empty);
                Answering(() => Call(f, "bCreatShot_Click", f, EventArgs.Empty));   // "Shortcut created in ..."
            }
            string link = Path.Combine(Default.PathDirectoryWork, "JT short.lnk");
            Assert.True(File.Exists(link));
            Assert.Contains($"-j {key}", File.ReadAllText(link));
        }

        /// <summary>
        /// The run menu button of an entity run by its agents first asks the master device's agent, through its request
        /// row, to copy the job files (-fc).
        /// </summary>
        [Fact]
        public void RunMenu_AsksTheMasterAgentToCopyTheFiles()
        {
            Open();
            string fc = "FROM [AgentProtocol] WHERE Entity_Key = 1 AND RequestCommand LIKE '%-fc%'";
            Sql("DELETE " + fc);
            bool local = Default.vEntity_LocalExecution;
            Default.vEntity_LocalExecution = false;   // the entity's work runs on its agents
            try
            {
                using (var f = OpenJobs())
                {
                    Call(f, "bMenuRun_Click", f, EventArgs.Empty);
                    Ctl<ContextMenuStrip>(f, "MenuRunAgent").Close();
                }
                Assert.Equal(DSUtil.MasterDevicePK.ToString(), Scalar("SELECT AgentDevice_Key " + fc));
            }
            finally
            {
                Default.vEntity_LocalExecution = local;
                Sql("DELETE " + fc);
            }
        }

        /// <summary>
        /// Run Job of a one-table job queues its run for the agent; the agent stand-in runs it once, and started again (as
        /// the agent service is at each start of its machine) does not run it a second time: the run stamped its row.
        /// </summary>
        [Fact]
        public void RunJobNow_QueuesTheRunForTheAgent()
        {
            Open();
            string t = LoadTests.T("jt_run"), runs = $"SELECT count(*) FROM [zLog_ETL] WHERE TRIM([Desc]) = N'Job {LoadTests.Job} - Load test'";   // a run's first line
            LoadTests.PgSource(t, "(1, 'one', 10)");
            LoadTests.Model(t, 1);
            Sql($"UPDATE [Job] SET [Frequency_BgDate] = N'2026-01-01' WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job}");   // a start date, as the job manager saves one
            System.Diagnostics.Process agent = null;
            try
            {
                using (var f = OpenJobs())
                {
                    Select(f, RowOf(LoadTests.Job));
                    Call(f, "bRunAgentNow_Click", f, EventArgs.Empty);
                    var cmd = Scalar($"SELECT RequestCommand FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job} AND ObjectType = {(int)DSObjectType.Job}");
                    Assert.NotNull(cmd);
                    Assert.Contains($"-j {LoadTests.Job}", cmd);
                    Assert.Contains("-e 1", cmd);
                }
                int before = Convert.ToInt32(Scalar(runs));
                for (int start = 0; start < 2; start++)   // the stand-in started, then started again (start.sh stops the first)
                {
                    agent = ModelTests.StartAgent();
                    var wait = System.Diagnostics.Stopwatch.StartNew();
                    while (Convert.ToInt32(Scalar(runs)) == before && wait.Elapsed.TotalSeconds < 90) System.Threading.Thread.Sleep(500);
                    System.Threading.Thread.Sleep(15000);   // the run loads the table; a second run would have logged its start by now
                    Assert.Equal("1:one:10", LoadTests.Rows(t));
                    Assert.Equal(before + 1, Convert.ToInt32(Scalar(runs)));
                }
            }
            finally
            {
                agent?.Kill();
                new LoadTests().Dispose();
            }
        }

        // Run Job of a job whose table takes a while to load, run as the agent runs the request, then End Job: the run is
        // marked killed, stops, its table's stats row ends aborted (Status -1) with an end time, and no _Temp table of the
        // load is left in the warehouse.
        [Fact]
        public void EndJob_MarksTheRunningProcessKilled()
        {
            Open();
            string table = LoadTests.T("jt_end");
            LoadTests.PgSource(table, $"(1, 'one', 10); INSERT INTO {table} SELECT g, 'row ' || g, g FROM generate_series(2, 3000000) g");
            LoadTests.Model(table, 1);
            // The job manager lists a job with a start date, as its Save writes one.
            Sql($"UPDATE [Job] SET Frequency_BgDate = N'2026-01-01' WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job}");
            Sql($"DELETE FROM [DealingProtocol] WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job}");   // runs of earlier tests' jobs with this key
            string temp = $"SELECT COALESCE(OBJECT_ID(N'dbo.{table}_Temp', 'U'), 0)";
            var output = new System.Text.StringBuilder();
            try
            {
                using (var f = OpenJobs())
                {
                    Select(f, RowOf(LoadTests.Job));
                    Call(f, "bRunAgentNow_Click", f, EventArgs.Empty);
                    using (var p = CommandLine.Start(Scalar($"SELECT RequestCommand FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job} AND ObjectType = {(int)DSObjectType.Job}"), output))
                    {
                        for (int i = 0; i < 1200 && !p.HasExited && LoadTests.Scalar("EvveRoDW", temp).ToString() == "0"; i++)
                            System.Threading.Thread.Sleep(100);
                        Assert.False(p.HasExited, "the job ended before End Job\n" + output);
                        Call(f, "mKill_Click", f, EventArgs.Empty);
                        bool ended = p.WaitForExit(60000);
                        if (!ended) p.Kill();
                        Assert.True(ended, "the job still ran a minute after End Job\n" + output);
                        var row = Rows($"SELECT End_This_PID, [Return], ProcessRunID FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job} AND ObjectType = {(int)DSObjectType.Job}").Rows[0];
                        Assert.Equal(p.Id.ToString(), row[0].ToString());
                        Assert.Equal("Killed", row[1].ToString().Trim());
                        // The kill request each agent device reads.
                        Assert.Equal(DSUtil.dicAgentDeviceList.Count.ToString(), Scalar($"SELECT count(*) FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job} AND Comment = 'Process hunter, capture #{row[2]}' AND RequestCommand = '-e 1 -k {row[2]}  -mkz 101'"));
                        Assert.Equal("-1", Scalar($"SELECT [Status] FROM [zLog_ObjectStats] WHERE ProcessRunID = {row[2]} AND ObjectType = 1 AND DTEnd IS NOT NULL"));
                        Assert.Equal("0", LoadTests.Scalar("EvveRoDW", temp).ToString());
                    }
                }
            }
            finally
            {
                Sql($"DELETE FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {LoadTests.Job}");
                new LoadTests().Dispose();
            }
        }

        // End Job on a job with no live run leaves alone the requests of other work that carry no run id (ProcessRunID 0),
        // such as the update request that Settings > Devices queues for an agent.
        [Fact]
        public void EndJob_WithNoLiveRun_LeavesRequestsWithoutARunIdAlone()
        {
            Open();
            try
            {
                using (var f = OpenJobs())
                {
                    int job = AddJob(f, "JT kill idle");
                    Sql($@"INSERT INTO [AgentProtocol] ([Entity_Key],[EntityID],Job_Key,[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[AgentDevice_Key],[Status],[Enabled],ProcessRunID,[PID])
                           VALUES (1, N'{Default.vEntity_EntityID}', 0, GETDATE(), GETDATE(), 9, '-u JT', {DSConstantArea.EnvrmDeviceKey}, 0, 1, 0, 4242)");
                    Select(f, RowOf(job));
                    Call(f, "mKill_Click", f, EventArgs.Empty);
                }
                Assert.Equal("|", Scalar("SELECT CONCAT(RTRIM([Return]), '|', End_This_PID) FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = 0 AND RequestCommand = '-u JT'").ToString());
            }
            finally
            {
                Sql("DELETE FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = 0 AND RequestCommand = '-u JT'");
            }
        }

        [Fact]
        public void AgentMonitor_SwitchesTheJobListToAgentMode()
        {
            Open();
            using (var f = OpenJobs())
            {
                Default.ArgUICode = "agent";   // as started by "-ui agent"
                try { Call(f, "bRunMonitorAgent_Click", f, EventArgs.Empty); }
                finally { Default.ArgUICode = ""; }
                Assert.Equal("Agent", Ctl<Label>(f, "label2").Text);
                // The grid menu offers "End Job via Agent" instead of the edit entries.
                var menu = Ctl<ContextMenuStrip>(f, "menuSchGrid");
                Assert.False(menu.Items["toolProperties"].Available);
                Assert.True(menu.Items["endJobViaAgent1"].Available);
            }
        }

        [Fact]
        public void MarkServer_AssignsTheMasterDeviceToTheJobs()
        {
            Open();
            using (var f = OpenJobs())
            {
                int key = AddJob(f, "JT marked");
                Ctl<CheckBox>(f, "cMarkServer").Checked = true;
                Call(f, "Save_Job", f, EventArgs.Empty);
                Assert.Equal(DSUtil.MasterDevicePK.ToString(), Scalar($"SELECT AgentDevice_Key FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {key}"));
            }
        }

        [Fact]
        public void AssignAgentDevice_SavesTheJobDevice()
        {
            Open();
            Sql(@"INSERT INTO [Job] ([Entity_Key], [Job_Key], [Name_Job], [Enabled], [LoadType], [EntityID], [JobType], [Frequency_BgDate], [Status], [AgentDevice_Key])
                  VALUES (1, 9064, N'JT device', 1, 0, N'1', N'F', N'2026-01-01', 0, -1)");
            // Settings > Jobs: the job's device chosen in the grid, then Save.
            SaveJobOnTheCommandLineDevice(9064);
            Assert.Equal("0", Scalar("SELECT AgentDevice_Key FROM [Job] WHERE Entity_Key = 1 AND Job_Key = 9064"));
        }

        [Fact]
        public void ViewLog_ShowsTheEntityLogLines()
        {
            Open();
            Sql(@"INSERT INTO [zLog_ETL] (Entity_Key, EntityID, [DateTime], [Desc], ResultType, ProcessRunID, Job_Key)
                  VALUES (1, N'1', getdate(), N'JT log line', 2, 905166, 0)");
            // The Log button: DSLogControl.ShowLogPreview -> Default.ShowLogForm opens DSViewLog modally.
            bool shown = false;
            Answering(() => DSLogControl.ShowLogPreview(), open =>
            {
                if (open is EvveRo.GALVAZA.Mains.DSViewLog)
                    shown = Ctl<DataGridView>(open, "PreviewShow").Rows.Cast<DataGridViewRow>().Any(r => r.Cells["Steps"].Value?.ToString().Trim() == "JT log line");
            });
            Assert.True(shown, string.Join(" | ", DialogGuardAttribute.Shown));
        }
        /// <summary>Run via Agent on a disabled job: no request is written, and the session watchdog runs again afterwards.</summary>
        [Fact]
        public void RunViaAgent_OnADisabledJob_TurnsTheWatchdogBackOn()
        {
            Open();
            bool local = Default.vEntity_LocalExecution, was = DSTimers.AsyncUICntrlUserWatchDog.Enabled;
            Default.vEntity_LocalExecution = false;   // the entity's work runs on its agents
            try
            {
                using (var f = OpenJobs())
                {
                    int key = AddJob(f, "JT disabled run");
                    Select(f, RowOf(key));
                    DSTimers.AsyncUICntrlUserWatchDog_On();   // as the window runs it
                    Call(f, "bRunAgentRemote_Click", f, EventArgs.Empty);
                    Assert.Equal("0", Scalar($"SELECT count(*) FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {key} AND RequestCode = 0"));
                    Assert.True(DSTimers.AsyncUICntrlUserWatchDog.Enabled);
                }
            }
            finally
            {
                Default.vEntity_LocalExecution = local;
                if (!was) DSTimers.AsyncUICntrlUserWatchDog_Off();
            }
        }

        /// <summary>Run via Agent on a job with an earlier user request: the run follows the new request row.</summary>
        [Fact]
        public void RunViaAgent_FollowsTheNewRequest()
        {
            Open();
            bool local = Default.vEntity_LocalExecution;
            try
            {
                using (var f = OpenJobs())
                {
                    int key = AddJob(f, "JT rerun");
                    Select(f, RowOf(key));
                    Call(f, "mEnabled_Click", f, EventArgs.Empty);
                    Ctl<CheckBox>(f, "cMarkServer").Checked = true;   // the job marked to run on the master device's agent
                    Sql($@"INSERT INTO [AgentProtocol] ([Entity_Key], [EntityID], [Job_Key], [LastRun_DT], [NextRun_DT], [RequestCode], [RequestCommand], [AgentDevice_Key], [Status], [Enabled])
                          VALUES (1, N'1', {key}, GETDATE(), GETDATE(), 0, N'-e 1 -j {key}', {DSUtil.MasterDevicePK}, 1, 1)");   // an earlier Run via Agent of the job
                    Default.vEntity_LocalExecution = false;   // the entity's work runs on its agents
                    Call(f, "bRunAgentRemote_Click", f, EventArgs.Empty);
                    Assert.Equal("2", Scalar($"SELECT count(*) FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {key} AND RequestCode = 0"));
                    Assert.Equal(Scalar($"SELECT MAX(AgentProtocol_Key) FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = {key} AND RequestCode = 0"),
                        Ctl<System.Collections.ArrayList>(f, "vRefreshSchedule_RunnigControl")[RowOf(key)].ToString());
                }
            }
            finally { Default.vEntity_LocalExecution = local; }
        }

        /// <summary>Settings > Jobs: one job moved to another device and saved; the requests of the jobs left on Master stay theirs.</summary>
        [Fact]
        public void AssignAgentDevice_MovesOnlyThatJobsRequests()
        {
            Open();
            Sql(@"INSERT INTO [Job] ([Entity_Key], [Job_Key], [Name_Job], [Enabled], [LoadType], [EntityID], [JobType], [Frequency_BgDate], [Status], [AgentDevice_Key])
                  VALUES (1, 9068, N'JT stays', 1, 0, N'1', N'F', N'2026-01-01', 0, -1), (1, 9069, N'JT moves', 1, 0, N'1', N'F', N'2026-01-01', 0, -1);
                  INSERT INTO [AgentProtocol] ([Entity_Key], [EntityID], [Job_Key], [LastRun_DT], [NextRun_DT], [RequestCode], [RequestCommand], [AgentDevice_Key], [DeviceName], [Status], [Enabled])
                  VALUES (1, N'1', 9068, GETDATE(), GETDATE(), 2, N'-e 1 -j 9068', -1, N'Master', 0, 1), (1, N'1', 9069, GETDATE(), GETDATE(), 2, N'-e 1 -j 9069', -1, N'Master', 0, 1)");
            SaveJobOnTheCommandLineDevice(9069);
            Assert.Equal("0", Scalar("SELECT AgentDevice_Key FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = 9069"));
            Assert.Equal("-1", Scalar("SELECT AgentDevice_Key FROM [AgentProtocol] WHERE Entity_Key = 1 AND Job_Key = 9068"));
        }

        // Settings > Jobs: Command Line (key 0) picked in the job's Device Name combo, as the user picks it, then Save.
        void SaveJobOnTheCommandLineDevice(int job)
        {
            using (var host = new Form())
            {
                var tab = new EvveRo.CustomControls.TBJobs();
                host.Controls.Add(tab);
                host.Show();
                Application.DoEvents();
                var grid = Ctl<DataGridView>(tab, "dgvJobs");
                var row = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells["Job_Key"].Value?.ToString() == job.ToString());
                var list = (DataTable)((DataGridViewComboBoxColumn)grid.Columns["AgentDevice_Key"]).DataSource;
                string alias = list.Select("AgentDevice_Key = 0")[0]["Alias"].ToString();
                grid.CurrentCell = row.Cells["AgentDevice_Key"];
                grid.BeginEdit(true);
                var combo = (ComboBox)grid.EditingControl;
                combo.SelectedIndex = combo.FindStringExact(alias);
                grid.EndEdit();
                Assert.Equal(alias, row.Cells["AgentDevice_Key"].FormattedValue);
                Call(tab, "bSave_Click", tab, EventArgs.Empty);
            }
        }
    }
}
