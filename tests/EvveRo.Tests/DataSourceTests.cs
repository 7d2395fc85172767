// Data sources: a source of each kind defined through its form's Save/Connect
// as DSMain's Add Source menu opens it, edited, read (tables and columns), browsed, and given its agent.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using Npgsql;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>
    /// Drives each data-source dialog of the program end to end against live databases: a test
    /// stages a new source under key 0 the way the Add Source menu does, opens the dialog, fills
    /// its private controls by reflection, invokes its Save or Connect handler, and then checks the
    /// row written to the metadata database's DataSource table. Several tests go on to read the
    /// saved source's tables and columns, browse them in a tree, assign an agent device, or drive
    /// DSMain's Properties and Change menus through timers that answer modal windows. Shared static
    /// state such as Default.dicDataSource, Default.vUser_Key and DSConstantArea.IsActiveInterface
    /// is set before each step and restored where a test changes it. Every name a test saves
    /// carries Tag, so rows and files from one run stay apart from those of earlier runs.
    /// </summary>
    public class DataSourceTests
    {
        /// <summary>
        /// Time of day to the millisecond, nine digits, added to every alias and file name so
        /// repeated runs against the same metadata database create new rows; for example
        /// 14:03:07.250 UTC gives "140307250".
        /// </summary>
        static readonly string Tag = DateTime.UtcNow.ToString("HHmmssfff");
        /// <summary>
        /// The PostgreSQL port comes from EVVERO_PG_PORT when that variable is set, and falls back
        /// to "54330" otherwise; it is read on each use, not cached.
        /// </summary>
        static string PgPort => Environment.GetEnvironmentVariable("EVVERO_PG_PORT") ?? "54330";
        /// <summary>
        /// The database PgSource creates on the PostgreSQL cluster; the Oracle tests point their
        /// dialog at this same database too.
        /// </summary>
        const string PgDb = "evvero_src_test";

        /// <summary>
        /// Reads a field of a form or control by name, public or not, and casts it to T; a misspelt
        /// name leaves GetField null and throws NullReferenceException, and a field of another type
        /// throws InvalidCastException.
        /// </summary>
        static T Ctl<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);

        /// <summary>
        /// Runs part of a form's work; a modal box it opens (under xvfb it would block the run) is
        /// closed and its title fails the test.
        /// </summary>
        static void NoBox(Action work)
        {
            // Keeps only the first modal window seen, so the failure message names the box that
            // opened first.
            string box = null;
            // A Windows Forms timer ticks only while a message loop runs, which is the case
            // exactly when work is blocked inside a modal window's own loop, so the tick can reach
            // that window.
            using (var t = new Timer { Interval = 300 })
            {
                t.Tick += (s, e) =>
                {
                    // Copied to an array because closing a modal form changes
                    // Application.OpenForms while it is being walked.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        if (f.Modal)
                        {
                            // When the modal form has no msgbox_text field the text ends after the
                            // colon, leaving only its title.
                            box = box ?? f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f);
                            // Setting DialogResult on a modal form ends its ShowDialog, so work
                            // resumes and returns.
                            f.DialogResult = DialogResult.Cancel;
                        }
                };
                t.Start();
                // Runs on the test thread; any exception from work leaves through the using, and
                // the timer is disposed before the assert.
                work();
            }
            // Fails only after work has finished, so a box that was closed still fails the test
            // that opened it.
            Assert.True(box == null, "A message box opened: " + box);
        }

        /// <summary>
        /// Calls the named event handler with a null sender and empty EventArgs; an exception
        /// thrown inside arrives wrapped in TargetInvocationException by reflection's Invoke.
        /// </summary>
        static void Click(object form, string handler) => NoBox(() =>
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(form, new object[] { null, EventArgs.Empty }));

        /// <summary>As each Add Source menu item does: the new source waits under key 0 for its form.</summary>
        static void NewSource(int type, string label, Action<DSDatasource> more = null)
        {
            // The user's key, as the login leaves it before the entity opens (the Save statements stamp the editing user).
            StandIn.Connect();
            // Md returns the first column of the first row, so the key is a string here, and null
            // if no admin user exists.
            Default.vUser_Key = Md("SELECT User_Key FROM [User] WHERE UserName = 'admin'");
            // Opens the entity after the user key is set, so the entity's data is loaded for that
            // user before the source is staged.
            StandIn.OpenEntity();
            // Every text property starts empty and the agent key at -1, so a dialog that reads one
            // of them finds a value rather than null; name and alias both read like "<new
            // name>(Postgres)".
            var ds = new DSDatasource
            {
                vDataSource_TypeID = type, vDataSource_ServerName = "", vDataSource_DBName = "", vDataSource_Username = "",
                vDataSource_Password = "", vDataSource_PwdLocked = true, vDataSource_ConnectionStrings = "",
                vDataSource_Name = Default.SDataSource_NewName + "(" + label + ")", vDataSource_Alias = Default.SDataSource_NewName + "(" + label + ")",
                vDataSource_AgentDevice_Key = -1
            };
            // Lets a test set the fields its dialog reads on open, such as a default server name
            // or an empty file path.
            more?.Invoke(ds);
            // Remove does nothing when key 0 is absent, and Add throws on a duplicate key, so the
            // entry from an earlier test must go first.
            Default.dicDataSource.Remove(0);
            Default.dicDataSource.Add(0, ds);
        }

        /// <summary>Opens the form, lets the test fill it, presses Save and returns the saved key.</summary>
        static int Save<TForm>(TForm form, Action<TForm> fill, string handler = "Save_Click") where TForm : Form
        {
            // Show and fill run inside NoBox, because showing a dialog may load lists or check
            // connections and open a box on failure.
            NoBox(() => { form.Show(); fill(form); });
            // The save runs as a separate NoBox step, so a box raised by Save fails the test with
            // its own text.
            Click(form, handler);
            // currDataSource is read by reflection because TForm is only known to be a Form; a key
            // above zero means the save returned a real row key instead of the 0 of the staged
            // source.
            var key = ((DSDatasource)form.GetType().GetProperty("currDataSource").GetValue(form)).vDataSource_Key;
            Assert.True(key > 0, "nothing saved");
            return key;
        }

        /// <summary>One value of the metadata DB.</summary>
        static string Md(string sql)
        {
            // Opens a new connection per call, so each query sees what earlier statements
            // committed.
            using (var c = new System.Data.SqlClient.SqlConnection(StandIn.Connection("EvveRoMetadata")))
            {
                c.Open();
                // ExecuteScalar gives null when no row comes back, and a DBNull turns into ""
                // through ToString; statements with a trailing SELECT use this to return a value
                // after an insert.
                using (var cmd = new System.Data.SqlClient.SqlCommand(sql, c)) return cmd.ExecuteScalar()?.ToString();
            }
        }

        /// <summary>
        /// Joins the given columns of one DataSource row with "|"; "Name, DBName" becomes SELECT
        /// CONCAT(RTRIM([Name]), '|', RTRIM([DBName])), where RTRIM drops trailing blanks and
        /// CONCAT writes a NULL column as an empty string.
        /// </summary>
        static string Row(int key, string columns) =>
            Md($"SELECT CONCAT({string.Join(", '|', ", columns.Split(',').Select(c => "RTRIM([" + c.Trim() + "])"))}) FROM [DataSource] WHERE DataSource_Key = {key}");

        /// <summary>Reads the source's tables and columns as the `-rd` worker does, and returns the tables read.</summary>
        static GenericRoot Read(int key)
        {
            // Clearing IsActiveInterface first puts the refresh into the path taken without the
            // main window, as the worker runs it.
            DSConstantArea.IsActiveInterface = false;
            // Clears the previous refresh's result, so the message shown on failure belongs to
            // this read only.
            RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ClearResult();
            // Fills Default.metadataObj[key] with the source's tables; when the read fails the key
            // stays absent and ComandResult holds the reason.
            DSDatasource.RefreshDataSourceDictionary(key);
            Assert.True(Default.metadataObj.ContainsKey(key), RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult);
            return Default.metadataObj[key];
        }

        /// <summary>A PostgreSQL database of these tests with one table, on the stand-in's cluster.</summary>
        static void PgSource()
        {
            // Connects to the maintenance database postgres, since the test database may not exist
            // yet.
            using (var c = new NpgsqlConnection($"Host=127.0.0.1;Port={PgPort};Username=postgres;Database=postgres"))
            {
                c.Open();
                // CREATE DATABASE has no IF NOT EXISTS form in PostgreSQL, so pg_database is
                // checked first; this lets every test call PgSource again without error.
                if (new NpgsqlCommand($"SELECT 1 FROM pg_database WHERE datname = '{PgDb}'", c).ExecuteScalar() == null)
                    new NpgsqlCommand($"CREATE DATABASE {PgDb}", c).ExecuteNonQuery();
            }
            // Reconnects to the new database because tables are created in the database a
            // connection opens.
            using (var c = new NpgsqlConnection($"Host=127.0.0.1;Port={PgPort};Username=postgres;Database={PgDb}"))
            {
                c.Open();
                // IF NOT EXISTS keeps the table, and any rows in it, across tests and runs.
                new NpgsqlCommand("CREATE TABLE IF NOT EXISTS customer (customer_id int PRIMARY KEY, customer_name varchar(60), since date)", c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void SqlServerSource_SaveWritesTheSourceRow_AndItsTablesAreRead()
        {
            // Registers the metadata database itself as the source, so its own tables are what
            // Read must find.
            int key = SqlServerSource("Sql" + Tag, "EvveRoMetadata");

            // The type description is checked along with the number, so both fields the save
            // writes are covered.
            Assert.Equal($"Sql{Tag}|EvveRoMetadata|0|MS SQL Server", Row(key, "Name, DBName, TypeID, TypeDesc"));
            // Save also updates the in-memory dictionary under the new key, not only under key 0.
            Assert.Equal("Sql" + Tag, Default.dicDataSource[key].vDataSource_Name);

            var root = Read(key);
            // More than ten fields shows that columns were read, not only the table names.
            Assert.Contains(root.tables.Values, t => t.name.Equals("DataSource", StringComparison.OrdinalIgnoreCase) && t.fields.Count > 10);
            // The read also stores its result in the row's MetadataDictionary column; ?? "" turns
            // a NULL into a plain failed Contains.
            Assert.Contains("DataSource", Md($"SELECT [MetadataDictionary] FROM [DataSource] WHERE DataSource_Key = {key}") ?? "");
        }

        [Fact]
        public void PostgresSource_SaveWritesTheSourceRow_AndItsTablesAreRead()
        {
            // The PostgreSQL database and its customer table must exist before the dialog connects
            // and reads.
            PgSource();
            // The staged server "localhost:5432" is the default the dialog splits into host and
            // port; the test then overwrites both boxes.
            NewSource((int)eDataSource.Postgres, "Postgres", d => d.vDataSource_ServerName = "localhost:5432");
            // Save reads the private boxes by name, and fills them before the handler runs.
            int key = Save(new CTDataSPostgres(), f =>
            {
                Ctl<TextBox>(f, "tAlias").Text = "Pg" + Tag;
                Ctl<TextBox>(f, "tServerName").Text = "127.0.0.1";
                Ctl<TextBox>(f, "tPort").Text = PgPort;
                Ctl<TextBox>(f, "Database").Text = PgDb;
                Ctl<StandardLogin>(f, "loginComponent").Username = "postgres";
            });

            // Host and port are typed in two boxes but stored joined as "host:port" in ServerName.
            Assert.Equal($"Pg{Tag}|127.0.0.1:{PgPort}|{PgDb}|6", Row(key, "Name, ServerName, DBName, TypeID"));
            var table = Read(key).tables.Values.Single(t => t.name == "customer");
            // Compares arrays, so the columns must come back in their declared order, not only as
            // a set.
            Assert.Equal(new[] { "customer_id", "customer_name", "since" }, table.fields.Select(c => c.name).ToArray());
        }

        // The Connection String tab fills the string from the fields, password included; Save keeps the password
        // only in its encrypted column, and the source reloaded from the metadata still reads its tables.
        [Fact]
        public void PostgresSource_ConnectionStringTab_SavesTheStringWithoutThePassword()
        {
            // Needs the PostgreSQL table because the reload at the end reads it again.
            PgSource();
            NewSource((int)eDataSource.Postgres, "Postgres", d => d.vDataSource_ServerName = "localhost:5432");
            int key = Save(new CTDataSPostgres(), f =>
            {
                Ctl<TextBox>(f, "tAlias").Text = "PgCs" + Tag;
                Ctl<TextBox>(f, "tServerName").Text = "127.0.0.1";
                Ctl<TextBox>(f, "tPort").Text = PgPort;
                Ctl<TextBox>(f, "Database").Text = PgDb;
                Ctl<StandardLogin>(f, "loginComponent").Username = "postgres";
                // The password goes in only here; the test then checks it never appears in the
                // saved string.
                Ctl<StandardLogin>(f, "loginComponent").Password = "Pg#Secret" + Tag;
                // Selecting the second tab shows the connection string tab, which builds its
                // string from the filled fields before Save runs.
                Ctl<TabControl>(f, "tabProp").SelectedIndex = 1;
            });

            string saved = Row(key, "SqlConnString");
            // The saved string is the one built from the fields, since it names the typed
            // database.
            Assert.Contains("Database=" + PgDb, saved);
            Assert.DoesNotContain("Pg#Secret" + Tag, saved);
            // Reloads the source from its row, so the read below uses what was saved and not the
            // form's values in memory.
            RENBELIX.DatabaseObjects.MetaData.DSMetaData.FillDictionaryDatasource(key);
            Assert.Contains(Read(key).tables.Values, t => t.name == "customer");
        }

        [Fact]
        public void OracleSource_ConnectionStringTab_SavesTheStringWithoutThePassword()
        {
            PgSource();
            // Type 9 is passed as a plain number, since this test names no enum member for it.
            NewSource(9, "Oracle", d => d.vDataSource_ServerName = "localhost:1521");
            int key = Save(new CTDataSOracle(), f =>
            {
                Ctl<TextBox>(f, "tAlias").Text = "OraCs" + Tag;
                // rdbDefault picks the host, port and service-name fields that the three boxes
                // below fill.
                Ctl<RadioButton>(f, "rdbDefault").Checked = true;
                Ctl<TextBox>(f, "tServerName").Text = "127.0.0.1";
                // The Oracle dialog gets the port and database of the PostgreSQL cluster prepared
                // by PgSource.
                Ctl<TextBox>(f, "tPort").Text = PgPort;
                Ctl<TextBox>(f, "tServiceName").Text = PgDb;
                Ctl<StandardLogin>(f, "loginComponent").Username = "postgres";
                Ctl<StandardLogin>(f, "loginComponent").Password = "Ora#Secret" + Tag;
                Ctl<TabControl>(f, "tabProp").SelectedIndex = 1;
            });

            string saved = Row(key, "SqlConnString");
            // The service name follows a slash in the built string, so "/" + PgDb shows the typed
            // service was used.
            Assert.Contains("/" + PgDb, saved);
            Assert.DoesNotContain("Ora#Secret" + Tag, saved);
            RENBELIX.DatabaseObjects.MetaData.DSMetaData.FillDictionaryDatasource(key);
            // Table names are compared without case here, since the read may report them
            // upper-cased.
            Assert.Contains(Read(key).tables.Values, t => t.name.Equals("customer", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void PostgresColumns_OfAMixedCaseTable_AreReadWithTheirKey()
        {
            PgSource();
            // Written by hand because this test calls the metadata reader directly, without a
            // saved source.
            string conn = $"Host=127.0.0.1;Port={PgPort};Username=postgres;Database={PgDb}";
            using (var c = new NpgsqlConnection(conn))
            {
                c.Open();
                // The quoted name keeps its capitals, so PostgreSQL stores the table as Region and
                // not region.
                new NpgsqlCommand("CREATE TABLE IF NOT EXISTS \"Region\" (region_id int PRIMARY KEY, label varchar(20))", c).ExecuteNonQuery();
            }
            // Connects to the metadata database because the reader writes its result through
            // RefreshControl.
            StandIn.Connect();
            RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ClearResult();

            // The table is asked for in lower case, while the result must still carry the stored
            // name Region.
            var root = DSCPostgresMetaData.GetPostgresMetaData(new GenericRoot { ConnString = conn, PK = 2 }, "region");

            var fields = root.tables.Values.Single(t => t.name == "Region").fields.ToDictionary(f => f.name);
            // The key flag must stay tied to the right column of a table whose name differs in
            // case from the one asked for.
            Assert.True(fields["region_id"].isPk && !fields["label"].isPk);
        }

        [Fact]
        public void PostgresColumns_OfACompositeKey_AreReadWithTheirKey()
        {
            PgSource();
            string conn = $"Host=127.0.0.1;Port={PgPort};Username=postgres;Database={PgDb}";
            using (var c = new NpgsqlConnection(conn))
            {
                c.Open();
                // Both key columns go in one PRIMARY KEY clause, so they share a single
                // constraint.
                new NpgsqlCommand("CREATE TABLE IF NOT EXISTS order_line (order_id int, line_no int, qty int, PRIMARY KEY (order_id, line_no))", c).ExecuteNonQuery();
            }
            StandIn.Connect();
            RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ClearResult();

            var root = DSCPostgresMetaData.GetPostgresMetaData(new GenericRoot { ConnString = conn, PK = 2 }, "order_line");

            var fields = root.tables.Values.Single(t => t.name == "order_line").fields.ToDictionary(f => f.name);
            // Three fields show that a column in two key columns is not listed twice.
            Assert.Equal(3, fields.Count);
            Assert.True(fields["order_id"].isPk && fields["line_no"].isPk && !fields["qty"].isPk);
        }

        [Fact]
        public void OracleSource_SaveWritesTheSourceRow_AndItsTablesAreRead()
        {
            PgSource();
            // The same dialog setup as the Oracle connection string test, but it stays on the
            // first tab.
            NewSource(9, "Oracle", d => d.vDataSource_ServerName = "localhost:1521");
            int key = Save(new CTDataSOracle(), f =>
            {
                Ctl<TextBox>(f, "tAlias").Text = "Ora" + Tag;
                Ctl<RadioButton>(f, "rdbDefault").Checked = true;
                Ctl<TextBox>(f, "tServerName").Text = "127.0.0.1";
                Ctl<TextBox>(f, "tPort").Text = PgPort;
                Ctl<TextBox>(f, "tServiceName").Text = PgDb;
                Ctl<StandardLogin>(f, "loginComponent").Username = "postgres";
            });

            // Host and port come back joined with ":", and the service name is stored in DBName.
            Assert.Equal($"Ora{Tag}|127.0.0.1:{PgPort}|{PgDb}|9", Row(key, "Name, ServerName, DBName, TypeID"));
            var table = Read(key).tables.Values.Single(t => t.name.Equals("customer", StringComparison.OrdinalIgnoreCase));
            // Three fields match the three columns PgSource created on customer.
            Assert.Equal(3, table.fields.Count);
        }

        [Fact]
        public void GoogleSheetSource_SaveWritesTheSourceRow_AndItsTabsAreRead()
        {
            // Creates a spreadsheet with two tabs; "Orders" has two columns and "Returns" has two.
            string sheetId = Sheet("sheet" + Tag, ("Orders", "order_id,amount\n1,10.5\n2,7\n"), ("Returns", "return_id,order_id\n1,2\n"));
            // The server name is staged as "(Local)", the value the Google Sheet dialog expects
            // when it opens.
            NewSource((int)eDataSource.GSheet, "GSheet", d => d.vDataSource_ServerName = "(Local)");
            int key = Save(new CTDataSGSheet(), f =>
            {
                // This dialog names its alias box tDNS, and tAlias is not used here.
                Ctl<TextBox>(f, "tDNS").Text = "Gs" + Tag;
                Ctl<TextBox>(f, "tSSheetId").Text = sheetId;
            });

            Assert.Equal($"Gs{Tag}|{sheetId}||7", Row(key, "Name, GSpredsheetID, TypeID"));
            // Contains is used because the table name may carry more than the tab name itself.
            var table = Read(key).tables.Values.Single(t => t.name.Contains("Orders"));
            // Two fields match the two header cells order_id and amount.
            Assert.Equal(2, table.fields.Count);
            // The tabs read are saved: the source keeps them after a restart (job 18).
            string saved = Md($"SELECT [MetadataDictionary] FROM [DataSource] WHERE DataSource_Key = {key}") ?? "";
            // Both tabs must be in the saved dictionary, not only the one asserted above.
            Assert.True(saved.Contains("Orders") && saved.Contains("Returns"), "saved dictionary: " + saved);
        }

        [Fact]
        public void GoogleSheetLoad_BlankHeaderCell_LaterCellsStayInTheirColumns()
        {
            // The second header cell is empty, so column positions shift if the loader drops it.
            string sheetId = Sheet("blank" + Tag, ("Items", "item_id,,name,qty\n1,x,Bolt,5\n2,y,Nut,7\n"));

            // The listed columns are the ones loaded; the unnamed column is not in the list.
            var dt = DSCGSheetMetaData.GetGSheetLoad(sheetId, "Items", new DSStatement { Work_CtrlColumnSList = "item_id,name,qty" });

            Assert.Equal(2, dt.Rows.Count);
            // "Bolt" in name, and not "x", shows values stay in their own columns after the blank
            // header.
            Assert.Equal("Bolt", dt.Rows[0]["name"]);
            // The value is compared to the integer 5, so the loader must give qty a numeric type.
            Assert.Equal(5, dt.Rows[0]["qty"]);
        }

        [Fact]
        public void GoogleSheetLoad_HeaderNotInTheColumnList_IsSkippedAndTheListedColumnsLoad()
        {
            // note has a header but is not in the column list, so the loader must skip it without
            // shifting name and qty.
            string sheetId = Sheet("extra" + Tag, ("Items", "item_id,note,name,qty\n1,x,Bolt,5\n2,y,Nut,7\n"));

            var dt = DSCGSheetMetaData.GetGSheetLoad(sheetId, "Items", new DSStatement { Work_CtrlColumnSList = "item_id,name,qty" });

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("Bolt", dt.Rows[0]["name"]);
            // Checks the second row as well, so each row is aligned and not only the first.
            Assert.Equal(7, dt.Rows[1]["qty"]);
        }

        // A spreadsheet of the Google Sheets stand-in, each tab a CSV file in its folder: gives its id.
        static string Sheet(string sheetId, params (string tab, string csv)[] tabs)
        {
            // When the variable is unset, the folder in the temp path is set into the process
            // environment, so the program's reader, running in the same process, finds it.
            string dir = Environment.GetEnvironmentVariable("EVVERO_GSHEETS_DIR");
            if (string.IsNullOrEmpty(dir))
                Environment.SetEnvironmentVariable("EVVERO_GSHEETS_DIR", dir = Path.Combine(Path.GetTempPath(), "evvero-gsheets"));
            // CreateDirectory does nothing when the folder already exists, and WriteAllText
            // replaces a tab of the same name.
            Directory.CreateDirectory(Path.Combine(dir, sheetId));
            foreach (var (tab, csv) in tabs)
                File.WriteAllText(Path.Combine(dir, sheetId, tab + ".csv"), csv);
            // The folder name is the sheet id, so the caller's id is returned unchanged.
            return sheetId;
        }

        [Fact]
        public void SQLiteSource_SaveWritesTheSourceRow()
        {
            // The file need not exist; this test checks only the saved row.
            string file = Path.Combine(Path.GetTempPath(), "lite" + Tag + ".db");
            // Type 11 with an empty file path and header 0 gives the dialog the fields it reads on
            // open.
            NewSource(11, "SQLite", d => { d.vDataSource_AccessFilePath = ""; d.vDataSource_FileHeader = 0; });
            int key = Save(new CTDataSQLite(), f =>
            {
                Ctl<TextBox>(f, "FilePath").Text = file;
                Ctl<TextBox>(f, "tDNS").Text = "Lite" + Tag;
            });

            // The SQLite path goes into AccessFilePath, the column the Access form also uses.
            Assert.Equal($"Lite{Tag}|{file}|11", Row(key, "Name, AccessFilePath, TypeID"));
        }

        [Fact]
        public void SQLiteSource_EveryTableIsRead_WithItsWholeKeyAndEachColumnsOwnSize()
        {
            // The Tag in the name gives a new file each run, so the plain CREATE TABLE statements
            // below do not collide.
            string file = Path.Combine(Path.GetTempPath(), "litekeys" + Tag + ".db");
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + file))
            {
                c.Open();
                // order_line covers a two-column key, a sized DECIMAL, an unsized INTEGER and a
                // TEXT; product covers a single-column key.
                new System.Data.SQLite.SQLiteCommand(@"CREATE TABLE order_line (order_id INTEGER, line_no INTEGER, price DECIMAL(10,2), qty INTEGER,
                    code VARCHAR(8), note TEXT, PRIMARY KEY (order_id, line_no));
                    CREATE TABLE product (product_id INTEGER PRIMARY KEY, label TEXT);", c).ExecuteNonQuery();
            }
            NewSource(11, "SQLite", d => { d.vDataSource_AccessFilePath = ""; d.vDataSource_FileHeader = 0; });
            int key = Save(new CTDataSQLite(), f =>
            {
                Ctl<TextBox>(f, "FilePath").Text = file;
                Ctl<TextBox>(f, "tDNS").Text = "LiteKeys" + Tag;
            });

            var root = Read(key);
            var line = root.tables.Values.Single(t => t.name == "order_line").fields.ToDictionary(f => f.name);
            // Both parts of the composite key must be flagged, and a plain column must not be.
            Assert.True(line["order_id"].isPk && line["line_no"].isPk && !line["qty"].isPk, "key columns");
            // DECIMAL(10,2) yields precision "10" and scale "2" as strings.
            Assert.Equal(new[] { "10", "2" }, new[] { line["price"].precision, line["price"].scale });
            // An INTEGER declared without size leaves both empty, so it carries no size from
            // another column.
            Assert.Equal(new[] { "", "" }, new[] { line["qty"].precision, line["qty"].scale });
            // TEXT with no length maps to varchar(max).
            Assert.Equal("varchar(max)", line["note"].type);
            // Sorted before comparing, since the order of product's columns is not asserted here.
            Assert.Equal(new[] { "label", "product_id" }, root.tables.Values.Single(t => t.name == "product").fields.Select(f => f.name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void SQLiteColumns_PlainTextIsMappedNotRejected()
        {
            // The SQLite reader maps each column's declared type; TEXT usually has no length.
            string length = "", precision = "", scale = "";
            // Plain text maps to varchar(max) and sets length to "-1".
            Assert.Equal("varchar(max)", RENBELIX.DatabaseObjects.Load.DSCSQLiteLoad.SetTypeToDW(ref length, ref precision, ref scale, out _, "text"));
            Assert.Equal("-1", length);
            // The length is reset, since it is passed by ref and would still hold "-1" from the
            // call above.
            length = "";
            // A length in the declared type is kept in the mapped type.
            Assert.Equal("varchar(40)", RENBELIX.DatabaseObjects.Load.DSCSQLiteLoad.SetTypeToDW(ref length, ref precision, ref scale, out _, "TEXT(40)"));
        }

        [Fact]
        public void SQLiteColumns_NumericWithASpaceAfterItsCommaKeepsPrecisionAndScale()
        {
            // PRAGMA table_info gives the declared type as it was written.
            string length = "", precision = "", scale = "";
            // The space after the comma must not lose the scale: "NUMERIC(10, 2)" becomes
            // "numeric(10,2)".
            Assert.Equal("numeric(10,2)", RENBELIX.DatabaseObjects.Load.DSCSQLiteLoad.SetTypeToDW(ref length, ref precision, ref scale, out _, "NUMERIC(10, 2)"));
        }

        [Fact]
        public void TextSource_SaveWritesTheSourceRow()
        {
            // The CSV source points at a folder, and the file in it is sales.csv.
            string dir = Path.Combine(Path.GetTempPath(), "csv" + Tag);
            Directory.CreateDirectory(dir);
            // Semicolon-delimited with a header line, matching the delimiter typed below.
            File.WriteAllText(Path.Combine(dir, "sales.csv"), "id;total\n1;3\n");
            // Staged with header 1 and an empty delimiter, so the saved ";" must come from the
            // box.
            NewSource((int)eDataSource.CSV, "CSV", d => { d.vDataSource_CsvFilePath = ""; d.vDataSource_CsvFileType = 0; d.vDataSource_CsvFileHeader = 1; d.vDataSource_CsvFileDelimiter = ""; });
            int key = Save(new CTDataSTextCSV(), f =>
            {
                Ctl<TextBox>(f, "FilePath").Text = dir;
                Ctl<TextBox>(f, "tDNS").Text = "Csv" + Tag;
                Ctl<TextBox>(f, "CDelimited").Text = ";";
            });

            // TypeID 4 is checked along with the path, delimiter and header flag.
            Assert.Equal($"Csv{Tag}|{dir}|;|1|4", Row(key, "Name, CsvFilePath, CsvFileDelimiter, CsvFileHeader, TypeID"));
        }

        [Fact]
        public void MySqlSource_SaveWritesTheSourceRow()
        {
            // Save alone is checked; no server is reached at the typed address.
            NewSource((int)eDataSource.MySQL, "MySQL", d => d.vDataSource_ServerName = "localhost:3306");
            int key = Save(new CTDataSMySql(), f =>
            {
                Ctl<TextBox>(f, "tDNS").Text = "My" + Tag;
                Ctl<TextBox>(f, "tServerName").Text = "db.example";
                Ctl<TextBox>(f, "tPort").Text = "3307";
                // The database is typed into the combo's text rather than picked from a list.
                Ctl<ComboBox>(f, "cDBName").Text = "shop";
            });

            // Host and port are joined as "db.example:3307" in ServerName.
            Assert.Equal($"My{Tag}|db.example:3307|shop|8", Row(key, "Name, ServerName, DBName, TypeID"));
        }

        [Fact]
        public void MariaDbSource_SaveWritesTheSourceRow()
        {
            // Type 12 is passed as a plain number, and the row must carry 12 after Save.
            NewSource(12, "MariaDB", d => d.vDataSource_ServerName = "localhost:3306");
            int key = Save(new CTDataSMariaDb(), f =>
            {
                Ctl<TextBox>(f, "tDNS").Text = "Maria" + Tag;
                Ctl<TextBox>(f, "tServerName").Text = "db.example";
                Ctl<TextBox>(f, "tPort").Text = "3308";
                Ctl<ComboBox>(f, "cDBName").Text = "shop";
            });

            // Same layout as the MySQL row, with this dialog's own port.
            Assert.Equal($"Maria{Tag}|db.example:3308|shop|12", Row(key, "Name, ServerName, DBName, TypeID"));
        }

        // The ODBC form keeps the source it saved, whose key Connect hands to the agent (-rd) and DSMain accepts.
        [Fact]
        public void OdbcSource_SaveWritesTheSourceRow()
        {
            // The registry list of machine DSNs, where each value name is a DSN and its data the
            // driver.
            const string dsns = @"Software\ODBC\ODBC.INI\ODBC Data Sources";
            // CreateSubKey opens the key when it exists, so an existing DSN list is kept and the
            // test adds one value to it.
            using (var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(dsns))
                k.SetValue("DataSourceTestsDSN", "PostgreSQL Unicode");
            // The try starts after the DSN is written, so the finally removes it even when the
            // test fails.
            try
            {
                // An empty DSN is staged, so the saved DNS must come from the list selection.
                NewSource((int)eDataSource.ODBC, "ODBC", d => d.vDataSource_ODBC_DNS = "");
                int key = Save(new CTDataSODBC_DNSs(), f =>
                {
                    var list = Ctl<ListBox>(f, "lSelect");
                    // FindIndex gives -1 when the list lacks the DSN, and SelectedIndex = -1
                    // clears the selection, so Save then has no DSN to store.
                    list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith("DataSourceTestsDSN"));
                    Ctl<TextBox>(f, "tAlias").Text = "Odbc" + Tag;
                });

                // The DSN name is stored in the DNS column.
                Assert.Equal($"Odbc{Tag}|DataSourceTestsDSN|1", Row(key, "Name, DNS, TypeID"));
            }
            finally
            {
                // OpenSubKey with write access returns null when the key is absent, hence k?, and
                // DeleteValue with false does not throw when the value is gone.
                using (var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(dsns, true))
                    k?.DeleteValue("DataSourceTestsDSN", false);
            }
        }

        [Fact]
        public void AccessSource_SaveWritesTheSourceRow()
        {
            // The staged version is JET4; the test checks only path, name and type after Save.
            NewSource((int)eDataSource.MS_Access, "MS Access", d => { d.vDataSource_AccessFilePath = ""; d.vDataSource_AccessFileVersion = (int)DSDataSourceAccessVersion.JET4; });
            int key = Save(new CTDataAccess(), f =>
            {
                // The path need not exist; Save stores what is typed.
                Ctl<TextBox>(f, "FilePath").Text = @"C:\data\stock.accdb";
                Ctl<TextBox>(f, "tDNS").Text = "Acc" + Tag;
            });

            // The backslashes in the expected string are escaped C# characters, matching the typed
            // path.
            Assert.Equal($"Acc{Tag}|C:\\data\\stock.accdb|5", Row(key, "Name, AccessFilePath, TypeID"));
        }

        [Fact]
        public void ExcelSource_SaveWritesTheSourceRow()
        {
            // The staged Excel version is Open XML with a header line.
            NewSource((int)eDataSource.MS_Excel, "MS Excel", d => { d.vDataSource_ExcelFilePath = ""; d.vDataSource_ExcelFileVersion = (int)eExcelOpenXMLType.Microsoft_Open_XML; d.vDataSource_FileHeader = 1; });
            int key = Save(new CTDataSExcel(), f =>
            {
                Ctl<TextBox>(f, "FilePath").Text = @"C:\data\budget.xlsx";
                Ctl<TextBox>(f, "tDNS").Text = "Xls" + Tag;
            });

            // The row stores the path in ExcelFilePath and TypeID 3.
            Assert.Equal($"Xls{Tag}|C:\\data\\budget.xlsx|3", Row(key, "Name, ExcelFilePath, TypeID"));
        }

        [Fact]
        public void ODataSource_SaveWritesTheSourceRow()
        {
            // Staged with empty URL and schema, so the saved URL comes from the box.
            NewSource((int)eDataSource.OData, "OData", d => { d.vDataSource_OURL = ""; d.vDataSource_OSchema = ""; });
            int key = Save(new CTDataSOdata(), f =>
            {
                // No service is reached at this address; only the saved row is checked.
                Ctl<TextBox>(f, "TURL").Text = "https://odata.example/Service.svc";
                Ctl<TextBox>(f, "tDNS").Text = "Od" + Tag;
            });

            // The URL is stored in OURL.
            Assert.Equal($"Od{Tag}|https://odata.example/Service.svc|2", Row(key, "Name, OURL, TypeID"));
        }

        // The alias the user typed is the one saved, also when Save cleans an encoded space out of the address.
        [Fact]
        public void ODataSource_TypedAliasIsSaved_WhenTheUrlIsCleaned()
        {
            NewSource((int)eDataSource.OData, "OData", d => { d.vDataSource_OURL = ""; d.vDataSource_OSchema = ""; });
            int key = Save(new CTDataSOdata(), f =>
            {
                // %20 in the URL is the encoded space that Save replaces.
                Ctl<TextBox>(f, "TURL").Text = "https://odata.example/Sales%20Service.svc";
                Ctl<TextBox>(f, "tDNS").Text = "OdSales" + Tag;
            });

            // The stored URL has a real space, while Name still holds the alias typed in tDNS.
            Assert.Equal($"OdSales{Tag}|https://odata.example/Sales Service.svc", Row(key, "Name, OURL"));
        }

        // A CSV source saved without header and as a flat file keeps both choices, in its row and when opened again.
        [Fact]
        public void TextSource_HeaderAndFlatFileChoicesAreKept()
        {
            // An empty folder is enough, since only the saved choices are checked.
            string dir = Path.Combine(Path.GetTempPath(), "csvflat" + Tag);
            Directory.CreateDirectory(dir);
            // Staged with header 1, so the saved 0 comes from unchecking the box.
            NewSource((int)eDataSource.CSV, "CSV", d => { d.vDataSource_CsvFilePath = ""; d.vDataSource_CsvFileType = 0; d.vDataSource_CsvFileHeader = 1; d.vDataSource_CsvFileDelimiter = ""; });
            int key = Save(new CTDataSTextCSV(), f =>
            {
                Ctl<TextBox>(f, "FilePath").Text = dir;
                Ctl<TextBox>(f, "tDNS").Text = "CsvFlat" + Tag;
                Ctl<TextBox>(f, "CDelimited").Text = ";";
                Ctl<CheckBox>(f, "Header").Checked = false;
                // Flat file is checked while header is cleared, giving the two choices opposite
                // values.
                Ctl<CheckBox>(f, "chkFlatFile").Checked = true;
            });
            // "0|1" is header off and flat file on.
            Assert.Equal("0|1", Row(key, "CsvFileHeader, CsvFlatFile"));

            // The key constructor loads the source from the saved row, as Properties does.
            var again = new CTDataSTextCSV(key);
            // Show alone loads the controls, so the header box reflects the stored value.
            NoBox(again.Show);
            Assert.False(Ctl<CheckBox>(again, "Header").Checked, "header box checked again");
            // Closes the form so it does not stay open into the next test.
            again.Close();
        }

        [Fact]
        public void GoogleSheetSource_NewSourceKeepsItsSchema()
        {
            // No sheet files are written, since only the saved schema is checked.
            NewSource((int)eDataSource.GSheet, "GSheet", d => d.vDataSource_ServerName = "(Local)");
            int key = Save(new CTDataSGSheet(), f =>
            {
                Ctl<TextBox>(f, "tDNS").Text = "GsSchema" + Tag;
                Ctl<TextBox>(f, "tSSheetId").Text = "sheetschema" + Tag;
                // chkSchema checked means the alias is saved as the source's schema.
                Ctl<CheckBox>(f, "chkSchema").Checked = true;
            });

            // The Schema column holds the alias typed in tDNS.
            Assert.Equal($"GsSchema{Tag}", Row(key, "Schema"));
        }

        // The install wizard (Default.gAppFlagInstall_Config_Mode) shows Save and Skip side by side.
        [Fact]
        public void FileSourceDialogs_InstallModeSaveAndSkipDoNotOverlap()
        {
            // One staged source serves both dialogs, so it carries Excel and Access fields alike.
            NewSource((int)eDataSource.MS_Excel, "MS Excel", d => { d.vDataSource_ExcelFilePath = ""; d.vDataSource_AccessFilePath = ""; d.vDataSource_AccessFileVersion = (int)DSDataSourceAccessVersion.JET4; });
            // The flag is static, and is reset in finally so later tests open dialogs outside
            // install mode.
            Default.gAppFlagInstall_Config_Mode = true;
            try
            {
                // Each dialog is shown, measured and closed in turn.
                foreach (Form f in new Form[] { new CTDataSExcel(), new CTDataAccess() })
                {
                    NoBox(f.Show);
                    // The two buttons' rectangles must not overlap; the dialog's type name marks
                    // which one failed.
                    Assert.False(Ctl<Button>(f, "bSave").Bounds.IntersectsWith(Ctl<Button>(f, "BSkip").Bounds), f.GetType().Name);
                    f.Close();
                }
            }
            finally { Default.gAppFlagInstall_Config_Mode = false; }
        }

        static int SqlServerSource(string name, string db)
        {
            // Shared by several tests; the staged "(Local)" is replaced by the address typed
            // below.
            NewSource((int)eDataSource.MS_SQL_Server, "MS SQL Server", d => d.vDataSource_ServerName = "(Local)");
            return Save(new CTDataSSQL(), f =>
            {
                Ctl<TextBox>(f, "tDNS").Text = name;
                // SQL Server takes host and port separated by a comma, not a colon.
                Ctl<TextBox>(f, "tServerName").Text = "127.0.0.1," + StandIn.Port;
                Ctl<ComboBox>(f, "cDBName").Text = db;
                // Index 1 picks the login mode that uses the user name and password below.
                Ctl<ComboBox>(f, "Autentication").SelectedIndex = 1;
                Ctl<StandardLogin>(f, "loginComponent").Username = "sa";
                // The sa password that matches StandIn's SQL Server.
                Ctl<StandardLogin>(f, "loginComponent").Password = "standin";
            });
        }

        [Fact]
        public void SqlServerDialog_EmptyAliasIsRefused_AndTheDialogStaysOpen()
        {
            NewSource((int)eDataSource.MS_SQL_Server, "MS SQL Server", d => d.vDataSource_ServerName = "(Local)");
            // Kept in a variable so the timer can tell it apart from a message box, as both are
            // modal.
            var form = new CTDataSSQL();
            string box = null;
            bool openAfter = false;
            // 0 waits for the dialog to show, 1 waits for the box Save opens, 2 means done.
            int step = 0;
            // The timer ticks inside ShowDialog's modal loop, which is the only loop running while
            // the dialog is open.
            using (var t = new Timer { Interval = 300 })
            {
                t.Tick += (s, e) =>
                {
                    // The dialog itself is modal too, so it is excluded here and only boxes it
                    // opens are answered.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != form).ToArray())
                    {
                        // Stores the box text; a box of another type without msgbox_text gives
                        // null, and the assert below then fails.
                        box = box ?? f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string;
                        f.DialogResult = DialogResult.Cancel;
                    }
                    // The click is posted, so this tick returns and the next one can answer the box it opens.
                    if (step == 0 && form.Visible) { step = 1; Ctl<TextBox>(form, "tDNS").Text = ""; form.BeginInvoke(new Action(() => Ctl<Button>(form, "bSave").PerformClick())); }
                    else if (step == 1 && box != null) { step = 2; openAfter = form.Visible; form.Close(); }
                };
                // Started before ShowDialog, which blocks until the timer closes the form at step
                // 2.
                t.Start();
                // Properties and Add Source open the form as a dialog; the user clears the alias and presses Save.
                form.ShowDialog();
            }
            // The refused save must name the alias in its message.
            Assert.Contains("Alias", box ?? "");
            // openAfter was read after the box closed, so true means Save did not close the
            // dialog.
            Assert.True(openAfter, "the dialog closed after the refused save");
            // The staged key stays 0, so no row was written.
            Assert.Equal(0, form.currDataSource.vDataSource_Key);
        }

        [Fact]
        public void SourceProperties_SaveUpdatesTheSameRow()
        {
            // Creates the row that the dialog below edits.
            int key = SqlServerSource("Edit" + Tag, "EvveRoMetadata");

            // Properties open the source's own form on its key (Default.ConfigDTSource).
            int saved = Save(new CTDataSSQL(key), f =>
            {
                // The dialog opened on the key shows the saved database.
                Assert.Equal("EvveRoMetadata", Ctl<ComboBox>(f, "cDBName").Text);
                Ctl<TextBox>(f, "tDNS").Text = "Edited" + Tag;
                Ctl<ComboBox>(f, "cDBName").Text = "EvveRoDW";
            });

            // The same key comes back, so Save updated the row instead of inserting a new one.
            Assert.Equal(key, saved);
            Assert.Equal($"Edited{Tag}|EvveRoDW", Row(key, "Name, DBName"));
            // No row keeps the old name, which would be there if a copy had been inserted.
            Assert.Equal("0", Md($"SELECT COUNT(*) FROM [DataSource] WHERE [Name] = 'Edit{Tag}'"));
            // The in-memory dictionary also holds the new database name.
            Assert.Equal("EvveRoDW", Default.dicDataSource[key].vDataSource_DBName);
        }

        /// <summary>
        /// Properties on the source's node opens its SQL Server dialog; its Change menu item (changeHandler of the
        /// ChangeDsButton) opens the new type's dialog, which fill fills and Save saves. Returns the type names of the
        /// dialogs seen, and the texts of any other modal window.
        /// </summary>
        static (System.Collections.Generic.List<string> seen, System.Collections.Generic.List<string> dialogs) ChangeType(int key, string changeHandler, Type newDialog, Action<Form> fill)
        {
            // Reopens the entity, so the source just saved is in the lists DSMain loads.
            StandIn.OpenEntity();
            // An empty UI code, set before DSMain is built.
            Default.ArgUICode = "";
            // Off while the window loads, so background refresh paths stay idle.
            DSConstantArea.IsActiveInterface = false;
            var main = new DSMain();
            NoBox(main.Show);
            var tree = Ctl<TreeViewFast>(main, "tvwSourceTables");
            // Source nodes are keyed by the source key as a string, so Properties acts on this
            // source.
            tree.SelectedNode = tree.Nodes[key.ToString()];
            var seen = new System.Collections.Generic.List<string>();
            var dialogs = new System.Collections.Generic.List<string>();
            // Properties and Change run as nested modal dialogs, and the timer drives them from
            // inside their loops.
            using (var t = new Timer { Interval = 300 })
            {
                t.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        // A dialog already handled is cancelled on sight, so each one is driven
                        // once.
                        if (f is CTDataSSQL || newDialog.IsInstanceOfType(f)) { if (seen.Contains(f.GetType().Name)) { f.DialogResult = DialogResult.Cancel; continue; } }
                        else dialogs.Add(f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string ?? f.Text);
                        // Runs for every window, so seen also lists the types of boxes that were
                        // cancelled.
                        seen.Add(f.GetType().Name);
                        // Posted with BeginInvoke, so this tick returns before the Change menu
                        // opens the next modal dialog.
                        if (f is CTDataSSQL)   // the source's own dialog: Change > the new type
                            f.BeginInvoke(new Action(() => typeof(ChangeDsButton).GetMethod(changeHandler, BindingFlags.Instance | BindingFlags.NonPublic)
                                .Invoke(Ctl<ChangeDsButton>(f, "changeDsButton1"), new object[] { null, EventArgs.Empty })));
                        else if (newDialog.IsInstanceOfType(f))
                        {
                            // Filled inside the tick, before the posted Save runs.
                            fill(f);
                            // Save_Click is private, so it is reached by reflection and posted
                            // like the Change click.
                            f.BeginInvoke(new Action(() => f.GetType().GetMethod("Save_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { null, EventArgs.Empty })));
                        }
                        else f.DialogResult = DialogResult.Cancel;
                    }
                };
                t.Start();
                // Blocks until the whole chain of dialogs has closed; the timer does all the
                // driving meanwhile.
                typeof(DSMain).GetMethod("bDsProperties_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { null, EventArgs.Empty });
            }
            // The window is closed so it does not stay open into later tests.
            main.Close();
            return (seen, dialogs);
        }

        [Fact]
        public void ChangeType_PropertiesOpenTheNewTypesDialog_AndItsSaveRewritesTheRow()
        {
            // The new type's dialog connects to this PostgreSQL database when it saves.
            PgSource();
            int key = SqlServerSource("Chg" + Tag, "EvveRoMetadata");
            // MPostgres_Click is the Change menu's handler for PostgreSQL.
            var (seen, dialogs) = ChangeType(key, "MPostgres_Click", typeof(CTDataSPostgres), f =>
            {
                Ctl<TextBox>(f, "tAlias").Text = "Chg" + Tag;
                Ctl<TextBox>(f, "tServerName").Text = "127.0.0.1";
                Ctl<TextBox>(f, "tPort").Text = PgPort;
                Ctl<TextBox>(f, "Database").Text = PgDb;
                Ctl<StandardLogin>(f, "loginComponent").Username = "postgres";
            });
            // On failure every window seen is listed, to show where the chain stopped.
            Assert.True(seen.Contains("CTDataSPostgres"), string.Join("\n", seen.Concat(dialogs)));
            // The same key now holds the new type 6, so the row was rewritten in place.
            Assert.Equal($"Chg{Tag}|{PgDb}|6", Row(key, "Name, DBName, TypeID"));
        }

        [Fact]
        public void ChangeType_ToSQLite_OpensItsDialog_AndItsSaveRewritesTheRow()
        {
            // The Tag keeps the file path apart across runs.
            string file = Path.Combine(Path.GetTempPath(), "chglite" + Tag + ".db");
            int key = SqlServerSource("ChgLite" + Tag, "EvveRoMetadata");
            // MSqlite_Click is the Change menu's handler for SQLite.
            var (seen, dialogs) = ChangeType(key, "MSqlite_Click", typeof(CTDataSQLite), f =>
            {
                Ctl<TextBox>(f, "tDNS").Text = "ChgLite" + Tag;
                Ctl<TextBox>(f, "FilePath").Text = file;
            });
            // Replaces the token only when it is cancelled, so a later refresh in this process is
            // not stopped at once.
            if (Default.cancelToken.IsCancellationRequested) Default.cancelToken = new System.Threading.CancellationTokenSource();   // as the next refresh renews a cancelled one
            Assert.True(seen.Contains("CTDataSQLite"), string.Join("\n", seen.Concat(dialogs)));
            // The SQLite path replaces the SQL Server fields in the same row.
            Assert.Equal($"ChgLite{Tag}|{file}|11", Row(key, "Name, AccessFilePath, TypeID"));
        }

        [Fact]
        public void SourceTables_BrowsedFromTheSavedDictionary()
        {
            // Saves a source and reads it, which stores the dictionary this test browses.
            int key = SqlServerSource("Browse" + Tag, "EvveRoMetadata");
            // The read fills MetadataDictionary, which the browse below loads from.
            Read(key);

            // The entity opened again: the tables come from the dictionary the read saved.
            StandIn.OpenEntity();
            // A bare tree with one node, named by key as DSMain names them.
            var tree = new TreeViewFast();
            tree.Nodes.Add(key.ToString(), "Browse" + Tag);
            // Adds the source's tables as children of the node whose name is the key.
            DSMain.LoadAllTableForDataSources(tree, key);

            // DataSource is one of the metadata database's tables, so it must appear as a child.
            Assert.Contains(tree.Nodes[key.ToString()].Nodes.Cast<TreeNode>(), n => n.Name == "DataSource");
        }

        [Fact]
        public void AgentDevice_SavedPerSource()
        {
            // Creates the source whose agent the grid row sets.
            int key = SqlServerSource("Agent" + Tag, "EvveRoMetadata");
            StandIn.OpenEntity();
            // The device of the running environment, chosen from the combo below.
            int device = DSConstantArea.EnvrmDeviceKey;
            var host = new Form();
            var tab = new TBAgentControl();
            host.Controls.Add(tab);
            // Shown inside NoBox, since loading the grid may open a box.
            NoBox(host.Show);
            var grid = Ctl<DataGridView>(tab, "dgvAgents");
            // Single fails when the source is missing from the grid or listed twice.
            var row = grid.Rows.Cast<DataGridViewRow>().Single(r => Convert.ToInt32(r.Cells["DataSource_Key"].Value) == key);
            // A new source starts on the device shown as Master.
            Assert.Equal("Master", row.Cells["AgentDevice_Key"].FormattedValue);
            // The device picked in the row's Device Name combo, as the user picks it.
            var list = (System.Data.DataTable)((DataGridViewComboBoxColumn)grid.Columns["AgentDevice_Key"]).DataSource;
            // Looks up the alias the combo shows for the device key, so the pick goes by text as a
            // user's would.
            string alias = list.Select("AgentDevice_Key = " + device)[0]["Alias"].ToString();
            grid.CurrentCell = row.Cells["AgentDevice_Key"];
            NoBox(() =>
            {
                // The combo editor exists only during an edit, so the cell is put into edit mode
                // first.
                grid.BeginEdit(true);
                var combo = (ComboBox)grid.EditingControl;
                combo.SelectedIndex = combo.FindStringExact(alias);
                // EndEdit commits the choice to the cell, which the save reads.
                grid.EndEdit();
            });
            Assert.Equal(alias, row.Cells["AgentDevice_Key"].FormattedValue);
            // Every row in the grid must be a source known in memory.
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.True(Default.dicDataSource.ContainsKey(Convert.ToInt32(r.Cells["DataSource_Key"].Value))));

            // bSave_Click writes the grid's choices to the DataSource rows.
            Click(tab, "bSave_Click");

            // The row stores the device key and the full name DSUtil.DSWSFullName gives for it.
            Assert.Equal($"{device}|{DSUtil.DSWSFullName(device)}", Row(key, "AgentDevice_Key, DeviceFullName"));
            // The in-memory source is updated as well as its row.
            Assert.Equal(device, Default.dicDataSource[key].vDataSource_AgentDevice_Key);
        }


        [Fact]
        public void Connect_SavesAndAsksTheSourcesAgentToReadIt()
        {
            NewSource((int)eDataSource.MS_SQL_Server, "MS SQL Server", d => d.vDataSource_ServerName = "(Local)");
            // An agent device of these tests, online (LastRun now); the program reads it into its device list.
            int device = int.Parse(Md($@"INSERT INTO [AgentDevice] ([User_Key], [AgentType], [LastRun], [DeviceFullName], [Alias], [Enabled])
                VALUES (1, 'C', GETDATE(), 'agent{Tag}', 'Agent {Tag}', 1); SELECT CAST(SCOPE_IDENTITY() AS int);"));
            // The trailing SELECT gives ExecuteScalar a result.
            Md($"INSERT INTO [EntityAgentDevice] ([IsDefault], [Entity_Key], [AgentDevice_Key]) VALUES (0, 1, {device}); SELECT 1");
            // Reloads the device list so the new agent appears in the dialog's combo.
            Default.GetAgentDevice();
            bool monitor = DSInstanceControl.ActiveMonitor;
            // Turned off so the monitor does not take the request this test checks; the saved
            // value is restored in finally.
            DSInstanceControl.ActiveMonitor = false;
            try
            {
                int key = Save(new CTDataSSQL(), f =>
                {
                    Ctl<TextBox>(f, "tDNS").Text = "Conn" + Tag;
                    Ctl<TextBox>(f, "tServerName").Text = "127.0.0.1," + StandIn.Port;
                    Ctl<ComboBox>(f, "cDBName").Text = "EvveRoMetadata";
                    Ctl<ComboBox>(f, "Autentication").SelectedIndex = 1;
                    var agents = Ctl<DSComboDevices>(f, "cbAgent").CmbDevices;
                    // Picks the combo row whose Value is the new device; the other login fields
                    // are left as the dialog sets them.
                    agents.SelectedIndex = agents.Items.Cast<System.Data.DataRowView>().ToList().FindIndex(r => (int)r["Value"] == device);
                }, "Connect_Click");

                // The chosen agent is written to the source's row.
                Assert.Equal($"{device}", Row(key, "AgentDevice_Key"));
                // One dealing record of request code 7 whose command ends in "-rd" and the key.
                Assert.Equal("1", Md($"SELECT COUNT(*) FROM [DealingProtocol] WHERE [ObjectID] = {key} AND [RequestCode] = 7 AND [AgentDevice_Key] = {device} AND [RequestCommand] LIKE '%-rd {key}'"));
                // One pending agent request with status 0 for the same command.
                Assert.Equal("1", Md($"SELECT COUNT(*) FROM [AgentProtocol] WHERE [AgentDevice_Key] = {device} AND [Status] = 0 AND [RequestCommand] LIKE '%-rd {key}'"));
                // The source stays busy until the agent reports back.
                Assert.Equal(DataSourceStatus.Busy, Default.dicDataSource[key].vDataSource_Status);

                // In the main window: Add Source accepts the connected source and asks nothing more; the reply is
                // taken once the agent has written it, not at its report that the read has begun, and the tables show.
                Default.ArgUICode = "";
                DSConstantArea.IsActiveInterface = false;
                // A fresh DSMain, built after ArgUICode and IsActiveInterface are set.
                var main = new DSMain();
                NoBox(main.Show);
                var shown = new System.Collections.Generic.List<string>();
                // Runs one private DSMain step with its own timer that records and cancels any
                // modal window, then pumps messages for about two seconds, 100 rounds of 20 ms, so
                // posted work can finish.
                Action<string> window = step =>
                {
                    using (var t = new Timer { Interval = 200 })
                    {
                        t.Tick += (s, e) =>
                        {
                            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                            {
                                shown.Add(f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string ?? f.Text);
                                f.DialogResult = DialogResult.Cancel;
                            }
                        };
                        t.Start();
                        // Turned on only around each step, and back off in finally, so other steps
                        // run with it off.
                        DSConstantArea.IsActiveInterface = true;   // the window's own state, as the start sets it, also for the work it starts
                        try
                        {
                            // AcceptNewDatasource takes the key; DisplayNotificationAction takes
                            // no arguments.
                            typeof(DSMain).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, step == "AcceptNewDatasource" ? new object[] { key } : null);
                            // DoEvents lets the timer and any posted callbacks run while the test
                            // waits.
                            for (int i = 0; i < 100; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                        }
                        finally { DSConstantArea.IsActiveInterface = false; }
                    }
                };
                window("AcceptNewDatasource");
                // Status 1 stands for the agent's report that the read has begun.
                Default.dicDataSource[key].UpdateDatasource(1);   // the agent's report that its read has begun (MappingDatasource)
                window("DisplayNotificationAction");
                // No refresh message may come before the read has written its result.
                Assert.DoesNotContain(shown, m => m.Contains("refreshed"));
                // Runs the read the agent would run, in this process.
                CommandLineTests.RunRequest($"-rd {key}");
                window("DisplayNotificationAction");
                // shown holds every box across all three steps, so exactly this one message
                // appeared in total.
                Assert.Equal($"admin, Source metadata refreshed: Conn{Tag}, Successfully!", string.Join(" | ", shown));
                // The read tables now show under the source's node in the main tree.
                Assert.Contains(Ctl<TreeViewFast>(main, "tvwSourceTables").Nodes[key.ToString()].Nodes.Cast<TreeNode>(), n => n.Name == "DataSource");
                main.Close();
                Default.ETLEndEnvironment();   // the closed window cancelled the instance's token; the next read here gets a new one, as a new process would
            }
            finally
            {
                // Restores the monitor flag even when an assert fails above.
                DSInstanceControl.ActiveMonitor = monitor;
                // Removes the link row before the device row, since the link refers to the device.
                Md($"DELETE FROM [EntityAgentDevice] WHERE AgentDevice_Key = {device}; DELETE FROM [AgentDevice] WHERE AgentDevice_Key = {device}");
            }
        }
    }
}
