/*
 * Signs the user in against the metadata database and opens the maintenance window for an entity.
 * Maintenance_Interface first looks up the user row by name, token and encrypted password, and
 * sets vUser_Key, sUser_UserType and vUser_DataWarehouse_Key. Administrators then loop through an
 * entity list, where they create, duplicate, edit or delete an entity, with DSMain run after each
 * choice. Other users go straight to a permitted entity, a version check and DSMain.
 * NewEntityOption runs the warehouse and information forms in that order and, when both are
 * confirmed, prepares the new entity for the caller to open. The methods share the static user and
 * entity fields of Default, DSSecurity and DSInstanceControl, so the order of the resets and loads
 * matters.
 */
using System;
using System.Threading;
namespace EvveRo
{
    using ds.tools.lib;
    using EvveRo.RENBELIX;
    using EvveRo.RENBELIX.DatabaseObjects;
    using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
    using EvveRo.RENBELIX.DatabaseObjects.MetaData;
    using EvveRo.RENBELIX.Model;
    using Microsoft.Data.SqlClient;
    using System.Diagnostics;
    using System.Windows.Forms;

    public static partial class Default
    {
        public static void Maintenance_Interface(string ArgProcType, ref string ArgEntity_KEY, ref string ArgEntity_ID)
        {
            // The connection serves only the user lookup and is closed at the end of this block,
            // before any entity work or form.
            using (SqlConnection connection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    connection.Open();
                    MainConnector.MetaDataSystem.ConnectionFailure = false;
                }
                catch (Exception ex)
                {
                    // On failure, the warehouse connection string is emptied and the method
                    // returns with vUser_Key as it was.
                    DSConstantArea.ComandLineAtive = false;
                    DSDataWarehouse.ConnectionStrings = string.Empty;
                    // The error is logged once: ConnectionFailure stays true until a later open
                    // succeeds, so repeated failures return without a new message.
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        RefreshControl.SetMessageResult("[DS ERROR : N407] " + MainConnector.MetaDataSystem.Message_Unable_Connect, false, GetExceptionInformation(ex));
                        DSUtilLog(RefreshControl.ComandResult + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    return;
                }
                // Marks the window path as active; the version notice further down opens its
                // instructions only when this is set.
                DSConstantArea.IsActiveInterface = true;
                string Query = string.Empty;
                string vUserTokenE = null;
                // Any non-empty password, even one of spaces only, takes the password batch; the
                // quoted flag inside it is "1" unless the trimmed password is empty, and a blank
                // flag sends the batch to its ELSE, which matches name and password only.
                if (!string.IsNullOrEmpty(DSSecurity.User_UserPassword))
                {
                    // The trimmed password is encrypted and compared with UserPasswordE in that
                    // form, passed as a parameter.
                    vUserTokenE = (new DSCCrypto()).Encrypt(DSSecurity.User_UserPassword.ToString().Trim());
                    // The batch tries three matches in turn: name, password and token; then name
                    // and password with another token; then a user with this token and no stored
                    // password. That last user gets the password stored unless a row with this
                    // name already has it, and is then read back. The result is key, type,
                    // warehouse key and token, a row of nulls for no match, or -1 values when
                    // @MarkKey ended below zero.
                    Query = Query + @"
                                    Declare @MarkKey int = 0;  
                                    SELECT @MarkKey = [User_Key] FROM [User] 
                                                    Where [Enabled] = 1 and UserName = @UserName and 
                                                        [UserPasswordE] = @UserPasswordE and [UserToken] = @UserToken
                                    IF @MarkKey = 0 
                                    Begin 
                                        IF '" + (string.IsNullOrEmpty(DSSecurity.User_UserPassword.ToString().Trim()) == true ? "" : "1") + @"' <> '' 
                                        Begin
                                            SELECT @MarkKey = [User_Key] FROM [User] where [Enabled] = 1 and UserName = @UserName 
                                                        and [UserPasswordE] = @UserPasswordE and [UserToken] <> @UserToken
                                            IF @MarkKey = 0 
                                            Begin
                                                SELECT @MarkKey = [User_Key] FROM [User] where [Enabled] = 1 and [UserToken] = @UserToken 
                                                            and UserName = @UserName 
                                                            and (UserPasswordE is null or UserPasswordE = '')
                                                IF @MarkKey > 0  
                                                    IF NOT EXISTS(SELECT 1 FROM [User] where  UserName = @UserName 
                                                            and [UserPasswordE] = @UserPasswordE" + ")\r\n                                                         UPDATE [User] SET [UserPasswordE] = @UserPasswordE where [User_Key] = @MarkKey;\r\n                                                   SELECT @MarkKey = [User_Key] FROM [User] where [Enabled] = 1 and UserName = @UserName \r\n                                                            and [UserPasswordE] = @UserPasswordE" + @";
                                            End
                                        End
                                    Else
                                        SELECT @MarkKey = [User_Key] FROM [User] where [Enabled] = 1 and UserName = @UserName 
                                                            and [UserPasswordE] = @UserPasswordE
                                    End
                                    IF @MarkKey > 0
                                       SELECT Top 1 @MarkKey as [User_Key],UserType,DataWarehouse_Key,UserToken FROM [User] WHERE [User].[Enabled] = 1 and [User].User_Key = @MarkKey;
                                   ELSE
                                      IF @MarkKey = 0 SELECT null,null,null,null,null;ELSE SELECT -1,-1,'','','';";
                }
                else
                {
                    // Without a password, the user is found by token and name alone.
                    Query = Query + @"SELECT Top 1 [User_Key],UserType,DataWarehouse_Key,UserToken FROM [User] WHERE [User].[Enabled] = 1  
                                                                        and [User].[UserToken] = @UserToken 
                                                                        and [User].UserName = @UserName";
                }
                // CommandTimeout 0 lets the lookup wait without limit.
                using (SqlCommand dsGetKeyUserByPassword = new SqlCommand(Query, connection)
                {
                    CommandTimeout = 0
                })
                {
                    // Name and token are trimmed before binding; @UserPasswordE is added only when
                    // the password batch, the one that uses it, was built.
                    dsGetKeyUserByPassword.Parameters.AddWithValue("@UserName", DSSecurity.User_UserName.ToString().Trim());
                    dsGetKeyUserByPassword.Parameters.AddWithValue("@UserToken", DSSecurity.User_UserToken.ToString().Trim());
                    if (vUserTokenE != null)
                    {
                        dsGetKeyUserByPassword.Parameters.AddWithValue("@UserPasswordE", vUserTokenE);
                    }
                    using (SqlDataReader dtrKeys = dsGetKeyUserByPassword.ExecuteReader())
                    {
                        DSConstantArea.ComandLineAtive = false;
                        // "-1" is the refusal marker: it stays when the reader returns no row, and
                        // the -1 row of the batch sets it too. A row of nulls instead gives an
                        // empty key, UserType 0 and an empty token.
                        vUser_Key = "-1";
                        while (dtrKeys.Read())
                        {
                            vUser_Key = dtrKeys.GetValue(0).ToString();
                            // A null UserType reads as an empty string and counts as 0.
                            sUser_UserType = (!string.IsNullOrEmpty(dtrKeys.GetValue(1).ToString()) ? int.Parse(dtrKeys.GetValue(1).ToString()) : 0);
                            vUser_DataWarehouse_Key = dtrKeys.GetValue(2).ToString().Trim();
                            // The token read back replaces the one used for the lookup.
                            DSSecurity.User_UserToken = dtrKeys.GetValue(3).ToString().Trim();
                            // Only the first row is read.
                            break;
                        }
                    }
                }
            }
            // On refusal, the password is cleared and the parameters are saved without it. The key
            // stays "-1", which is not empty, so Main does not show the login again.
            if (vUser_Key == "-1")
            {
                DSUtilLog("User password registration failed! " + DSConstantArea.gAppCstLineSkip + " This password is not authorized for the registration of this user.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                DSSecurity.User_UserPassword = null;
                DSCParameters.SaveParameters();
                return;
            }
            // Reaching here means the lookup did not refuse, so the login count starts over.
            DSSecurity.iLogin_Count = 0;
            // Administrator mode needs type 99 or 98 and a ProcType of "" or "0"; other ProcTypes
            // take the ordinary path even for these types.
            if (string.IsNullOrEmpty(ArgProcType) || ArgProcType == "0")
            {
                if (sUser_UserType == 99 || sUser_UserType == 98)
                {
                    DSConstantArea.UIADM_on = true;
                }
            }
            // An empty key comes from the row of nulls. With no earlier user id, this is error
            // 0002. Otherwise the entity is loaded if one is set, and ETLExit(0, 39) is called
            // when no mail user name is set.
            if (string.IsNullOrEmpty(vUser_Key))
            {
                if (string.IsNullOrEmpty(DSinfo_UserId) && string.IsNullOrEmpty(vUser_Key))
                {
                    DSUtilLog("[DS ERROR : 0002] The user does not exist or does not have permission to perform this action.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    return;
                }
                if (!string.IsNullOrEmpty(vEntity_Key))
                {
                    DSMetaData.Load(true);
                }
                if (string.IsNullOrEmpty(DSMail.UserName.ToString().Trim()))
                {
                    ETLExit(0, 39);
                }
                return;
            }
            // The administrator loop leaves only by return: the list dialog closes without Abort
            // or a choice, or StartInstance leaves the choice at None. Every other way goes round
            // to the list again, so the code after the loop serves non-administrators only.
            if (DSConstantArea.UIADM_on)
            {
                DSSecurity.AL_Entity_Name_Entity.Clear();
                vEditEntity_Name_Entity = string.Empty;
                // Example: EntityID "Sales" gives "[Sales]."; no EntityID gives "[dbo].", the
                // prefix for the zEntity table below.
                string tEntityName = (string.IsNullOrEmpty(vEntity_EntityID) ? "[dbo]." : "[" + vEntity_EntityID.ToString().Trim() + "].");
                while (true)
                {
                    // Each round starts from cleared parameters, dictionaries and statement info,
                    // so nothing of the last entity carries into the next list.
                    DSMetaData.ClearLstParameters();
                    BuildColumnsList = 0;
                    dicDataSource.Clear();
                    dicStatement.Clear();
                    string tcDefaultSchemaName_Out = (DSDataWarehouse.DefaultSchemaName_Out = (DSConstantArea.Statement_Info = (DSConstantArea.Statement_Environment = string.Empty)));
                    bool bStatus = (MainConnector.MetaDataSystem.ControlTableCreate = (MainConnector.DataWarehouse.ControlTableCreate = true));
                    // A Delete chosen in the previous round is carried out here. The entity's
                    // zEntity rows are removed in blocks of SQLBlockSize1K and the table is
                    // dropped. The UPDATE placed before the list query then disables the Entity
                    // row.
                    if (DSInstanceControl.MainSelectControl == DSInstanceControl.SelectControl.Delete)
                    {
                        // The schema name for sys.objects is the prefix without brackets and dot:
                        // "[Sales]." becomes "Sales".
                        MainConnector.DataWarehouse.ExecuteNonQuery(string.Format(@"
                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'zEntity' and schema_Name(schema_id) = N'{0}') 
                            Begin
                                WHILE (1 = 1)
                                BEGIN
                                    DELETE TOP({1}) FROM {2}[zEntity] WITH (ROWLOCK)
                                        WHERE Entity_Key = {3};

                                    IF @@ROWCOUNT = 0
                                        BREAK;
                                END
                                DROP TABLE {4}[zEntity]
                            End;
                            ", new object[5]
                        {
                            tEntityName.ToString().Trim().Replace("[", "").Replace("].", ""),
                            RefreshControl.SQLBlockSize1K,
                            tEntityName.ToString().Trim(),
                            vEntity_Key,
                            tEntityName.ToString().Trim()
                        }), MainConnector.DataWarehouse.SQLCommandTimeoutShortSeconds, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off, null, true);
                        sADMQueryControl = @"
                            UPDATE [Entity] SET [Enabled] = 0 where Entity_Key = " + vEntity_Key + ";";
                    }
                    else
                    {
                        sADMQueryControl = "";
                    }
                    // Only enabled entities are listed, and a null Locked reads as 0.
                    sADMQueryControl += "SELECT [Entity_Key],[Name_Entity],[EntityID], MetadataETLVersion, COALESCE([Locked], 0) as Locked FROM [Entity]" + " WHERE [Enabled] = 1";
                    // Type 99 sees every entity and sets DSADMMODE; other types see only the
                    // entities they own.
                    if (sUser_UserType == 99)
                    {
                        DSADMMODE = true;
                        sADMQueryControl += " Order by EntityID;";
                    }
                    else
                    {
                        sADMQueryControl = sADMQueryControl + " and User_Owner_Key = " + vUser_Key + " Order by EntityID;";
                    }
                    // Before the list is read, the batch removes, in blocks, disabled rows without
                    // EntityID left under this process id and user. It then runs the optional
                    // disable and the listing.
                    sADMQueryControl = string.Format(@"
                            WHILE (1 = 1)
                            BEGIN
                                DELETE TOP({0}) 
                                FROM [Entity] WITH (ROWLOCK)
                                WHERE EntityID is null and Enabled = 0 and RefreshingCpuID = '{1}' and User_Owner_Key = {2};
                                IF @@ROWCOUNT = 0
                                    BREAK;
                            END;
                            {3}", RefreshControl.SQLBlockSize1K, (DSConstantArea.EnvrmIdPrcss), vUser_Key, sADMQueryControl);
                    GetAdmList(sADMQueryControl);
                    // The choice is reset before the dialog, so None afterwards means nothing new
                    // was picked.
                    DSInstanceControl.MainSelectControl = DSInstanceControl.SelectControl.None;
                    vEntity_Name_Entity = string.Empty;
                    int j = vCtlLstADM_EKey.Count;
                    if (j > 0)
                    {
                        // The saved selection is preferred when its key is in the list; a match at
                        // position 0 is left to the fallback below, which picks the same first
                        // name.
                        if (!string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Key) && string.IsNullOrEmpty(vEditEntity_Name_Entity))
                        {
                            int tPosition = vCtlLstADM_EKey.IndexOf(DSSecurity.User_Select_Entity_Key.ToString());
                            if (tPosition > 0)
                            {
                                vEditEntity_Name_Entity = vCtlLstADM_EName[tPosition].ToString();
                            }
                        }
                        if (string.IsNullOrEmpty(vEditEntity_Name_Entity))
                        {
                            vEditEntity_Name_Entity = vCtlLstADM_EName[0].ToString();
                        }
                        if (string.IsNullOrEmpty(vEntity_Name_Entity))
                        {
                            vEntity_Name_Entity = vCtlLstADM_EName[0].ToString();
                        }
                        DSAdm_ID = string.Empty;
                        DSADMClientLs cADMEnv = new DSADMClientLs();
                        // The loop goes on when the dialog ends in Abort or sets a choice; any
                        // other close with no choice leaves the method.
                        if ((cADMEnv.ShowDialog() != DialogResult.Abort) && DSInstanceControl.MainSelectControl == DSInstanceControl.SelectControl.None)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // With no entity listed, the only way on is a new entity.
                        DSInstanceControl.MainSelectControl = DSInstanceControl.SelectControl.NewEntity;
                    }
                    DSMetaData.ClearLstParameters();
                    // Watchdog, refresh and run-id state are cleared before StartInstance, so the
                    // instance it starts begins from zero.
                    DSInstanceControl.WatchDog_Notify = (DSInstanceControl.WatchDog_MkBlock = string.Empty);
                    DSInstanceControl.WatchDog_Enabled = (DSInstanceControl.Active_Refresh = false);
                    string tRunIDInstance = (DSInstanceControl.RunIDInstance_Force = (DSInstanceControl.RunIDInstance_Old = ""));
                    long tProcessRunID = (DSInstanceControl.DSProcessRunID = (DSInstanceControl.DSProcessRunID_Force = 0L));
                    DSInstanceControl.StartInstance();
                    switch (DSInstanceControl.MainSelectControl)
                    {
                        case DSInstanceControl.SelectControl.None:
                            return;
                        case DSInstanceControl.SelectControl.Duplicate:
                            // The version string becomes a number by dropping dots and "v":
                            // "v1.2.3" gives 123. A false result from the option goes back to the
                            // list.
                            DSMetaData.BuildFunctionalEtlMetada(long.Parse(gAppCnstETLVersion.Replace(".", "").Replace("v", "")), 0);
                            if (!DuplicateEntityOption())
                            {
                                continue;
                            }
                            break;
                        case DSInstanceControl.SelectControl.NewEntity:
                            DSMetaData.BuildFunctionalEtlMetada(long.Parse(gAppCnstETLVersion.Replace(".", "").Replace("v", "")), 0);
                            if (!NewEntityOption())
                            {
                                continue;
                            }
                            break;
                        case DSInstanceControl.SelectControl.Edit:
                            // Edit clears the former entity's state before loading; if no name is
                            // set after that, the list is shown again.
                            ResetForEntitySwitchAggressive();
                            if (!string.IsNullOrEmpty(vEntity_Name_Entity))
                            {
                                DSMetaData.Load(fillDataSource: false);
                            }
                            if (string.IsNullOrEmpty(vEntity_Name_Entity))
                            {
                                continue;
                            }
                            vEditEntity_Name_Entity = vEntity_Name_Entity;
                            break;
                    }
                    // Delete goes round without opening DSMain; the deletion itself runs at the
                    // top of the next round, while the choice is still Delete.
                    if (DSInstanceControl.MainSelectControl == DSInstanceControl.SelectControl.Delete)
                    {
                        continue;
                    }
                    // Parameters are saved, and a warehouse connection is made if none is set,
                    // before DSMain opens.
                    DSCParameters.SaveParameters();
                    if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                    {
                        ActivateDataWarehouse();
                    }
                    DSUtilLog("Start UI Main", "_", DSConstantArea.ETLExecutableName, 39, true, false, false, false);
                    Application.Run(new DSMain());
                    // NewEntityOption sets gAppFlagSndReg. The registration mail then goes on its
                    // own thread so the list can come back while it is sent.
                    if (gAppFlagSndReg)
                    {
                        try
                        {
                            thrSendMail = new Thread(() =>
                            {
                                DSMail.Register(vEntity_Key);
                            });
                            thrSendMail.Start();
                            // The pause is three tenths of DefaultTimeThreadSleep: 1000 gives 300
                            // ms.
                            Thread.Sleep((int)(0.3 * DSConstantArea.DefaultTimeThreadSleep));
                        }
                        catch (ThreadAbortException ex4)
                        {
                            DSUtilLog("[DS SERROR: 7778] - " + ex4.Message, GetExceptionInformation(ex4), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        }
                        catch (Exception ex5)
                        {
                            DSUtilLog("[DS SERROR: 7779] - " + ex5.Message, GetExceptionInformation(ex5), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        }
                    }
                    // A mail user name still set after DSMain clears the selected entity and that
                    // name, so the next round starts without a selection.
                    if (!string.IsNullOrEmpty(DSMail.UserName))
                    {
                        vEntity_Name_Entity = string.Empty;
                        vEntity_Key = string.Empty;
                        DSMail.UserName = string.Empty;
                    }
                }
            }
            // Only non-administrators get here; the user key is kept as DSinfo_UserId.
            DSinfo_UserId = vUser_Key;
            if (string.IsNullOrEmpty(DSinfo_UserId) && string.IsNullOrEmpty(vUser_Key))
            {
                DSUtilLog("[DS ERROR : 0001] The user does not exist or does not have permission to perform this action.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return;
            }
            // ValidUserInEntity may change both entity arguments; a false result ends here without
            // opening a window.
            if (!ValidUserInEntity(DSSecurity.User_UserName, ArgEntity_KEY: ref ArgEntity_KEY, ArgEntity_ID: ref ArgEntity_ID))
            {
                return;
            }
            // The entity key from the command line is used only when it is among the user's
            // permitted keys; otherwise the saved selection is used.
            if (!string.IsNullOrEmpty(ArgEntity_KEY) && (DSSecurity.AL_Entity_Key.IndexOf(ArgEntity_KEY) >= 0))
            {
                vEntity_Key = ArgEntity_KEY;
            }
            else
            {
                vEntity_Key = DSSecurity.User_Select_Entity_Key;
            }
            DSMetaData.Load();
            if (int.Parse(vEntity_MetadataETLVersion.Substring(0, 7).Replace(".", "")) > int.Parse(gAppCnstETLVersion.Substring(1, 7).Replace(".", "")))
            {
                DSUtilLog("We recommend upgrading your ETL+. You can proceed with the current version as is. Please click Ok to see the upgrade instructions.", "Opening this entity requires an ETL+ upgrade, " + gAppCnstETLVersion.Substring(1) + " To " + vEntity_MetadataETLVersion, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                // The notice is logged in every case; the instructions are opened as a process
                // only when the window path is active.
                if (DSConstantArea.IsActiveInterface)
                {
                    Process UpgradeEntityProcess = new Process
                    {
                        StartInfo = new ProcessStartInfo("https://kb.example/upgrading-your-etl")
                    };
                    _ = UpgradeEntityProcess.Start();
                }
            }
            if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            {
                ActivateDataWarehouse();
            }
            DSGetInterface_footnote();
            // Install/config mode starts at step 2 (DSMain) and runs the step held in
            // ConfigNavgate until it becomes 0. Step 1 runs the data source configuration, and
            // step 12 runs a refresh in command-line mode with job key "1".
            if (gAppFlagInstall_Config_Mode)
            {
                ConfigNavgate = 2;
                while (true)
                {
                    BuildColumnsList = 0;
                    switch (ConfigNavgate)
                    {
                        case 1:
                            ConfigDTSource(DataSource_Type.Configuration, 1);
                            break;
                        case 12:
                            ConfigNavgate = 0;
                            DSConstantArea.ComandLineAtive = true;
                            DSInstanceControl.StartInstance();
                            RefreshControl.Job_Key_Active = "1";
                            // The refresh task is not awaited; ETLExit(0, 36) is called right
                            // after it starts.
                            _ = RefreshOnDemandAsync();
                            ETLExit(0, 36);
                            break;
                        case 2:
                            Application.Run(new DSMain());
                            break;
                    }
                    if (ConfigNavgate == 0)
                    {
                        break;
                    }
                }
                // The flag is cleared after the loop, so a later pass takes the ordinary DSMain
                // path.
                gAppFlagInstall_Config_Mode = false;
            }
            else
            {
                Application.Run(new DSMain());
            }
            // On this path the registration mail is sent on the calling thread, after DSMain
            // closes.
            if (gAppFlagSndReg)
            {
                DSMail.Register(vEntity_Key);
            }
        }
        /// <summary>
        /// Returns true only when both forms confirm. ConfirmReturn is cleared before each form and
        /// read after it, so the warehouse form's confirmation never counts for the information
        /// form.
        /// </summary>
        private static bool NewEntityOption()
        {
            vEntity_Name_Entity = (vEntity_EntityID = (vEntity_URL = (vEntity_SourceSystem = string.Empty)));
            DSMail.UserName = (DSMail.Subject = string.Empty);
            DSMail.NotificationType = 0;
            dicDataSource.Clear();
            dicStatement.Clear();
            // A new entity has no warehouse of its own yet: key 1 makes CTDataWarehouse add one.
            DSDataWarehouse.Key = "1";
            DSConstantArea.Activate_ColumnEntityId = true;
            // The new key is taken before the forms and stays in vEntity_Key even when they are
            // cancelled.
            vEntity_Key = NewEntityKey();
            ConfirmReturn = false;
            Application.Run(new CTDataWarehouse());
            if (!ConfirmReturn)
            {
                DSUtilLog("New Entity canceled by user.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return false;
            }
            ConfirmReturn = false;
            Application.Run(new DSInformation());
            // The information form must also leave an entity name set.
            if (string.IsNullOrEmpty(vEntity_Name_Entity) || !ConfirmReturn)
            {
                DSUtilLog("New Entity canceled by user.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return false;
            }
            ConfirmReturn = false;
            // vUser_DataWarehouse_Key takes whatever DSDataWarehouse.Key holds after the forms, or
            // "1" if they left it unchanged.
            vUser_DataWarehouse_Key = DSDataWarehouse.Key;
            vEditEntity_Name_Entity = vEntity_Name_Entity;
            // This marks the registration mail that Maintenance_Interface sends after DSMain.
            gAppFlagSndReg = true;
            ETLEndPrapareForExeExit();
            DSWinOperatingSystem.StartDsInstance(string.Empty);
            ETLEndEnvironment();
            // As the Edit branch does: the previous entity's device list and master go, so the load links this device to the new entity.
            ResetForEntitySwitchAggressive();
            // As the Edit branch and DuplicateEntityOption do: the new entity's metadata, its mail settings
            // (DSMail.LoadCredentialMail, which the registration mail after DSMain needs) and its version.
            DSMetaData.Load(fillDataSource: false);
            // On true, the caller saves parameters, connects the warehouse if needed and opens
            // DSMain.
            return true;
        }
    }
}
