/*
 * Tracks the progress of a run's objects in zLog_ObjectStats and drives the DealingRequest,
 * DealingProtocol and AgentProtocol rows through which one process asks another device or instance
 * to run work. Update records each step of an object, and when no row of the run is still open it
 * closes the matching requests and protocols instead. InitializeObjectControl seeds the rows,
 * CloseObjectControl and MergeObjectControl close or upsert them, and the Is* probes read them
 * back. StartProtocol and AddProtocol write protocol rows and launch the remote or local instance,
 * after which the *WaitatEnd loops poll until the work starts, ends, times out or is cancelled.
 * Shared state lives in DSInstanceControl (current ProcessRunID and RunID), RefreshControl and the
 * static dSJobProgressNews snapshot pushed to the websocket monitor; a second set of overloads
 * further down keys the same tables by trimmed RefreshRunID or RequestRunID text instead of
 * ProcessRunID.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading;
using Microsoft.Data.SqlClient;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Sockets;
using ds.tools.lib;
using System.Web.Script.Serialization;
using System.Text;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// All members are static, so every caller and thread shares ipConn, dSJobProgressNews and
    /// LastFrozenInconclusive; apart from these fields the methods keep no state of their own and
    /// read everything else from DSInstanceControl, RefreshControl, Default and DSConstantArea.
    /// </summary>
    public static class DSSocket
    {
        //Socket
        public static string ipConn = ReadWebsocketIp();
        /// <summary>
        /// Last progress snapshot built by Update or Updtline; each new snapshot replaces this
        /// field before it is sent with Default.SendToWebsocket, so concurrent callers overwrite
        /// each other's value.
        /// </summary>
        public static DSJobProgressNews dSJobProgressNews;
        // IP do servidor websocket, lido do App.config: <appSettings> <add key="WebsocketIp" value="localhost" /> </appSettings>
        private static string LastFrozenInconclusive = string.Empty;
        /// <summary>
        /// Runs once, from the static initializer of ipConn. A missing WebsocketIp key yields null
        /// from AppSettings, which ?? turns into an empty string; any exception while reading the
        /// configuration also yields an empty string, so this read never makes type initialization
        /// of DSSocket fail.
        /// </summary>
        private static string ReadWebsocketIp()
        {
            try
            {
                return ConfigurationManager.AppSettings["WebsocketIp"] ?? string.Empty;
            }
            catch { return string.Empty; }
        }
        /// <summary>
        /// Loopback address used by StartProtocol when the target agent is this same device, so
        /// SendMessageToDSWS talks to the agent service running locally.
        /// </summary>
        public static string IP_LOCAL = "127.0.0.1";
        /// <summary>
        /// Records that object ObjectID of type ObjectType reached Step (1 to 10) with ReturnStatus
        /// in zLog_ObjectStats for the current DSInstanceControl.DSProcessRunID; an empty ObjectID
        /// means the whole run. Steps 2 to 5 stamp one phase timestamp each, 6 to 9 close the
        /// object, and 10 finalizes the run on this device, releases statement access and closes
        /// the websocket. Exceptions inside the try are swallowed, and the finally block always
        /// writes a trace line.
        /// </summary>
        public static void Update(int Step, int ReturnStatus, string ObjectID, string ObjectType, string ObjectName, int NInstance = 0, int Agentkey = -1, string ReturnError = "")
        {
            // ##### !!!!! Mudanças neste método afetam diretamente o controle de Refresh e Preview !!!!! ####
            // Entities Object
            string Entity_Key = Default.vEntity_Key;
            // Run identifiers are read once at entry for the parameters, while the SQL text below
            // reads DSInstanceControl.DSProcessRunID again each time a fragment is interpolated.
            string Instance = DSInstanceControl.RunIDInstance_Old;
            long iInstance = DSInstanceControl.DSProcessRunID;
            // Log time update In Instance
            DateTime LocalTimeStart = DateTime.Now;
            // Log Database
            string SqlUpdate = "";
            // c, c1, c2 and c3 are SQL fragments: c is an optional RefreshCriteria assignment, c1
            // the SET list (it always starts with a comma), c2 first the open-row probe and then
            // the request/protocol closing batch, and c3 the ObjectStats update batch.
            string c = "";
            string c1 = "";
            // Gerais
            string c2 = "";
            string c3 = "";
            // The SET of [Step] that the notify UPDATE and its trace share with the ObjectStats
            // update: from step 2 on, the CASE keeps the larger of the stored and the new value.
            string setStep = Step < 2 ? $@"Set [Step] = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"{Step}")}" : $@"Set [Step] = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"CASE WHEN ISNULL([Step],{0}) > {Step} THEN ISNULL([Step],{0}) else {Step} end")}";
            // Shared parameters for every statement below. An empty Entity_Key or ObjectID becomes
            // -1; ObjectType and ObjectName are keyed off ObjectID too, so with no ObjectID the
            // type is -1 and the name empty even if given. This list is built before the try, so a
            // non-numeric Entity_Key, ObjectID or ObjectType, or a null Instance, throws straight
            // to the caller. @RequestCommand wraps the trimmed RunID as a LIKE pattern, e.g. RunID
            // ABC gives '% ABC%'.
            List<SqlParameter> parametersx = new List<SqlParameter>
            {
                new SqlParameter("@Entity_Key", SqlDbType.Int){Value = string.IsNullOrEmpty(Entity_Key) ? -1 : int.Parse(Entity_Key) },
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200){Value = Instance.Trim() },
                new SqlParameter("@FullRefreshRun_ID", SqlDbType.NVarChar, 200){Value = Instance },
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = iInstance },
                new SqlParameter("@ObjectID", SqlDbType.Int){Value = string.IsNullOrEmpty(ObjectID) ? -1 : int.Parse(ObjectID) },
                new SqlParameter("@ObjectType", SqlDbType.Int){Value = string.IsNullOrEmpty(ObjectID) ? -1 : int.Parse(ObjectType) },
                new SqlParameter("@ObjectName", SqlDbType.VarChar, 200){Value = string.IsNullOrEmpty(ObjectID) ? "" : ObjectName },
                new SqlParameter("@Step", SqlDbType.Int){Value = Step },
                new SqlParameter("@Status", SqlDbType.Int){Value = ReturnStatus },
                new SqlParameter("@AgentDevice_Key", SqlDbType.Int){Value = Agentkey },
                new SqlParameter("@Executor_PID", SqlDbType.Int){Value = DSConstantArea.EnvrmProcessID },
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar,600){Value = "% " + Instance.Trim() + "%" },
                new SqlParameter("@Return", SqlDbType.NVarChar){Value = DSToolkitBase.DSQuotMarks(ReturnError) }
            };
            // From here on any failure lands in the catch that disposes the websocket client, and
            // the finally still writes its trace.
            try
            {
                // A caller that passes no agent key (-1) gets the master device's key for the C#
                // tests below.
                if (Agentkey == -1)
                {
                    // Only this local changes; @AgentDevice_Key in parametersx already holds the
                    // value that was passed in.
                    Agentkey = DSUtil.MasterDevicePK;
                }
                // Tenta saber se trata-se de Refresh
                try
                {
                    // The access check runs only for a statement (ObjectType 1) with both
                    // dictionaries loaded, a positive ObjectID, a data source whose agent device
                    // is this device, and a step before 9. Each dictionary lookup throws
                    // KeyNotFoundException for an unknown statement or data source, which sends
                    // control to the catch below.
                    if (!string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1
                        && Default.dicDataSource.Count > 0 && Default.dicStatement.Count > 0
                        && !string.IsNullOrEmpty(ObjectID) && int.Parse(ObjectID) > 0
                        && DSConstantArea.EnvrmDeviceKey == Default.dicDataSource[Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_DataSource_Key].vDataSource_AgentDevice_Key
                        && Step < 9
                        && (!string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1))
                    {
                        // Passes mode "2" for a statement owned by this device; the fallback in
                        // the catch passes "1" instead.
                        DatabaseObjects.LoadControl.RefreshControl.CheckAllowed_access(
                            Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key,
                            ObjectName,
                            Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates,
                            "2"
                        );
                    }
                }catch (Exception ex)
                {
                    // A failed lookup or check is logged, then CheckAllowed_access is retried with
                    // mode "1" without the data-source ownership test. If that retry throws as
                    // well, for example because ObjectID is empty or not a key of dicStatement,
                    // the outer catch ends the whole update.
                    Default.DSUtilLog("DSSocket.Update " + ObjectName + " - CheckAllowed_access.",
                    Default.GetExceptionInformation(ex) + "CheckAllowed_access"
                    , DSConstantArea.ETLExecutableName, LogMessageType.Exception);
                    if (Step < 9 && (!string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1))
                    {
                        DatabaseObjects.LoadControl.RefreshControl.CheckAllowed_access(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, ObjectName, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates, "1");
                    }
                }
                // SqlUpdate is the WHERE clause for zLog_ObjectStats. With no object every row of
                // the run is matched; outside step 10 only rows of this device or with no device,
                // since COALESCE turns a NULL AgentDevice_Key into this device's key.
                if (string.IsNullOrEmpty(ObjectID))
                {
                    SqlUpdate = Step == 10
                        ? $@"ProcessRunID = {DSInstanceControl.DSProcessRunID} "
                        : $@"ProcessRunID = {DSInstanceControl.DSProcessRunID}
                            And COALESCE([AgentDevice_Key], {DSConstantArea.EnvrmDeviceKey}) = {DSConstantArea.EnvrmDeviceKey} ";
                }
                else
                {
                    // With an object, the match is run plus ObjectID and ObjectType, both inlined
                    // as given.
                    SqlUpdate = $@"ProcessRunID = {DSInstanceControl.DSProcessRunID}  And 
                                            [ObjectID] = {(string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectID)} And 
                                            [ObjectType] = {(string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectType)}";
                }


                // Return id processing line  

                if (string.IsNullOrEmpty(ObjectType) ||
                    (int.Parse(ObjectID) > 0 && DatabaseObjects.LoadControl.RefreshControl.ObjectType == 1))
                {
                    // Reached when no ObjectType is given, or when ObjectID is positive and
                    // RefreshControl is on a statement; the condition parses ObjectID whenever
                    // ObjectType is set, so a set type with an empty ObjectID throws into the
                    // outer catch. The row key comes from ObjectID when it parses above zero,
                    // otherwise from RefreshControl.ObjectId, which may be null.
                    int? OPK = !string.IsNullOrEmpty(ObjectID) && int.TryParse(ObjectID, out int toM) && toM > 0
                                        ? (int?)toM
                                        : DatabaseObjects.LoadControl.RefreshControl.ObjectId;
                    // When the statement already knows its ObjectStats row, the WHERE is replaced
                    // by that single primary key instead of the run/object filter built above.
                    if (OPK.HasValue && Default.dicStatement.ContainsKey(OPK.Value) && Default.dicStatement[OPK.Value].ObjectStats_Key > 0)
                    {
                        SqlUpdate = $@"[zLog_ObjectStats_Key] =
                                                    {Default.dicStatement[OPK.Value].ObjectStats_Key}";

                        // On a failure status (-1) the error text is stored in RefreshCriteria
                        // only if that column is still empty or NULL, so the first error recorded
                        // for the row is kept and later ones do not overwrite it.
                        if (ReturnStatus == -1)
                        {
                            c = ", [RefreshCriteria] = CASE WHEN  COALESCE([RefreshCriteria],'') = ''" +
                                $@"
                                                          THEN  @Return
                                                          Else [RefreshCriteria] End ";
                        }
                    }
                }

                // Status goes through KeepErrorStatus, and DTBegin is set only the first time the
                // row is touched. Steps 1 to 5 append to this list; steps 6 to 10 replace it
                // whole, so DTBegin is not written by them.
                c1 = ", Status = " + DatabaseObjects.LoadControl.RefreshControl.KeepErrorStatus($"{ReturnStatus}") +
                        ", [DTBegin] =  COALESCE([DTBegin], Getdate())";
                // Each step stamps its own phase column with the server time; a step value outside
                // 1 to 10 leaves only the Status and DTBegin assignments.
                switch (Step)
                {
                    case 1:
                        c1 += ", [ObjectName] = @ObjectName";
                        break;
                    case 2:
                        c1 += ", [DTSPrepare] = Getdate() ";
                        break;
                    case 3:
                        c1 += ", [DTSLoad] = Getdate()";
                        break;
                    case 4:
                        c1 += ", [DTSAdequacy] = Getdate()";
                        break;
                    case 5:
                        c1 += ", [DTSTransformation] = Getdate()";
                        break;
                    case 6:
                    case 7:
                    case 8:
                        // Steps 6, 7 and 8 close the object: COALESCE keeps an existing
                        // DTSProcessed or DTEnd, so repeating a closing step does not move the
                        // recorded end time.
                        c1 = ",[DTSProcessed] = COALESCE(DTSProcessed, Getdate())," +
                            $"[DTEnd] = COALESCE(DTEnd, Getdate()), Status = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStatus(ReturnStatus.ToString())}";
                        break;
                    case 9:
                        // Step 9 closes like 6 to 8 and also rewrites ObjectName from @ObjectName.
                        c1 = ",[ObjectName] = @ObjectName, [DTSProcessed] =  COALESCE(DTSProcessed,Getdate())," +
                             $"[DTEnd] = COALESCE(DTEnd, Getdate())," +
                             $"Status = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStatus(ReturnStatus.ToString())}";
                        break;
                    case 10:
                        // Step 10 finalizes the run for this device: the same closing columns as
                        // step 9 without the name, and the WHERE is rebuilt below to cover all
                        // rows of this run that belong here.
                        c1 = ",[DTEnd] = COALESCE(DTEnd, Getdate()), [DTSProcessed] = COALESCE(DTSProcessed, Getdate()), " +
                            $"Status = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStatus(ReturnStatus.ToString())}";
                        // From here the C# conditions use this device's key, while
                        // @AgentDevice_Key in the SQL keeps the argument value.
                        Agentkey = DSConstantArea.EnvrmDeviceKey;
                        // A WHERE built from zLog_ObjectStats_Key mentions neither ProcessRunID
                        // nor AgentDevice_Key, so it is dropped: finalization matches by run, not
                        // by one row.
                        if (!SqlUpdate.Contains("ProcessRunID") && !SqlUpdate.Contains("AgentDevice_Key"))
                        {
                            SqlUpdate = "";
                        }
                        // A run-based WHERE gets the device filter appended unless it already
                        // names AgentDevice_Key.
                        if (!string.IsNullOrEmpty(SqlUpdate) && Agentkey > 0 && !SqlUpdate.Contains("AgentDevice_Key"))
                        {
                            SqlUpdate += @" 
                                and AgentDevice_Key = @AgentDevice_Key ";
                        }
                        // If the WHERE was dropped above, fall back to run plus device.
                        if (string.IsNullOrEmpty(SqlUpdate))
                        {
                            SqlUpdate = $@"
                            ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                            AgentDevice_Key = @AgentDevice_Key;";
                        }
                        // Any exception inside this block is swallowed, and SqlUpdate keeps
                        // whatever value it had when the exception was thrown.
                        try
                        {
                            // With exactly one refresh step and an object given, the WHERE matches
                            // that step's object or any row of the run already at step 9; the
                            // break ends the loop after its only entry.
                            if (DatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Count == 1 && !string.IsNullOrEmpty(ObjectID))
                            {
                                foreach (KeyValuePair<int, DSRefeshsteps> item in DatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps)
                                {
                                    SqlUpdate = $@"ProcessRunID = {DSInstanceControl.DSProcessRunID} And 
                                            (([ObjectID] = {item.Value.ObjectID} And 
                                                [ObjectType] = {item.Value.ObjectType}) OR 
                                             [Step] = {9})";
                                    break;
                                }
                            }
                            else
                            {
                                // An agent key of 0 widens the match to every row of the run,
                                // whatever its device.
                                if (Agentkey == 0)
                                {
                                    SqlUpdate = $@"
                                    ProcessRunID = {DSInstanceControl.DSProcessRunID} ";
                                }
                                else
                                {
                                    // Same fallback as above: a WHERE that names neither run nor
                                    // device is replaced by run plus device.
                                    if (!SqlUpdate.Contains("ProcessRunID") && !SqlUpdate.Contains("AgentDevice_Key"))
                                    {
                                        SqlUpdate = "";
                                    }
                                    if (string.IsNullOrEmpty(SqlUpdate))
                                    {
                                        SqlUpdate = $@"
                                     ProcessRunID = {DSInstanceControl.DSProcessRunID} And 
                                     AgentDevice_Key = @AgentDevice_Key  ";
                                    }
                                    // Only when this call's RunID is the forced RunID are the
                                    // locally hosted steps listed: the device filter gets an extra
                                    // AND ( ... ) group holding each step whose device is on this
                                    // machine.
                                    if (DSInstanceControl.RunIDInstance_Force == Instance && DatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Count > 0)
                                    {
                                        // and holds the opening ' AND ( ' for the first matched
                                        // step only; later steps add just their predicate, each
                                        // ending in ';' so the join below can turn the separators
                                        // into OR.
                                        string and = " AND ( ";

                                        foreach (KeyValuePair<int, DSRefeshsteps> item in DatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps)
                                        {
                                            int dKey = item.Value.DeviceKey;
                                            // A step with no device key (-1) is treated as running
                                            // on the master agent device resolved by
                                            // DSGetAgentMasterKey.
                                            if (dKey == -1)
                                            {
                                                dKey = DSUtil.DSGetAgentMasterKey(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution);
                                            }

                                            if (Default.IsDeviceHere(dKey))
                                            {
                                                // Each local step adds its own row key when known,
                                                // otherwise its ObjectID and ObjectType pair, and
                                                // ends with ';'.
                                                SqlUpdate += $@"{and} 
                                                  {(item.Value.ObjectStats_Key > 0 
                                                        ? $"zLog_ObjectStats_Key = {item.Value.ObjectStats_Key} ;"
                                                        : $"([ObjectID] = {item.Value.ObjectID} And [ObjectType] = {item.Value.ObjectType});"
                                                            )}";
                                                and = "";
                                            }
                                        }
                                    }
                                    // Joins the list: Trim strips the outer semicolons, each inner
                                    // one becomes OR, and ')' closes the group. Example: row keys
                                    // 11 and 12 give 'AND ( zLog_ObjectStats_Key = 11 ;' then
                                    // 'zLog_ObjectStats_Key = 12 ;', which becomes 'AND (
                                    // zLog_ObjectStats_Key = 11 OR zLog_ObjectStats_Key = 12 )'.
                                    if (SqlUpdate.EndsWith(";"))
                                    {
                                        SqlUpdate = SqlUpdate.Trim(';').Replace(";", "OR") + ")";
                                    }
                                }
                            }
                        }catch
                        {

                        }

                        // Statements release the access taken by the access check, passing the
                        // ProcessRunID. ObjectID must be a key of dicStatement here, otherwise the
                        // lookup throws to the outer catch.
                        if (!string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1)
                        {
                            DatabaseObjects.LoadControl.RefreshControl.ReleaseAccess_Allowed(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, iInstance, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates);
                        }
                        break;
                }
                // The RefreshCriteria assignment is added after the switch, so steps 6 to 10,
                // which replaced c1, still carry it.
                c1 += c;
                SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = Instance.Trim() },
                    new SqlParameter("@Return", SqlDbType.NVarChar){Value = ReturnError },
                    new SqlParameter("@FullRefreshRun_ID", SqlDbType.NVarChar, 200){Value = Instance},
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = iInstance}
                };

                // Probe: returns 1 while any row of this run has not reached step 10, with a NULL
                // Step counted as 0. NOLOCK reads without waiting on the row locks the updates
                // below take.
                c2 = $" -- DSSocket.Update Info\r\n                                SELECT top(1) 1 as control FROM [zLog_ObjectStats]\r\n                                        WITH (NOLOCK) \r\n                                    Where ProcessRunID = {DSInstanceControl.DSProcessRunID} AND " +
                             $"\r\n                                          Isnull([Step],{0}) <> {10};";


                // Trace of the chosen WHERE and the time spent so far.
                LineTracker($@" DSSocket.Update : Partial - > Where Object : {SqlUpdate} 
                                {DateTime.Now.Subtract(LocalTimeStart).Milliseconds} ms",
                   DSToolkitBase.LineNumber());
                // A result of 0 means every row of the run is at step 10, so this branch closes
                // the run's DealingProtocol and DealingRequest rows.
                if (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(c2, parameters) == 0)
                {
                    // With an error text the protocol row gets [Return] and the request gets the
                    // raw @Status. ReturnCode becomes 2 unless it already holds a negative value:
                    // NULL or 1 gives 2, -1 stays -1. Rows are picked by the key RefreshControl
                    // remembers, or else by this process id and run (protocol) or by run, request
                    // code 30 and status 1 (request).
                    if (!String.IsNullOrEmpty(ReturnError))
                    {
                        c2 = $@" -- DSSocket.Update Error 
                            UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                SET ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) > {-1}
                                                    THEN {2}
                                                    else 
                                                        COALESCE(ReturnCode,{2})  
                                                    end ,
                                    RefreshRunID = @FullRefreshRun_ID,
                                    [Return] = @Return 
                            From [DealingProtocol]  
                                WHERE {(DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey}" : $@"
                                        PID = @Executor_PID And 
                                        ProcessRunID = {DSInstanceControl.DSProcessRunID};")};

                            Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)  
                                SET ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) > {-1} 
                                                    THEN {2} 
                                                    else 
                                                        COALESCE(ReturnCode,{2})  
                                                    end ,
                                    Executor_PID = @Executor_PID,
                                    [ReturnCommand]=NULL,
                                    [Status]=@Status,
                                    [UpdatedAt]=Getdate() 
                            From [DealingRequest] 
                                WHERE {(DatabaseObjects.LoadControl.RefreshControl.DealingRequestKey > 0 ? $@"
                                        DealingRequest_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingRequestKey}" : $@"ProcessRunID = {DSInstanceControl.DSProcessRunID} AND 
                                            RequestCode = {30} AND 
                                            [Status] = {1}")};";
                    }
                    else
                    {
                        // The success variant is the same without [Return], and the request's
                        // Status goes through KeepErrorStatus instead of the raw value.
                        c2 = $@" -- DSSocket.Update Success
                              UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET ReturnCode = CASE WHEN 
                                    COALESCE(ReturnCode,{0}) > {-1}
                                    THEN {2} 
                                    else COALESCE(ReturnCode,{2})  
                                    end ,
                                    RefreshRunID = @FullRefreshRun_ID
                                From [DealingProtocol]  
                                    WHERE {(DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey}" : $@"
                                        PID = @Executor_PID And 
                                        ProcessRunID = {DSInstanceControl.DSProcessRunID};")};

                               Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                        SET ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) > {-1} 
                                                            THEN {2}
                                                            else 
                                                            COALESCE(ReturnCode,{2})  
                                                            end ,
                                        Executor_PID = @Executor_PID,
                                        [ReturnCommand]=NULL,
                                        [Status]= {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStatus(ReturnStatus.ToString())},
                                        [UpdatedAt]=Getdate() 
                                  From [DealingRequest]  
                                        WHERE {(DatabaseObjects.LoadControl.RefreshControl.DealingRequestKey > 0 ? $@"
                                        DealingRequest_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingRequestKey}" : $@"ProcessRunID = {DSInstanceControl.DSProcessRunID} AND 
                                            RequestCode = {30} AND 
                                            [Status] = {1}")};";
                    }


                    // Perfom Refresh
                    c3 += $" \r\n                        -- DSSocket.Update ObjectStats Status({Step}) \r\n" +
                          $"                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)\r\n" +
                          $"                                Set {c1.Substring(1)} \r\n" +
                          $"                                From [zLog_ObjectStats]  \r\n" +
                          $"                                    Where {SqlUpdate} ;";
                    // Runs the closing batch with the full parameter list, since its text uses
                    // @Executor_PID, @Status, @Return and @FullRefreshRun_ID.
                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(c2, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutShortSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parametersx.ToArray());
                }
                else
                {
                    // Rows still open: the same Step rule as setStep, written out here, followed
                    // by c1 and a fresh UpdatedAt, applied to every row SqlUpdate matches.
                    c3 = $@" -- DSSocket.Update ObjectStats Step({Step}) 
                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                {(Step < 2 ? $@"SET [Step] = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"{Step}")} " : $@"SET [Step] = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"CASE WHEN ISNULL([Step],{0}) > {Step}
                                                THEN ISNULL([Step],{0})
                                                else
                                                {Step}
                                                end")}")} {c1},
                                    [UpdatedAt] = Getdate() 
                                From [zLog_ObjectStats]  
                                    Where {SqlUpdate}; ";
                    // At finalization the run's requests are closed too: ReturnCode becomes 1 only
                    // when still NULL, and Status goes through KeepErrorStatus. Without a
                    // remembered request key, only requests of this run taken by this process or
                    // by none are matched.
                    if (Step == 10)
                    {
                        c3 += $@"
                            -- DSSocket.Update Step(10) 
                            Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                    SET [ReturnCode]=COALESCE([ReturnCode],{1}),
                                        [Executor_PID]=@Executor_PID,[ReturnCommand]=NULL,[Status]= {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStatus(ReturnStatus.ToString())},[UpdatedAt]=Getdate()
                                From [DealingRequest] 
                                    WHERE 
                                        {(DatabaseObjects.LoadControl.RefreshControl.DealingRequestKey > 0 ? $@"
                                        DealingRequest_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingRequestKey}" : $@"ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                                         ([Executor_PID]=@Executor_PID or [Executor_PID] is null)")};";
                    }
                    // Any error text marks the run's protocol rows with ReturnCode -1 and the
                    // message; READPAST skips protocol rows locked by other sessions instead of
                    // waiting for them.
                    if (!string.IsNullOrEmpty(ReturnError))
                    {
                        c3 += $@"
                            -- DSSocket.Update With Failure 
                            Update [DealingProtocol] WITH (ROWLOCK, READPAST, UPDLOCK)
                                    SET ReturnCode = {-1} , 
                                        [Return] = @Return 
                                From [DealingProtocol]
                                    WHERE {(DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey}" : $@"
                                        ProcessRunID = {DSInstanceControl.DSProcessRunID}")};";
                    }
                    // Runs the ObjectStats update plus whatever request and protocol statements
                    // were appended, as one batch.
                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(c3, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutShortSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parametersx.ToArray());
                }

                // && short-circuits, so this UPDATE runs only when the websocket is active. Like
                // the update above, it never moves Step backwards from step 2 on. A progress
                // message is sent only when @@ROWCOUNT shows that the filter matched at least one
                // row.
                if (DSConstantArea.webSocketActive && DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                    $@" -- DSSocket.Update Step({Step}) Count() 
                                UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK) 
                                        {setStep} {c1},
                                            [UpdatedAt] = Getdate()
                                    From [zLog_ObjectStats]  
                                WHERE {SqlUpdate}; 
                                SELECT @@ROWCOUNT;"
                    , parametersx.ToArray()) > 0)
                {
                    // The snapshot is built from the same WHERE used for the update, so the
                    // monitor receives the rows just changed.
                    dSJobProgressNews = new DSJobProgressNews(SqlUpdate, DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings);
                    Default.SendToWebsocket(dSJobProgressNews);
                }

                // Step 10 ends the websocket session for this run; every other step checks for a
                // user cancellation.
                if (Step == 10)
                {
                    DSWebSocket.GetInstance(DSSocket.ipConn).CloseConnection();
                }
                else
                {
                    CheckSocketProcessEnd(Entity_Key, Instance, iInstance);
                }
            }
            catch
            {
                // Any failure above, SQL or lookup, ends up here; the websocket client is
                // disposed, and a failure while disposing is ignored as well.
                try
                {
                    DSWebSocket.GetInstance(DSSocket.ipConn).clientWebSocket.Dispose();
                }
                catch
                { }
            }
            finally
            {
                // The finally always traces, success or not; an empty ObjectName is shown as All
                // Objects.
                if (string.IsNullOrEmpty(ObjectName))
                {
                    ObjectName = "All Objects";
                }

                // Detailed tracking prints the SQL with parameter values through DecodeSqlCommand,
                // including c2 and c3 as they stood when the method left, which may be empty or
                // partly built after an early failure.
                if (DSLog.TrackerDet)
                {
                    LineTracker($@" DSSocket.Update :{ObjectName}, Step({Step}) 

                                {MetadataSystemBase.DecodeSqlCommand($@"
                                {c2}
                                {c3}
                                UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK) 
                                        {setStep} {c1},
                                            [UpdatedAt] = Getdate()
                                    From [zLog_ObjectStats]  
                                WHERE {SqlUpdate}; 
                                SELECT @@ROWCOUNT;", parametersx.ToArray())}

                                {DateTime.Now.Subtract(LocalTimeStart).Milliseconds}ms", DSToolkitBase.LineNumber());
                }
                else
                {
                    // Otherwise only the object, step and elapsed time are logged.
                    LineTracker($@" DSSocket.Update :{ObjectName}, Step({Step}) 
                                {DateTime.Now.Subtract(LocalTimeStart).Milliseconds}ms", DSToolkitBase.LineNumber());
                }
            }
        }





        /// <summary>
        /// Closes finished object rows of the current run: DTEnd and DTSProcessed are set if still
        /// empty and Step goes to 10 through KeepErrorStep, but only on rows already at step 9 or
        /// with Status 2 or -1. Rows still in progress stay open. Errors are logged and not
        /// rethrown.
        /// </summary>
        public static void CloseObjectControl(string ObjectID = "", string ObjectType = "")
        {
            // Entities Object
            string Entity_Key = Default.vEntity_Key;
            string Instance = DSInstanceControl.RunIDInstance_Old;
            long iInstance = DSInstanceControl.DSProcessRunID;
            // Log time update In Instance
            DateTime LocalTimeStart = DateTime.Now;

            // Log Database

            string SqlUpdate = "";
            string c1 = "";
            try
            {
                // An object is given only when ObjectID parses to a positive int; '0', '-1' or
                // non-numeric text count as no object.
                bool hasObject = !string.IsNullOrEmpty(ObjectID) && int.TryParse(ObjectID, out int toM) && toM > 0;
                if (!hasObject)
                {
                    SqlUpdate = $@"ProcessRunID = {DSInstanceControl.DSProcessRunID} ";
                }
                else
                {
                    // ObjectType is inlined as given; an empty one becomes -1.
                    SqlUpdate = $@"ProcessRunID = {DSInstanceControl.DSProcessRunID}  And
                                            [ObjectID] = {ObjectID} And
                                            [ObjectType] = {(string.IsNullOrEmpty(ObjectType) ? "-1" : ObjectType)}";
                }
                // A statement is recognized from ObjectType when it is set, else from
                // RefreshControl's current object type, where NULL counts as 0.
                bool isStatement = !string.IsNullOrEmpty(ObjectType)
                    ? int.TryParse(ObjectType, out int typeId) && typeId == 1
                    : DatabaseObjects.LoadControl.RefreshControl.ObjectType.GetValueOrDefault() == 1;
                // Return id processing line  
                if (string.IsNullOrEmpty(ObjectType) || (hasObject && isStatement))
                {
                    // Runs when no type is given, or for a given statement object; a given
                    // non-statement type skips the update and only traces.
                    c1 = $"[DTEnd] = COALESCE(DTEnd, Getdate()), [DTSProcessed] = COALESCE(DTSProcessed, Getdate()), " +
                        $"Step = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"{10}")}";
                    // Same row-key lookup as in Update: ObjectID first, else
                    // RefreshControl.ObjectId.
                    int? OPK = !string.IsNullOrEmpty(ObjectID) && int.TryParse(ObjectID, out int toMx) && toMx > 0 ? (int?)toMx : DatabaseObjects.LoadControl.RefreshControl.ObjectId;
                    if (OPK.HasValue
                        && Default.dicStatement.ContainsKey(OPK.Value) && Default.dicStatement[OPK.Value].ObjectStats_Key > 0)
                    {
                        // A known ObjectStats key replaces the run filter with that one row.
                        SqlUpdate = $"[zLog_ObjectStats_Key] = {Default.dicStatement[OPK.Value].ObjectStats_Key}";
                    }
                    else if (!hasObject)
                    {
                        // Without a key or an object, all rows of this run on this device are
                        // matched.
                        SqlUpdate = $@"
                            ProcessRunID = {DSInstanceControl.DSProcessRunID} and
                            AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey}";
                    }
                    // Appended to every variant: only rows that reached step 9, or ended with
                    // Status 2 or -1, are closed. Example: a row at Step 5 with Status 1 is left
                    // untouched.
                    SqlUpdate += $@" and
                            (Step = {9} or
                                [Status] = {2} or
                                [Status] = {-1}) ";

                    // Parameters are null because every value in the text is inlined.
                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                                UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                        Set {c1},
                                            [UpdatedAt] = Getdate()
                                    From [zLog_ObjectStats]
                                WHERE {SqlUpdate};
                                SELECT @@ROWCOUNT;", DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutShortSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null);

                }

                // Trace label: the statement name when RefreshControl's object is a known
                // statement, else All.
                string tobj = "All";
                if (DatabaseObjects.LoadControl.RefreshControl.ObjectId != null)
                {
                    if (Default.dicStatement.ContainsKey(DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value))
                    {
                        tobj = Default.dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].vStatement_Name_Statement;
                    }
                }
                LineTracker($@" DSSocket.Close :{tobj}, Close
                                {DateTime.Now.Subtract(LocalTimeStart).TotalMilliseconds:#,##0}ms", DSToolkitBase.LineNumber());

            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[ERRO Socket: 0002] - CloseObjectControl(" + ObjectID + "," + ObjectType + ") - " + ex.Message,
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName);
            }
        }

        /// <summary>
        /// Seeds zLog_ObjectStats with one row per refresh step of the run, in LineID order, as a
        /// single batch. An existing row for the same run and object is reset to a blank state
        /// unless it is in an error status; otherwise a new row is inserted with its position as
        /// [index]. Steps of frozen statements are skipped, and nothing happens when RefreshControl
        /// has no steps.
        /// </summary>
        public static void InitializeObjectControl(string RunIDInstance, long Instance = 0)
        {
            try
            {
                if (DatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Count > 0)
                {
                    // Header of the batch: SQL variables are filled from parameters whose names
                    // end in x, except Entity_Key, which is inlined.
                    string makeUrl = $@"
                DECLARE @Job_Key INT = @Job_Keyx,
                        @Entity_Key INT = {Default.vEntity_Key},
                        @RunID NVARCHAR(50) = @RunIDx,
                        @EntityID NVARCHAR(200) = @EntityIDx,
                        @ProcessRunID BIGINT = @ProcessRunIDx;";

                    // Per-step parameters are added to this list inside the loop, their names
                    // carrying the step key so they stay unique across the whole batch.
                    List<SqlParameter> parameters = new List<SqlParameter>
                    {
                        new SqlParameter("@RunIDx", SqlDbType.NVarChar, 200){Value = RunIDInstance },
                        new SqlParameter("@EntityIDx", SqlDbType.NVarChar, 200){ Value = DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID)},
                        new SqlParameter("@ProcessRunIDx", SqlDbType.BigInt){Value = Instance }
                    };
                    // Position counter written to [index]; it advances for every step, frozen ones
                    // included, so positions follow the LineID order of the full list.
                    int DicCont = 0;

                    // ToList snapshots the ordered steps, so writing back into DicRefreshSteps
                    // inside the loop does not break the enumeration.
                    foreach (KeyValuePair<int, DSRefeshsteps> oo in DatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.OrderBy(x => x.Value.LineID).ToList())
                    {
                        // Steps without a device get one from SetDeviceStep: a copy is updated by
                        // ref, its device name and key are copied onto the enumerated value, and
                        // the copy is also stored back in the dictionary under the same key.
                        if (oo.Value.DeviceKey <= 0)
                        {
                            DSRefeshsteps oox = oo.Value;
                            if (string.IsNullOrEmpty(oo.Value.Device) || oo.Value.DeviceKey <= 0)
                            {
                                DatabaseObjects.LoadControl.RefreshControl.SetDeviceStep(ref oox);
                                oo.Value.Device = oox.Device;
                                oo.Value.DeviceKey = oox.DeviceKey;
                                DatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps[oo.Key] = oox;
                            }
                        }

                        // This parse is outside the inner try, so a failure here ends the whole
                        // seeding in the outer catch, which logs it.
                        int ObjectID = int.Parse(oo.Value.ObjectID.ToString());
                        try
                        {
                            DicCont++;
                            // Frozen statements (Work_Ctrl_isFreeze 1) get no row. An ObjectID
                            // missing from dicStatement throws, and the empty catch skips only
                            // that step.
                            if (oo.Value.ObjectType == 1 && Default.dicStatement[ObjectID].Work_Ctrl_isFreeze == 1)
                            {
                                continue;
                            }
                            // Names and device names go through DSQuotMarks and are passed as
                            // parameters; IDs, type, index and device key are inlined as numbers.
                            parameters.Add(new SqlParameter($"@ObjectName{oo.Key}_", SqlDbType.VarChar, 200) { Value = DSToolkitBase.DSQuotMarks(oo.Value.ObjectName) });
                            parameters.Add(new SqlParameter($"@DeviceID{oo.Key}_", SqlDbType.VarChar, 200) { Value = DSToolkitBase.DSQuotMarks(oo.Value.Device) });
                            // Upsert per step: the UPDATE clears Step, Status and all phase
                            // timestamps so the object starts fresh, and the NotInErrorStatus
                            // predicate leaves rows in an error state as they are. Such a row
                            // still exists, so no insert follows for it either.
                            makeUrl += $@"

                        ----------------------------------------     
                        ---------   @ObjectName{oo.Key}_  
                        ----------------------------------------
                        --UPDATE
                        ----------------------------------------
                        IF EXISTS(
                            SELECT 1
                            FROM[zLog_ObjectStats]
                            WHERE ProcessRunID = @ProcessRunID
                              AND ObjectID = {oo.Value.ObjectID}
                              AND ObjectType = {oo.Value.ObjectType}
                        )
                        BEGIN
                            UPDATE [zLog_ObjectStats]
                            SET ObjectName = @ObjectName{oo.Key}_,
                                Step = NULL,
                                Status = NULL,
                                UpdatedAt = GETDATE(),
                                DTBegin = NULL,
                                DTSPrepare = NULL,
                                DTSLoad = NULL,
                                DTSAdequacy = NULL,
                                DTSTransformation = NULL,
                                DTSProcessed = NULL,
                                DTEnd = NULL
                            WHERE ProcessRunID = @ProcessRunID
                              AND ObjectID = {oo.Value.ObjectID}
                              AND ObjectType = {oo.Value.ObjectType}
                              AND {DatabaseObjects.LoadControl.RefreshControl.NotInErrorStatus()};
                        END
                        ELSE
                        BEGIN
                        ----------------------------------------
                        -- Insere
                        ----------------------------------------
                            INSERT INTO [zLog_ObjectStats]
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
                                    @ObjectName{oo.Key}_,
                                    NULL,
                                    {DicCont},
                                    {oo.Value.ObjectID},
                                    {oo.Value.ObjectType},
                                    @RunID,
                                    @ProcessRunID,
                                    @EntityID,
                                    @Entity_Key,
                                    @DeviceID{oo.Key}_,
                                    {oo.Value.DeviceKey},
                                    GETDATE()
                                    );
                        END;";
                        }
                        catch
                        {
                        }
                    }

                    // The per-step parameters are folded into the text by DecodeSqlCommand and
                    // gAppCstLineSkip is appended; only @Job_Keyx, always 0, remains a real
                    // parameter.
                    string cmd = MetadataSystemBase.DecodeSqlCommand(makeUrl, parameters.ToArray()) + DSConstantArea.gAppCstLineSkip;
                    SqlParameter[] parametersx = new SqlParameter[] {
                     new SqlParameter("@Job_Keyx", SqlDbType.Int){Value = 0 }
                     };

                    // Runs with SQLCommandTimeoutSeconds rather than the short timeout that Update
                    // uses.
                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                        cmd, 
                        DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                        DatabaseObjects.MainConnector.MetaDataSystem.LogOn, 
                        DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parametersx);
                }

            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[ERRO Socket: 0001] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName);
            }
        }

        /// <summary>
        /// Final sweep for the master device when the run is not a job step: every row of this run
        /// and device still under step 10 is moved to step 10. Does nothing on other devices or
        /// when Job_ID_Step is set.
        /// </summary>
        public static void CloseObjectControl()
        {
            if (DSConstantArea.EnvrmDeviceKey == DSUtil.MasterDevicePK && string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_ID_Step))
            {
                LineTracker($"    CloseObjectControl", DSToolkitBase.LineNumber());

                // sql_w narrows the sweep. With no statement list on the master device it adds
                // nothing. With a list, only statement rows whose IDs are listed are closed; the
                // ';' separators become commas, e.g. '12;15' gives 'in (12,15)'.
                string sql_w = $@"{(string.IsNullOrEmpty(DatabaseObjects.MetaData.DSMetaData.LstStatementId)
                   ? (DSConstantArea.EnvrmDeviceKey == DSUtil.MasterDevicePK
                       ? ""
                       : $@"AND 
                                    (ISNULL([Step],{0}) > {2} or 
                                    ISNULL([Status],{0}) = {-1} )")
                   : $@"AND
                                 ([ObjectType] = {1} AND 
                                  [ObjectID]  in ({DatabaseObjects.MetaData.DSMetaData.LstStatementId.Replace(";", ",")}))")}";

                // READPAST skips rows locked by another session, and those rows stay open. A
                // Status of NULL or 2 becomes 2, and 1 too unless the run was cancelled (the
                // monitor's Yes, a kill), where a running row ends aborted; any other value, such
                // as -1, is kept.
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery($@"  -- CloseObjectControl()
                    UPDATE [zLog_ObjectStats] WITH (ROWLOCK, READPAST, UPDLOCK)
                        SET [Step] = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"{10}")},
                            [Status] = CASE COALESCE([Status],{2})
                                    WHEN  {2}  THEN {2}
                                    WHEN  {1}  THEN {(Default.cancelToken.IsCancellationRequested ? (int)LStatus.Aborted : 2)}
                                    Else COALESCE([Status],{2})  
                                    End


                        From [zLog_ObjectStats]  
                            Where ProcessRunID = {DSInstanceControl.DSProcessRunID} AND 
                                  AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey} AND 
                               ISNULL([Step],{0}) < {10} {sql_w};",
                    DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                    DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                    DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null);

            }
        }


        // ' Verifica se ha objetos em Refresh
        public static bool IsHaveObjects()
        {
            // True when the current run has at least one ObjectStats row; NOLOCK reads without
            // waiting for locks held by writers.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
		                    Select top(1) 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
			                WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID};") == 1;
        }

        /// <summary>
        /// Upserts one object row in three tries: update by RunID, entity and object; if none
        /// matched, update by ProcessRunID, only when that is above zero; if still none, insert
        /// with [index] 99999 and Status 1. The device name and key come from the data warehouse's
        /// writing device.
        /// </summary>
        public static void MergeObjectControl(string RunIDInstance, int Step, int ReturnStatus, string ObjectID, string ObjectType, string ObjectName, long Instance = 0, int AgentkeyU = -1)
        {
            try
            {
                string DeviceId = DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName;
                int AgentKey = DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK;
                string urlx = string.Empty;
                // A missing ID or type becomes -1, so the inlined SQL stays valid and the inserted
                // row still has numeric keys.
                ObjectID = string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectID;
                ObjectType = string.IsNullOrEmpty(ObjectType) ? "-1" : ObjectType;
                SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@RunID", SqlDbType.NVarChar, 200){Value = RunIDInstance },
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200){Value = DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID) },
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = Instance },
                new SqlParameter("@DeviceID", SqlDbType.VarChar, 200){Value = DeviceId },
                new SqlParameter("@ObjectName", SqlDbType.VarChar, 200){Value = ObjectName }
            };
                // The updates write Step through KeepErrorStep while the insert stores the raw
                // Step. @@ROWCOUNT after each UPDATE decides whether the next try runs.
                urlx += $@"
                                    UPDATE zLog_ObjectStats
                                    SET
                                        ObjectName      = @ObjectName,
                                        Step            = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"{Step}")},
                                        UpdatedAt       = GETDATE()
                                    WHERE RefreshRunID = @RunID
                                      AND Entity_Key    = {Default.vEntity_Key}
                                      AND ObjectID      = {ObjectID}
                                      AND ObjectType    = {ObjectType};

                                    IF @@ROWCOUNT = 0
                                    BEGIN
                                        UPDATE zLog_ObjectStats
                                        SET
                                            ObjectName      = @ObjectName,
                                            Step            = {DatabaseObjects.LoadControl.RefreshControl.KeepErrorStep($@"{Step}")},
                                            UpdatedAt       = GETDATE()
                                        WHERE @ProcessRunID > 0
                                          AND ProcessRunID  = @ProcessRunID
                                          AND Entity_Key    = {Default.vEntity_Key}
                                          AND ObjectID      = {ObjectID}
                                          AND ObjectType    = {ObjectType};

                                        IF @@ROWCOUNT = 0
                                        BEGIN
                                            INSERT INTO [zLog_ObjectStats] (
                                                ObjectName, Step, [index], ObjectID, ObjectType,
                                                RefreshRunID, ProcessRunID, EntityID, Entity_Key,
                                                DeviceID, AgentDevice_Key, CreatedAt, Status
                                            )
                                            VALUES (
                                                @ObjectName, {Step}, 99999, {ObjectID}, {ObjectType},
                                                @RunID, @ProcessRunID, @EntityID, {Default.vEntity_Key},
                                                @DeviceID, {AgentKey}, GETDATE(), 1
                                            );
                                        END
                                    END;";
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(urlx,
                                        DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                        DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                        DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                                        parameters);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[ERRO Socket: 0001] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName);
            }
        }

        /// <summary>
        /// Called after most progress writes and inside the wait loops. When the run's request is
        /// marked cancelled, it logs, cancels Default.cancelToken and, in a process without an
        /// interface, marks the protocol aborted, drops the temp receiver table and calls ETLExit.
        /// Any exception is swallowed.
        /// </summary>
        public static void CheckSocketProcessEnd(string Entity_Key, string Instance, long iInstance)
        {
            try
            {
                // Cancellation is read from the DealingRequest end flags, which SocketProcessEnd
                // sets.
                if (IsRequestCanceled(Instance, iInstance))
                {
                    // Without an interface (the run's own process) the line goes to the run's log.
                    Default.DSUtilLog("Operation Aborted By User (Socket)!"
                    , "_", DSConstantArea.ETLExecutableName, LogMessageType.Error, !DSConstantArea.IsActiveInterface, false, DSLog.bDebug_on);
                    // Cancelling the token reaches code that watches Default.cancelToken;
                    // CloseObjectControl() reads it when choosing the final Status.
                    Default.cancelToken.Cancel();
                    // An interactive process only cancels here; a headless run also closes its
                    // protocol, drops the temp table and exits.
                    if (!DSConstantArea.IsActiveInterface)
                    {
                        // The declared variables name the return and status codes; the UPDATE
                        // writes ReturnCode 4 with the abort message, selecting the protocol by
                        // the remembered key or else by entity and a RequestCommand that contains
                        // the RunID.
                        string url = $@"
                        Declare @Entity_Key Int = {Default.vEntity_Key}, @ProcessRunID BigInt = {iInstance}, 
                                        @RequestCode Int = {DSRequestCode.REQUEST},@Executor_PID Int = {DSConstantArea.EnvrmProcessID},
                                        @RCodeError Int = {DSReturnCode.ERROR}, @RCodeCompleted Int = {DSReturnCode.COMPLETED},
                                        @RCodeWait Int = {DSReturnCode.WAIT},@RCodeProcessing Int = {DSReturnCode.PROCESSING},
                                        @SCodeCompleted Int = {DSStatusCode.INACTIVE},@SCodeProcessing Int = {DSStatusCode.ACTIVE};

                        Update [DealingProtocol]  WITH (ROWLOCK, UPDLOCK)
                                SET ReturnCode = {4} ,
                                    [Return] = @Return ,
                                    [RefreshRunID] = @RefreshRunID 
                                From [DealingProtocol] 
                                    Where  {(DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey}" : $@"
                                        [Entity_Key] = @Entity_Key and trim([RequestCommand]) like @RequestCommand;")}";

                        // This LIKE pattern has no space after the leading %, unlike the '%
                        // RunID%' pattern built in Update.
                        SqlParameter[] parameters = new SqlParameter[] {
                            new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old},
                            new SqlParameter("@RequestCommand", SqlDbType.NVarChar){Value = "%" + DSInstanceControl.RunIDInstance_Old.Trim() + "%" },
                            new SqlParameter("@Return", SqlDbType.NVarChar, 200){Value = "Operation Aborted By User (Socket)!"}
                        };
                        DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url,
                                               DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                               DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                               DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                                               parameters);

                        // The exit skips the load's own cleanup (RefreshControl's finally), so
                        // the _Temp receiver of the table being loaded is dropped here.
                        if (!string.IsNullOrEmpty(DSDataWarehouse.TableName_Out))
                            DatabaseObjects.MainConnector.DataWarehouse.ExecuteNonQuery(@"DECLARE @T nvarchar(300) = QUOTENAME(@Schema) + N'.' + QUOTENAME(@Table + N'_Temp');
                                IF OBJECT_ID(@T, 'U') IS NOT NULL EXEC(N'DROP TABLE ' + @T);", paramCollection: new SqlParameter[] {
                                new SqlParameter("@Schema", SqlDbType.NVarChar, 128) { Value = DSToolkitBase.DSUnBracket(string.IsNullOrEmpty(DSDataWarehouse.TableSchemaName_Out) ? "dbo" : DSDataWarehouse.TableSchemaName_Out, false) },
                                new SqlParameter("@Table", SqlDbType.NVarChar, 128) { Value = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) } });
                        Default.ETLExit();
                    }
                }
            }
            catch
            {
            }
        }

        //////////// Rotinas //////////////////////////////
        #region OpenObjectStats
        public static bool IsUnlocked(int Statement_Key)
        {
            // First releases a stale lock: when LastRefreshBg is older than TimeOutLockedSeconds,
            // all lock columns are cleared. Then returns true only if the statement has neither
            // LastRefreshBg nor Lock_PID. Example: with a 600-second timeout, a lock taken 700
            // seconds ago is cleared and the call returns true; one taken 100 seconds ago stays
            // and the call returns false.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                Declare @RightNow DATETIME = GETDATE();
                                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)
                                    SET[LastRefreshBg] = null, RefreshRunID = null,
                                        ProcessRunID = null, AgentDevice_Key = null, Lock_PID = null
                                        WHERE [Statement_Key] = {Statement_Key} and
                                            [LastRefreshBg] is not null AND
                                            DateAdd(ss, {DSConstantArea.TimeOutLockedSeconds}, LastRefreshBg) < getdate();
                                SELECT 1
                                  FROM [Statement]
                                  where [Statement_Key] = {Statement_Key} and
                                        ([LastRefreshBg] IS NULL and
                                        Lock_PID IS NULL );") == 1;
        }
        /// <summary>
        /// True when another run holds the statement: a different ProcessRunID with both
        /// LastRefreshBg and Lock_PID set. A NULL ProcessRunID fails the &lt;&gt; test, so such a
        /// row counts as not locked.
        /// </summary>
        public static bool Islocked(int Statement_Key)
        {
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                SELECT 1
                                  FROM [Statement]
                                  where [Statement_Key] = {Statement_Key} and
                                        ([ProcessRunID] <> {DSInstanceControl.DSProcessRunID} and 
                                         [LastRefreshBg] IS NOT NULL and
                                        Lock_PID IS NOT NULL );") == 1;
        }
        /// <summary>
        /// True when another ObjectStats row for the same entity and object is active (Step 1 to 9,
        /// Status 1) and was created between this row's creation and now, while this row is itself
        /// under step 10 and was touched within TimeOutLockedSeconds. Keys of 0 or below return
        /// false without a query.
        /// </summary>
        public static bool IsObjectWork(int ObjectStats_Key)
        {
            if (ObjectStats_Key <= 0) { return false; }
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                SELECT top(1) 1
                                    FROM dbo.zLog_ObjectStats z1
                                    JOIN dbo.zLog_ObjectStats z2
                                        ON z1.Entity_Key = z2.Entity_Key
                                       AND z1.ObjectID = z2.ObjectID
                                       AND z1.ObjectType = z2.ObjectType
                                    WHERE z1.zLog_ObjectStats_Key = {ObjectStats_Key} AND z1.Step < 10
                                      AND (z2.zLog_ObjectStats_Key <> {ObjectStats_Key}
                                      AND z2.Step BETWEEN 1 AND 9 AND z2.Status = 1
                                      AND z2.CreatedAt BETWEEN z1.CreatedAt AND Getdate()) AND
                                      DateAdd(ss, {DSConstantArea.TimeOutLockedSeconds}, COALESCE(z1.[UpdatedAt], z1.[CreatedAt])) > Getdate();") == 1;
        }
        /// <summary>
        /// True when this run holds the statement lock, the counterpart of Islocked.
        /// </summary>
        public static bool IsStatementWork(int Statement_Key)
        {
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                SELECT 1
                                  FROM [Statement]
                                  where [Statement_Key] = {Statement_Key} and
                                        ([ProcessRunID] = {DSInstanceControl.DSProcessRunID} and 
                                         [LastRefreshBg] IS NOT NULL and
                                        Lock_PID IS NOT NULL );") == 1;
        }
        /// <summary>
        /// MAX over all rows the selector matches makes the verdict 1 if any one row is stale. With
        /// no matching row MAX returns NULL, and concatenating NULL with + gives NULL, which is how
        /// the no-row case reaches the caller. RowSelector is pasted into the WHERE as is.
        /// </summary>
        static string FrozenDiagnostic(string RowSelector)
        {
            // Age uses UpdatedAt when present and falls back to CreatedAt, so a process still
            // updating its row is never called frozen.
            // Returns '0|<forensics>' or '1|<forensics>'; null when the read fails or no row matches.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($@" -- DSSocket.IsObjctFrozen
                    SELECT CAST(MAX(CASE WHEN
                                ((DTBegin IS NULL AND COALESCE([Status], 0) = 0 AND
                                  DateAdd(ss, {DSConstantArea.TimeOutLockedSeconds}, COALESCE([UpdatedAt], [CreatedAt])) < getdate())
                                OR
                                 (COALESCE([Status], 1) = 1 AND COALESCE([Step], 1) BETWEEN 1 AND 8 AND
                                  DateAdd(ss, {DSConstantArea.TimeOutLockedSeconds}, COALESCE([UpdatedAt], [CreatedAt])) < getdate()))
                                THEN 1 ELSE 0 END) AS varchar(1))
                         + '|Rows = '      + CAST(COUNT(*) AS varchar(11))
                         + '|StepMin = '   + COALESCE(CAST(MIN([Step])     AS varchar(11)), 'NULL')
                         + '|StepMax = '   + COALESCE(CAST(MAX([Step])     AS varchar(11)), 'NULL')
                         + '|StatusMax = ' + COALESCE(CAST(MAX([Status])   AS varchar(11)), 'NULL')
                         + '|RecCountMax = ' + COALESCE(CAST(MAX([RecCount]) AS varchar(20)), 'NULL')
                         -- DATEDIFF_BIG, not DATEDIFF: the second-precision DATEDIFF overflows past ~68 years
                         -- and would raise, and because this query is aggregated a single bad date would
                         -- poison the verdict for every row the selector matches.
                         + '|AgeSecMin=' + COALESCE(CAST(MIN(DATEDIFF_BIG(ss, COALESCE([UpdatedAt], [CreatedAt]), getdate())) AS varchar(20)), 'NULL')
                         -- Rows with no timestamp at all cannot be aged, so the predicate above silently
                         -- treats them as alive. No fabricated fallback date here - just make it visible.
                         + '|NoDate=' + CAST(SUM(CASE WHEN [UpdatedAt] IS NULL AND [CreatedAt] IS NULL THEN 1 ELSE 0 END) AS varchar(11))
                      FROM [zLog_ObjectStats] WITH (NOLOCK)
                     WHERE {RowSelector};", false);
        }
        /// <summary>
        /// Asks FrozenDiagnostic about one row, chosen by ObjectPK when non-zero, else by run,
        /// ObjectID and ObjectType. Missing data or a failed query returns false, so only a
        /// confirmed stale row reports frozen. Exceptions are logged and return the value reached
        /// so far.
        /// </summary>
        public static bool IsObjctFrozen(long iInstance, string ObjectID = "0", string ObjectType = "0",
        int ObjectPK = 0)
        {
            bool ret = false;
            try
            {
                // ObjectID and ObjectType are inlined into the selector as given.
                string rowSel = ObjectPK == 0
                    ? $"ProcessRunID = {iInstance} AND ObjectID = {ObjectID} AND ObjectType = {ObjectType}"
                    : $"zLog_ObjectStats_Key = {ObjectPK}";
                string h = FrozenDiagnostic(rowSel);
                if (string.IsNullOrEmpty(h))
                {
                    // DATA INCONCLUSIVE, NOT FROZEN: a null here means the read itself failed or the
                    // row was not found (MetaDataSystem.ExceptionMessage carries the cause).
                    string failureSig = "IsObjctFrozen inconclusive (" + rowSel + ") - "
                        + (string.IsNullOrEmpty(DatabaseObjects.MainConnector.MetaDataSystem.ExceptionMessage) ? "row not found or query failed" : DatabaseObjects.MainConnector.MetaDataSystem.ExceptionMessage);
                    // Emit the message once per distinct failure, not once per poll cycle.
                    if (LastFrozenInconclusive != failureSig)
                    {
                        // LastFrozenInconclusive is static, so this once-per-failure guard is
                        // shared by every caller and thread: the same failure text is logged once
                        // until a read succeeds or the text changes.
                        LastFrozenInconclusive = failureSig;
                        Default.DSUtilLog(failureSig, "_", DSConstantArea.ETLExecutableName,
                            LogMessageType.Debug, true, DSLog.bDebug_on);
                    }
                    return false;
                }
                // The first character is the verdict; the rest, starting at '|', is the forensic
                // text logged below.
                ret = h[0] == '1';
                LastFrozenInconclusive = string.Empty; // read succeeded: re-arm the once-per-distinct-failure guard
                // A frozen result is always recorded; a healthy one only with debug on.
                if (ret || DSLog.bDebug_on)
                {
                    string logMsg = $"IsObjctFrozen={ret} ({rowSel}) {h.Substring(1)}";
                    Default.DSUtilLog(logMsg, "_", DSConstantArea.ETLExecutableName,
                        LogMessageType.Debug, ret, DSLog.bDebug_on);
                }
            }
            catch (Exception ex)
            {
                string logMsg = $"IsObjctFrozen={ret} Exception: {ex.Message}";
                Default.DSUtilLog(logMsg, "_", DSConstantArea.ETLExecutableName,
                        LogMessageType.Debug, ret, DSLog.bDebug_on);
            }
            return ret;
        }
        /// <summary>
        /// Existence check by ObjectPK when non-zero, else by run and object; all values are
        /// inlined.
        /// </summary>
        public static bool IsObjctExist(long iInstance, string ObjectID, string ObjectType,
        int ObjectPK = 0)
        {
            if (ObjectPK == 0)
            {
                return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE ProcessRunID = {iInstance} AND ObjectID = {ObjectID}  AND  ObjectType = {ObjectType}") == 1;
            }
            else
            {
                return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE zLog_ObjectStats_Key = {ObjectPK}") == 1;
            }
        }

        /// <summary>
        /// Started means DTBegin is set on the row of this run and object.
        /// </summary>
        public static bool IsObjctStarted(string Instance, long iInstance, string ObjectID, string ObjectType,
        int ObjectPK = 0)
        {
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                        Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                            WHERE ProcessRunID = {iInstance} AND 
                                                    ObjectID = {ObjectID}  AND  
                                                    ObjectType = {ObjectType} AND 
                                                    DTBegin IS NOT NULL;") == 1;
        }
        /// <summary>
        /// Finishing means DTEnd is set, which Update does from step 6 on, or Step is 9 or above.
        /// </summary>
        public static bool IsObjctFinishing(long iInstance, string ObjectID, string ObjectType,
        int ObjectPK = 0)
        {
            if (ObjectPK == 0)
            {
                return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                                        Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                                        WHERE ProcessRunID = {iInstance} AND 
                                                        ObjectID = {ObjectID}  AND  
                                                        ObjectType = {ObjectType} AND 
                                                        (DTEnd IS NOT NULL OR 
                                                        Step >= {9});") == 1;
            }
            else
            {
                return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                                        Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                                        WHERE zLog_ObjectStats_Key = {ObjectPK} AND 
                                                        (DTEnd IS NOT NULL OR Step >= {9});") == 1;
            }
        }
        /// <summary>
        /// Same test as IsObjctFinishing, matched by ObjectPK only.
        /// </summary>
        public static bool IsObjctCompleted(string ObjectID, string ObjectType,
        int ObjectPK = 0)
        {
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                                        Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                                        WHERE zLog_ObjectStats_Key = {ObjectPK} AND 
                                                        (DTEnd IS NOT NULL OR Step >= {9});") == 1;
        }
        /// <summary>
        /// Failed means Status -1, or Step 9 or above, so a row that simply finished also reports
        /// true here.
        /// </summary>
        public static bool IsObjctfailed(long iInstance, string ObjectID, string ObjectType,
        int ObjectPK = 0)
        {
            if (ObjectPK == 0)
            {
                return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                    Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                            WHERE ProcessRunID = {iInstance} AND 
                                    ObjectID = {ObjectID}  AND  
                                    ObjectType = {ObjectType} AND 
                                    (Status = {-1} OR 
                                        Step >= {9});") == 1;
            }
            else
            {
                return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                    Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                    WHERE zLog_ObjectStats_Key = {ObjectPK} AND 
                                            (Status = {-1} OR 
                                            Step >= {9});") == 1;
            }
        }
        #endregion
        ///////////// Socket ////////////////////////
        #region Socket 

        // ' Verifica se vai encontrar processos esperando no Dealing Request
        public static bool IsRequestWaiting(string _Instance, long iInstance, int Device_pk = 0)
        {
            // A request is waiting while no executor has taken it (Executor_PID NULL). A positive
            // Device_pk limits the check to requests for that agent device; 0 checks every device.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                ----- Socket process IsProcessWaiting
                Select 1 FROM [DealingRequest] WITH(NOLOCK) 
                        WHERE ProcessRunID = {iInstance} AND 
                            {(Device_pk > 0 ? $"AgentDevice_KeyRequest = {Device_pk} And " : "")}
                            Executor_PID IS NULL;") == 1;
        }

        // ' Verifica se cancelamento devido ao uso do Cancel()
        public static bool IsRequestCanceled(string _Instance, long iInstance)
        {
            // Cancelled means End_All_PID or End_This_PID equals 1 on any request of the run;
            // SocketProcessEnd sets End_All_PID to 1.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                -- Default.cancelToken.IsCancellationRequested
                Select 1 FROM [DealingRequest] WITH (NOLOCK) 
                        WHERE ProcessRunID = {iInstance} AND 
                                (End_All_PID = 1 or End_This_PID = 1);") == 1;
        }

        // ' Verifica se o processo foi iniciado e está em execução
        public static bool IsRequestRunning(long iInstance, int Device_pk = 0)
        {
            // Running means a request of the run has ReturnCode PROCESSING; Device_pk filters as
            // in IsRequestWaiting.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                ----- Socket process IsProcessRunning
                Select 1 FROM [DealingRequest] WITH(NOLOCK) 
                                WHERE ProcessRunID = {iInstance} And 
                                {(Device_pk > 0 ? $"AgentDevice_KeyRequest = {Device_pk} And " : "")}
                                    ReturnCode = {DSReturnCode.PROCESSING}; ") == 1;
        }

        // ' Verifica se o processo foi iniciado
        public static bool IsRequestStarted(string _Instance, long iInstance, int Device_pk)
        {
            // Started means any ReturnCode other than WAIT, so a completed or failed request also
            // counts. A NULL ReturnCode fails the <> test and counts as not started.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                ----- Socket process IsProcessStarted
                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE 
                        ProcessRunID = {iInstance} And 
                            {(Device_pk > 0 ? $"AgentDevice_KeyRequest = {Device_pk} And " : "")}
                                ReturnCode <> {DSReturnCode.WAIT};") == 1;
        }

        // ' Verifica se o processo foi iniciado e está em execução
        public static bool IsRequestRunning(long Protocol)
        {
            // Protocol-level running check by DealingProtocol_Key, reading DealingProtocol instead
            // of the request rows.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                ----- Socket process IsProcessRunning
                Select 1 FROM [DealingProtocol] WITH(NOLOCK) WHERE 
                        DealingProtocol_Key = {Protocol} And
                                    ReturnCode = {DSReturnCode.PROCESSING}; ") == 1;
        }

        // ' Verifica se o protocolo foi concluído
        public static bool IsProtocolEnd(long Protocol)
        {
            // True once the protocol's ReturnCode is COMPLETED; an error code does not count as
            // ended here.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                ----- Socket process IsProcessStarted
                Select 1 FROM [DealingProtocol] WITH(NOLOCK) WHERE 
                        DealingProtocol_Key = {Protocol} And
                                ReturnCode = {DSReturnCode.COMPLETED};") == 1;
        }


        // ' Verifica se cancelamento devido ao uso do Cancel()
        public static bool IsProtocolCanceled(long Protocol)
        {
            // Cancellation flags read on the protocol row instead of the request rows.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                -- Default.cancelToken.IsCancellationRequested
                Select 1 FROM [DealingProtocol] WITH(NOLOCK) WHERE 
                        DealingProtocol_Key = {Protocol} And
                                (End_All_PID = 1 or End_This_PID = 1);") == 1;
        }

        // ' Verifica se o processo foi iniciado
        public static bool IsProtocolStarted(long Protocol)
        {
            // Protocol started: ReturnCode other than WAIT; NULL counts as not started.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                ----- Socket process IsProcessStarted
                Select 1 FROM [DealingProtocol] WITH(NOLOCK) WHERE 
                        DealingProtocol_Key = {Protocol} And 
                                ReturnCode <> {DSReturnCode.WAIT};") == 1;
        }
        // Waiting end process
        public static bool ProtocolWaitatEnd(DateTime LocalTimeStart,
            string _Instance, long iInstance, long protocol, bool status, int Device_pk)
        {
            // Waits in two phases for a protocol served elsewhere. Phase one polls until the
            // protocol leaves WAIT, is cancelled, or DefaultWaitingTimeMinutes pass; phase two
            // polls while it is PROCESSING and not COMPLETED. Then it writes the run's final
            // protocol and request codes and returns status. A cancellation in phase one keeps the
            // status passed in.
            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
            SqlParameter[] parameters;
            string url;


            // Phase one: loop until the protocol is cancelled, has started, or the wait times out.
            while (!IsProtocolCanceled(protocol))
            {

                if (IsProtocolStarted(protocol)) { break; }

                Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                // Elapsed time comes from the database clock (SELECT GETDATE()), so LocalTimeStart
                // is compared with server time; a value DateTime.Parse cannot read throws out of
                // the method, since it has no try.
                if (DateTime.Parse(DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String("SELECT GETDATE()")).Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                {
                    status = false;

                    // The timeout message names the statement when RefreshControl.ObjectId is a
                    // known statement; otherwise the lookup throws and the plain message is kept.
                    string msg_error = $"Remote server with no return ({DSConstantArea.DefaultWaitingTimeMinutes} minutes wait).";

                    try
                    {
                        msg_error = DSToolkitBase.DSQuotMarks(Default.dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].vStatement_Name_Statement.Trim()) + ", " + msg_error;
                    }
                    catch
                    {
                    }
                    // The DW404 result is stored with true as second argument; the loop then stops
                    // with status false.
                    DatabaseObjects.LoadControl.RefreshControl.SetMessageResult($"[DS ERROR: DW404,{DSToolkitBase.LineNumber()}] {msg_error}", true);
                    break;
                }
            }


            // Phase two runs only when status is still true, so a caller passing false goes
            // straight to the failure codes.
            if (status)
            {
                // IsRequestRunning(long) is the protocol overload: it reads DealingProtocol by
                // key, not the request rows.
                while (IsRequestRunning(protocol))
                {
                    // Completion ends the wait before the next sleep.
                    if (IsProtocolEnd(protocol)) { break; }
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    // Each pass checks for a user cancellation and, once AgentRemoteTimeout has
                    // passed, whether the remote agent still answers; a silent agent fails the
                    // wait.
                    CheckSocketProcessEnd(Default.vEntity_Key, _Instance, iInstance);

                    if (!SocketTalkProcessIsOn(iInstance, LocalTimeStart))
                    {
                        DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("Socket Failed Service unavailable!", false);
                        status = false;
                        break;
                    }
                }
            }
            parameters = new SqlParameter[] {
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200){Value = _Instance.Trim() }
            };
            // Status codes are declared as SQL variables so both branches share the same names.
            url = $@"
                            Declare @ProcessRunID BigInt = {iInstance}, 
                                    @RequestCode Int = {DSRequestCode.REQUEST},@Executor_PID Int = {DSConstantArea.EnvrmProcessID},
                                    @RCodeError Int = {DSReturnCode.ERROR}, @RCodeCompleted Int = {DSReturnCode.COMPLETED},
                                    @RCodeWait Int = {DSReturnCode.WAIT},@RCodeProcessing Int = {DSReturnCode.PROCESSING},
                                    @SCodeCompleted Int = {DSStatusCode.INACTIVE},@SCodeProcessing Int = {DSStatusCode.ACTIVE};";

            if (status)
            {
                // Success: WAIT, PROCESSING or NULL becomes COMPLETED on every protocol of the run
                // and other codes are kept; active REQUEST rows of the run get the same ReturnCode
                // rule, this process as executor and the inactive status.
                url += $@"
                             ----- Socket process Completed Success!
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                            SET ReturnCode = CASE COALESCE(ReturnCode,@RCodeCompleted)  
                                                                    WHEN  @RCodeProcessing  THEN @RCodeCompleted
                                                                    WHEN  @RCodeWait  THEN @RCodeCompleted
                                                                    Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                             End 
                                        From [DealingProtocol] 
                                            Where [ProcessRunID] = @ProcessRunID;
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
                                            Where [ProcessRunID] = @ProcessRunID AND 
                                                    [RequestCode] = @RequestCode and 
                                                    [Status] = @SCodeProcessing;";
            }
            else
            {
                // Failure: protocols of this RunID and the run's active requests get the error
                // code, and the requests become inactive with this process as executor.
                url += $@"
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
                                            Where [ProcessRunID] = @ProcessRunID AND
                                                    RequestCode = @RequestCode and 
                                                    [Status] = @SCodeProcessing;";
            }
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters);
            // Clears the watchdog note once the wait is settled, whichever way it ended.
            DSInstanceControl.WatchDog_Notify = "";
            return status;
        }

        // Waiting end process
        public static bool SocketProcessWaitatEnd(DateTime LocalTimeStart,
            string token, string _Instance, long iInstance, bool status, int Device_pk)
        {
            // Request-level counterpart of ProtocolWaitatEnd: waits for the run's request to
            // start, then while it runs, then reads the message the executor left under the work
            // token; a non-empty ReturnCommand turns the result into a failure. Final codes are
            // written as in ProtocolWaitatEnd.
            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
            SqlParameter[] parameters;
            string url;
            while (!IsRequestCanceled(_Instance, iInstance))
            {

                // Device_pk narrows the start check to one agent device when positive.
                if (IsRequestStarted(_Instance, iInstance, Device_pk)) { break; }

                Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                // Cancellation is also checked while waiting to start, so a cancel is noticed even
                // before the request is picked up.
                CheckSocketProcessEnd(Default.vEntity_Key, _Instance, iInstance);

                if (DateTime.Parse(DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String("SELECT GETDATE()")).Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                {
                    status = false;
                    string msg_error = $"Remote server with no return ({DSConstantArea.DefaultWaitingTimeMinutes} minutes wait).";

                    try
                    {
                        msg_error = DSToolkitBase.DSQuotMarks(Default.dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].vStatement_Name_Statement.Trim()) + ", " + msg_error;
                    }
                    catch
                    {
                    }
                    DatabaseObjects.LoadControl.RefreshControl.SetMessageResult($"[DS ERROR: DW404,{DSToolkitBase.LineNumber()}] {msg_error}", true);
                    break;
                }
            }

            if (status)
            {
                // This loop has no completion break: it stops when no request of the run is
                // PROCESSING any more, or when the talk check fails.
                while (IsRequestRunning(iInstance, Device_pk))
                {
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    CheckSocketProcessEnd(Default.vEntity_Key, _Instance, iInstance);

                    if (!SocketTalkProcessIsOn(iInstance, LocalTimeStart))
                    {
                        DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("Socket Failed Service unavailable!", false);
                        status = false;
                        break;
                    }
                }
                try
                {
                    // The newest request row for this token carries the executor's message; an
                    // empty string means no error.
                    url = $@"
                                SELECT top 1 [ReturnCommand]
                                        FROM [DealingRequest] 
                                     WHERE [WorkToken] = @token AND 
                                            RequestCode = {DSRequestCode.REQUEST}  
                                    order by DealingRequest_Key desc;";
                    parameters = new SqlParameter[] {
                            new SqlParameter("@token", SqlDbType.VarChar){Value = token }
                        };
                    // If the call or ToString throws, for example on a NULL result, the catch
                    // clears the stored result and status keeps its value.
                    string msg_error = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj(url, 0, parameters).ToString();
                    if (msg_error != "")
                    {
                        // The executor's message becomes the run's result text with false as
                        // second argument, and the wait reports failure.
                        DatabaseObjects.LoadControl.RefreshControl.SetMessageResult(msg_error, false);
                        status = false;
                    }
                }
                catch
                {
                    DatabaseObjects.LoadControl.RefreshControl.ClearResult();
                }
            }

            parameters = new SqlParameter[] {
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200){Value = _Instance.Trim() }
            };
            url = $@"
                            Declare @ProcessRunID BigInt = {iInstance}, 
                                    @RequestCode Int = {DSRequestCode.REQUEST},@Executor_PID Int = {DSConstantArea.EnvrmProcessID},
                                    @RCodeError Int = {DSReturnCode.ERROR}, @RCodeCompleted Int = {DSReturnCode.COMPLETED},
                                    @RCodeWait Int = {DSReturnCode.WAIT},@RCodeProcessing Int = {DSReturnCode.PROCESSING},
                                    @SCodeCompleted Int = {DSStatusCode.INACTIVE},@SCodeProcessing Int = {DSStatusCode.ACTIVE};";

            if (status)
            {
                url += $@"
                             ----- Socket process Completed Success!
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                            SET ReturnCode = CASE COALESCE(ReturnCode,@RCodeCompleted)  
                                                                    WHEN  @RCodeProcessing  THEN @RCodeCompleted
                                                                    WHEN  @RCodeWait  THEN @RCodeCompleted
                                                                    Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                             End 
                                        From [DealingProtocol] 
                                            Where [ProcessRunID] = @ProcessRunID;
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
                                            Where [ProcessRunID] = @ProcessRunID AND 
                                                    [RequestCode] = @RequestCode and 
                                                    [Status] = @SCodeProcessing;";
            }
            else
            {
                url += $@"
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
                                            Where [ProcessRunID] = @ProcessRunID AND
                                                    RequestCode = @RequestCode and 
                                                    [Status] = @SCodeProcessing;";
            }
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters);
            DSInstanceControl.WatchDog_Notify = "";
            return status;
        }
        // Ping Device Agent
        // ' Verifica se o Servidor está Ok
        public static bool PingAgent(int agKey)
        {
            // Online means the agent's LastRun is less than 10 seconds old. A NULL LastRun is
            // replaced by now minus one day, about 86400 seconds, so such an agent reads as
            // offline.
            return DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                Select CASE WHEN (DATEDIFF(ss, COALESCE(LastRun, GETDATE() -1), GETDATE()) < 10) 
                                       THEN 1  
                                       ELSE 0  
                                       END  as IsOnline  
                                            FROM [AgentDevice] 
                                                    Where AgentDevice_Key = {agKey};") == 1;
        }

        // ' Verifica se o Servidor está Ok
        public static bool RPingAgent(int agKey)
        {
            // Pings up to 10 times, sleeping DefaultTimeThreadSleepLong after each failed try, the
            // last one included, and returns on the first success. -1 means the master device, and
            // a query exception counts as offline for that try.
            if (agKey == -1)
            {
                agKey = DSUtil.MasterDevicePK;
            }

            // When the agent's recorded version differs from this program's ETLVersion, the agent
            // device data is reloaded before pinging.
            if (DSConstantArea.ETLVersion != DSUtil.DSGetDeviceVersion(agKey))
            {
                Default.GetAgentDevice();
            }
            bool Rtrn = false;
            for (int count = 0; count < 10; count++)
            {
                try
                {
                    Rtrn = PingAgent(agKey);
                }
                catch
                {
                    Rtrn = false;
                }
                if (Rtrn)
                {
                    break;
                }
                try
                {
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                }
                catch
                {
                }
            }
            return Rtrn;
        }

        // ' Verifica se o a comunicacao com Socket esta OK
        public static bool SocketTalkProcessIsOn(long iInstance, DateTime LocalTimeStart)
        {

            // Checks that the remote executor of a running request still answers: it finds the
            // waiting or processing protocol's device and PID, sends a talk protocol to that
            // device and waits for its request to leave WAIT and PROCESSING; a negative result
            // fails the run through SocketReturnAbsenceClosure. With nothing running, or when the
            // executor is this device, it returns true.
            int aKey = 0;
            string PId = "";
            bool rtn = true;

            // Local clock here, unlike the database clock used by the wait loops.
            DateTime now = DateTime.Now;
            TimeSpan diffInSeconds = now.Subtract(LocalTimeStart);
            string url;
            // Nothing is checked until AgentRemoteTimeout minutes have passed since
            // LocalTimeStart; before that the answer is always true.
            if (diffInSeconds.TotalMinutes > DSConstantArea.AgentRemoteTimeout)
            {
                if (aKey > 0 && Default.IsDeviceHere(aKey))
                {
                    return rtn;
                }

                // aKey is still 0 here, so the running check covers every device of the run.
                if (IsRequestRunning(iInstance, aKey))
                {
                    // Reads device|PID|protocol key from a matching protocol into one string; an
                    // empty result means none is waiting or processing.
                    url = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($@"
                            Declare @Return varchar(50) = '';
                            SELECT top 1  @Return = CONCAT([AgentDevice_Key], '|', [PID] , '|', DealingProtocol_Key)  FROM [DealingProtocol]
                              where [ProcessRunID] = {iInstance} and 
                                (Status = {DSReturnCode.WAIT} or Status = {DSReturnCode.PROCESSING})
                              Order by 1 Desc
                            Select @Return;");

                    if (string.IsNullOrEmpty(url))
                    {
                        return rtn;
                    }

                    string[] ret = url.Split('|');
                    try
                    {
                        aKey = int.Parse(ret[0]);
                        // Reading the third part throws when the text has fewer than three parts,
                        // so a malformed reply returns true through the catch.
                        _ = ret[2];
                        PId = ret[1];
                    }
                    catch
                    {
                        return rtn;
                    }
                    // A local executor needs no talk check.
                    if (Default.IsDeviceHere(aKey))
                    {
                        return rtn;
                    }

                    long ProtocolIn = -1;
                    // Behavior 1 also queues an AgentProtocol row for the executor's device. The
                    // '% PID%' pattern lets AddProtocol delete an earlier talk protocol for the
                    // same PID, since its command line '-e ... -tk PID' contains ' PID'.
                    ProtocolIn = AddProtocol(1, 14,
                        DSReturnCode.WAIT,
                        0, 0, aKey, DSUtil.DSWSFullName(aKey), "talk" + PId, "% " + PId + "%",
                        "-e " + Default.vEntity_EntityID + " -tk " + PId
                        );
                    if (ProtocolIn > 0)
                    {
                        // Blocks until the talk request leaves WAIT and PROCESSING; this loop has
                        // no time limit of its own.
                        while (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE [DealingProtocol_Key] = {ProtocolIn} And ReturnCode IN ( {DSReturnCode.WAIT} , {DSReturnCode.PROCESSING});") == 1)
                        {
                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                        }
                        // A negative ReturnCode on the talk request means the executor did not
                        // answer: the error is recorded and the run is closed.
                        if (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@"
                                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE [DealingProtocol_Key] = {ProtocolIn} And ReturnCode < {0};") == 1)
                        {
                            string errM = "Remote server with no return.";
                            DatabaseObjects.LoadControl.RefreshControl.SetMessageResult($"[DS ERROR: 06001,{DSToolkitBase.LineNumber()}] {errM}", true);
                            SocketReturnAbsenceClosure(iInstance);
                            rtn = false;
                        }
                    }
                    return rtn;
                }
            }
            return rtn;
        }

        // ' Cancela o processo por solicitação do usuário
        public static void SocketProcessEnd(long iInstance)
        {
            // User cancel: every request of the run gets ReturnCode -1, End_This_PID set to its
            // own PID, End_All_PID 1 and an abort message, which IsRequestCanceled then reports.
            // The token is cancelled only after the UPDATE succeeds; on an error nothing is
            // cancelled.
            string url;
            try
            {
                url = $@"
                                    Declare @ProcessRunID BigInt = {iInstance}, 
                                        @RCodeError Int = {-1}, 
                                        @RCodeProcessing Int = {1};

                                    ----- Socket Operation Aborted By User!
                                    Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)  
                                            SET [ReturnCode] = @RCodeError,
                                                [End_This_PID] = [PID], End_All_PID = 1, 
                                                [ReturnCommand] = 'Operation Aborted By User (Socket)!' 
                                         From [DealingRequest] WHERE ProcessRunID = @ProcessRunID;";
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null);
                Default.cancelToken.Cancel();
            }
            catch
            {

            }
        }



        /// <summary>
        /// Closes the run when the remote executor stopped answering: all requests of
        /// DSInstanceControl.DSProcessRunID get ReturnCode -1, End_This_PID set to the executor PID
        /// or, if NULL, the demandant PID, and an explanatory text; then the token is cancelled and
        /// ETLExit is called with WaitingTimeout.
        /// </summary>
        public static void SocketReturnAbsenceClosure(long iInstance)
        {
            string url;
            try
            {
                url = $@"
                                    ----- Socket Operation closing absence of communication with remote socket!
                                    Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)  
                                            SET [ReturnCode] = {-1},
                                                [End_This_PID] = COALESCE([PID],[Demandant_PID]) , 
                                                [ReturnCommand] = 'Operation closing absence of communication with remote socket!' 
                                         From [DealingRequest] WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID};";
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null);
                Default.cancelToken.Cancel();
                Default.ETLExit(0, DSConstantArea.ExetTypeExit.WaitingTimeout);
            }
            catch
            {

            }
        }

        // Atualizar linhas 
        public static void Updtline(int ObjectStats_Key, int RCount, string sTitle = "")
        {
            // Raises RecCount for one ObjectStats row and never lowers it: the update applies only
            // when the stored count is NULL or smaller. Example: stored 500 with RCount 300 leaves
            // the row; RCount 800 writes 800. UpdatedAt is refreshed only for a positive count,
            // and ObjectName only when sTitle is given. The push and cancellation check follow
            // whether or not a row changed.
            try
            {
                // Only the title travels as a parameter; the count and key are inlined integers.
                SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@ObjectName", SqlDbType.VarChar, 200){Value = sTitle ?? "" }
                };
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery($@"
            -- Updtline ObjectStats [RecCount] = {RCount}
            UPDATE [zLog_ObjectStats]  WITH (ROWLOCK, UPDLOCK)
                SET [RecCount] = {RCount}
                    {(RCount > 0 ? ", [UpdatedAt] = Getdate()" : "")}
                    {(string.IsNullOrEmpty(sTitle) ? "" : ",[ObjectName] = @ObjectName")}
                    From [zLog_ObjectStats]
                            WHERE [zLog_ObjectStats_Key] = {ObjectStats_Key} and ([RecCount] is null OR [RecCount] < {RCount});",
DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                    DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                    DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters);

                // The snapshot is pushed for this one row key.
                dSJobProgressNews = new DSJobProgressNews(
                    $"[zLog_ObjectStats_Key] = {ObjectStats_Key}",
                    DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings);
                Default.SendToWebsocket(dSJobProgressNews);

                CheckSocketProcessEnd(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);
            }
            catch
            {
            }
        }
        // ####################################################
        #region PelvoTor
        public static void ReplaceInstance(string Instance, string OInstance)
        {
            try
            {
                // Renames a RunID on all ObjectStats rows that carry the old one and stamps
                // UpdatedAt; the EXISTS probe skips the locking update when no row matches. Errors
                // are swallowed.
                string url = $@"  -- Replace Instance ObjectStats @RefreshRunID, UpdatedAt
                            If Exists(select top(1) 1 from [zLog_ObjectStats] WITH (NOLOCK) WHERE [RefreshRunID] = @RefreshRunID_old)
                                    UPDATE [zLog_ObjectStats]  WITH (ROWLOCK, UPDLOCK)
                                            SET [RefreshRunID] = @RefreshRunID,
                                                [UpdatedAt] = Getdate() 
                                       from [zLog_ObjectStats] 
                                            WHERE [RefreshRunID] = @RefreshRunID_old;";

                SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200){Value = Instance},
                    new SqlParameter("@RefreshRunID_old", SqlDbType.NVarChar, 200){Value = OInstance }
                };
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url,
                    DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                    DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                    DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Closes or updates this entity's protocol rows: AgentProtocol (by remembered key, or by
        /// entity, optional device and object) and DealingProtocol (by remembered key, or by entity
        /// and object), then clears PID and end flags on up to 100 finished rows of each table
        /// marked End_All_PID. The ReturnCode argument chooses how ReturnCode and Status are
        /// written.
        /// </summary>
        public static void UpdateStatusProtocol(int PRequestCode, int ObjectType = 0, int ObjectCode = 0, int AgentDevice_Key = 0, int ReturnCode = 0, string Return = "")
        {
            string writeState = "";
            // The case labels are constants from different classes; C# requires them to hold
            // distinct values, so exactly one branch runs. In the first three branches a row that
            // already holds ERROR keeps ERROR.
            switch (ReturnCode)
            {
                case DSReturnCode.ERROR:
                    // Error: the new code is written unless the row already holds ERROR, and
                    // Status becomes INACTIVE.
                    writeState = $@"ReturnCode = CASE 
                                            WHEN COALESCE(ReturnCode,{0}) = {DSReturnCode.ERROR}
                                            THEN {DSReturnCode.ERROR} 
                                            ELSE {ReturnCode} 
                                            END, 
                                    [Status] =  {DSStatusCode.INACTIVE}";
                    break;
                case DSStatusCode.INACTIVE: // fechar
                    // Close: like the error branch, but Status takes the ReturnCode value itself.
                    writeState = $@"ReturnCode = CASE 
                                            WHEN COALESCE(ReturnCode,{0}) = {DSReturnCode.ERROR}
                                            THEN {DSReturnCode.ERROR} 
                                            ELSE {ReturnCode} 
                                            END, 
                                      [Status] =  {ReturnCode}";
                    break;

                case DSReturnCode.WAIT:
                    // Wait: ReturnCode becomes the INACTIVE value unless already ERROR, and Status
                    // becomes INACTIVE.
                    writeState = $@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) = {DSReturnCode.ERROR}
                                    THEN {DSReturnCode.ERROR} 
                                    ELSE {DSStatusCode.INACTIVE} 
                                    END, [Status] =  {DSStatusCode.INACTIVE}";
                    break;

                default:
                    // Any other code overwrites only a positive stored code; zero or negative
                    // stays and NULL takes the new value. Example with new code 3: stored 1 gives
                    // 3, stored 0 stays 0, NULL gives 3.
                    writeState = $@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) > {0} 
                                        THEN {ReturnCode} 
                                        else COALESCE(ReturnCode,{ReturnCode})  
                                        end, [Status] =  {ReturnCode}";
                    break;
            }
            // 3 Enabled = 2 Disabled
            string url = $@"-- Clear Agent Protocol General Protocol Closing Object = {ObjectType}: {ObjectCode} 
                         UPDATE [AgentProtocol] WITH (ROWLOCK,  UPDLOCK)
                                        SET [Comment] = CASE WHEN [Status] = {3} 
                                                        THEN [Comment] + ' Enabled' 
                                                    ELSE 
                                                        'R{DSToolkitBase.LineNumber()}|1|{DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey}' 
                                                    End,   
			                            [Enabled] = CASE WHEN [Status] = {3} AND
                                                                  [RequestCode]<> {2} 
                                                            THEN {0} 
                                                            ELSE [Enabled] 
                                                        End, 
			                            [Status] = CASE WHEN [PID] IS NULL AND 
                                                                 [RequestCode] = {2} 
                                                            THEN {3} ELSE [Status] 
                                                        End,
                                            [PID] = CASE WHEN [PID] IS NULL
                                                        THEN  {DSConstantArea.EnvrmProcessID} ELSE [PID] 
                                                        End
                                From [AgentProtocol] WHERE 
                          {(DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey > 0 ? $@"
                                                    [AgentProtocol_Key] = {DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey} And [Enabled] = 1 " : $@"
                                                    [Entity_Key] = {Default.vEntity_Key} And [Enabled] = 1
                            " + (AgentDevice_Key > 0 ? $@" and  
                                                    [AgentDevice_Key] = {AgentDevice_Key}" : "")
                            + @"

                            " + (ObjectCode > 0 ? $@" and 
                                                    [RequestCode] = {PRequestCode} and 
                                                    [ObjectID] = {ObjectCode} And 
                                                    [ObjectType] = {ObjectType}" : ""))}

                          UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                SET {writeState}
                                    {(!string.IsNullOrEmpty(Return) ? ",[Return] =  @Return " : "")},
                                    PID = COALESCE(PID,{DSConstantArea.EnvrmProcessID})
                                     From [DealingProtocol] WHERE  {(DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey}" : $@"
                                        [Entity_Key] = {Default.vEntity_Key}" + (ObjectCode > 0 ? $@" and 
                                        [RequestCode] = {PRequestCode} and 
                                        [ObjectID] = {ObjectCode} And 
                                        [ObjectType] = {ObjectType}" : ""))};";

            // Appended cleanup: for at most 100 rows per table with End_All_PID 1 and ReturnCode
            // ERROR or COMPLETED, PID and both end flags are cleared, and READPAST skips rows
            // other sessions hold. In the AgentProtocol UPDATE above, every CASE reads the row's
            // values before the update, so the Status tests see the old Status.
            url += $@"

                            GO;

                            UPDATE TOP (100) [AgentProtocol] WITH (ROWLOCK, READPAST, UPDLOCK)
                                SET [PID] = NULL , [End_This_PID] = NULL,  End_All_PID  = NULL 
                                From [AgentProtocol] 
                                    WHERE End_All_PID  =  1 And 
                                            [ReturnCode] in ({DSReturnCode.ERROR}, {DSReturnCode.COMPLETED});

                            UPDATE TOP (100) [DealingProtocol] WITH (ROWLOCK, READPAST, UPDLOCK)
                                SET [PID] = NULL , [End_This_PID] = NULL,  End_All_PID  = NULL 
                                From [DealingProtocol] 
                                    WHERE End_All_PID  =  1 And 
                                            [ReturnCode] in ({DSReturnCode.ERROR}, {DSReturnCode.COMPLETED});";

            // @Return feeds the optional [Return] assignment, which is written only when Return is
            // non-empty.
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old},
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID},
                new SqlParameter("@Return", SqlDbType.NVarChar){Value = Return }
            };

            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url,
                    DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                    DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                    DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters);
        }
        /// <summary>
        /// Variant of UpdateStatusProtocol for a RequestCommand: without remembered keys,
        /// AgentProtocol rows are filtered by entity, optional device, RequestCode equal to
        /// ObjectCode and optional Job_Key, and DealingProtocol rows by entity, RequestCode and a
        /// LIKE on RequestCommand. Its cleanup treats any code at or above COMPLETED, or ERROR, as
        /// finished.
        /// </summary>
        public static void ClearAgentProtocol(string RequestCommand, int ObjectCode = 0, int AgentDevice_Key = 0, int Jobkey = 0, int ReturnCode = 0, string Return = "")
        {
            string writeState = "";
            // Same four ways of writing ReturnCode and Status as in UpdateStatusProtocol.
            switch (ReturnCode)
            {
                case DSReturnCode.ERROR:
                    writeState = $@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) = {DSReturnCode.ERROR}
                                    THEN {DSReturnCode.ERROR} 
                                    ELSE {ReturnCode} 
                                    END, [Status] =  {DSStatusCode.INACTIVE}";
                    break;
                case DSStatusCode.INACTIVE: // fechar
                    writeState = $@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) = {DSReturnCode.ERROR}
                                    THEN {DSReturnCode.ERROR} 
                                    ELSE {ReturnCode} 
                                    END, [Status] =  {ReturnCode}";
                    break;
                case DSReturnCode.WAIT:
                    writeState = $@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) = {DSReturnCode.ERROR}
                                    THEN {DSReturnCode.ERROR} 
                                    ELSE {DSStatusCode.INACTIVE} 
                                    END, [Status] =  {DSStatusCode.INACTIVE}";
                    break;
                default:
                    writeState = $@"ReturnCode = CASE WHEN COALESCE(ReturnCode,{0}) > {0} 
                                        THEN {ReturnCode} 
                                        else COALESCE(ReturnCode,{ReturnCode})  
                                        end, [Status] =  {ReturnCode}";
                    break;
            }
            string url = $@"-- Clear Agent Protocol General Protocol Closing [ObjectCode] = {ObjectCode}
                         UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                        SET [Comment] = CASE WHEN [Status] = {3} 
                                                        THEN [Comment] + ' Enabled' 
                                                    ELSE 
                                                        'R{DSToolkitBase.LineNumber()}|1|{DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey}' 
                                                    End,   
			                            [Enabled] = CASE WHEN [Status] = {3} AND
                                                                  [RequestCode]<> {2} 
                                                            THEN {0} ELSE [Enabled] 
                                                        End, 
			                            [Status] = CASE WHEN [PID] IS NULL AND 
                                                                 [RequestCode] = {2} 
                                                            THEN {3} ELSE [Status] 
                                                        End,
                                            [PID] = CASE WHEN [PID] IS NULL
                                                        THEN  {DSConstantArea.EnvrmProcessID} ELSE [PID] 
                                                        End
                                From [AgentProtocol] WHERE 
                          {(DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey > 0 ? $@"
                            [AgentProtocol_Key] = {DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey} And [Enabled] = 1 " 
                            : $@"
                            [Entity_Key] = {Default.vEntity_Key} And [Enabled] = 1
                            " + (AgentDevice_Key > 0 ? $@" and [AgentDevice_Key] = {AgentDevice_Key}" : "")
                            + @"
                            " + (ObjectCode > 0 ? $@" and [RequestCode] = {ObjectCode}" : "") + @"
                            " + (Jobkey > 0 ? $@" and Job_Key = {Jobkey}" : ""))}
                          GO;
                          UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                SET {writeState}
                                    {(!string.IsNullOrEmpty(Return) ? ",[Return] =  @Return " : "")},
                                    PID = COALESCE(PID,{DSConstantArea.EnvrmProcessID})
                                     From [DealingProtocol] WHERE  {(DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey}" : $@"
                                        [Entity_Key] = {Default.vEntity_Key}" + (ObjectCode > 0 ? $@" and [RequestCode] = {ObjectCode}" : "") +
                                        (!string.IsNullOrEmpty(RequestCommand) ? $" and [RequestCommand] like @RequestCommand" : "") + ";"
                                        )};
                            GO;

                            UPDATE TOP (100) [AgentProtocol] WITH (ROWLOCK, READPAST, UPDLOCK)
                                SET [PID] = NULL , [End_This_PID] = NULL,  End_All_PID  = NULL 
                                From [AgentProtocol] 
                                    WHERE End_All_PID  =  1 And 
                                            ([ReturnCode] >= {DSReturnCode.COMPLETED} or 
                                            [ReturnCode] = {DSReturnCode.ERROR})  
                            GO;
                            UPDATE TOP (100) [DealingProtocol] WITH (ROWLOCK, READPAST, UPDLOCK)
                                SET [PID] = NULL , [End_This_PID] = NULL,  End_All_PID  = NULL 
                                From [DealingProtocol] 
                                    WHERE End_All_PID  =  1 And 
                                            ([ReturnCode] >= {DSReturnCode.COMPLETED} or 
                                            [ReturnCode] = {DSReturnCode.ERROR});";

            // @RequestCommand is the LIKE pattern, referenced only when RequestCommand is
            // non-empty.
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old},
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID},
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar){Value = RequestCommand },
                new SqlParameter("@Return", SqlDbType.NVarChar){Value = Return }
            };

            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url,
                    DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                    DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                    DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters);
        }
        #region Helpers

        /// <summary>
        /// Creates one DealingProtocol row for this entity and run and returns its identity key
        /// from SCOPE_IDENTITY. Earlier rows with the same request code, entity and RequestCommand
        /// LIKE sFindParameter are deleted first. Behavior 1 also inserts an AgentProtocol row
        /// unless a waiting one matches; behavior 3 starts a local instance with sParameter.
        /// </summary>
        public static long AddProtocol(int iBehavior_Code, int Request_Code, int Status_Code, int iObjectType, int iObjectID,
           int iAKey, string sDevice, string sReturn = "", string sFindParameter = "", string sParameter = "")
        {
            // The delete runs in blocks of SQLBlockSize1K rows until a pass deletes none, so each
            // DELETE statement touches at most that many rows.
            long Protocol = -1;
            // Return id processing line
            string url = $@"
                           Declare @Entity_Key Int = {Default.vEntity_Key}, @ProcessRunID BigInt = {DSInstanceControl.DSProcessRunID},  @Protocol_Key BigInt = 0, 
                               @Enabled  Int = {1},@PID Int = {DSConstantArea.EnvrmProcessID},@AgentDevice_Key int = {iAKey}, @StatusCode int = {Status_Code},
                               @RequestCode Int = {Request_Code}, @SCodeWait Int = {DSReturnCode.WAIT};
                            
                            WHILE (1 = 1)
                            BEGIN
                                Delete TOP({DatabaseObjects.LoadControl.RefreshControl.SQLBlockSize1K}) FROM [DealingProtocol] WITH (ROWLOCK) 
                                    Where [RequestCode] = @RequestCode and 
                                        [Entity_Key] = @Entity_Key and 
					                    [RequestCommand] like @FParameter;
                                IF @@ROWCOUNT = 0
                                    BREAK;
                            END
                                        
				            INSERT INTO [DealingProtocol]
						            ([Entity_Key], [EntityID], [User_Key], ObjectType ,ObjectID,DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], 
			                         [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],
                                     RefreshRunID,ProcessRunID,[LineOwnerID]) values
						            (@Entity_Key,@EntityID,{Default.vUser_Key} ,{iObjectType},{iObjectID}, NULL, @Return,Getdate(),Getdate(),Getdate(),
                                     @RequestCode,@RequestCommand,@AgentDevice_Key, @DeviceName,@StatusCode,@PID,@DDeviceName,
                                     @RefreshRunID,@ProcessRunID,'{DSConstantArea.OwnerId}');
                            SET @Protocol_Key = SCOPE_IDENTITY() 
                            SELECT @Protocol_Key;
                            ";

            // ParametersOut use to discovery Protocol_Key
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@EntityID", SqlDbType.NVarChar){Value = Default.vEntity_EntityID },
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar){Value = DSConstantArea.EnvrmFullNam },
                new SqlParameter("@DeviceName", SqlDbType.NVarChar){Value = sDevice },
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old},
                new SqlParameter("@Return", SqlDbType.NVarChar){Value = sReturn },
                new SqlParameter("@FParameter", SqlDbType.NVarChar){Value = sFindParameter },
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar){Value = sParameter }
            };
            // The AgentProtocol insert follows SELECT @Protocol_Key in the batch, so the scalar
            // read back is still the DealingProtocol key. It is skipped when a WAIT row for the
            // same request code, device and command pattern exists, and an empty user key is
            // written as 0.
            if (iBehavior_Code == 1)
            {
                url += @"
                            IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and 
                                                   [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @FParameter and Status = @SCodeWait) 
            	            INSERT INTO [AgentProtocol]
						                ([Entity_Key],[EntityID],Job_Key,[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],
                                                [AgentDevice_Key],[Status],[Enabled],RefreshRunID,ProcessRunID,[LineOwnerID],[User_Key]) values
						                (@Entity_Key,@EntityID,0,Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,
                                                @AgentDevice_Key,@StatusCode,@Enabled,@RefreshRunID,@ProcessRunID,'" + DSConstantArea.OwnerId + "'," + (string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key) + "); ";
            }

            Protocol = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(url, parameters);

            if (iBehavior_Code == 3)
            {
                // Behavior 3 launches the instance on this machine whether or not the insert
                // returned a key.
                DSWinOperatingSystem.StartDsInstance(sParameter);
            }

            return Protocol;
        }
        // ' Verifica se o processo indicado está em execução
        public static bool IsRunProcess(int ProcessID)
        {
            // True only when a process with this program's name has the given id; a process of
            // another program with that id does not count.
            Process[] processlist = Process.GetProcesses();
            string ProcessName = Process.GetCurrentProcess().ProcessName.ToString();

            for (int x = 0; x < processlist.Length; x++)
            {
                if (processlist[x].ProcessName == ProcessName)
                {
                    if (processlist[x].Id == ProcessID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Envia um comando ao serviço agente pela porta 13001 e devolve a resposta recebida.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string SendMessageToDSWS(string server, string cmd)
        {
            string responseDS = string.Empty;
            try
            {

                // Returns empty without connecting when the agent service is not running and its
                // recorded version is missing or, with dots removed, numerically below a fixed
                // minimum. When the service runs, or the version reaches that minimum, the send is
                // attempted.
                if (!DSAgentServiceControl.CheckIfAgentServiceIsRunning() && (string.IsNullOrEmpty(DSConstantArea.ServiceVersion) || int.Parse(DSConstantArea.ServiceVersion.Replace(".", "")) < 202601043))
                {
                    return responseDS;
                }
                int port = 13001;

                JavaScriptSerializer oJavaScriptSerializer = new JavaScriptSerializer();

                // The request id is the local time formatted yyMMddHHmmss and parsed as a 12-digit
                // number, so two sends within the same second share an id.
                var message = new DSMessage
                {
                    id = long.Parse(DateTime.Now.ToString("yyMMddHHmmss")),
                    type = "request",
                    to = "pelvotor.agent.service",
                    function = cmd,
                    parameters = ""
                };
                string jsonFilex = oJavaScriptSerializer.Serialize(message);

                // One connection per command: the JSON goes out as ASCII and the first read, at
                // most 256 bytes, is taken as the whole reply; anything the server sends after
                // that first read is not collected.
                using (TcpClient client = new TcpClient(server, port))
                {
                    // Encoding.ASCII replaces any non-ASCII character in the command with '?'.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(jsonFilex);

                    // Get a client stream for reading and writing.
                    NetworkStream stream = client.GetStream();

                    // Send the message to the connected TcpServer.
                    stream.Write(data, 0, data.Length);

                    // Receive the server response.

                    // Buffer to store the response bytes.
                    data = new Byte[256];

                    // Read the first batch of the TcpServer response bytes.
                    int bytes = stream.Read(data, 0, data.Length);
                    responseDS = System.Text.Encoding.ASCII.GetString(data, 0, bytes);
                }
            }
            catch (ArgumentNullException ex)
            {

                // Failures are logged as warnings and return the empty string, which StartProtocol
                // reads as not delivered.
                Default.DSUtilLog("ArgumentNullException: " + ex.Message + " - SendMessageToDSWS",
                        Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, LogMessageType.Warning, true, DSLog.bDebug_on, true);
            }
            catch (SocketException ex)
            {

                Default.DSUtilLog("SocketException: " + ex.Message + " - SendMessageToDSWS",
                        Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, LogMessageType.Warning, true, DSLog.bDebug_on, true);
            }
            catch (Exception ex)
            {

                Default.DSUtilLog("General Exception: " + ex.Message + " - SendMessageToDSWS",
                        Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, LogMessageType.Warning, true, DSLog.bDebug_on, true);
            }
            return responseDS;
        }
        /// <summary>
        /// Creates and stores a work token for this run and device, hands it to the web side only
        /// when the websocket is active, then starts a new instance with -pm and the ProcessRunID.
        /// Any failure is swallowed.
        /// </summary>
        public static void StartPreview(string _Instance, long iInstance, int DeviceKey, string Task_Title = "", long Protocol_Key = 0)
        {
            try
            {
                //Important: Initialize a new session controller to start a new session when preview
                DatabaseObjects.Model.WebCommunication webCommunication = new DatabaseObjects.Model.WebCommunication();
                string Token = webCommunication.CreateAndStoreWorkToken(_Instance, iInstance, DeviceKey, Task_Title, "", 20, Protocol_Key);
                if (DSConstantArea.webSocketActive)
                {
                    webCommunication.AccessPelvoTorWithToken(Token);
                }
                DSWinOperatingSystem.StartDsInstance($"-e {Default.vEntity_EntityID} -pm {iInstance}");

            }
            catch
            {

            }
        }
        /// <summary>
        /// Same sequence as StartPreview, but the new instance is started with -om.
        /// </summary>
        public static void StartProgressMonitor(string _Instance, long iInstance, int DeviceKey, string Task_Title = "", long Protocol_Key = 0)
        {
            try
            {

                DatabaseObjects.Model.WebCommunication webCommunication = new DatabaseObjects.Model.WebCommunication();
                string Token = webCommunication.CreateAndStoreWorkToken(_Instance, iInstance, DeviceKey, Task_Title, "", 20, Protocol_Key);
                if (DSConstantArea.webSocketActive)
                {
                    webCommunication.AccessPelvoTorWithToken(Token);
                }
                DSWinOperatingSystem.StartDsInstance($"-e {Default.vEntity_EntityID} -om {iInstance}");

            }
            catch
            {

            }
        }
        /// <summary>
        /// Registra o protocolo que abre uma nova instância no ambiente pretendido.
        /// </summary>
        /// <returns>Chave do protocolo criado, ou -1.</returns>
        public static long StartProtocol(long processRunID, bool ForceRunId, int iBehavior_Code, int Add_Activity, int Request_Code, int Status_Code, int iObjectType, int iObjectID,
           int iAKey, string sReturn = "", string sFindParameter = "", string sParameter = "", string ProcessTitle = "")
        {
            // Sequential counts protocols only once it is positive; at 0 it stays 0. Its value
            // goes into the DELETE filter and into the inserted rows.
            if (DatabaseObjects.LoadControl.RefreshControl.Sequential > 0)
            {
                DatabaseObjects.LoadControl.RefreshControl.Sequential++;
            }
            // The caller's RunID and ProcessRunID are saved and restored in finally, so the new
            // RunID set below is visible to other code only for the duration of this call.
            string OldRunID = DSInstanceControl.RunIDInstance_Old;
            long iInstance = DSInstanceControl.DSProcessRunID;
            string Instance = DSInstanceControl.RunIDInstance_Old;
            // Return id processing line
            long Protocol = -1;
            try
            {

                // A missing ProcessRunID on either side creates a new instance, and processRunID
                // takes its id.
                if (DSInstanceControl.DSProcessRunID == 0 || processRunID == 0)
                {
                    long x = DSInstanceControl.CreateInstance();
                    DSInstanceControl.DSProcessRunID = x;
                    processRunID = x;
                }


                // Default Request para o dispositivo demandante de execução
                string sInstance = DSInstanceControl.NewInstance();
                // Each protocol gets a fresh RunID, which becomes the RefreshRunID of the rows
                // written here.
                DSInstanceControl.RunIDInstance_Old = sInstance;
                Instance = sInstance;

                DSInstanceControl.DSProcessRunID = processRunID;
                DSInstanceControl.RunIDInstance_Old = Instance;

                // Local-execution entities always use behavior 3 (start here), and Status_Code is
                // forced to 0 whatever the caller passed.
                iBehavior_Code = Default.vEntity_LocalExecution ? 3 : iBehavior_Code;
                Status_Code = 0;
                string sDevice = DSUtil.DSWSFullName(iAKey);

                // ForceRunId adds -i with the ProcessRunID, plus -async and the thread limit in
                // async mode. Example: ProcessRunID 42 gives ' -i 42', or ' -i 42 -async 4' with a
                // limit of 4. Nothing is added when the argument is already present.
                if (ForceRunId)
                {
                    string fCmdArg = $@"-i {processRunID.ToString()}{(!DSConstantArea.bAsyncMode ? "" : $@" -async {DSConstantArea.DefaultAsyncThreadLimit}")}";
                    if (!string.IsNullOrEmpty(fCmdArg) && !sParameter.Contains(fCmdArg))
                    {
                        sParameter += " " + fCmdArg;
                    }
                }
                // sFindParameter is appended when missing, so the command line stored in
                // RequestCommand contains it.
                if (!string.IsNullOrEmpty(sFindParameter) && !sParameter.Contains(sFindParameter))
                {
                    sParameter += " " + sFindParameter;
                }
                // Tracing flags are passed on: -dtd for detailed tracking, else -dt; the ' -dt'
                // test also matches an existing -dtd, so neither is added twice. -dl follows
                // Lockup.
                if (DSLog.TrackerDet && !sParameter.Contains(" -dt"))
                {
                    sParameter += " -dtd";
                }
                else if (DSLog.Tracker && !sParameter.Contains(" -dt"))
                {
                    sParameter += " -dt";
                }
                if (DSLog.Lockup && !sParameter.Contains(" -dl"))
                {
                    sParameter += " -dl";
                }
                // Replaces a matching earlier protocol of this run, device, object, Sequential,
                // status and command pattern, then inserts the new one. Job_Key and DataSource_Key
                // get the object id only when the object is a job or a data source respectively.
                string url = $@"
                           Declare @Entity_Key Int = {(string.IsNullOrEmpty(Default.vEntity_Key) ? "0" : Default.vEntity_Key)}, 
                                @ProcessRunID BigInt = {processRunID},  @Protocol_Key BigInt = 0, 
                                @Enabled  Int = {1},@PID Int = {DSConstantArea.EnvrmProcessID},
                                @AgentDevice_Key int = {iAKey}, @StatusCode int = {Status_Code},
                                @RequestCode Int = {Request_Code};
                           
                            Delete 
                                FROM [DealingProtocol] WITH (ROWLOCK) 
                                Where ProcessRunID = @ProcessRunID and 
 						  		[AgentDevice_Key] = @AgentDevice_Key and
                                        [ObjectType] = {iObjectType} and
                                        [ObjectID] = {iObjectID} and
                                        [Sequential] = {DatabaseObjects.LoadControl.RefreshControl.Sequential} and
                                        [Status] = @StatusCode and
						        		[RequestCommand] like @FParameter;
                                        
						            INSERT INTO [DealingProtocol]
						                    ([Entity_Key], [EntityID], [User_Key], ObjectType ,ObjectID,[Sequential],
                                            Job_Key,DataSource_Key,
                                            [Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], 
                                        [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],
                                        [Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID,[LineOwnerID]) 
                                Values
						                    (@Entity_Key,@EntityID,{(string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key)} ,
                                            {iObjectType},{iObjectID}, {DatabaseObjects.LoadControl.RefreshControl.Sequential},
                                            {(iObjectType == (int)DSObjectType.Job ? $"{iObjectID}" : "NULL")}, 
                                            {(iObjectType == (int)DSObjectType.DataSource ? $"{iObjectID}" : "NULL")},
                                            @Return,Getdate(),Getdate(),Getdate(),
                                        @RequestCode,@RequestCommand,@AgentDevice_Key, @DeviceName,@StatusCode,
                                        @PID,@DDeviceName,@RefreshRunID,@ProcessRunID,'{DSConstantArea.OwnerId}');
                            SET @Protocol_Key = SCOPE_IDENTITY();
                            SELECT @Protocol_Key";

                // ParametersOut use to discovery Protocol_Key
                SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@EntityID", SqlDbType.NVarChar){Value =  string.IsNullOrEmpty(Default.vEntity_EntityID) ? "" : Default.vEntity_EntityID},
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar){Value = DSConstantArea.EnvrmFullNam },
                new SqlParameter("@DeviceName", SqlDbType.NVarChar){Value = sDevice },
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = Instance},
                new SqlParameter("@Return", SqlDbType.NVarChar){Value = sReturn },
                new SqlParameter("@FParameter", SqlDbType.NVarChar){Value = sFindParameter },
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar){Value = sParameter }
            };
                // Add_Activity 1 opens the progress monitor, only when ActiveMonitor is set, and 2
                // opens a preview; both start before the protocol row is written.
                switch (Add_Activity)
                {
                    case 0:
                        break;
                    case 1:
                        if (DSInstanceControl.ActiveMonitor)
                        {
                            StartProgressMonitor(Instance, processRunID, iAKey, ProcessTitle);
                        }
                        break;
                    case 2:
                        StartPreview(Instance, processRunID, iAKey, ProcessTitle);
                        break;
                }
                try
                {
                    // On success Protocol holds the new key and url is emptied, which tells the
                    // fallback below to start a fresh batch; on failure Protocol stays -1 and url
                    // keeps the full insert text.
                    string retrun = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(url, true, parameters);
                    Protocol = long.Parse(retrun);
                    url = "";
                }
                catch
                {

                }
                bool r = false;
                switch (iBehavior_Code)
                {
                    case 1:
                        try
                        {
                            // Behavior 1: a target that is this device first gets the command
                            // through the local agent service; any non-empty reply counts as
                            // delivered (r true), and then no AgentProtocol row is written.
                            if (DSConstantArea.EnvrmDeviceKey == iAKey)
                            {
                                r = (SendMessageToDSWS(IP_LOCAL, sParameter) != string.Empty);
                            }
                        }
                        catch (Exception ex)
                        {
                            r = false;
                            Default.DSUtilLog($"[DS ERROR : 1498.{DSToolkitBase.LineNumber()}] DSSocket.StartProtocol/ SendMessageToDSWS - {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, LogMessageType.Exception, true, false);
                        }

                        // Not delivered: warn when the device does not answer pings (only when an
                        // activity was requested), then queue the command as an AgentProtocol row
                        // for the agent to pick up.
                        if (!r)
                        {
                            if (Add_Activity != 0 && !RPingAgent(iAKey))
                            {
                                Default.DSUtilLog($"[Warning :  {DSToolkitBase.LineNumber()} ] The remote process could not initialize because the device({sDevice}) is offline. Check the device or network status.", "", DSConstantArea.ETLExecutableName, LogMessageType.Warning, true, false, false, DSConstantArea.IsActiveInterface);
                            }

                            // Builds the variable header again when url was emptied; otherwise the
                            // failed insert text is kept and the new statements follow it.
                            if (string.IsNullOrEmpty(url))
                            {
                                url = $@"Declare @Entity_Key Int = {(string.IsNullOrEmpty(Default.vEntity_Key) ? "0" : Default.vEntity_Key)}, 
                                @ProcessRunID BigInt = {processRunID},  @Protocol_Key BigInt = 0, 
                                @Enabled  Int = {1},@PID Int = {DSConstantArea.EnvrmProcessID},
                                @AgentDevice_Key int = {iAKey}, @StatusCode int = {Status_Code},
                                @RequestCode Int = {Request_Code},
                                @AgentProtocol_Key BigInt = 0";
                            }
                            else
                            {
                                url += @"
                                    Declare @AgentProtocol_Key BigInt = 0;";
                            }
                            // Inserts the AgentProtocol row unless an identical one with the same
                            // status exists, and links its key back to the DealingProtocol row
                            // through AgentProtocol_Key. Protocol is inlined, so it is -1 when the
                            // first insert failed.
                            url += $@"
                                    SET @Protocol_Key = {Protocol} ;
                                    IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) 
                                                        Where ProcessRunID = @ProcessRunID and 
                                                              ObjectID = {iObjectID} and
				  		  					  ObjectType = {iObjectType} and
                                                              [AgentDevice_Key] = @AgentDevice_Key and 
                                                              [RequestCommand] like @FParameter and 
                                                              [Sequential] = {DatabaseObjects.LoadControl.RefreshControl.Sequential} and
                                                              Status = @StatusCode) 
                                    Begin
                                        INSERT INTO [AgentProtocol]
                                                        ([Entity_Key],[EntityID], ObjectType ,ObjectID,[Sequential],
                                                        Job_Key,[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],[AgentDevice_Key],
                                                        [Status],[Enabled],RefreshRunID,ProcessRunID,[LineOwnerID],[User_Key]) values
                                                        (@Entity_Key,@EntityID,{iObjectType},{iObjectID},{DatabaseObjects.LoadControl.RefreshControl.Sequential},{(iObjectType == (int)DSObjectType.Job ? $"{iObjectID}" : "NULL")},
                                                        Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,@AgentDevice_Key,
                                                        @StatusCode,@Enabled,@RefreshRunID,@ProcessRunID,'{DSConstantArea.OwnerId}',{(string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key)})
                                        SET @AgentProtocol_Key = SCOPE_IDENTITY();
                                        -- DSSocket.Update AgentProtocol_Key
                                        UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                            SET AgentProtocol_Key = @AgentProtocol_Key
                                            From [DealingProtocol]  
                                            WHERE DealingProtocol_Key = @Protocol_Key
                                    End;";

                            // Trace of the handover: this device, the target device and the
                            // command line.
                            Default.DSUtilLog($@"Transferring Execution ControlDevice {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {sDevice}({iAKey})
                             Run -> {System.Windows.Forms.Application.ExecutablePath} with {sParameter}", sParameter, DSConstantArea.ETLExecutableName, LogMessageType.Trace, true, DSLog.bDebug_on);

                            Default.DSUtilLog((DSConstantArea.EnvrmDeviceKey == iAKey ? "" : "ETL by ") + DSSecurity.User_UserName + ": " + ProcessTitle + ", Run requested via the Agent Protocol(Transferring Execution : " + sFindParameter + "). ", "", DSConstantArea.ETLExecutableName, LogMessageType.Operation, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        }
                        else
                        {
                            Default.DSUtilLog((DSConstantArea.EnvrmDeviceKey == iAKey ? "" : "ETL by ") + DSSecurity.User_UserName + ": " + ProcessTitle + ", Run requested via Socket Service.(" + sFindParameter + ")", "", DSConstantArea.ETLExecutableName, LogMessageType.Operation, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        }

                        break;
                    // Behavior 3 starts the instance here directly with the full command line.
                    case 3:
                        Default.DSUtilLog(DSSecurity.User_UserName + ": " + ProcessTitle + ", Run requested via Self Instance.", "", DSConstantArea.ETLExecutableName, LogMessageType.Information, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        Default.DSUtilLog($@"Direct execution on this device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) ", sParameter, DSConstantArea.ETLExecutableName, LogMessageType.Debug, true, DSLog.bDebug_on, false);
                        DSWinOperatingSystem.StartDsInstance(sParameter);
                        break;
                }
                // The collected url runs whenever delivery through the local service did not
                // happen, with the same parameters as the first insert.
                if (!r)
                {
                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(url, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with all arguments; Protocol stays -1 if the insert had not
                // returned a key.
                Default.DSUtilLog($"[DS ERROR : 1497.{DSToolkitBase.LineNumber()}] DSSocket.StartProtocol - {ex.Message}",
                    $@"DSSocket.StartProtocol - {ex.Message}
Arguments : {Instance},{processRunID},{ForceRunId},{iBehavior_Code},
              {Add_Activity},{Request_Code},{Status_Code},
              {iObjectType},{iObjectID},{iAKey},
              {sReturn},
               CMD : {sFindParameter},
               FullCMD : {sParameter},
               Title: {ProcessTitle}
{Default.GetExceptionInformation(ex)}", DSConstantArea.ETLExecutableName);
            }
            finally
            {
                // Restores the saved run identity even after an exception.
                DSInstanceControl.RunIDInstance_Old = OldRunID;
                DSInstanceControl.DSProcessRunID = iInstance;
            }
            return Protocol;
        }


        #endregion
        #endregion
        #endregion
        /// <summary>
        /// Writes a timestamped trace line when Activete is true or DSLog.Tracker is on, and also
        /// logs it as a Tracker message whenever a job step id is set. Errors are swallowed, so
        /// tracing never breaks the caller.
        /// </summary>
        public static void LineTracker(string Message, int line = 0, bool Activete = false)
        {
            if (!Activete && DSLog.Tracker)
            {
                Activete = DSLog.Tracker;
            }
            try
            {
                if (Activete)
                {
                    Default.DSlogNow($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")} {DSInstanceControl.DSProcessRunID}    {Message} Line({line})", true);
                }
                // With a job step id set, the message also goes to the log as a Tracker entry even
                // when trace output is off.
                if (!string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_ID_Step))
                {
                    Default.DSUtilLog($"             Tracker: {Message} Line({line})",
                "_", DSConstantArea.ETLExecutableName, LogMessageType.Tracker, false, DSLog.bDebug_on);
                }
            }
            catch
            {
            }
        }// LineTracker
        // carried over from DSSocket.cs
        /// <summary>
        /// Records one object's step in zLog_ObjectStats. When no row of the run is still open, it
        /// closes the matching DealingRequest and DealingProtocol rows instead. It then pushes a
        /// snapshot to the monitor. Finalization closes the websocket; any other step checks for
        /// cancellation. Every exception is swallowed.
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
             // Unlike the first Update overload, Entity_Key and Instance come from the caller,
             // @Status is the raw ReturnStatus rather than KeepErrorStatus, the open-row probe
             // matches the trimmed RefreshRunID, the protocol closing matches RequestCommand LIKE
             // '% RunID%', and step 10 sets Status only when still NULL.
             long iInstance = DSInstanceControl.DSProcessRunID;
            try
            {
                if (Agentkey == -1)
                {
                        // Passed to @AgentDevice_Key with value of @Executor_PID in procedure 'USP_SocketUpdDealing'
                        Agentkey = MainConnector.DataWarehouse.WritingDevicePK;
                }
                // Built inside the try here, so a non-numeric Entity_Key, ObjectID or ObjectType,
                // or a null Instance, ends in the catch that disposes the websocket client.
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
                string sWhxUpd = "";
                try
                {
                    // The ownership test runs first and throws for a null or unknown ObjectID; the
                    // catch then calls CheckAllowed_access directly when the step and type
                    // qualify.
                    if (DSConstantArea.EnvrmDeviceKey == Default.dicDataSource[Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_DataSource_Key].vDataSource_AgentDevice_Key &&
                        Step < 9 && !string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1)
                    {
                        Default.CheckAllowed_access(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, ObjectName, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates);
                    }
                }
                catch (Exception)
                {
                    if (Step < 9 && !string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1)
                    {
                        Default.CheckAllowed_access(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, ObjectName, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates);
                    }
                }
                string sWhereUpd = string.Format(@"ProcessRunID = {0}  And 
                                            [ObjectID] = {1} And 
                                            [ObjectType] = {2}",
                                            DSInstanceControl.DSProcessRunID,
                                            string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectID,
                                            string.IsNullOrEmpty(ObjectID) ? "-1" : ObjectType);
                // RefreshControl.ObjectId is cast with (int), which throws when it is null; the
                // exception goes to the outer catch and no update runs.
                if (RefreshControl.ObjectType == 1 && Default.dicStatement[(int)RefreshControl.ObjectId].ObjectStats_Key > 0)
                {
                    sWhereUpd = string.Format(@"[zLog_ObjectStats_Key] = {0}",
                        Default.dicStatement[(int)RefreshControl.ObjectId].ObjectStats_Key);
                    if (ReturnStatus == -1) sWhxUpd = @", [RefreshCriteria] = CASE WHEN  COALESCE([RefreshCriteria],'') = ''  
                                                          THEN  @Return   
                                                          Else [RefreshCriteria] End ";
                }
                // Status 1 and the first-touch DTBegin start the SET list; steps 6 to 10 replace
                // it whole.
                sWhxUpd = ", Status = " + (1) + ", [DTBegin] =  COALESCE([DTBegin], Getdate())";
                switch (Step)
                {
                    case 1:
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
                    case 7:
                    case 8:
                        // Closing steps take Status from @Status, the raw ReturnStatus.
                        sWhxUpd = ",[DTSProcessed] = COALESCE(DTSProcessed, Getdate()),[DTEnd] = COALESCE(DTEnd, Getdate()), Status = @Status";
                        break;
                    case 9:
                        sWhxUpd = ",[ObjectName] = @ObjectName, [DTSProcessed] =  COALESCE(DTSProcessed,Getdate()),[DTEnd] = COALESCE(DTEnd, Getdate()),Status = @Status";
                        break;
                    case 10:
                        // Finalization keeps an existing Status and uses @Status only when NULL;
                        // the WHERE starts as the whole run on @AgentDevice_Key.
                        sWhxUpd = ",[DTEnd] = COALESCE(DTEnd, Getdate()), [DTSProcessed] = COALESCE(DTSProcessed, Getdate()), Status = COALESCE(Status,@Status)";
				        sWhereUpd = string.Format(@"ProcessRunID = {0} and AgentDevice_Key = @AgentDevice_Key;",
						    DSInstanceControl.DSProcessRunID);
                        try
                        {
                            if (RefreshControl.DicRefreshSteps.Count == 1)
                            {
                                foreach (var Steps in RefreshControl.DicRefreshSteps)
                                {
                                    // Object id and type go in as named parameters @ObjectID<key>
                                    // and @ObjectType<key>; an existing entry with that name is
                                    // updated rather than added a second time.
                                    int iform = sqlParameters.FindIndex(p => p.ParameterName == string.Format("@ObjectID{0}", Steps.Key));
                                    if (iform >= 0) sqlParameters[iform].Value = Steps.Value.ObjectID; else sqlParameters.Add(new SqlParameter(string.Format("@ObjectID{0}", Steps.Key), SqlDbType.Int) { Value = Steps.Value.ObjectID });
                                    iform = sqlParameters.FindIndex(p => p.ParameterName == string.Format("@ObjectType{0}", Steps.Key));
                                    if (iform >= 0) sqlParameters[iform].Value = Steps.Value.ObjectType; else sqlParameters.Add(new SqlParameter(string.Format("@ObjectType{0}", Steps.Key), SqlDbType.Int) { Value = Steps.Value.ObjectType });
                                    // Matches the single step's object, or any row of the run at
                                    // step 9.
                                    sWhereUpd = string.Format(@"ProcessRunID = {0} And 
                                            ([ObjectID] = @ObjectID{1} And [ObjectType] = @ObjectType{2} OR [Step] = {3})",
                                                DSInstanceControl.DSProcessRunID,
                                                Steps.Key,
                                                Steps.Key,
                                                9);
                                    break;
                                }
                            }
                            else
                            {
                                // An agent key of 0 covers the whole run; Agentkey here is the
                                // caller's value or the writing device key.
                                if (Agentkey == 0) sWhereUpd = String.Format(@"ProcessRunID = {0} ", DSInstanceControl.DSProcessRunID);
                                else
                                {
                                    sWhereUpd = String.Format(@"ProcessRunID = {0} And AgentDevice_Key = @AgentDevice_Key  ", DSInstanceControl.DSProcessRunID);
                                    // As in the first overload, the forced RunID lists every step
                                    // hosted on this machine, to be joined into one OR group.
                                    if (DSInstanceControl.RunIDInstance_Force == Instance && RefreshControl.DicRefreshSteps.Count > 0)
                                    {
                                        string sOr = " AND ( ";
                                        foreach (var Steps in RefreshControl.DicRefreshSteps)
                                        {
                                            int iAgentKey = Steps.Value.DeviceKey;
                                            if (iAgentKey == -1)
                                                iAgentKey = DSUtil.DSGetAgentMasterKey(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution);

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
                                    // Same ';'-to-OR join as in the first overload.
                                    if (sWhereUpd.EndsWith(";")) sWhereUpd = sWhereUpd.Trim(';').Replace(";", "OR") + ")";
                                }
                            }
                        }
                        catch { }
                        // The release passes the RunID text here, where the first overload passes
                        // the ProcessRunID.
                        if(!string.IsNullOrEmpty(ObjectType) && int.Parse(ObjectType) == 1) Default.ReleaseAccess_Allowed(Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Key, Instance, Default.dicStatement[int.Parse(ObjectID.ToString())].TablesAssociates);
                        break;
                }
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar){Value = Instance.Trim()},
                         new SqlParameter("@Return", SqlDbType.NVarChar){Value = ReturnError},
                         new SqlParameter("@FullRefreshRun_ID", SqlDbType.NVarChar,200) {Value = Instance},
                         new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = iInstance }
                };
                
                // Open-row probe by trimmed RunID: any row below step 10, with NULL counted as 0.
                var xKey = string.Format(@" -- DSSocket.Update Info
                                SELECT top(1) 1 as control FROM [zLog_ObjectStats]
                                        WITH (NOLOCK) 
                                    Where COALESCE([Step],0) < 10  and Trim(RefreshRunID) = @RefreshRunID");
                // No open row left: close the protocol found by this process and RunID pattern,
                // and the processing DwProccess requests of the run, with the error or success
                // variant.
                if (MainConnector.MetaDataSystem.ExecuteScalar(xKey, SQLParms) == 0)
                {
                    if (!String.IsNullOrEmpty(ReturnError))
                    {
                        // ReturnCode becomes 2 unless already negative, the same rule as the first
                        // overload; the error variant also stores [Return].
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
                    MainConnector.MetaDataSystem.ExecuteNonQuery(xKey, 
                                                                 DSConstantArea.DefaultCommandTimeout, 
                                                                 true, 
                                                                 true, 
                                                                 sqlParameters.ToArray());

                }
                else
                {
                    // Forward-only Step: a stored value above Step is kept, otherwise Step is
                    // written, with NULL counted as 0. Example: stored 7 with Step 4 keeps 7;
                    // stored 3 with Step 4 writes 4.
                    xKey = string.Format(@" -- DSSocket.Update ObjectStats Step({0}) 
                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                SET [Step] = CASE WHEN COALESCE([Step],0) > {1}
                                                THEN COALESCE([Step],0) 
                                                else 
                                                {2}
                                                end {3},[UpdatedAt] = Getdate() 
                                From [zLog_ObjectStats]  Where {4}; ", Step, Step, Step, sWhxUpd, sWhereUpd);
                    // Finalization also closes the run's requests taken by this process or by
                    // none.
                    if (Step == (int)DSEnumObjectsSteps.Finalization)
                    {
                        xKey += string.Format(@" -- DSSocket.Update Step(10) 
                            Update [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                    SET [ReturnCode] = COALESCE([ReturnCode],1),[Executor_PID]=@Executor_PID,[ReturnCommand]=NULL,[Status]=@Status,[UpdatedAt]=Getdate()
                                From [DealingRequest] WHERE ProcessRunID = {0} and ([Executor_PID]=@Executor_PID or [Executor_PID] is null);",
                              DSInstanceControl.DSProcessRunID);
                    }
                    // An error text marks matching protocols with the Error status code and the
                    // message.
                    if (!string.IsNullOrEmpty(ReturnError))
                    {
                        xKey += string.Format(@" -- DSSocket.Update With Failure 
                            Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                    SET ReturnCode = {0} , [Return] = @Return 
                                From [DealingProtocol]
                                WHERE [RequestCommand] like @RequestCommand and ([PID]=@Executor_PID or [PID] is null);",
                            (int)DSEnumDealingRequestCodeStatus.Error);
                    }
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
                    Step, Step, sWhxUpd, sWhereUpd), null) > 0)
                {
                    
                    dSJobProgressNews = new DSJobProgressNews(sWhereUpd,MainConnector.MetaDataSystem.ConnectionStrings);
                    Default.SendToWebsocket(dSJobProgressNews);
                }
                if (Step == (int)DSEnumObjectsSteps.Finalization)
                    DSWebSocket.GetInstance(ipConn).CloseConnection();
                else
                    CheckSocketProcessEnd(Entity_Key,
                                          Instance,
                                          iInstance);
            }
            catch
            {
                // Failures are swallowed after disposing the websocket client.
                try
                {
                    DSWebSocket.GetInstance(ipConn).clientWebSocket.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Moves every row of the given RunID, compared trimmed, that is still under step 10 to
        /// Finalization, with no condition on device or status.
        /// </summary>
        public static void CloseObjectControl(string RunIDInstance,
                                              long Instance = 0)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = RunIDInstance.Trim()},
                         new SqlParameter("@ProcessRunID", SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID }
            };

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
        /// Parameter set shared by the RunID-based checks: a null Instance becomes '', and a null
        /// ObjectID or ObjectType becomes DBNull, which matches no row in an = comparison.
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

        public static bool IsObjctFrozen(string Instance,
                                         long iInstance,
                                         string ObjectID,
                                         string ObjectType,
                                         int ObjectPK = 0)
        {
            // Frozen here means not begun with Status 0, or Status 1 at Step 1 to 8 idle past
            // TimeOutLockedSeconds measured from UpdatedAt only; a NULL UpdatedAt makes that
            // comparison unknown, so such a row is not frozen. Unlike FrozenDiagnostic, the
            // not-begun case has no age condition.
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

        public static bool IsObjctExist(string Instance,
                                        long iInstance,
                                        string ObjectID,
                                        string ObjectType,
                                        int ObjectPK = 0)
        {
            // By RunID and object, comparing RefreshRunID without TRIM, or by ObjectPK.
            if (ObjectPK == 0)
                return MainConnector.MetaDataSystem.ExecuteScalar("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE [RefreshRunID] = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType", ObjectStatsParms(Instance, ObjectID, ObjectType)) == 1;
            else
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE zLog_ObjectStats_Key = {0}", ObjectPK), null) == 1;
        }

        public static bool IsObjctCompleted(string Instance,
                                            long iInstance,
                                            string ObjectID,
                                            string ObjectType,
                                            int ObjectPK = 0)
        {
            // Completed means DTEnd is set or Step is exactly Finalization.
            if(ObjectPK == 0)
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE trim([RefreshRunID]) = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType AND (DTEnd IS NOT NULL OR Step = {0});",
                    (int)DSEnumObjectsSteps.Finalization), ObjectStatsParms(Instance.Trim(), ObjectID, ObjectType)) == 1;
            else
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE zLog_ObjectStats_Key = {0} AND (DTEnd IS NOT NULL OR Step = {1});", ObjectPK, (int)DSEnumObjectsSteps.Finalization), null) == 1;
        }

        public static bool IsObjctfailed(string Instance,
                                         long iInstance,
                                         string ObjectID,
                                         string ObjectType,
                                         int ObjectPK = 0)
        {
            // Failed means Status EndWithError or Step Finalization, so a normally finished row
            // also reports true.
            if(ObjectPK == 0)
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE trim([RefreshRunID]) = @RefreshRunID AND ObjectID = @ObjectID  AND  ObjectType = @ObjectType AND (Status = {0} OR Step = {1});",
                    (int)DSEnumObjectsStatus.EndWithError, (int)DSEnumObjectsSteps.Finalization), ObjectStatsParms(Instance.Trim(), ObjectID, ObjectType)) == 1;
            else
                return MainConnector.MetaDataSystem.ExecuteScalar(string.Format("Select 1 FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE zLog_ObjectStats_Key = {0} AND (Status = {1} OR Step = {2});", ObjectPK, (int)DSEnumObjectsStatus.EndWithError, (int)DSEnumObjectsSteps.Finalization), null) == 1;
        }

        public static bool IsProcessWaiting(string _Instance,
                                            long iInstance)
        {
            // Waiting while no executor has taken a request whose trimmed RequestRunID matches.
            string SQL =@"
                ----- Socket process IsProcessWaiting
                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID AND Executor_PID IS NULL;";
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar,200){Value = _Instance.Trim() }};
            return MainConnector.MetaDataSystem.ExecuteScalar(SQL, SQLParms) == 1;
        }

        public static bool IsProcessCanceled(string _Instance,
                                           long iInstance)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar,200){Value = _Instance.Trim() }};
            // Cancellation flags read by RequestRunID instead of ProcessRunID.
            return MainConnector.MetaDataSystem.ExecuteScalar(
                string.Format(@"
                -- Default.cancelToken.IsCancellationRequested
                Select 1 FROM [DealingRequest] WITH (NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID AND (End_All_PID = 1 or End_This_PID = 1);"), SQLParms) == 1;
        }

        public static bool IsProcessRunning(string _Instance,
                                            long iInstance)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar){Value = _Instance.Trim() }};
            // Running is ReturnCode 0 or 1 and started is any code outside that range, so for one
            // row the two are exclusive. Example: ReturnCode 2 or -1 is started, 1 is running,
            // NULL is neither.
            return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                ----- Socket process IsProcessRunning
                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID And ReturnCode BETWEEN 0 AND 1; "), SQLParms) == 1;
        }

        public static bool IsProcessStarted(string _Instance,
                                            long iInstance)
        {
            SqlParameter[] SQLParms = {
                         new SqlParameter("@RequestRunID", SqlDbType.NVarChar){Value = _Instance.Trim() }};
            return MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                ----- Socket process IsProcessStarted
                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE TRIM([RequestRunID]) = @RequestRunID And (ReturnCode < 0 or ReturnCode > 1);"), SQLParms) == 1;
        }

        public static bool SocketProcessWaitatEnd(DateTime LocalTimeStart,
                                                  string token,
                                                  string _Instance,
                                                  long iInstance,
                                                  bool status)
        {
            // Waits like the ProcessRunID overload but keyed by the trimmed RunID: the first sleep
            // is twice DefaultTimeThreadSleep, the timeout uses the local clock, and the executor
            // message is read only from rows with the Error status.
            System.Threading.Thread.Sleep(2 * DSConstantArea.DefaultTimeThreadSleep);
            while (!IsProcessCanceled(_Instance, iInstance))
            {
                if (IsProcessStarted(_Instance, iInstance)) break;
                System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                CheckSocketProcessEnd(Default.vEntity_Key, _Instance, iInstance);
                if (DateTime.Now.Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                {
                    status = false;
                    string sMsgSuport = $"Remote server with no return ({DSConstantArea.DefaultWaitingTimeMinutes} minutes wait).";

                    try
                    {
                        sMsgSuport = DSToolkitBase.DSQuotMarks(Default.dicStatement[RefreshControl.ObjectId.Value].vStatement_Name_Statement.Trim()) + ", " + sMsgSuport;

                    }
                    catch { ; }
                    RefreshControl.SetMessageResult(string.Format("[DS ERROR: DW404,{0}] {1}",
                            DSToolkitBase.LineNumber(774), sMsgSuport), true);
                    break;
                }
            }
            if (status)
            {

                while (IsProcessRunning(_Instance, iInstance))
                {
                    // The loop also stops when some request of the RunID reports started, meaning
                    // a code outside 0 and 1.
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
                    string sSql = string.Format(@"SELECT top 1 [ReturnCommand]  FROM [DealingRequest] WHERE [WorkToken] = @token AND RequestCode = {0} And [Status] = {1} order by DealingRequest_Key desc;",
                                   (int)DSEnumDealingRequestCode.DwProccess, (int)DSEnumDealingRequestCodeStatus.Error);
                    SqlParameter[] SQLParms = {
                                        new SqlParameter("@token", SqlDbType.VarChar){Value = token}
                    };
                    string sMsgSuport = MainConnector.MetaDataSystem.ExecuteScalar_Obj(sSql, 0, SQLParms).ToString();
                    if (sMsgSuport != "")
                        RefreshControl.SetMessageResult(sMsgSuport, false);
                }
                catch
                {
                    RefreshControl.ClearResult();
                }
            }

            SqlParameter[] SQLParm = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = _Instance.Trim()}
                    };
            // The variable names match the ProcessRunID overload, but their values come from
            // DSEnumDealingRequestCodeStatus here.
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
                // Success and failure write the same codes as the ProcessRunID overload, but rows
                // are matched by RefreshRunID for protocols and by trimmed RequestRunID for
                // requests.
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
            MainConnector.MetaDataSystem.ExecuteNonQuery(SQLf, DSConstantArea.DefaultCommandTimeout, true, true, SQLParm);
            // Clears the watchdog note held in CTL_UI_WDogNotify.
            DSInstanceControl.CTL_UI_WDogNotify = "";
            return status;

        }

        public static bool SocketTalkProcessIsOn(string Instance,
                                                long iInstance,
                                                DateTime LocalTimeStart)
        {
            int iAdm = 0;
            string sprotocol = "";
            bool bCstatus = true;
            DateTime ldCalcV = DateTime.Now;
            // Same talk check as the ProcessRunID overload, with the running test by RunID and the
            // agent's name from DSAgentFullName.
            if (ldCalcV.Subtract(LocalTimeStart).TotalMinutes
                > DSConstantArea.AgentRemoteTimeout)
            {
                if (iAdm > 0 && Default.IsDeviceHere(iAdm, true))
                    return bCstatus;
                if (IsProcessRunning(Instance, iInstance))
                {
                    string sExecutor = MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format(@"
                            Declare @Return varchar(50) = '';
                            SELECT top 1  @Return = CONCAT([AgentDevice_Key], '|', [PID] , '|', DealingProtocol_Key)  FROM [DealingProtocol]
                              where [ProcessRunID] = {0} and 
                                (Status = {1} or Status = {2})
                              Order by 1 Desc
                            Select @Return;", iInstance, (int)DSEnumDealingRequestCodeStatus.Wait, (int)DSEnumDealingRequestCodeStatus.Proccessing), true);
                    if (string.IsNullOrEmpty(sExecutor)) return bCstatus;
                    string[] Devices = sExecutor.Split('|');
                    try
                    {
                        iAdm = int.Parse(Devices[0]);
                        _ = Devices[2];
                        sprotocol = Devices[1];
                    }
                    catch { return bCstatus; }

                    if (Default.IsDeviceHere(iAdm, true))
                        return bCstatus;
                    long IDDP = -1;
                    // Same talk protocol as the ProcessRunID overload, with the desktoplnvoke
                    // request code and status 0.
                    IDDP = AddProtocol(1, (int)DSEnumDealingRequestCode.desktoplnvoke, 0, 0, 0, iAdm,
                        DSUtil.DSAgentFullName(iAdm),
                        "talk" + sprotocol,
                        "% " + sprotocol + "%",
                        "-e " + Default.vEntity_EntityID +
                        " -tk " + sprotocol);
                    if (IDDP > 0)
                    {
                        while (MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE [DealingProtocol_Key] = {0} And ReturnCode BETWEEN 0 AND 1;", IDDP), null) == 1)
                        {
                            System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                        }
                        if (MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                Select 1 FROM [DealingRequest] WITH(NOLOCK) WHERE [DealingProtocol_Key] = {0} And ReturnCode < 0;", IDDP), null) == 1)
                        {
                            string sMsgSuportT = "Remote server with no return.";
                            RefreshControl.SetMessageResult(string.Format("[DS ERROR: 06001,{0}] {1}",
                                                    DSToolkitBase.LineNumber(952), sMsgSuportT), true);
                            // Closes the run by RunID.
                            SocketReturnAbsenceClosure(Instance, iInstance);
                            bCstatus = false;
                        }
                    }
                    return bCstatus;
                }
            }
            return bCstatus;
        }

        public static void SocketProcessEnd(string Instance,
                                            long iInstance)
        {
            try
            {
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){Value = Instance.Trim()}
                    };

                // Marks the requests of the trimmed RequestRunID as Error with the abort text and
                // End_This_PID set to the Proccessing code value, then cancels the token; errors
                // are swallowed.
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
                Default.cancelToken.Cancel();
            }
            catch
            {
                ;
            }
        }

		public static void SocketReturnAbsenceClosure(string Instance,
                                                        long iInstance)
        {
            try
            {
                SqlParameter[] SQLParms = {
                         new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200){ Value = Instance.Trim() }
                    };

                // Requests of the RunID get the Error code and End_This_PID from the executor or
                // demandant PID; then the token is cancelled and ETLExit is called without
                // arguments.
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

        public static void Updtline(int ObjectStats_Key,
                                    int RCount)
        {
            try
            {
                // Same forward-only RecCount rule as the three-argument overload, but UpdatedAt is
                // always refreshed when the row qualifies, including RCount 0 on a NULL count.
                MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(
                                                @" 
            -- Updtline ObjectStats [RecCount] = {0}
            UPDATE [zLog_ObjectStats]  WITH (ROWLOCK, UPDLOCK) SET [RecCount] = {1},[UpdatedAt] = Getdate() 
                    From [zLog_ObjectStats] 
                            WHERE [zLog_ObjectStats_Key] = {2} and ([RecCount] is null OR [RecCount] < {3});",
                                                RCount,RCount, ObjectStats_Key, RCount),
                                                DSConstantArea.DefaultCommandTimeout, true, true);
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
    }
}
