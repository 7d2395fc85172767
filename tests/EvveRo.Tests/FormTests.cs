// Every screen opens as its opener opens it: constructed with what the opener sets first (or opened by
// clicking the main window's button or menu item that opens it), shown, its Load run
// (Application.DoEvents), then closed. An exception from InitializeComponent, Load or a handler run
// meanwhile, or an unexpected modal dialog on the way, fails the test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvveRo.CustomControls;
using EvveRo.GALVAZA.Login;
using EvveRo.GALVAZA.Mains;
using EvveRo.GALVAZA.Settings;
using EvveRo.RENBELIX;
using Xunit;

namespace EvveRo.Tests
{
    public class FormTests
    {
        static bool entityOpen;

        /// <summary>Entity 1 opened once for the screens of the main window.</summary>
        static void Entity()
        {
            StandIn.Connect();
            if (!entityOpen || Default.vEntity_Key != "1")
            {
                StandIn.OpenEntity();
                entityOpen = true;
            }
            // As Maintenance_Interface leaves them for the seeded administrator.
            Default.vUser_Key = "1";
            Default.sUser_UserType = 99;
            DSConstantArea.IsActiveInterface = false;
        }

        /// <summary>
        /// Shows the form, lets its Load and queued messages run, runs whileOpen, then closes it. A modal
        /// dialog met meanwhile (a ShowDialog of the code under test) is checked by its entry in dialogs
        /// and closed; one not named there, or an exception reaching the message loop, fails the test.
        /// askOnClose: the form asks a question as it closes (answered No).
        /// </summary>
        static void Open<T>(T form, Action<T> whileOpen = null, Dictionary<Type, Action<Form>> dialogs = null, bool askOnClose = false) where T : Form
        {
            bool closing = false;
            var errors = new List<string>();
            var seen = new HashSet<Type>();
            var handling = new HashSet<Form>();
            System.Threading.ThreadExceptionEventHandler onError = (s, e) =>
            {
                // Mono's TreeView sometimes paints a node already taken out of the main window's trees
                // (after they are rebuilt while the window is hidden): a Mono fault, written to the
                // test output, not the form's.
                if (e.Exception is NullReferenceException && e.Exception.StackTrace.Contains("System.Windows.Forms.TreeView.DrawTreeNode"))
                    Console.WriteLine("Mono TreeView paint fault: " + e.Exception.Message);
                else
                    errors.Add(e.Exception.ToString());
            };
            Application.ThreadException += onError;
            // Each check runs under a watch of its own, so a dialog the check opens is met too.
            Timer Watch()
            {
                var t = new Timer { Interval = 300 };
                t.Tick += (s, e) =>
                {
                    // The newest first: a dialog shown from another's Load is met before that one is checked.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != form && !handling.Contains(f)).Reverse().Take(1).ToList())
                    {
                        handling.Add(f);
                        if (dialogs != null && dialogs.TryGetValue(f.GetType(), out var check))
                        {
                            seen.Add(f.GetType());
                            var inner = Watch();
                            inner.Start();
                            try { check?.Invoke(f); }
                            catch (Exception ex) { errors.Add(f.GetType().Name + ": " + ex); }
                            finally { inner.Dispose(); }
                        }
                        else if (!(closing && askOnClose && f.GetType().Name == "MessageBoxForm"))
                        {
                            errors.Add("modal dialog " + f.GetType().Name + ": " + f.Text + " | " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                        }
                        f.Close();
                    }
                };
                return t;
            }
            var guard = Watch();
            guard.Start();
            try
            {
                form.Show();
                Pump();
                whileOpen?.Invoke(form);
                Pump();
            }
            finally
            {
                closing = true;
                form.Close();
                Application.DoEvents();
                guard.Stop();
                Application.ThreadException -= onError;
            }
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            foreach (var t in (dialogs?.Keys ?? Enumerable.Empty<Type>()).Where(t => t != Question))
                Assert.True(seen.Contains(t), t.Name + " did not open");
        }

        /// <summary>Mono's message box: an entry for it in Open's dialogs answers a question the program may ask (No).</summary>
        static readonly Type Question = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);

        static void Pump()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        static TC Find<TC>(Control root, string name) where TC : Control =>
            (TC)root.Controls.Find(name, true).First();

        static DataGridView Grid(Control f, string name) => Find<DataGridView>(f, name);

        /// <summary>A button or menu item of a form, clicked as the user clicks it.</summary>
        static void Click(Control main, string item)
        {
            object o = main.GetType().GetField(item, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(main);
            if (o is ToolStripItem t) t.PerformClick(); else ((Button)o).PerformClick();
        }

        static void Sql(string text, string database = "EvveRoMetadata")
        {
            using (var c = new System.Data.SqlClient.SqlConnection(StandIn.Connection(database)))
            using (var cmd = new System.Data.SqlClient.SqlCommand(text, c))
            {
                c.Open();
                cmd.ExecuteNonQuery();
            }
        }

        // The start (Default.Main): no saved metadata connection opens the Metadata Server dialog;
        // its Advanced button opens the server/database/login dialog.
        [Fact]
        public void TokenMetaConn_OpensAndItsAdvancedButton()
        {
            StandIn.Connect();
            Open(new DSTokenMetaConn(), f =>
            {
                Assert.True(Find<Button>(f, "bSave").Enabled);
                Click(f, "bAdvanced");
            }, new Dictionary<Type, Action<Form>> { [typeof(DSAdvancedMetadata)] = null });
        }

        // An e-mail that is no user, entered in the login form on a device with no remembered login, is handed
        // on (the entity box holds only "default" then) and the metadata check refuses it with the program's own message.
        [Fact]
        public void Login_UnknownEmail_IsRefusedWithTheProgramsMessage()
        {
            var shown = new List<string>();
            WithNoRememberedLogin(() =>
            {
                using (var login = new DSLoginId())
                {
                    login.Show();
                    Field<TextBox>(login, "Username").Text = "nobody@formtests.test";
                    Field<TextBox>(login, "tTPassword").Text = "Nobody#Pass2026x";
                    typeof(DSLoginId).GetMethod("Username_Validated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(login, new object[] { login, EventArgs.Empty });
                    Click(login, "bLogin");
                    Assert.Equal(DialogResult.OK, login.OperationResult);
                }
                string key = "", id = "";
                JobTests.Answering(() => Default.Maintenance_Interface("", ref key, ref id),
                    box => shown.Add(box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(box) as string));
                Assert.Contains(shown, m => m != null && m.StartsWith("[DS ERROR : 0002] The user does not exist"));
            });
        }

        /// <summary>
        /// Runs body on a device with no remembered login and no user signed in, then deletes the login file it left
        /// and signs the seeded admin back in, as the other tests run.
        /// </summary>
        static void WithNoRememberedLogin(Action body)
        {
            StandIn.Connect();
            bool admin = DSConstantArea.UIADM_on;
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Default.Companyfolder, "DsUser2023.ds"));
            DSSecurity.User_UserPassword = null;
            DSSecurity.User_UserName = DSSecurity.User_UserToken = DSSecurity.User_Select_Entity_Key = "";
            DSSecurity.savepLogin_WaitTime = new DateTime();
            DSSecurity.iLogin_Count = 0;
            try
            {
                body();
            }
            finally
            {
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Default.Companyfolder, "DsUser2023.ds"));
                StandIn.Connect();
                DSConstantArea.UIADM_on = admin;
                DSConstantArea.IsActiveInterface = false;
                DSSecurity.User_UserName = DSSecurity.User_UserToken = "admin";     // the seeded user the other tests run as
                DSSecurity.User_UserPassword = null;
                Default.vUser_Key = "1";
            }
        }

        // A login with Remember unchecked keeps the e-mail in the login file for the next start, but not the password.
        [Fact]
        public void Login_RememberUnchecked_KeepsNoPasswordInTheLoginFile()
        {
            WithNoRememberedLogin(() =>
            {
                using (var login = new DSLoginId())
                {
                    login.Show();
                    Field<TextBox>(login, "Username").Text = "remember@formtests.test";
                    Field<TextBox>(login, "tTPassword").Text = "Remember#Pass2026x";
                    Field<CheckBox>(login, "cRemember").Checked = false;
                    Click(login, "bLogin");
                    Assert.Equal(DialogResult.OK, login.OperationResult);
                }
                var stored = DSCInitialFile.RecoverLoginInfo();
                Assert.Equal("remember@formtests.test", stored.Login);
                Assert.Equal("", stored.Password);
            });
        }

        // Maintenance_Interface for an administrator: the entity list of the metadata DB.
        [Fact]
        public void ADMClientLs_ListsTheEntities()
        {
            StandIn.Connect();
            Default.GetAdmList("SELECT [Entity_Key],[Name_Entity],[EntityID], MetadataETLVersion, COALESCE([Locked], 0) as Locked FROM [Entity] WHERE [Enabled] = 1 Order by EntityID;");
            Open(new DSADMClientLs(), f =>
                Assert.Contains(Grid(f, "dgvEntities").Rows.Cast<DataGridViewRow>(), r => r.Cells[0].Value?.ToString() == "1"));
        }

        // Maintenance_Interface: the main window fills both trees from the loaded metadata.
        [Fact]
        public void Main_FillsItsTrees()
        {
            TargetTable();
            Open(new DSMain(), f =>
            {
                // The warehouse's own data source (key 1) among the sources, and its target table.
                Assert.NotNull(Find<TreeView>(f, "tvwSourceTables").Nodes["1"]);
                SelectTarget(f);
                Assert.Equal("FormTestsTbl", Find<TreeView>(f, "tvwDWTables").SelectedNode.Text);
            });
        }

        // A source form's login box (StandardLogin): a password shown with the eye, then locked as the saved
        // source gives it, is masked again, and neither the authentication method nor activating the login
        // turns the eye back on.
        [Fact]
        public void LoginBox_LockedPassword_StaysMaskedWithTheEyeOff()
        {
            var login = new StandardLogin { Password = "Secret#Pass1234" };
            var box = (TextBox)typeof(StandardLogin).GetField("txtPassword", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(login);
            login.ActivateLogin(true);
            typeof(StandardLogin).GetMethod("bEye_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(login, new object[] { login, EventArgs.Empty });
            Assert.Equal('\0', box.PasswordChar);
            login.IsPadLocked = true;
            Assert.Equal('*', box.PasswordChar);
            login.SetAuthenticationMethod(2);
            Assert.False(login.EyeButtonEnabled);
            login.ActivateLogin(true);
            Assert.False(login.EyeButtonEnabled);
        }

        // Settings > Data Sources (TBAgentControl): its Save pauses the user watchdog while it writes and starts it again.
        [Fact, DialogGuard]
        public void AgentDevicesTab_Save_StartsTheWatchdogAgain()
        {
            Entity();
            var tab = new TBAgentControl();
            DSTimers.AsyncUICntrlUserWatchDog_On();
            try
            {
                typeof(TBAgentControl).GetMethod("bSave_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, new object[] { tab, EventArgs.Empty });
                Assert.True(DSTimers.AsyncUICntrlUserWatchDog.Enabled);
            }
            finally { DSTimers.AsyncUICntrlUserWatchDog_Off(); }
        }

        // DSMain's Settings button; each tab is made when it is first selected.
        [Theory]
        [InlineData(99)]
        [InlineData(1)]
        public void Settings_OpensEachTab(int userType)
        {
            Entity();
            int was = Default.sUser_UserType;
            Default.sUser_UserType = userType;
            try
            {
                Open(new DSMain(), f => Click(f, "bSettings"), new Dictionary<Type, Action<Form>>
                {
                    [typeof(DSSettings)] = s =>
                    {
                        var tabs = Find<TabControl>(s, "tabControlSettings");
                        Assert.Equal(7, tabs.TabCount);
                        for (int i = 0; i < tabs.TabCount; i++)
                        {
                            tabs.SelectedIndex = i;
                            Pump();
                            Assert.NotEmpty(tabs.TabPages[i].Controls.Cast<Control>());
                        }
                        Assert.IsType(userType > 90 ? typeof(TBDataWarehouse) : typeof(TBDWClient), tabs.TabPages["Data Warehouse"].Controls[0]);
                    }
                });
            }
            finally
            {
                Default.sUser_UserType = was;
            }
        }

        // DSInformation's Settings button, as an administrator in domain mode (otherwise its Load goes
        // straight on to the warehouse's edit dialog, CTDataWSQL).
        [Fact]
        public void DataWarehouse_ListsTheWarehouses()
        {
            Entity();
            bool dom = DSConstantArea.EnvrmDominio_on, adm = DSConstantArea.UIADM_on;
            DSConstantArea.EnvrmDominio_on = DSConstantArea.UIADM_on = true;
            try
            {
                Open(new CTDataWarehouse(), f =>
                {
                    Assert.Contains(Grid(f, "dgDWS").Rows.Cast<DataGridViewRow>(), r => r.Cells["DBName"].Value?.ToString() == "EvveRoDW");
                    Click(f, "bNew");
                }, new Dictionary<Type, Action<Form>> { [typeof(CTDataWSQL)] = null });
            }
            finally
            {
                DSConstantArea.EnvrmDominio_on = dom;
                DSConstantArea.UIADM_on = adm;
            }
        }

        // DSMain's Add Source menu: each kind's form for a new source, through the menu item's handler.
        // The main window is built but not shown (a blank window hosts the run): one window for all the
        // kinds keeps the fonts and handles of the run few.
        [Fact]
        public void AddSource_OpensEachKindsForm()
        {
            Entity();
            var items = new Dictionary<string, Type>
            {
                ["AMS_SQL_Server"] = typeof(CTDataSSQL), ["AOData"] = typeof(CTDataSOdata), ["AMS_Excel"] = typeof(CTDataSExcel),
                ["AText"] = typeof(CTDataSTextCSV), ["AMS_Access"] = typeof(CTDataAccess), ["APostgres"] = typeof(CTDataSPostgres),
                ["AGSheet"] = typeof(CTDataSGSheet), ["AMYSQL"] = typeof(CTDataSMySql), ["AOracle"] = typeof(CTDataSOracle),
                ["ASQLite"] = typeof(CTDataSQLite), ["AMariaDB"] = typeof(CTDataSMariaDb)
            };
            using (var main = new DSMain())
            {
                foreach (var item in items)
                    Open(new Form(), f => Click(main, item.Key), new Dictionary<Type, Action<Form>> { [item.Value] = null });
            }
        }

        // The ODBC form lists the system DSNs of the platform (here Mono's registry).
        [Fact]
        public void AddSource_OdbcListsTheDsns()
        {
            Entity();
            const string dsns = @"Software\ODBC\ODBC.INI\ODBC Data Sources";
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(dsns))
                key.SetValue("FormTestsDSN", "PostgreSQL Unicode");
            try
            {
                Open(new DSMain(), f => Click(f, "AODBC"), new Dictionary<Type, Action<Form>>
                {
                    [typeof(CTDataSODBC_DNSs)] = o =>
                    {
                        var list = Find<ListBox>(o, "lSelect");
                        list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith("FormTestsDSN"));
                        Assert.True(list.SelectedIndex >= 0);
                        // Its Edit Credentials menu item.
                        Click(o, "editCredentialsToolStripMenuItem");
                    },
                    [typeof(CTDataSODBC_Cred)] = c => Assert.Contains("FormTestsDSN", Find<ComboBox>(c, "cDNS").Items.Cast<object>().Select(i => i.ToString()))
                });
            }
            finally
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(dsns, true))
                    key?.DeleteValue("FormTestsDSN", false);
            }
        }

        // A kind's form opened from Add Source refuses an empty alias, and the MS Excel and Text/CSV
        // forms an empty path, with a message, and stay open with what was typed.
        [Fact]
        public void AddSource_AFormStaysOpenAfterARefusedField()
        {
            Entity();
            var cases = new[]
            {
                ("APostgres", "tAlias", "", ""), ("AMYSQL", "tDNS", "", ""), ("AOracle", "tAlias", "", ""), ("ASQLite", "tDNS", "", ""),
                ("AMS_Excel", "tDNS", "", ""), ("AMS_Access", "tDNS", "", ""), ("AGSheet", "tDNS", "", ""), ("AOData", "tDNS", "", ""),
                ("AMS_Excel", "tDNS", "NoPathXls", "FilePath"), ("AText", "tDNS", "NoPathCsv", "FilePath")
            };
            var errors = new List<string>();
            using (var main = new DSMain())
                foreach (var (item, aliasField, alias, path) in cases)
                {
                    string box = null;
                    bool open = false;
                    int ticks = 0, after = 0;
                    using (var t = new Timer { Interval = 300 })
                    {
                        t.Tick += (s, e) =>
                        {
                            var shown = Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList();
                            var msg = shown.FirstOrDefault(f => f.GetType() == Question);
                            var form = shown.LastOrDefault(f => f != msg);
                            if (msg != null) { box = (string)Question.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(msg); msg.Close(); }
                            else if (form == null) return;
                            // The user empties the path (Excel, Text/CSV) and types the alias, then clicks Save.
                            else if (ticks++ == 0)
                            {
                                if (path != "") Find<Control>(form, path).Text = "";
                                Find<Control>(form, aliasField).Text = alias;
                                // Posted, so this tick returns and the next one answers the message; what it throws is kept.
                                form.BeginInvoke(new Action(() => { try { Find<Button>(form, "bSave").PerformClick(); } catch (Exception ex) { errors.Add(item + ": " + ex.Message); } }));
                            }
                            // Two ticks after the message, or when none comes.
                            else if ((box != null && ++after == 2) || ticks > 30)
                            {
                                open = form.Visible && Find<Control>(form, aliasField).Text == alias;
                                form.Close();
                            }
                        };
                        t.Start();
                        Click(main, item);
                    }
                    Assert.True(box != null, item + ": no message");
                    Assert.True(open, item + " closed after it refused: " + box);
                }
            Assert.Empty(errors);
        }

        // DSMain's Import Structure.
        [Fact]
        public void Import_OpensFromTheMainWindow()
        {
            Entity();
            Open(new DSMain(), f => Click(f, "ImportStructure"), new Dictionary<Type, Action<Form>> { [typeof(DSImport)] = null });
        }

        const int Stm = 9301;

        /// <summary>
        /// A target table of this test's own on the warehouse's data source: the table in the warehouse, its
        /// statement and two columns in the metadata (as DSMetaData.Save writes them), then the metadata reloaded.
        /// </summary>
        static void TargetTable()
        {
            Entity();
            const int ds = 1; // the warehouse's own data source
            string schema = DSDataWarehouse.DSWhatIsMySchemaName((Default.dicDataSource[ds].vDataSource_Schema ?? "").Trim()).Trim('[', ']');
            Sql($@"IF OBJECT_ID(N'[{schema}].[FormTestsTbl]', 'U') IS NOT NULL DROP TABLE [{schema}].[FormTestsTbl];
                   CREATE TABLE [{schema}].[FormTestsTbl] (id int, name nvarchar(20));
                   INSERT INTO [{schema}].[FormTestsTbl] VALUES (1, N'FormTests');", "EvveRoDW");
            Sql($@"DELETE FROM [StatementColumn] WHERE Entity_Key = 1 AND StatementID = {Stm};
                DELETE FROM [Statement] WHERE Entity_Key = 1 AND StatementID = {Stm};
                INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[StatementDate],[LoadType],[LoadPKColumns],[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],[LoadConstant],
                    [Enabled],[Status],[StatementType],[DataSource_Key],[EditingUser_Key],[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName],[StructuralModification],[VersionSequential],[isFreeze],[TargetTableName],
                    [TargetSchemaName],[TagIn],[Tag],[RowMetadata],[LineOwnerID],[TotalRowCount],[LastDataRefreshAt],[ObjectType],[SQLStatement]) VALUES
                    (1, {Stm}, N'FormTestsTbl', GETDATE(), 1, N'', N'', N'', N'', '', '', '',
                    1, 0, 0, {ds}, 1, 1, '', N'FormTestsTbl', N'{schema}', 0, 0, 0, N'FormTestsTbl',
                    '', 1, '', '', '', 1, NULL, 1, N'SELECT [id],[name] FROM [{schema}].[FormTestsTbl]');
                INSERT INTO [StatementColumn] ([Entity_Key],[StatementID],[ColumnID],[SourceColumnName],[SourceType],[SourceTypeMirrored],[SourcePK],[SourcePKSequence],[TempType],[TempForceVMax],[TransformSQL],
                    [TargetColumnName],[TargetType],[TargetIsNulls],[TargetPK],[TargetPKSequence],[Load_FilterValue],[Load_ReplaceFilter],[Load_UpsertFilter],[Load_FilterOperator],[RowMetadata]) VALUES
                    (1, {Stm}, 1, N'id', N'int', N'int', 0, 0, N'int', 0, N'', N'id', N'int', 1, 0, 0, N'', 0, 0, N'', N''),
                    (1, {Stm}, 2, N'name', N'nvarchar(20)', N'nvarchar(20)', 0, 0, N'nvarchar(20)', 0, N'', N'name', N'nvarchar(20)', 1, 0, 0, N'', 0, 0, N'', N'');");
            // As a fresh start loads it (not only the statements changed since the last load).
            Default.vEntity_LoadedAt = "";
            EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId = "";
            EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.Load(false);
            Assert.True(Default.dicStatement.ContainsKey(Stm));
        }

        /// <summary>The user opens the warehouse's branch of the target tree and clicks the table.</summary>
        static void SelectTarget(Form main)
        {
            var tree = Find<TreeView>(main, "tvwDWTables");
            tree.Focus();
            tree.Nodes["1"].Expand();
            Pump();
            tree.SelectedNode = tree.Nodes["1"].Nodes[Stm.ToString()];
            Pump();
        }

        // DSMain's Design button: the columns of the selected target table.
        [Fact]
        public void Design_OpensFromTheMainWindow()
        {
            TargetTable();
            Open(new DSMain(), f =>
            {
                // The table's columns, and one of them clicked (Design then works on its table).
                SelectTarget(f);
                var table = Find<TreeView>(f, "tvwDWTables").SelectedNode;
                table.Expand();
                Pump();
                Find<TreeView>(f, "tvwDWTables").SelectedNode = table.Nodes[0];
                Pump();
                Click(f, "b_Design");
            }, new Dictionary<Type, Action<Form>>
            {
                [typeof(DSDesign)] = d => Assert.Equal(2, Grid(d, "dgvFields").Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow))
            });
        }

        static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        // The licence tier is the entity's licence code as the load maps it (DSMetaData.LoadBaseEntity): a
        // trial (no code) edits the model and its jobs; RunTime ("ru") opens the main window and the job
        // manager read-only (ControlUIBlockUse).
        [Fact]
        public void Licence_TrialEditsAndRunTimeIsReadOnly()
        {
            Entity();
            try
            {
                foreach (var (code, editable) in new[] { ("NULL", true), ("'ru'", false) })
                {
                    Sql("UPDATE [Entity] SET ETL_License = " + code + " WHERE Entity_Key = 1");
                    EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.Load(false);
                    Open(new DSMain(), f =>
                    {
                        Assert.Equal(editable, Find<Button>(f, "bDsAdd").Enabled);
                        Assert.Equal(editable, Field<ContextMenuStrip>(f, "MenuDataSource").Items["addToolStripMenuItem"].Enabled);
                        Assert.Equal(editable, Find<Button>(f, "bSaveall").Enabled);
                        Click(f, "bOpenDSJob");
                    }, new Dictionary<Type, Action<Form>>
                    {
                        // The first open of the job manager makes a job and may ask whether to enable the master device.
                        [Question] = null,
                        [typeof(DSJobs)] = j =>
                        {
                            Assert.Equal(editable, Find<Button>(j, "bAdd").Enabled);
                            Assert.Equal(editable, Field<ContextMenuStrip>(j, "menuSchGrid").Items["toolMore"].Available);
                        }
                    });
                }
            }
            finally
            {
                Sql("UPDATE [Entity] SET ETL_License = NULL WHERE Entity_Key = 1");
                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.Load(false);
            }
        }

        /// <summary>A mail server of the test's own on 127.0.0.1 (the [EMail] row's host and port): it takes one
        /// connection and hands on all that was sent through it.</summary>
        internal static Task<string> Smtp(out TcpListener listener)
        {
            var server = listener = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            return Task.Run(() =>
            {
                var received = new System.Text.StringBuilder();
                using (var client = server.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 FormTests");
                    bool data = false;
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        received.AppendLine(line);
                        if (data) { if (line == ".") { data = false; writer.WriteLine("250 OK"); } }
                        else if (line.StartsWith("DATA")) { data = true; writer.WriteLine("354 Go"); }
                        else if (line.StartsWith("QUIT")) { writer.WriteLine("221 Bye"); break; }
                        else writer.WriteLine("250 OK");
                    }
                }
                return received.ToString();
            });
        }

        // Settings › General "Send" (DSMail.Register): the registration mail to the entity's user, through the
        // mail server of the [EMail] row, here a listener of this test's own on 127.0.0.1.
        [Fact]
        public void SendRegistration_MailsTheEntitysUser()
        {
            var smtp = Smtp(out var listener);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Sql($@"INSERT INTO [EMail] (Entity_Key, Host_Name, Type, CredentialType, Port, User_Name, UserPassword, AlwaysSendToEmail, SendEmailToSales, SendEmailToTech)
                       VALUES (1, N'127.0.0.1', 0, 0, {port}, N'etl@formtests.test', N'', N'', N'', N'');
                   INSERT INTO [User] (UserName, UserToken, Enabled, UserType) VALUES (N'user@formtests.test', N'FormTestsToken', 1, 1);
                   UPDATE [Entity] SET EntityEmailUsername = N'user@formtests.test' WHERE Entity_Key = 1;");
            try
            {
                Entity();
                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.Load(false);
                Open(new DSMain(), f => Click(f, "bSettings"), new Dictionary<Type, Action<Form>>
                {
                    [typeof(DSSettings)] = s => Click(Field<Control>(s, "tBGeneral"), "bSendMail")
                });
                Assert.True(smtp.Wait(10000), "no mail reached the listener");
                Assert.Contains("RCPT TO:<user@formtests.test>", smtp.Result);
                Assert.Contains("FormTestsToken", smtp.Result);
            }
            finally
            {
                listener.Stop();
                Sql(@"DELETE FROM [EMail] WHERE User_Name = N'etl@formtests.test';
                      DELETE FROM [User] WHERE UserName = N'user@formtests.test';
                      UPDATE [Entity] SET EntityEmailUsername = NULL WHERE Entity_Key = 1;");
            }
        }
    }
}
