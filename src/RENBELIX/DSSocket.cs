/*
 * Tracks how far each object of a refresh run has got, using rows in [zLog_ObjectStats], and
 * coordinates request and response state in [DealingRequest], [DealingProtocol] and
 * [AgentProtocol] through SQL text that is built here and run on MainConnector.MetaDataSystem.
 * InitializeObjectControl or MergeObjectControl creates or resets the object rows. Update is then
 * called for each step; it moves [Step] forward only, stamps phase times, can push a
 * DSJobProgressNews snapshot to the websocket, and checks for cancellation through
 * CheckSocketProcessEnd. CloseObjectControl forces any open rows to finalization. The Is* probes
 * run a one-row query and return true only when the scalar is 1. SocketProcessWaitatEnd polls
 * those probes until a remote request starts, is cancelled or times out, and then records success
 * or failure; all methods share state through DSInstanceControl, RefreshControl, Default and the
 * static dSJobProgressNews field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;
using static EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using System.Configuration;
namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Every member is static, so the run state this class reads (DSInstanceControl.DSProcessRunID,
    /// RefreshControl.DicRefreshSteps, Default.dicStatement) is shared by every caller in the
    /// process.
    /// </summary>
    public static class DSSocket
    {
        /// <summary>
        /// Read once, when the class is first used. If the WebsocketIp key is missing, ToString is
        /// called on null and the type initializer fails, so any later use of DSSocket throws a
        /// TypeInitializationException.
        /// </summary>
        public static string ipConn = ConfigurationManager.AppSettings["WebsocketIp"].ToString();
        /// <summary>
        /// Holds the last progress snapshot sent to the websocket. Update and Updtline both replace
        /// it before each send.
        /// </summary>
        public static DSJobProgressNews dSJobProgressNews;
        /// <summary>
        /// Records one step transition for one object of the run. It checks or releases statement
        /// access, builds a SET fragment and a WHERE fragment for [zLog_ObjectStats], and then
        /// updates either the dealing tables or the object rows, depending on whether any row of
        /// the run is still open. ObjectID and ObjectType arrive as text and are parsed with
        /// int.Parse, so non-numeric input throws and lands in the final catch.
        /// </summary>
        public static void Update(string Entity_Key,
                                  string Instance,
                                  int Step,
                                  int ReturnStatus,
                                  string ObjectID,
                                  string ObjectType,
                                  string ObjectName,
                                  int NInstance = 0,
                                  int Agentkey = -1,
                                  string ReturnError = ""
                                  )
        {
             // The numeric run id bound as @ProcessRunID. Instance is the textual run id, used for
             // RefreshRunID matching.
             long iInstance = DSInstanceControl.DSProcessRunID;
            try
            {
                // -1 is the sentinel for "use this machine's writing device". Any other value,
                // including 0, is kept; 0 later widens the step-10 WHERE clause to the whole run
                // regardless of agent.
                if (Agentkey == -1)
                {
                        // Passed to @AgentDevice_Key with value of @Executor_PID in procedure 'USP_SocketUpdDealing'
                        Agentkey = MainConnector.DataWarehouse.WritingDevicePK;
                }
                // Shared by the main update batch and by the websocket count update; step 10 can
                // append @ObjectID{key}/@ObjectType{key} entries to it. @ObjectType and
                // @ObjectName fall back to -1 and "" when ObjectID is empty, not when ObjectType
                // is. @RequestCommand wraps the trimmed run id for LIKE, so Instance " R1 "
                // becomes "% R1%".
                List<SqlParameter> sqlParameters = new List<SqlParameter>
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(Entity_Key) ? -1 : int.Parse(Entity_Key) },
                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200) { Value = Instance.Trim() },
                    new SqlParameter("@FullRefreshRun_ID", SqlDbType.NVarChar,200) { Value = Instance },
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = iInstance },
                    new SqlParameter("@ObjectID", SqlDbType.Int) { Value = string.IsNullOrEmpty(ObjectID) ?  -1 : int.Parse(ObjectID) },
                    new SqlParameter("@ObjectType", SqlDbType.Int) { Value = string.IsNullOrEmpty(ObjectID) ?  -1 : int.Parse(ObjectType) },
                    new SqlParameter("@ObjectName", SqlDbType.VarChar, 200) { Value = string.IsNullOrEmpty(ObjectID) ? "" : ObjectName },
                    new SqlParameter("@Step", SqlDbType.Int) { Value = Step },
                    new SqlParameter("@Status", SqlDbType.Int) { Value = ReturnStatus },
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = Agentkey },
                    new SqlParameter("@Executor_PID", SqlDbType.Int) { Value = DSConstantArea.EnvrmProcessID },
                    new SqlParameter("@RequestCommand", SqlDbType.NVarChar,600) { Value = "% " + Instance.Trim() + "%" },
                    new SqlParameter("@Return", SqlDbType.NVarChar) { Value = DSToolkitBase.DSQuotMarks(ReturnError) }
                };
                // First holds the optional RefreshCriteria fragment. It is reused below for the
                // step's SET fragment after that value is saved into sCriteria.
                string sWhxUpd = "";
                // For statements (ObjectType 1) before step 9, access is checked only when the
                // statement's data source belongs to this device. If a lookup in dicStatement or
                // dicDataSource throws, the catch runs the same check without the device
                // condition.
                try
                {
                    // Chain: ObjectID selects the statement, the statement's
                    // vStatement_DataSource_Key selects the data source, and its
                    // vDataSource_AgentDevice_Key is compared with this environment's device key.
                    if (DSConstantArea.EnvrmDeviceKey == Default.dicDataSource[Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_DataSource_Key].vDataSource_AgentDevice_Key &&
                        Step < 9 && !string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1)
                    {
                        Default.CheckAllowed_access(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, ObjectName, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates);
                    }
                }
                catch (Exception)
                {
                    // The fallback skips the device test. If the statement key itself is missing,
                    // this throws again and the outer catch ends Update.
                    if (Step < 9 && !string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1)
                    {
                        Default.CheckAllowed_access(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, ObjectName, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates);
                    }
                }
                // Default target is the row of this process run, object and type, with values
                // written literally into the text. For example, run 55, ObjectID "12" and type "1"
                // give "ProcessRunID = 55 And [ObjectID] = 12 And [ObjectType] = 1"; an empty
                // ObjectID gives -1 for both.
                string sWhereUpd = string.Format(@"ProcessRunID = {0}  And 
                                            [ObjectID] = {1} And 
                                            [ObjectType] = {2}",
                                            DSInstanceControl.DSProcessRunID,
                                            string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectID,
                                            string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectType);
                // When the object currently handled by RefreshControl is a statement with a known
                // stats row, the row key replaces the default target, and the ObjectID argument is
                // no longer used for targeting. Casting a null ObjectId throws into the outer
                // catch.
                if (RefreshControl.ObjectType == 1 && Default.dicStatement[(int)RefreshControl.ObjectId].ObjectStats_Key > 0)
                {
                    sWhereUpd = string.Format(@"[zLog_ObjectStats_Key] = {0}",
                        Default.dicStatement[(int)RefreshControl.ObjectId].ObjectStats_Key);
                    // On failure status -1, @Return is written to RefreshCriteria only when that
                    // column is empty, so the first recorded error is kept.
                    if (ReturnStatus == -1) sWhxUpd = @", [RefreshCriteria] = CASE WHEN  COALESCE([RefreshCriteria],'') = ''  
                                                          THEN  @Return   
                                                          Else [RefreshCriteria] End ";
                }
                // The criteria fragment is saved here because the next line overwrites sWhxUpd; it
                // is appended back after the switch.
                string sCriteria = sWhxUpd;
                // Base SET for steps 1–5 and for unknown steps: Status becomes 1, and DTBegin is
                // set only the first time because COALESCE keeps an existing value.
                sWhxUpd = ", Status = " + (1) + ", [DTBegin] =  COALESCE([DTBegin], Getdate())";
                // Steps 1–5 add one phase timestamp to the base. Steps 6–10 replace the base so
                // that Status comes from @Status and the end times are set once. Step 10 also
                // rebuilds the WHERE clause and releases statement access. Any other value keeps
                // only the base fragment.
                switch (Step)
                {
                    case 1:
                        // Step 1 is the only opening step that writes the object name into the
                        // row.
                        sWhxUpd += ", [ObjectName] = @ObjectName";
                        break;
                    case 2:
                        sWhxUpd += ", [DTSPrepare] = Getdate() ";
                        break;
                    case 3:
                        sWhxUpd += ", [DTSLoad] = Getdate()";
                        break;
                    case 4:
                        sWhxUpd += ", [DTSAdequacy] = Getdate()";
                        break;
                    case 5:
                        sWhxUpd += ", [DTSTransformation] = Getdate()";
                        break;
                    case 6:
                    // Steps 6, 7 and 8 share one closing fragment. DTBegin is left as it is, and
                    // DTSProcessed and DTEnd keep their first values.
                    case 7:
                    case 8:
                        sWhxUpd = ",[DTSProcessed] = COALESCE(DTSProcessed, Getdate()),[DTEnd] = COALESCE(DTEnd, Getdate()), Status = @Status";
                        break;
                    // Same as steps 6–8, but the object name is refreshed as well.
                    case 9:
                        sWhxUpd = ",[ObjectName] = @ObjectName, [DTSProcessed] =  COALESCE(DTSProcessed,Getdate()),[DTEnd] = COALESCE(DTEnd, Getdate()),Status = @Status";
                        break;
                    case 10:
                        // At step 10, Status is filled only if it is still null, so a status
                        // written by an earlier closing step survives.
                        sWhxUpd = ",[DTEnd] = COALESCE(DTEnd, Getdate()), [DTSProcessed] = COALESCE(DTSProcessed, Getdate()), Status = COALESCE(Status,@Status)";
				        // Default step-10 target is every row of the process run owned by
				        // @AgentDevice_Key. The branches below narrow or widen it.
				        sWhereUpd = string.Format(@"ProcessRunID = {0} and AgentDevice_Key = @AgentDevice_Key;",
						    DSInstanceControl.DSProcessRunID);
                        // Any exception while the WHERE clause is rebuilt is swallowed, so the
                        // clause built so far (at least the line above) is still used.
                        try
                        {
                            // A run with a single step targets that step's object, or any row
                            // already at step 9. Parameters are looked up by name first, so
                            // repeated calls update values instead of adding duplicate names.
                            if (RefreshControl.DicRefreshSteps.Count == 1)
                            {
                                foreach (var Steps in RefreshControl.DicRefreshSteps)
                                {
                                    // With step key 3, this looks for "@ObjectID3"; FindIndex
                                    // returns -1 when the name is not present yet.
                                    int iform = sqlParameters.FindIndex(p => p.ParameterName == string.Format("@ObjectID{0}", Steps.Key));
                                    if (iform >= 0) sqlParameters[iform].Value = Steps.Value.ObjectID; else sqlParameters.Add(new SqlParameter(string.Format("@ObjectID{0}", Steps.Key), SqlDbType.Int) { Value = Steps.Value.ObjectID });
                                    iform = sqlParameters.FindIndex(p => p.ParameterName == string.Format("@ObjectType{0}", Steps.Key));
                                    if (iform >= 0) sqlParameters[iform].Value = Steps.Value.ObjectType; else sqlParameters.Add(new SqlParameter(string.Format("@ObjectType{0}", Steps.Key), SqlDbType.Int) { Value = Steps.Value.ObjectType });
                                    // For key 3 and run 55 this gives "ProcessRunID = 55 And
                                    // ([ObjectID] = @ObjectID3 And [ObjectType] = @ObjectType3 OR
                                    // [Step] = 9)". AND binds tighter than OR inside the
                                    // parentheses.
                                    sWhereUpd = string.Format(@"ProcessRunID = {0} And 
                                            ([ObjectID] = @ObjectID{1} And [ObjectType] = @ObjectType{2} OR [Step] = {3})",
                                                DSInstanceControl.DSProcessRunID,
                                                Steps.Key,
                                                Steps.Key,
                                                9);
                                    // The loop reads only the first entry; with Count == 1 there
                                    // is no other entry.
                                    break;
                                }
                            }
                            else
                            {
                                // Agent key 0 closes the whole process run, whichever agent owns
                                // each row.
                                if (Agentkey == 0) sWhereUpd = String.Format(@"ProcessRunID = {0} ", DSInstanceControl.DSProcessRunID);
                                else
                                {
                                    // Otherwise only this agent's rows are closed. For the forced
                                    // instance, they are further limited to the steps that run on
                                    // this machine.
                                    sWhereUpd = String.Format(@"ProcessRunID = {0} And AgentDevice_Key = @AgentDevice_Key  ", DSInstanceControl.DSProcessRunID);
                                    // Narrowing applies only when Instance equals
                                    // RunIDInstance_Force and there is at least one step.
                                    // Otherwise the agent-only clause stands.
                                    if (DSInstanceControl.RunIDInstance_Force == Instance && RefreshControl.DicRefreshSteps.Count > 0)
                                    {
                                        // The first qualifying step opens the group with " AND ( "
                                        // and clears sOr, so later steps append only their own
                                        // clause. Each clause ends with ";", which a later line
                                        // turns into OR.
                                        string sOr = " AND ( ";
                                        foreach (var Steps in RefreshControl.DicRefreshSteps)
                                        {
                                            // A step without a device (-1) is attributed to the
                                            // master agent key before the locality test.
                                            int iAgentKey = Steps.Value.DeviceKey;
                                            if (iAgentKey == -1)
                                                iAgentKey = DSUtil.DSGetAgentMasterKey(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution);

                                            // Only steps whose device is this machine go into the
                                            // OR group. If none qualify, no ";" is written and the
                                            // clause stays agent-only.
                                            if (Default.IsDeviceHere(iAgentKey, true))
                                            {
                                                int iform = sqlParameters.FindIndex(p => p.ParameterName == string.Format("@ObjectID{0}", Steps.Key));
                                                if (iform >= 0) sqlParameters[iform].Value = Steps.Value.ObjectID; else sqlParameters.Add(new SqlParameter(string.Format("@ObjectID{0}", Steps.Key), SqlDbType.Int) { Value = Steps.Value.ObjectID });
                                                iform = sqlParameters.FindIndex(p => p.ParameterName == string.Format("@ObjectType{0}", Steps.Key));
                                                if (iform >= 0) sqlParameters[iform].Value = Steps.Value.ObjectType; else sqlParameters.Add(new SqlParameter(string.Format("@ObjectType{0}", Steps.Key), SqlDbType.Int) { Value = Steps.Value.ObjectType });
                                                sWhereUpd += string.Format(@"{0}([ObjectID] = @ObjectID{1} And [ObjectType] = @ObjectType{2});", sOr, Steps.Key, Steps.Key);
                                                sOr = "";
                                            }
                                        }
                                    }
                                    // With two qualifying steps, "...AND (
                                    // (..@ObjectID1..);(..@ObjectID2..);" loses its trailing ";"
                                    // through Trim, its inner ";" becomes "OR", and ")" closes the
                                    // group, giving "...AND ( (..1..)OR(..2..))".
                                    if (sWhereUpd.EndsWith(";")) sWhereUpd = sWhereUpd.Trim(';').Replace(";", "OR") + ")";
                                }
                            }
                        }
                        catch { }
                        // At step 10, statement access is released under the run id (Instance),
                        // while the earlier check used ObjectName. An empty ObjectID makes the
                        // parse throw into the outer catch.
                        if(!string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1) Default.ReleaseAccess_Allowed(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, Instance, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates);
                        break;
                }
                // The RefreshCriteria fragment is appended after the step fragment, so it applies
                // to every step, including closing steps.
                sWhxUpd += sCriteria;
                // A separate parameter set for the probe query. The later count update also passes
                // clones of sqlParameters instead of the instances given to the earlier batch,
                // because ADO.NET allows a SqlParameter in only one command's collection at a
                // time.
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = Instance.Trim()},
                         new SqlParameter("@Return", SqlDbType.NVarChar){Value = ReturnError},
                         new SqlParameter("@FullRefreshRun_ID", SqlDbType.NVarChar,200) {Value = Instance},
                         new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = iInstance }
                };
                
                // Looks for any row of the trimmed run id whose Step is below 10; a null Step
                // counts as 0. NOLOCK lets the probe read uncommitted rows instead of waiting on
                // row locks held by other writers.
                var xKey = string.Format(@" -- DSSocket.Update Info
                                SELECT top(1) 1 as control FROM [zLog_ObjectStats]
                                        WITH (NOLOCK) 
                                    Where COALESCE([Step],0) < 10  and Trim(RefreshRunID) = @RefreshRunID");
                // 0 means no open object rows remain, so only [DealingProtocol] and
                // [DealingRequest] are updated. Otherwise the object rows are updated.
                if (MainConnector.MetaDataSystem.ExecuteScalar(xKey, SQLParms) == 0)
                {
                    // The error and success batches differ only in that the error batch also
                    // writes @Return into [DealingProtocol].
                    if (!String.IsNullOrEmpty(ReturnError))
                    {
                        // The ReturnCode CASE keeps negative codes and turns null or non-negative
                        // codes into 2: -1 stays -1, while 0 and NULL become 2. [DealingRequest]
                        // rows change only for this process run, the DwProccess request code and
                        // the Proccessing status.
                        xKey = string.Format(@" -- DSSocket.Update Error 
                            UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                SET ReturnCode = CASE WHEN COALESCE(ReturnCode,0) > -1 
                                                    THEN 2 
                                                    else 
                                                        COALESCE(ReturnCode,2)  
                                                    end ,
                                    RefreshRunID = @FullRefreshRun_ID ,
                                    [Return] = @Return
                            From [DealingProtocol]  WHERE PID = @Executor_PID And [RequestCommand] like @RequestCommand;

                            Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)  
                                SET ReturnCode = CASE WHEN COALESCE(ReturnCode,0) > -1 
                                                    THEN 2 
                                                    else 
                                                        COALESCE(ReturnCode,2)  
                                                    end ,
                                    Executor_PID = @Executor_PID,
                                    [ReturnCommand]=NULL,
                                    [Status]=@Status,
                                    [UpdatedAt]=Getdate() 
                            From [DealingRequest] WHERE ProcessRunID = {0} AND 
                                RequestCode = {1} and 
                                [Status] = {2}",
                            DSInstanceControl.DSProcessRunID,
                            (int)DSEnumDealingRequestCode.DwProccess,
                            (int)DSEnumDealingRequestCodeStatus.Proccessing);
                    }
                    else
                    {
                        // Same ReturnCode rule and [DealingRequest] filter as the error batch,
                        // without writing [Return].
                        xKey = string.Format(@" -- DSSocket.Update Success
                              UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET ReturnCode = CASE WHEN 
                                    COALESCE(ReturnCode,0) > -1 
                                    THEN 2 
                                    else COALESCE(ReturnCode,2)  
                                    end ,
                                    RefreshRunID = @FullRefreshRun_ID
                                From [DealingProtocol]  WHERE [RequestCommand] like @RequestCommand  and PID = @Executor_PID;

                               Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                        SET ReturnCode = CASE WHEN COALESCE(ReturnCode,0) > -1 
                                                            THEN 2 
                                                            else 
                                                            COALESCE(ReturnCode,2)  
                                                            end ,
                                        Executor_PID = @Executor_PID,
                                        [ReturnCommand]=NULL,
                                        [Status]=@Status,
                                        [UpdatedAt]=Getdate() 
                                  From [DealingRequest]  WHERE ProcessRunID = {0} AND 
                                    RequestCode = {1} and 
                                    [Status] = {2};",
                            DSInstanceControl.DSProcessRunID,
                            (int)DSEnumDealingRequestCode.DwProccess,
                            (int)DSEnumDealingRequestCodeStatus.Proccessing);
                    }
                    // Runs with sqlParameters, which supplies @Status, @Executor_PID,
                    // @RequestCommand, @FullRefreshRun_ID and @Return. Here @Return carries the
                    // DSQuotMarks form of the error.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(xKey, 
                                                                 DSConstantArea.DefaultCommandTimeout, 
                                                                 true, 
                                                                 true, 
                                                                 sqlParameters.ToArray());

                }
                else
                {
                    // The CASE keeps [Step] from moving backwards. With a stored 5, a call with 3
                    // leaves 5 and a call with 6 writes 6. {3} is the SET fragment, which starts
                    // with a comma, and {4} is the WHERE fragment built above.
                    xKey = string.Format(@" -- DSSocket.Update ObjectStats Step({0}) 
                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                SET [Step] = CASE WHEN COALESCE([Step],0) > {1}
                                                THEN COALESCE([Step],0) 
                                                else 
                                                {2}
                                                end {3},[UpdatedAt] = Getdate() 
                                From [zLog_ObjectStats]  Where {4}; ", Step, Step, Step, sWhxUpd, sWhereUpd);
                    // At finalization, the run's [DealingRequest] rows owned by this executor or
                    // not yet claimed are closed too. ReturnCode becomes 1 only where it is still
                    // null.
                    if (Step == (int)DSEnumObjectsSteps.Finalization)
                    {
                        xKey += string.Format(@" -- DSSocket.Update Step(10) 
                            Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                    SET [ReturnCode] = COALESCE([ReturnCode],1),[Executor_PID]=@Executor_PID,[ReturnCommand]=NULL,[Status]=@Status,[UpdatedAt]=Getdate()
                                From [DealingRequest] WHERE ProcessRunID = {0} and ([Executor_PID]=@Executor_PID or [Executor_PID] is null);",
                              DSInstanceControl.DSProcessRunID);
                    }
                    // An error text also marks matching [DealingProtocol] rows with the Error
                    // code. The rows are found through the same LIKE pattern on the run id and
                    // belong to this PID or to no PID.
                    if (!string.IsNullOrEmpty(ReturnError))
                    {
                        xKey += string.Format(@" -- DSSocket.Update With Failure 
                            Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                    SET ReturnCode = {0} , [Return] = @Return 
                                From [DealingProtocol]
                                WHERE [RequestCommand] like @RequestCommand and ([PID]=@Executor_PID or [PID] is null);",
                            (int)DSEnumDealingRequestCodeStatus.Error);
                    }
                    // The object-row update and any appended request or protocol updates go to the
                    // database as one batch.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(xKey, 
                                                                 DSConstantArea.DefaultCommandTimeout, 
                                                                 true, 
                                                                 true, 
                                                                 sqlParameters.ToArray());
                }
                // Runs only when the monitor is active. This statement keeps [Step] forward-only
                // with the same CASE as the previous update. It reuses the same SET and WHERE
                // fragments. A snapshot is pushed only if at least one row matched.
                if (DSConstantArea.webSocketActive && MainConnector.MetaDataSystem.ExecuteScalar(
                    string.Format(@" -- DSSocket.Update Step({0}) Count() 
                                UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK) 
                                        Set [Step] = CASE WHEN COALESCE([Step],0) > {1} THEN COALESCE([Step],0) else {1} end {2},[UpdatedAt] = Getdate()
                                    From [zLog_ObjectStats]  
                                WHERE {3}; SELECT @@ROWCOUNT;",
                    Step, Step, sWhxUpd, sWhereUpd), sqlParameters.ConvertAll(p => (SqlParameter)((ICloneable)p).Clone()).ToArray()) > 0)
                {
                    
                    // Replaces the shared snapshot, built from the same WHERE fragment as the
                    // update just made, and hands it to Default.SendToWebsocket.
                    dSJobProgressNews = new DSJobProgressNews(sWhereUpd,MainConnector.MetaDataSystem.ConnectionStrings);
                    Default.SendToWebsocket(dSJobProgressNews);
                }
                // Finalization closes the websocket connection for ipConn. Every other step checks
                // for user cancellation, which can cancel the run token and, without a UI, end the
                // process.
                if (Step == (int)DSEnumObjectsSteps.Finalization)
                    DSWebSocket.GetInstance(ipConn).CloseConnection();
                else
                    CheckSocketProcessEnd(Entity_Key,
                                          Instance,
                                          iInstance);
            }
            catch
            {
                // Every failure in Update ends here. Nothing is rethrown or logged, the client
                // websocket of the ipConn instance is disposed, and a failure of that disposal is
                // ignored as well.
                try
                {
                    DSWebSocket.GetInstance(ipConn).clientWebSocket.Dispose();
                }
                catch { }
            }
        }
        /// <summary>
        /// Builds one batch that, for each step of RefreshControl.DicRefreshSteps, resets an
        /// existing [zLog_ObjectStats] row of this run, entity, object and type, or inserts a new
        /// one. Frozen statements are skipped, and a failure is logged rather than thrown.
        /// </summary>
        public static void InitializeObjectControl(string RunIDInstance,
                                                   long Instance = 0)
        {
            try
            {
                // The script starts by declaring its local variables. The entity key is written in
                // as a literal, the others come from the x-suffixed parameters, and @Job_Keyx is
                // supplied separately when the batch runs.
                string SQLf = @"
                DECLARE @Job_Key INT = @Job_Keyx,
                        @Entity_Key INT = " + Default.vEntity_Key + @",
                        @RunID NVARCHAR(50) = @RunIDx,
                        @EntityID NVARCHAR(200) = @EntityIDx,
                        @ProcessRunID BIGINT = @ProcessRunIDx;";
                List<SqlParameter> sqlParameters = new List<SqlParameter> {
                            new SqlParameter("@RunIDx", SqlDbType.NVarChar,200){Value = RunIDInstance},
                            new SqlParameter("@EntityIDx", SqlDbType.NVarChar,200){Value =  DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID)},
                            new SqlParameter("@ProcessRunIDx", SqlDbType.BigInt){Value = Instance} };
                // Counts only the steps that get SQL, giving them a 1-based [index]. If steps A
                // (frozen), B and C are read in that order, B gets 1 and C gets 2.
                int iform = 0;
                foreach (var Steps in RefreshControl.DicRefreshSteps)
                {
                    // A step without a resolved device (key ≤ 0) gets its device from
                    // RefreshControl.SetDeviceStep before its row is written.
                    if (Steps.Value.DeviceKey <= 0)
                    {
                        DSRefeshsteps DSRefeshsteps = new DSRefeshsteps();

                        if (string.IsNullOrEmpty(Steps.Value.Device) || Steps.Value.DeviceKey <= 0)
                        {
                            // SetDeviceStep takes the variable by ref and may swap in another
                            // instance. Copying Device and DeviceKey back onto Steps.Value keeps
                            // the dictionary entry current either way, so later Update calls see
                            // the device.
                            DSRefeshsteps = Steps.Value;
                            RefreshControl.SetDeviceStep(ref DSRefeshsteps);
                            Steps.Value.Device = DSRefeshsteps.Device;
                            Steps.Value.DeviceKey = DSRefeshsteps.DeviceKey;
                        }
                    }
                    // This parse is outside the inner try. A non-numeric ObjectID abandons the
                    // whole batch, and the error is logged by the outer catch.
                    int i_ObjectID = int.Parse(Steps.Value.ObjectID.ToString());
                    try
                    {
                        // Statements with Work_Ctrl_isFreeze == 1 get no row and no reset. A
                        // statement key missing from dicStatement throws into the inner catch and
                        // skips only that step.
                        if (Steps.Value.ObjectType == 1 && Default.dicStatement[i_ObjectID].Work_Ctrl_isFreeze == 1)
                            continue;
                        iform++;
                        // Each step's name and device parameters carry the step key and a trailing
                        // underscore; key 3 yields @ObjectName3_ and @DeviceID3_.
                        sqlParameters.Add(new SqlParameter(string.Format("@ObjectName{0}_", Steps.Key), SqlDbType.VarChar, 200) { Value = DSToolkitBase.DSQuotMarks(Steps.Value.ObjectName) });
                        sqlParameters.Add(new SqlParameter(string.Format("@DeviceID{0}_", Steps.Key), SqlDbType.VarChar, 200) { Value = DSToolkitBase.DSQuotMarks(Steps.Value.Device) });
                        // Per-step upsert. An existing row has its name and device refreshed and
                        // its Step, Status and every phase timestamp set to NULL, so a rerun
                        // starts clean. A new row is inserted with Step NULL and [index] set to
                        // iform. Object id, type and device key are written in as literals.
                        SQLf += string.Format(@"

                        ----------------------------------------     
                        ---------   @ObjectName{0}_  
                        ----------------------------------------
                        --UPDATE
                        ----------------------------------------
                        IF EXISTS(
                            SELECT 1
                            FROM[zLog_ObjectStats]
                            WHERE RefreshRunID = @RunID
                              AND Entity_Key = @Entity_Key
                              AND ObjectID = {1}
                              AND ObjectType = {2}
                        )
                        BEGIN
                            UPDATE[zLog_ObjectStats]
                            SET ObjectName = @ObjectName{3}_,
                                Step = NULL,
                                Status = NULL,
                                EntityID = @EntityID,
                                DeviceID = @DeviceID{4}_,
                                AgentDevice_Key = {5},
                                UpdatedAt = GETDATE(),
                                DTBegin = NULL,
                                DTSPrepare = NULL,
                                DTSLoad = NULL,
                                DTSAdequacy = NULL,
                                DTSTransformation = NULL,
                                DTSProcessed = NULL,
                                DTEnd = NULL
                            WHERE RefreshRunID = @RunID
                              AND Entity_Key = @Entity_Key
                              AND ObjectID = {6}
                              AND ObjectType = {7};
                        END
                        ELSE
                        BEGIN
                        ----------------------------------------
                        -- Insere
                        ----------------------------------------
                            INSERT INTO[zLog_ObjectStats]
                               ([ObjectName],
                                [Step],
                                [index],
                                [ObjectID],
                                [ObjectType],
                                [RefreshRunID],
                                [ProcessRunID],
                                [EntityID],
                                [Entity_Key],
                                [DeviceID],
                                [AgentDevice_Key],
                                [CreatedAt]
                                )
                                VALUES(
                                    @ObjectName{8}_,
                                    NULL,
                                    {9},
                                    {10},
                                    {11},
                                    @RunID,
                                    @ProcessRunID,
                                    @EntityID,
                                    @Entity_Key,
                                    @DeviceID{12}_,
                                    {13},
                                    GETDATE()
                                    );
                        END;",
                                              Steps.Key,
                                              Steps.Value.ObjectID,
                                              Steps.Value.ObjectType,
                                              Steps.Key,
                                              Steps.Key,
                                              Steps.Value.DeviceKey,
                                              Steps.Value.ObjectID,
                                              Steps.Value.ObjectType,
                                              Steps.Key,
                                              iform,
                                              Steps.Value.ObjectID,
                                              Steps.Value.ObjectType,
                                              Steps.Key,
                                              Steps.Value.DeviceKey);
                    }
                    catch { ; }

                }
                // The script and the per-step parameters go through
                // MetadataSystemBase.DecodeSqlCommand, and a line break constant is appended; only
                // @Job_Keyx is bound when the batch runs.
                string lSql = MetadataSystemBase.DecodeSqlCommand(SQLf, sqlParameters.ToArray()) + DSConstantArea.gAppCstLineSkip;
                // The job key declared at the top of the script is bound as 0.
                SqlParameter[] SQLParms = {
                        new SqlParameter("@Job_Keyx", SqlDbType.Int){Value = 0}
                };
                MainConnector.MetaDataSystem.ExecuteNonQuery(lSql, DSConstantArea.DefaultCommandTimeout, true, true, SQLParms);
            }
            catch (Exception Exception)
            {
                // Errors are logged with the same tag that MergeObjectControl uses, and the caller
                // continues without knowing the rows may be missing.
                Default.DSUtilLog("[ERRO Socket: 0001] - " + Exception.Message,
                                  Default.GetExceptionInformation(Exception).ToString(),
                                  Default.gAppCnstETLProdNam,
                                  1,
                                  true,
                                  DSLog.bDebug_on);
            }
        }
        /// <summary>
        /// Closes the run's object rows. Every row of the trimmed run id whose Step is below 10, or
        /// null through COALESCE, is set to the finalization step. There is no try block, so
        /// database errors reach the caller.
        /// </summary>
        public static void CloseObjectControl(string RunIDInstance,
                                              long Instance = 0)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = RunIDInstance.Trim()},
                         new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID }
            };

            // COALESCE treats rows that never started (Step NULL) as 0, so they are closed as
            // well.
            MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(
                 @"  -- CloseObjectControl()
                    UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK) SET [Step] = {0}
                        From [zLog_ObjectStats]  
                            Where COALESCE([Step], 0) < 10 and trim([RefreshRunID]) = @RefreshRunID", (int)DSEnumObjectsSteps.Finalization),
                            DSConstantArea.DefaultCommandTimeout, true, true, SQLParms);
        }
        public static void InsertObjectDataSouce(string RunIDInstance,
                                                 int Step,
                                                 int ReturnStatus,
                                                 string ObjectID,
                                                 string ObjectType,
                                                 string ObjectName,
                                                 long Instance = 0,
                                                 int AgentkeyU = -1
                                                 )
        {
        }
        /// <summary>
        /// Upserts a single object row with MERGE, matching on the trimmed run id, entity, object
        /// id and type. Failures are logged, not thrown.
        /// </summary>
        public static void MergeObjectControl(string RunIDInstance,
                                              int Step,
                                              int ReturnStatus,
                                              string ObjectID,
                                              string ObjectType,
                                              string ObjectName,
                                              long Instance = 0,
                                              int AgentkeyU = -1
                                              )
        {
            try
            {
                // The writing device's name fills DeviceID in both branches. Its key is used only
                // when a new row is inserted.
                string _Agent = MainConnector.DataWarehouse.WritingDeviceName;
                int iAgentKey = MainConnector.DataWarehouse.WritingDevicePK;
                string sSql = "";

                // Order matters here: ObjectType is tested against the original ObjectID before
                // ObjectID is replaced, so an empty ObjectID turns both into "-1". If the two
                // lines were swapped, ObjectType would never fall back.
                ObjectType = string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectType;
                ObjectID = string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectID;
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RunID", SqlDbType.NVarChar,200){Value =RunIDInstance},
                         new SqlParameter("@EntityID", SqlDbType.NVarChar,200){Value = DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID)},
                         new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = Instance },
                         new SqlParameter("@DeviceID", SqlDbType.VarChar,200){Value = _Agent },
                    new SqlParameter("@ObjectName", SqlDbType.VarChar,200){Value = ObjectName }
                };
                // A matched row takes Step and AgentDevice_Key from the arguments (AgentkeyU can
                // be the default -1), and its Status is left alone. A new row gets the writing
                // device key, [index] 99999 and Status 1. ObjectID and ObjectType are written in
                // as literals, so they must be numeric text.
                sSql += string.Format(@"
                            MERGE INTO [zLog_ObjectStats] AS target
                            USING (SELECT 
                                       {0} AS ObjectID,{1} AS ObjectType,@RunID AS RefreshRunID,{2} AS Entity_Key) AS source
                            ON TRIM(target.[RefreshRunID]) = TRIM(source.RefreshRunID) AND target.[Entity_Key] = source.Entity_Key AND target.[ObjectID] = source.ObjectID AND target.[ObjectType] = source.ObjectType
                            WHEN MATCHED THEN
                               UPDATE SET 
                                   [ObjectName] = @ObjectName,[Step] = {3},[EntityID] = @EntityID,[DeviceID] = @DeviceID,[AgentDevice_Key] = {4},[UpdatedAt] = GETDATE()
                            WHEN NOT MATCHED THEN
                               INSERT ([ObjectName], [Step],[index], [ObjectID], [ObjectType], [RefreshRunID], [ProcessRunID], [EntityID], [Entity_Key], [DeviceID], [AgentDevice_Key], [CreatedAt],Status)
                               VALUES (@ObjectName, {5}, 99999 , {6}, {7}, @RunID, @ProcessRunID, @EntityID, {8}, @DeviceID, {9}, GETDATE(),1);",
                ObjectID,
                                ObjectType,
                                Default.vEntity_Key,
                                Step,
                                AgentkeyU,
                                Step,
                                ObjectID,
                                ObjectType,
                                Default.vEntity_Key,
                                iAgentKey);

                MainConnector.MetaDataSystem.ExecuteNonQuery(sSql, DSConstantArea.DefaultCommandTimeout, true, true, SQLParms);
            }
            catch (Exception Exception)
            {
                // Same tag as in InitializeObjectControl, so a log line does not show which of the
                // two failed.
                Default.DSUtilLog("[ERRO Socket: 0001] - " + Exception.Message,
                                  Default.GetExceptionInformation(Exception).ToString(),
                                  Default.gAppCnstETLProdNam,
                                  1,
                                  true,
                                  DSLog.bDebug_on);
            }
        }
		/// <summary>
		/// Polls the run's cancellation flags. When they are set, the run token is cancelled, and
		/// without a UI the protocol rows are closed and the process exits. Every exception is
		/// swallowed.
		/// </summary>
		public static void CheckSocketProcessEnd(string Entity_Key,
                                                 string Instance,
                                                 long iInstance)
        {
            try
            {   
                // IsProcessCanceled is true when the request row of this run has End_All_PID or
                // End_This_PID set to 1.
                if (IsProcessCanceled(Instance, iInstance))
                {
                    Default.DSUtilLog("Operation Aborted By User (Socket)!", "_", Default.gAppCnstETLProdNam, 1,false, false, DSLog.bDebug_on);
                    // The token is cancelled before anything else, so even with a UI running, work
                    // that observes Default.cancelToken stops.
                    Default.cancelToken.Cancel();

                    // Only a process without a UI writes the abort into [DealingProtocol] and
                    // exits. With a UI, the token cancellation is the only effect.
                    if (!DSConstantArea.UIAtive)
                    {
                        // {10} sets ReturnCode to EndAccept. The WHERE clause matches this entity
                        // and a RequestCommand containing RunIDInstance_Old, not the Instance
                        // argument.
                        var SQLf = string.Format(@"
                        Declare @Entity_Key Int = {0}, @ProcessRunID BigInt = {1}, 
                                        @RequestCode Int = {2},@Executor_PID Int = {3},
                                        @RCodeError Int = {4}, @RCodeCompleted Int = {5},
                                        @RCodeWait Int = {6},@RCodeProcessing Int = {7},
                                        @SCodeCompleted Int = {8},@SCodeProcessing Int = {9};

                        Update [DealingProtocol]  WITH (ROWLOCK, UPDLOCK)
                                SET ReturnCode = {10} ,
                                    [Return] = @Return,
                                    [RefreshRunID] = @RefreshRunID 
                                From [DealingProtocol] Where [Entity_Key] = @Entity_Key and [RequestCommand] like @RequestCommand ;",
                        Default.vEntity_Key,
                        iInstance,
                        (int)DSEnumDealingRequestCode.DwProccess,
                        DSConstantArea.EnvrmProcessID,
                                        (int)DSEnumDealingRequestCodeStatus.Error, //RCodeError
                        (int)DSEnumDealingRequestCodeStatus.Nottobemade, //RCodeCompleted
                                        (int)DSEnumDealingRequestCodeStatus.Wait,  //RCodeWait
                        (int)DSEnumDealingRequestCodeStatus.Proccessing, //RCodeProcessing
                                        (int)DSEnumDealingRequestCodeStatus.Completed, //SCodeCompleted
                                        (int)DSEnumDealingRequestCodeStatus.Proccessing,  //SCodeProcessing
                                        (int)DSEnumDealingRequestCodeStatus.EndAccept
                        );
                        // In C#, a char plus a string gives a string, so an old run id " R1 "
                        // becomes "%R1%". Unlike the pattern in Update, it has no space after the
                        // leading %.
                        SqlParameter[] SQLParms = {
                                     new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old },
                                     new SqlParameter("@RequestCommand", SqlDbType.NVarChar){Value = '%' + DSInstanceControl.RunIDInstance_Old.Trim() + '%'},
                                     new SqlParameter("@Return", SqlDbType.NVarChar,200){Value = "Operation Aborted By User (Socket)!"}
                                    };
                        MainConnector.MetaDataSystem.ExecuteNonQuery(SQLf, 
                                                                     DSConstantArea.DefaultCommandTimeout,
                                                                     true,
                                                                     true,
                                                                     SQLParms);

                        // ETLExit runs only after the abort has been written.
                        Default.ETLExit();
                    }
                }
            }
            catch
            {
                // A failing probe or update is ignored, so the run keeps going as if no
                // cancellation had been requested.
                ;
            }
        }
        /// <summary>
        /// Clears a stale statement lock, then reports whether the statement is free. If
        /// LastRefreshBg is older than TimeOutLockedSeconds, all lock columns are set to null. The
        /// result is true only when LastRefreshBg and Lock_PID are both null. A row with Lock_PID
        /// set but LastRefreshBg null is not cleared and stays locked.
        /// </summary>
        public static bool IsUnlocked(int Statement_Key)
        {
            return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                Declare @RightNow DATETIME = GETDATE();
                                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)
                                    SET[LastRefreshBg] = null, RefreshRunID = null,
                                        ProcessRunID = null, AgentDevice_Key = null, Lock_PID = null
                                        WHERE [Statement_Key] = {0} and
                                            [LastRefreshBg] is not null AND
                                            DateAdd(ss, {1}, LastRefreshBg) < getdate();
                                SELECT 1
                                  FROM [Statement]
                                  where [Statement_Key] = {2} and
                                        ([LastRefreshBg] IS NULL and
                                        Lock_PID  IS NULL );",
                                        Statement_Key,
                                        DSConstantArea.TimeOutLockedSeconds,
                                        Statement_Key), null) == 1;
        }
        /// <summary>
        /// The argument is compared with zLog_ObjectStats_Key. The result is true when another row
        /// for the same entity, object and type, created between this row's creation and now, is in
        /// steps 1–9 with Status 1.
        /// </summary>
        public static bool IsObjectWork(int Statement_Key)
        {
            return MainConnector.MetaDataSystem.ExecuteScalar(
                string.Format(@"
                                SELECT top(1) 1
                                    FROM dbo.zLog_ObjectStats z1
                                    JOIN dbo.zLog_ObjectStats z2
                                        ON z1.Entity_Key = z2.Entity_Key
                                       AND z1.ObjectID = z2.ObjectID
                                       AND z1.ObjectType = z2.ObjectType
                                    WHERE z1.zLog_ObjectStats_Key = {0}
                                      AND z2.zLog_ObjectStats_Key<> {1}
                                      AND z2.Step BETWEEN 1 AND 9 AND z2.Status = 1
                                      AND z2.CreatedAt BETWEEN z1.CreatedAt AND Getdate();",
                                        Statement_Key,
                                        Statement_Key), null) == 1;
        }
        /// <summary>
        /// A fresh array on every call, so no parameter is shared between commands. A null Instance
        /// becomes "", and a null id or type becomes DBNull; "= NULL" is never true in SQL, so the
        /// probe then returns false.
        /// </summary>
        private static SqlParameter[] ObjectStatsParms(string Instance,
                                                       string ObjectID,
                                                       string ObjectType)
        {
            return new SqlParameter[] {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = Instance ?? ""},
                         new SqlParameter("@ObjectID", SqlDbType.NVarChar,200){Value = (object)ObjectID ?? DBNull.Value},
                         new SqlParameter("@ObjectType", SqlDbType.NVarChar,200){Value = (object)ObjectType ?? DBNull.Value}
            };
        }
        /// <summary>
        /// True when the row has not begun (DTBegin null, Status 0), or has sat in steps 1–8 with
        /// Status 1 for longer than TimeOutLockedSeconds since its last UpdatedAt. A null Instance
        /// throws on Trim.
        /// </summary>
        public static bool IsObjctFrozen(string Instance,
                                         long iInstance,
                                         string ObjectID,
                                         string ObjectType,
                                         int ObjectPK = 0)
        {
            // ObjectPK 0 selects by trimmed run id, object and type. Any other value selects the
            // row by its key.
            if(ObjectPK == 0)
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                    Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                        WHERE (TRIM([RefreshRunID]) = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType) AND 
                            ((DTBegin IS NULL AND Status = 0) OR 
                            (Status = 1 and Step BETWEEN 1 AND 8 AND 
                                DateAdd(ss, {0}, UpdatedAt) < getdate()));",
                                            DSConstantArea.TimeOutLockedSeconds), ObjectStatsParms(Instance.Trim(), ObjectID, ObjectType)) == 1;
            else
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                    Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                        WHERE (zLog_ObjectStats_Key = {0}) AND 
                            ((DTBegin IS NULL AND Status = 0) OR 
                            (Status = 1 and Step BETWEEN 1 AND 8 AND 
                                DateAdd(ss, {1}, UpdatedAt) < getdate()));", ObjectPK,
                                            DSConstantArea.TimeOutLockedSeconds), null) == 1;
        }
        /// <summary>
        /// The run id is compared as given, with neither side trimmed, so a run id stored with
        /// surrounding spaces is not found here, although the trimmed probes find it.
        /// </summary>
        public static bool IsObjctExist(string Instance,
                                        long iInstance,
                                        string ObjectID,
                                        string ObjectType,
                                        int ObjectPK = 0)
        {
            if (ObjectPK == 0)
                return MainConnector.MetaDataSystem.ExecuteScalar("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE [RefreshRunID] = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType", ObjectStatsParms(Instance, ObjectID, ObjectType)) == 1;
            else
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE zLog_ObjectStats_Key = {0}", ObjectPK), null) == 1;
        }
        /// <summary>
        /// True once DTBegin is set, which happens at the first Update call for the object because
        /// COALESCE keeps the first begin time. The row is found by exact run id, object and type.
        /// </summary>
        public static bool IsObjctStarted(string Instance,
                                          long iInstance,
                                          string ObjectID,
                                          string ObjectType,
                                          int ObjectPK = 0)
        {
            return MainConnector.MetaDataSystem.ExecuteScalar("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE [RefreshRunID] = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType AND DTBegin IS NOT NULL;", ObjectStatsParms(Instance, ObjectID, ObjectType)) == 1;
        }
        /// <summary>
        /// True when DTEnd is set (by Update steps 6–10) or when Step is the finalization step (for
        /// example after CloseObjectControl).
        /// </summary>
        public static bool IsObjctCompleted(string Instance,
                                            long iInstance,
                                            string ObjectID,
                                            string ObjectType,
                                            int ObjectPK = 0)
        {
            if(ObjectPK == 0)
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE trim([RefreshRunID]) = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType AND (DTEnd IS NOT NULL OR Step = {0});",
                    (int)DSEnumObjectsSteps.Finalization), ObjectStatsParms(Instance.Trim(), ObjectID, ObjectType)) == 1;
            else
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE zLog_ObjectStats_Key = {0} AND (DTEnd IS NOT NULL OR Step = {1});", ObjectPK, (int)DSEnumObjectsSteps.Finalization), null) == 1;
        }
        /// <summary>
        /// True when Status is EndWithError or Step is the finalization step, so every finalized
        /// row also reports true here.
        /// </summary>
        public static bool IsObjctfailed(string Instance,
                                         long iInstance,
                                         string ObjectID,
                                         string ObjectType,
                                         int ObjectPK = 0)
        {
            if(ObjectPK == 0)
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE trim([RefreshRunID]) = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType AND (Status = {0} OR Step = {1});",
                    (int)DSEnumObjectsStatus.EndWithError, (int)DSEnumObjectsSteps.Finalization), ObjectStatsParms(Instance.Trim(), ObjectID, ObjectType)) == 1;
            else
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE zLog_ObjectStats_Key = {0} AND (Status = {1} OR Step = {2});", ObjectPK, (int)DSEnumObjectsStatus.EndWithError, (int)DSEnumObjectsSteps.Finalization), null) == 1;
        }
        /// <summary>
        /// True when the run's request row has not been claimed yet (Executor_PID null).
        /// </summary>
        public static bool IsProcessWaiting(string _Instance,
                                            long iInstance)
        {
            string SQL =@"
                ----- Socket process IsProcessWaiting
                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID AND Executor_PID IS NULL;";
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar,200){Value = _Instance.Trim() }};
            return MainConnector.MetaDataSystem.ExecuteScalar(SQL, SQLParms) == 1;
        }
        /// <summary>
        /// Both flags are compared with 1. The SQL comment marks this probe as the database side of
        /// the cancellation check.
        /// </summary>
        public static bool IsProcessCanceled(string _Instance,
                                           long iInstance)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar,200){Value = _Instance.Trim() }};
            return MainConnector.MetaDataSystem.ExecuteScalar(
                string.Format(@"
                -- Default.cancelToken.IsCancellationRequested
                Select 1 FROM [DealingRequest] WITH (NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID AND (End_All_PID = 1 or End_This_PID = 1);"), SQLParms) == 1;
        }
        /// <summary>
        /// ReturnCode 0 or 1 counts as running. A null ReturnCode counts as neither running nor
        /// started.
        /// </summary>
        public static bool IsProcessRunning(string _Instance,
                                            long iInstance)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar){Value = _Instance.Trim() }};
            return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                ----- Socket process IsProcessRunning
                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID And ReturnCode BETWEEN 0 AND 1; "), SQLParms) == 1;
        }
        /// <summary>
        /// Any ReturnCode below 0 or above 1 counts as started, for example 2 as written by Update
        /// or a negative error code. Running and started never overlap.
        /// </summary>
        public static bool IsProcessStarted(string _Instance,
                                            long iInstance)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar){Value = _Instance.Trim() }};
            return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                ----- Socket process IsProcessStarted
                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID And (ReturnCode < 0 or ReturnCode > 1);"), SQLParms) == 1;
        }
        /// <summary>
        /// Waits for a remote request in two phases. First it waits until the request starts, is
        /// cancelled or exceeds DefaultWaitingTimeMinutes. Then, if status is still true, it waits
        /// while the request is running and checks the remote agent. Finally it records success or
        /// failure in the dealing tables and returns the final status.
        /// </summary>
        public static bool SocketProcessWaitatEnd(DateTime LocalTimeStart,
                                                  string token,
                                                  string _Instance,
                                                  long iInstance,
                                                  bool status)
        {
            // Waits two sleep intervals before the first probe, giving the remote side time to
            // pick up the request.
            System.Threading.Thread.Sleep(2 * DSConstantArea.DefaultTimeThreadSleep);
            // Phase one ends on cancellation or when the request starts (ReturnCode outside 0–1).
            while (!IsProcessCanceled(_Instance, iInstance))
            {
                if (IsProcessStarted(_Instance, iInstance)) break;
                System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                // Each round also runs the cancellation handler, which can exit the process when
                // no UI is running.
                CheckSocketProcessEnd(Default.vEntity_Key, _Instance, iInstance);
                // If the setting is 30, the message reads "Remote server with no return (30
                // minutes wait)." and status becomes false, which skips phase two.
                if (DateTime.Now.Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                {
                    status = false;
                    string sMsgSuport = $"Remote server with no return ({DSConstantArea.DefaultWaitingTimeMinutes} minutes wait).";

                    try
                    {
                        // Adds the current statement's name in front of the message when
                        // RefreshControl.ObjectId has a value that is present in dicStatement.
                        // Otherwise the message is kept as it was.
                        sMsgSuport = DSToolkitBase.DSQuotMarks(Default.dicStatement[RefreshControl.ObjectId.Value].vStatement_Name_Statement.Trim()) + ", " + sMsgSuport;

                    }
                    catch { ; }
                    RefreshControl.SetMessageResult(string.Format("[DS ERROR: DW404,{0}] {1}",
                            DSToolkitBase.LineNumber(774), sMsgSuport), true);
                    break;
                }
            }
            // A cancellation exit from phase one leaves status as the caller passed it in.
            if (status)
            {

                // Polls while ReturnCode is 0 or 1. Each round checks the agent, and a lost agent
                // sets status false and ends the wait.
                while (IsProcessRunning(_Instance, iInstance))
                {
                    if (IsProcessStarted(_Instance, iInstance)) break;
                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    CheckSocketProcessEnd(Default.vEntity_Key, _Instance, iInstance);
                    if (!SocketTalkProcessIsOn(_Instance, iInstance, LocalTimeStart))
                    {
                        RefreshControl.SetMessageResult("Socket Failed Service unavailable!", false);
                        status = false;
                        break;
                    }

                }

                try
                {
                    // Reads the newest DwProccess request with Error status for this work token.
                    // Its ReturnCommand holds the message to show.
                    string sSql = string.Format(@"SELECT top 1 [ReturnCommand]  FROM [DealingRequest] WHERE [WorkToken] = @token AND RequestCode = {0} And [Status] = {1} order by DealingRequest_Key desc;",
                                   (int)DSEnumDealingRequestCode.DwProccess, (int)DSEnumDealingRequestCodeStatus.Error);
                    SqlParameter[] SQLParms = {
                                        new SqlParameter("@token", SqlDbType.VarChar){Value = token}
                    };
                    string sMsgSuport = MainConnector.MetaDataSystem.ExecuteScalar_Obj(sSql, 0, SQLParms).ToString();
                    // An empty string means no message was recorded, so the current result text is
                    // kept.
                    if (sMsgSuport != "")
                        RefreshControl.SetMessageResult(sMsgSuport, false);
                }
                catch
                {
                    // If the lookup or its ToString throws, the result message is cleared.
                    RefreshControl.ClearResult();
                }
            }

            // The closing batch matches rows by the trimmed run id.
            SqlParameter[] SQLParm = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = _Instance.Trim()}
                    };
            // Declares the code variables used by the success or failure batch appended next.
            string SQLf = string.Format(@"
                            Declare @ProcessRunID BigInt = {0}, 
                                    @RequestCode Int = {1},@Executor_PID Int = {2},
                                    @RCodeError Int = {3}, @RCodeCompleted Int = {4},
                                    @RCodeWait Int = {5},@RCodeProcessing Int = {6},
                                    @SCodeCompleted Int = {7},@SCodeProcessing Int = {8};",
                        iInstance,
                        (int)DSEnumDealingRequestCode.DwProccess,
                        DSConstantArea.EnvrmProcessID,
                                        (int)DSEnumDealingRequestCodeStatus.Error, //RCodeError
                        (int)DSEnumDealingRequestCodeStatus.Nottobemade, //RCodeCompleted
                                        (int)DSEnumDealingRequestCodeStatus.Wait,  //RCodeWait
                        (int)DSEnumDealingRequestCodeStatus.Proccessing, //RCodeProcessing
                                        (int)DSEnumDealingRequestCodeStatus.Completed, //SCodeCompleted
                                        (int)DSEnumDealingRequestCodeStatus.Proccessing  //SCodeProcessing
                        );
            if (status)
            {
                // On success, ReturnCode values of Processing or Wait, and null through COALESCE,
                // become RCodeCompleted; any other code is kept. Request rows still in processing
                // status move to completed status.
                SQLf += @"
                             ----- Socket process Completed Success!
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                            SET ReturnCode = CASE COALESCE(ReturnCode,@RCodeCompleted)  
                                                                    WHEN  @RCodeProcessing  THEN @RCodeCompleted
                                                                    WHEN  @RCodeWait  THEN @RCodeCompleted
                                                                    Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                             End 
                                        From [DealingProtocol] 
                                            Where [RefreshRunID] = @RefreshRunID;
                                    Update [DealingRequest] WITH (ROWLOCK, UPDLOCK) 
                                            SET ReturnCode = CASE COALESCE(ReturnCode,@RCodeCompleted)  
                                                                    WHEN  @RCodeProcessing  THEN @RCodeCompleted
                                                                    WHEN  @RCodeWait  THEN @RCodeCompleted
                                                                    Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                             End, 
                                                Executor_PID = @Executor_PID,
                                                [ReturnCommand] = NULL,
                                                [Status] = @SCodeCompleted,
                                                [UpdatedAt] = Getdate()
                                        From [DealingRequest]  
                                            Where TRIM([RequestRunID]) = @RefreshRunID AND 
                                                    RequestCode = @RequestCode and 
                                                    [Status] = @SCodeProcessing;";

            }
            else
            {
                // On failure, ReturnCode is overwritten with the Error code on every protocol row
                // of the run, whatever it was before.
                SQLf += @"
                             ----- Socket process General failure!
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                            SET ReturnCode = @RCodeError 
                                        From [DealingProtocol] 
                                            Where [RefreshRunID] = @RefreshRunID;
                                     Update [DealingRequest] WITH (ROWLOCK, UPDLOCK) 
                                            SET ReturnCode = @RCodeError, 
                                                Executor_PID = @Executor_PID,
                                                [ReturnCommand] = NULL,
                                                [Status] = @SCodeCompleted,
                                                [UpdatedAt] = Getdate()
                                        From [DealingRequest]
                                            Where TRIM([RequestRunID]) = @RefreshRunID AND RequestCode = @RequestCode and [Status] = @SCodeProcessing;";

            }
            // Not wrapped in a try, so a database error here reaches the caller, and the watchdog
            // text is then not cleared.
            MainConnector.MetaDataSystem.ExecuteNonQuery(SQLf, DSConstantArea.DefaultCommandTimeout, true, true, SQLParm);
            DSInstanceControl.CTL_UI_WDogNotify = "";
            return status;

        }
        /// <summary>
        /// An agent is online when its LastRun is under 10 seconds old. A null LastRun is taken as
        /// GETDATE() - 1, one day earlier in T-SQL datetime arithmetic, so it counts as offline.
        /// </summary>
        public static bool PingAgent(int agKey)
        {
            return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                Select CASE WHEN (DATEDIFF(ss, COALESCE(LastRun, GETDATE() -1), GETDATE()) < 10) 
                                       THEN 1  
                                       ELSE 0  
                                       END  as IsOnline  
                                            FROM [AgentDevice] 
                                                    Where AgentDevice_Key = {0};",
                                                    agKey), null) == 1;
        }
        /// <summary>
        /// Pings up to 6 times and stops at the first success. Exceptions count as offline, and
        /// each failed attempt, including the last, sleeps three intervals, so a dead agent costs
        /// 18 × DefaultTimeThreadSleep (9 s at 500 ms).
        /// </summary>
        public static bool RPingAgent(int agKey)
        {
            bool status = false;
            for (int i = 0; i < 6; i++)
            {
                try
                {
                    status = (PingAgent(agKey));
                }
                catch
                {
                    status = false;
                }
                if (status)
                {
                    break;
                }
                else
                {
                    try
                    {
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep * 3);
                    }
                    catch
                    {
                        ;
                    }
                }
            }
            return status;
        }
        /// <summary>
        /// Returns false only when the agent behind a running remote request fails to answer a
        /// "talk" request. Before AgentRemoteTimeout minutes have passed since LocalTimeStart, and
        /// in every case it cannot decide, it returns true.
        /// </summary>
        public static bool SocketTalkProcessIsOn(string Instance,
                                                long iInstance,
                                                DateTime LocalTimeStart)
        {
            int iAdm = 0;
            string sprotocol = "";
            bool bCstatus = true;
            DateTime ldCalcV = DateTime.Now;
            // No check runs until AgentRemoteTimeout minutes have passed since the wait began.
            if (ldCalcV.Subtract(LocalTimeStart).TotalMinutes
                > DSConstantArea.AgentRemoteTimeout)
            {
                if (iAdm > 0 && Default.IsDeviceHere(iAdm, true))
                    return bCstatus;
                if (IsProcessRunning(Instance, iInstance))
                {
                    // Takes the newest Wait or Processing protocol row of this process run and
                    // returns it as the text "agent|pid|key", or '' when there is none.
                    string sExecutor = MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format(@"
                            Declare @Return varchar(50) = '';
                            SELECT top 1  @Return = CONCAT([AgentDevice_Key], '|', [PID] , '|', DealingProtocol_Key)  FROM [DealingProtocol]
                              where [ProcessRunID] = {0} and 
                                (Status = {1} or Status = {2})
                              Order by 1 Desc
                            Select @Return;", iInstance, (int)DSEnumDealingRequestCodeStatus.Wait, (int)DSEnumDealingRequestCodeStatus.Proccessing), true);
                    // No active protocol row means there is no agent to check, so the request is
                    // treated as alive.
                    if (string.IsNullOrEmpty(sExecutor)) return bCstatus;
                    string[] Devices = sExecutor.Split('|');
                    try
                    {
                        // "7|4312|905" gives agent 7 and protocol text "4312". Devices[2] is read
                        // only to require a third part, and any parse or index error is treated as
                        // alive.
                        iAdm = int.Parse(Devices[0]);
                        _ = Devices[2];
                        sprotocol = Devices[1];
                    }
                    catch { return bCstatus; }

                    // An executor on this machine is not checked remotely.
                    if (Default.IsDeviceHere(iAdm, true))
                        return bCstatus;
                    long IDDP = -1;
                    // Creates a "talk" request for the executor's agent. The pattern "% pid%"
                    // makes AddProtocol delete earlier matching protocol rows first, and the
                    // command line passes the entity id and the protocol text after -tk.
                    IDDP = AddProtocol(1, (int)DSEnumDealingRequestCode.desktoplnvoke, 0, 0, 0, iAdm,
                        DSUtil.DSAgentFullName(iAdm),
                        "talk" + sprotocol,
                        "% " + sprotocol + "%",
                        "-e " + Default.vEntity_EntityID +
                        " -tk " + sprotocol);
                    // A positive key means the protocol row was inserted. Otherwise there is
                    // nothing to wait for, and the result stays true.
                    if (IDDP > 0)
                    {
                        // Waits while the talk request's ReturnCode is 0 or 1. The loop has no
                        // time limit of its own; it ends when the code leaves that range or no
                        // such row exists.
                        while (MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE [DealingProtocol_Key] = {0} And ReturnCode BETWEEN 0 AND 1;", IDDP), null) == 1)
                        {
                            System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                        }
                        // A negative ReturnCode means the agent did not answer. The error is
                        // reported, the run is closed (which also cancels the token and exits),
                        // and false is returned.
                        if (MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE [DealingProtocol_Key] = {0} And ReturnCode < 0;", IDDP), null) == 1)
                        {
                            string sMsgSuportT = "Remote server with no return.";
                            RefreshControl.SetMessageResult(string.Format("[DS ERROR: 06001,{0}] {1}",
                                                    DSToolkitBase.LineNumber(952), sMsgSuportT), true);
                            SocketReturnAbsenceClosure(Instance, iInstance);
                            bCstatus = false;
                        }
                    }
                    return bCstatus;
                }
            }
            return bCstatus;
        }
        /// <summary>
        /// Marks every request row of the trimmed run id as failed with an abort message, then
        /// cancels the run token. If the update throws, the token is not cancelled, because the
        /// exception is swallowed first.
        /// </summary>
        public static void SocketProcessEnd(string Instance,
                                            long iInstance)
        {
            try
            {
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = Instance.Trim()}
                    };

                MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"
                                    Declare @ProcessRunID BigInt = {0}, 
                                        @RCodeError Int = {1}, 
                                        @RCodeProcessing Int = {2};

                                    ----- Socket Operation Aborted By User!
                                    Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)  
                                            SET [ReturnCode] = @RCodeError,
                                                [End_This_PID] = @RCodeProcessing, 
                                                [ReturnCommand] = 'Operation Aborted By User (Socket)!' 
                                         From [DealingRequest] WHERE TRIM([RequestRunID]) = @RefreshRunID;",
                                                iInstance,
                                                (int)DSEnumDealingRequestCodeStatus.Error,
                                                (int)DSEnumDealingRequestCodeStatus.Proccessing), DSConstantArea.DefaultCommandTimeout, true, true, SQLParms);
                // Reached only after the update succeeded.
                Default.cancelToken.Cancel();
            }
            catch
            {
                ;
            }
        }
		/// <summary>
		/// Closes the run after the remote socket stopped answering. It marks every request row of
		/// the trimmed run id as failed and sets End_This_PID to PID, or to Demandant_PID when PID
		/// is null. It then cancels the token and exits; a failed update skips both.
		/// </summary>
		public static void SocketReturnAbsenceClosure(string Instance,
                                                        long iInstance)
        {
            try
            {
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){ Value = Instance.Trim() }
                    };

                MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"
                                    Declare @ProcessRunID BigInt = {0}, 
                                        @RCodeError Int = {1};
                                    ----- Socket Operation closing absence of communication with remote socket!
                                    Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)  
                                            SET [ReturnCode] = @RCodeError,
                                                [End_This_PID] = COALESCE([PID],[Demandant_PID]) , 
                                                [ReturnCommand] = 'Operation closing absence of communication with remote socket!' 
                                         From [DealingRequest] WHERE TRIM([RequestRunID]) = @RefreshRunID;",
                                                iInstance,
                                                (int)DSEnumDealingRequestCodeStatus.Error), DSConstantArea.DefaultCommandTimeout, true, true, SQLParms);
                Default.cancelToken.Cancel();
                Default.ETLExit();
            }
            catch
            {
                ;
            }
        }
        #region metodos UI
        /// <summary>
        /// Records a row count for one stats row, pushes a snapshot for that row and checks for
        /// cancellation. Every error is ignored.
        /// </summary>
        public static void Updtline(int ObjectStats_Key,
                                    int RCount)
        {
            try
            {
                // [RecCount] only grows. With 500 stored, a call with 300 changes nothing and a
                // call with 800 writes 800; null is always replaced.
                MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(
                                                @" 
            -- Updtline ObjectStats [RecCount] = {0}
            UPDATE [zLog_ObjectStats]  WITH (ROWLOCK, UPDLOCK) SET [RecCount] = {1},[UpdatedAt] = Getdate() 
                    From [zLog_ObjectStats] 
                            WHERE [zLog_ObjectStats_Key] = {2} and ([RecCount] is null OR [RecCount] < {3});",
                                                RCount,RCount, ObjectStats_Key, RCount),
                                                DSConstantArea.DefaultCommandTimeout, true, true);
                // The snapshot is sent even when the update matched no row, because the count is
                // not checked.
                dSJobProgressNews = new DSJobProgressNews(string.Format("[zLog_ObjectStats_Key] = {0}", ObjectStats_Key),MainConnector.MetaDataSystem.ConnectionStrings);
                Default.SendToWebsocket(dSJobProgressNews);
                CheckSocketProcessEnd(Default.vEntity_Key,
                                      DSInstanceControl.RunIDInstance_Old,
                                      DSInstanceControl.DSProcessRunID);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Moves the object rows from the old run id to the new one, matching exactly with no
        /// trimming. It uses the short timeout, and errors are ignored.
        /// </summary>
        public static void ReplaceInstance(string Instance,
                                           string OInstance)
        {
            try
            {
                string SQLQuery = @"  -- Replace Instance ObjectStats @RefreshRunID, UpdatedAt
                            If Exists(select top(1) 1 from [zLog_ObjectStats] WITH (NOLOCK) WHERE [RefreshRunID] = @RefreshRunID_old)
                                    UPDATE [zLog_ObjectStats]  WITH (ROWLOCK, UPDLOCK)
                                            SET [RefreshRunID] = @RefreshRunID,[UpdatedAt] = Getdate() 
                                       from [zLog_ObjectStats] 
                                            WHERE [RefreshRunID] = @RefreshRunID_old;";
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = Instance},
                         new SqlParameter("@RefreshRunID_old", SqlDbType.NVarChar,200){Value = OInstance}
                    };
                MainConnector.MetaDataSystem.ExecuteNonQuery(SQLQuery, DSConstantArea.ShortCommandTimeout, true, true, SQLParms);
            }
            catch
            {
                ;
            }
        }
        /// <summary>
        /// Closes agent and dealing protocol rows. The AgentProtocol update selects by
        /// RefreshControl.AgentProtocolKey when it is positive, and otherwise by entity plus
        /// optional filters. The DealingProtocol update selects by
        /// RefreshControl.DealingProtocolKey when it is positive, and otherwise by entity, code and
        /// command pattern. ReturnCode selects how codes are rewritten.
        /// </summary>
        public static void ClearAgentProtocol(string RequestCommand,
                                              int ObjectCode = 0,
                                              int AgentDevice_Key = 0,
                                              int Jobkey = 0,
                                              int ReturnCode = 0,
                                              string Return = "")
        {
            string sSet = "";
            // -1 sets ReturnCode to -1 in both CASE branches and Status to Completed. 2 keeps an
            // existing -1, writes 2 otherwise, and sets Status 2. 0 keeps -1, writes 2 otherwise,
            // and sets Status Completed. Any other value, for example 3, replaces a positive code
            // with 3, keeps 0 or negative codes, fills null with 3 and sets Status 3.
            switch (ReturnCode)
            {
                case -1:
                    sSet = string.Format(@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) = {1}
                                    THEN {2} 
                                    ELSE {3} 
                                    END, [Status] =  {4}", 0, -1, -1, ReturnCode, (int)DSEnumDealingRequestCodeStatus.Completed);
                    break;
                case 2:
                    sSet = string.Format(@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) = {1}
                                    THEN {2} 
                                    ELSE {3} 
                                    END, [Status] =  {4}", 0, -1, -1, ReturnCode, ReturnCode);
                    break;
                case 0:
                    sSet = string.Format(@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) = {1}
                                    THEN {2} 
                                    ELSE {3} 
                                    END, [Status] =  {4}", 0, -1, -1, 2, (int)DSEnumDealingRequestCodeStatus.Completed);
                    break;
                default:
                    sSet = string.Format(@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) > {1} 
                                        THEN {2} 
                                        else COALESCE(ReturnCode,{3})  
                                        end, [Status] =  {4}", 0, 0, ReturnCode, ReturnCode, ReturnCode);
                    break;
            }

            // Rows already at End get " Enabled" appended to their Comment and are disabled unless
            // the request is Closeconnection. Other rows have their Comment replaced by a tag
            // built from the agent protocol key. Rows with request code 2 and no PID move to End.
            // Filters for the device, code and job are added only when the value is positive.
            string SQLf = string.Format(@"-- Clear Agent Protocol General Protocol Closing [ObjectCode] = {0}
                         UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                        SET [Comment] = CASE WHEN [Status] = {1} 
                                                        THEN [Comment] + ' Enabled' 
                                                    ELSE 
                                                        'R{2}|1|{3}' 
                                                    End,   
											[Enabled] = CASE WHEN [Status] = {4} AND [RequestCode]<> {5} 
                                                            THEN {6} ELSE [Enabled] 
                                                        End, 
											[Status] = CASE WHEN [PID] IS NULL AND [RequestCode] = 2 
                                                            THEN {7} ELSE [Status] 
                                                        End
                                From [AgentProtocol] WHERE 
                          {8}

                          UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                SET {9}
                                    {10},
                                    PID = COALESCE(PID,{11})
                                     From [DealingProtocol] WHERE  {12}",
                (int)ObjectCode,
                (int)DSEnumAgentProtocolCodeStatus.End,
                DSToolkitBase.LineNumber(1088),
                RefreshControl.AgentProtocolKey,
                (int)DSEnumAgentProtocolCodeStatus.End,
                (int)DSEnumDealingRequestCode.Closeconnection,
                (int)AgentEnumBoolean.False,
                (int)DSEnumDealingRequestCodeStatus.End,
                RefreshControl.AgentProtocolKey > 0 ?
                $@"
                            [AgentProtocol_Key] = {RefreshControl.AgentProtocolKey} And [Enabled] = {(int)AgentEnumBoolean.True} " :
                $@"
                            [Entity_Key] = {Default.vEntity_Key} And [Enabled] = {(int)AgentEnumBoolean.True}
                            {(AgentDevice_Key > 0 ? $@" and [AgentDevice_Key] = {AgentDevice_Key}" : "")}
                            {(ObjectCode > 0 ? $@" and [RequestCode] = {ObjectCode}" : "")}
                            {(Jobkey > 0 ? $@" and Job_Key = {Jobkey}" : "")}",
                sSet,
                string.IsNullOrEmpty(Return) ? "" : ",[Return] = @Return ",
                DSConstantArea.EnvrmProcessID,
                RefreshControl.DealingProtocolKey > 0 ?
                $@"
                                        DealingProtocol_Key = {RefreshControl.DealingProtocolKey}" :
                $@"
                                        [Entity_Key] = {Default.vEntity_Key}{(ObjectCode > 0 ? $@" and [RequestCode] = {ObjectCode}" : "")}{(string.IsNullOrEmpty(RequestCommand) ? "" : " and [RequestCommand] like @RequestCommand")};"
            );
            // @Return is referenced only when Return is non-empty, and @RequestCommand only when
            // RequestCommand is non-empty and no DealingProtocolKey is set.
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old},
                         new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID},
                         new SqlParameter("@RequestCommand", SqlDbType.NVarChar){Value = RequestCommand},
                         new SqlParameter("@Return", SqlDbType.NVarChar){Value = Return}
            };
            MainConnector.MetaDataSystem.ExecuteNonQuery(SQLf, DSConstantArea.DefaultCommandTimeout, true, true, SQLParms);
        }
        #endregion

        /// <summary>
        /// Replaces the matching [DealingProtocol] row with a new one and returns its identity.
        /// Earlier rows with the same entity, request code and a RequestCommand LIKE sFindParameter
        /// are deleted first, so an empty pattern removes only rows with an empty command. The
        /// Single behavior also queues an [AgentProtocol] row, and the Waiting behavior starts a DS
        /// instance afterwards.
        /// </summary>
        public static long AddProtocol(int iBehavior_Code,
                                       int Request_Code,
                                       int Status_Code,
                                       int iObjectType,
                                       int iObjectID,
                                       int iAKey,
                                       string sDevice,
                                       string sReturn = "",
                                       string sFindParameter = "",
                                       string sParameter = "")
        {
            long iDProtocol = -1;
            // Deletes in batches of SQLBlockSize1K until a pass removes nothing, which keeps each
            // delete statement small. SCOPE_IDENTITY then returns the key of the row inserted by
            // this batch.
            string SQLf = string.Format(@"
                           Declare @Entity_Key Int = {0}, @ProcessRunID BigInt = {1},  @Protocol_Key BigInt = 0, 
                               @Enabled  Int = {2},@PID Int = {3},@AgentDevice_Key int = {4}, @StatusCode int = {5},
                               @RequestCode Int = {6}, @SCodeWait Int = {11}, @RCodeProcessing Int = {12};

                            WHILE (1 = 1)
                            BEGIN
                                Delete TOP({7}) FROM [DealingProtocol] WITH (ROWLOCK) 
                                    Where [RequestCode] = @RequestCode and 
                                        [Entity_Key] = @Entity_Key and 
                                        [RequestCommand] like @FParameter;
                                IF @@ROWCOUNT = 0
                                    BREAK;
                            END
                                        
					            INSERT INTO [DealingProtocol]
						            ([Entity_Key], [EntityID], [User_Key], ObjectType ,ObjectID,DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values
						            (@Entity_Key,@EntityID,{8} ,{9},{10}, NULL, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand,@AgentDevice_Key, @DeviceName,@StatusCode,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);
                            SET @Protocol_Key = SCOPE_IDENTITY() 
                            SELECT @Protocol_Key;
                            ", Default.vEntity_Key,
                               DSInstanceControl.DSProcessRunID,
                               (int)DSEnumBoolean.True,
                               DSConstantArea.EnvrmProcessID,
                               iAKey,
                               Status_Code,
                               Request_Code,
                               RefreshControl.SQLBlockSize1K,
                               Default.vUser_Key,
                               iObjectType,
                               iObjectID,
                               (int)DSEnumDealingRequestCodeStatus.Wait,
                               (int)DSEnumDealingRequestCodeStatus.Proccessing);
            SqlParameter[] SQLParms = {
                         new SqlParameter("@EntityID", SqlDbType.NVarChar){Value = Default.vEntity_EntityID},
                         new SqlParameter("@DDeviceName", SqlDbType.NVarChar){Value = DSConstantArea.EnvrmFullNam},
                         new SqlParameter("@DeviceName", SqlDbType.NVarChar){Value = sDevice},
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old},
                         new SqlParameter("@Return", SqlDbType.NVarChar){Value = sReturn},
                         new SqlParameter("@FParameter", SqlDbType.NVarChar){Value = sFindParameter},
                         new SqlParameter("@RequestCommand", SqlDbType.NVarChar){Value = sParameter}
            };
            // Appended after SELECT @Protocol_Key, so the scalar read below is still the protocol
            // key. The agent row is inserted only if no waiting row exists for the same code,
            // device and pattern.
            if (iBehavior_Code == (int)DSEnumDealingRequestAiBehavior.Single)
                SQLf += string.Format(@"
                            IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and 
                                                   [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @FParameter and Status = @SCodeWait) 
            	            INSERT INTO [AgentProtocol]
            		               ([Entity_Key],[EntityID],Job_Key,[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],[AgentDevice_Key],[Status],[Enabled],[ReturnCode],RefreshRunID,ProcessRunID) values
            		               (@Entity_Key,@EntityID,0,Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,@AgentDevice_Key,@SCodeWait,@Enabled,@RCodeProcessing,@RefreshRunID,@ProcessRunID) "
                               );

            // ExecuteScalar returns the first column of the first row, which is the new protocol
            // key.
            iDProtocol = Convert.ToInt64(MainConnector.MetaDataSystem.ExecuteScalar(SQLf, SQLParms));
            if (iBehavior_Code == (int)DSEnumDealingRequestAiBehavior.Waiting)
            {
                // For the Waiting behavior, a new DS instance is started with the same command
                // text that was stored in the protocol row.
                Default.StartDsInstance(sParameter);
            }
            return iDProtocol;
        }
        /// <summary>
        /// True only when a process with this id exists and has the same name as the current
        /// process. A matching id under another name gives false.
        /// </summary>
        public static bool IsRunProcess(int ProcessID)
        {
            //Get all processes running on the local computer.
            Process[] localByName = Process.GetProcesses();
            string currProcessName = Process.GetCurrentProcess().ProcessName.ToString();

            for (int i = 0; i < localByName.Length; i++)
            {
                if (localByName[i].ProcessName == currProcessName && localByName[i].Id == ProcessID) { return true; }
            }
            return false;
        }
    }
}
