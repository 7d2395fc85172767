using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ds.tools.lib;
using System.Windows.Forms;

using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX;

namespace EvveRo
{
    public static partial class Default
    {
        // Reset is call by UI to finish refresh, in this process activity will be saved and sent to the server
        public static void RefreshProcess()
        {
            // The master connection is opened here only when none exists yet. Later steps run
            // their work through DSDataWarehouse.Master_SqlCommand, and the finish block closes
            // the connection with CloseMasterConnection.
            if (DSDataWarehouse.Master_SqlConnection == null)
            {
                DatabaseObjects.MainConnector.DataWarehouse.OpenMasterConnection();
            }
            // The refresh-start log entry is considered only when RunIDInstance_Force is empty;
            // with a forced run ID this whole check is skipped.
            if (DSInstanceControl.RunIDInstance_Force == String.Empty)
            {
                // The UNION Select 0 makes the query return a row even when no matching RUN_INFO
                // log row with 'REFRESH START' exists, so ExecuteScalar always has a value to
                // compare with 0.
                string outSQLCheck = string.Format(@"SELECT 1 FROM {0} (NOLOCK) WHERE Entity_Key = @Entity_Key and 
                            ResultType = {1} AND Trim(RefreshRunID) = @RefreshRunID AND [Desc] like '%REFRESH START%' UNION Select 0",
                      vMetaDataSystem_zLog_ETLName,
                      (int)TransitLog.TransitLogResultType.RUN_INFO);

                // int.Parse turns User_Select_Entity_Key into the entity key. An empty or
                // non-numeric key throws FormatException here, and this line sits outside every
                // try block in this method.
                SqlParameter[] parameters = { new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = int.Parse(DSSecurity.User_Select_Entity_Key) },
                                              new SqlParameter("@RefreshRunID", SqlDbType.NChar, 50){ Value= DSInstanceControl.RunIDInstance_Force },
                                              new SqlParameter("@ProcessRunID", SqlDbType.BigInt){ Value= DSInstanceControl.DSProcessRunID}};

                // Verificar se o Refresh START já foi enviado, evita várias mensagens de Refresh start...
                if (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(outSQLCheck, parameters) == 0)
                {
                    // The start line joins product, server, database, project, framework and
                    // version. Replace(", ,", ",") removes one empty part: for example "A, , B"
                    // becomes "A, B".
                    DSUtilLog("             REFRESH START: " + (gAppCnstETLProdNam + ", " + DSinfo_SRVNAME + ", " + DSinfo_DBNAME + ", " +
                                                       DSinfo_PJTNAME + ", " + GetRunningFrameworkVersion() + ", " + gAppCnstETLVerFull + ".").Replace(", ,", ","),
                              "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_on);
                }
            }

            // SQLEntity
            String outSQL = string.Format(@"
                        Update [DealingRequest] WITH (ROWLOCK, UPDLOCK) SET [ReturnCode] = {0},Executor_PID = @Executor_PID,[UpdatedAt] = Getdate() 
                            From [DealingRequest] WHERE TRIM([RequestRunID])= @Entity_Instance AND Executor_PID IS NULL AND(ReturnCode IS NULL or ReturnCode < 1);",
            (int)RequestSolicitation.Started);

            // The UPDATE sets ReturnCode to Started and stamps this process ID on DealingRequest
            // rows for the old run ID. It only touches rows with no Executor_PID and a ReturnCode
            // that is null or below 1, so rows another executor already stamped keep their values.
            // Trim() is applied to RunIDInstance_Old, and Int32.Parse is applied to
            // EnvrmProcessID.
            SqlParameter[] parameterw = { new SqlParameter("@Entity_Instance", SqlDbType.NVarChar, 50) { Value= DSInstanceControl.RunIDInstance_Old.Trim()  },
                                        new SqlParameter("@Executor_PID", SqlDbType.Int) { Value= Int32.Parse(DSConstantArea.EnvrmProcessID) } };
            // Requests are claimed before the abort check, so they stay marked as Started even
            // when the refresh stops right after.
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(outSQL,
                                                        DSConstantArea.DefaultCommandTimeout,
                                                        true, true, parameterw, false);

            // On abort the method returns before the finish block. No end log, finish mail,
            // job-key reset or CloseMasterConnection happens on this path.
            if (RefreshControl.IsAbortProcess())
            {
                return;
            }

            // General error trap to not show SQL errors in the connection area
            try
            {
                // Trying again, opening the Datawarehouse to see it automatically
                if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                {
                    // ActivateDataWarehouse resolves the connection string and copies it into
                    // DSDataWarehouse and the main connector. Here it runs because the server name
                    // is missing.
                    ActivateDataWarehouse();
                }
                if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                {
                    // This is a second attempt. It covers the case where the server name was
                    // already set but no connection string has been built, and also the case where
                    // the first attempt left it empty.
                    ActivateDataWarehouse();
                }

                // ActivateDataWarehouse clears ConnectionStrings before rebuilding it and swallows
                // its own exceptions. An empty string after both attempts is therefore how a
                // failed activation is detected and turned into error 6060.
                if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: 6060] - Initialization failed, Entity(" + vEntity_Key + ") Indeterminate DataWarehouse!", false);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception during activation produces the same 6060 message, plus a log entry
                // with the exception details, and ends the refresh.
                RefreshControl.SetMessageResult("[DS ERROR: 6060] - Initialization failed, Entity(" + vEntity_Key + ") Indeterminate DataWarehouse!", false);
                DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return;
            }

            try
            {
                DSUtilLog("   Refresh Process [RL " + DSToolkitBase.LineNumber() + "]", "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_on);

                #region Verify access to the Database
                #region Verify device access is enabled

                // The connection test applies only when this machine is the writing device.
                // ConfigureEnvironmentDevice sets that device from the master agent. On any other
                // device the refresh goes on without testing the connection.
                if (DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK == DSConstantArea.EnvrmDeviceKey)
                {
                    if (!String.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                    {
                        // If the connection test fails, Statement_Environment is cleared. In the
                        // admin UI with no ArgUICode, the error is logged and the CTDataWarehouse
                        // dialog is shown modally. Otherwise the message is stored on
                        // RefreshControl with the abort flag set to true. Both paths return.
                        if (!DatabaseObjects.MainConnector.DataWarehouse.CheckConnection())
                        {
                            DSConstantArea.Statement_Environment = String.Empty;
                            if ((DSConstantArea.UIAtive) && (DSConstantArea.UIADM_on) && string.IsNullOrEmpty(ArgUICode))
                            {
                                DSUtilLog("Connection to the data warehouse failed.Please check the credentials: " + DSConstantArea.gAppCstLineSkip + "[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " +
                                          gAppCnstMessIPv4DataWarehouse, DSDataWarehouse.ConnectionStrings, gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                var CTDataWarehouse = new CTDataWarehouse();
                                CTDataWarehouse.ShowDialog();
                            }
                            else
                            {
                                RefreshControl.SetMessageResult("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] Connection to the data warehouse failed.Please check the credentials", true);
                            }
                            return;
                        }
                    }
                    else
                    {
                        // A writing device with no connection string only logs the error, without
                        // setting a RefreshControl message, and then returns.
                        DSConstantArea.Statement_Environment = String.Empty;
                        DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " + gAppCnstMessIPv4DataWarehouse, DSDataWarehouse.ConnectionStrings, gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        return;
                    }
                }
                #endregion
                #endregion  DW

                #region Refresh Main

                // The resolved connection string is copied into the main connector, which the
                // table refresh and the later Execute calls use.
                DatabaseObjects.MainConnector.DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;

                // Both the metadata and the warehouse connector get ControlTableCreate set to true
                // before the table refresh starts.
                bool sb = true;
                DatabaseObjects.MainConnector.MetaDataSystem.ControlTableCreate = sb;
                DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = sb;
                try
                {
                    // Exceptions raised by this call are logged as 777X for cancellations and 777B
                    // for anything else. They are not rethrown, so access is still released and
                    // the closing commands still run.
                    RefreshControl.RefreshTableAsync();
                }
                catch (OperationCanceledException e)
                {
                    DSUtilLog("[DS ERROR: 777X] - " + e.Message, GetExceptionInformation(e).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                }
                catch (Exception e)
                {
                    DSUtilLog("[DS ERROR: 777B] - " + e.Message, GetExceptionInformation(e).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                }
                #endregion

                // Execute at the end of the process. If something wrong, we alread get some error...
                ReleaseAccess_Allowed(0, DSInstanceControl.RunIDInstance_Old);

                // This routine is used for to cleaning the temp table after refresh process for finish 
                if (DSDataWarehouse.Master_SqlCommand != null && !string.IsNullOrEmpty(DSDataWarehouse.Master_SqlCommand.CommandText))
                {
                    // A pending cleanup command in Master_SqlCommand runs against the warehouse.
                    // If it fails, the text from Execute_Return_Error is merged into the result
                    // before the failure is classified.
                    if (!DatabaseObjects.MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                    {
                        RefreshControl.MergeMessageResult(RefreshControl.Execute_Return_Error);
                        // An error mentioning both "definition" and "column" is rewritten by
                        // inserting a table-construction note after the first line break that
                        // precedes "T", and a support note is appended. The command text is then
                        // cleared so the same command is not executed again.
                        if (RefreshControl.ComandResult.ToLower().Contains("definition") && RefreshControl.ComandResult.ToLower().Contains("column"))
                        {
                            RefreshControl.SetMessageResult(RefreshControl.ComandResult.Replace(DSConstantArea.gAppCstLineSkip + "T", DSConstantArea.gAppCstLineSkip + "Construct failure on table in data warehouse. T") + "Contact support@etlvendor.example for assistance.", RefreshControl.ComandAbort);
                            DSUtilLog(RefreshControl.ComandResult, "_", gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, true);
                            DSDataWarehouse.Master_SqlCommand.CommandText = String.Empty;
                        }
                        else if (!DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure)
                        {
                            // Any other failure sets error 0901 only if no connection failure was
                            // recorded before. It then records one, which skips the Direct_Command
                            // step and suppresses error 0903 at the close command.
                            RefreshControl.SetMessageResult("[DS ERROR : 0901] " + gAppCnstMessIPv4DataWarehouse, false);
                            DSUtilLog(RefreshControl.ComandResult, "_", gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, true);
                            DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure = true;
                        }
                    }
                }
                // A pending Direct_Command runs only while no connection failure is recorded. It
                // passes through DSDualBracket and then reuses Master_SqlCommand.
                if (!DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure && !String.IsNullOrEmpty(DatabaseObjects.MainConnector.DataWarehouse.Direct_Command))
                {
                    DSDataWarehouse.Master_SqlCommand.CommandText = DSDualBracket(DatabaseObjects.MainConnector.DataWarehouse.Direct_Command, false);
                    if (!DatabaseObjects.MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                    {
                        // A failure merges error 8803a into the result, while success calls
                        // ClearResult on RefreshControl. Either way Direct_Command is emptied
                        // afterwards so it is not run twice.
                        RefreshControl.MergeMessageResult("[DS ERROR : 8803a] - " + gAppCnstMessIPv4DataWarehouse, false);
                    }
                    else
                    {
                        RefreshControl.ClearResult();
                    }

                    // move do memory and get out from process is execution is not tacking place more
                    DatabaseObjects.MainConnector.DataWarehouse.Direct_Command = "";
                }

                DSUtilLog("      Writing log", "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_on);
                // When a close command is set, it replaces the Master_SqlCommand text and is
                // executed by the condition below.
                if (RefreshControl.RefreshCloseCommand != "")
                {
                    // With no close command set, nothing is run at this step.
                    DSDataWarehouse.Master_SqlCommand.CommandText = RefreshControl.RefreshCloseCommand;
                }
                // The close command runs only when it is non-empty and Master_SqlCommand exists. A
                // failure merges the execution error and sets 0903 just once, as with 0901 above.
                if (RefreshControl.RefreshCloseCommand != "" && DSDataWarehouse.Master_SqlCommand != null && !DatabaseObjects.MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                {
                    RefreshControl.MergeMessageResult(RefreshControl.Execute_Return_Error);
                    if (!DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure)
                    {
                        RefreshControl.SetMessageResult("[DS ERROR : 0903] " + gAppCnstMessIPv4DataWarehouse, false);
                        DSUtilLog(RefreshControl.ComandResult, "_", gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, true);
                        DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure = true;
                    }
                }

                // In debug mode any collected result text is also shown through DSDebugMode before
                // the finish block.
                if (DSLog.bDebug_on && (RefreshControl.ComandResult != ""))
                {
                    DSDebugMode(RefreshControl.ComandResult);
                }
            }
            catch (Exception e)
            {
                // Any other exception in the refresh steps is logged as 8803 and is not rethrown.
                // The finish block below therefore runs after both success and a logged failure.
                DSUtilLog("Refresh Process[DS ERROR: 8803] " + DSConstantArea.gAppCstLineSkip + e.Message, GetExceptionInformation(e).ToString(), gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                if (DSLog.bDebug_on)
                {
                    DSDebugMode("Refresh Process [DS ERROR : 8803] " + DSConstantArea.gAppCstLineSkip + e.Message);
                }
            }

            #region main operation Finish
            // The finish block resets DSTskbrLGMode to -1 and writes the end entries. A non-empty
            // result is logged at level 1 even when debug is off.
            DSTskbrLGMode = -1;
            if (DSLog.bDebug_on)
            {
                DSDebugMode("   End  [RL " + DSToolkitBase.LineNumber() + "]");
            }
            if (DSLog.bDebug_on && (RefreshControl.ComandResult != ""))
            {
                DSDebugMode(RefreshControl.ComandResult);
            }
            DSUtilLog("   End  [RL " + DSToolkitBase.LineNumber() + "]", "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_on);
            // This logs result text left by earlier steps, such as the 0901, 0903 or 8803a
            // messages.
            if (!String.IsNullOrEmpty(RefreshControl.ComandResult))
            {
                DSUtilLog(RefreshControl.ComandResult, "_", gAppCnstETLProdNam, 1, false, DSLog.bDebug_on);
            }

            #region Send FINISH Mail Process
            // The finish mail is sent only when a job key is active. The key is cleared
            // afterwards, so a later refresh starts with no active job unless one is set again.
            if (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active))
            {
                DSMail.Refresh();
            }
            #endregion
            #endregion
            RefreshControl.Job_Key_Active = string.Empty;
            // This closes the master connection, which was opened at the start of this method or
            // earlier.
            DatabaseObjects.MainConnector.DataWarehouse.CloseMasterConnection();
        }

        /// <summary>
        /// Valida a lista de colunas de controle do statement e a reconstrói quando está vazia ou não confere com a quantidade de colunas.
        /// </summary>
        public static bool ValidCtrColumnLst(DSStatement stmCurr, String SQLStatement = "")
        {
            // A null statement returns false. Otherwise the method returns true when the list was
            // already consistent or was rebuilt, and false when no SQL or no column list could be
            // found.
            if (stmCurr != null)
            {
                // The consistency rule is that the number of "],[" separators plus one must equal
                // the column count. For example, "[A],[B],[C]" counts 3, so with four columns the
                // list is cleared and rebuilt below. The rule is checked only when there is more
                // than one column.
                if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && stmCurr.vStamentColumnsList.Count > 1 &&
                    DSStringOccur(stmCurr.Work_CtrlColumnSList, "],[") + 1 != stmCurr.vStamentColumnsList.Count)
                { stmCurr.Work_CtrlColumnSList = string.Empty; }

                // Everything below runs only when the list is empty, either from the start or
                // after the consistency check cleared it.
                if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                {
                    // The SQL argument is optional; when it is empty, the statement's own stored
                    // SQL is used instead.
                    if (String.IsNullOrEmpty(SQLStatement))
                    {
                        // Somente para Mapping Colunms, para que não muda do que estava, mas em casos problemas.....
                        SQLStatement = stmCurr.vStatement_SQLStatement;
                    }

                    // With no SQL from either source there is nothing to derive columns from, so
                    // the method returns false.
                    if (string.IsNullOrEmpty(SQLStatement))
                        return false;

                    // The mapping routines below run only when the first column has no target
                    // name. Otherwise the list is filled by the generic fallbacks that follow.
                    if ((stmCurr.vStamentColumnsList.Count > 0) && String.IsNullOrEmpty(stmCurr.vStamentColumnsList[0].TargetColumnName))
                    {
                        // When the SQL contains AS and there are no control column names, the
                        // column list is cleared and rebuilt from the lighter form of the
                        // statement. This branch does not assign Work_CtrlColumnSList, so the
                        // empty-list checks below can still fill it.
                        if (DSToolkitBase.DSStringContainsAS(SQLStatement))
                        {
                            /// So alguma dessas condições abaixo não teria essa rotina, ela ha de ser utilizada caso encontre um source no SQL que não exista no destino, não recebera o default.
                            if ((stmCurr.Work_CtrlColumnName.Count == 0) || String.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                            {
                                stmCurr.vStamentColumnsList.Clear();
                                EvveRo.RENBELIX.DatabaseObjects.DSCMapping.BuildColumnList(EvveRo.RENBELIX.DatabaseObjects.DSCMapping.Light_Statement(SQLStatement), stmCurr, true);
                            }
                        }
                        else if ((stmCurr.Work_CtrlColumnName.Count == stmCurr.vStamentColumnsList.Count) || (stmCurr.Work_CtrlColumnName.Count == 1 && String.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0])))
                        {
                            // SAME ORDER: SELECT NUS no OU para SP e view that not was recorded in memo.
                            stmCurr.Work_CtrlColumnSList = DSCMapping.GetColumnList_byMemo(stmCurr);
                        }
                        else
                        {
                            // SAME ORDER: SELECT NUS no OU para SP e view that not was recorded in memo.
                            stmCurr.Work_CtrlColumnSList = DSCMapping.GetColumnList_byStatement(SQLStatement, stmCurr);
                        }
                    }
                    // The fallbacks run in order, and each one only runs if the list is still
                    // empty. GetColumnList is tried on the SQL first, then
                    // GetColumnList_byStatement on the Light_Statement form.
                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    {
                        // Resgate de colunas que estão duplicadas ou variaveis... Mantida mas não so para plano Professional
                        stmCurr.Work_CtrlColumnSList = EvveRo.RENBELIX.DatabaseObjects.DSCMapping.GetColumnList(SQLStatement, stmCurr);
                    }
                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    {
                        // Essa condição avalia se o sequencia do SQL não vai acrescentar erro    
                        stmCurr.Work_CtrlColumnSList = EvveRo.RENBELIX.DatabaseObjects.DSCMapping.GetColumnList_byStatement(DSCMapping.Light_Statement(SQLStatement), stmCurr);
                    }
                    // When every routine left the list empty, a failure is logged under the
                    // mapping debug flag and false is returned, so the caller must not rely on the
                    // control columns.
                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    {
                        // Tudo falhou, não tem o que fazer, falta de clareza no código
                        DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", Column list : Failure", "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_Mapping);
                        return false;
                    }
                    // With no control column names, or a blank first name, a reset is forced so
                    // the control columns are built from the new list.
                    if (stmCurr.Work_CtrlColumnName.Count == 0 || string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                    {
                        // Por default
                        stmCurr.Work_Ctrl_ColumnReset = true;
                    }
                    // The control columns are rebuilt first and then polished, so a reset list is
                    // always passed through PolishingCtrlColumn.
                    if (stmCurr.Work_Ctrl_ColumnReset)
                    {
                        EvveRo.RENBELIX.DatabaseObjects.DSCMapping.BuildCtrlColumn(stmCurr);
                        // Prevent wrong ControlColumn influence the all SP.  
                        EvveRo.RENBELIX.DatabaseObjects.DSCMapping.PolishingCtrlColumn(stmCurr, false);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The data source's device name is taken from dicDataSource, and its agent key is looked
        /// up by that name. Both are written to the DataSource row, and the change is logged with
        /// the user name. Any exception, including a dsKey missing from dicDataSource, is caught by
        /// the empty catch and ignored.
        /// </summary>
        public static void SetAgentDevice(int dsKey)
        {
            try
            {
                // The watchdog is turned off only if it was on, and only that case turns it back
                // on after the update.
                bool watchDogWasEnabled = DSInstanceControl.CTL_UI_WDogEnabled;
                if (watchDogWasEnabled)
                {
                    DSTimers.AsyncUICntrlUserWatchDog_Off();
                }
                // Verificar se esta dentro da compatibilidade do modelo de dados da Entity
                String vDS_DeviceFullName = dicDataSource[dsKey].vDataSource_DeviceFullName;
                int vAgentDevice_Key = ds.tools.lib.DSUtil.DSGetAgentKeybyName(vDS_DeviceFullName);

                String SQLStatement = "UPDATE [DataSource]  SET [DeviceFullName] = @DeviceFullName, AgentDevice_Key = @AgentDevice_Key WHERE [DataSource_key] = @DataSource_key;";

                SqlParameter[] parameters = { new SqlParameter("@DataSource_key", SqlDbType.Int){ Value = dsKey },
                                  new SqlParameter("@AgentDevice_Key", SqlDbType.Int){ Value = vAgentDevice_Key },
                                  new SqlParameter("@DeviceFullName", SqlDbType.NVarChar, 200){ Value = vDS_DeviceFullName }
                                };

                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(SQLStatement,
                                DSConstantArea.DefaultCommandTimeout,
                                true, true, parameters);

                // The log line records user, data source key, new device name and agent key, in
                // that order.
                DSUtilLog(String.Format("{0},DataSource Key({1}) - change the default device to {2}.{3}", DSSecurity.User_UserName, dsKey, vDS_DeviceFullName, vAgentDevice_Key), "", gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                if (watchDogWasEnabled)
                {
                    DSTimers.AsyncUICntrlUserWatchDog_On();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// An Agent row is inserted for the current entity and the given device name only when none
        /// exists, so repeated calls for the same pair add no second row. Null values are sent as
        /// DBNull.
        /// </summary>
        public static void SetAgent(String deviceName)
        {
            // The watchdog state is read before the try block so the finally block can restore it
            // even when the insert throws.
            bool watchDogWasEnabled = DSInstanceControl.CTL_UI_WDogEnabled;
            try
            {
                if (watchDogWasEnabled)
                {
                    DSTimers.AsyncUICntrlUserWatchDog_Off();
                }
                // These parameters get no explicit SqlDbType, so their types come from the values.
                // The call below passes 100 in the position where other calls in this file pass
                // DefaultCommandTimeout.
                SqlParameter[] parameters = { new SqlParameter("@Entity_Key", (object)vEntity_Key ?? DBNull.Value),
                                              new SqlParameter("@EntityID", (object)vEntity_EntityID ?? DBNull.Value),
                                              new SqlParameter("@DeviceName", (object)deviceName ?? DBNull.Value) };
                // Verificar se esta dentro da compatibilidade do modelo de dados da Entity
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                                             @"-- Activation of the local Agent on this entity
                If Not Exists(Select 1 from [Agent] WITH (NOLOCK) where [Entity_Key] = @Entity_Key and [DeviceName] = @DeviceName) 
                   INSERT INTO [Agent] ([Entity_Key],[EntityID],[DeviceName],[RemoteAccess],[Status],[Enabled])  VALUES(@Entity_Key, @EntityID, @DeviceName, 1, 1, 1)",
                                                              100, false, true, parameters);
            }
            catch
            {
                // Insert failures are logged with a line tag and are not rethrown.
                DSUtilLog(String.Format(" [DS ERROR : {0} ] SetAgent - Error when try to insert Agent.", DSToolkitBase.LineNumber()), "", gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
            finally
            {
                if (watchDogWasEnabled)
                {
                    DSTimers.AsyncUICntrlUserWatchDog_On();
                }
            }
        }

        ////Primeira coisa que temos que fazer é anexar o agente local ao privado, se tiver chaves já habilitadas no caso foi criada pela o aplicativo agente no caso no computador do cliente, ficara lá.
        ////Se for o cliente e for rodar "rolar" um refresh em The Entity para ele private Agente e Master agent é o mesmo
        ////ela pode ser nula

        public static void GetAgentDevice()
        {
            // The shared device dictionary is cleared first and only replaced after the steps
            // below complete. If a step throws, the outer catch logs a critical error and the
            // dictionary stays empty.
            try
            {
                // Definição do nome do Device, se ele for pai, quem gerencia todos os outros do mesmo usuario/entity também 
                ds.tools.lib.DSUtil.dicAgentDeviceList.Clear();

                string psDeviceFullName = ds.tools.lib.DSUtil.DSDeviceFullName();
                // An empty user key becomes 0, while a non-numeric one throws inside the try
                // block.
                int piUser_Key = !string.IsNullOrEmpty(vUser_Key) ? Int32.Parse(vUser_Key) : 0;
                int psAgentDeviceKey;
                bool pbRemoteAccess = false;

                // 1. Ensure single AgentDevice row for this device/user
                RecoverAgentKeyForCurrentDevice(psDeviceFullName, piUser_Key, out psAgentDeviceKey, out pbRemoteAccess);
                // A zero agent key means the device row could not be inserted or recovered. The
                // exception raised here is caught by the outer catch.
                if (psAgentDeviceKey == 0)
                {
                    throw new Exception("Error when insert or update AgenteDevice");
                }

                GrantEntityUserExists(piUser_Key);

                // 2. Make sure exactly one Agent exists in metadata and is linked to this device
                NormalizeEntityAgent(psAgentDeviceKey);

                // 3. Build dictionary from metadata
                Dictionary<int, DSAgentDevice> pdicAgentDevice = PopulateDeviceDictionary(piUser_Key, psAgentDeviceKey);

                // 4. Make sure default master agent(s) exist in dictionary
                try
                {
                    // Failures while adding the default master agents are logged. Without a UI the
                    // process exits; with a UI it continues with whatever the dictionary already
                    // holds.
                    InsertDefaultMasterAgentInDictionaryDevice(piUser_Key, pdicAgentDevice);
                }
                catch (Exception e)
                {
                    DSUtilLog("Error in dictionary Devices to " + psDeviceFullName + ". " + e.Message, "", gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                    if (!DSConstantArea.UIAtive) { ETLExit(); }
                }
                // 5. Sort in memory by key (keeps behavior)
                ds.tools.lib.DSUtil.dicAgentDeviceList = pdicAgentDevice.OrderBy(k => k.Key).ToDictionary(x => x.Key, y => y.Value);

                // 6. Insert or update agent for this device, while key already is set pess to execution to update
                if (!DSADMMODE)
                {
                    // The environment device is normalized only outside admin mode.
                    NormalizeEnvironmentDevice(psDeviceFullName, piUser_Key, psAgentDeviceKey, pbRemoteAccess);
                }

                // An empty device list is logged. When no UI is active the process exits;
                // otherwise the master agent is still set from the empty list.
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count == 0)
                {
                    DSUtilLog(String.Format(" [DS ERROR : {0}] GetAgentDevice - No Agent Device found.", DSToolkitBase.LineNumber()), "", gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    if (!DSConstantArea.UIAtive) { ETLExit(); }
                }

                // Set Master Agent for default 
                ds.tools.lib.DSUtil.DSSetMasterAgentKeyAndName(DSADMMODE && vEntity_LocalExecution);

                // The agent used to create a relationship with the Entity
                SetAgent(psDeviceFullName);
            }
            catch
            {
                // Any exception in these steps ends up here and is only logged. Callers therefore
                // cannot tell success from failure except through the state of the dictionary.
                DSUtilLog(String.Format(" [DS ERROR : {0}] GetAgentDevice - Critical Error.", DSToolkitBase.LineNumber()), "", gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }
        }

        // carried from Default.9.2.cs (left out of the build)
        /// <summary>
        /// Resolves the warehouse connection string and copies it to the main connector. Failures
        /// are only logged. Because ConnectionStrings is cleared first, a failure always leaves it
        /// empty for the caller to detect.
        /// </summary>
        public static void ActivateDataWarehouse()
        {
            try
            {
                // Clearing the string first means that a failure before the new value is assigned
                // leaves it empty.
                DSDataWarehouse.ConnectionStrings = string.Empty;
                // Data source key 1 is removed from the dictionary; Remove returns false instead
                // of throwing when the key is absent.
                dicDataSource.Remove(1);

                // The schema name resolved from Schema_BaseName is stored both as
                // DefaultSchemaName_Out and as EnvrmDSDWShm.
                var defaultSchemaName = DSDataWarehouse.DSWhatIsMySchemaName(DSDataWarehouse.Schema_BaseName);                
                DSDataWarehouse.DefaultSchemaName_Out = defaultSchemaName;

                DSConstantArea.EnvrmDSDWShm = defaultSchemaName;

                // The warehouse key is set only when empty, defaulting vUser_DataWarehouse_Key to
                // "1" when that is empty too. SetDataWarehouse then loads the settings for the
                // key.
                if (string.IsNullOrEmpty(DSDataWarehouse.Key))
                {
                    if (string.IsNullOrEmpty(vUser_DataWarehouse_Key)) 
                        vUser_DataWarehouse_Key = "1"; // Data default

                    DSDataWarehouse.Key = vUser_DataWarehouse_Key;

                    SetDataWarehouse(DSDataWarehouse.Key);
                }

                // A non-blank SqlConnString is used as-is and takes precedence over building a
                // string from server, database and credentials.
                if (DSDataWarehouse.SqlConnString != null && DSDataWarehouse.SqlConnString.Trim() != string.Empty)
                {
                    DSDataWarehouse.ConnectionStrings = DSDataWarehouse.SqlConnString;
                }
                else
                {
                    // The builder receives trimmed parts and the password after DSUnQuotMarks. A
                    // null part makes Trim throw, which the catch below logs.
                    DSDataWarehouse.ConnectionStrings =
                        SqlServerConnBuilder.GetConnectionSqlServer(
                            (SqlServerConnBuilder.SqlServerAutentication)DSDataWarehouse.AutenticationType,
                            DSDataWarehouse.ServerName.Trim(),
                            DSDataWarehouse.DBName.Trim(),
                            DSDataWarehouse.Username.Trim(),
                            DSUnQuotMarks(DSDataWarehouse.Password.Trim()),
                            DSDataWarehouse.SqlConnString);

                    // An empty server name discards the built string, so callers see an empty
                    // connection string.
                    if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                        DSDataWarehouse.ConnectionStrings = string.Empty;
                }

                // The result is mirrored into the main connector, and AssignVirtualDw is called
                // with false.
                DatabaseObjects.MainConnector.DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;
                
                AssignVirtualDw(false);
            }
            catch (Exception ex)
            {
                // Failures are only logged under ETLExecutableName; nothing is rethrown.
                DSUtilLog("Activate DataWarehouse: " + ex.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// The devices are set up once per process: when the shared dictionary already has entries,
        /// the method returns at once.
        /// </summary>
        public static void ConfigureEnvironmentDevice()
        {
            try
            {
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count > 0) return;

                if (ds.tools.lib.DSLog.bDebug_on)
                    DSUtilLog("ETL+ Determining the devices.", "", "Administrator login PelvoTor", 80, true, ds.tools.lib.DSLog.bDebug_on, ds.tools.lib.DSLog.bDebug_on);


                var deviceFullName = ds.tools.lib.DSUtil.DSDeviceFullName();
                var deviceUserKey = !string.IsNullOrEmpty(vUser_Key) ? int.Parse(vUser_Key) : 0;

                var currentDeviceAgentKey = 0;
                bool shouldApplyDefaultConfig = true;

                // shouldApplyDefaultConfig starts as true but is overwritten by the out parameter
                // before it is used.
                RecoverAgentKeyForCurrentDevice(deviceFullName, deviceUserKey, out currentDeviceAgentKey, out shouldApplyDefaultConfig);
                
                if (currentDeviceAgentKey == 0)
                    throw new Exception("Error when insert or update AgenteDevice");

                GrantEntityUserExists(deviceUserKey);
                NormalizeEntityAgent(currentDeviceAgentKey);


                // The device dictionary is loaded for the entity key, or 0 when the key is empty,
                // using the metadata connection string.
                var dicAgentDevicesResult = ds.tools.lib.DSWindowsDevice.PopulateDeviceDictionary(string.IsNullOrEmpty(vEntity_Key) ? 0 : int.Parse(vEntity_Key), DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings);

                try
                {
                    // A null or empty dictionary, or any failure while reading the service version
                    // or adding the default master agents, is logged and ends the process with
                    // exit code 42.
                    if (IsDeviceDictionaryNullOrEmpty(dicAgentDevicesResult))
                        throw new Exception("Error in dictionary Devices to " + deviceFullName);

                    // The target service version comes from this device's entry when present.
                    // Otherwise the running ETL version is used.
                    if (dicAgentDevicesResult.ContainsKey(currentDeviceAgentKey))
                        DSConstantArea.ServiceVersion = dicAgentDevicesResult[currentDeviceAgentKey].ServiceVersion; // Version Target
                    else
                        DSConstantArea.ServiceVersion = DSConstantArea.ETLVersion;

                    InsertDefaultMasterAgentInDictionaryDevice(deviceUserKey, dicAgentDevicesResult);
                }
                catch (Exception ex)
                {
                    DSUtilLog(ex.Message ?? "", GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, DSConstantArea.IsActiveInterface);

                    ETLExit(0, 42);
                }


                // The dictionary is stored unsorted before the environment device is normalized.
                // Unlike GetAgentDevice, this happens whether or not admin mode is on.
                ds.tools.lib.DSUtil.dicAgentDeviceList = dicAgentDevicesResult;
                NormalizeEnvironmentDevice(deviceFullName, deviceUserKey, currentDeviceAgentKey, shouldApplyDefaultConfig);

                // An empty list is logged and, without an active interface, ends the process with
                // exit code 43.
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count == 0)
                {
                    DSUtilLog(string.Format(" [DS ERROR : {0}] GetAgentDevice - No Agent Device found.", DSToolkitBase.LineNumber()), "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                    if (!DSConstantArea.IsActiveInterface)
                        ETLExit(0, 43);
                }

                ds.tools.lib.DSUtil.DSSetMasterAgentKeyAndName(DSConstantArea.IsActiveInterface && vEntity_LocalExecution);

                // The master device chosen above becomes the writing device. RefreshProcess
                // compares this key with EnvrmDeviceKey before testing the warehouse connection.
                DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK = ds.tools.lib.DSUtil.MasterDevicePK;
                DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName = ds.tools.lib.DSUtil.MasterDeviceName;
            }
            catch (Exception ex)
            {
                // Any other exception, including a zero agent key, is logged with its details and
                // not rethrown.
                DSUtilLog(string.Format(" [DS ERROR : {0}] GetAgentDevice - Critical Error.", DSToolkitBase.LineNumber()), GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }
        }
    }
}
