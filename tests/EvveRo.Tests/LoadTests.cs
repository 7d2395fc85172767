// Loads (a job from the command line, download to CSV, and the load modes): a source table, its
// statement and a one-step job are written to the metadata DB as the program's forms write them, then the job runs as
// `EvveRo.exe -e 1 -j <job>` (CommandLine): Default.Main -> SRVCommand's entity open -> the refresh -> the source's
// loader -> bulk copy -> CommitTemptoTarget, into the schema of the entity's warehouse (dbo), which Preview reads.
using System;
using System.IO;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.Data.Common;
using Xunit;

namespace EvveRo.Tests
{
    [DialogGuard]
    public class LoadTests : IDisposable
    {
        // Keys and table names of this test process: a suite run alongside on the same stand-in keeps to its own.
        internal static readonly int Job = 9100 + System.Diagnostics.Process.GetCurrentProcess().Id % 800, Stm = Job;
        internal static string T(string table) => table + "_" + Job;
        // The program's SQL client (Microsoft.Data.SqlClient, beside EvveRo.exe).
        internal static object Scalar(string database, string sql)
        {
            using (var c = (DbConnection)Activator.CreateInstance(Type.GetType("Microsoft.Data.SqlClient.SqlConnection, Microsoft.Data.SqlClient", true), StandIn.Connection(database)))
            {
                c.Open();
                using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; return cmd.ExecuteScalar(); }
            }
        }

        internal static void Exec(string database, string sql) => Scalar(database, sql);

        /// <summary>A PostgreSQL source table (a database of its own on the stand-in's cluster).</summary>
        internal static void PgSource(string table, string rows)
        {
            pgTable = table;
            using (var c = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Port=" + PgPort + ";Username=postgres;Database=postgres;Pooling=false"))
            {
                c.Open();
                using (var q = new Npgsql.NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = 'evvero_loadsrc'", c))
                    if (q.ExecuteScalar() == null) new Npgsql.NpgsqlCommand("CREATE DATABASE evvero_loadsrc", c).ExecuteNonQuery();
            }
            using (var c = new Npgsql.NpgsqlConnection(PgSourceConnection + ";Pooling=false"))
            {
                c.Open();
                new Npgsql.NpgsqlCommand($@"DROP TABLE IF EXISTS {table}; CREATE TABLE {table} (id int NOT NULL, name varchar(40), amount int);
                    INSERT INTO {table} (id, name, amount) VALUES {rows};", c).ExecuteNonQuery();
            }
        }

        static void PgExec(string sql)
        {
            using (var c = new Npgsql.NpgsqlConnection(PgSourceConnection + ";Pooling=false"))
            {
                c.Open();
                new Npgsql.NpgsqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        internal static string Rows(string table)
        {
            using (var c = (DbConnection)Activator.CreateInstance(Type.GetType("Microsoft.Data.SqlClient.SqlConnection, Microsoft.Data.SqlClient", true), StandIn.Connection("EvveRoDW")))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = $"SELECT id, name, amount FROM dbo.[{table}] ORDER BY id";
                    var rows = new System.Collections.Generic.List<string>();
                    using (var r = cmd.ExecuteReader()) while (r.Read()) rows.Add(r[0] + ":" + r[1] + ":" + r[2]);
                    return string.Join(",", rows);
                }
            }
        }

        static string PgPort => Environment.GetEnvironmentVariable("EVVERO_PG_PORT") ?? "54330";
        static string PgSourceConnection => "Server=127.0.0.1;Port=" + PgPort + ";User Id=postgres;Database=evvero_loadsrc";

        static string PgDataSource => "(1,'PostgreSQL',6 , 1, 'postgres','',N'LoadPgSrc" + Job + "','127.0.0.1:" + PgPort + "','evvero_loadsrc','',getdate(),getdate(), '', -1,1,'','" + PgSourceConnection + "')";

        static string DeleteModel => $@"DELETE FROM [JobStep] WHERE Entity_Key = 1 AND Job_Key = {Job};
                DELETE FROM [Job] WHERE Entity_Key = 1 AND Job_Key = {Job};
                DELETE FROM [Statement] WHERE Entity_Key = 1 AND StatementID = {Stm};
                DELETE FROM [DataSource] WHERE Entity_Key = 1 AND [Name] IN (N'LoadPgSrc{Job}', N'LoadSqlSrc{Job}', N'LoadSQLiteSrc{Job}');";

        /// <summary>The job, statement and source of a test are not left in entity 1 for the other parts' tests.</summary>
        public void Dispose()
        {
            Exec("EvveRoMetadata", DeleteModel);
            if (table != null) Exec("EvveRoDW", $"IF OBJECT_ID(N'dbo.[{table}]', 'U') IS NOT NULL DROP TABLE dbo.[{table}];");
            if (pgTable != null) PgExec($"DROP TABLE IF EXISTS {pgTable};");
            table = pgTable = null;
        }

        static string table, pgTable;

        /// <summary>
        /// The data source, its statement and a one-step job, written as CTDataSPostgres.Save, DSMetaData.Save and
        /// DSJobs' Save_Job write them; a source's Schema box left unticked, so its tables go to the warehouse's schema (dbo).
        /// </summary>
        internal static void Model(string target, int loadType, string pkColumns = "", string ctrlColumn = "", string dataSource = null, string from = "public.")
        {
            string table = LoadTests.table = target;
            Exec("EvveRoDW", $"IF OBJECT_ID(N'dbo.[{table}]', 'U') IS NOT NULL DROP TABLE dbo.[{table}];");
            Exec("EvveRoMetadata", DeleteModel);
            int ds = Convert.ToInt32(Scalar("EvveRoMetadata", $@"
                INSERT INTO [DataSource] ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt, DeviceFullName, AgentDevice_Key,TagIn,[LineOwnerID],[SqlConnString])
                    VALUES{dataSource ?? PgDataSource};
                SELECT IDENT_CURRENT('[DataSource]') AS DataSource_key"));
            Exec("EvveRoMetadata", $@"
                INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[StatementDate],[LoadType],[LoadPKColumns],[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],[LoadConstant],
                    [Enabled],[Status],[StatementType],[DataSource_Key],[EditingUser_Key],[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName],[StructuralModification],[VersionSequential],[isFreeze],[TargetTableName],
                    [TargetSchemaName],[TagIn],[Tag],[RowMetadata],[LineOwnerID],[TotalRowCount],[LastDataRefreshAt],[ObjectType],[SQLStatement]) VALUES
                    (1, {Stm}, N'{table}', GETDATE(), {loadType}, N'{pkColumns}', N'{ctrlColumn}', N'{ctrlColumn}', N'{ctrlColumn}', '', '', '',
                    1, 0, 0, {ds}, 1, 1, '', N'{table}', N'public', 0, 0, 0, N'{table}',
                    '', 1, '', '', '', 0, NULL, 1, N'SELECT id, name, amount FROM {from}{table}');
                INSERT INTO [Job] ([Entity_Key], [Job_Key], [Name_Job], [Enabled], [LoadType], [EntityID], [JobType], [Frequency_Type], [Frequency_BgDate], [Frequency_BgTime],
                        [Frequency_Interval], [Frequency_Repeat_Every], [Frequency_Monthly_Day], [Frequency_Weekly], [Frequency_Monthly], [Frequency_Daily], [Frequency_Recur_Every],
                        [Frequency_Duration], [Frequency_Stop_Running], [AllTables], [Status])
                    VALUES (1, {Job}, N'Load test', 1, 0, N'1', N'F', N'R', N'1900-01-01', N'03:30:00', N'D', N'1', N'DFI-Sun', N'0000000', N'000000000000',
                        N'0000000000000000000000000000000', 0, 0, 0, 0, 0);
                INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[Statement_ID],[Script_Key],[LineID],[Type],[Enabled],[Status])
                    VALUES (1, {Job}, {Stm}, 0, 1, 1, 1, 0);");
        }

        /// <summary>`EvveRo.exe -e 1 -j Job`: SRVCommand opens the entity with the job active, then the job runs.</summary>
        static void RunJob() => Assert.Equal(0, CommandLine.Run($"-e 1 -j {Job}"));

        [Fact]
        public void RunJob_LoadsASqlServerSourceTable()
        {
            string t = T("ld_mssql");
            Exec("EvveRoLoadSrc", $@"IF OBJECT_ID(N'dbo.{t}', 'U') IS NOT NULL DROP TABLE dbo.{t};
                CREATE TABLE dbo.{t} (id int NOT NULL, name nvarchar(40) NULL, amount int NULL);
                INSERT INTO dbo.{t} (id, name, amount) VALUES (1, N'one', 10), (2, N'two', 20);");
            // As CTDataSSQL saves it (TypeID 0), with its connection string, and the statement as Add Table writes it: on the
            // warehouse's server the loader reads it as [EvveRoLoadSrc].[dbo].[table], a table of the warehouse's name.
            Model(t, 1, dataSource: "(1,'MS SQL Server',0 , 1, 'sa','',N'LoadSqlSrc" + Job + "','127.0.0.1," + StandIn.Port + "','EvveRoLoadSrc','dbo',getdate(),getdate(), '', -1,1,'','" + StandIn.Connection("EvveRoLoadSrc") + "')", from: "");
            Exec("EvveRoMetadata", $"UPDATE [Statement] SET [SQLStatement] = N'SELECT [id], [name], [amount] FROM [{t}]' WHERE Entity_Key = 1 AND StatementID = {Stm};");
            RunJob();
            Assert.Equal("1:one:10,2:two:20", Rows(t));
            Exec("EvveRoLoadSrc", $"UPDATE dbo.{t} SET amount = 11 WHERE id = 1; DELETE FROM dbo.{t} WHERE id = 2; INSERT INTO dbo.{t} (id, name, amount) VALUES (3, N'three', 30);");
            RunJob();
            Assert.Equal("1:one:11,3:three:30", Rows(t));
        }

        [Fact]
        public void RunJob_LoadsASQLiteSourceTable()
        {
            string t = T("ld_sqlite"), file = Path.Combine(Path.GetTempPath(), t + ".db");
            File.Delete(file);
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + file))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = $"CREATE TABLE {t} (id int NOT NULL, name varchar(40), amount int); INSERT INTO {t} VALUES (1, 'one', 10), (2, 'two', 20);";
                    cmd.ExecuteNonQuery();
                }
            }
            // As CTDataSQLite saves it (TypeID 11): the file in AccessFilePath.
            Model(t, 1, dataSource: "(1,'SQLite', 11 , 1, '','',N'LoadSQLiteSrc" + Job + "','','','',getdate(),getdate(), '', -1,1,'','')", from: "");
            Exec("EvveRoMetadata", $"UPDATE [DataSource] SET [AccessFilePath] = N'{file}' WHERE Entity_Key = 1 AND [Name] = N'LoadSQLiteSrc{Job}';");
            RunJob();
            Assert.Equal("1:one:10,2:two:20", Rows(t));
        }

        [Fact]
        public void RunJob_ASQLiteSourceThatCannotBeReadLeavesTheTableAsItWas()
        {
            string t = T("ld_sqlite_gone"), file = Path.Combine(Path.GetTempPath(), t + ".db");
            File.Delete(file);
            SQLite(file, $"CREATE TABLE {t} (id int NOT NULL, name varchar(40), amount int); INSERT INTO {t} VALUES (1, 'one', 10), (2, 'two', 20);");
            Model(t, 1, dataSource: "(1,'SQLite', 11 , 1, '','',N'LoadSQLiteSrc" + Job + "','','','',getdate(),getdate(), '', -1,1,'','')", from: "");
            Exec("EvveRoMetadata", $"UPDATE [DataSource] SET [AccessFilePath] = N'{file}' WHERE Entity_Key = 1 AND [Name] = N'LoadSQLiteSrc{Job}';");
            RunJob();
            // The source table is renamed, so the next run's read of it fails.
            SQLite(file, $"ALTER TABLE {t} RENAME TO {t}_old;");
            CommandLine.Run($"-e 1 -j {Job}");
            Assert.Equal("1:one:10,2:two:20", Rows(t));
        }

        [Fact]
        public void RunJob_APostgresSourceWhoseReadFailsLeavesTheTableAsItWas()
        {
            PgSource(T("ld_pg_fail"), "(2, 'two', 20), (3, 'three', 30)");
            Model(T("ld_pg_fail"), 1);
            Exec("EvveRoMetadata", $"UPDATE [Statement] SET [SQLStatement] = N'SELECT id, name, amount FROM public.{T("ld_pg_fail")} WHERE 100 / (amount - 10) > 0' WHERE Entity_Key = 1 AND StatementID = {Stm};");
            RunJob();
            // A row the statement cannot compute, read after a good one, so the read fails part way through.
            PgExec($"INSERT INTO {T("ld_pg_fail")} VALUES (1, 'one', 10); UPDATE {T("ld_pg_fail")} SET name = 'TWO' WHERE id = 2;");
            CommandLine.Run($"-e 1 -j {Job}");
            Assert.Equal("2:two:20,3:three:30", Rows(T("ld_pg_fail")));
            Assert.Equal(-1, Convert.ToInt32(Scalar("EvveRoMetadata", $"SELECT TOP 1 [Status] FROM [zLog_ObjectStats] WHERE ObjectType = 1 AND ObjectID = {Stm} ORDER BY zLog_ObjectStats_Key DESC")));
        }

        static void SQLite(string file, string sql)
        {
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + file))
            {
                c.Open();
                using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
            }
        }

        [Fact]
        public void RunJob_LeavesAFrozenTableAsItIs()
        {
            PgSource(T("ld_frozen"), "(1, 'one', 10)");
            Model(T("ld_frozen"), 1);
            RunJob();
            Exec("EvveRoMetadata", $"UPDATE [Statement] SET [isFreeze] = 1 WHERE Entity_Key = 1 AND StatementID = {Stm};");
            PgExec("INSERT INTO " + T("ld_frozen") + " VALUES (2, 'two', 20);");
            RunJob();
            Assert.Equal("1:one:10", Rows(T("ld_frozen")));
        }

        // The entity's Entity ID column (Entity.SetColumnEntityId) turned on after a first load: the next run adds the
        // [0_<EntityID>] column to the existing target table.
        [Fact]
        public void RunJob_WithTheEntityIdColumnOnAddsItToAnExistingTable()
        {
            PgSource(T("ld_entityid"), "(1, 'one', 10)");
            Model(T("ld_entityid"), 1);
            RunJob();
            try
            {
                Exec("EvveRoMetadata", "UPDATE [Entity] SET [SetColumnEntityId] = 1 WHERE Entity_Key = 1;");
                RunJob();
            }
            finally { Exec("EvveRoMetadata", "UPDATE [Entity] SET [SetColumnEntityId] = NULL WHERE Entity_Key = 1;"); }
            string entityId = Convert.ToString(Scalar("EvveRoMetadata", "SELECT [EntityID] FROM [Entity] WHERE Entity_Key = 1"));
            Assert.Equal(1, Convert.ToInt32(Scalar("EvveRoDW", $"SELECT COUNT(*) FROM sys.columns WHERE object_id = OBJECT_ID(N'dbo.[{T("ld_entityid")}]') AND name = N'0_{entityId}'")));
        }

        // The load modes (DSMain's load-type radios, Statement.LoadType): what a second run does to the rows of the first.
        [Fact]
        public void RunJobFromCommandLine_LoadAllLoadsTheTable_ASecondRunLeavesOnlyTheSourceRows()
        {
            PgSource(T("ld_all"), "(1, 'one', 10), (2, 'two', 20), (3, 'three', 30)");
            Model(T("ld_all"), 1);
            RunJob();
            Assert.Equal("1:one:10,2:two:20,3:three:30", Rows(T("ld_all")));
            PgExec($"DELETE FROM {T("ld_all")} WHERE id > 1; UPDATE {T("ld_all")} SET amount = 11; INSERT INTO {T("ld_all")} VALUES (4, 'four', 40);");
            RunJob();
            Assert.Equal("1:one:11,4:four:40", Rows(T("ld_all")));
        }

        [Fact]
        public void Append_SecondRunAddsTheRowsAgain()
        {
            PgSource(T("ld_append"), "(1, 'one', 10), (2, 'two', 20)");
            Model(T("ld_append"), 4);
            RunJob();
            RunJob();
            Assert.Equal("1:one:10,1:one:10,2:two:20,2:two:20", Rows(T("ld_append")));
        }

        [Fact]
        public void UpsertWithKey_UpdatesTheRowsOfTheKeyAndAddsTheNewOnes()
        {
            PgSource(T("ld_upsert"), "(1, 'one', 10), (2, 'two', 20), (3, 'three', 30)");
            Model(T("ld_upsert"), 3, "id", "amount");
            RunJob();
            PgExec($"UPDATE {T("ld_upsert")} SET name = 'THREE' WHERE id = 3; INSERT INTO {T("ld_upsert")} VALUES (4, 'four', 40);");
            RunJob();
            Assert.Equal("1:one:10,2:two:20,3:THREE:30,4:four:40", Rows(T("ld_upsert")));
        }

        [Fact]
        public void ReplaceIncremental_ReplacesTheRowsFromTheControlValueOn()
        {
            PgSource(T("ld_replace"), "(1, 'one', 10), (2, 'two', 20), (3, 'three', 30)");
            Model(T("ld_replace"), 2, "", "amount");
            RunJob();
            PgExec($"UPDATE {T("ld_replace")} SET name = 'THREE' WHERE id = 3; INSERT INTO {T("ld_replace")} VALUES (4, 'four', 40);");
            RunJob();
            Assert.Equal("1:one:10,2:two:20,3:THREE:30,4:four:40", Rows(T("ld_replace")));
        }

        // The run-instance macro of a statement's SQL is filled in wherever it stands, here at the end of the text.
        [Fact]
        public void RunJob_FillsTheRunInstanceMacroAtTheEndOfTheStatement()
        {
            PgSource(T("ld_macro"), "(1, 'one', 10), (2, 'two', 20)");
            Model(T("ld_macro"), 1);
            Exec("EvveRoMetadata", $"UPDATE [Statement] SET [SQLStatement] = N'SELECT id, name, amount FROM public.{T("ld_macro")} WHERE name <> <@RunIDInstance@>' WHERE Entity_Key = 1 AND StatementID = {Stm};");
            RunJob();
            Assert.Equal("1:one:10,2:two:20", Rows(T("ld_macro")));
        }

        // A statement's string literal with square brackets is sent to PostgreSQL as written; the brackets around
        // identifiers still become double quotes.
        [Fact]
        public void RunJob_KeepsTheBracketsOfAStringLiteralInAPostgresStatement()
        {
            PgSource(T("ld_pg_brackets"), "(1, 'one', 10), (2, '[none]', 20)");
            Model(T("ld_pg_brackets"), 1);
            Exec("EvveRoMetadata", $"UPDATE [Statement] SET [SQLStatement] = N'SELECT [id], [name], [amount] FROM public.{T("ld_pg_brackets")} WHERE name <> ''[none]''' WHERE Entity_Key = 1 AND StatementID = {Stm};");
            RunJob();
            Assert.Equal("1:one:10", Rows(T("ld_pg_brackets")));
        }

        // A T-SQL script step (Statement.ObjectType 10) runs its SQL on the warehouse; one that fails ends its row in error.
        [Fact]
        public void TSqlScriptStep_AFailingScriptIsRecordedAsAnError()
        {
            PgSource(T("ld_tsql"), "(1, 'one', 10)");
            Model(T("ld_tsql"), 1);
            Exec("EvveRoMetadata", $@"UPDATE [Statement] SET [ObjectType] = 10, [SQLStatement] = N'UPDATE dbo.[{T("ld_nosuch")}] SET amount = 1' WHERE Entity_Key = 1 AND StatementID = {Stm};
                UPDATE [JobStep] SET [Type] = 10, [Script_Key] = {Stm} WHERE Entity_Key = 1 AND Job_Key = {Job};");
            CommandLine.Run($"-e 1 -j {Job}");
            Assert.Equal(-1, Convert.ToInt32(Scalar("EvveRoMetadata", $"SELECT TOP 1 [Status] FROM [zLog_ObjectStats] WHERE ObjectType = 10 AND ObjectID = {Stm} ORDER BY zLog_ObjectStats_Key DESC")));
        }

        // Label steps (Script.Type 8) after the table step, the first with a ';' in its name: each step's row of the run
        // (zLog_ObjectStats, which the monitor lists) carries its own name.
        [Fact]
        public void LabelSteps_ALabelNameWithASemicolonKeepsEachStepsName()
        {
            PgSource(T("ld_label"), "(1, 'one', 10)");
            Model(T("ld_label"), 1);
            string first = "Ld label " + Job + ";nightly", second = "Ld label " + Job + " after";
            Exec("EvveRoMetadata", $@"DELETE FROM [Script] WHERE Entity_Key = 1 AND [Type] = 8 AND Script_Key IN ({Job}, {Job + 1});
                INSERT INTO [Script] ([Entity_Key],[Script_Key],[Type],[ScriptName],[SPName],[SPParameters],[Enabled],[Status],[Timeout])
                    VALUES (1, {Job}, 8, N'{first}', N'', N'', 1, 0, 0), (1, {Job + 1}, 8, N'{second}', N'', N'', 1, 0, 0);
                INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[Statement_ID],[Script_Key],[LineID],[Type],[Enabled],[Status])
                    VALUES (1, {Job}, 0, {Job}, 2, 8, 1, 0), (1, {Job}, 0, {Job + 1}, 3, 8, 1, 0);");
            try
            {
                RunJob();
                Func<int, object> name = key => Scalar("EvveRoMetadata", $"SELECT TOP 1 [ObjectName] FROM [zLog_ObjectStats] WHERE ObjectType = 8 AND ObjectID = {key} ORDER BY zLog_ObjectStats_Key DESC");
                Assert.Equal(first, name(Job));
                Assert.Equal(second, name(Job + 1));
            }
            finally { Exec("EvveRoMetadata", $"DELETE FROM [Script] WHERE Entity_Key = 1 AND [Type] = 8 AND Script_Key IN ({Job}, {Job + 1});"); }
        }

        // The release of the entity's locks at the end of a run (RefreshControl.ReleaseAccess_Allowed) frees a table that a
        // process of this device no longer running holds, also when another started table of the device has no process id.
        [Fact]
        public void ReleaseLocks_FreesATableOfAnEndedProcessBesideOneWithoutAProcessId()
        {
            StandIn.OpenEntity();
            int noPid = Stm + 300, ended = Stm + 301;
            Exec("EvveRoMetadata", $@"DELETE FROM [Statement] WHERE Entity_Key = 1 AND StatementID IN ({noPid}, {ended});
                INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[DataSource_Key],[Enabled],[Status],[VersionSequential],[ObjectType],[TagIn],[SQLStatement],[LastRefreshBg],[AgentDevice_Key],[Lock_PID])
                    VALUES (1, {noPid}, N'ld_lock_a_{Job}', 1, 1, 0, 0, 1, 1, N'SELECT 1', GETDATE(), {DSConstantArea.EnvrmDeviceKey}, NULL);
                INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[DataSource_Key],[Enabled],[Status],[VersionSequential],[ObjectType],[TagIn],[SQLStatement],[LastRefreshBg],[AgentDevice_Key],[Lock_PID])
                    VALUES (1, {ended}, N'ld_lock_b_{Job}', 1, 1, 0, 0, 1, 1, N'SELECT 1', GETDATE(), {DSConstantArea.EnvrmDeviceKey}, 4194305);");
            try
            {
                RefreshControl.LockStatement_Key = 0;
                RefreshControl.ReleaseAccess_Allowed();
                Assert.Equal(1, Convert.ToInt32(Scalar("EvveRoMetadata", $"SELECT COUNT(*) FROM [Statement] WHERE Entity_Key = 1 AND StatementID = {ended} AND [LastRefreshBg] IS NULL AND [Lock_PID] IS NULL")));
            }
            finally { Exec("EvveRoMetadata", $"DELETE FROM [Statement] WHERE Entity_Key = 1 AND StatementID IN ({noPid}, {ended});"); }
        }

        [Fact]
        public void StarStatementRemap_WithoutAColumnListLeavesTheStatement()
        {
            // As the load does after a failed copy of a "*" statement (RefreshControl's finally), here with no column list yet.
            var stm = new EvveRo.RENBELIX.Model.DSStatement { Work_LoadStatement = "SELECT id,* FROM t", Work_CtrlColumnSList = "" };
            var remap = System.Threading.Tasks.Task.Run(() => EvveRo.RENBELIX.DatabaseObjects.DSCMapping.ColumnListExpandingExplicitly(stm, true));
            Assert.True(remap.Wait(20000), "the remap did not return");
            Assert.Equal("SELECT id,* FROM t", stm.Work_LoadStatement);
        }

        [Fact]
        public void TruncateAfterWord_AWordBetweenABracketAndAParenthesisLeavesTheParenthesis()
        {
            // As the loaders cut a statement after its FROM: "] FROM (" with no earlier form of the word.
            Assert.Equal("(SELECT 1) t", EvveRo.RENBELIX.DatabaseObjects.DSCMapping.TruncateAfterWord("SELECT [a] FROM (SELECT 1) t", "FROM"));
        }

        [Fact]
        public void DownloadToCsv_WritesTheWarehouseTable()
        {
            Exec("EvveRoDW", @"IF OBJECT_ID(N'dbo.LdExport', 'U') IS NOT NULL DROP TABLE dbo.LdExport;
                CREATE TABLE dbo.LdExport (Id int NOT NULL, Name nvarchar(40) NULL);
                INSERT INTO dbo.LdExport (Id, Name) VALUES (1, N'one'), (2, NULL);");
            StandIn.OpenEntity();
            string workFolder = Default.PathDirectoryWork;
            try
            {
                // The work folder with its downloads folder, as an earlier run leaves it.
                Default.PathDirectoryWork = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evvero-load-" + Guid.NewGuid().ToString("N"), "DS_Downloads")).Parent.FullName + @"\";
                RefreshControl.Job_Key_Active = "";
                RefreshControl.ClearResult();

                RefreshControl.Exportfile("[dbo].LdExport");

                Assert.Equal("", RefreshControl.ComandResult);
                Assert.Equal(new[] { "Id,Name", "1,one", "2," }, File.ReadAllLines(Default.PathDirectoryWork + @"DS_Downloads\dbo.LdExport.csv"));
            }
            finally { Default.PathDirectoryWork = workFolder; }
        }

        [Fact]
        public void DownloadToCsv_QuotesAValueWithACommaOrAQuote()
        {
            Exec("EvveRoDW", @"IF OBJECT_ID(N'dbo.LdExportQ', 'U') IS NOT NULL DROP TABLE dbo.LdExportQ;
                CREATE TABLE dbo.LdExportQ (Id int NOT NULL, Name nvarchar(40) NULL);
                INSERT INTO dbo.LdExportQ (Id, Name) VALUES (1, N'Smith, John'), (2, N'the ""best""');");
            StandIn.OpenEntity();
            string workFolder = Default.PathDirectoryWork;
            try
            {
                Default.PathDirectoryWork = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evvero-load-" + Guid.NewGuid().ToString("N"), "DS_Downloads")).Parent.FullName + @"\";
                RefreshControl.Job_Key_Active = "";
                RefreshControl.ClearResult();

                RefreshControl.Exportfile("[dbo].LdExportQ");

                Assert.Equal(new[] { "Id,Name", "1,\"Smith, John\"", "2,\"the \"\"best\"\"\"" }, File.ReadAllLines(Default.PathDirectoryWork + @"DS_Downloads\dbo.LdExportQ.csv"));
            }
            finally { Default.PathDirectoryWork = workFolder; }
        }
    }
}
