// The warehouse model (jobs.md §4 jobs 31-43, 48, 76-77): DSMain opened headless on entity 1 as the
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
        const int SeedId = 9731;
        static DSMain main;
        static readonly List<string> dialogs = new List<string>();
        static readonly Queue<DialogResult> answers = new Queue<DialogResult>();
        static string fileToOpen;

        /// <summary>Entity 1 and its main window, opened once; a table of the warehouse source (1) of our own.</summary>
        static DSMain Main(params (int, string)[] more)
        {
            // Entity 1 is (re)opened each time: a save elsewhere moves its version, and the program then
            // refuses the edit lock until the metadata is loaded again.
            StandIn.OpenEntity();
            Default.vUser_Key = "1";   // the seeded admin, as the login sets it
            // The seeded entity has no licence code (trial, 0), which ControlUIBlockUse takes as the
            // read-only BasicShare plan (no Save All): the model is edited as an entity licensed "en".
            Default.vEntity_License = 6;
            Seed(SeedId, "MtSeed");
            foreach (var (id, name) in more) Seed(id, name);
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
            // nothing left in edit, as after the user's last Confirm
            typeof(DSMain).GetProperty("Editmode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, 0);
            typeof(DSMain).GetProperty("StatementModify", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, false);
            return main;
        }

        /// <summary>A table of our own on the warehouse source (1), as Create Table leaves it, unless already loaded.</summary>
        static void Seed(int id, string name)
        {
            if (!Default.dicStatement.ContainsKey(id))
                Default.dicStatement.Add(id, new DSStatement
                {
                    vStatement_Entity_Key = 1, vStatement_ID = id, vStatement_Name_Statement = name, vStatement_SQLStatement = "SELECT 1 AS Id",
                    ActiveFilterColumnsName = "", vStatement_LoadUKColumns = "", LoadOperatorDelta = "", LoadConstantDelta = "", vStatement_LoadType = "1",
                    vStatement_SourceTargetColumns = "", vStatement_DataSource_Key = 1, vStatement_ObjectType = 1, TargetTableName = name, TargetSchemaName = "",
                });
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
            TreeNode root = DwTree.Nodes["1"];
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
            DwTree.SelectedNode = DwTree.Nodes["1"];
            Pump();
            Field<Button>("b_Add").Enabled = true;
            int before = Default.dicStatement.Count;
            Call("AddObject", "table");
            Pump();
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
            var added = Default.dicStatement.Values.Single(s => s.vStatement_ID == Default.dicStatement.Keys.Max());
            Assert.Equal(before + 1, Default.dicStatement.Count);
            Assert.StartsWith("New Target Table", added.vStatement_Name_Statement);
            Assert.True(added.Work_UI_IsEditing);
            Assert.NotNull(DwTree.Nodes["1"].Nodes[added.vStatement_ID.ToString()]);
            DwTree.SelectedNode?.EndEdit(true);
        }

        [Fact]
        public void Confirm_KeepsValidSqlAndRefusesInvalid()
        {
            Main();
            Select(SeedId);
            Field<RadioButton>("rLTRPC").Checked = true;   // loads All
            var query = Field<RichTextBox>("TQuery");
            query.Text = "SELECT 2 AS Id";
            Assert.True((bool)Call("ConfirmMain"));
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
            Assert.Equal("SELECT 2 AS Id", Default.dicStatement[SeedId].vStatement_SQLStatement);
            query.Text = "SELECT FROM WHERE 2 Id";
            Call("ConfirmMain");
            Assert.Equal("SELECT 2 AS Id", Default.dicStatement[SeedId].vStatement_SQLStatement);
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
        }

        [Fact]
        public void LoadMode_AppendIsKeptOnConfirm()
        {
            Main();
            Select(SeedId);
            Field<RadioButton>("rLTAPP").Checked = true;
            Pump();
            Call("ConfirmMain");
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
            Assert.Equal("4", Default.dicStatement[SeedId].vStatement_LoadType);
            Field<RadioButton>("rLTRPC").Checked = true;
            Call("ConfirmMain");
            Assert.Equal("1", Default.dicStatement[SeedId].vStatement_LoadType);
        }

        [Fact]
        public void LoadMode_ReplaceWithoutControlColumnIsRefused()
        {
            Main();
            Select(SeedId);
            Field<RadioButton>("rLTRPC").Checked = true;
            Field<RadioButton>("rLTRWC").Checked = true;
            Field<ComboBox>("cUpdatedate").Text = "";
            Pump();
            Call("ConfirmMain");
            Assert.Contains(dialogs, d => d.Contains("Please enter the control fields"));
            Assert.Equal("1", Default.dicStatement[SeedId].vStatement_LoadType);
            Field<RadioButton>("rLTRPC").Checked = true;
        }

        /// <summary>The seeded table confirmed as loading All, then "Save All" (bSaveall → SaveAllAction).</summary>
        static void SaveAll()
        {
            Select(SeedId);
            Field<RadioButton>("rLTRPC").Checked = true;
            Call("ConfirmMain");
            Assert.True((bool)Call("SaveAllAction"), string.Join("\n", dialogs));
            Pump();
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
        }

        [Fact]
        public void SaveAll_WritesTheConfirmedTableToTheMetadata()
        {
            Main();
            SaveAll();
            Assert.Equal("MtSeed", Scalar(StandIn.Connection("EvveRoMetadata"),
                "SELECT Name_Statement FROM [Statement] WHERE Entity_Key = 1 AND StatementID = @id", ("@id", SeedId)));
            Assert.True(Default.dicStatement.ContainsKey(SeedId));
        }

        [Fact]
        public void Export_WritesTheTableIntoTheStructureScript()
        {
            Main();
            SaveAll();
            var ets = new ds.tools.lib.EntityStructure { entity_key = 1, entity_id = Default.vEntity_EntityID, user_key = int.Parse(Default.vUser_Key), user_name = DSSecurity.User_UserName, ischecked = true };
            ets.DatasourceStructures.Add(new ds.tools.lib.DatasourceStructure { datasource_key = 1, ischecked = true,
                ObjectStructures = { new ds.tools.lib.ObjectStructure { object_id = SeedId, object_type = ds.tools.lib.DSObjectType.Table, ischecked = true } } });
            string file = DSExport.Export(Newtonsoft.Json.JsonConvert.SerializeObject(ets), false, false);
            Assert.True(File.Exists(file), file);
            Assert.Contains("MtSeed", File.ReadAllText(file));
        }

        [Fact]
        public void SyncViews_FindsTheWarehouseViewMissingFromTheModel()
        {
            Main();
            Scalar(StandIn.Connection("EvveRoDW"), "IF OBJECT_ID('dbo.MtView') IS NULL EXEC('CREATE VIEW dbo.MtView AS SELECT 1 AS Id'); SELECT 1");
            Default.dicDW.Clear(); Default.dicETL.Clear(); Default.dicMergeETL.Clear();
            // "Synchronize Views": the -gdwv request, answered here in-process as the started instance
            // answers it (Default.GetDwViews), then the comparison of DSSync.
            long key = (long)Call("RemoteSelectDwViews");
            typeof(Default).GetMethod("GetDwViews", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 1, DSInstanceControl.DSProcessRunID });
            var sync = new DSSync { ProtocolKey = key };
            var run = sync.StartSync();
            while (!run.IsCompleted) Pump(1);
            Assert.NotEqual(ds.tools.lib.SyncAction.None, run.Result);
            Assert.Contains(Default.dicDW.Keys, k => k.IndexOf("mtview", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        [Fact]
        public void PreviewDw_ShowsTheWarehouseRows()
        {
            Main();
            Scalar(StandIn.Connection("EvveRoDW"), "IF OBJECT_ID('dbo.MtSeed') IS NULL SELECT 7 AS Id INTO dbo.MtSeed; SELECT 1");
            Select(SeedId);
            var preview = new DSPreviewDw(DwTree);
            preview.Show();
            Pump();
            var grid = preview.Controls.Find("PreviewShow", true).OfType<DataGridView>().Single();
            Assert.True(dialogs.Count == 0, string.Join("\n", dialogs));
            Assert.True(grid.Rows.Count >= 1);
            preview.Close();
        }

        [Fact]
        public void Freeze_MarksTheTableFrozen()
        {
            Main((9734, "MtFrz"));
            Select(9734);
            answers.Enqueue(DialogResult.Yes);   // "Confirm changes and Freeze ...?"
            Call("FreezeTable1_Click", main, EventArgs.Empty);
            Pump();
            Assert.Equal(1, Default.dicStatement[9734].Work_Ctrl_isFreeze);
            Assert.True(Default.dicStatement[9734].Work_UI_IsEditing);
        }

        [Fact]
        public void Rename_RenamesTheTableInTheModel()
        {
            Main((9733, "MtRen"));
            TreeNode node = Select(9733);
            Field<Button>("b_Rename").Enabled = true;
            Call("Rename_Click", main, EventArgs.Empty);   // F2: the label opens for editing
            Pump();
            var editor = typeof(TreeView).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => typeof(TextBoxBase).IsAssignableFrom(f.FieldType)).Select(f => (TextBoxBase)f.GetValue(DwTree)).First(t => t != null);
            editor.Text = "MtRenamed";
            answers.Enqueue(DialogResult.No);    // "Rename this table in the data warehouse now?"
            // the label typed in and Enter pressed: the tree raises AfterLabelEdit with it
            Call("tvwDWTables_AfterLabelEdit", DwTree, new NodeLabelEditEventArgs(node, editor.Text));
            Pump();
            Assert.True(Default.dicStatement[9733].vStatement_Name_Statement == "MtRenamed", string.Join("\n", dialogs));
        }

        [Fact]
        public void Delete_RemovesTheTableFromTheModel()
        {
            Main((9732, "MtDel"));
            Select(9732);
            Field<Button>("b_Delete").Enabled = true;
            answers.Enqueue(DialogResult.Yes);   // "Confirm Deletion (MtDel)?"
            answers.Enqueue(DialogResult.No);    // "Delete the data warehouse physical Table as well?"
            Call("Delete_Click", main, EventArgs.Empty);
            Pump();
            Assert.False(Default.dicStatement.ContainsKey(9732), string.Join("\n", dialogs));
            Assert.Null(DwTree.Nodes["1"].Nodes["9732"]);
        }

        [Fact]
        public void Duplicate_AddsACopyOfTheTable()
        {
            Main((9735, "MtDup"));
            Select(9735);
            Field<Button>("b_Duplicate").Enabled = true;
            answers.Enqueue(DialogResult.Yes);   // "Confirm changes and Duplicate Object?" when the selection left edits, then
            answers.Enqueue(DialogResult.Yes);   // "Duplicate this table in the data warehouse now?"
            Call("Duplicate_Click", main, EventArgs.Empty);
            Pump();
            Assert.True(Default.dicStatement.Values.Any(s => s.vStatement_Name_Statement.StartsWith("MtDup - Copy")), string.Join("\n", dialogs) + " names=" + string.Join(",", Default.dicStatement.Values.Select(s => s.vStatement_Name_Statement)));
        }

        [Fact]
        public void ChangeToView_MakesTheTableAView()
        {
            Main((9736, "MtConv"));
            Select(9736);
            Call("changeToViewToolStripMenuItem_Click", main, EventArgs.Empty);
            Pump();
            Assert.Equal((int)ds.tools.lib.DSObjectType.View, Default.dicStatement[9736].vStatement_ObjectType);
            Assert.Equal(DSMain.Iconcode_DS_View, DwTree.Nodes["1"].Nodes["9736"].ImageIndex);
            // the warehouse script done, the handler saves all in the background: the view reaches the metadata
            const string saved = "SELECT count(*) FROM [Statement] WHERE Entity_Key = 1 AND StatementID = 9736 AND ObjectType = 7 AND VersionSequential = 0";
            var wait = System.Diagnostics.Stopwatch.StartNew();
            while (Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"), saved)) == 0 && wait.Elapsed.TotalSeconds < 60) Pump(20);
            Pump(300);   // and the model is read back
            Assert.Equal(1, Convert.ToInt32(Scalar(StandIn.Connection("EvveRoMetadata"), saved)));
        }

        [Fact]
        public void Search_SelectsTheFirstMatch()
        {
            Main();
            DwTree.Nodes["1"].Expand();   // the warehouse tables in view
            Pump();
            Call("bSearch_Click", main, EventArgs.Empty);
            var box = Field<TextBox>("tSearch");
            box.Text = "MtSeed";
            Call("tSearch_KeyDown", box, new KeyEventArgs(Keys.Return));
            Pump();
            var found = new List<TreeNode>();
            var todo = new Stack<TreeNode>(DwTree.Nodes.Cast<TreeNode>().Concat(Field<TreeViewFast>("tvwSourceTables").Nodes.Cast<TreeNode>()));
            while (todo.Count > 0) { var n = todo.Pop(); if (n.BackColor == System.Drawing.Color.Green) found.Add(n); foreach (TreeNode k in n.Nodes) todo.Push(k); }
            TreeNode current = Assert.Single(found);   // the first match, in green and selected
            Assert.Contains("MTSEED", current.Text.ToUpper());
            Assert.Same(current, current.TreeView.SelectedNode);
            Assert.Contains(DwTree.Nodes["1"].Nodes[SeedId.ToString()].BackColor, new[] { System.Drawing.Color.Green, System.Drawing.Color.LightGreen });
        }

        [Fact]
        public void Import_RunsAnExportedStructureScript()
        {
            Main();
            SaveAll();
            var ets = new ds.tools.lib.EntityStructure { entity_key = 1, entity_id = Default.vEntity_EntityID, user_key = 1, user_name = DSSecurity.User_UserName, ischecked = true };
            ets.DatasourceStructures.Add(new ds.tools.lib.DatasourceStructure { datasource_key = 1, ischecked = true,
                ObjectStructures = { new ds.tools.lib.ObjectStructure { object_id = SeedId, object_type = ds.tools.lib.DSObjectType.Table, ischecked = true } } });
            string file = DSExport.Export(Newtonsoft.Json.JsonConvert.SerializeObject(ets), false, false);
            object before = Scalar(StandIn.Connection("EvveRoMetadata"), "SELECT count(*) FROM [Statement] WHERE Name_Statement = 'MtSeed' AND VersionSequential = 0");

            var import = new DSImport();
            import.Show();
            var dialog = (OpenFileDialog)typeof(DSImport).GetField("openFileDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(import);
            fileToOpen = file;
            typeof(DSImport).GetMethod("bChoose_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(import, new object[] { import, EventArgs.Empty });
            Pump();
            Assert.True(typeof(DSImport).GetProperty("ContentScript", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(import) != null, "dlg: " + string.Join("\n", dialogs) + " open=" + string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Modal)));
            typeof(DSImport).GetMethod("bImport_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(import, new object[] { import, EventArgs.Empty });
            Pump();
            Assert.Equal(DialogResult.OK, import.DialogResult);
            object after = Scalar(StandIn.Connection("EvveRoMetadata"), "SELECT count(*) FROM [Statement] WHERE Name_Statement = 'MtSeed' AND VersionSequential = 0");
            Assert.True(Convert.ToInt32(after) > Convert.ToInt32(before), $"{before} -> {after} " + string.Join("\n", dialogs));
        }

        [Fact]
        public void AddTable_PutsTheSourceTableIntoTheWarehouseModel()
        {
            Main();
            var src = Field<TreeViewFast>("tvwSourceTables");
            TreeNode root = src.Nodes["1"];
            root.Collapse();
            root.Nodes.Clear(); root.Nodes.Add(new TreeNode("Loading...") { Name = "Loading..." });   // as the tree holds an unread source
            root.Expand();
            Pump();
            TreeNode table = root.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Name == "zLog_TableStats");   // a table the warehouse always holds
            Assert.True(table != null, string.Join(",", root.Nodes.Cast<TreeNode>().Select(n => n.Name + "=" + n.Text)) + " meta=" + string.Join(",", Default.metadataObj.Keys));
            DwTree.Nodes["1"].Expand();   // the warehouse model in view
            src.SelectedNode = table;
            Pump();
            Field<Button>("bDsAddTable").Enabled = true;
            answers.Enqueue(DialogResult.OK);    // "... already exists. Add it as ...(n)?" when the model holds one
            Call("bDsAddTable_Click", main, EventArgs.Empty);
            Pump();
            Assert.True(Default.dicStatement.Values.Any(st => st.vStatement_DataSource_Key == 1 && st.vStatement_Name_Statement.StartsWith("zLog_TableStats") && st.Work_UI_IsEditing),
                string.Join("\n", dialogs) + " names=" + string.Join(",", Default.dicStatement.Values.Select(st => st.vStatement_Name_Statement + ":" + st.vStatement_DataSource_Key + ":" + st.Work_UI_IsEditing)));
        }
    }
}
