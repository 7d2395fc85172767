/*
 * Registers a unit of work in the WorkToken and DealingRequest tables, and opens a web page for
 * the token that results. CreateAndStoreWorkToken settles the requesting device and the user and
 * entity keys, then sends one SQL batch through MetaDataSystem.ExecuteScalar_String. That batch
 * creates or updates a WorkToken row keyed by the process run ID, reads that row's token, creates
 * or updates the DealingRequest row tied to it, and returns the token as text.
 * AccessPelvoTorWithToken then takes such a token and launches the portal address with the token
 * appended as its WorkToken query value.
 */
using System;
using System.Diagnostics;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.Load;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX.DatabaseObjects.Model
{
    public class WebCommunication
    {
        /// <summary>
        /// Returns the token text, or an empty string if any step throws. iInstance is the
        /// ProcessRunID that both tables are matched on, so a repeated call with the same value
        /// updates rows instead of adding new ones.
        /// </summary>
        public string CreateAndStoreWorkToken(string _Instance, Int64 iInstance, Int32 DeviceKey, string Task_Title, string _WorkCommand = "", Int32 WorkTokenType=0, Int64 Protocol_Key=0) 
        {
            string vRetorn = string.Empty;

            // A key below 1 falls back to the agent master key.
            if (DeviceKey < 1) { DeviceKey = DSUtil.DSGetAgentMasterKey(DSConstantArea.IsActiveInterface && Default.vEntity_LocalExecution); }
            // When the web service is not active for that device, the writing device is used. It
            // is set up first if its name is still empty.
            if (!DSUtil.isDSWSActive(DeviceKey)) 
            {
                if (string.IsNullOrEmpty(DataWarehouse.WritingDeviceName)) { DataWarehouse.ThisDeviceWork(); };
                DeviceKey = DataWarehouse.WritingDevicePK;
            };
            // Missing user or entity keys are set to "-1" in the shared Default fields, so later
            // readers of those fields also see "-1".
            if (string.IsNullOrEmpty(Default.vUser_Key)) { Default.vUser_Key = "-1"; }
            if (string.IsNullOrEmpty(Default.vEntity_Key)) { Default.vEntity_Key = "-1"; }

            // Numeric values such as the device keys, run ID, protocol key, request code and
            // process ID are formatted into the batch text. Every string value travels as a
            // parameter. WorkType is always 1, and WorkTokenType lands in RequestCode. On update,
            // RefreshRunID, LineOwnerID and DealingProtocol_Key keep their stored values, because
            // only the insert branches set them.
            try
            {
                // The WorkToken row keeps the first 399 characters of the command; DealingRequest,
                // which the executing instance reads, keeps all of it.

                string sSql = string.Format( 
                       @"
                        SET DATEFORMAT ymd;
                        DECLARE @WorkToken varchar(40), 
                                @vUser_Key Int = @UserKeyValue,
                                @vEntity_Key Int = @EntityKeyValue,
                                @AgentDevice_KeyRequest Int = {0},
                                @ProcessRunID BigInt = {1},
                                @Protocol_Key BigInt = {2},
                                @RequestCode Int= {3},
                                @Request_PID Int = {4},
                                @AgentDevice_KeyExecutor Int = {5},
                                @Command varchar(max) = @RequestCommand,
                                @RequestRunID varchar(50) = @RequestRunIDValue ;
                        -------------------------------------
                        --WorkToken: 
                        -------------------------------------
                        IF EXISTS(SELECT 1 FROM[WorkToken] 
                                    WHERE ProcessRunID = @ProcessRunID)
                        BEGIN
                            UPDATE[WorkToken]
                            SET[User_Key] = @vUser_Key,
                                [Entity_Key] = @vEntity_Key,
                                [WorkType] = 1,
                                [WorkCommand] = SUBSTRING(@Command, 1, 399),
                                [WorkTitle] = @WorkTitle,
                                [UpdatedAt] = GETDATE()
                            WHERE ProcessRunID = @ProcessRunID;
                        END
                        ELSE
                        BEGIN
                            INSERT INTO[WorkToken]([User_Key], [Entity_Key], [WorkType], [RefreshRunID], 
                                        [WorkCommand], [WorkTitle], [ProcessRunID], [UpdatedAt], [CreatedAt])
                            VALUES(@vUser_Key,
                                    @vEntity_Key,
                                    1,
                                    @RequestRunID,
                                    SUBSTRING(@Command, 1, 399),
                                    @WorkTitle,
                                    @ProcessRunID,
                                    GETDATE(),
                                    GETDATE());
                                        END;

                        SELECT TOP(1) @WorkToken = CONVERT(varchar(40), WorkToken)
                                FROM[WorkToken]
                                    WHERE[ProcessRunID] = @ProcessRunID
                                ORDER BY CreatedAt DESC;

                        -------------------------------------
                        --DealingRequest: 
                        -------------------------------------
                        IF EXISTS(SELECT 1 FROM[DealingRequest] WHERE WorkToken = @WorkToken)
                        BEGIN
                            UPDATE[DealingRequest]
                            SET[AgentDevice_KeyRequest] = @AgentDevice_KeyRequest,
                                [RequestRunID] = @RequestRunID,
                                [RequestCode] = @RequestCode,
                                [RequestCommand] = @Command,
                                [Request_PID] = @Request_PID,
                                [AgentDevice_KeyExecutor] = @AgentDevice_KeyExecutor,
                                [CreatedAt] = GETDATE(),
                                [ProcessRunID] = @ProcessRunID,
                                [End_This_PID] = NULL,	
                                [End_All_PID] = NULL
                            WHERE WorkToken = @WorkToken;
                        END
                        ELSE
                        BEGIN
                            INSERT INTO[DealingRequest]([WorkToken], [AgentDevice_KeyRequest], [RequestRunID], 
                                        [RequestCode], [RequestCommand], [Request_PID], [AgentDevice_KeyExecutor], [CreatedAt], [ProcessRunID],[LineOwnerID],[DealingProtocol_Key])
                            VALUES(@WorkToken,
                                    @AgentDevice_KeyRequest,
                                    @RequestRunID,
                                    @RequestCode,
                                    @Command,
                                    @Request_PID,
                                    @AgentDevice_KeyExecutor,
                                    GETDATE(),
                                    @ProcessRunID,
                                    @LineOwnerIDValue,
                                    @Protocol_Key);
                        END;

                        -------------------------------------
                        --Retorn
                        -------------------------------------
                        SELECT @WorkToken;",
                       DSConstantArea.EnvrmDeviceKey, iInstance, Protocol_Key, WorkTokenType,
                       DSConstantArea.EnvrmProcessID, DeviceKey);

                // The user and entity keys are sent as text and stored into Int variables inside
                // the batch, so they must hold numbers such as "-1". The command and title pass
                // through DSWithoutHarps before they are stored.
                Microsoft.Data.SqlClient.SqlParameter[] sParameters = { 
                   new Microsoft.Data.SqlClient.SqlParameter("@RequestCommand", System.Data.SqlDbType.NVarChar) {Value = DSToolkitBase.DSWithoutHarps(_WorkCommand) }, //4000
                   new Microsoft.Data.SqlClient.SqlParameter("@WorkTitle", System.Data.SqlDbType.NVarChar, 400) { Value = DSToolkitBase.DSWithoutHarps(Task_Title) },
                   new Microsoft.Data.SqlClient.SqlParameter("@UserKeyValue", System.Data.SqlDbType.NVarChar, 50) { Value = Default.vUser_Key },
                   new Microsoft.Data.SqlClient.SqlParameter("@EntityKeyValue", System.Data.SqlDbType.NVarChar, 50) { Value = Default.vEntity_Key },
                   new Microsoft.Data.SqlClient.SqlParameter("@RequestRunIDValue", System.Data.SqlDbType.NVarChar, 50) { Value = _Instance ?? string.Empty },
                   new Microsoft.Data.SqlClient.SqlParameter("@LineOwnerIDValue", System.Data.SqlDbType.NVarChar) { Value = Convert.ToString(DSConstantArea.OwnerId) ?? string.Empty }
                };

                // The batch ends with SELECT @WorkToken, so the scalar result is the token as
                // text.
                vRetorn = MetaDataSystem.ExecuteScalar_String(sSql, false, sParameters).ToString();
            }
            catch (Exception ex1){
                // A failure is reported through DSUtilError and leaves the empty string as the
                // return value.
                Default.DSUtilError(ex1);
            }
            return vRetorn;
        }

        /// <summary>
        /// Opens the portal page for the given token. Any failure to start the process is ignored,
        /// and nothing is returned or reported.
        /// </summary>
        public void AccessPelvoTorWithToken(string workToken)
        {
            try
            {
                // The token is appended to the address as it is, and starting a process with that
                // address lets the system open it in its default handler.
                ProcessStartInfo startInfo = new ProcessStartInfo("https://portal.example/?WorkToken=" + workToken);
                Process dsWebProcess = new Process();
                dsWebProcess.StartInfo = startInfo;
                dsWebProcess.Start();
            }catch { }
        }
    }
}
