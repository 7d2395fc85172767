/*
 * Sets up the run-time context that later work reads from shared static state. It finds the data
 * warehouse linked to the current entity, registers it as data source key 1 in dicDataSource, and
 * derives each source's output schema. It loads the enabled entities a user may use into the
 * parallel DSSecurity lists and picks the selected entity. It also reads the entity's page
 * timestamps and builds the interface footnote. GetDataWarehouseBase and GetDTPages build their
 * SQL from vEntity_Key, so that value must be set before they run; AssignVirtualDw calls
 * GetDataWarehouseBase itself before SetDataWarehouse.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DSSecurity;
using static EvveRo.RENBELIX.DSConstantArea;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Does nothing once dicDataSource already holds key 1, so later calls are no-ops even with
        /// rebuild set. The warehouse lookup and schema pass run only when DSDataWarehouse.Key is
        /// empty; the key-1 entry is added in either case if it is still missing.
        /// </summary>
        public static void AssignVirtualDw(bool rebuild = false)
        {
            if (!dicDataSource.ContainsKey(1))
            {
                try
                {
                    //criar DW Padrão caso não tenha sido indicado um DW Zero
                    if (string.IsNullOrEmpty(DSDataWarehouse.Key))
                    {
                        // Every failure in this block is logged and absorbed, so control still
                        // reaches the key-1 check below.
                        try
                        {
                            //check connect
                            using (SqlConnection SQLconn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                            {
                                try
                                {
                                    // Opening the connection only tests that the metadata database
                                    // is reachable; the connection is closed by the using block
                                    // right after.
                                    SQLconn.Open();
                                    // A successful open clears the failure flag, so a later
                                    // failure will be reported again.
                                    MainConnector.MetaDataSystem.ConnectionFailure = false;
                                }
                                catch (Exception Err)
                                {
                                    // Only the first failure in a row reports and calls ETLExit;
                                    // while the flag stays set, repeated failures pass silently.
                                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                                    {
                                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                                        RefreshControl.SetMessageResult("[DS ERROR: 2747] -  " + MainConnector.MetaDataSystem.Message_Unable_Connect, false, GetExceptionInformation(Err));
                                        DSUtilLog(RefreshControl.ComandResult + "[AssignVirtualDw]", GetExceptionInformation(Err), ETLExecutableName, 50
                                                            , false, DSLog.bDebug_on, ComandLineAtive, true);
                                        ETLExit(0, 40);

                                    }

                                }
                            }

                            try
                            {
                                // When no warehouse is found for the entity, the key falls back to
                                // "1". Any exception here is swallowed, so SetDataWarehouse still
                                // runs with whatever key is current.
                                if (GetDataWarehouseBase() == false)
                                {
                                    DSDataWarehouse.Key = "1";
                                }
                                else if (rebuild)
                                {
                                    // With rebuild, the dictionary rows for the key then held in
                                    // DSDataWarehouse.Key are deleted. The key is appended to the
                                    // SQL text as it stands.
                                    MainConnector.MetaDataSystem.ExecuteNonQuery("DELETE FROM [DataWarehouseDictionary] WHERE DataWarehouse_Key = " + DSDataWarehouse.Key, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On);
                                }
                            }
                            catch { }
                            // Set DataWarehouse variables
                            SetDataWarehouse(DSDataWarehouse.Key);

                            try
                            {

                                // Gives each named data source its output schema; entries whose
                                // name is null are skipped. Single-tenant warehouses pass the
                                // source's own trimmed schema (" sales " becomes "sales") to
                                // DSWhatIsMySchemaName, or DefaultSchemaName_Out when it is empty.
                                // Multi-tenant warehouses always use DefaultSchemaName_Out. An
                                // exception stops the pass and leaves the remaining entries
                                // unchanged.
                                foreach (KeyValuePair<int, DSDatasource> entry in dicDataSource)
                                {
                                    if (dicDataSource[entry.Key].vDataSource_Name != null)
                                    {
                                        if (!DSDataWarehouse.MultiTenant)
                                            dicDataSource[entry.Key].vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(string.IsNullOrEmpty(dicDataSource[entry.Key].vDataSource_Schema) == false ? dicDataSource[entry.Key].vDataSource_Schema.ToString().Trim()
                                                                                                     : DSDataWarehouse.DefaultSchemaName_Out);
                                        else
                                            dicDataSource[entry.Key].vDataSource_Out_Schema = DSDataWarehouse.DefaultSchemaName_Out;

                                    }

                                }
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception Err)
                        {
                            // Logs failures anywhere in the default-warehouse block; adding the
                            // key-1 source is still attempted afterwards.
                            DSUtilLog("Assigning Default DataWarehouse: " + Err.Message, "_", ETLExecutableName, 39
                                         , true, DSLog.bDebug_on, false, false);
                        }
                    }
                    // Checked again so that Add never meets an existing key 1.
                    if (dicDataSource.ContainsKey(1) == false)
                    {
                        // Built from the current DSDataWarehouse fields. If ServerName, DBName,
                        // Username or Password is null, ToString throws, the outer catch logs it
                        // and no key-1 entry is added.
                        DSDatasource dataSourceVirtual01 = new DSDatasource
                        {
                            vDataSource_TypeID = 0,
                            vDataSource_ServerName = DSDataWarehouse.ServerName.ToString().Trim(),
                            vDataSource_DBName = DSDataWarehouse.DBName.ToString().Trim(),
                            vDataSource_Username = DSDataWarehouse.Username.ToString().Trim(),
                            vDataSource_Password = DSDataWarehouse.Password.ToString().Trim(),
                            vDataSource_AutenticationType = DSDataWarehouse.AutenticationType,
                            vDataSource_DictionaryMetadada = DSDataWarehouse.DataSource_DictionaryMetadada,
                            vDataSource_UpdateMDic = DSDataWarehouse.DataSource_UpdateMDic,
                            vDataSource_ConnectionStrings = DSDataWarehouse.ConnectionStrings,
                            vDataSource_Key = 1,
                            vDataSource_PwdLocked = false,
                            vDataSource_Name = EnvrmDSDWNam + " - Reimport",
                            vDataSource_Schema = EnvrmDSDWShm,
                            vDataSource_Alias = zDWlabel + " - Reimport",
                            vDataSource_isDW = true,
                            vDataSource_DeviceFullName = DSUtil.MasterDeviceName,
                            vDataSource_AgentDevice_Key = DSUtil.MasterDevicePK
                        };
                       

                        // Key 1 is the marker that the first check of this method tests, so later
                        // calls skip all of this work.
                        dicDataSource.Add(1, dataSourceVirtual01);
                    }


                }
                catch (Exception Err)
                {
                    // Logs the failure and returns; key 1 stays absent, so the next call tries
                    // again.
                    DSUtilLog("Creating Default Datasource: " + Err.Message, "_", ETLExecutableName, 39
                     , true, DSLog.bDebug_on, false, false);


                }
            }
        }

        public static string GetExceptionInformation(Exception ex)
        {
            try
            {

                int errLine = 0;
                // An exception that was never thrown has a null StackTrace; this throws, and the
                // catch returns just the message.
                int n = ex.StackTrace.LastIndexOf(":line ");
                if (n != -1)
                {
                    int.TryParse(ex.StackTrace.Substring(n + ":line ".Length), out errLine);
                }

                return ex.Message + "\nLine : " + errLine.ToString() + "\nSource\n" + ex.Source + "\nStackTrace\n" + ex.StackTrace + "\nTargetSite\n" + ex.TargetSite;
            }
            catch
            {
                // The fallback keeps logging working when building the detailed text fails.
                return ex.Message;
            }


        }
        /// <summary>
        /// Fills AL_Entity_Name_Entity, AL_EntityID and AL_Entity_Key with the entities the user
        /// can access and resolves ArgEntity_KEY or ArgEntity_ID to one of them. Both ref arguments
        /// and User_Select_Entity_Key may be rewritten. Returns false when the request cannot be
        /// resolved or the user has no entity.
        /// </summary>
        public static bool ValidUserInEntity(string VLDUser, ref string ArgEntity_KEY, ref string ArgEntity_ID)
        {
            // Single quotes are doubled because the name is placed inside an SQL string literal.
            string sqlUserName = VLDUser?.Replace("'", "''");

            // A user type of 99 switches DSADMMODE on; nothing in this method switches it back
            // off. The user is looked up by vUser_Key when set, else by name.
            if ((int)MainConnector.MetaDataSystem.ExecuteScalar("SELECT COALESCE([UserType],0) FROM [User]  WITH (NOLOCK) WHERE " + (string.IsNullOrEmpty(vUser_Key) ? "[User].UserName = '" + sqlUserName + "'" : "[User].User_Key = " + vUser_Key)) == 99)
                DSADMMODE = true;

            string CommandChk;
            string entityKeyFilter = null;
            // There are three query forms. A command-line run with a given key, outside admin
            // mode, is limited to that one enabled entity through parameters. Admin mode lists
            // every enabled entity ordered by EntityID, with Entity_Key repeated in the fourth
            // column. Otherwise the query lists every enabled entity mapped to the user.
            if (ComandLineAtive && !string.IsNullOrEmpty(ArgEntity_KEY) && !DSADMMODE)
            {
                entityKeyFilter = ArgEntity_KEY;
                CommandChk = @"SELECT Distinct Entity.Name_Entity, Entity.EntityID, Entity.Entity_Key,[User].Entity_Default,[user].UserType FROM [User] INNER JOIN EntityUser ON [User].User_Key = EntityUser.User_Key 
                                    INNER JOIN Entity ON EntityUser.Entity_Key = Entity.Entity_Key WHERE (Entity.Enabled = 1 and Entity.Entity_Key = @ArgEntityKey and [User].UserName = @UserName ) order by Entity.Name_Entity";
            }
            else if (DSADMMODE)
                CommandChk = @"SELECT Distinct Entity.Name_Entity, Entity.EntityID, Entity.Entity_Key,Entity.Entity_Key FROM Entity WHERE Entity.Enabled = 1 order by Entity.EntityID";
            else
                CommandChk = @"SELECT Distinct Entity.Name_Entity, Entity.EntityID, Entity.Entity_Key,[User].Entity_Default,[user].UserType FROM [User] INNER JOIN EntityUser ON [User].User_Key = EntityUser.User_Key 
                                    INNER JOIN Entity ON EntityUser.Entity_Key = Entity.Entity_Key WHERE (Entity.Enabled = 1 and " + (string.IsNullOrEmpty(vUser_Key) ? "[User].UserName = '" + sqlUserName + "'" : "[User].User_Key = " + vUser_Key) + ") order by Entity.Name_Entity";

            // Only one case loops back: the user was matched by vUser_Key and no rows came back.
            // That pass clears vUser_Key, so at most two passes run. In query forms that lack the
            // key text, the Replace changes nothing and the same query runs again.
            for(int attempt=0; attempt < 3;attempt++)
            {
                using (SqlConnection SQLconn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    // The connection is opened without a catch here, so a failed open propagates
                    // to the caller.
                    SQLconn.Open();
                    using (SqlCommand myCommand = new SqlCommand(CommandChk, SQLconn))
                    {
                        if (entityKeyFilter != null)
                        {
                            // The parameters exist only in the command-line form, the only text
                            // that contains @ArgEntityKey and @UserName.
                            myCommand.Parameters.AddWithValue("@ArgEntityKey", entityKeyFilter);
                            myCommand.Parameters.AddWithValue("@UserName", VLDUser ?? "");
                        }

                        // The three lists are cleared on each pass so a retry does not duplicate
                        // rows; vCtlLstADM_EKey is not cleared here and keeps growing across
                        // passes and calls.
                        DSSecurity.AL_Entity_Name_Entity.Clear();
                        DSSecurity.AL_EntityID.Clear();
                        DSSecurity.AL_Entity_Key.Clear();


                        bool forceinexistentENdefault = false;
                        // When the caller gives no key, the entity selected earlier becomes the
                        // requested key.
                        if (!string.IsNullOrEmpty(User_Select_Entity_Key) && string.IsNullOrEmpty(ArgEntity_KEY))
                        {
                            ArgEntity_KEY = DSSecurity.User_Select_Entity_Key;
                        }

                        using (SqlDataReader SQLreader = myCommand.ExecuteReader())
                        {

                            while (SQLreader.Read())
                            {
                                // Lista com os Entitys do usuário
                                DSSecurity.AL_Entity_Name_Entity.Add(SQLreader.GetValue(0).ToString().Trim());
                                // The three lists grow together, so one index addresses the same
                                // entity in each; the lookups after the loop rely on this.
                                DSSecurity.AL_EntityID.Add(SQLreader.GetValue(1).ToString().Trim());
                                DSSecurity.AL_Entity_Key.Add(SQLreader.GetValue(2).ToString().Trim());
                                //Usado no deletar etl phase, quando select All
                                vCtlLstADM_EKey.Add(SQLreader.GetValue(2).ToString().Trim());
                                // With nothing selected yet, the first row's key becomes the
                                // default selection.
                                if (string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Key))
                                    DSSecurity.User_Select_Entity_Key = SQLreader.GetValue(2).ToString().Trim();


                                // An exact key match wins and sets the flag, so no later row can
                                // replace it.
                                if (forceinexistentENdefault == false && !string.IsNullOrEmpty(ArgEntity_KEY) && ArgEntity_KEY == SQLreader.GetValue(2).ToString().Trim())
                                {
                                    forceinexistentENdefault = true;
                                    DSSecurity.User_Select_Entity_Key = ArgEntity_KEY = SQLreader.GetValue(2).ToString().Trim();
                                    ArgEntity_ID = SQLreader.GetValue(1).ToString().Trim();
                                }
                                else if (forceinexistentENdefault == false && !string.IsNullOrEmpty(ArgEntity_ID) && ArgEntity_ID.ToLower() == SQLreader.GetValue(1).ToString().ToLower().Trim()
                                    )
                                {

                                    // An ID match, compared ignoring case, also rewrites
                                    // ArgEntity_KEY to that row's key. The lookup after the loop
                                    // then finds it by key.
                                    DSSecurity.User_Select_Entity_Key = ArgEntity_KEY = SQLreader.GetValue(2).ToString().Trim();
                                    ArgEntity_ID = SQLreader.GetValue(1).ToString().Trim();
                                }
                          

                            }
                        }

                        // An empty result while matched by User_Key falls back to matching by user
                        // name on the next pass.
                        if (!string.IsNullOrEmpty(vUser_Key) && DSSecurity.AL_Entity_Name_Entity.Count==0)
                        {
                            CommandChk = CommandChk.Replace("[User].User_Key = " + vUser_Key, "[User].UserName = '" + sqlUserName + "'");
                            vUser_Key = String.Empty;
                            continue;
                        }


                    }
                }
                // Every pass that does not hit the continue above ends the loop here.
                break;
            }
            // Resolution order: key first, then ID as an exact entity name, then the lowercased ID
            // against the stored IDs.
            if (!string.IsNullOrEmpty(ArgEntity_KEY) && DSSecurity.AL_Entity_Key.IndexOf(ArgEntity_KEY) >= 0)
            {
                DSSecurity.User_Select_Entity_Key = DSSecurity.AL_Entity_Key[DSSecurity.AL_Entity_Key.IndexOf(ArgEntity_KEY)].ToString();
                DSSecurity.User_Select_Entity_Id = DSSecurity.AL_EntityID[DSSecurity.AL_Entity_Key.IndexOf(ArgEntity_KEY)].ToString().Trim();
            }
            else if (!string.IsNullOrEmpty(ArgEntity_ID))
            {
                // IndexOf compares exactly, so the lowercased try only finds IDs stored in lower
                // case; mixed-case IDs are matched in the read loop instead.
                if (DSSecurity.AL_Entity_Name_Entity.IndexOf(ArgEntity_ID) >= 0)
                {
                    DSSecurity.User_Select_Entity_Key = DSSecurity.AL_Entity_Key[DSSecurity.AL_Entity_Name_Entity.IndexOf(ArgEntity_ID)].ToString();
                    DSSecurity.User_Select_Entity_Id = DSSecurity.AL_EntityID[DSSecurity.AL_Entity_Name_Entity.IndexOf(ArgEntity_ID)].ToString().Trim();

                }
                else if (DSSecurity.AL_EntityID.IndexOf(ArgEntity_ID.ToLower()) >= 0)
                {
                    // Key and ID are taken from the same index, so they always belong to the same
                    // entity.
                    DSSecurity.User_Select_Entity_Key = DSSecurity.AL_Entity_Key[DSSecurity.AL_EntityID.IndexOf(ArgEntity_ID.ToLower())].ToString();
                    DSSecurity.User_Select_Entity_Id = DSSecurity.AL_EntityID[DSSecurity.AL_EntityID.IndexOf(ArgEntity_ID.ToLower())].ToString().Trim();
                }
                else { DSSecurity.User_Select_Entity_Key = string.Empty; return false; }
            }

            else if (string.IsNullOrEmpty(ArgEntity_KEY) || string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Key)
                        || DSSecurity.AL_Entity_Key.Count == 0 || DSSecurity.AL_Entity_Key.IndexOf(DSSecurity.User_Select_Entity_Key) < 0)
            {
                // Reached when no key is requested, nothing is selected, the list is empty, or the
                // selection is not in the list. The query is logged first, then the error.
                DSUtilLog(CommandChk, "_", ETLExecutableName, 39
                             , false, DSLog.bDebug_on, false, false);
                DSUtilLog("Error [02119] " + (string.IsNullOrEmpty(ArgEntity_ID) ||  string.IsNullOrEmpty(User_Select_Entity_Key) ? "This user doesn't have access to any entity."
                                                      :  "User: " + DSSecurity.User_UserName + "\r\nEntity: " + ArgEntity_ID + ". User, password, and EntityID are a mismatch."), CommandChk, ETLExecutableName, 1
                                                                                               , false, true, true, true);

                return false;
            }
            // Also reached when a requested key is not in the list but the current selection is,
            // keeping that selection.
            return true;
        }
        /// <summary>
        /// Copies six save/update timestamps of the current entity into static fields. An empty
        /// vEntity_Key returns at once and leaves them as they were.
        /// </summary>
        public static void GetDTPages()
        {
            try
            {
                if (string.IsNullOrEmpty(vEntity_Key))
                {
                    return;
                }
                using (SqlConnection SQLconn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        // As in AssignVirtualDw, a successful open clears the shared failure flag.
                        SQLconn.Open();
                        MainConnector.MetaDataSystem.ConnectionFailure = false;
                    }
                    catch (Exception Err)
                    {
                        // Only the first failure in a row reports and calls ETLExit.
                        if (!MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            MainConnector.MetaDataSystem.ConnectionFailure = true;
                            RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + MainConnector.MetaDataSystem.Message_Unable_Connect + ";\r\n\t\t\t\t\t\t\t" + Err.Message, false, GetExceptionInformation(Err));
                            DSUtilLog(RefreshControl.ComandResult + "[GetDTPages#1]", GetExceptionInformation(Err), ETLExecutableName, 50
                                        , false, DSLog.bDebug_on, ComandLineAtive, true);

                            ETLExit(0, 41);

                        }

                    }

                    try
                    {
                        // A CommandTimeout of 0 lets the command wait with no time limit.
                        using (SqlCommand myCommand = new SqlCommand(string.Empty, SQLconn) { CommandTimeout = 0 })
                        {
                            // SQLDATEFORMAT is sent ahead of the query in the same batch. Style
                            // 126 gives ISO 8601 text; the T is replaced by a space and char(23)
                            // keeps date, time and milliseconds.
                            myCommand.CommandText = @"
                            " + SQLDATEFORMAT + @"
                            SELECT Top 1 
                            Replace(convert(char(23), [Page_ETL_SavedAt], 126),'T',' '), Replace(convert(char(23), [Page_Source_SavedAt], 126),'T',' '),
                            Replace(convert(char(23), [Page_Job_SavedAt], 126),'T',' '),Replace(convert(char(23), [Page_Setting_SavedAt], 126),'T',' '),
                            Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126),'T',' '),Replace(convert(char(23), [UpdatedAt], 126),'T',' ')    
                            FROM Entity WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + vEntity_Key;

                            // Executa a query
                            using (SqlDataReader myReader = myCommand.ExecuteReader())
                            {

                                // Interage nos registros
                                while (myReader.Read())
                                {
                                    // A null column gives DBNull, whose ToString is empty, so that
                                    // field becomes "". Without a row, all six keep their old
                                    // values.
                                    vEntity_ETL_SavedAt = myReader.GetValue(0).ToString().Trim();
                                    vEntity_Source_SavedAt = myReader.GetValue(1).ToString().Trim();
                                    vEntity_Job_SavedAt = myReader.GetValue(2).ToString().Trim();
                                    vEntity_Page_Setting_SavedAt = myReader.GetValue(3).ToString().Trim();
                                    vEntity_ClientInfo_SavedAt = myReader.GetValue(4).ToString().Trim();
                                    vEntity_UpdatedAt = myReader.GetValue(5).ToString().Trim();
                                    // Top 1 already limits the result; the break makes the single
                                    // read explicit.
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception Err)
                    {
                        // A failing query is logged without reporting a result message, and the
                        // timestamps keep their old values.
                        DSUtilLog(RefreshControl.ComandResult + "[GetDTPages#2]", GetExceptionInformation(Err), ETLExecutableName, 50
                                    , false, DSLog.bDebug_on, ComandLineAtive, false);
                        //IN CASE FIELDS FAILED 
                        return;
                    }
                }
            }
            catch (Exception Err)
            {
                // Catches errors outside the inner handlers, for example in building or disposing
                // the connection.
                RefreshControl.SetMessageResult("[DS ERROR: 0400F] - Initialization failed, Entity(" + vEntity_Key + ")" + Err.Message, false, GetExceptionInformation(Err));

                DSUtilLog(RefreshControl.ComandResult + "[GetDTPages#3]", GetExceptionInformation(Err), ETLExecutableName, 50
                                    , false, DSLog.bDebug_on, ComandLineAtive, true);

            }
        }
        /// <summary>
        /// Get DataWarehouse COnnection Params and set in Default variables
        /// </summary>
        public static bool GetDataWarehouseBase()
        {
            // The first query needs an enabled user mapped to the entity through EntityUser. If
            // ServerName is still empty afterwards, a second query reads the warehouse from the
            // entity alone. Returns true when ServerName is non-empty after the lookup.
            bool ret = false;
            try
            {

                GetDataWarehouse(@"
SELECT DISTINCT
dw.Username, COALESCE(dw.AuthenticationType,'0') as AuthenticationType,COALESCE(dw.PasswordE,'') as PasswordE, dw.DBName
, dw.ServerName,dw.[Schema], dw.DataWarehouse_Key,dw.MultiTenant, Entity.Entity_Key
, COALESCE(dw.DeviceFullName,'') as DeviceFullName, COALESCE(dw.AgentDevice_Key,0) as AgentDevice_Key
, dw.SqlConnString
FROM [User] INNER JOIN
[EntityUser] ON [User].User_Key = EntityUser.User_Key INNER JOIN
[Entity] ON EntityUser.Entity_Key = Entity.Entity_Key INNER JOIN
[DataWarehouse] as dw ON Entity.DataWarehouse_Key = dw.DataWarehouse_Key

WHERE Entity.Enabled = 1 AND [User].Enabled = 1 AND EntityUser.Entity_Key = " + vEntity_Key);
                // An empty ServerName is the test for "first query found nothing usable".
                if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                {
                    GetDataWarehouse(@"
SELECT 
dw.Username, COALESCE(dw.AuthenticationType,'0') as AuthenticationType,COALESCE(dw.PasswordE,'') as PasswordE, dw.DBName
, dw.ServerName,dw.[Schema], dw.DataWarehouse_Key,dw.MultiTenant, Entity.Entity_Key, dw.DeviceFullName, AgentDevice_Key, dw.SqlConnString
FROM [Entity] INNER JOIN
[DataWarehouse] as dw ON Entity.DataWarehouse_Key = dw.DataWarehouse_Key
WHERE Entity.Enabled = 1 AND Entity.Entity_Key = " + vEntity_Key);

                   
                    // True only when the fallback query filled ServerName.
                    if (!string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                    {
                        ret = true;
                    }


                }
                else
                {
                    ret = true;

                }
            }
            catch (Exception Err)
            {
                // An exception leaves the result false; AssignVirtualDw then falls back to key
                // "1".
                RefreshControl.SetMessageResult("[DS ERROR: 1754] - Initialization failed, Entity(" + vEntity_Key + "), check Data Warehouse settings: " + Err.Message, false, GetExceptionInformation(Err));
                DSUtilLog(RefreshControl.ComandResult + "[GetDataWarehouseBase]", GetExceptionInformation(Err), ETLExecutableName, 50
                                , false, DSLog.bDebug_on, ComandLineAtive, true);

            }
            return ret;
        }
        /// <summary>
        /// Builds sInterface_footnote from user, entity ID and key, optionally the metadata server,
        /// and the master device. For user "u1", entity "E1" and key "7" it gives "User: u1", the
        /// line separator, "Entity: E1 - 7", then " - Master: " and the device name.
        /// </summary>
        public static void DSGetInterface_footnote()
        {
            string VLDUser = string.Empty;
            string VLDLineIntv = string.Empty;
            string VLDEntityID = string.Empty;
            string VLDEntityNK = string.Empty;
            string VLDServer = string.Empty;

            try
            {

                // A null among these values makes Trim throw. The empty catch then leaves the
                // footnote unchanged, and the log below shows only the values read before the
                // failure.
                VLDUser = EvveRo.RENBELIX.DSSecurity.User_UserName.Trim();
                VLDLineIntv = EvveRo.RENBELIX.DSConstantArea.gAppCstLineSkip;
                VLDEntityID = vEntity_EntityID.Trim();
                VLDEntityNK = vEntity_Key.Trim();
                VLDServer = vMetaData_ServerName.Trim();

                DSUtil.DSWSDefaultAlias();
                // The metadata server appears only when UIADM_on is set.
                sInterface_footnote = "User: " + VLDUser + VLDLineIntv + "Entity: " + VLDEntityID + " - " + VLDEntityNK + (UIADM_on ? " - Metadata: [" + VLDServer + "]" : "") + " - Master: " + DSUtil.MasterDeviceName;
            }
            catch
            {
            }

            // Runs whether or not the footnote was built. It logs User_Select_Entity_Id next to
            // the trimmed entity key.
            DSUtilLog("Display User:" + VLDUser + "/Entity:" + User_Select_Entity_Id + " : " + VLDEntityNK + " ", "", ETLExecutableName, 39
                            , false, DSLog.bDebug_on, false, false);



        }

        // carried from 1.00_-_DataServices.R2.Launcher.cs (left out of the build)
		private static string SqlIntegerKey(string key)
		{
				// Trims the key and parses it as a long with invariant culture, then writes it
				// back, so " 007 " becomes "7". Text that is not an integer, or that lies outside
				// the long range, throws; a null key throws on Trim.
				return long.Parse(key.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

    }
}
