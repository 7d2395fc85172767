/*
 * Serves agent requests against the metadata database. It lists a data warehouse's views into the
 * process's [DealingProtocol] row, and it creates or resets the round-trip [AgentProtocol] row for
 * the selected entity and job. It also emails the entity's notification address about an outdated
 * job request, opens the log and preview dialogs, and runs a statement preview whose JSON result
 * is written back through DSSocket.ClearAgentProtocol. The routines share static state held in
 * Default, RefreshControl, DSSecurity and DSInstanceControl, such as vEntity_Key, the active job
 * key and the process run IDs, so those must be set before a routine runs. Routines that read
 * dicStatement call DSMetaData.Load(false) before the lookup.
 */
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using EvveRo.GALVAZA.Mains;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Data.SqlClient;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using File = System.IO.File;
using List = System.Collections.Generic.List<string>;
using Version = System.Version;

namespace EvveRo
{
    public static partial class Default
    {
        #region Routine

        private static void CreateView(string argString)
        {
            try
            {
                MainConnector.MetaDataSystem.ExecuteNonQuery("",
                                                        MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                                        MainConnector.MetaDataSystem.LogOn,
                                                        MainConnector.MetaDataSystem.RetryCommand_On);
            }
            catch (Exception ex)
            {
                // Failures are logged with the exception details and not rethrown, so the caller
                // carries on.
                DSUtilLog("[DS ERROR: ERL 20," + DSToolkitBase.LineNumber() + "] - CreateView - " + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, false, 0, 0);
            }
        }

        /// <summary>
        /// Finds the entity's data warehouse key, activates the warehouse, serializes its views to
        /// JSON and stores that text in the [DealingProtocol] row of ProcessId.
        /// </summary>
        private static void GetDwViews(int Entity_Key, long ProcessId)
        {
            // Both values go into shared static fields rather than locals, and they are set before
            // ActivateDataWarehouse is called. Entity_Key is an int, so the text joined into the
            // query is always a plain number.
            vEntity_Key = Entity_Key.ToString();

            vUser_DataWarehouse_Key =
                     MainConnector.MetaDataSystem.ExecuteScalar_String(@"SELECT [DataWarehouse_Key]
                                         FROM [Entity] WHERE [Entity_Key] = " + vEntity_Key);


            ActivateDataWarehouse();

            // The views are read through MainConnector.DataWarehouse's connection strings, so this
            // step depends on the activation just above.
            var js = JsonConvert.SerializeObject(DSCSqlServerMetaData.GetDwViews(MainConnector.DataWarehouse.ConnectionStrings));

            // ReturnCode and Status are both written as 2. The JSON passes through DSQuotMarks
            // before it is placed between the single quotes of the [Return] literal.
            MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"UPDATE [DealingProtocol]
                                               SET 
                                                   [ReturnCode] = {0},
                                                   [Status] = {1},
                                                   [Return] = '{2}',
                                                   [UpdatedAt] = GETDATE()
                                             WHERE [ProcessRunID] = {3}", 2, 2, DSQuotMarks(js), ProcessId));

            // The request's own [AgentProtocol] row is closed too, as the other requests' runs close theirs, so the
            // agent does not run it again.
            MainConnector.MetaDataSystem.ExecuteNonQuery("UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [Status] = @Status WHERE [AgentProtocol_Key] = @Key",
                MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On,
                new[] { new SqlParameter("@Status", SqlDbType.Int) { Value = (int)ETLEnv.Ambient.Shared.ExecProcStat.Completed },
                        new SqlParameter("@Key", SqlDbType.Int) { Value = RefreshControl.AgentProtocolKey } });
        }

        /// <summary>
        /// Does nothing unless the entity id, entity key and active job key are all non-empty.
        /// Otherwise it sends one batch that either resets an existing request row for that entity
        /// and job or inserts a new one built from the [Job] row.
        /// </summary>
        private static void ProcessAgentProtocolByAgentRequest()
        {
            //# Process AgentProtocol by requestCode
            if (!string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Id)
                && !string.IsNullOrEmpty(RefreshControl.Job_Key_Active)
                && !string.IsNullOrEmpty(DSSecurity.User_Select_Entity_Key))
            {
                // If a row exists, it is set in progress with NextRun_DT set to now, LastRefreshBg
                // set 59 seconds in the past and PID set to this process. If no row exists, one is
                // inserted from [Job], but only when that job's Status equals Job_Status.Success,
                // so nothing is written for a missing job or one in another state. Enabled is set
                // to 1, and the user key falls back to 0 when vUser_Key is empty.
                var queryAgentProtocol = string.Format(@" 
                                                  If Exists(select 1 FROM [AgentProtocol]  WITH (NOLOCK) where Entity_Key = @Entity_Key and Job_Key = @Job_Key and RequestCode = 2 )  
                                                     UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET NextRun_DT = Getdate(), [Status] = {0}, [Return] = 'Running', [Comment] = null, 
                                                            [ReturnCode] = {1},[LastRefreshBg] = DATEADD(ss, -59, GETDATE()), PID = @PID 
                                                        From [AgentProtocol] where Entity_Key = @Entity_Key and Job_Key = @Job_Key and RequestCode = {2}
                                                  Else 
                                                     INSERT INTO [AgentProtocol]
                                                       ([Entity_Key],[Job_Key],[User_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[RefreshRunID],ProcessRunID,[DeviceName] ,[AgentDevice_Key],[Status],[Enabled])
                                                     SELECT [Entity_Key],[Job_Key],{3},[EntityID],Getdate(),Getdate(),{4},@RequestCommand, @RefreshRunID,@ProcessRunID,[DeviceName] ,[AgentDevice_Key],{5}, {6}
                                                       FROM [Job] where Entity_Key = @Entity_Key and Job_Key = @Job_Key and Status = {7}",

                                                                             (int)DSDomain.AgentProtocol_Status.Inprogress,
                                                                             (int)DSDomain.AgentProtocol_ReturnCode.Inprogress,
                                                                             (int)DSDomain.AgentRequest.RoundTrip,
                                                                             string.IsNullOrEmpty(vUser_Key) ? "0" : vUser_Key,
                                                                             (int)DSDomain.AgentRequest.RoundTrip,
                                                                             (int)DSDomain.AgentProtocol_Status.Inprogress,
                                                                             1,
                                                                             (int)DSDomain.Job_Status.Success
                                                         );

                // The entity key, job key and process ID are parsed with int.Parse, which throws
                // FormatException on non-numeric text. RequestCommand joins the entity id and the
                // job key, e.g. entity id 7 and job 12 give "-e 7 -j 12".
                var arparms = new SqlParameter[]
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int)
                        { Value = int.Parse(DSSecurity.User_Select_Entity_Key) },
                    new SqlParameter("@RequestCommand", SqlDbType.NVarChar)
                        { Value = "-e " + DSSecurity.User_Select_Entity_Id + " -j " + RefreshControl.Job_Key_Active },
                    new SqlParameter("@Job_Key", SqlDbType.Int)
                        { Value = string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? -1 : int.Parse(RefreshControl.Job_Key_Active) },
                    new SqlParameter("@PID", SqlDbType.Int)
                        { Value = int.Parse(DSConstantArea.EnvrmProcessID) },
                    new SqlParameter("@RefreshRunID", SqlDbType.NChar)
                        { Value = DSInstanceControl.RunIDInstance_Old },
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt)
                        { Value = DSInstanceControl.DSProcessRunID }                    
                };

                // Exceptions from this call are not caught here and reach the caller.
                MainConnector.MetaDataSystem.ExecuteNonQuery(queryAgentProtocol,
                                                        DSConstantArea.DefaultCommandTimeoutSeconds,
                                                        MainConnector.MetaDataSystem.LogOn,
                                                        MainConnector.MetaDataSystem.RetryCommand_On,
                                                        arparms);
            }
        }

        /// <summary>
        /// Before opening the log dialog, fills [DateTime_UI] for this entity's log rows that lack
        /// it by shifting [DateTime] by vEntity_TimeZone minutes. For example, an offset of -180
        /// turns 12:00 into 09:00.
        /// </summary>
        internal static void ShowLogForm()
        {
            if (DSLog.bDebug_on)
            {
                DSUtilLog("    Log", "_", DSConstantArea.ETLExecutableName);
            }

            // The table name and the offset are interpolated into the text, and the entity key is
            // a parameter. When vEntity_Key is null the parameter is DBNull, and the = comparison
            // then matches no rows. READPAST skips rows that other sessions hold locked, so those
            // stay null until a later call.
            MainConnector.MetaDataSystem.ExecuteNonQuery($@"
				{DSConstantArea.SQLDATEFORMAT}
                   UPDATE {vMetaDataSystem_zLog_ETLName} WITH (ROWLOCK, READPAST, UPDLOCK)
					  SET [DateTime_UI] = DATEADD(MINUTE,{vEntity_TimeZone},[DateTime]) 
						  WHERE [DateTime_UI] is null and Entity_Key = @Entity_Key",
                                                    DSConstantArea.DefaultCommandTimeoutSeconds,
                                                    MainConnector.MetaDataSystem.LogOn,
                                                    MainConnector.MetaDataSystem.RetryCommand_On,
                                                    new SqlParameter[]
                                                    {
                                                        new SqlParameter("@Entity_Key", SqlDbType.NVarChar)
                                                            { Value = (object)vEntity_Key ?? DBNull.Value }
                                                    });

            // ShowDialog blocks until the user closes the form.
            DSViewLog frmlogs = new DSViewLog();
            frmlogs.ShowDialog();

        }

        /// <summary>
        /// Marks this entity and job's request row that has RequestCode 11 as SuccessWarning, reads
        /// the entity's notification address in the same batch, and mails an HTML notice asking for
        /// the job to be upgraded.
        /// </summary>
        private static void SendMailFprOutdatedVersion(string ArgEntity_KEY)
        {
            DSMetaData.Load(false);

            if (DSLog.bDebug_on)
            {
                DSUtilLog("    Send mail incompatible version  ", "_", DSConstantArea.ETLExecutableName);
            }

            string _descricao = $"Your Job : {RefreshControl.Job_Key_Active} is running a incompatible version!";


            // The UPDATE produces no result set, so the scalar read returns the EmailNotification
            // value from the SELECT.
            string querymail = @"
                                    UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [Status] = @Status, [Comment] = @Comment 
                                        From [AgentProtocol]  WHERE Entity_Key = @Entity_Key AND Job_key = @Job_key AND RequestCode = 11;
                                    SELECT EmailNotification FROM [Entity] WHERE Entity_Key = @Entity_Key";

            // The entity key and job key are strings given to Int parameters, so SqlClient
            // converts them when the command runs and fails on non-numeric text. Comment is built
            // from "R", the current line number and the AgentProtocol key, joined by "|".
            var mailparams = new SqlParameter[]
            {
                new SqlParameter("@Entity_Key", SqlDbType.Int)
                    { Value = ArgEntity_KEY },
                new SqlParameter("@Job_key", SqlDbType.Int)
                    { Value= RefreshControl.Job_Key_Active },
                new SqlParameter("@Status", SqlDbType.Int)
                    { Value= (int)DSDomain.AgentProtocol_Status.SuccessWarning },
                new SqlParameter("@Comment", SqlDbType.VarChar)
                    { Value = string.Format("R{0}|{1}", DSToolkitBase.LineNumber(), RefreshControl.AgentProtocolKey) }
            };

            var email_to = MainConnector.MetaDataSystem.ExecuteScalar_String(querymail, true, mailparams);

            // The HTML body has the active job key inserted into its heading.
            String email_body = $@"   <h4>A error ocurred when trying to execute the Job: { RefreshControl.Job_Key_Active }  </h4>
                                            <br>
                                            Upgrade your ETL+ version
                                            <br>
                                            <br>
                                            <div>
                                                Outdated Job request from v2023.10. Please upgrade it.
                                                <br>
                                                For more information, visit ETL + User Guide at:<br>
                                                <a href='https://docs.example/wiki/spaces/DS/pages/1569980439/ETL+User+Guide' target='blank'>
                                                    https://docs.example/../ETL+User+Guide</a><br><br>
                                                Thank you! 
                                                <br>
                                                The ExampleCo Data Geek Team.
                                                <br>
                                                <br>
                                            </div>";

            DSMail.Send(email_to, _descricao, "", email_body);

            // This is reached only if DSMail.Send returns without throwing, because nothing in
            // this method catches exceptions.
            DSUtilLog("    Outdated Job request from v2023.10. Please upgrade it.", "_", DSConstantArea.ETLExecutableName, 1, true, false, false, false, 0, 0);
        }

        /// <summary>
        /// Reads the object type and id recorded for this process run and puts them on
        /// RefreshControl. For statement-group-like types, it uses the id as the statement whose
        /// name becomes the preview title, then opens the preview dialog.
        /// </summary>
        internal static void ShowPreviewForm()
        {

            // The batch concatenates type and id as "type|id" and sorts that text descending.
            // Because the order is textual, "9|5" comes before "10|5". When no row matches, the
            // variable's declared default is returned.
            var ref_Entity = MainConnector.MetaDataSystem.ExecuteScalar_String(
                $@"
                            Declare @Return varchar(50) = '';
                            SELECT top 1  @Return = CONCAT([ObjectType] , '|', [ObjectID] ) FROM [DealingProtocol] WITH (NOLOCK) 
                                WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID}
                              Order by 1 Desc
                            Select @Return;");


            if (!string.IsNullOrEmpty(ref_Entity))
            {
                string[] result = ref_Entity.Split('|');

                // The title is cleared first, so it stays empty unless a statement name is found
                // below.
                RefreshControl.Load_TitleControl = "";
                try
                {
                    // result[1] is the id and result[0] the type. A missing "|" part or
                    // non-numeric text throws, and the catch then clears the object reference and
                    // the statement id so no stale values remain.
                    RefreshControl.ObjectId = int.Parse(result[1]);
                    RefreshControl.ObjectType = int.Parse(result[0]);

                    if (IsStatementGroupType(RefreshControl.ObjectType))
                    {
                        DSMetaData.LstStatementId = RefreshControl.ObjectId.ToString();
                    }
                }
                catch
                {
                    RefreshControl.ClearObjectStatsRef();
                    DSMetaData.LstStatementId = "";
                }
            }

            // The metadata is loaded before dicStatement is read below.
            DSMetaData.Load(false);

            if (!string.IsNullOrEmpty(DSMetaData.LstStatementId))
            {
                // The lookup assumes the id is a key of dicStatement. An absent key throws
                // KeyNotFoundException, which this method does not catch.
                RefreshControl.Load_TitleControl = dicStatement[int.Parse(DSMetaData.LstStatementId)].vStatement_Name_Statement;
            }

            if (DSLog.bDebug_on)
            {
                DSUtilLog("    Preview", "_", DSConstantArea.ETLExecutableName);
            }

            DSPreview gridCriteria = new DSPreview();
            gridCriteria.ShowDialog();
        }

        /// <summary>
        /// Returns true only for these four statement types. A null argument compares unequal to
        /// each of them, so it returns false.
        /// </summary>
        public static bool IsStatementGroupType(int? _objectType)
        {
            return _objectType == (int)DSDomain.DSMaestroStatementType.StatementGroup 
                || _objectType == (int)DSDomain.DSMaestroStatementType.SubJob
                || _objectType == (int)DSDomain.DSMaestroStatementType.ExecStatement 
                || _objectType == (int)DSDomain.DSMaestroStatementType.CallExec;
        }

        /// <summary>
        /// Clears the agent protocol rows that match the forced run id, then previews the statement
        /// against its data source. The JSON result and a status are written back through
        /// ClearAgentProtocol. Any exception is logged and not rethrown.
        /// </summary>
        internal static void ExecutePreviewService(string ArgStatementId)
        {

            try
            {
                // The pattern puts a space before the trimmed run id between wildcards, e.g. id
                // "R42" gives "% R42%".
                DSSocket.ClearAgentProtocol("% " + DSInstanceControl.RunIDInstance_Force.Trim() + "%", 5);

                DSMetaData.Load(false);

                // An id missing from dicStatement throws KeyNotFoundException here, and the outer
                // handler logs it.
                string _SqlStatement = DSCMapping.Light_Statement(dicStatement[int.Parse(ArgStatementId)].vStatement_SQLStatement.Trim());
                int datasource_key = dicStatement[int.Parse(ArgStatementId)].vStatement_DataSource_Key;

                string cs = dicDataSource[datasource_key].vDataSource_ConnectionStrings;

                DSDatasource datasource = dicDataSource[datasource_key];

                // The mounted string replaces the datasource's stored value, while cs still holds
                // the value read before. The mounted string is used only when that stored value
                // was empty.
                datasource.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(datasource);

                if (string.IsNullOrEmpty(cs))
                {
                    cs = datasource.vDataSource_ConnectionStrings;
                }

                string _strReturn = string.Empty;

                // OData and Google Sheets sources are fetched by statement id through
                // GetOData_GsheetDT instead of running SQL, and a failure there becomes an error
                // JSON instead of propagating. Every other type runs _SqlStatement through
                // DSCPreviewShow.GetData.
                if (RefreshControl.IsOdata((DataSource_Type)datasource.vDataSource_TypeID)
                    || RefreshControl.IsGSheet((DataSource_Type)datasource.vDataSource_TypeID)
                    )
                {
                    try
                    {
                        _strReturn = ReturnPreviewObject.CreateReturnJson(DSMain.GetOData_GsheetDT(int.Parse(ArgStatementId),
                            cs, (DataSource_Type)datasource.vDataSource_TypeID), "1");
                    }
                    catch (Exception err_otherdb)
                    {
                        _strReturn = DSCPreviewShow.GetJsonError(err_otherdb);
                    }
                }
                else
                {
                    _strReturn = DSCPreviewShow.GetData((DataSource_Type)datasource.vDataSource_TypeID, cs, _SqlStatement, "");
                }


                string _returnCode = "";
                // The result is parsed as a preview object first, and as an error object if that
                // throws. Only the Code field is kept.
                try
                {
                    _returnCode = JsonConvert.DeserializeObject<ReturnPreviewObject>(_strReturn).Code;
                }
                catch
                {
                    _returnCode = JsonConvert.DeserializeObject<ReturnErrorObject>(_strReturn).Code;
                }
                

                // A code of "-1" stores -1 as the status, and any other code stores ExecStatement.
                // The full JSON result is passed along with the status.
                DSSocket.ClearAgentProtocol("% " + DSInstanceControl.RunIDInstance_Force.Trim() + "%",
                    5,
                    0,
                    0,
                    _returnCode == "-1" ? -1 : (int)DSDomain.AgentProtocol_Status.ExecStatement,
                    _strReturn);
            }
            catch (Exception Err)
            {
                // Errors are logged with the exception details and not rethrown.
                DSUtilLog("DS Error - ExecutePreviewService", GetExceptionInformation(Err), DSConstantArea.ETLExecutableName, 1, true, true, false, false, 0, 0);
            }
        }
        #endregion
    }
}
