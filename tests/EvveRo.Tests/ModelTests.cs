// The warehouse model: DSMain opened headless on entity 1 as the
// start opens it, its target-tree handlers run as the buttons run them, then saved to the stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvveRo.CustomControls;
using EvveRo.GALVAZA.Mains;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using System.Data.SqlClient;
using Xunit;

namespace EvveRo.Tests
{
    public class ModelTests
    {
        static DSMain main;
        static readonly List<string> dialogs = new List<string>();
        static readonly Queue<DialogResult> answers = new Queue<DialogResult>();
        static string fileToOpen;
        static Func<Form, bool> onDialog;

        /// <summary>Entity 1 and its main window, opened once.</summary>
        static DSMain Main()
        {
            // Entity 1 is (re)opened each time: a save elsewhere moves its version, and the program then
            // refuses the edit lock until the metadata is loaded again.
            StandIn.OpenEntity();
            // The run ids of a new session, as the entity list's Open sets them (Default.Maintenance_Interface): the test
            // host would otherwise keep a run an earlier test forced, and each remote scalar would reuse its finished request.
            DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_Old = "";
            DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = 0L;
            DSInstanceControl.StartInstance();
            Default.vUser_Key = "1";   // the seeded admin, as the login sets it
            if (main == null || main.IsDisposed)
            {
                Default.ArgUICode = "";
                DSConstantArea.IsActiveInterface = false;
                main = new DSMain();
                var guard = new Timer { Interval = 200 };
                guard.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        if (onDialog != null && onDialog(f)) continue;
                        if (f is DSImport import && fileToOpen != null && f.Tag == null)
                        {
                            // Import Structure: Choose (the Open dialog below takes the file), then Import.
                            f.Tag = "chosen";
                            import.BeginInvoke(new Action(() =>
                            {
                                typeof(DSImport).GetMethod("bChoose_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(import, new object[] { import, EventArgs.Empty });
                                typeof(DSImport).GetMethod("bImport_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(import, new object[] { import, EventArgs.Empty });
                                import.Tag = "done";
                            }));
                            continue;
                        }
                        if (f is DSImport && (string)f.Tag == "chosen") continue;
                        dialogs.Add(f.Text + " | " + string.Join(" ", f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f))));
                        if (fileToOpen != null)
                        {
                            // the Open dialog: the file name typed in and Open pressed
                            var all = new List<Control>(); var todo = new Stack<Control>(f.Controls.Cast<Control>());
                            while (todo.Count > 0) { var c = todo.Pop(); all.Add(c); foreach (Control k in c.Controls) todo.Push(k); }
                            var open = all.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Open");
                            if (open != null)
                            {
                                foreach (var cb in all.OfType<ComboBox>().Where(cb => cb.DropDownStyle != ComboBoxStyle.DropDownList)) cb.Text = fileToOpen;
                                fileToOpen = null;
                                open.PerformClick();
                                continue;
                            }
                        }
                        if (answers.Count > 0) f.DialogResult = answers.Dequeue();   // the user's answer to the prompt
                        else f.Close();
                    }
                };
                guard.Start();
                main.Show();
                Pump(150);
            }
            else
            {
                Call("AddAllDwNodes");   // the target tree rebuilt from the reloaded statements
                Pump();
            }
            dialogs.Clear();
            answers.Clear();
            return main;
        }

        /// <summary>
        /// A table of our own on the warehouse source (1), made as the user makes it: Create Table on the
        /// warehouse node, its name kept, its query typed and confirmed as loading All.
        /// </summary>
        static int Table()
        {
            DwTree.SelectedNode = DwTree.Nodes["1"];
            Pump();
            answers.Enqueue(DialogResult.Yes);   // "Confirm changes ...?" when the last table is left in edit
            Call("Add_Click", main, EventArgs.Empty);
            Pump();
            Enter();
            int id = Default.dicStatement.Keys.Max();
            Select(id);
            Field<RichTextBox>("TQuery").Text = "SELECT 1 AS Id";
            Field<RadioButton>("rLTRPC").Checked = true;
            Assert.True((bool)Call("ConfirmMain"), string.Join("\n", dialogs));
            return id;
        }

        /// <summary>The name the tree opened for editing kept as proposed (the edit left unchanged).</summary>
        static void Enter()
        {
            DwTree.SelectedNode?.EndEdit(true);
            Pump();
        }

        static void Pump(int n = 30)
        {
            for (int i = 0; i < n; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        static T Field<T>(string name) => (T)typeof(DSMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);

        static object Call(string name, params object[] args) =>
            typeof(DSMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, args);

        static TreeViewFast DwTree => Field<TreeViewFast>("tvwDWTables");

        static TreeNode Select(int stmId)
        {
            TreeNode root = DwTree.Nodes[Default.dicStatement[stmId].vStatement_DataSource_Key.ToString()];
            root.Expand();
            Pump();
            TreeNode node = root.Nodes[stmId.ToString()];
            DwTree.SelectedNode = node;
            Pump();
            Assert.Same(node, DwTree.SelectedNode);
            return node;
        }

        static object Scalar(string connection, string sql, params (string, object)[] prm)
        {
            using (var c = new SqlConnection(connection))
            using (var cmd = new SqlCommand(sql, c))
            {
                foreach (var p in prm) cmd.Parameters.AddWithValue(p.Item1, p.Item2);
                c.Open();
                return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void CreateTable_AddsAnEditedTableUnderTheWarehouse()
        {
            Main();
            int before = Default.dicStatement.Count;
            int id = Table();
            Assert.Equal(before + 1, Default.dicStatement.Count);
            Assert.StartsWith("New Target Table", Default.dicStatement[id].vStatement_Name_Statement);
            Assert.True(Default.dicStatement[id].Work_UI_IsEditing);
            Assert.NotNull(DwTree.Nodes["1"].Nodes[id.ToString()]);
        }

        [Fact]
        public void Confirm_KeepsValidSqlAndRefusesInvalid()
        {
            Main();
            int id = Table();
            var query = Field<RichTextBox>("TQuery");
            query.Text = "SELECT 2 AS Id";
            Assert.True((bool)Call("ConfirmMain"));
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
            Assert.Equal("SELECT 2 AS Id", Default.dicStatement[id].vStatement_SQLStatement);
            query.Text = "SELECT FROM WHERE 2 Id";
            Call("ConfirmMain");
            Assert.Equal("SELECT 2 AS Id", Default.dicStatement[id].vStatement_SQLStatement);
        }

        [Fact]
        public void LoadMode_AppendIsKeptOnConfirm()
        {
            Main();
            int id = Table();
            Field<RadioButton>("rLTAPP").Checked = true;
            Pump();
            Call("ConfirmMain");
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
            Assert.Equal("4", Default.dicStatement[id].vStatement_LoadType);
        }

        [Fact]
        public void LoadMode_ReplaceWithoutControlColumnIsRefused()
        {
            Main();
            int id = Table();
            Field<RadioButton>("rLTRWC").Checked = true;
            Field<ComboBox>("cUpdatedate").Text = "";
            Pump();
            Call("ConfirmMain");
            Assert.Contains(dialogs, d => d.Contains("Please enter the control fields"));
            Assert.Equal("1", Default.dicStatement[id].vStatement_LoadType);
            Field<RadioButton>("rLTRPC").Checked = true;
        }

        /// <summary>"Save All" (bSaveall → SaveAllAction).</summary>
        static void SaveAll()
        {
            AsWindow(() => Assert.True((bool)Call("SaveAllAction"), string.Join("\n", dialogs)));
            Pump();
        }

        /// <summary>Runs a step under the window's own state (IsActiveInterface, as the start sets it; Main turns it off), under which its Save, its notification poll and Design run.</summary>
        static void AsWindow(Action step)
        {
            bool active = DSConstantArea.IsActiveInterface;
            DSConstantArea.IsActiveInterface = true;
            try { step(); }
            finally { DSConstantArea.IsActiveInterface = active; }
        }

        static object Md(string sql, int id) => Scalar(StandIn.Connection("EvveRoMetadata"), sql, ("@id", id));

        [Fact]
        public void SaveAll_ThenExportAndImportThroughTheExportMode()
        {
            Main();
            int[] ids = { Table(), Table(), Table() };
            int id = ids[0];
            string[] names = ids.Select(i => Default.dicStatement[i].vStatement_Name_Statement).ToArray();
            string name = names[0];
            SaveAll();
            Assert.Equal(name, Md("SELECT Name_Statement FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id", id));
            Assert.NotInRange(DwTree.Nodes["1"].Nodes[id.ToString()].ImageIndex, 51, 54);   // the Save leaves no "in load" icon, which Design refuses

            // Jobs A (tables 1 and 2), B (table 3 and a Command Line step) and C (table 1), as the job manager's Save writes them.
            int job = LoadTests.Job;
            Md($@"INSERT INTO [Job] ([Entity_Key],[Job_Key],[Name_Job],[Enabled],[EntityID],[AllTables],[AgentDevice_Key]) VALUES (1, {job}, N'Export job A', 1, N'1', 0, -1), (1, {job + 1}, N'Export job B', 1, N'1', 0, -1), (1, {job + 2}, N'Export job C', 1, N'1', 0, -1);
                INSERT INTO [Script] ([Entity_Key],[Script_Key],[Type],[ScriptName],[SPName],[Desc],[SPParameters],[Enabled],[Status],[timeout]) VALUES (1, {job}, 4, N'Export cmd', 'SP_4', '', N'echo export', 0, 0, 0);
                INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[Statement_ID],[Script_Key],[LineID],[Type],[Enabled],[Status]) VALUES (1, {job}, {ids[0]}, NULL, 1, 1, 1, 0), (1, {job}, {ids[1]}, NULL, 2, 1, 1, 0),
                    (1, {job + 1}, {ids[2]}, NULL, 1, 1, 1, 0), (1, {job + 1}, NULL, {job}, 2, 4, 1, 0), (1, {job + 2}, @id, NULL, 1, 1, 1, 0);", id);

            // Export Structure: the export mode's tree, "Export all entity structures" ticked (the tables and the jobs), its Export button.
            Call("exportStructureToolStripMenuItem_Click", main, EventArgs.Empty);
            Pump();
            ((CheckBox)typeof(DSMain).GetProperty("bringJobs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)).Checked = true;
            Call("ExportStructure_Click", main, EventArgs.Empty);
            Md($"DELETE FROM [JobStep] WHERE Entity_Key = 1 AND Job_Key >= {job} AND Job_Key <= {job + 2}; DELETE FROM [Job] WHERE Entity_Key = 1 AND Job_Key >= {job} AND Job_Key <= {job + 2}; DELETE FROM [Script] WHERE Entity_Key = 1 AND Script_Key = {job} AND [Type] = 4;", id);
            Pump();
            string shown = dialogs.FirstOrDefault(d => d.Contains("Structure exported to :")) ?? string.Join("\n", dialogs);
            string file = shown.Substring(shown.IndexOf("Structure exported to :") + 23).Split('|', '\n')[0].Split(' ')[0].Trim();
            Assert.True(File.Exists(file), shown);
            Assert.Contains(name, File.ReadAllText(file));

            // Import Structure into a new entity (reserved as the entity list's New does, given its ID and opened), the file chosen and imported.
            string key = Default.NewEntityKey();
            Md($@"UPDATE [Entity] SET EntityID = N'MT{key}', Enabled = 1 WHERE Entity_Key = {key};
                INSERT INTO [EntityUser] ([Entity_Key],[EntityID],[User_Key],[ActiveAt]) VALUES ({key}, N'MT{key}', 1, getdate());", id);
            StandIn.OpenEntity(key);
            try
            {
                object before = Md("SELECT count(*) FROM [Statement] WHERE Name_Statement = (SELECT Name_Statement FROM [Statement] WHERE StatementID = @id AND Entity_Key = 1) AND VersionSequential = 0", id);
                fileToOpen = file;
                Call("importStructureToolStripMenuItem_Click", main, EventArgs.Empty);
                Pump();
                object after = Md("SELECT count(*) FROM [Statement] WHERE Name_Statement = (SELECT Name_Statement FROM [Statement] WHERE StatementID = @id AND Entity_Key = 1) AND VersionSequential = 0", id);
                Assert.True(Convert.ToInt32(after) > Convert.ToInt32(before), $"{before} -> {after} " + string.Join("\n", dialogs));
                // The imported job A has its own steps and names the new entity; the new entity's own job 1 has none.
                Assert.Equal(2, Convert.ToInt32(Md($"SELECT count(*) FROM [JobStep] s INNER JOIN [Job] j ON j.Entity_Key = s.Entity_Key AND j.Job_Key = s.Job_Key WHERE j.Entity_Key = {key} AND j.Name_Job = N'Export job A' AND j.EntityID = N'MT{key}'", id)));
                Assert.Equal(0, Convert.ToInt32(Md($"SELECT count(*) FROM [JobStep] WHERE Entity_Key = {key} AND Job_Key = 1", id)));
                // Each imported step of jobs B and C names the imported table or script of its exported step's name, in line order.
                Func<string, object> steps = n => Md($@"SELECT STRING_AGG(COALESCE(t.Name_Statement, c.ScriptName), ',') WITHIN GROUP (ORDER BY s.LineID) FROM [JobStep] s
                    INNER JOIN [Job] j ON j.Entity_Key = s.Entity_Key AND j.Job_Key = s.Job_Key LEFT JOIN [Statement] t ON t.Entity_Key = s.Entity_Key AND t.StatementID = s.Statement_ID AND t.VersionSequential = 0
                    LEFT JOIN [Script] c ON c.Entity_Key = s.Entity_Key AND c.Script_Key = s.Script_Key AND c.[Type] = s.[Type] WHERE j.Entity_Key = {key} AND j.Name_Job = N'{n}'", id);
                Assert.Equal($"{names[2]},Export cmd", steps("Export job B"));
                Assert.Equal(name, steps("Export job C"));
            }
            finally { main.Dispose(); }   // the window now shows the new entity: the next test opens entity 1 in a window of its own
        }

        /// <summary>The agent stand-in started as the README starts it (stubs/agent/start.sh), for the work the window hands to the agent.</summary>
        internal static System.Diagnostics.Process StartAgent()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "src", "EvveRo.csproj"))) root = root.Parent;
            CommandLine.Save();   // its runs read the saved metadata server, as a user's runs do
            using (var start = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "stubs/agent/start.sh") { WorkingDirectory = root.FullName, UseShellExecute = false }))
                Assert.True(start.WaitForExit(180000) && start.ExitCode == 0, "the agent stand-in did not start");
            return System.Diagnostics.Process.GetProcessById(int.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("EVVERO_AGENT_PID") ?? "/tmp/evvero-agent.pid").Trim()));
        }

        [Fact]
        public void SyncViews_FindsTheWarehouseViewMissingFromTheModel_AndMakesTheModelViewMissingFromTheWarehouse()
        {
            Main();
            Scalar(StandIn.Connection("EvveRoDW"), "IF OBJECT_ID('dbo.MtView') IS NULL EXEC('CREATE VIEW dbo.MtView AS SELECT 1 AS Id'); SELECT 1");
            var agent = StartAgent();
            try
            {
                AsWindow(() =>
                {
                    // The warehouse source's Refresh (its tables and views read by the agent's -rd run), then Synchronize Views.
                    RefreshWarehouseSource("MtView", true);
                    DwTree.SelectedNode = DwTree.Nodes["1"];
                    Call("synchronizeToolStripMenuItem_Click", main, EventArgs.Empty);
                    var wait = System.Diagnostics.Stopwatch.StartNew();
                    Func<bool> added = () => Default.dicStatement.Values.Any(t => t.vStatement_Name_Statement.IndexOf("MtView", StringComparison.OrdinalIgnoreCase) >= 0);
                    while (!added() && wait.Elapsed.TotalSeconds < 90) Pump(20);
                    Assert.True(added(), string.Join("\n", dialogs));
                    SaveAll();   // the view reaches the model's metadata, which a restart loads
                    // Dropped in the warehouse, still in the model: the next sync makes it there again (the agent's -dri run) and reports it synchronized
                    Scalar(StandIn.Connection("EvveRoDW"), "DROP VIEW dbo.MtView; SELECT 1");
                    Call("synchronizeToolStripMenuItem_Click", main, EventArgs.Empty);
                    const string result = "SELECT count(*) FROM zLog_ETL WHERE [Desc] LIKE '%views synchronized from ETL successfully%' OR [Desc] LIKE '%Synchronize Result Error%'";
                    wait.Restart();
                    while (Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"), result)) == 0 && wait.Elapsed.TotalSeconds < 90) Pump(20);
                });
                Assert.Equal(1, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"), "SELECT count(*) FROM zLog_ETL WHERE [Desc] LIKE '%views synchronized from ETL successfully%dbo.MtView%'")));
                Assert.Equal(0, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"), "SELECT count(*) FROM zLog_ETL WHERE [Desc] LIKE '%Synchronize Result Error%MtView%'")));
                Assert.Equal(1, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"),
                    "SELECT count(*) FROM [Statement] WHERE Entity_Key = 1 AND Name_Statement LIKE '%MtView' AND ObjectType = 7 AND VersionSequential = 0")));
                Assert.Equal(1, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoDW"), "SELECT Id FROM dbo.MtView")));   // and the warehouse view stands
                Assert.Equal(0, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"), "SELECT count(*) FROM zLog_ETL WHERE [Desc] LIKE '%MD10601%DealingProtocol_Key = @Key%'")));   // its wait for the views logged no error
            }
            finally { agent.Kill(); }
        }

        [Fact]
        public void FreezeThenUnfreeze_IsSavedAndTheLabelFollows()
        {
            Main();
            int id = Table();
            var item = Field<ContextMenuStrip>("MenuTargetTable").Items["FreezeTable1"];
            answers.Enqueue(DialogResult.Yes);   // "Confirm changes and Freeze ...?"
            Call("FreezeTable1_Click", main, EventArgs.Empty);
            Pump();
            Assert.Equal(1, Default.dicStatement[id].Work_Ctrl_isFreeze);
            SaveAll();
            Assert.Equal(1, Convert.ToInt32(Md("SELECT isFreeze FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND VersionSequential = 0", id)));
            Select(id);
            Assert.Equal("Unfreeze", item.Text);
            answers.Enqueue(DialogResult.Yes);   // "Confirm changes and Unfreeze ...?"
            Call("FreezeTable1_Click", main, EventArgs.Empty);
            Pump();
            SaveAll();
            Assert.Equal(0, Convert.ToInt32(Md("SELECT isFreeze FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND VersionSequential = 0", id)));
            Select(id);
            Assert.Equal("Freeze", item.Text);
        }

        [Fact]
        public void Rename_RefusesAnotherTablesName_AndSavesANewOne()
        {
            Main();
            int other = PgTable("orders");
            Call("ConfirmMain");
            int id = PgTable("customers");
            string name = Default.dicStatement[id].vStatement_Name_Statement, taken = Default.dicStatement[other].vStatement_Name_Statement;
            TreeNode node = Select(id);
            // F2: the label opens for editing, the name typed in and Enter pressed: the tree raises AfterLabelEdit with it
            Func<string, string> rename = label =>
            {
                Call("Rename_Click", main, EventArgs.Empty);
                Pump();
                var editor = typeof(TreeView).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => typeof(TextBoxBase).IsAssignableFrom(f.FieldType)).Select(f => (TextBoxBase)f.GetValue(DwTree)).First(t => t != null);
                editor.Text = label;
                AsWindow(() => Call("tvwDWTables_AfterLabelEdit", DwTree, new NodeLabelEditEventArgs(node, editor.Text)));
                Pump();
                return Default.dicStatement[id].vStatement_Name_Statement;
            };
            Assert.Equal(name, rename(taken));   // the name of the model's other table of that source is refused
            Assert.Contains(dialogs, d => d.Contains("Duplicated " + taken));
            answers.Enqueue(DialogResult.No);    // "Rename this table in the data warehouse now?"
            Assert.True(rename("MtRenamed" + id) == "MtRenamed" + id, string.Join("\n", dialogs));
            Assert.Equal("MtRenamed" + id, Md("SELECT Name_Statement FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND VersionSequential = 0", id));   // and saved
            // Loaded (Load Now), then renamed with Yes: the save comes after the agent's sp_rename and finds the table under its new
            // name, so the warehouse holds the rows there alone (no empty table made beside them for the rename to run into)
            Func<string, int> dw = t => Convert.ToInt32(Scalar(StandIn.Connection("EvveRoDW"), "SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @t", ("@t", t))) == 0
                ? -1 : Convert.ToInt32(Scalar(StandIn.Connection("EvveRoDW"), $"SELECT count(*) FROM dbo.[{t}]"));   // the table's rows, -1 when there is none
            var agent = StartAgent();
            try
            {
                AsWindow(() =>
                {
                    node = Select(id);
                    Call("b_Upload_Click", main, EventArgs.Empty);
                    var wait = System.Diagnostics.Stopwatch.StartNew();
                    while (dw("MtRenamed" + id) < 3 && wait.Elapsed.TotalSeconds < 90) Pump(20);
                });
                Assert.Equal(3, dw("MtRenamed" + id));
                answers.Enqueue(DialogResult.Yes);   // "Rename this table in the data warehouse now?"
                Assert.Equal("MtMoved" + id, rename("MtMoved" + id));
            }
            finally { agent.Kill(); }
            Assert.Equal(3, dw("MtMoved" + id));
            Assert.Equal(-1, dw("MtRenamed" + id));
        }

        [Fact]
        public void Delete_RemovesTheTableFromTheModel()
        {
            Main();
            int id = Table();
            Table();   // a newer table stays: the next new table's id (the highest plus one) is not the deleted one's
            SaveAll();
            Select(id);
            answers.Enqueue(DialogResult.Yes);   // "Confirm Deletion (...)?"
            answers.Enqueue(DialogResult.No);    // "Delete the data warehouse physical Table as well?"
            Call("Delete_Click", main, EventArgs.Empty);
            Pump();
            Assert.False(Default.dicStatement.ContainsKey(id), string.Join("\n", dialogs));
            Assert.Null(DwTree.Nodes["1"].Nodes[id.ToString()]);
            SaveAll();
            Assert.Equal(0, Convert.ToInt32(Md("SELECT count(*) FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND Enabled = 1 AND VersionSequential = 0", id)));
        }

        [Fact]
        public void Duplicate_SavesTheCopy()
        {
            Main();
            int id = Table();
            string name = Default.dicStatement[id].vStatement_Name_Statement;
            SaveAll();
            Select(id);
            Call("SaveAllAction");   // Save with nothing pending, as Load Now runs it: the model stays editable
            answers.Enqueue(DialogResult.Yes);   // "Confirm changes and Duplicate Object?" when the selection left edits, then
            answers.Enqueue(DialogResult.Yes);   // "Duplicate this table in the data warehouse now?"
            Call("Duplicate_Click", main, EventArgs.Empty);
            Pump();
            Enter();   // the copy's name, as the duplicate proposes it
            Assert.True(Field<Button>("bSaveall").Enabled, string.Join("\n", dialogs));
            SaveAll();
            Assert.Equal(1, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"),
                "SELECT count(*) FROM [Statement] WHERE Entity_Key = 1 AND Name_Statement LIKE @n AND VersionSequential = 0", ("@n", name + " - Copy%"))));
        }

        [Fact]
        public void CreateView_SaveMakesAndAltersTheViewInTheWarehouse()
        {
            var agent = StartAgent();   // the Save's CREATE OR ALTER VIEW runs as the agent runs it
            string view;
            try
            {
                Main();
                DwTree.SelectedNode = DwTree.Nodes["1"];
                Pump();
                answers.Enqueue(DialogResult.Yes);   // "Confirm changes ...?" when the last table is left in edit
                Call("createViewToolStripMenuItem_Click", main, EventArgs.Empty);
                Pump();
                Enter();   // the name it proposes, New Target View
                int id = Default.dicStatement.Keys.Max();
                view = Default.dicStatement[id].vStatement_Name_Statement;
                Select(id);
                Field<RichTextBox>("TQuery").Text = "SELECT 2 AS Id";
                Assert.True((bool)Call("ConfirmMain"), string.Join("\n", dialogs));
                SaveAll();
                Assert.Equal(1, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoDW"), "SELECT count(*) FROM sys.views WHERE name = @v", ("@v", view))));
                Assert.Equal(2, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoDW"), "SELECT Id FROM dbo.[" + view + "]")));
                Select(id);   // its SQL changed, confirmed and saved: the warehouse view follows
                Field<RichTextBox>("TQuery").Text = "SELECT 3 AS Id";
                Assert.True((bool)Call("ConfirmMain"), string.Join("\n", dialogs));
                SaveAll();
                const string stamped = "SELECT UpdatedAtDW FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND VersionSequential = 0";
                string stamp = Convert.ToString(Md(stamped, id));
                Assert.Matches("^[0-9]{14}$", stamp);   // the agent's CREATE OR ALTER VIEW reported done: Save stamped the view's date from sys.views
                Func<string, bool> save = sql => { Select(id); Field<RichTextBox>("TQuery").Text = sql; bool ok = (bool)Call("ConfirmMain"); SaveAll(); return ok; };
                Assert.True(save("SELECT Id FROM dbo.MtMissing"), string.Join("\n", dialogs));   // a view over a missing table: the run fails, Save is told so and stamps nothing
                Assert.True(string.CompareOrdinal(Convert.ToString(Md(stamped, id)), stamp) <= 0);   // no newer stamp (the saved row has none: the built Save's insert leaves [UpdatedAtDW] out)
                Assert.True(save("SELECT 3 AS Id"));   // the model's view as the warehouse holds it again
            }
            finally { agent.Kill(); }
            Assert.Equal(3, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoDW"), "SELECT Id FROM dbo.[" + view + "]")));
        }

        [Fact]
        public void ChangeToView_MakesTheTableAViewAndChangeToTableGivesItBack()
        {
            Main();
            int id = Table();
            SaveAll();   // it makes the warehouse table
            Select(id);
            string table = Default.dicStatement[id].vStatement_Name_Statement;
            Func<string, object> dw = sql => Scalar(StandIn.Connection("EvveRoDW"), sql, ("@t", table));
            Func<string, bool> until = sql => { var w = System.Diagnostics.Stopwatch.StartNew(); while (!Convert.ToBoolean(dw(sql)) && w.Elapsed.TotalSeconds < 90) Pump(20); return Convert.ToBoolean(dw(sql)); };
            const string type = "SELECT CASE WHEN EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @t AND TABLE_TYPE = '{0}') THEN 1 ELSE 0 END";
            var agent = StartAgent();   // the warehouse scripts and the Save's view run as the agent runs them
            try
            {
                AsWindow(() =>
                {
                    Call("b_Upload_Click", main, EventArgs.Empty);   // Load Now: the table gets its row
                    Assert.True(until("SELECT CASE WHEN EXISTS (SELECT 1 FROM dbo.[" + table + "]) THEN 1 ELSE 0 END"), string.Join("\n", dialogs));
                    Select(id);
                    Call("changeToViewToolStripMenuItem_Click", main, EventArgs.Empty);
                    Assert.True(until(string.Format(type, "VIEW")), string.Join("\n", dialogs));
                    Assert.Equal(1, Convert.ToInt32(dw("SELECT Id FROM dbo.[" + table + "]")));   // the view gives the table's row
                    Assert.Equal(DSMain.Iconcode_DS_View, DwTree.Nodes["1"].Nodes[id.ToString()].ImageIndex);
                    const string saved = "SELECT count(*) FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND ObjectType = 7 AND VersionSequential = 0";
                    var wait = System.Diagnostics.Stopwatch.StartNew();
                    while ((Convert.ToInt32(Md(saved, id)) == 0 || !Field<Panel>("pback").Enabled) && wait.Elapsed.TotalSeconds < 60) Pump(20);
                    Assert.Equal(1, Convert.ToInt32(Md(saved, id)));
                    Select(id);
                    Call("changeToTableToolStripMenuItem_Click", main, EventArgs.Empty);
                    Assert.True(until(string.Format(type, "BASE TABLE")), string.Join("\n", dialogs));
                    Assert.Equal(1, Convert.ToInt32(dw("SELECT Id FROM dbo.[" + table + "]")));   // the table again, with its row
                });
            }
            finally { agent.Kill(); }
        }

        [Fact]
        public void Search_SelectsTheFirstMatch()
        {
            Main();
            int id = Table();
            string name = Default.dicStatement[id].vStatement_Name_Statement;
            Call("bSearch_Click", main, EventArgs.Empty);
            var box = Field<TextBox>("tSearch");
            box.Text = name;
            Call("tSearch_KeyDown", box, new KeyEventArgs(Keys.Return));
            Pump();
            var found = new List<TreeNode>();
            var todo = new Stack<TreeNode>(DwTree.Nodes.Cast<TreeNode>().Concat(Field<TreeViewFast>("tvwSourceTables").Nodes.Cast<TreeNode>()));
            while (todo.Count > 0) { var n = todo.Pop(); if (n.BackColor == System.Drawing.Color.Green) found.Add(n); foreach (TreeNode k in n.Nodes) todo.Push(k); }
            TreeNode current = Assert.Single(found);   // the first match, in green and selected
            Assert.Contains(name.ToUpper(), current.Text.ToUpper());
            Assert.Same(current, current.TreeView.SelectedNode);
        }

        /// <summary>
        /// Refresh on the warehouse source (1): its `-rd 1` request run by the agent stand-in, or as the agent runs it, and
        /// the replies taken one a pass, as the window's notification poll (every 2 s) takes them, till the tree lists the table.
        /// </summary>
        static void RefreshWarehouseSource(string table, bool agent)
        {
            var src = Field<TreeViewFast>("tvwSourceTables");
            src.SelectedNode = src.Nodes["1"];
            if (!agent) Scalar(StandIn.Connection("EvveRoMetadata"), "UPDATE [AgentDevice] SET [LastRun] = GETDATE() WHERE AgentDevice_Key = @d; SELECT 1", ("@d", DSConstantArea.EnvrmDeviceKey));   // the agent's heartbeat
            main.bDsRefresh_Click(main, EventArgs.Empty);
            if (!agent) CommandLineTests.RunRequest("-rd 1");
            var wait = System.Diagnostics.Stopwatch.StartNew();
            AsWindow(() =>
            {
                while (src.Nodes["1"].Nodes[table] == null && wait.Elapsed.TotalSeconds < 90)
                {
                    Pump(200);
                    try { Call("DisplayNotificationAction"); } catch (TargetInvocationException) { }   // a pass that throws is dropped, as the poll's loop drops it
                }
            });
            Assert.True(src.Nodes["1"].Nodes[table] != null, string.Join(",", src.Nodes["1"].Nodes.Cast<TreeNode>().Select(n => n.Name)) + " " + string.Join("\n", dialogs));
        }

        /// <summary>Add Table on a source table: a table of the warehouse (its own source, 1), as the tree lists it.</summary>
        static int AddTable()
        {
            Scalar(StandIn.Connection("EvveRoDW"), "IF OBJECT_ID('dbo.MtSource') IS NULL EXEC('CREATE TABLE dbo.MtSource (Id int, Name nvarchar(50))'); SELECT 1");
            RefreshWarehouseSource("MtSource", false);
            var src = Field<TreeViewFast>("tvwSourceTables");
            src.Nodes["1"].Expand();
            Pump();
            TreeNode table = src.Nodes["1"].Nodes["MtSource"];
            DwTree.Nodes["1"].Expand();   // the warehouse model in view
            src.SelectedNode = table;
            Pump();
            int before = Default.dicStatement.Keys.DefaultIfEmpty(0).Max();
            answers.Enqueue(DialogResult.OK);    // "... already exists. Add it as ...(n)?" when the model holds one
            Call("bDsAddTable_Click", main, EventArgs.Empty);
            Pump();
            var added = Default.dicStatement.Values.Where(st => st.vStatement_ID > before && st.vStatement_DataSource_Key == 1 && st.vStatement_Name_Statement.StartsWith("MtSource")).ToList();
            Assert.True(added.Count == 1, string.Join("\n", dialogs));
            Assert.Same(DwTree.Nodes["1"].Nodes[added[0].vStatement_ID.ToString()], DwTree.SelectedNode);
            return added[0].vStatement_ID;
        }

        const string PgDb = "evvero_modeltests";
        static string PgPort => Environment.GetEnvironmentVariable("EVVERO_PG_PORT") ?? "54330";

        /// <summary>
        /// Add Table on a table of a PostgreSQL source (a database of these tests on the stand-in's cluster): the source made once
        /// through Add Source > PostgreSQL and its Save, its tables read by Refresh (its `-rd` request run as the agent runs it).
        /// </summary>
        static int PgTable(string table)
        {
            using (var c = new Npgsql.NpgsqlConnection($"Host=127.0.0.1;Port={PgPort};Username=postgres;Database=postgres;Pooling=false"))
            {
                c.Open();
                if (new Npgsql.NpgsqlCommand($"SELECT 1 FROM pg_database WHERE datname = '{PgDb}'", c).ExecuteScalar() == null)
                    new Npgsql.NpgsqlCommand($"CREATE DATABASE {PgDb}", c).ExecuteNonQuery();
            }
            using (var c = new Npgsql.NpgsqlConnection($"Host=127.0.0.1;Port={PgPort};Username=postgres;Database={PgDb};Pooling=false"))
            {
                c.Open();
                new Npgsql.NpgsqlCommand("CREATE TABLE IF NOT EXISTS orders (orderid int, customerid int, amount numeric(10,2), orderdate date); CREATE TABLE IF NOT EXISTS customers (customerid int, name varchar(40)); INSERT INTO customers SELECT g, 'c' || g FROM generate_series(1, 3) g WHERE NOT EXISTS (SELECT 1 FROM customers)", c).ExecuteNonQuery();
            }
            if (!Default.dicDataSource.Values.Any(d => d.vDataSource_Name == "MtPg"))
            {
                onDialog = f =>
                {
                    if (!(f is CTDataSPostgres) || f.Tag != null) return f is CTDataSPostgres;
                    f.Tag = "filled";
                    Func<string, TextBox> box = n => (TextBox)f.Controls.Find(n, true).Single();
                    box("tAlias").Text = "MtPg"; box("tServerName").Text = "127.0.0.1"; box("tPort").Text = PgPort; box("Database").Text = PgDb;
                    ((StandardLogin)f.Controls.Find("loginComponent", true).Single()).Username = "postgres";
                    f.BeginInvoke(new Action(() => ((Button)f.Controls.Find("bSave", true).Single()).PerformClick()));
                    return true;
                };
                Call("postgresToolStripMenuItem_Click", main, EventArgs.Empty);
                onDialog = null;
                Pump();
            }
            string key = Default.dicDataSource.Values.Single(d => d.vDataSource_Name == "MtPg").vDataSource_Key.ToString();
            var src = Field<TreeViewFast>("tvwSourceTables");
            src.SelectedNode = src.Nodes[key];
            Scalar(StandIn.Connection("EvveRoMetadata"), "UPDATE [AgentDevice] SET [LastRun] = GETDATE() WHERE AgentDevice_Key = @d; SELECT 1", ("@d", DSConstantArea.EnvrmDeviceKey));   // the agent's heartbeat
            main.bDsRefresh_Click(main, EventArgs.Empty);
            CommandLineTests.RunRequest("-rd " + key);
            Func<TreeNode> listed = () => { src.Nodes[key].Expand(); return src.Nodes[key].Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Name.EndsWith("." + table)); };
            var wait = System.Diagnostics.Stopwatch.StartNew();
            AsWindow(() =>
            {
                while (listed() == null && wait.Elapsed.TotalSeconds < 90)
                {
                    Pump(200);
                    try { Call("DisplayNotificationAction"); } catch (TargetInvocationException) { }   // as the window's notification poll takes the reply
                }
            });
            src.SelectedNode = listed();
            Pump();
            int before = Default.dicStatement.Keys.DefaultIfEmpty(0).Max();
            answers.Enqueue(DialogResult.OK);    // "... already exists. Add it as ...(n)?" when the model holds one
            Call("bDsAddTable_Click", main, EventArgs.Empty);
            Pump();
            answers.Clear();   // that answer unused when there was no such table
            var added = Default.dicStatement.Values.Where(st => st.vStatement_ID > before && st.vStatement_DataSource_Key.ToString() == key).ToList();
            Assert.True(added.Count == 1, string.Join("\n", dialogs));
            return added[0].vStatement_ID;
        }

        [Fact]
        public void AddTable_PutsTheSourceTableIntoTheWarehouseModel()
        {
            Main();
            int id = AddTable();
            Assert.True(Default.dicStatement[id].Work_UI_IsEditing);
        }

        [Fact]
        public void Design_WritesTheKeyColumn()
        {
            Main();
            int id = AddTable();
            Call("ConfirmMain");
            Select(id);
            // The Design dialog: the first column ticked as Key+, then its Save; Name (a name the metadata brackets) is listed too.
            bool opened = false, named = false;
            onDialog = f =>
            {
                if (!(f is DSDesign) || f.Tag != null) return f is DSDesign;
                f.Tag = "edited";
                opened = true;
                var grid = (DataGridView)f.Controls.Find("dgvFields", true).Single();
                named = grid.Rows.Cast<DataGridViewRow>().Any(r => "Name".Equals(r.Cells["fieldCol"].Value));
                grid.CurrentCell = grid.Rows[0].Cells["PKSeqTarget"];
                grid.Rows[0].Cells["PKSeqTarget"].Value = true;   // the box ticked, then its content-click handler
                typeof(DSDesign).GetMethod("dgvFields_CellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(f, new object[] { grid, new DataGridViewCellEventArgs(grid.Columns["PKSeqTarget"].Index, 0) });
                grid.CurrentCell = grid.Rows[0].Cells["typeCol"];   // bigint picked in its Dw Data Type drop-down, then another cell clicked
                grid.BeginEdit(true);
                ((ComboBox)grid.EditingControl).SelectedItem = "bigint";
                grid.CurrentCell = grid.Rows[0].Cells["xpressCol"];
                f.BeginInvoke(new Action(() => ((Button)f.Controls.Find("btnConfirmEdit", true).Single()).PerformClick()));
                return true;
            };
            Call("Design_Click", main, EventArgs.Empty);
            onDialog = null;
            Pump();
            string key = Default.dicStatement[id].vStatement_LoadUKColumns;
            Assert.True(opened, "Design enabled: " + Field<Button>("b_Design").Enabled + ", columns: " + Default.dicStatement[id].vStamentColumnsList.Count);
            Assert.True(named);
            Assert.False(string.IsNullOrEmpty(key), string.Join("\n", dialogs));
            Assert.True(Field<Button>("bSaveall").Enabled && Field<Button>("bSaveall").Text.Contains("*"), "Save: " + Field<Button>("bSaveall").Text);
            // Design opened again shows the key and the type it wrote
            object shown = null, type = null;
            onDialog = f =>
            {
                if (!(f is DSDesign) || f.Tag != null) return f is DSDesign;
                f.Tag = "seen";
                shown = ((DataGridView)f.Controls.Find("dgvFields", true).Single()).Rows[0].Cells["PKSeqTarget"].Value;
                type = ((DataGridView)f.Controls.Find("dgvFields", true).Single()).Rows[0].Cells["typeCol"].Value;
                f.BeginInvoke(new Action(() => ((Button)f.Controls.Find("btnCancelEdit", true).Single()).PerformClick()));
                return true;
            };
            Call("Design_Click", main, EventArgs.Empty);
            onDialog = null;
            Pump();
            Assert.Equal(true, shown);
            Assert.Equal("bigint", type);
            SaveAll();
            Assert.Equal(key.Replace("[", "").Replace("]", ""), Md("SELECT LoadPKColumns FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND VersionSequential = 0", id)?.ToString());
            Assert.Equal("Id bigint", Scalar(StandIn.Connection("EvveRoDW"), "SELECT COLUMN_NAME + ' ' + DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @t AND ORDINAL_POSITION = 1",
                ("@t", Default.dicStatement[id].vStatement_Name_Statement)));   // and Save built the warehouse table with it
        }

        /// <summary>bigint picked for Id in Design and the dialog cancelled; Design opened again and confirmed as it shows: Id keeps its type.</summary>
        [Fact]
        public void Design_TypeCancelledThenConfirmed_KeepsTheColumnsType()
        {
            Main();
            int id = AddTable();
            Call("ConfirmMain");
            Select(id);
            onDialog = f =>
            {
                if (!(f is DSDesign) || f.Tag != null) return f is DSDesign;
                f.Tag = "cancelled";
                var grid = (DataGridView)f.Controls.Find("dgvFields", true).Single();
                grid.CurrentCell = grid.Rows[0].Cells["typeCol"];   // bigint picked in its Dw Data Type drop-down, another cell clicked, then Cancel
                grid.BeginEdit(true);
                ((ComboBox)grid.EditingControl).SelectedItem = "bigint";
                grid.CurrentCell = grid.Rows[0].Cells["xpressCol"];
                f.BeginInvoke(new Action(() => ((Button)f.Controls.Find("btnCancelEdit", true).Single()).PerformClick()));
                return true;
            };
            Call("Design_Click", main, EventArgs.Empty);
            object shown = null;
            onDialog = f =>
            {
                if (!(f is DSDesign) || f.Tag != null) return f is DSDesign;
                f.Tag = "confirmed";
                shown = ((DataGridView)f.Controls.Find("dgvFields", true).Single()).Rows[0].Cells["typeCol"].Value;
                f.BeginInvoke(new Action(() => ((Button)f.Controls.Find("btnConfirmEdit", true).Single()).PerformClick()));
                return true;
            };
            Call("Design_Click", main, EventArgs.Empty);
            onDialog = null;
            Pump();
            Assert.Equal("int", shown);
            SaveAll();
            Assert.Equal("int", Md("SELECT TargetType FROM [StatementColumn] WHERE Entity_Key = 1 AND StatementID = @id AND SourceColumnName = 'Id'", id)?.ToString());
        }

        /// <summary>Key+ ticked on a varchar(max) column and its "PK cannot use varchar(max)" prompt answered Cancel, then Key+ on Id: the key saved is Id alone.</summary>
        [Fact]
        public void Design_KeyOnAVarcharMaxColumnCancelled_KeepsTheOtherKey()
        {
            Main();
            Scalar(StandIn.Connection("EvveRoDW"), "IF OBJECT_ID('dbo.MtWide') IS NULL EXEC('CREATE TABLE dbo.MtWide (Id int, Note nvarchar(max))'); SELECT 1");
            RefreshWarehouseSource("MtWide", false);
            var src = Field<TreeViewFast>("tvwSourceTables");
            src.Nodes["1"].Expand();
            Pump();
            DwTree.Nodes["1"].Expand();   // the warehouse model in view
            src.SelectedNode = src.Nodes["1"].Nodes["MtWide"];
            Pump();
            int before = Default.dicStatement.Keys.DefaultIfEmpty(0).Max();
            answers.Enqueue(DialogResult.OK);    // "... already exists. Add it as ...(n)?" when the model holds one
            Call("bDsAddTable_Click", main, EventArgs.Empty);
            Pump();
            answers.Clear();
            int id = Default.dicStatement.Values.Single(st => st.vStatement_ID > before && st.vStatement_Name_Statement.StartsWith("MtWide")).vStatement_ID;
            Call("ConfirmMain");
            Select(id);
            bool stayedOpen = false;
            onDialog = f =>
            {
                if (!(f is DSDesign) || f.Tag != null) return f is DSDesign;
                f.Tag = "edited";
                var grid = (DataGridView)f.Controls.Find("dgvFields", true).Single();
                var click = typeof(DSDesign).GetMethod("dgvFields_CellContentClick", BindingFlags.NonPublic | BindingFlags.Instance);
                Action<string> tick = name =>
                {
                    var row = grid.Rows.Cast<DataGridViewRow>().Single(r => name.Equals(r.Cells["fieldCol"].Value));
                    grid.CurrentCell = row.Cells["PKSeqTarget"];
                    row.Cells["PKSeqTarget"].Value = true;   // the box ticked, then its content-click handler
                    click.Invoke(f, new object[] { grid, new DataGridViewCellEventArgs(grid.Columns["PKSeqTarget"].Index, row.Index) });
                };
                f.BeginInvoke(new Action(() =>
                {
                    answers.Enqueue(DialogResult.Cancel);   // "PK cannot use varchar(max). ..." answered Cancel
                    tick("Note");
                    tick("Id");
                    ((Button)f.Controls.Find("btnConfirmEdit", true).Single()).PerformClick();
                    if (f.Visible) { stayedOpen = true; ((Button)f.Controls.Find("btnCancelEdit", true).Single()).PerformClick(); }
                }));
                return true;
            };
            Call("Design_Click", main, EventArgs.Empty);
            onDialog = null;
            Pump();
            Assert.False(stayedOpen, "Design's confirm failed");
            SaveAll();
            Assert.Equal("Id", Md("SELECT LoadPKColumns FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id AND VersionSequential = 0", id)?.ToString().Replace("[", "").Replace("]", ""));
        }

        [Fact]
        public void Design_KeepsTheTypeOfADecimalColumn()
        {
            // The Design dialog: decimal(18,0) picked in amount's Dw Data Type drop-down (numeric(10,2) from the source), another cell clicked, then its Save.
            int id = DesignColumn("orders", "amount", (f, grid, row) =>
            {
                grid.CurrentCell = row.Cells["typeCol"];
                grid.BeginEdit(true);
                ((ComboBox)grid.EditingControl).SelectedItem = "decimal(18,0)";
                answers.Enqueue(DialogResult.Yes);   // "Changed data type ... Overwrite T-SQL to: TRY_CONVERT(...)?" as the other cell is clicked
                grid.CurrentCell = row.Cells["xpressCol"];
            });
            Assert.Equal("decimal(18,0)", Md("SELECT TargetType FROM [StatementColumn] WHERE Entity_Key = 1 AND StatementID = @id AND SourceColumnName = 'amount'", id));
            Assert.Equal("18,0", Scalar(StandIn.Connection("EvveRoDW"), "SELECT CONCAT(NUMERIC_PRECISION, ',', NUMERIC_SCALE) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @t AND COLUMN_NAME = 'amount'",
                ("@t", Default.dicStatement[id].vStatement_Name_Statement)));   // and Save built the warehouse column with it
        }

        [Fact]
        public void Design_OpensOnACreatedTableAfterItsSave()
        {
            Main();
            int id = Table();
            SaveAll();   // Parse on: the table's columns are mapped and its warehouse table made
            Assert.Equal(1, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoDW"), "SELECT count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @t AND COLUMN_NAME = 'Id'",
                ("@t", Default.dicStatement[id].vStatement_Name_Statement))));
            Select(id);
            bool opened = false;
            onDialog = f =>
            {
                if (!(f is DSDesign) || f.Tag != null) return f is DSDesign;
                f.Tag = "seen";
                opened = true;
                f.BeginInvoke(new Action(() => ((Button)f.Controls.Find("btnCancelEdit", true).Single()).PerformClick()));
                return true;
            };
            AsWindow(() => Call("Design_Click", main, EventArgs.Empty));   // Design in the same session as the Save
            onDialog = null;
            Pump();
            Assert.True(opened, string.Join("\n", dialogs));
        }

        /// <summary>Close with the new table unsaved, "Leave without saving ?" answered No: the window stays and goes on as it was (its poll, the shared token).</summary>
        [Fact]
        public void Close_AnsweredNo_LeavesTheWindowRunning()
        {
            Main();
            Table();
            var poll = Field<Timer>("tNotificationandAccessControl");
            poll.Start();   // as the start leaves it
            if (Default.cancelToken.IsCancellationRequested) Default.cancelToken = new System.Threading.CancellationTokenSource();   // as the next refresh renews a cancelled one
            answers.Clear();   // Table()'s answer when no edit was left
            answers.Enqueue(DialogResult.No);   // "Leave without saving ?"
            Call("Form_Close_Click", main, EventArgs.Empty);
            Pump();
            Assert.False(main.IsDisposed, string.Join("\n", dialogs));
            Assert.Contains(dialogs, d => d.Contains("Leave without saving"));
            Assert.True(poll.Enabled);
            Assert.False(Default.cancelToken.IsCancellationRequested);
        }

        /// <summary>Import Structure of a file with two scripts naming a table each (type 5): each gets its table's statement id.</summary>
        [Fact]
        public void Import_GivesEachScriptItsTablesStatementId()
        {
            Main();
            int orders = PgTable("orders");
            Call("ConfirmMain");
            int customers = PgTable("customers");
            Call("ConfirmMain");
            SaveAll();
            int key = Convert.ToInt32(Md("SELECT COALESCE(MAX(Script_Key), 0) + 1 FROM [Script] WHERE Entity_Key = 1 AND [Type] = 5", 0));
            string file = Path.Combine(Path.GetTempPath(), $"mt_import_{key}.sql");
            File.WriteAllText(file, $@"INSERT INTO [Script] ([Entity_Key],[Script_Key],[Type],[ScriptName],[SPName],[Desc],[SPParameters],[Enabled],[Status],[timeout]) VALUES (1, {key}, 5, N'Mt orders', 'SP_5', '', N'{Default.dicStatement[orders].vStatement_Name_Statement},a', 0, 0, 0);
INSERT INTO [Script] ([Entity_Key],[Script_Key],[Type],[ScriptName],[SPName],[Desc],[SPParameters],[Enabled],[Status],[timeout]) VALUES (1, {key + 1}, 5, N'Mt customers', 'SP_5', '', N'{Default.dicStatement[customers].vStatement_Name_Statement},b', 0, 0, 0);");
            try
            {
                fileToOpen = file;
                Call("importStructureToolStripMenuItem_Click", main, EventArgs.Empty);
                Pump();
                Assert.Equal($"1{orders},a", Md($"SELECT SPParameters FROM [Script] WHERE Entity_Key = 1 AND [Type] = 5 AND Script_Key = {key}", 0));
                Assert.Equal($"1{customers},b", Md($"SELECT SPParameters FROM [Script] WHERE Entity_Key = 1 AND [Type] = 5 AND Script_Key = {key + 1}", 0));
            }
            finally
            {
                Md($"DELETE FROM [Script] WHERE Entity_Key = 1 AND [Type] = 5 AND Script_Key >= {key}", 0);
                main.Dispose();   // the import ran the window's start again: the next test opens entity 1 in a window of its own
            }
        }
        /// <summary>
        /// Export Structure of entity 1 in the export mode ("Export all entity structures" ticked: the tables and the jobs), then
        /// Import Structure of its file into a new entity (reserved as the entity list's New does, given its ID and opened): that entity's key.
        /// </summary>
        static string ExportedIntoANewEntity()
        {
            Call("exportStructureToolStripMenuItem_Click", main, EventArgs.Empty);
            Pump();
            ((CheckBox)typeof(DSMain).GetProperty("bringJobs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)).Checked = true;
            Call("ExportStructure_Click", main, EventArgs.Empty);
            Pump();
            string shown = dialogs.FirstOrDefault(d => d.Contains("Structure exported to :")) ?? string.Join("\n", dialogs);
            string file = shown.Substring(shown.IndexOf("Structure exported to :") + 23).Split('|', '\n')[0].Split(' ')[0].Trim();
            Assert.True(File.Exists(file), shown);
            string key = Default.NewEntityKey();
            Md($@"UPDATE [Entity] SET EntityID = N'MT{key}', Enabled = 1 WHERE Entity_Key = {key};
                INSERT INTO [EntityUser] ([Entity_Key],[EntityID],[User_Key],[ActiveAt]) VALUES ({key}, N'MT{key}', 1, getdate());", 0);
            StandIn.OpenEntity(key);
            fileToOpen = file;
            Call("importStructureToolStripMenuItem_Click", main, EventArgs.Empty);
            Pump();
            return key;
        }

        /// <summary>A table whose tag and row metadata hold an apostrophe, exported and imported: the imported table keeps both texts.</summary>
        [Fact]
        public void ExportAndImport_KeepsATableTagWithAnApostrophe()
        {
            Main();
            int id = Table();
            string name = Default.dicStatement[id].vStatement_Name_Statement;
            Default.dicStatement[id].vStatement_Tag = "Sales's";   // the table's tag and row metadata texts, which Save All writes with it
            Default.dicStatement[id].vStatement_RowMetadata = "owner's note";
            SaveAll();
            try
            {
                string key = ExportedIntoANewEntity();
                Assert.Equal("Sales's|owner's note", Md($"SELECT CONCAT([Tag], '|', [RowMetadata]) FROM [Statement] WHERE Entity_Key = {key} AND Name_Statement = N'{name}' AND VersionSequential = 0", id)?.ToString());
            }
            finally { main.Dispose(); }   // the window now shows the new entity: the next test opens entity 1 in a window of its own
        }

        /// <summary>A job with no agent device, exported and imported: the imported entity has the job, still with no device.</summary>
        [Fact]
        public void ExportAndImport_KeepsAJobWithNoAgentDevice()
        {
            Main();
            int job = LoadTests.Job + 3;
            Md($"INSERT INTO [Job] ([Entity_Key],[Job_Key],[Name_Job],[Enabled],[EntityID],[AllTables],[AgentDevice_Key]) VALUES (1, {job}, N'Export job D', 1, N'1', 0, NULL);", 0);
            try
            {
                string key = ExportedIntoANewEntity();
                Assert.Equal("1|", Md($"SELECT CONCAT(count(*), '|', MAX(AgentDevice_Key)) FROM [Job] WHERE Entity_Key = {key} AND Name_Job = N'Export job D'", 0)?.ToString());
            }
            finally
            {
                Md($"DELETE FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {job};", 0);
                main.Dispose();   // the window now shows the new entity: the next test opens entity 1 in a window of its own
            }
        }

        /// <summary>A job with a Python step (its script's Type is the step's, 9), exported and imported: the imported step names its imported script.</summary>
        [Fact]
        public void ExportAndImport_KeepsAPythonStepsScript()
        {
            Main();
            int job = LoadTests.Job + 4;
            Md($@"INSERT INTO [Job] ([Entity_Key],[Job_Key],[Name_Job],[Enabled],[EntityID],[AllTables],[AgentDevice_Key]) VALUES (1, {job}, N'Export job E', 1, N'1', 0, -1);
                INSERT INTO [Script] ([Entity_Key],[Script_Key],[Type],[ScriptName],[SPName],[Desc],[SPParameters],[Enabled],[Status],[timeout]) VALUES (1, {job}, 9, N'Export py', 'SP_9', '', N'print(1)', 0, 0, 0);
                INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[Statement_ID],[Script_Key],[LineID],[Type],[Enabled],[Status]) VALUES (1, {job}, NULL, {job}, 1, 9, 1, 0);", 0);
            try
            {
                string key = ExportedIntoANewEntity();
                Assert.Equal("Export py", Md($@"SELECT STRING_AGG(c.ScriptName, ',') FROM [JobStep] s INNER JOIN [Job] j ON j.Entity_Key = s.Entity_Key AND j.Job_Key = s.Job_Key
                    LEFT JOIN [Script] c ON c.Entity_Key = s.Entity_Key AND c.Script_Key = s.Script_Key AND c.[Type] = s.[Type] WHERE j.Entity_Key = {key} AND j.Name_Job = N'Export job E'", 0)?.ToString());
            }
            finally
            {
                Md($"DELETE FROM [JobStep] WHERE Entity_Key = 1 AND Job_Key = {job}; DELETE FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {job}; DELETE FROM [Script] WHERE Entity_Key = 1 AND Script_Key = {job} AND [Type] = 9;", 0);
                main.Dispose();   // the window now shows the new entity: the next test opens entity 1 in a window of its own
            }
        }

        /// <summary>Design: Force ticked on a text column: its expression becomes the varchar(max) cast, and Save All writes it.</summary>
        [Fact]
        public void Design_ForceSetsTheVarcharMaxCast()
        {
            int id = DesignColumn("customers", "name", (f, grid, row) =>
            {
                grid.CurrentCell = row.Cells["Force"];
                row.Cells["Force"].Value = "1";   // the box ticked, then its content-click handler
                typeof(DSDesign).GetMethod("dgvFields_CellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(f, new object[] { grid, new DataGridViewCellEventArgs(grid.Columns["Force"].Index, row.Index) });
            });
            Assert.Equal("TRY_CAST([name] AS varchar(max))", Md("SELECT TransformSQL FROM [StatementColumn] WHERE Entity_Key = 1 AND StatementID = @id AND SourceColumnName = 'name'", id)?.ToString());
        }

        // A PostgreSQL source table put into the model and Design opened on it: edit changes the column's row, then the
        // dialog's Save, then Save All. Gives the statement's id.
        int DesignColumn(string table, string column, Action<Form, DataGridView, DataGridViewRow> edit)
        {
            Main();
            int id = PgTable(table);
            Call("ConfirmMain");
            Select(id);
            onDialog = f =>
            {
                if (!(f is DSDesign) || f.Tag != null) return f is DSDesign;
                f.Tag = "edited";
                var grid = (DataGridView)f.Controls.Find("dgvFields", true).Single();
                var row = grid.Rows.Cast<DataGridViewRow>().Single(r => column.Equals(r.Cells["fieldCol"].Value));
                f.BeginInvoke(new Action(() =>
                {
                    edit(f, grid, row);
                    ((Button)f.Controls.Find("btnConfirmEdit", true).Single()).PerformClick();
                }));
                return true;
            };
            Call("Design_Click", main, EventArgs.Empty);
            onDialog = null;
            Pump();
            SaveAll();
            return id;
        }
    }
}
