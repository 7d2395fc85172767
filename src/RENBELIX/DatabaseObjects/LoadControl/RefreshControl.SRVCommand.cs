/*
 * Runs one command-line request for an entity. It resets shared run state, checks that the user
 * may use the entity, and loads the entity's data warehouse with a query on the metadata database.
 * It then branches on RunType: a request command, a data-source dictionary refresh, the monitor
 * window, a preview, or the default refresh run. In the default run it marks matching
 * DealingProtocol rows as waiting, closes open AgentProtocol rows, fills DicRefreshSteps from the
 * requested statements, data source or objects, and starts the instance and the on-demand refresh.
 * Whatever happens, the finally block closes the protocol rows for the same selector, moves
 * unfinished zLog_ObjectStats rows to completed (or aborted), schedules the job's next start and
 * calls Default.ETLExit.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using ds.tools.lib;

using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using Newtonsoft.Json;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        public static void SRVCommand(int RunType, string ArgEntity_ID, string ArgEntity_KEY, string ArgStatementId, string ArgDataSourceId, string ArgObjectId, bool gAppSaveRelease, int DSlicenced_Index)
        {
            // Declared outside the try so that the finally block can reuse the same variable for
            // its closing statements.
            String tmpSql = String.Empty;
            try
            {
                // Removes steps left from an earlier run in this process. Steps are added with
                // Dictionary.Add, and the empty catches below drop any step whose key already
                // exists, so stale entries would silently block the new ones.
                DicRefreshSteps.Clear();
                DSConstantArea.IsActiveInterface = false;
                Default.vEntity_Key = null;
                DSConstantArea.MonitorActive = true;

                // With no entity id argument, the entity already selected in DSSecurity is used.
                if (!String.IsNullOrEmpty(ArgEntity_ID)) DSSecurity.User_Select_Entity_Id = ArgEntity_ID;

                if (DSLog.bDebug_on) Default.DSUtilLog("    Initializing Entity " + DSSecurity.User_Select_Entity_Id + " refresh", "_", DSConstantArea.ETLExecutableName, 1, ((DSLog.bDebug_on && DSConstantArea.ComandLineAtive)), true, false, false, 0, 0);

                if (!String.IsNullOrEmpty(DSSecurity.AL_Licenced_Name.ToString())) DSlicenced_Index = DSSecurity.AL_Licenced_Name.IndexOf(DSSecurity.User_Select_Entity_Id.ToString());
                Default.DSUtilLog("ETL Started Receiving the following parameters" +
                                  " - Entity ID: " + DSSecurity.User_Select_Entity_Id + "; " +
                                  "Waiting Time: " + DSSecurity.iOnDemand_StartC.ToString() + "; " +
                                  "Batch: " + Job_Key_Active.ToString(), "_", DSConstantArea.ETLExecutableName, 40, ((DSLog.bDebug_on && DSConstantArea.ComandLineAtive)), ((DSLog.bDebug_on && DSConstantArea.ComandLineAtive)), false, false, 0, 0);


                // The entity id and key may be changed through ref. A false result ends the method
                // here, but the finally block still runs its closing updates and the exit.
                if (!Default.ValidUserInEntity(DSSecurity.User_UserName, ref ArgEntity_KEY, ref ArgEntity_ID))
                    return;

                if (DSlicenced_Index >= 0)
                    DSSecurity.User_UserToken = DSSecurity.AL_Licenced_Token[DSlicenced_Index].ToString();

                DSDataWarehouse.ServerName = null;
                Default.vEntity_Key = DSSecurity.User_Select_Entity_Key;

                // The agent device list is loaded only when it is empty; later calls in the same
                // process reuse it.
                if (DSUtil.dicAgentDeviceList.Count == 0)
                    Default.GetAgentDevice();

                string tmpDataSource;


                // Reads the first matching data warehouse row for the entity. Enabled = 1 filters
                // keep out disabled entities and, in user mode, disabled users. The entity is
                // matched by Entity_Key when one is known, otherwise by EntityID, with single
                // quotes in the id doubled so the text stays inside its SQL literal.
                tmpDataSource = @"
                                        SELECT top (1) DataWarehouse.Username, COALESCE(DataWarehouse.AuthenticationType,'0') as AuthenticationType, COALESCE(DataWarehouse.PasswordE,'') as PasswordE, DataWarehouse.DBName,DataWarehouse.ServerName, 
                                               DataWarehouse.[Schema], DataWarehouse.DataWarehouse_Key, COALESCE(DataWarehouse.MultiTenant,0) , Entity.Entity_Key, 
                                               COALESCE(DataWarehouse.DeviceFullName,'') as DeviceFullName, COALESCE(DataWarehouse.AgentDevice_Key,0) as AgentDevice_Key, COALESCE(DataWarehouse.SqlConnString,'') AS SqlConnString	";
                if (Default.DSADMMODE)
                    tmpDataSource += @"
                                               FROM Entity INNER JOIN DataWarehouse ON 
                                                    Entity.DataWarehouse_Key = DataWarehouse.[DataWarehouse_Key]  
                                               Where Entity.Enabled = 1 AND " + (!String.IsNullOrEmpty(DSSecurity.User_Select_Entity_Key) ?
                                                                                                                    "Entity.Entity_Key = " + DSSecurity.User_Select_Entity_Key :
                                                                                                                    "Entity.EntityID = '" + DSSecurity.User_Select_Entity_Id.ToString().Trim().Replace("'", "''") + "'");
                else
                    tmpDataSource += @"
                                               FROM [User] INNER JOIN EntityUser ON [User].User_Key = EntityUser.User_Key 
                                                           INNER JOIN Entity ON EntityUser.Entity_Key = Entity.Entity_Key 
                                                           INNER JOIN DataWarehouse ON Entity.DataWarehouse_Key = DataWarehouse.[DataWarehouse_Key]  
                                               Where Entity.Enabled = 1 and [User].[Enabled] = 1 and " + (DSlicenced_Index >= 0 ? "[User].[UserToken] = '" + DSSecurity.User_UserToken.ToString().Trim().Replace("'", "''") + "' and " : "") + @" " + (!String.IsNullOrEmpty(DSSecurity.User_Select_Entity_Key) ?
                                                                                                                    "Entity.Entity_Key = " + DSSecurity.User_Select_Entity_Key :
                                                                                                                    "Entity.EntityID = '" + DSSecurity.User_Select_Entity_Id.ToString().Trim().Replace("'", "''") + "'") + @" 
                                                    Order by [User].UserType,[User].User_Key
                ";

                Default.GetDataWarehouse(tmpDataSource);

                // An empty server name means the query returned no usable row; error 1400 goes to
                // the log and the method returns before any branch runs.
                if (String.IsNullOrEmpty(DSDataWarehouse.ServerName))
                {
                    SetMessageResult("[DS ERROR: 1400] - ETL started with following parameters: Entity ID: " + DSSecurity.User_Select_Entity_Id + ";  Job: " + Job_Key_Active.ToString() + " during Startup failed. Requested resource currently unavailable, check Settings.", false);
                    Default.DSUtilLog(ComandResult, "_", DSConstantArea.ETLExecutableName, 1, true, false, false, false, 0, 0);
                    return;
                }
                Default.ActivateDataWarehouse();


                // Codes 30, 31, 32 and 35 are passed unchanged to ExecuteRequestCommand with the
                // forced run instance id. Code 11 parses ArgDataSourceId, and an empty or
                // non-numeric id throws into the catch at 564. Codes 16 and 17 open the preview,
                // and any other value runs the refresh in the default branch.
                switch (RunType)
                {
                    case 30:
                        DataWarehouse.ExecuteRequestCommand(DSInstanceControl.RunIDInstance_Force, 30);
                        break;
                    case 31:
                        DataWarehouse.ExecuteRequestCommand(DSInstanceControl.RunIDInstance_Force, 31);
                        break;
                    case 32:
                        DataWarehouse.ExecuteRequestCommand(DSInstanceControl.RunIDInstance_Force, 32);
                        break;
                    case 35:
                        DataWarehouse.ExecuteRequestCommand(DSInstanceControl.RunIDInstance_Force, 35);
                        break;
                    case 11:
                        DSDatasource.RefreshDataSourceDictionary(int.Parse(ArgDataSourceId));
                        break;
                    case 14:
                    case 23:
                        // The monitor loads no entity (DSMetaData.Load), yet its footer and the
                        // kill requests of its Yes ('-e ' + EntityID) name the entity.
                        Default.vEntity_EntityID = DSSecurity.User_Select_Entity_Id;
                        // Application.Run blocks until the monitor window closes; only then do the
                        // break and the finally block run.
                        Application.Run(new EvveRo.GALVAZA.Mains.DSMonitor());
                        break;
                    case 16:
                        Default.ExecutePreviewService(ArgStatementId);
                        break;
                    case 17:
                        Default.ShowPreviewForm();
                        break;
                    default:

                        if (!String.IsNullOrEmpty(Default.vEntity_Key))
                        {
                            // The selectors are assigned before DSMetaData.Load runs; the finally
                            // block later reads LstStatementId back to limit its zLog_ObjectStats
                            // update.
                            if (!String.IsNullOrEmpty(ArgStatementId))
                                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId = ArgStatementId;
                            if (!String.IsNullOrEmpty(ArgDataSourceId))
                                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstDataSourceId = ArgDataSourceId;
                            if (!String.IsNullOrEmpty(ArgObjectId))
                                EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstObjectId = ArgObjectId;

                            EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.Load(false);



                            // An empty Job_Key_Active text is logged as "Run now", otherwise as
                            // Job(key).
                            Default.DSUtilLog("Start ETL+ Instance: " + Default.DSinfo_ClientSite + " - " + (String.IsNullOrEmpty(Job_Key_Active.ToString()) ? "Run now " : "Job(" + Job_Key_Active + ")") + " - (" + DSConstantArea.ETLExecutableName + ", " + Default.gAppCnstETLVersion + ")", "_", DSConstantArea.ETLExecutableName, 39, DSLog.bDebug_on, DSLog.bForceWriteLocalFile, false, false, 0, 0);
                            // An entity id still empty after the load ends the process through
                            // ETLExit with code 46.
                            if (String.IsNullOrEmpty(Default.vEntity_EntityID.ToString().Trim())) Default.ETLExit(0, 46);
                            // Compares versions as integers. It takes the first 7 characters of
                            // the metadata version and characters 1 to 7 of the program version
                            // (skipping its first character), then removes the dots. For example
                            // "2.10.05" gives 21005 and "v2.09.11" gives 20911; 21005 is larger,
                            // so the upgrade advice is logged, and the run goes on either way. A
                            // version string too short for Substring throws into the catch at 564.
                            if (int.Parse(Default.vEntity_MetadataETLVersion.Substring(0, 7).Replace(".", "")) > int.Parse(Default.gAppCnstETLVersion.Substring(1, 7).Replace(".", "")))
                                Default.DSUtilLog("We recommend upgrading your ETL+. You can proceed with the current version as is.", "Opening this entity requires an ETL+ upgrade, " + Default.gAppCnstETLVersion.Substring(1) + " To " + Default.vEntity_MetadataETLVersion, DSConstantArea.ETLExecutableName, 39, false, DSLog.bForceWriteLocalFile, DSConstantArea.ComandLineAtive, true, 0, 0);

                        }
                        else
                        {
                            Default.DSUtilLog("[DS ERROR : 1290] User password registration failed! " + DSConstantArea.gAppCstLineSkip +
                                              " This password is not authorized for the registration of this user.", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                            return;
                        }

                        // A writing device is claimed only when none is set yet.
                        if (string.IsNullOrEmpty(DataWarehouse.WritingDeviceName))
                            DataWarehouse.ThisDeviceWork();

                        // With no statements loaded, no steps are built: error 00404 is logged,
                        // but the run still goes on to StartInstance and RefreshOnDemand.
                        if (Default.dicStatement.Count > 0)
                        {
                            if (!String.IsNullOrEmpty(ArgStatementId))
                            {
                                // The first statement sets matching DealingProtocol rows to Wait.
                                // It fills RefreshRunID and ProcessRunID only where they are null,
                                // stamps this PID and device, and clears Return. A positive
                                // DealingProtocolKey targets that single row; otherwise it matches
                                // this entity's allByObjId rows whose RequestCommand holds the
                                // statement ids after "-ls ". The second statement marks every
                                // not-yet-completed matching AgentProtocol row as completed,
                                // clears its PID fields and writes "R", a line number and the key
                                // into Comment.
                                tmpSql = $@"
                                        Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)  
                                                set ReturnCode = {(int)RCode.Wait}, 
                                                    RefreshRunID = ISNULL([RefreshRunID],@RefreshRunID), 
                                                    PID = {DSConstantArea.EnvrmProcessID} ,
                                                    [ProcessRunID] = ISNULL([ProcessRunID],{DSInstanceControl.DSProcessRunID}), 
                                                    [AgentDevice_Key] ={DSConstantArea.EnvrmDeviceKey},
                                                    [Return] = null
                                                           From [DealingProtocol] where {(DealingProtocolKey > 0
                                                               ? $@"
                                                            DealingProtocol_Key = {DealingProtocolKey}"
                                                               : $@"
                                                            [Entity_Key] = {Default.vEntity_Key} and 
                                                            [RequestCode] = {(int)DQUERYC.allByObjId} and 
                                                            [RequestCommand] like @RequestFind")};
                                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                                SET [Status] = {(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed}, 
                                                    [Comment] = 'R{DSToolkitBase.LineNumber()}|{AgentProtocolKey}',
                                                    [PID] = NULL,
                                                    [End_This_PID] = NULL,	
                                                    [End_All_PID] = NULL   
                                               From [AgentProtocol] WHERE {(AgentProtocolKey > 0
                                                   ? $@"
                                           [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and [AgentProtocol_Key] = {AgentProtocolKey}"
                                                   : $@"
                                           [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and [Entity_Key] = {Default.vEntity_Key} and 
                                                    [RequestCode] = {(int)DQUERYC.allByObjId} and 
                                                    [RequestCommand] like @RequestFind;")}";
                                // @RequestFind wraps the whole argument in % signs, so an
                                // ArgStatementId of "12;15" gives "%-ls 12;15%", and LIKE finds
                                // that text anywhere in RequestCommand.
                                SqlParameter[] sqlParameter = {
                                    new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value = Default.vEntity_EntityID},
                                    new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) {Value = DSConstantArea.EnvrmFullNam},
                                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                                    new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) {Value = "%-ls " + ArgStatementId + "%"}

                                };
                                MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);

                                int String_Occurrence = Default.String_Occurrence.Count;
                                // Each ';'-separated piece must be a statement id present in
                                // dicStatement. A non-numeric piece or an unknown id throws, and
                                // the catch around the item skips only that piece.
                                List<String> tmpStr = ArgStatementId.Split(';').ToList();
                                foreach (string tmpPair in tmpStr)
                                {
                                    try
                                    {
                                        int key = int.Parse(tmpPair);
                                        // Statements of object type 7 never become steps.
                                        if (Default.dicStatement[key].vStatement_ObjectType == 7) continue;

                                        // A new step starts checked, with load type "0", no
                                        // parameters, return 0 and timeout 0.
                                        DSRefeshsteps tmpDev = new DSRefeshsteps();
                                        tmpDev.ObjectID = key;
                                        tmpDev.ObjectType = Default.dicStatement[key].vStatement_ObjectType;
                                        tmpDev.ObjectName = Default.dicStatement[key].vStatement_Name_Statement ?? "";
                                        tmpDev.Obj_Parameter = "";
                                        tmpDev.Obj_Checkd = true;
                                        tmpDev.Obj_LoadType = "0";
                                        tmpDev.Ret_MSNError = "";
                                        tmpDev.Return = 0;
                                        tmpDev.timeout = 0;
                                        // SetDeviceStep receives the step by reference before the
                                        // group check reads its ObjectType.
                                        SetDeviceStep(ref tmpDev);
                                        try
                                        {
                                            // For group types the data source status is reset to
                                            // None and the name gets the data source name in
                                            // front, for example "Sales.Orders". A failed lookup
                                            // here is ignored and the plain statement name is
                                            // kept.
                                            if (Default.IsStatementGroupType(tmpDev.ObjectType))
                                            {
                                                Default.dicDataSource[Default.dicStatement[tmpDev.ObjectID].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.None;
                                                tmpDev.ObjectName = Default.dicDataSource[Default.dicStatement[key].vStatement_DataSource_Key].vDataSource_Name + "." + Default.dicStatement[key].vStatement_Name_Statement;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            // The key is the decimal text of the type followed by
                                            // the id: type 1 with id 25 gives 125. Type 12 with id
                                            // 5 also gives 125, and Add throws on a key that
                                            // already exists, so the empty catch drops the later
                                            // step. A joined number beyond int range makes
                                            // int.Parse throw, and that step is dropped the same
                                            // way.
                                            DicRefreshSteps.Add(int.Parse($@"{tmpDev.ObjectType}{tmpDev.ObjectID}"), tmpDev);
                                        }
                                        catch
                                        {
                                        }
                                        // Keeps the longest name across all steps; it runs even
                                        // when the Add above failed.
                                        ObjectMaxTitle = Math.Max(ObjectMaxTitle, tmpDev.ObjectName.Length);
                                        Default.DSUtilLog($@"RefreshControl.DicRefreshSteps {tmpDev.ObjectType}{tmpDev.ObjectID} {tmpDev.ObjectName} ", "_", DSConstantArea.ETLExecutableName, 40, DSLog.bDebug_on, DSLog.bDebug_on, false, false, 0, 0);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else if (!String.IsNullOrEmpty(ArgDataSourceId))
                            {
                                // Same marking as the statement branch, with "-ld " in the search
                                // text. Without a DealingProtocolKey, only DealingProtocol rows
                                // not yet owned by another process (PID null or this PID) are
                                // taken.
                                tmpSql = $@"
                                        Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                                set ReturnCode = {(int)RCode.Wait}, 
                                                    RefreshRunID = ISNULL([RefreshRunID],@RefreshRunID), 
                                                    PID = {DSConstantArea.EnvrmProcessID} ,
                                                    [ProcessRunID] = ISNULL([ProcessRunID],{DSInstanceControl.DSProcessRunID}), 
                                                    [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey},
                                                    [Return] = null
                                                        From [DealingProtocol] where {(DealingProtocolKey > 0
                                                               ? $@"
                                                            DealingProtocol_Key = {DealingProtocolKey}"
                                                               : $@"
                                                                (PID is null OR PID = {DSConstantArea.EnvrmProcessID}) AND 
                                                                 [Entity_Key] = {Default.vEntity_Key} AND
                                                                 [RequestCode] = {(int)DQUERYC.allByObjId} AND 
                                                                 [RequestCommand] like @RequestFind")};
                                           
                                            UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)  
                                                    SET [Status] = {(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed}, 
                                                        [Comment] = 'R{DSToolkitBase.LineNumber()}|{AgentProtocolKey}',
                                                        [PID] = NULL,
                                                        [End_This_PID] = NULL,	
                                                        [End_All_PID] = NULL   
                                                   From [AgentProtocol]  WHERE  {(AgentProtocolKey > 0
                                                   ? $@"
                                                    [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and [AgentProtocol_Key] = {AgentProtocolKey}"
                                                   : $@"
                                                    [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and [Entity_Key] = {Default.vEntity_Key} and 
                                                        [RequestCode] = {(int)DQUERYC.allByObjId} and 
                                                        [RequestCommand] like @RequestFind;")} ";

                                // For ArgDataSourceId "4" the search text is "%-ld 4%".
                                SqlParameter[] sqlParameter = {
                                    new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value = Default.vEntity_EntityID},
                                    new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) {Value = DSConstantArea.EnvrmFullNam},
                                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                                    new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) {Value = "%-ld " + ArgDataSourceId + "%"}

                                };
                                MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);
                                // Every statement whose data source key equals ArgDataSourceId as
                                // text becomes a step, so "04" does not select key 4. Type 7
                                // statements are skipped.
                                foreach (KeyValuePair<int, DSStatement> tmpItm in Default.dicStatement)
                                {
                                    try
                                    {
                                        if (tmpItm.Value.vStatement_ObjectType == 7) continue;
                                        if ((tmpItm.Value.vStatement_DataSource_Key.ToString() == ArgDataSourceId.ToString()))
                                        {
                                            DSRefeshsteps tmpDev = new DSRefeshsteps();
                                            // The step id is parsed from the statement's own id
                                            // text.
                                            tmpDev.ObjectID = int.Parse(tmpItm.Value.vStatement_ID.ToString());
                                            tmpDev.ObjectType = tmpItm.Value.vStatement_ObjectType;
                                            tmpDev.ObjectName = tmpItm.Value.vStatement_Name_Statement;
                                            tmpDev.Obj_Parameter = "";
                                            tmpDev.Obj_Checkd = true;
                                            tmpDev.Obj_LoadType = "0";
                                            tmpDev.Ret_MSNError = "";
                                            tmpDev.Return = 0;
                                            tmpDev.timeout = 0;
                                            SetDeviceStep(ref tmpDev);
                                            try
                                            {
                                                if (Default.IsStatementGroupType(tmpDev.ObjectType))
                                                    Default.dicDataSource[tmpItm.Value.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.None;
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                // Here the key is always "1" followed by the id, for
                                                // example id 25 gives 125, whatever the statement's
                                                // ObjectType. The other two branches put the real
                                                // type in front.
                                                DicRefreshSteps.Add(int.Parse($@"1{tmpDev.ObjectID}"), tmpDev);
                                            }
                                            catch
                                            {
                                            }
                                            ObjectMaxTitle = Math.Max(ObjectMaxTitle, tmpDev.ObjectName.Length);
                                            Default.DSUtilLog(
                                                $@"RefreshControl.DicRefreshSteps {tmpDev.ObjectType}{tmpDev.ObjectID} {tmpDev.ObjectName} ", "_", DSConstantArea.ETLExecutableName, 40, DSLog.bDebug_on, DSLog.bDebug_on, false, false, 0, 0);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                            }
                            else if (!String.IsNullOrEmpty(ArgObjectId))
                            {
                                // The device name and key are those of the agent master, asked for
                                // the local variant only when the interface is active and the
                                // entity runs locally; IsActiveInterface was cleared at the start
                                // of this method.
                                string ThisDeviceName = DSUtil.DSGetAgentMasterFullName((DSConstantArea.IsActiveInterface && Default.vEntity_LocalExecution) ? true : false);
                                int ThisDeviceKey = DSUtil.DSGetAgentMasterKey((DSConstantArea.IsActiveInterface && Default.vEntity_LocalExecution) ? true : false);
                                // Same marking as the statement branch, with "-lo " and
                                // ArgObjectId in the search text.
                                tmpSql = $@"
                                        Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                                set ReturnCode = {(int)RCode.Wait}, 
                                                    RefreshRunID = ISNULL([RefreshRunID],@RefreshRunID), 
                                                    PID = {DSConstantArea.EnvrmProcessID} ,
                                                    [ProcessRunID] = ISNULL([ProcessRunID],{DSInstanceControl.DSProcessRunID}), 
                                                    [AgentDevice_Key] ={DSConstantArea.EnvrmDeviceKey},
                                                    [Return] = null
                                                           From [DealingProtocol]  where {(DealingProtocolKey > 0
                                                               ? $@"
                                                            DealingProtocol_Key = {DealingProtocolKey}"
                                                               : $@"
                                                            [Entity_Key] = {Default.vEntity_Key} and 
                                                            [RequestCode] = {(int)DQUERYC.allByObjId} and 
                                                            [RequestCommand] like @RequestFind")} ;
                                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                                SET [Status] = {(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed}, 
                                                    [Comment] = 'R{DSToolkitBase.LineNumber()}|{AgentProtocolKey}',
                                                    [PID] =  NULL,
                                                    [End_This_PID] = NULL,	
                                                    [End_All_PID] = NULL   
                                                FROM [AgentProtocol] WHERE {(AgentProtocolKey > 0
                                                   ? $@"
                                                [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and [AgentProtocol_Key] = {AgentProtocolKey}"
                                                   : $@"
                                                [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and [Entity_Key] = {Default.vEntity_Key} and 
                                                    [RequestCode] = {(int)DQUERYC.allByObjId} and 
                                                    [RequestCommand] like @RequestFind;")}";

                                SqlParameter[] sqlParameter = {
                                    new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value = Default.vEntity_EntityID},
                                    new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) {Value = DSConstantArea.EnvrmFullNam},
                                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                                    new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) {Value = "%-lo " + ArgObjectId + "%"}

                                };
                                MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);
                                int String_Occurrence = Default.String_Occurrence.Count;
                                // Each ';'-separated piece is "type.id" or "type:id", with colons
                                // turned into dots first, so "1:25;3.7" gives type 1 id 25 and
                                // type 3 id 7. A piece without an id part throws and is skipped by
                                // the catch around the item.
                                List<String> tmpStr = ArgObjectId.Split(';').ToList();
                                foreach (string tmpPair in tmpStr)
                                {
                                    try
                                    {
                                        List<string> tKeyType = tmpPair.ToString().Replace(":", ".").Split('.').ToList();
                                        if (int.Parse(tKeyType[0]) == 7) continue;
                                        DSRefeshsteps tmpDev = new DSRefeshsteps();
                                        tmpDev.ObjectID = int.Parse(tKeyType[1]);
                                        tmpDev.ObjectType = int.Parse(tKeyType[0]);
                                        tmpDev.ObjectName = "";
                                        tmpDev.Obj_Parameter = "";
                                        tmpDev.Obj_Checkd = true;
                                        tmpDev.Obj_LoadType = "0";
                                        // Object steps carry the device found at 453, set before
                                        // the type check below.
                                        tmpDev.Device = ThisDeviceName;
                                        tmpDev.DeviceKey = ThisDeviceKey;
                                        tmpDev.Ret_MSNError = "";
                                        tmpDev.Return = 0;
                                        tmpDev.timeout = 0;
                                        try
                                        {
                                            // For a group type, the name and the actual type are
                                            // taken from the statement, a type 7 statement is
                                            // skipped, and the data source status is reset unless
                                            // the type is 10; other types go through
                                            // SetParametersScript. If the lookup throws, the step
                                            // is still added, with an empty name and the parsed
                                            // type.
                                            if (Default.IsStatementGroupType(tmpDev.ObjectType))
                                            {
                                                SetDeviceStep(ref tmpDev);
                                                if (Default.dicStatement[tmpDev.ObjectID].vStatement_ObjectType == 7) continue;
                                                tmpDev.ObjectName = Default.dicStatement[tmpDev.ObjectID].vStatement_Name_Statement;
                                                tmpDev.ObjectType = Default.dicStatement[tmpDev.ObjectID].vStatement_ObjectType;
                                                if (tmpDev.ObjectType != 10) Default.dicDataSource[Default.dicStatement[tmpDev.ObjectID].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.None;
                                            }
                                            else SetParametersScript(ref tmpDev);
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            // The key is built as in the statement branch: the
                                            // type digits followed by the id digits.
                                            DicRefreshSteps.Add(int.Parse($@"{tmpDev.ObjectType}{tmpDev.ObjectID}"), tmpDev);
                                        }
                                        catch
                                        {
                                        }
                                        ObjectMaxTitle = Math.Max(ObjectMaxTitle, tmpDev.ObjectName.Length);
                                        Default.DSUtilLog(
                                            $@"RefreshControl.DicRefreshSteps {tmpDev.ObjectType}{tmpDev.ObjectID} {tmpDev.ObjectName} ", "_", DSConstantArea.ETLExecutableName, 40, DSLog.bDebug_on, DSLog.bDebug_on, false, false, 0, 0);
                                    }
                                    catch
                                    {
                                    }

                                }
                            }



                        }
                        else
                            Default.DSUtilLog("[DS ERROR : 00404] Request without object contained, command construction failure.", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);

                        // Once the steps are built, the login count is reset, the socket object
                        // control gets the run and process ids, the release is saved when asked,
                        // the instance starts, and RefreshOnDemand runs, in this order.
                        DSSecurity.iLogin_Count = 0;
                        DSSocket.InitializeObjectControl(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);
                        if (gAppSaveRelease) DSSecurity.Save_Release();
                        DSInstanceControl.StartInstance();

                        Default.RefreshOnDemand();
                        break;
                }
                // Leaving here still runs the finally block, which closes the protocol rows and
                // exits.
                return;

            }
            catch (Exception ex)
            {
                // Logs the message with error 6710 and the current line number; no exception
                // leaves the method from the try block.
                Default.DSUtilLog($@" [DS ERROR : 6710,{DSToolkitBase.LineNumber()} ] {ex.Message}", ex.Message, DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return;
            }
            finally
            {
                // Checks the selectors in the same order as the try block (statement, data source,
                // object, then none), so the rows closed here are the ones marked there.
                if (!String.IsNullOrEmpty(ArgStatementId))
                {
                    // Newlines in the ids are replaced by spaces so that the leading "--" SQL
                    // comment stays on one line. AgentProtocol rows on this device with
                    // RequestCode other than CommandAPIReload are set to completed. In
                    // DealingProtocol, a null ReturnCode is read as Wait for the CASE test. A
                    // value above Error, or a null that way, becomes Completed, and a value at or
                    // below Error is kept. Return is filled with "S" plus the ids only when it is
                    // empty.
                    tmpSql = $@"-- Protocol Closing for Statement ({ArgStatementId.Replace("\r", " ").Replace("\n", " ")})
                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET [Status] = {(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed}, 
                                    [Comment] = 'R{DSToolkitBase.LineNumber()}|{AgentProtocolKey}',
                                    [PID] = NULL,
                                    [End_This_PID] = NULL,	
                                    [End_All_PID] = NULL   
                                 From [AgentProtocol] WHERE {(AgentProtocolKey > 0
                                                ? $@"
                                    [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and 
                                    [AgentProtocol_Key] = {AgentProtocolKey}"
                                                : $@"
                                    [Entity_Key] = @Entity_Key and
                                    [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey} and 
                                    [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and 
                                    [RequestCode] <> {(int)DQUERYC.CommandAPIReload} and 
                                    [RequestCommand] like @RequestCommand;")}

                        Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                SET ReturnCode = CASE WHEN COALESCE(ReturnCode,@RCodeWait) > @RCodeError  THEN @RCodeCompleted
                                                        Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                 End ,
                                    [Return] = COALESCE([Return],@Return),
                                    [RefreshRunID] = ISNULL([RefreshRunID],@RefreshRunID) 
                                From [DealingProtocol] Where {(DealingProtocolKey > 0
                                    ? $@"
                                    DealingProtocol_Key = {DealingProtocolKey}"
                                    : @"
                                     [Entity_Key] = @Entity_Key and 
                                     [RequestCode] = @RequestCode and 
                                     [RequestCommand] like @RequestCommand ")};";

                    // @Entity_Key is DBNull when no entity key was resolved, so the key-based
                    // filters then match no rows.
                    SqlParameter[] sqlParameter = {
                        new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = String.IsNullOrEmpty(Default.vEntity_Key) ? (object)DBNull.Value : int.Parse(Default.vEntity_Key)},
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                        new SqlParameter("@Return", SqlDbType.NVarChar, 200) {Value = "S" + ArgStatementId},
                        new SqlParameter("@RequestCode", SqlDbType.Int) {Value = (int)DQUERYC.allByObjId},
                        new SqlParameter("@RCodeError", SqlDbType.Int) {Value = (int)RCode.Error},
                        new SqlParameter("@RCodeCompleted", SqlDbType.Int) {Value = (int)RCode.Completed},
                        new SqlParameter("@RCodeWait", SqlDbType.Int) {Value = (int)RCode.Wait},
                        new SqlParameter("@RequestCommand", SqlDbType.NVarChar) {Value = "%-ls " + ArgStatementId + "%"}

                    };
                    MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);
                }
                else if (!String.IsNullOrEmpty(ArgDataSourceId))
                {
                    // Without protocol keys, the data source close finds its rows by ObjectType 14
                    // and ObjectID rather than by command text, and it stores "D" plus the id in
                    // Return.
                    tmpSql = $@" -- Protocol Closing for DataSource ({ArgDataSourceId.Replace("\r", " ").Replace("\n", " ")})
                         UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET [Status] = {(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed}, 
                                    [Comment] = 'R{DSToolkitBase.LineNumber()}|{AgentProtocolKey}',
                                    [PID] = NULL,
                                    [End_This_PID] = NULL,	
                                    [End_All_PID] = NULL   
                                 From [AgentProtocol] WHERE {(AgentProtocolKey > 0
                                                ? $@"
                                    [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and 
                                    [AgentProtocol_Key] = {AgentProtocolKey}"
                                                : $@"
                                    [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and 
                                    [Entity_Key] = @Entity_Key and [AgentDevice_Key] = "
                                                  + $@"{DSConstantArea.EnvrmDeviceKey} and 
                                            [RequestCode] <> {(int)DQUERYC.CommandAPIReload} and 
                                    ObjectType = 14 AND
                                    ObjectID = @ObjectID;")} 

                         Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET ReturnCode = CASE WHEN COALESCE(ReturnCode,@RCodeWait) > @RCodeError  THEN @RCodeCompleted
                                                        Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                 End ,
                                    [Return] = COALESCE([Return],@Return),
                                    [RefreshRunID] = ISNULL([RefreshRunID],@RefreshRunID) 
                                From [DealingProtocol] Where {(DealingProtocolKey > 0
                                    ? $@"
                                    DealingProtocol_Key = {DealingProtocolKey}"
                                    : $@"
                                    [RequestCode] = @RequestCode and 
                                    [Entity_Key] = @Entity_Key and 
                                    ObjectType = 14 AND
                                    ObjectID = @ObjectID")};";

                    // The data source id is passed as text in @ObjectID.
                    SqlParameter[] sqlParameter = {
                        new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = String.IsNullOrEmpty(Default.vEntity_Key) ? (object)DBNull.Value : int.Parse(Default.vEntity_Key)},
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                        new SqlParameter("@Return", SqlDbType.NVarChar, 200) {Value = "D" + ArgDataSourceId},
                        new SqlParameter("@RequestCode", SqlDbType.Int) {Value = (int)DQUERYC.allByObjId},
                        new SqlParameter("@RCodeError", SqlDbType.Int) {Value = (int)RCode.Error},
                        new SqlParameter("@RCodeCompleted", SqlDbType.Int) {Value = (int)RCode.Completed},
                        new SqlParameter("@RCodeWait", SqlDbType.Int) {Value = (int)RCode.Wait},
                        new SqlParameter("@RequestCommand", SqlDbType.NVarChar) {Value = "%-ld " + ArgDataSourceId + "%"},
                        new SqlParameter("@ObjectID", SqlDbType.NVarChar, 200) {Value = ArgDataSourceId}
                    };
                    MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);
                }
                else if (!String.IsNullOrEmpty(ArgObjectId))
                {
                    // Closes object requests like the statement case, with "-lo " in the command
                    // match and "O" plus the ids in Return.
                    tmpSql = $@"-- Protocol Closing for Object ({ArgObjectId.Replace("\r", " ").Replace("\n", " ")})
                                UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                    SET [Status] = {(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed}, 
                                        [Comment] = 'R{DSToolkitBase.LineNumber()}|{AgentProtocolKey}',
                                        [PID] = NULL,
                                        [End_This_PID] = NULL,	
                                        [End_All_PID] = NULL   
                                     From [AgentProtocol]  WHERE {(AgentProtocolKey > 0
                                                ? $@"
                                        [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and [AgentProtocol_Key] = {AgentProtocolKey}"
                                                : @"
                                        [Entity_Key] = @Entity_Key and [AgentDevice_Key] = "
                                                  + $@"{DSConstantArea.EnvrmDeviceKey} and [Status]<>{(int)ETLEnv.Ambient.Shared.ExecProcStat.Completed} and 
                                        [RequestCode] <> {(int)DQUERYC.CommandAPIReload} and [RequestCommand] like @RequestCommand;")}

                                Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                    SET ReturnCode = CASE WHEN COALESCE(ReturnCode,@RCodeWait) > @RCodeError  THEN @RCodeCompleted
                                                        Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                 End ,
                                        [Return] = COALESCE([Return],@Return),
                                        [RefreshRunID] = ISNULL([RefreshRunID],@RefreshRunID) 
                                    From [DealingProtocol] Where {(DealingProtocolKey > 0
                                        ? $@"
                                        DealingProtocol_Key = {DealingProtocolKey}"
                                        : @"
                                        [Entity_Key] = @Entity_Key and 
                                        [RequestCode] = @RequestCode and 
                                        [RequestCommand] like @RequestCommand ")};";

                    SqlParameter[] sqlParameter = {
                        new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = String.IsNullOrEmpty(Default.vEntity_Key) ? (object)DBNull.Value : int.Parse(Default.vEntity_Key)},
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                        new SqlParameter("@Return", SqlDbType.NVarChar, 200) {Value = "O" + ArgObjectId},
                        new SqlParameter("@RequestCode", SqlDbType.Int) {Value = (int)DQUERYC.allByObjId},
                        new SqlParameter("@RCodeError", SqlDbType.Int) {Value = (int)RCode.Error},
                        new SqlParameter("@RCodeCompleted", SqlDbType.Int) {Value = (int)RCode.Completed},
                        new SqlParameter("@RCodeWait", SqlDbType.Int) {Value = (int)RCode.Wait},
                        new SqlParameter("@RequestCommand", SqlDbType.NVarChar) {Value = "%-lo " + ArgObjectId + "%"}

                    };
                    MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);
                }
                else
                {
                    // With no selector, the closing covers this process run on this device.
                    // zLog_ObjectStats rows below Completed (null counts as Idle) move to
                    // Completed, and their step moves to EndOfRun, both expressions passing
                    // through KeepErrorStatus and KeepErrorStep. DealingProtocol ReturnCode is
                    // then settled with the same CASE as above.
                    tmpSql = $@" -- General Protocol Closing
                            Update [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                SET [Status] = {KeepErrorStatus($@"CASE WHEN COALESCE(Status,{(int)LStatus.Idle}) < {(int)LStatus.Completed}
                                                             THEN {(int)LStatus.Completed} ELSE Status END")} ,
                                    [Step] = {KeepErrorStep($@"{(int)ExportProcessSteps.EndOfRun}")}
                                From [zLog_ObjectStats]
                                        Where ProcessRunID = {DSInstanceControl.DSProcessRunID} and
                                        [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey};

                            Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                SET ReturnCode = CASE WHEN 
                                                      COALESCE(ReturnCode,@RCodeWait) > @RCodeError  
                                                 THEN @RCodeCompleted
                                                 Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                 End ,
                                    [RefreshRunID] = ISNULL([RefreshRunID],@RefreshRunID) 
                                    From [DealingProtocol] Where {(DealingProtocolKey > 0
                                        ? $@"
                                    DealingProtocol_Key = {DealingProtocolKey}"
                                        : $@"
                                    ProcessRunID = {DSInstanceControl.DSProcessRunID}  And
                                    [RequestCode] = @RequestCode  And 
                                    [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey}")};";


                    SqlParameter[] sqlParameter = {
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                        new SqlParameter("@RequestCode", SqlDbType.Int) {Value = (int)DQUERYC.allByObjId},
                        new SqlParameter("@RCodeWait", SqlDbType.Int) {Value = (int)RCode.Wait},
                        new SqlParameter("@RCodeError", SqlDbType.Int) {Value = (int)RCode.Error},
                        new SqlParameter("@RCodeCompleted", SqlDbType.Int) {Value = (int)RCode.Completed}
                    };
                    MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);
                }

                // For an aborted process, unfinished zLog_ObjectStats rows of this run and device
                // become Aborted instead of Completed.
                if (IsAbortProcess())
                {
                    tmpSql = $@"
                        Update [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                SET [Status] = {KeepErrorStatus($@"CASE WHEN COALESCE(Status,{(int)LStatus.Idle}) < {(int)LStatus.Completed}
                                                             THEN {(int)LStatus.Aborted} ELSE Status END")} ,
                                    [Step] = {KeepErrorStep($@"{(int)ExportProcessSteps.EndOfRun}")}
                                From [zLog_ObjectStats]  
                                        Where ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                                        [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey}";

                    SqlParameter[] sqlParameter = {
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old},
                        new SqlParameter("@RequestCode", SqlDbType.Int) {Value = (int)DQUERYC.allByObjId},
                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID}
                    };
                    MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlParameter);
                }

                // Runs after every branch. Idle DealingProtocol rows of this PID are set to
                // Running with a fresh UpdatedAt; ISNULL([ProcessRunID], run id) makes rows with a
                // null ProcessRunID match as well. READPAST skips rows locked by other sessions
                // instead of waiting for them. The device filter is added only when the device key
                // is positive.
                tmpSql = $@"-- General Protocol Closing [RequestCode] = {(int)DQUERYC.allByObjId}
                            Update [DealingProtocol] WITH (ROWLOCK, READPAST, UPDLOCK)
                                SET [Status] = {(int)ExecProcStat.Running} ,
                                    [UpdatedAt] = Getdate()
                                    From [DealingProtocol] Where {(DealingProtocolKey > 0
                                        ? $@"
                                        DealingProtocol_Key = {DealingProtocolKey}"
                                        : $@"
                                        [ProcessRunID] = ISNULL([ProcessRunID],{DSInstanceControl.DSProcessRunID})  and 
                                        PID = {DSConstantArea.EnvrmProcessID}  and 
                                        [Status] = {(int)ExecProcStat.idle}
                                        {(DSConstantArea.EnvrmDeviceKey > 0 ? $@" and  [AgentDevice_Key] ={DSConstantArea.EnvrmDeviceKey}" : "")}")};

                            Update [zLog_ObjectStats] WITH (ROWLOCK, READPAST, UPDLOCK)
                                SET [Status] = {KeepErrorStatus($@"CASE WHEN COALESCE(Status,{(int)LStatus.Idle}) < {(int)LStatus.Completed}
                                                             THEN {(int)LStatus.Completed} ELSE Status END")},
                                    [Step] = {KeepErrorStep($@"{(int)ExportProcessSteps.EndOfRun}")}
                                From [zLog_ObjectStats]  
                                    Where ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                                        [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey} and 
                                        [Status] < {(int)LStatus.Completed}
                                        {(string.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId)
                        ? ""
                        : $@"AND
                                         ([ObjectType] = {1} AND 
                                    [ObjectID] in ({string.Join(",", EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId.Split(';').Where(tmpId => int.TryParse(tmpId, out _)))}))")}";
                // No parameters are passed, because every value in this text is inlined.
                MetaDataSystem.ExecuteNonQuery(tmpSql, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On);


                // A job run schedules the job's next start; a run with no job key skips this.
                if (!String.IsNullOrEmpty(Job_Key_Active))
                    JobScheduleNextStart(Default.vEntity_Key, Job_Key_Active, 0);
                // The last step on every path through the method, including early returns and
                // caught exceptions.
                Default.ETLExit(0, 47);
            }
        }
    }
}
