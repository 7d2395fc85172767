// Entities and the start switches: new entity, entity info,
// debug level, the entity's data warehouse, the metadata connection, login, close, the switches.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvveRo.CustomControls;
using EvveRo.GALVAZA.Settings;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using Xunit;

namespace EvveRo.Tests
{
    public class EntityTests
    {
        /// <summary>Runs a private handler or method the way its button or caller does.</summary>
        static object Call(object target, string name, params object[] args)
        {
            Type t = target as Type ?? target.GetType();
            MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            try { return m.Invoke(target is Type ? null : target, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);

        /// <summary>Reads one value from the metadata DB (through the program's MetaDataSystem; the test has no SqlClient reference).</summary>
        static string Scalar(string sql) =>
            ((string)typeof(MetaDataSystem).GetMethod("ExecuteScalar_String").Invoke(null, new object[] { sql, true, null }))?.Trim();

        /// <summary>A fresh entity reserved the way Default.NewEntityOption reserves one (NewEntityKey), as the seeded admin.</summary>
        static string NewEntity()
        {
            StandIn.Connect();
            Default.vUser_Key = "1";
            DSSecurity.User_UserName = "admin";
            string key = Default.NewEntityKey();
            Assert.False(string.IsNullOrEmpty(key));
            Default.vEntity_Key = key;
            Default.gAppFlagLockedmode = true;
            // The work folder as the saved parameters give it (under Mono CommonDocuments, which
            // SetPathDirectoryWork starts from, is empty).
            if (string.IsNullOrEmpty(Default.PathDirectoryWork))
            {
                Default.PathDirectoryWork = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "EvveRoWork") + "/";
                System.IO.Directory.CreateDirectory(Default.PathDirectoryWork);
            }
            return key;
        }

        /// <summary>Clears the entity in memory the way NewEntityOption does before its dialogs.</summary>
        static void ClearEntityInMemory()
        {
            Default.vEntity_Name_Entity = Default.vEntity_EntityID = Default.vEntity_URL = Default.vEntity_SourceSystem = Default.vEntity_Phone = "";
            Default.vEntity_Version = "";
            DSMail.UserName = DSMail.Subject = DSMail.NotificationSubject = DSMail.Email_List_Notification = DSMail.Email_list_UserMasters = "";
            DSMail.NotificationType = 0;
            Default.dicDataSource.Clear();
            Default.dicStatement.Clear();
            Default.gAppFlagNewEntity = 0;
            Default.DSADMMODE = true;
            Default.isStatementVersionChangedManually = true;   // as the program starts (an earlier entity edit turns it off)
        }

        /// <summary>The entity's data warehouse chosen in CTDataWarehouse, as its Save button does.</summary>
        static CTDataWarehouse ChooseDataWarehouse(string dataWarehouseKey)
        {
            var form = new CTDataWarehouse();
            Call(form, "FillDwGrid");
            foreach (var item in form.DWlist)
            {
                if (item.Value.DataWarehouse_key == dataWarehouseKey)
                {
                    form.selectedDW = item.Key;
                }
            }
            Default.ConfirmReturn = false;
            Call(form, "bConfirm_Click", form, EventArgs.Empty);
            return form;
        }

        // The administrator's entity list (DSADMClientLs, filled by GetAdmList with Maintenance_Interface's
        // list of enabled entities) hands the entity chosen for editing on, and Maintenance_Interface's Edit branch loads it.
        [Fact]
        public void AdminEntityList_EditChosenEntity_LoadsIt()
        {
            StandIn.Connect();
            Default.vUser_Key = "1";
            DSSecurity.User_UserName = "admin";
            Default.GetAdmList("SELECT [Entity_Key],[Name_Entity],[EntityID], MetadataETLVersion, COALESCE([Locked], 0) as Locked FROM [Entity] WHERE [Enabled] = 1 Order by EntityID;");
            int row = Default.vCtlLstADM_EKey.IndexOf("1");
            Assert.True(row >= 0);
            Default.vEditEntity_Name_Entity = Default.vCtlLstADM_EName[row].ToString();
            DSInstanceControl.MainSelectControl = DSInstanceControl.SelectControl.None;
            using (var list = new DSADMClientLs())
            {
                list.Show();
                Call(list, "bEdit_Click", list, EventArgs.Empty);
            }
            Assert.Equal(DSInstanceControl.SelectControl.Edit, DSInstanceControl.MainSelectControl);
            Assert.Equal(Default.vCtlLstADM_EKey[row].ToString(), Default.vEntity_Key);

            try
            {
                Default.ResetForEntitySwitchAggressive();
                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.Load(fillDataSource: false);
                Assert.Equal("EvveRo", Default.vEntity_Name_Entity);
                Assert.Equal("1", Default.vEntity_EntityID);
            }
            finally
            {
                DSInstanceControl.MainSelectControl = DSInstanceControl.SelectControl.None;
                // ResetForEntitySwitchAggressive turns User_Lock's version check on; the stand-in's style-126
                // dates (standin-requests.md) would make it fail for later tests' new entities with a modal box.
                Default.isStatementVersionChangedManually = true;
            }
        }

        // A new entity (Maintenance_Interface's New branch, Default.NewEntityOption) — reserved, given the warehouse
        // entered in its New Data Warehouse dialog (CTDataWSQL) and its client info (DSInformation) — is an enabled entity
        // with that name and ID, and its registration mail, sent when its main window closes (DSMail.Register), reaches the
        // mail server of the [EMail] row, here a listener of this test's own on 127.0.0.1.
        [Fact]
        public void NewEntity_ReservedGivenAWarehouseAndSaved_IsEnabledAndMailsItsRegistration()
        {
            NewEntity();
            ClearEntityInMemory();
            string id = "ET" + DateTime.Now.ToString("HHmmssfff");
            var smtp = FormTests.Smtp(out var listener);
            Execute($@"INSERT INTO [EMail] (Entity_Key, Host_Name, Type, CredentialType, Port, User_Name, UserPassword, AlwaysSendToEmail, SendEmailToSales, SendEmailToTech)
                           VALUES (0, N'127.0.0.1', 0, 0, {((System.Net.IPEndPoint)listener.LocalEndpoint).Port}, N'etl@entitytests.test', N'', N'', N'', N'');
                       INSERT INTO [User] (UserName, UserToken, Enabled, UserType) VALUES (N'{ClientEmail(id)}', N'EntityTestsToken', 1, 1);");
            try
            {
                Assert.True(NewEntityOption(id, id.ToLower()));
                string key = Default.vEntity_Key;
                Assert.Equal("True", Scalar($"SELECT [Enabled] FROM [Entity] WHERE Entity_Key = {int.Parse(key)}"));
                Assert.Equal("Entity test " + id, Scalar($"SELECT Name_Entity FROM [Entity] WHERE Entity_Key = {int.Parse(key)}"));
                Assert.Equal(id, Scalar($"SELECT EntityID FROM [Entity] WHERE Entity_Key = {int.Parse(key)}"));

                DSMail.Register(key);
                Assert.True(smtp.Wait(10000), "no mail reached the listener");
                Assert.Contains($"RCPT TO:<{ClientEmail(id)}>", smtp.Result);
                Assert.Contains("EntityTestsToken", smtp.Result);
            }
            finally
            {
                listener.Stop();
                Execute($@"DELETE FROM [EMail] WHERE User_Name = N'etl@entitytests.test';
                           DELETE FROM [User] WHERE UserName = N'{ClientEmail(id)}';");
            }
        }

        // A new entity with the New Data Warehouse dialog's Schema box left empty: the new entity's main window opens, right
        // after its client info is saved and again when the entity is opened from the list, with the one schema its
        // zLog tables were made in (dbo) as its only Target Schema.
        [Fact]
        public void NewEntity_WarehouseWithoutSchema_OpensItsMainWindowInDbo()
        {
            NewEntity();
            ClearEntityInMemory();
            string id = "ES" + DateTime.Now.ToString("HHmmssfff");
            string uiCode = Default.ArgUICode;
            try
            {
                Assert.True(NewEntityOption(id, ""));
                string key = Default.vEntity_Key;
                Assert.Equal("NULL", Scalar($"SELECT CASE WHEN dw.[Schema] IS NULL THEN 'NULL' END FROM [Entity] e JOIN [DataWarehouse] dw ON dw.DataWarehouse_Key = e.DataWarehouse_Key WHERE e.Entity_Key = {int.Parse(key)}"));
                for (int open = 0; open < 2; open++)
                {
                    if (open == 1)      // Maintenance_Interface's Edit branch, as the entity list opens it
                    {
                        Default.ResetForEntitySwitchAggressive();
                        EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.Load(fillDataSource: false);
                    }
                    if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings)) Default.ActivateDataWarehouse();
                    Default.ArgUICode = "log";      // the main window is made, not shown
                    using (var main = new DSMain())
                    {
                        Default.ArgUICode = uiCode;
                        var schemas = Field<ToolStripMenuItem>(main, "MoreAction").DropDownItems["TargetSchema"] as ToolStripMenuItem;
                        Assert.Equal(new[] { "dbo" }, schemas.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
                    }
                }
            }
            finally
            {
                Default.ArgUICode = uiCode;
                Default.isStatementVersionChangedManually = true;
            }
        }

        // A new entity made after another entity was opened in the same session: the new entity gets this device's [EntityAgentDevice]
        // link when its client info is saved, and Settings > Devices' Master and Save make this device its master.
        [Fact]
        public void NewEntity_AfterAnotherEntity_ThisDeviceIsMadeItsMaster()
        {
            StandIn.OpenEntity();
            NewEntity();
            ClearEntityInMemory();
            string id = "EM" + DateTime.Now.ToString("HHmmssfff");
            try
            {
                Assert.True(NewEntityOption(id, id.ToLower()));
                string link = $"FROM [EntityAgentDevice] WHERE Entity_Key = {int.Parse(Default.vEntity_Key)} AND AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey}";
                Assert.Equal("1", Scalar("SELECT COUNT(1) " + link));
                StandIn.MakeThisDeviceMaster();
                Assert.Equal("True", Scalar("SELECT IsDefault " + link));
                Assert.Equal(DSConstantArea.EnvrmDeviceKey, ds.tools.lib.DSUtil.MasterDevicePK);
            }
            finally
            {
                Default.isStatementVersionChangedManually = true;
            }
        }

        /// <summary>
        /// Default.NewEntityOption as a user answers its dialogs: the New Data Warehouse dialog (CTDataWSQL) given the stand-in's
        /// server, sa, the schema and EvveRoDW, and the client info (DSInformation) given the entity's name, ID and e-mail.
        /// </summary>
        static bool NewEntityOption(string id, string schema)
        {
            var answered = new System.Collections.Generic.HashSet<Form>();
            EventHandler enter = (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && (f is CTDataWSQL || f is DSInformation) && answered.Add(f)).ToList())
                {
                    if (form is CTDataWSQL dw)
                    {
                        Field<ComboBox>(dw, "Autentication").SelectedIndex = 1;
                        Field<TextBox>(dw, "tServerName").Text = "127.0.0.1," + StandIn.Port;
                        Field<TextBox>(dw, "Username").Text = "sa";
                        Field<TextBox>(dw, "Password").Text = "standin";
                        Field<TextBox>(dw, "tSchema").Text = schema;
                        Field<ComboBox>(dw, "cDBName").Text = "EvveRoDW";
                        Call(dw, "BSave_Click", dw, EventArgs.Empty);
                    }
                    else
                    {
                        AnswerInfo(form, "Entity test " + id, id, ClientEmail(id));
                    }
                }
            };
            Application.Idle += enter;
            try
            {
                return (bool)Call(typeof(Default), "NewEntityOption");
            }
            finally
            {
                Application.Idle -= enter;
            }
        }

        /// <summary>
        /// The new entity's e-mail user, one per entity: saving the client info makes a [User] of that name when there is
        /// none, and the registration mail goes to every [User] of the name, so a shared name would mail another test's user too.
        /// </summary>
        static string ClientEmail(string id) => "client." + id.ToLower() + "@entitytests.test";

        /// <summary>The client info entered in the DSInformation dialog a new or duplicated entity shows, and its Save clicked.</summary>
        static void AnswerInfo(Form info, string name, string id, string email)
        {
            try
            {
                Field<TextBox>(info, "tCname").Text = name;
                Field<TextBox>(info, "tCsite").Text = id;
                Field<TextBox>(info, "tSend").Text = email;
                Call(info, "bSave_Click", info, EventArgs.Empty);
            }
            finally
            {
                if (!info.IsDisposed)
                {
                    info.Dispose();     // ends Application.Run without the close prompt
                }
            }
        }

        /// <summary>The client info entered in DSInformation and saved, as a new entity's last step.</summary>
        static void SaveInfo(string name, string id, string email)
        {
            var info = new DSInformation();
            Call(info, "Settings_Load", info, EventArgs.Empty);
            Field<TextBox>(info, "tCname").Text = name;
            Field<TextBox>(info, "tCsite").Text = id;
            Field<TextBox>(info, "tSend").Text = email;
            Assert.True((bool)Call(info, "Save_Info"));
        }

        // Delete an entity: chosen in the entity list and confirmed (DSADMClientLs.bDelete_Click), then
        // Maintenance_Interface's login loop disables it and lists the entities without it.
        [Fact]
        public void DeleteEntity_ChosenInTheListAndConfirmed_IsDisabled()
        {
            string key = NewEntity();
            ClearEntityInMemory();
            ChooseDataWarehouse("1");
            SaveInfo("Delete test " + key, "DT" + key, "admin");

            Default.GetAdmList("SELECT [Entity_Key],[Name_Entity],[EntityID], MetadataETLVersion, COALESCE([Locked], 0) as Locked FROM [Entity] WHERE [Enabled] = 1 Order by EntityID;");
            using (var list = new DSADMClientLs())
            {
                list.Show();
                // The user clicks the entity's row.
                var grid = Field<DataGridView>(list, "dgvEntities");
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[0].Value?.ToString() == "DT" + key).Cells[0];
                JobTests.Answering(() => Call(list, "bDelete_Click", list, EventArgs.Empty));
            }
            Assert.Equal(DSInstanceControl.SelectControl.Delete, DSInstanceControl.MainSelectControl);
            Assert.Equal(key, Default.vEntity_Key);

            // The loop's next round: the seeded admin logs in by token, the entity is disabled, the list is closed.
            DSSecurity.User_UserToken = "admin";
            DSSecurity.User_UserPassword = null;
            string argKey = "", argId = "";
            try { JobTests.Answering(() => Default.Maintenance_Interface("", ref argKey, ref argId)); }
            finally { DSInstanceControl.MainSelectControl = DSInstanceControl.SelectControl.None; }
            Assert.Equal("False", Scalar($"SELECT [Enabled] FROM [Entity] WHERE Entity_Key = {int.Parse(key)}"));
            Assert.DoesNotContain(key, Default.vCtlLstADM_EKey.Cast<object>().Select(k => k.ToString()));
        }

        // Duplicating an entity (Maintenance_Interface's Duplicate branch, Default.DuplicateEntityOption) saves the
        // chosen entity's tables under a new entity with the name and ID entered in the DSInformation window it runs.
        [Fact]
        public void DuplicateEntity_SavesItsTablesUnderTheNewEntity()
        {
            StandIn.Connect();
            // Entity 1's source and table, as the user made them.
            Execute(@"
                INSERT INTO [DataSource] ([Entity_Key],[Name],[TypeID],[Enabled],[isDW]) VALUES (1, N'ED source', 0, 1, 0);
                INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[DataSource_Key],[Enabled],[VersionSequential],[ObjectType])
                    SELECT 1, 9401, N'ED table', MAX(DataSource_Key), 1, 0, 1 FROM [DataSource] WHERE Entity_Key = 1 AND [Name] = N'ED source';
                INSERT INTO [StatementColumn] ([Entity_Key],[StatementID],[ColumnID],[SourceColumnName],[SourcePK],[TempForceVMax],[TargetPK]) VALUES (1, 9401, 1, N'ED column', 0, 0, 0);");
            try
            {
                Default.vUser_Key = "1";
                DSSecurity.User_UserName = "admin";
                ClearEntityInMemory();
                Default.vEntity_Key = "1";      // as DSADMClientLs hands on the entity chosen to duplicate
                Default.gAppFlagLockedmode = true;
                string id = "ED" + DateTime.Now.ToString("HHmmssfff");
                string tables = Scalar("SELECT count(*) FROM [Statement] WHERE Entity_Key = 1");
                EventHandler enter = null;
                enter = (sender, e) =>
                {
                    Application.Idle -= enter;
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form is DSInformation info)
                        {
                            AnswerInfo(info, "Entity copy " + id, id, "owner@example.com");
                            break;
                        }
                    }
                };
                Application.Idle += enter;
                Assert.True((bool)Call(typeof(Default), "DuplicateEntityOption"));
                int key = int.Parse(Default.vEntity_Key);
                Assert.NotEqual(1, key);
                Assert.Equal("True", Scalar($"SELECT [Enabled] FROM [Entity] WHERE Entity_Key = {key}"));
                Assert.Equal(id, Scalar($"SELECT EntityID FROM [Entity] WHERE Entity_Key = {key}"));
                Assert.Equal(tables, Scalar($"SELECT count(*) FROM [Statement] WHERE Entity_Key = {key}"));
                // The table points at the new entity's copy of its source, and keeps its column.
                Assert.Equal("ED source", Scalar($"SELECT d.[Name] FROM [Statement] s INNER JOIN [DataSource] d ON d.DataSource_Key = s.DataSource_Key WHERE s.Entity_Key = {key} AND d.Entity_Key = {key} AND s.Name_Statement = N'ED table'"));
                Assert.Equal("ED column", Scalar($"SELECT SourceColumnName FROM [StatementColumn] WHERE Entity_Key = {key} AND StatementID = 9401"));
                // This device is linked to the copy, so Settings › Devices can make it the copy's master.
                Assert.Equal("1", Scalar($"SELECT COUNT(1) FROM [EntityAgentDevice] WHERE Entity_Key = {key} AND AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey}"));
            }
            finally
            {
                // Entity 1 as the seed has it again, for the tests after this one.
                Execute(@"DELETE FROM [StatementColumn] WHERE Entity_Key = 1 AND StatementID = 9401;
                    DELETE FROM [Statement] WHERE Entity_Key = 1 AND StatementID = 9401;
                    DELETE FROM [DataSource] WHERE Entity_Key = 1 AND [Name] = N'ED source';");
            }
        }

        // "Create now" in CTDataWSQL creates the warehouse database on the server and saves it as
        // the entity's new data warehouse; Save in CTDataWarehouse then gives the entity the seeded warehouse again.
        [Fact]
        public void DataWarehouse_CreateNowThenChooseAnother_AssignsEachToTheEntity()
        {
            int key = int.Parse(NewEntity());
            ClearEntityInMemory();
            string db = "EvveRoDW_E" + key;
            var form = new CTDataWSQL { DW_Updating = new StDataWarehouse() };
            Call(form, "DataS_Load", form, EventArgs.Empty);
            Field<ComboBox>(form, "Autentication").SelectedIndex = 1;
            Field<TextBox>(form, "tServerName").Text = "127.0.0.1," + StandIn.Port;
            Field<TextBox>(form, "Username").Text = "sa";
            Field<TextBox>(form, "Password").Text = "standin";
            Field<ComboBox>(form, "cDBName").Text = db;
            Default.ConfirmReturn = false;
            Call(form, "bCreatenow_Click", form, EventArgs.Empty);
            Assert.True(Default.ConfirmReturn);
            Assert.Equal("1", Scalar($"SELECT count(*) FROM sys.databases WHERE name = 'EvveRoDW_E{key}'"));
            int dwKey = int.Parse(Scalar($"SELECT DataWarehouse_Key FROM [Entity] WHERE Entity_Key = {key}"));
            Assert.Equal(db, Scalar($"SELECT DBName FROM [DataWarehouse] WHERE DataWarehouse_Key = {dwKey}"));

            ChooseDataWarehouse("1");
            Assert.True(Default.ConfirmReturn);
            Assert.Equal("1", Scalar($"SELECT DataWarehouse_Key FROM [Entity] WHERE Entity_Key = {key}"));
            Assert.Equal("EvveRoDW", DSDataWarehouse.DBName);
        }

        /// <summary>Runs a statement on the metadata DB through the program's MetaDataSystem.</summary>
        static void Execute(string sql) =>
            typeof(MetaDataSystem).GetMethod("ExecuteNonQuery").Invoke(null, new object[] { sql, 0, true, false, null, false });

        // A user issued with a token and no password yet logs in as a new user: DSLoginId recognises the
        // user, takes the new password (twice) and hands the credentials on for the metadata check.
        [Fact]
        public void Login_NewUserWithToken_HandsOnTheCredentials()
        {
            StandIn.Connect();
            Execute(@"IF NOT EXISTS (SELECT 1 FROM [User] WHERE UserName = 'entitytests.login')
                          INSERT INTO [User] (UserName, UserToken, UserType, Enabled, Entity_Default, DataWarehouse_Key, IsDesktopUser)
                              VALUES ('entitytests.login', 'entitytests-token', 1, 1, 1, 1, 1);
                      UPDATE [User] SET UserPasswordE = NULL WHERE UserName = 'entitytests.login';");
            DSConstantArea.UIADM_on = false;
            DSSecurity.User_UserPassword = null;
            DSSecurity.User_UserName = DSSecurity.User_UserToken = DSSecurity.User_Select_Entity_Key = "";
            DSSecurity.savepLogin_WaitTime = new DateTime();
            DSSecurity.iLogin_Count = 0;
            using (var login = new DSLoginId())
            {
                login.Show();
                Field<TextBox>(login, "Username").Text = "entitytests.login";
                Call(login, "Username_Validated", login, EventArgs.Empty);
                Assert.True(Default.DSinfoNewUser);
                Assert.True(Field<CheckBox>(login, "cNewUser").Checked);
                Assert.Equal("entitytests-token", Field<TextBox>(login, "tToken").Text);
                Field<TextBox>(login, "tTPassword").Text = "Evvero@Login2026";
                Field<TextBox>(login, "tRPassword").Text = "Evvero@Login2026";
                Call(login, "bLogin_Click", login, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, login.OperationResult);
                login.Close();
            }
            try
            {
                Assert.Equal("entitytests.login", DSSecurity.User_UserName);
                Assert.Equal("entitytests-token", DSSecurity.User_UserToken);
                Assert.Equal("Evvero@Login2026", DSSecurity.User_UserPassword);
            }
            finally
            {
                DSSecurity.User_UserName = DSSecurity.User_UserToken = "admin";     // the seeded user the other tests run as
                DSSecurity.User_UserPassword = null;
            }
        }

        // A disabled user with no password yet is not taken for a new user at the login.
        [Fact]
        public void Login_DisabledNewUser_IsNotRecognised()
        {
            StandIn.Connect();
            Execute(@"IF NOT EXISTS (SELECT 1 FROM [User] WHERE UserName = 'entitytests.disabled')
                          INSERT INTO [User] (UserName, UserToken, UserType, Enabled, Entity_Default, DataWarehouse_Key, IsDesktopUser)
                              VALUES ('entitytests.disabled', 'entitytests-disabled', 1, 0, 1, 1, 1);");
            string userKey = Default.vUser_Key, token = DSSecurity.User_UserToken;
            try
            {
                DSSecurity.Valid_UserNow("entitytests.disabled", "");
                Assert.False(Default.DSinfoNewUser);
            }
            finally
            {
                Default.vUser_Key = userKey;
                DSSecurity.User_UserToken = token;
                Default.DSinfoNewUser = false;
            }
        }

        // Closing the entity's main window releases the entity the user holds.
        [Fact]
        public void CloseEntity_ReleasesTheEntityLock()
        {
            int key = int.Parse(NewEntity());
            Assert.Equal("1", Scalar($"SELECT User_lock_Key FROM [Entity] WHERE Entity_Key = {key}"));
            string uiCode = Default.ArgUICode;
            Default.ArgUICode = "log";      // as `-ui log` opens it: the window is not made visible by its constructor
            try
            {
                using (var main = new DSMain())
                {
                    Call(main, "Form_Close_Click", main, EventArgs.Empty);
                }
            }
            finally
            {
                Default.ArgUICode = uiCode;
            }
            Assert.Equal("0", Scalar($"SELECT COALESCE(User_lock_Key, 0) FROM [Entity] WHERE Entity_Key = {key}"));
        }

        // In Settings > General the entity's client name, notification type and list are edited and
        // a work folder below the current one is picked; Save stores them on the entity.
        [Fact]
        public void General_EditInfoNotificationAndWorkFolder_AreSaved()
        {
            int key = int.Parse(NewEntity());
            ClearEntityInMemory();
            Default.vEntity_Name_Entity = "Entity general " + key;      // the entity as DSMetaData.Load leaves it
            Default.vEntity_EntityID = "EG" + key;
            DSMail.Email_list_UserMasters = "owner@example.com";
            string work = Default.PathDirectoryWork;
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "evvero-work") + "/";
            System.IO.Directory.CreateDirectory(root);
            Default.PathDirectoryWork = root;
            try
            {
                var general = new TBGeneral();
                Field<TextBox>(general, "tCname").Text = "Entity renamed " + key;
                Field<Label>(general, "lPathWork").Text = root + "e" + key;     // as bPathWork's folder dialog sets it
                Assert.Equal(root + "e" + key, Default.PathDirectoryWork);
                Assert.True(System.IO.Directory.Exists(root + "e" + key));
                Field<ComboBox>(general, "cNotificationType").SelectedIndex = 1;
                Field<TextBox>(general, "tNotify").Text = "ops@example.com";
                general.tNotify_Leave(general, EventArgs.Empty);
                Assert.True(Default.dicTabSettingsChange[TabSettings.General]);

                Assert.True((bool)Call(general, "Save_Info"));
                Assert.Equal("Entity renamed " + key, Scalar($"SELECT Name_Entity FROM [Entity] WHERE Entity_Key = {key}"));
                Assert.Equal("1", Scalar($"SELECT EmailNotificationType FROM [Entity] WHERE Entity_Key = {key}"));
                Assert.Equal("ops@example.com", Scalar($"SELECT EmailNotification FROM [Entity] WHERE Entity_Key = {key}"));
            }
            finally
            {
                Default.PathDirectoryWork = work;
            }
        }

        // A new site ID that begins with the old one, saved while a table's SQL names the old ID (its
        // "0_" column and a quoted value), is written into that SQL once and the save ends.
        [Fact]
        public void General_NewSiteIdStartingWithTheOld_RewritesTheSqlAndSaves()
        {
            int key = int.Parse(NewEntity());
            ClearEntityInMemory();
            Default.vEntity_Name_Entity = "Entity site " + key;
            Default.vEntity_EntityID = "ES" + key;
            DSMail.Email_list_UserMasters = "owner@example.com";
            Default.dicStatement.Add(1, new EvveRo.RENBELIX.Model.DSStatement { vStatement_ID = 1, vStatement_Name_Statement = "Sales",
                vStatement_SQLStatement = $"SELECT [0_ES{key}], Amount FROM Sales WHERE Site = 'ES{key}'" });
            var general = new TBGeneral();
            Field<TextBox>(general, "tCsite").Text = "ES" + key + "B";
            bool saved = false, ended = false;
            var test = System.Threading.Thread.CurrentThread;
            var stop = new System.Threading.Thread(() => { System.Threading.Thread.Sleep(60000); if (!ended) test.Abort(); });
            stop.IsBackground = true;
            stop.Start();
            try { saved = (bool)Call(general, "Save_Info"); }
            catch (System.Threading.ThreadAbortException) { System.Threading.Thread.ResetAbort(); }
            finally { ended = true; }
            string sql = Default.dicStatement[1].vStatement_SQLStatement;
            Default.dicStatement.Clear();
            Assert.True(saved, "the save did not end within a minute");
            Assert.Equal($"SELECT [0_ES{key}B], Amount FROM Sales WHERE Site = 'ES{key}'", sql);
            Assert.Equal("ES" + key + "B", Scalar($"SELECT EntityID FROM [Entity] WHERE Entity_Key = {key}"));
        }

        // More than 200 characters in the client e-mail box are refused (the box's warning) and not stored.
        [Fact, DialogGuard]
        public void General_ClientEmailOver200Characters_IsNotSaved()
        {
            int key = int.Parse(NewEntity());
            ClearEntityInMemory();
            Default.vEntity_Name_Entity = "Entity mail " + key;
            Default.vEntity_EntityID = "EM" + key;
            DSMail.Email_list_UserMasters = "owner@example.com";
            var general = new TBGeneral();
            Field<TextBox>(general, "tSend").Text = string.Join(";", Enumerable.Range(1, 12).Select(i => $"owner{i}@example.com"));
            Assert.True(Field<TextBox>(general, "tSend").Text.Length > 200);
            Assert.False((bool)Call(general, "Save_Info"));
            Assert.Equal("owner@example.com", DSMail.Email_list_UserMasters);
        }

        // "Create now" that cannot reach the server (nothing listens on port 1) saves nothing: the entity keeps its warehouse.
        [Fact]
        public void DataWarehouse_CreateNowOnUnreachableServer_SavesNothing()
        {
            int key = int.Parse(NewEntity());
            ClearEntityInMemory();
            var form = new CTDataWSQL { DW_Updating = new StDataWarehouse() };
            Call(form, "DataS_Load", form, EventArgs.Empty);
            Field<ComboBox>(form, "Autentication").SelectedIndex = 1;
            Field<TextBox>(form, "tServerName").Text = "127.0.0.1,1";
            Field<RichTextBox>(form, "tStrConn").Text = "Connect Timeout=2";     // the connection-string tab's extra keys
            Field<TextBox>(form, "Username").Text = "sa";
            Field<TextBox>(form, "Password").Text = "standin";
            Field<ComboBox>(form, "cDBName").Text = "EvveRoDW_Bad" + key;
            Default.ConfirmReturn = false;
            Call(form, "bCreatenow_Click", form, EventArgs.Empty);
            Assert.False(Default.ConfirmReturn);
            Assert.Equal("0", Scalar($"SELECT count(*) FROM [DataWarehouse] WHERE DBName = 'EvveRoDW_Bad{key}'"));
            Assert.Equal("1", Scalar($"SELECT DataWarehouse_Key FROM [Entity] WHERE Entity_Key = {key}"));
        }

        // The debug level chosen in Settings > General is stored on the entity.
        [Fact]
        public void DebugLevel_ChosenInGeneral_IsStoredOnTheEntity()
        {
            string key = NewEntity();
            ClearEntityInMemory();
            DSConstantArea.Active_Debug_Level = 0;
            var general = new TBGeneral();
            Field<ComboBox>(general, "Debugmode").SelectedIndex = 2;
            Assert.Equal(2, DSConstantArea.Active_Debug_Level);
            Assert.Equal("2", Scalar($"SELECT DebugLevel FROM [Entity] WHERE Entity_Key = {int.Parse(key)}"));
            DSConstantArea.Active_Debug_Level = 0;
        }

        // The metadata server given in DSAdvancedMetadata becomes the metadata connection and is saved
        // with the program's parameters, where the next start reads it.
        [Fact]
        public void AdvancedMetadata_Save_IsTheSavedMetadataConnection()
        {
            StandIn.Connect();
            string before = DSSecurity.sAlternativeMetadata;
            try
            {
                var form = new DSAdvancedMetadata();
                Field<TextBox>(form, "tServerName").Text = "127.0.0.1," + StandIn.Port;
                Field<TextBox>(form, "tDBName").Text = "EvveRoMetadata";
                Field<TextBox>(form, "tLogin").Text = "sa";
                Field<TextBox>(form, "tPassword").Text = "standin";
                Call(form, "bSave_Click", form, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Contains("EvveRoMetadata", MetaDataSystem.ConnectionStrings);

                string saved = DSSecurity.sAlternativeMetadata;
                DSSecurity.sAlternativeMetadata = "";
                DSCParameters.GetProgramDataParams(new DSCCommonApplicationData(Default.Companyfolder, Default.Applicationfolder, true));
                Assert.Equal(saved, DSSecurity.sAlternativeMetadata);
                Assert.Equal("1", Scalar("SELECT count(*) FROM [User] WHERE UserName = 'admin'"));
            }
            finally
            {
                DSSecurity.sAlternativeMetadata = before;
                DSCParameters.SaveParameters();
                StandIn.Connect();
            }
        }

        // The token form: a connection token pasted in DSTokenMetaConn is the metadata connection once saved.
        [Fact]
        public void TokenMetaConn_Save_SetsTheMetadataConnection()
        {
            StandIn.Connect();
            string before = DSSecurity.sAlternativeMetadata;
            try
            {
                var form = new DSTokenMetaConn();
                Field<RichTextBox>(form, "tTokenConn").Text = new RENBELIXCrypto().Encrypt(StandIn.Connection("EvveRoMetadata"));
                MetaDataSystem.ConnectionStrings = "";
                Call(form, "bSave_Click", form, EventArgs.Empty);
                Assert.Equal(StandIn.Connection("EvveRoMetadata"), DSSecurity.sAlternativeMetadata);
                Assert.StartsWith(DSSecurity.sAlternativeMetadata, MetaDataSystem.ConnectionStrings);
                Assert.Equal("1", Scalar("SELECT count(*) FROM [User] WHERE UserName = 'admin'"));
            }
            finally
            {
                DSSecurity.sAlternativeMetadata = before;
                DSCParameters.SaveParameters();
                StandIn.Connect();
            }
        }

        // Start switches: the parser hands the dispatcher of Default.Main the ArgProcType it switches on.
        [Fact]
        public void StartSwitches_MapToTheDispatchedProcType()
        {
            StandIn.Connect();
            Default.vEntity_Key = "";
            string statements = "";
            string[] Parse(params string[] args)
            {
                var a = new object[] { args, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
                Call(typeof(Default), "SetCommandLineService", a);
                statements = (string)a[12];
                return new[] { (string)a[1], (string)a[3], (string)a[5] };   // entity ID, job, ArgProcType
            }
            // -e E -j J: a job run, dispatched (ArgProcType 0 with a job) to RefreshControl.SRVCommand.
            Assert.Equal(new[] { "1", "1", "0" }, Parse("-e", "1", "-j", "1"));
            // -ui agent (the Agent Monitor of DSJobs.AgentMonitor.cs): the window mode 2, no exit.
            Assert.Equal("2", Parse("-e", "1", "-ui", "agent")[2]);
            Assert.Equal("agent", Default.ArgUICode);
            Default.ArgUICode = "";
            // -ls type:ids (Load Now of tables, DSMain_RefreshStatus.cs): a run of the listed statements, ";"-separated.
            Assert.Equal(new[] { "1", "", "0" }, Parse("-e", "1", "-ls", "0:5;6;"));
            Assert.Equal("5;6", statements);
            // positional form (WTS tasks): entity, start code, job; an empty ArgProcType with a job is a run too.
            Assert.Equal(new[] { "1", "7", "" }, Parse("1", "-1", "7"));
        }
    }
}
