/*
 * Runs one full refresh pass for the current entity against the metadata store and the data
 * warehouse, working almost entirely through shared static state on Default, DSConstantArea,
 * DSInstanceControl, DataWarehouse and related holders. It first opens the run's protocol and
 * request rows and stamps any active job. It then fills the macro lists and composes a warehouse
 * setup batch in DataWarehouse.Direct_Command. When this device is the writer, it checks the
 * warehouse connection before the batch runs. Refresh work is dispatched to a job loader or to
 * LoadStepsNow. Closing steps prune progress log rows, record elapsed time and close the protocol
 * rows; most of them run only when the load reports success.
 */
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using static EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData;
using Microsoft.Data.SqlClient.DataClassification;
using static System.Windows.Forms.LinkLabel;
using Npgsql;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {

        /// <summary>
        /// Runs synchronously from start to finish, with no awaits. It returns early on
        /// cancellation, on a failed or missing warehouse connection, or on an exception during the
        /// connection check. Those early returns come before the final line that clears
        /// Active_Refresh, so the flag is left set on those paths.
        /// </summary>
        public static void RefreshTableAsync()
        {
            // The start time comes from the metadata server's clock rather than the local clock.
            // EndTime is read the same way near the end, so both ends of the TimeSpan used for the
            // "Total Refresh Time" text come from one source.
            StartTime = DateTime.Parse(MetaDataSystem.ExecuteScalar_String("SELECT GETDATE()"));
            // The current old run id is saved before StartInstance, which may change it. When
            // StartInstance returns true, ReplaceInstance receives the value after the call first
            // and the saved value second.
            string refreshRunIDInstance_Old = DSInstanceControl.RunIDInstance_Old;
            if (DSInstanceControl.StartInstance()) DSSocket.ReplaceInstance(DSInstanceControl.RunIDInstance_Old, refreshRunIDInstance_Old);

            // Any exception while aligning the writing device is swallowed, so a failure here
            // never stops the refresh.
            try
            {
                // When the recorded writing device is not this environment's device, this device
                // claims the role by copying its name and key. Later checks compare
                // WritingDevicePK with EnvrmDeviceKey to decide whether this process verifies the
                // connection and runs the setup batch through Master_SqlCommand.
                if (DataWarehouse.WritingDevicePK != DSConstantArea.EnvrmDeviceKey)
                {
                    DataWarehouse.WritingDeviceName = DSConstantArea.EnvrmFullNam;
                    DataWarehouse.WritingDevicePK = DSConstantArea.EnvrmDeviceKey;
                }
            }
            catch { }


            // The first statement claims the protocol row without overwriting an earlier claim.
            // COALESCE keeps any existing ReturnCode and PID. Return and Status change only when
            // ReturnCode was still null, for example null → ReturnCode 1, Return 'Running', Status
            // 1. The second statement marks the request row with this process id, the current time
            // and the process run id. Placeholders {3} and {7} receive the WHERE clauses built
            // below.
            string commandText = @"-- General Protocol Open (Refresh Table)
                            Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET [ReturnCode] = COALESCE(ReturnCode,{0}), 
                                        PID = COALESCE(PID,{1}),
                                        [Return] = CASE WHEN ReturnCode is null
                                                    THEN 'Running'
                                                    else [Return]
                                                    end,
                                        [Status] = CASE WHEN ReturnCode is null
                                                    THEN {2}
                                                    else [Status]
                                                    end
                                From [DealingProtocol]  WHERE {3};
 GO;
                            UPDATE [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                SET [ReturnCode] = {4},
                                    Executor_PID = {5},
                                    [UpdatedAt] = Getdate() ,
                                    [ProcessRunID] = {6}
                                From [DealingRequest]
                                    WHERE {7};";

            // A positive DealingProtocolKey targets that single row. With a key of 0 the clause
            // becomes "ProcessRunID = <run> AND RequestCode = <Close> And PID IS NULL", so only
            // unclaimed rows of this run are touched. The request clause follows the same pattern
            // with DealingRequestKey, and it also requires Executor_PID and ReturnCode to be null.
            commandText = string.Format(commandText, 1, DSConstantArea.EnvrmProcessID, 1,
                ((DealingProtocolKey > 0) ? string.Format(@"
                                        DealingProtocol_Key = {0}", DealingProtocolKey) : string.Format(@"
                                        ProcessRunID = {0} AND
                                        RequestCode = {1} And
                                        PID IS NULL", DSInstanceControl.DSProcessRunID, (int)DealingRequestItem.Close)),
                                        1, DSConstantArea.EnvrmProcessID, DSInstanceControl.DSProcessRunID,
                ((DealingRequestKey > 0) ? string.Format(@"
                                        DealingRequest_Key = {0}", DealingRequestKey) : string.Format(@"ProcessRunID = {0} AND 
                                        RequestCode = {1} And
                                            Executor_PID IS NULL AND ReturnCode IS NULL", DSInstanceControl.DSProcessRunID, (int)DealingRequestItem.Close)));

            // Runs on the metadata system with logging and command retry switched on.
            MetaDataSystem.ExecuteNonQuery(commandText, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On);




            // ThisDeviceWork runs only when no writing device name is known yet. The next line
            // then sets the name to this environment in every case.
            if (string.IsNullOrEmpty(DataWarehouse.WritingDeviceName))
                DataWarehouse.ThisDeviceWork();

            DataWarehouse.WritingDeviceName = DSConstantArea.EnvrmFullNam;

            // Both failure flags are reset before any work starts. Later checks such as the 0300b
            // and 0301 branches use them to tell a broken connection apart from a failed
            // statement.
            MetaDataSystem.ConnectionFailure = false;
            DataWarehouse.ConnectionFailure = false;

            // Marks a refresh as active. The flag is cleared only by the method's last line.
            DSInstanceControl.Active_Refresh = true;
            // Writes a trace line at log case 39 carrying the current source line number, gated by
            // the debug flag.
            Default.DSUtilLog("      Refresh [RL " + DSToolkitBase.LineNumber() + "]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0); //prep

            // When the local warehouse holder has no connection strings, it takes them from
            // DSDataWarehouse.
            if (string.IsNullOrEmpty(DataWarehouse.ConnectionStrings))
                DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;

            // The task display fields are blanked with a single space before the build-columns
            // timer call. Afterwards the event copy line is set to an empty string.
            RefreshUIDisplay.DSTskEvTbLine = " ";
            RefreshUIDisplay.DSTskEvCpLine = " ";
            RefreshUIDisplay.DSTskDispPerc = " ";
            RefreshUIDisplay.DSTskDispStep = " ";
            RefreshUIDisplay.DSTskTitleInf = " ";

            DSTimers.GTurnOffBuildColumnsList(true);

            RefreshUIDisplay.DSTskEvCpLine = string.Empty;



            //Job
            if (!string.IsNullOrEmpty(Job_Key_Active) && string.IsNullOrEmpty(Job_ID_Step))
            {
                // Runs only for a job started as a whole, meaning a job key is set and no step id
                // is given. It stamps the start and update times on the Job row, but only while
                // that row's Status is Running.
                commandText = string.Format(@"UPDATE [Job] WITH (ROWLOCK, UPDLOCK) 
                            SET LatestDateTimeStart = GETDATE(), NowDateTimeUpdate = GETDATE() 
                           WHERE Entity_Key = {0} and Job_Key = {1} and Status = {2}", Default.vEntity_Key, Job_Key_Active, (int)AgentProtocol.Status.Running);
                MetaDataSystem.ExecuteNonQuery(commandText, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOff, MetaDataSystem.RetryCommand_On);

                // Schedules the job's next start with flag 1. The closing path near the end calls
                // the same method with flag 0.
                JobScheduleNextStart(Default.vEntity_Key.ToString(), Job_Key_Active.ToString(), 1);
                // When the job skips missed runs, this logs it and calls ETLExit(0, 49) right
                // after the job row has been stamped.
                if (Job_SkipMissedRuns)
                {
                    Default.DSUtilLog("             Job " + Job_Key_Active + " Skip Missed Runs.", "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, false, false, 0, 0);
                    Default.ETLExit(0, 49);
                }
            }


            //************ Entity *********
            MacroArgument.Clear();
            // MacroArgument and MacroValue are parallel lists: each Add to one is followed by
            // exactly one Add to the other, so an index pairs a placeholder with its value. Both
            // are cleared so values from an earlier pass do not linger.
            MacroValue.Clear();

            Default.DSinfo_CRTClnmURL = Default.vEntity_URL;
            Default.DSinfo_SourceSystem = Default.vEntity_SourceSystem;

            // The URF field is replaced with "URL " plus the source system only when it already
            // holds a value.
            if (!string.IsNullOrEmpty(Default.DSinfo_CRTClnmURF))
                Default.DSinfo_CRTClnmURF = "URL " + Default.DSinfo_SourceSystem;

            Default.DSinfo_ClientSite = Default.vEntity_EntityID;
            Default.DSinfo_ClientSiteName = Default.vEntity_Name_Entity;
            Default.DSPRFX_FKey = string.Empty;
            // Local time with milliseconds, for example "2024-01-02 03:04:05.678".
            Default.DXSDateSTART = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // First cancellation check. It comes before any warehouse access, so a cancelled run
            // leaves the warehouse untouched. It logs through DSUtilLog with the value 50000 and
            // returns.
            if (Default.cancelToken.IsCancellationRequested)
            {
                Default.DSUtilLog(" Is Cancellation Requested" + " :  ", "_", DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                return;
            }


            try
            {
                // Server and database names are read from the master connection only when the
                // server name is still unknown. Errors, for example from a disposed connection,
                // are ignored and the names stay as they were.
                if (DSDataWarehouse.Master_SqlConnection != null && string.IsNullOrEmpty(Default.DSinfo_SRVNAME))
                {
                    Default.DSinfo_SRVNAME = DSDataWarehouse.Master_SqlConnection.DataSource.ToString();
                    Default.DSinfo_DBNAME = DSDataWarehouse.Master_SqlConnection.Database.ToString();
                }
            }
            catch { }


            MacroArgument.Add("<@SERVERNAME@>");
            MacroValue.Add(Default.DSinfo_SRVNAME);
            MacroArgument.Add("<@CTDATABASENAME@>");
            MacroValue.Add(Default.DSinfo_DBNAME);
            MacroArgument.Add("<@CTPJTNAME@>");
            Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();
            // Builds the value for <@CTPJTNAME@>. With an old run id it is EntityID_ plus job key
            // and "00" plus the run id, for example "ABC", job "7", run "123" gives "ABC_700123".
            // Without a run id and without a job, the last branch gives the trimmed entity id, and
            // with job "7" it gives "ABC_7".
            if (!string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Old))
                MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + (string.IsNullOrEmpty(Job_Key_Active) ? "" : Job_Key_Active.ToString() + "00") + DSInstanceControl.RunIDInstance_Old.ToString());
            else if (!string.IsNullOrEmpty(Default.vEntity_EntityID) && !Default.vEntity_EntityID.ToString().Trim().ToUpper().Contains(Default.DSinfo_PJTNAME.Trim().ToUpper()))
                MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + Default.DSinfo_PJTNAME + (string.IsNullOrEmpty(Job_Key_Active) ? "" : "_" + Job_Key_Active.ToString()));
            else MacroValue.Add(Default.DSinfo_PJTNAME + (string.IsNullOrEmpty(Job_Key_Active) ? "" : "_" + Job_Key_Active.ToString()));


            // The base schema name is set only once. Single-tenant warehouses use the entity id
            // and multi-tenant warehouses use dbo. The output schema and EnvrmDSDWShm are reset to
            // empty here, and SetDefaultSchemaName_Out below fills the output schema.
            if (string.IsNullOrEmpty(DSDataWarehouse.Schema_BaseName))
            {
                string schemaOwner;

                if (!DSDataWarehouse.MultiTenant)
                    DSDataWarehouse.Schema_BaseName = Default.vEntity_EntityID.ToString().Trim();
                else
                    DSDataWarehouse.Schema_BaseName = "dbo";

                string DSDWShm = schemaOwner = string.Empty;

                DSDataWarehouse.DefaultSchemaName_Out = schemaOwner;
                DSConstantArea.EnvrmDSDWShm = DSDWShm;
            }

            DSDataWarehouse.SetDefaultSchemaName_Out();
            // <@CTSCHEMANAME@> gets the default output schema. <@CTSCHEMANAME_QUOTE@> gets the
            // quoted form of the table schema, which is a separate property.
            MacroArgument.Add("<@CTSCHEMANAME@>");
            MacroValue.Add(DSDataWarehouse.DefaultSchemaName_Out);
            MacroArgument.Add("<@CTSCHEMANAME_QUOTE@>");
            MacroValue.Add(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out));


            // The setup batch starts with SET NOCOUNT ON and a @DVRefreshFull variable. For a
            // schema other than empty or dbo (compared case-insensitively), it adds a guarded
            // CREATE SCHEMA. That statement is wrapped in EXECUTE because SQL Server requires
            // CREATE SCHEMA to be the only statement in its batch. UPDLOCK with HOLDLOCK keeps the
            // existence check and the creation together.
            DataWarehouse.Direct_Command = @"
                    SET NOCOUNT ON; 
                    DECLARE @DVRefreshFull INT = 1
                    " + (string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) || DSDataWarehouse.DefaultSchemaName_Out.ToLower().Equals("dbo") ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.schemas WITH (UPDLOCK, HOLDLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out), false) + @"') 
                            EXECUTE('CREATE SCHEMA[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false) + @"] AUTHORIZATION[dbo]');");

            // Empty schema names fall back to dbo. This value replaces every zPelvoTor
            // placeholder.
            string DSschemaName = string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "dbo" : DSDataWarehouse.DefaultSchemaName_Out;

            // Control tables are built at most once per flag setting, because the flag is cleared
            // below. A cached Statement_Info is reused as it is. Otherwise the statement is
            // composed from the table, log and zEntity pieces, and the zPelvoTor and entity
            // placeholders are filled in.
            if (DataWarehouse.ControlTableCreate)
            {
                //Create Tables
                if (string.IsNullOrEmpty(DSConstantArea.Statement_Info))
                    Default.EnvironmentTablesBuilder();
                // The builder is called first, then the same test is repeated. If the builder
                // filled Statement_Info, the cached text is used; otherwise the pieces are
                // composed here.
                if (string.IsNullOrEmpty(DSConstantArea.Statement_Info))
                {
                    // The zEntity row is inserted only when no row with this Entity_Key exists.
                    // The entity name and id are embedded as string literals with single quotes
                    // doubled, so A'B becomes 'A''B'. The trimmed default schema name goes into
                    // [0_UnionID], and the PnL type, fiscal-year start and CYE value come from the
                    // entity attributes.
                    DataWarehouse.Direct_Command += (@"
                    " + DSConstantArea.EndBatchBlocks + @"
                    " + DSDataWarehouse.Statement_TableStats + @"
                    " + DSDataWarehouse.Statement_Log_ETL + @"
                    " + string.Format(@"IF NOT EXISTS(SELECT 1 FROM [{0}].[zEntity] WITH (NOLOCK) WHERE [Entity_Key] = {1})
                            INSERT INTO [{2}].[zEntity]([Entity_Key],[EntityName],[EntityID],[DT_LatestLoadStart],[0_UnionID],
                                    [PnLType] ,[FYrStart_Int2],[CYE_Value]) 
                                VALUES({3},'{4}' ,'{5}',
                                GETDATE(),'{6}',
                                '{7}',{8},'{9}')",
                            DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false),
                            Default.vEntity_Key,
                            DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false),
                            Default.vEntity_Key,
                            Default.vEntity_Name_Entity.ToString().Trim().Replace("'", "''"),
                            Default.vEntity_EntityID.ToString().Trim().Replace("'", "''"),
                            DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim(),
                            Default.vEntity_zEntityAttribute.PnLType,
                            Default.vEntity_zEntityAttribute.FYrStart_Int2,
                            Default.vEntity_zEntityAttribute.CYE_Value)
                            + @"
                    " + DSDataWarehouse.Statement_zEntity).Replace("zPelvoTor", DSschemaName).Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim()).Replace("<@Entity_Key@>", Default.vEntity_Key.ToString());
                }
                else DataWarehouse.Direct_Command += DSConstantArea.Statement_Info.Replace("zPelvoTor", DSschemaName);

                DSConstantArea.Statement_Info = string.Empty;
                // Clearing the cached text and the flag stops a rebuild within this pass. The
                // connection block below sets ControlTableCreate back to true on both connectors,
                // so the next pass composes the control tables again.
                DataWarehouse.ControlTableCreate = false;
            }

            // Placeholders are filled here only when an <@Entity marker is still present. With an
            // empty default schema, the filter text "schema_Name(schema_id) = N'zPelvoTor' and" is
            // removed before the remaining zPelvoTor markers become dbo. That lets a lookup that
            // filtered on the schema match across all schemas.
            if (DataWarehouse.Direct_Command.Contains("<@Entity"))
            {
                if (!string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out))
                    DataWarehouse.Direct_Command = DataWarehouse.Direct_Command.Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim()).Replace("<@Entity_Key@>", Default.vEntity_Key.ToString()).Replace("zPelvoTor", DSschemaName.ToString().Trim());
                else DataWarehouse.Direct_Command = DataWarehouse.Direct_Command.Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim()).Replace("<@Entity_Key@>", Default.vEntity_Key.ToString()).Replace("schema_Name(schema_id) = N'zPelvoTor' and", "").Replace("zPelvoTor", DSschemaName);

            }

            // vEntity_Key must be a decimal integer string, or int.Parse throws here before any
            // warehouse work starts.
            SqlParameter[] parameters = {
                                      new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) },
                                      new SqlParameter("@RefreshRunID", SqlDbType.NVarChar) { Value = DSInstanceControl.RunIDInstance_Force.Trim() },  
                                      new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
            };


            // The UNION with SELECT 0 ensures the query always returns a row. The extra value 1
            // appears only when this ProcessRunID already has a critical row in the log table.
            int resultCount = MetaDataSystem.ExecuteScalar(string.Format(@"
                    SELECT 1 FROM {0} WITH (NOLOCK) 
                            Where ProcessRunID = {1} and 
                                    ResultType = {2} 
                    Union 
                    Select 0", Default.vMetaDataSystem_zLog_ETLName, DSInstanceControl.DSProcessRunID, (int)ResultType.Critic), parameters);

            // The start banner and the task-type message are written when no forced run id is set,
            // or when the count query returned 0.
            if (string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Force) || resultCount == 0)
            {
                // The Replace collapses an empty segment. With an empty database name, "srv, , v1"
                // becomes "srv, v1".
                if (string.IsNullOrEmpty(Job_ID_Step))
                    Default.DSUtilLog("             REFRESH START: " + (Default.vEntity_EntityID + "(" + Default.vEntity_Key + ")" + ",DW:" + Default.DSinfo_SRVNAME + ", " + Default.DSinfo_DBNAME + ", v" + Default.gAppCnstETLVerFull.Replace(",", "") + ", Device: " + DSUtil.MasterDeviceName + ", MD:" + Default.vMetaData_ServerName.Trim()).Replace(", ,", ","), "_", DSConstantArea.ETLExecutableName, 2, true, false, false, false, 0, 0);

                // Without a job, the message depends on the refresh steps. A single step is
                // labelled by its object type, and several or no steps give "Upload DataSource
                // Now". Step runs of a job skip these messages.
                if (string.IsNullOrEmpty(Job_Key_Active))
                {
                    if (DicRefreshSteps.Count == DSConstantArea.IntegerValueOne)
                    {
                        // Only the first and only step is inspected, and its integer ObjectType is
                        // matched against the enum cases below.
                        int ObjectType = DicRefreshSteps.ElementAt(0).Value.ObjectType;
                        switch (ObjectType)
                        {
                            case (int)DSRefeshsteps.ObjectTypes.C22:
                                // For this type, structural inspection mode logs a verification
                                // message instead of a refresh message. The refresh message is
                                // also suppressed for job steps.
                                if (StructuralInspector)
                                    Default.DSUtilLog("             Structural Verification " + DicRefreshSteps.ElementAt(0).Value.ObjectName + " Now", "_", DSConstantArea.ETLExecutableName, 4, true, DSLog.bDebug_on, false, false, 0, 0);
                                else if (string.IsNullOrEmpty(Job_ID_Step))
                                    Default.DSUtilLog("             Refresh " + DicRefreshSteps.ElementAt(0).Value.ObjectName + " Now", "_", DSConstantArea.ETLExecutableName, 4, true, DSLog.bDebug_on, false, false, 0, 0);
                                break;
                            case (int)DSRefeshsteps.ObjectTypes.CBK:
                            case (int)DSRefeshsteps.ObjectTypes.PAN:
                                Default.DSUtilLog("             Refresh (Analytics) " + DicRefreshSteps.ElementAt(0).Value.ObjectName + " Now", "_", DSConstantArea.ETLExecutableName, 4, true, DSLog.bDebug_on, false, false, 0, 0);
                                break;
                            case (int)DSRefeshsteps.ObjectTypes.C31:
                                Default.DSUtilLog("             Export " + DicRefreshSteps.ElementAt(0).Value.ObjectName + " Now", "_", DSConstantArea.ETLExecutableName, 4, true, DSLog.bDebug_on, false, false, 0, 0);
                                break;
                            case (int)DSRefeshsteps.ObjectTypes.DFM:
                                Default.DSUtilLog("             Run " + DicRefreshSteps.ElementAt(0).Value.ObjectName + " Now", "_", DSConstantArea.ETLExecutableName, 4, true, DSLog.bDebug_on, false, false, 0, 0);
                                break;
                            case (int)DSRefeshsteps.ObjectTypes.PYT:
                                Default.DSUtilLog("             Run Python Script " + DicRefreshSteps.ElementAt(0).Value.ObjectName + " Now", "_", DSConstantArea.ETLExecutableName, 4, true, DSLog.bDebug_on, false, false, 0, 0);
                                break;
                            case (int)DSRefeshsteps.ObjectTypes.TSQ:
                                Default.DSUtilLog("             Run T-Sql " + DicRefreshSteps.ElementAt(0).Value.ObjectName + " Now", "_", DSConstantArea.ETLExecutableName, 4, true, DSLog.bDebug_on, false, false, 0, 0);
                                break;
                            default:
                                // Unknown object types fall back to a plain "Upload Now" line,
                                // logged without the debug flag.
                                Default.DSUtilLog("             Upload Now", "_", DSConstantArea.ETLExecutableName, 4, true, false, false, false, 0, 0);
                                break;
                        }
                    }
                    else if (string.IsNullOrEmpty(Job_ID_Step))
                        Default.DSUtilLog("             Upload DataSource Now", "_", DSConstantArea.ETLExecutableName, 4, true, false, false, false, 0, 0);
                }
                else if (string.IsNullOrEmpty(Job_ID_Step))
                    Default.DSUtilLog("             Job " + (string.IsNullOrEmpty(Job_Key_Active) ? "0" : Job_Key_Active.ToString()) + " - " + Job_Name_Active, "_", DSConstantArea.ETLExecutableName, 3, true, false, false, false, 0, 0);

            }

            // Only the writing device verifies the warehouse connection. Any exception in this
            // block ends the method silently.
            try
            {
                if (DataWarehouse.WritingDevicePK == DSConstantArea.EnvrmDeviceKey)
                {

                    if (!string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                    {
                        // On a failed check the environment statement is cleared, and the method
                        // returns in both branches below.
                        if (!DataWarehouse.CheckConnection())
                        {
                            DSConstantArea.Statement_Environment = string.Empty;
                            // A modal connection dialog opens only in an interactive session with
                            // admin UI on and no UI code argument. Otherwise the failure is
                            // recorded with SetMessageResult.
                            if (DSConstantArea.IsActiveInterface && DSConstantArea.UIADM_on && string.IsNullOrEmpty(Default.ArgUICode))
                            {
                                Default.DSUtilLog("Connection to the data warehouse failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + "[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " + DataWarehouse.Message_Unable_Connect, DSDataWarehouse.ConnectionStrings, DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                var frmCTConnections = new CTDataWarehouse();
                                frmCTConnections.ShowDialog();
                            }
                            else SetMessageResult("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "]" + " Connection to the data warehouse failed.Please check the credentials", true, "");
                            return;
                        }
                        // Without an interactive interface, GetDevice(false) is started on the
                        // thread pool and is not awaited, so the refresh continues in parallel
                        // with it.
                        if (!DSConstantArea.IsActiveInterface)
                        {
                            Task.Run(() =>
                            {
                                DSInfo.GetDevice(false);
                            });
                        }
                    }
                    else
                    {
                        // No connection strings at all: the error is logged and the refresh stops.
                        DSConstantArea.Statement_Environment = string.Empty;
                        Default.DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " + DataWarehouse.Message_Unable_Connect, DSDataWarehouse.ConnectionStrings, DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        return;
                    }
                }
                // Sets ControlTableCreate on both connectors. Non-writer devices reach this line
                // too.
                MetaDataSystem.ControlTableCreate = DataWarehouse.ControlTableCreate = true;
            }
            catch (Exception) { return; }

            // After ConvertParameters, two consecutive Comma constants are collapsed into one.
            // This tidies joins that had an empty element.
            DataWarehouse.Direct_Command = ConvertParameters(DataWarehouse.Direct_Command).Replace(DSConstantArea.Comma + DSConstantArea.Comma, DSConstantArea.Comma);
            if (DataWarehouse.WritingDevicePK == DSConstantArea.EnvrmDeviceKey)
            {
                // Second cancellation check, placed just before the setup batch would run on the
                // warehouse.
                if (Default.cancelToken.IsCancellationRequested)
                {
                    Default.DSUtilLog(" Is Cancellation Requested" + " : ", "_", DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                    return;
                }

                try
                {
                    // With no master command object, nothing is executed on this path and no
                    // fallback runs.
                    if (DSDataWarehouse.Master_SqlCommand != null)
                    {
                        DSDataWarehouse.Master_SqlCommand.CommandText = DataWarehouse.Direct_Command;

                        // A failed run is reported as 0300b only when it was not a connection
                        // failure. Connection failures are left to the connector's own handling.
                        if (!DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), DSConstantArea.DefaultCommandTimeoutMinutes
                            ) && !DataWarehouse.ConnectionFailure)
                        {
                            Default.DSUtilLog("[DS ERROR : 0300b] - " + DataWarehouse.Message_Unable_Connect, "_", DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, false, DSLog.bDebug_on, false, false, 0, 0);
                            MergeMessageResult("[DS ERROR : 0300b] " + DataWarehouse.Message_Unable_Connect, false, "");
                        }

                        // The same command is executed again whenever its CommandText is still
                        // non-empty after the first call. A failure then merges
                        // Execute_Return_Error, and unless the connection failed it sets a 0301
                        // message and logs ComandResult.
                        if (!string.IsNullOrEmpty(DSDataWarehouse.Master_SqlCommand.CommandText) && !DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), DSConstantArea.DefaultCommandTimeoutMinutes
                            ))
                        {
                            MergeMessageResult(Execute_Return_Error, false, "");
                            if (!DataWarehouse.ConnectionFailure)
                            {
                                SetMessageResult("[DS ERROR : 0301] " + DataWarehouse.Message_Unable_Connect, false, "");
                                Default.DSUtilLog(ComandResult, "_", DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, false, DSLog.bDebug_on, true, false, 0, 0);
                            }

                        }

                    }
                }
                catch (Exception)
                {
                    // Any exception on the master command path falls back to ExecuteNonQuery with
                    // logging and retry on and ProcessWait off.
                    DataWarehouse.ExecuteNonQuery(DataWarehouse.Direct_Command, DataWarehouse.SQLCommandTimeoutSeconds, DataWarehouse.LogOn, DataWarehouse.RetryCommand_On, DataWarehouse.ProcessWait_Off, null, true); //it repeats to ensure that all steps are followed.
                }
            }
            else
                DataWarehouse.ExecuteNonQuery(DataWarehouse.Direct_Command, DataWarehouse.SQLCommandTimeoutSeconds, DataWarehouse.LogOn, DataWarehouse.RetryCommand_On, DataWarehouse.ProcessWait_Off, null, true);

            // Clears the setup command, earlier results and the table command, and resets the
            // failure flags, so step loading starts from a clean state.
            DataWarehouse.Direct_Command = string.Empty;
            RefreshControl.ClearResult();
            Default.DSinfo_Table_CMD = string.Empty;

            MetaDataSystem.ConnectionFailure = false;
            DataWarehouse.ConnectionFailure = false;

            // Rebuilds the environment statements when they are empty. They are cleared only on
            // the failure paths above, or they may simply not have been built yet.
            if (string.IsNullOrEmpty(DSConstantArea.Statement_Environment))
                Default.EnvironmentTablesBuilder();

            RefreshUIDisplay.DSTskEvTbLine = "Begin Refresh";
            Default.DSUtilLog("        " + RefreshUIDisplay.DSTskEvTbLine + " [RL " + DSToolkitBase.LineNumber() + "]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);


            // partialLoad starts true and only LoadJob can make it false. A false value skips the
            // whole closing block at the end. The error paths below leave it true, so those runs
            // are closed as well.
            bool partialLoad = true;
            // A job key must parse as an int here. Named RFSH121 entries with no resolved steps
            // produce error 4001. Resolved steps go to LoadStepsNow, and having neither produces a
            // 5422 or 5423 message that is then logged.
            if (!string.IsNullOrEmpty(Job_Key_Active))
                partialLoad = DSMetaData.LoadJob(int.Parse(Job_Key_Active));
            else if (RFSH121Name.Count > 0 && DicRefreshSteps.Count == 0)
                Default.DSUtilLog("[DS ERROR: 4001] Unexpected failure when starting refresh. Review or consult technical support. ", "_", DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            else if (DicRefreshSteps.Count > 0)//Refresh
                LoadStepsNow();
            else
            {
                if (string.IsNullOrEmpty(Job_Key_Active))
                    MergeMessageResult("[DS ERROR : 5422] Object initialization problems, inappropriate command could not identify the type of work to be performed. Review or consult technical support..", false, "");
                else MergeMessageResult("[DS ERROR : 5423] Object initialization issues, undetermined syntax or data source failure. Review or consult technical support. ", false, "");
                Default.DSUtilLog(ComandResult, "_", DSConstantArea.ETLExecutableName, DSLog.nCaseExecGeral, true, false, false, false, 0, 0);
            }


            // The log detail query returns this run's lines with ResultType 19 or lower, each
            // prefixed with the time in style 120 (yyyy-mm-dd hh:mi:ss). When dbo.zLog_ETL does
            // not exist, it returns the 0902 conflict line instead.
            LogDetailCommand = string.Format(@"
                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id)  = N'dbo' and name = N'zLog_ETL') 
                    SELECT Convert(nvarchar(20), DateTime, 120) + CASE ResultType WHEN {0} THEN '     ' ELSE '     ' END + ltrim([Desc])  as [Desc] 
                            FROM {1} WITH (NOLOCK) Where RefreshRunID = '{2}' and ResultType <=  {3}  order by RefreshRunID Desc, DateTime; 
                ELSE
                    SELECT '     [DS ERROR : 0902,{4}] ETL+ cloud log conflict. Two or more ETL+ are running the same Refresh Schedule at the same time. The data refresh might be ok.' as [Desc]; ",
                    1, Default.vMetaDataSystem_zLog_ETLName, DSInstanceControl.RunIDInstance_Old, 19, DSToolkitBase.LineNumber()) + DSConstantArea.gAppCstLineSkip;

            // ConvertParameters is applied to each command text that later code may run or
            // display.
            DataWarehouse.Direct_Command = ConvertParameters(DataWarehouse.Direct_Command);
            LogDetailCommand = ConvertParameters(LogDetailCommand);
            RefreshCloseCommand = ConvertParameters(RefreshCloseCommand);
            Default.ComandEndLog = ConvertParameters(Default.ComandEndLog);
            ComandResult = ConvertParameters(ComandResult);

            Default.DSUtilLog("      End [RL " + DSToolkitBase.LineNumber() + "]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0); //prep
            // Shows "Finishing..." and clears the step display before the closing phase.
            RefreshUIDisplay.DSTskDispPerc = "Finishing... ";
            RefreshUIDisplay.DSTskDispStep = string.Empty;
            Default.DSUtilLog("      " + RefreshUIDisplay.DSTskDispPerc, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);

            // Passes the entity key to MarkerCpuID before the end time is taken.
            Default.MarkerCpuID(Default.vEntity_Key);


            // The end time is read from the same server clock as StartTime. t is the elapsed wall
            // time of the whole pass.
            EndTime = DateTime.Parse(MetaDataSystem.ExecuteScalar_String("SELECT GETDATE()"));

            TimeSpan t = EndTime.Subtract(StartTime);


            // Only the two DELETE statements are active; the other parts are SQL comments. The
            // first removes this run's Progress rows and the second removes its Normal and
            // Progress rows. Critical rows stay, which is what the count query at the start of the
            // next pass looks for.
            commandText = string.Format(@"
                      -- UPDATE {0} 
                      --   Set ResultType = {1} Where ProcessRunID = {2} and ResultType = {3} and [Desc] like @DescParamet;
                    
                    DELETE FROM {4} WITH (ROWLOCK) 
                        Where ProcessRunID = {5} AND
                            ResultType = {6};GO;

                    DELETE FROM {7} WITH (ROWLOCK) 
                        Where ProcessRunID = {8} AND
                            (ResultType = {9} or 
                             ResultType = {10}) ;GO;

                     --   DELETE FROM {11} WITH (ROWLOCK) 
                      --      Where ProcessRunID = {12} AND
                      --          [Desc] like @DescParamet AND
                       --         (ResultType = {13} or ResultType = {14}) ;", Default.vMetaDataSystem_zLog_ETLName, (int)AgentProtocol.ResultType.Normal, DSInstanceControl.DSProcessRunID,
                            (int)AgentProtocol.ResultType.Critic, Default.vMetaDataSystem_zLog_ETLName, DSInstanceControl.DSProcessRunID, (int)AgentProtocol.ResultType.Progress, Default.vMetaDataSystem_zLog_ETLName, DSInstanceControl.DSProcessRunID,
                            (int)AgentProtocol.ResultType.Normal, (int)AgentProtocol.ResultType.Progress, Default.vMetaDataSystem_zLog_ETLName, DSInstanceControl.DSProcessRunID, (int)AgentProtocol.ResultType.Normal,
                            (int)AgentProtocol.ResultType.Critic);

            SqlParameter[] parameters1 = {
                                     new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) },
                                     new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID},
                                     new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam},
                                     new SqlParameter("@PID", SqlDbType.Int) { Value = DSConstantArea.EnvrmProcessID },
                                     new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },  
                                     new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
                                     new SqlParameter("@ResultType_1", SqlDbType.Int) { Value = (int)AgentProtocol.ResultType.Normal},
                                     new SqlParameter("@ResultType_2", SqlDbType.Int) { Value = (int)AgentProtocol.ResultType.Critic},
                                     new SqlParameter("@DescParamet", SqlDbType.NVarChar, 200) { Value = "%Total%"}
            };
            // parameters1 is passed along with the text. The active statements use literal values
            // formatted in, not these parameter names.
            MetaDataSystem.ExecuteNonQuery(commandText, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parameters1);


            string Totaltime = string.Empty;
            // Hours use three digits and minutes and seconds two, for example 0 h 3 min 4 s gives
            // "[000:03:04]". The later Replace("[00", "[") shortens that to "[0:03:04]". Since
            // t.Hours is used, a day or more is not counted in the hours.
            Totaltime = string.Format("[{0:000}:{1:00}:{2:00}]", t.Hours, t.Minutes, t.Seconds);



            if (partialLoad)
            {
                string DSlogtext;
                // Outside a job, the total time is logged only for a run that is not a step. In
                // both step branches DSlogtext ends up empty, so nothing is written there.
                if (string.IsNullOrEmpty(Job_Key_Active))
                {
                    int logType = (int)AgentProtocol.ResultType.Critic;

                    if (string.IsNullOrEmpty(Job_ID_Step))
                    {
                        DSlogtext = "             Upload Now" + " Total Refresh Time: " + Totaltime;
                        logType = (int)AgentProtocol.ResultType.Critic;
                    }
                    else if (DSLog.bDebug_on)
                    {
                        DSlogtext = "             Partial Load" + " Total Update Time: " + Totaltime;
                        logType = (int)AgentProtocol.ResultType.Progress;
                        DSlogtext = "";
                    }
                    else
                    {
                        DSlogtext = "";
                        logType = (int)AgentProtocol.ResultType.Critic;
                    }
                    if (!string.IsNullOrEmpty(DSlogtext)) Default.DSUtilLog(DSlogtext.Replace("[00", "[").Replace("000]", "]"), "_", DSConstantArea.ETLExecutableName, logType, true, DSLog.bDebug_on, false, false, 0, 0);


                }
                else if (string.IsNullOrEmpty(Job_ID_Step))
                {
                    // Job runs that are not steps log the job's total time and update the job
                    // rows. Job steps skip this branch entirely.
                    DSlogtext = ("             Job " + (string.IsNullOrEmpty(Job_Key_Active) ? "0" : Job_Key_Active.ToString()) + " - " + Job_Name_Active + " Total Refresh Time: " + Totaltime).Replace("[00", "[").Replace("000]", "]");
                    // Disables the schedule of this job when an AgentProtocol row with request
                    // code 17 exists for it, then deletes those rows whose next run is already
                    // past. It then stores this pass's start and end times on the Job row while
                    // its Status is Running.
                    string commandJobText = string.Format(@"
                        UPDATE [Job]
                            SET 
                               [EnableSchedule] = 0
                            WHERE 
                               [Entity_Key] = @Entity_Key AND 
                               [Job_Key] IN (SELECT Job_Key FROM [AgentProtocol] WITH (ROWLOCK, UPDLOCK)
                                        WHERE [RequestCode] = {0} AND 
                                               [Entity_Key] = @Entity_Key AND 
                                                [Job_Key] = @Job_Key);

                        DELETE FROM [AgentProtocol] WITH (ROWLOCK) 
                            WHERE [RequestCode] = {1} AND 
                                [Entity_Key] = @Entity_Key AND 
                                [Job_Key] = @Job_Key AND [NextRun_DT] < GETDATE();

                        UPDATE [Job] WITH (ROWLOCK, UPDLOCK)
                        SET LatestDateTimeStart = @LatestDateTimeStart, LatestDateTimeEnd = @LatestDateTimeEnd, NowDateTimeUpdate = getdate() 
                             Where Entity_Key = {2} and Job_Key = {3} and Status = {4}", 17, 17, Default.vEntity_Key, Job_Key_Active, (int)AgentProtocol.Status.Running);

                    // Entity_Key must parse as an int. The job key is passed as a string into an
                    // Int parameter and is converted when the command executes.
                    SqlParameter[] parameterJob = {
                                     new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) },
                                     new SqlParameter("@Job_Key", SqlDbType.Int) { Value = Job_Key_Active},
                                     new SqlParameter("@Status", SqlDbType.NVarChar, 200) { Value = DSConstantArea.IntegerValueZero},
                                     new SqlParameter("@LatestDateTimeStart", SqlDbType.DateTime) { Value = StartTime},
                                     new SqlParameter("@LatestDateTimeEnd", SqlDbType.DateTime) { Value = EndTime}
                };
                    MetaDataSystem.ExecuteNonQuery(commandJobText, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parameterJob);

                    // Plans the next start with flag 0, then waits DefaultTimeThreadSleepLong
                    // before writing the job's total-time line.
                    JobScheduleNextStart(Default.vEntity_Key, Job_Key_Active, 0);
                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                    Default.DSUtilLog(DSlogtext, "_", DSConstantArea.ETLExecutableName, (int)AgentProtocol.ResultType.Critic, true, false, false, false, 0, 0);

                }


                // Closes the protocol row. Any null or non-negative code becomes 2, for example
                // null → COALESCE 0 > -1 → 2, or 1 → 2, while a negative code such as -5 is kept.
                // PID is filled if still null, and Status becomes Closed. The request rows are
                // selected only by ProcessRunID and the Close code, not by DealingRequestKey.
                MetaDataSystem.ExecuteNonQuery(string.Format(@"-- General Protocol Closing [RequestCode] = {0}
                        Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                        SET [ReturnCode] = CASE WHEN COALESCE(ReturnCode,{1}) > {2} 
                                                            THEN {3} 
                                                            ELSE COALESCE(ReturnCode,{4})  
                                                            END, 
                                        PID = COALESCE(PID,{5}),
                                        [Status] = {6}
                           From [DealingProtocol]  WHERE {7};

                         Update [DealingRequest]WITH (ROWLOCK, UPDLOCK)
                                        SET [ReturnCode] = CASE WHEN COALESCE(ReturnCode,{8}) > {9} 
                                                            THEN {10} 
                                                            else 
                                                                COALESCE(ReturnCode,{11})  
                                                            end ,
                                        [Status] = {12},
                                        [UpdatedAt] = Getdate() 
                            From [DealingRequest] WHERE ProcessRunID = {13} AND RequestCode = {14};", (int)DealingRequestItem.Close, 0, -1, 2
                                                , 2, DSConstantArea.EnvrmProcessID, (int)ProtocolSTAT.Closed,
                    ((DealingProtocolKey > 0) ? string.Format(@"
                                        DealingProtocol_Key = {0}", DealingProtocolKey) : string.Format(@"
                                        ProcessRunID = {0} and
                                        [RequestCode] = {1}", DSInstanceControl.DSProcessRunID, (int)DealingRequestItem.Close)), 0, -1, 2
                                            , (int)ResultType.Critic, (int)ProtocolSTAT.Closed, DSInstanceControl.DSProcessRunID, (int)DealingRequestItem.Close), DSConstantArea.DefaultCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On);

                // Sets DateTime_UI from DateTime shifted by the entity's time-zone minutes, for
                // example 120 turns 10:00 into 12:00. Only rows of this entity that lack it are
                // updated. READPAST skips rows locked by others, which keep a null value until a
                // later pass.
                MetaDataSystem.ExecuteNonQuery(string.Format(@"
				{0}
                   UPDATE {1} WITH (ROWLOCK, READPAST, UPDLOCK)
					  SET [DateTime_UI] = DATEADD(MINUTE,{2},[DateTime]) 
						  WHERE [DateTime_UI] is null and Entity_Key = {3}", DSConstantArea.SQLDATEFORMAT, Default.vMetaDataSystem_zLog_ETLName, Default.vEntity_TimeZone, Default.vEntity_Key), DSConstantArea.DefaultCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On);

                // With no refresh steps the object control is closed. Otherwise, when there is no
                // object stats key and this is not a step, the socket is marked as Working.
                if (DicRefreshSteps.Count == 0)
                    DSSocket.CloseObjectControl();

                else if (ObjectStats_Key == 0 && string.IsNullOrEmpty(Job_ID_Step))
                    DSSocket.Update((int)DSMarkerSocket.MarkerSocketStat.Working, -1, string.Empty, string.Empty, "", 0, DSConstantArea.EnvrmDeviceKey);

                // Clears AgentProtocol entries matching the LIKE pattern "% <old run id>%" with
                // the Close code, using the job key or -1 when no job is active.
                DSSocket.ClearAgentProtocol(@"% " + DSInstanceControl.RunIDInstance_Old.Trim() + "%", (int)DealingRequestItem.Close, 0, string.IsNullOrEmpty(Job_Key_Active) ? -1 : int.Parse(Job_Key_Active));
            }

            // Marks the refresh as finished. This line is reached only when none of the early
            // returns were taken.
            DSInstanceControl.Active_Refresh = false;
        }

    }
}
