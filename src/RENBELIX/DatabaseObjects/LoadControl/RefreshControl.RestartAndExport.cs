/*
 * Handles the remote-restart, export, deploy and control-column work of the refresh cycle, all on
 * shared static state of the partial class such as Job_Key_Active, DicRefreshSteps, ComandResult
 * and the Load_* script fields. ReStartProcess launches a remote protocol for a frozen statement
 * and polls its status, relaunching the rest of a stack of statement keys when the protocol
 * reports a temporary failure. Exportfile resolves a warehouse table name against the catalog,
 * reads the whole table and writes it as a comma-separated file under DS_Downloads. DeployScript
 * queues a Tableau deploy command row for the entity. StartLoad_Name_Column builds the names,
 * definitions and T-SQL scripts for the union and entity control columns, and may run the
 * add-column script at once.
 */
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {

        #region Variables Process Comunication

        #region ReStart Process - Forzado a ejecutarse


        /// <summary>
        /// Returns false only when the remote protocol can't be started (device offline). It
        /// returns true both when it merely waited on a locked statement and after the polling
        /// loop, whatever that loop's outcome was. StackControl is changed in place, but firstKey
        /// is a value parameter, so its reassignments below never reach the caller.
        /// </summary>
        static private bool ReStartProcess(ref Dictionary<string, DateTime> StackControl, ref string Waitingflag, string firstKey, int iAKey, string sDevice)
        {
            // firstKey must be integer text, since int.Parse throws otherwise; iMake indexes
            // Default.dicStatement and is kept in step with firstKey further down.
            int iMake = int.Parse(firstKey.ToString());



            // A frozen object whose statement is still locked is held by another process, so this
            // call only waits and reports success for a later retry.
            if (DSSocket.IsObjctFrozen(DSInstanceControl.DSProcessRunID, firstKey, "1", Default.dicStatement[iMake].ObjectStats_Key) &&
        DSSocket.Islocked(Default.dicStatement[iMake].vStatement_Key))
            {
                #region Aguardando liberacion de la sentencia.

                // Waitingflag remembers the last key warned about, so repeated calls for the same
                // key sleep without logging again.
                if (Waitingflag != firstKey)
                {
                    Waitingflag = firstKey;
                    Default.DSUtilLog(string.Format("[Warning : 000102,{0} ] (Awaiting release through another process)  {1}",
                        DSToolkitBase.LineNumber(7270), Default.dicStatement[iMake].vStatement_Name_Statement), "", DSConstantArea.ETLExecutableName, 1, true);
                }

                // The short sleep keeps a caller that retries in a loop from spinning on the lock.
                Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                #endregion

                return true;
            }

            // With job "12", statement ID 345 and a data source of type 13, the arguments are "-js
            // 12 -ls 345  -ae ". For any other type the trailing part is empty. Without an active
            // job (a run now) there is no -js; otherwise Job_Key_Active must be integer text.
            long ProtKey = DSSocket.StartProtocol
                   (DSInstanceControl.DSProcessRunID,
                   true, 1, 0, 8, 0, 18, string.IsNullOrEmpty(Job_Key_Active) ? 0 : int.Parse(Job_Key_Active),
                   iAKey,
                   "",
                   string.Format("{0}-ls {1} {2}",
                       string.IsNullOrEmpty(Job_Key_Active) ? "" : "-js " + Job_Key_Active + " ",
                       Default.dicStatement[iMake].vStatement_ID,
                       Default.dicDataSource[Default.dicStatement[iMake].vStatement_DataSource_Key].vDataSource_TypeID == 13 ? " -ae " : ""),
                       "-e " + Default.vEntity_EntityID, "");

            // A positive key means the remote protocol row was created; zero or less falls to the
            // offline branch below.
            if (ProtKey > 0)
            {
                // Up to 100 polls. Each one that doesn't break sleeps the long interval here and
                // three times that at the bottom, so the wait is bounded at about 400 long
                // intervals plus relaunch pauses.
                for (int iWait = 0; iWait < 100; iWait++)
                {

                    // Sleeping before the first check gives the remote process time to write its
                    // status.
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);

                    #region Validacion de adjuste de horario

                    // A ReturnCode above 1 on the current protocol row signals a temporary
                    // failure, which triggers a relaunch of the keys that follow firstKey in the
                    // stack.
                    if (MetaDataSystem
                        .ExecuteScalar(string.Format("SELECT 1 FROM [DealingProtocol] " +
                        "WHERE DealingProtocol_Key = {0} and [ReturnCode] > {1}", ProtKey, 1)) == 1)
                    {
                        Default.DSUtilLog(string.Format("[Warning :  {0} ] {1}, Compensatory schedule adjustment with a temporary failure.",
                            DSToolkitBase.LineNumber(7298), Default.dicStatement[iMake].vStatement_Name_Statement), "", DSConstantArea.ETLExecutableName, 40, true);

                        // vPipe_ID collects the statement list for the relaunch. Example: keys
                        // "5","7","9" with firstKey "5": it starts empty, becomes "-ls" at "5",
                        // then "-ls;7;9". When firstKey is not in the stack, index is -1 and
                        // nothing is relaunched.
                        string vPipe_ID = "-ls";

                        if (StackControl.ContainsKey(firstKey))
                            vPipe_ID = "";

                        // Convertir a lista para fácil manipulación con índices
                        var items = StackControl.ToList();
                        // Buscar el índice del primer elemento que cumple la condición
                        int index = items.FindIndex(x => x.Key == firstKey);
                        // Seleccionar desde ese índice hasta el final
                        if (index >= 0)
                        {
                            // Keys enumerated before firstKey are skipped and not relaunched.
                            foreach (var Ite in items.Skip(index))
                            {
                                if (firstKey == Ite.Key.ToString())
                                {
                                    vPipe_ID = "-ls";
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(vPipe_ID))
                                        vPipe_ID += ";" + Ite.Key;
                                }
                            }

                            // The failing key is dropped and the next key takes its place. With
                            // "5","7","9", firstKey becomes "7".
                            if (!string.IsNullOrEmpty(vPipe_ID))
                            {
                                try
                                {
                                    StackControl.Remove(firstKey);

                                    if (StackControl.Count > 0)
                                    {
                                        // First() takes the first key in the dictionary's
                                        // enumeration order.
                                        firstKey = StackControl.Keys.First();
                                    }
                                    else
                                    {
                                        firstKey = string.Empty;
                                        // With the stack empty there is nothing to relaunch, and
                                        // the next pass breaks at the empty-key check.
                                        continue;
                                    }
                                }
                                catch
                                {
                                    // Any failure while removing discards the whole stack.
                                    StackControl.Clear();
                                    firstKey = string.Empty;
                                }

                                // Turns "-ls;7;9" into "-ls 7;9", the form passed to the remote
                                // process.
                                vPipe_ID = vPipe_ID.Replace("-ls;", "-ls ");

                                // ProtKey is replaced, so later polls read the relaunched
                                // protocol's row and not the failed one.
                                ProtKey = DSSocket.StartProtocol
                                      (DSInstanceControl.DSProcessRunID,
                                      true, 1, 0, 8, 0, 18, string.IsNullOrEmpty(Job_Key_Active) ? 0 : int.Parse(Job_Key_Active),
                                      iAKey,
                                      "",
                                      (string.IsNullOrEmpty(Job_Key_Active) ? "" : "-js " + Job_Key_Active + " ") +
                                            vPipe_ID +  " " +
                                            (Default.dicDataSource[Default.dicStatement[iMake].vStatement_DataSource_Key].
                                            vDataSource_TypeID == 13 ? " -ae " : ""),
                                            "-e " + Default.vEntity_EntityID, "");

                                // A double pause lets the relaunched protocol register before the
                                // status checks.
                                Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong * 2);

                                // iMake must follow the new firstKey so the status checks use its
                                // ObjectStats_Key.
                                iMake = int.Parse(firstKey.ToString());
                            }
                        }
                    }
                    // Polling ends when the stack has run out, or when the current object reports
                    // finishing or failed.
                    if (string.IsNullOrEmpty(firstKey) ||
                        DSSocket.IsObjctFinishing(DSInstanceControl.DSProcessRunID, firstKey, "1", Default.dicStatement[iMake].ObjectStats_Key) ||
                            DSSocket.IsObjctfailed(DSInstanceControl.DSProcessRunID, firstKey, "1", Default.dicStatement[iMake].ObjectStats_Key))
                        break;

                    #endregion

                    // Still frozen after the adjustment: the key is abandoned, the next one
                    // becomes current and the loop stops, leaving that key for the caller.
                    if (DSSocket.IsObjctFrozen(DSInstanceControl.DSProcessRunID, firstKey, "1", Default.dicStatement[iMake].ObjectStats_Key))
                    {
                        Default.DSUtilLog(string.Format("[Warning :  {0} ] {1}, Remote process still frozen after compensatory schedule adjustment.",
                            DSToolkitBase.LineNumber(7375), Default.dicStatement[iMake].vStatement_Name_Statement), "", DSConstantArea.ETLExecutableName, 40, true);

                        try
                        {
                            StackControl.Remove(firstKey);

                            if (StackControl.Count > 0)
                            {
                                firstKey = StackControl.Keys.First();
                                // iMake is only refreshed when a key remains, since the loop
                                // breaks right after.
                                iMake = int.Parse(firstKey.ToString());
                            }

                            else
                                firstKey = string.Empty;
                        }
                        catch
                        {
                            StackControl.Clear();
                            firstKey = string.Empty;
                        }

                        break;
                    }
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong * 3);
                }
            }
            else
            {
                // Offline branch: the step is logged, renamed and merged into the result message
                // so the skip shows in the refresh summary.
                DSSocket.LineTracker(Default.dicStatement[iMake].vStatement_Name_Statement +
                    " (Asleep) Remote process skip, Device(" + sDevice + ") offline.", DSToolkitBase.LineNumber(7404), DSLog.Lockup);

                Default.DSUtilLog(string.Format("[Warning :  {0} ] (Asleep)  {1}", DSToolkitBase.LineNumber(7407),
                    Default.dicStatement[iMake].vStatement_Name_Statement), "", DSConstantArea.ETLExecutableName, 80, true);

                // The step key joins ObjectType and firstKey as text before parsing. For example,
                // "2" and "15" give step 215.
                DicRefreshSteps[int.Parse((string.Format("{0}{1}", ObjectType, firstKey)))].ObjectName =
                    Default.dicStatement[iMake].vStatement_Name_Statement + " (Asleep) Remote process skip, Device(" + sDevice + ") offline.";

                MergeMessageResult(DicRefreshSteps[int.Parse((string.Format("{0}{1}", ObjectType, firstKey)))].ObjectName, false);

                return false;
            }

            // Reached after polling whether the object finished, failed, timed out or was dropped
            // from the stack.
            return true;
        }
        #endregion

        /// <summary>
        /// Only writes a debug-flagged log entry stating the remote status is unknown. Nothing is
        /// sent to the remote device.
        /// </summary>
        static private void KillJobRemote(int iAgentProtKey, int AgentProtocol_Key)
        {
            Default.DSUtilLog("Unable to determine the status of the remote device. The process will continue. " +
                "If the remote process is still running, its Job Steps will continue to be logged; however, no corresponding \"Process End\" entry will be recorded.", "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
        }
        /// <summary>
        /// True when an AgentProtocol row with status above 0 exists. Without a protocol key the
        /// row is matched by run ID and by iAgentProtKey as AgentDevice_Key; otherwise by
        /// AgentProtocol_Key alone. A non-positive iAgentProtKey gives false without a query.
        /// </summary>
        static private Boolean IsStartJobRemote(int iAgentProtKey, int AgentProtocol_Key)
        {
            if (iAgentProtKey > 0)
            {
                if (AgentProtocol_Key <= 0)
                    return MetaDataSystem.ExecuteScalar(string.Format(@"
                        Select 1 
                                From [AgentProtocol] 
                                    Where ProcessRunID = {0} and 
                                            AgentDevice_Key = {1} and 
                                            [status] > {2} ;",
                    DSInstanceControl.DSProcessRunID, iAgentProtKey, 0)) == 1;

                else
                    return MetaDataSystem.ExecuteScalar(string.Format(@"
                        Select 1 
                                From [AgentProtocol] 
                                    Where AgentProtocol_Key = {0} and 
                                            [status] > {1};",
                    AgentProtocol_Key, 0)) == 1;
            }
            return false;
        }
        static private string GetObjectTypeName(DSObjectType objectType)
        {
            // Every value other than the three listed maps to "Unclassified Type".
            switch (objectType)
            {
                case DSObjectType.PowerBI:
                    return "Power BI";
                case DSObjectType.Tableau:
                    return "Tableau Cloud Refresh";
                case DSObjectType.Python:
                    return "Python Script";
                default:
                    return "Unclassified Type";
            }
        }

        /// <summary>
        /// Public keys are loaded from the database only when the dictionary is empty. A dictionary
        /// that already holds other entries is not reloaded for a missing identifier.
        /// </summary>
        static private string GetURL(string identifier)
        {
            if (Default.dicPubKey.Count == 0)
            {
                DSAgentServiceControl.GetPubKeyInDB("");
            }

            return Default.dicPubKey[identifier].URL;
        }
        #endregion

        /// <summary>
        /// Writes the table to &lt;work dir&gt;\DS_Downloads\&lt;name&gt;.csv. Errors are recorded
        /// through SetMessageResult and not thrown, and the accumulated ComandResult is logged at
        /// the end.
        /// </summary>
        static public void Exportfile(string DwTablename)
        {
            try
            {
                // No warehouse connection string means the export is skipped with a logged error.
                // With one, a failed connection check also stops the export.
                if (!string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                {
                    if (!DataWarehouse.CheckConnection())
                    {
                        MergeMessageResult("[DS ERROR: DW404," + DSToolkitBase.LineNumber(7503) + "] Connection to the data warehouse failed.Please check the credentials", true);
                        return;
                    }
                }
                else
                {
                    DSConstantArea.Statement_Environment = string.Empty;
                    Default.DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber(7510) + "] " + DataWarehouse.Message_Unable_Connect, DSDataWarehouse.ConnectionStrings,
                        DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    return;
                }

                // Copies the connection string into DataWarehouse only when that one is still
                // unset.
                if (string.IsNullOrEmpty(DataWarehouse.ConnectionStrings))
                    DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;

                using (SqlConnection conn = new SqlConnection(DSDataWarehouse.ConnectionStrings))
                {
                    conn.Open();

                    string sQuotedTable;
                    // The name is resolved on the server so that the text placed into the SELECT
                    // is rebuilt from catalog names with QUOTENAME. For example, "sales.Orders"
                    // becomes "[sales].[Orders]" and "Db1.dbo.T" becomes "[Db1].[dbo].[T]". An
                    // unknown object gives NULL.
                    using (SqlCommand cmdName = new SqlCommand(@"
                        DECLARE @db INT = ISNULL(DB_ID(PARSENAME(@t, 3)), DB_ID());
                        DECLARE @id INT = OBJECT_ID(@t);
                        SELECT CASE WHEN @id IS NULL THEN NULL ELSE
                            ISNULL(QUOTENAME(PARSENAME(@t, 3)) + '.', '') +
                            QUOTENAME(OBJECT_SCHEMA_NAME(@id, @db)) + '.' +
                            QUOTENAME(OBJECT_NAME(@id, @db)) END;", conn))
                    {
                        // A null name is sent as DBNull; OBJECT_ID of NULL is NULL, so the check
                        // below throws.
                        cmdName.Parameters.Add("@t", SqlDbType.NVarChar, 4000).Value = (object)DwTablename ?? DBNull.Value;
                        sQuotedTable = cmdName.ExecuteScalar() as string;
                    }

                    if (string.IsNullOrEmpty(sQuotedTable))
                        throw new ArgumentException("Invalid object name '" + DwTablename + "'.");

                    SqlCommand cmd = new SqlCommand("Select * from " + sQuotedTable + " WITH (NOLOCK)", conn);
                    cmd.CommandTimeout = 0; // Sin limite de tiempo

                    // The whole table is loaded into memory before any line is written.
                    DataTable dt = new DataTable();
                    using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                    {
                        adp.Fill(dt);
                    }

                    string separador = ",";

                    if (!Directory.Exists(Default.PathDirectoryWork + "\\DS_Downloads\\"))
                        Default.CreateFolders(Default.PathDirectoryWork + "\\DS_Downloads\\");

                    // The file name is the unbracketed input name, and the check below keeps the
                    // resolved path inside DS_Downloads. A name that resolves elsewhere, for
                    // example through "..\", throws.
                    string rutaCSV = Default.PathDirectoryWork + "\\DS_Downloads\\" + DSToolkitBase.DSUnBracket(DwTablename, false) + ".csv";

                    string sDownloadsFull = Path.GetFullPath(Default.PathDirectoryWork + "\\DS_Downloads\\");
                    if (!Path.GetFullPath(rutaCSV).StartsWith(sDownloadsFull, StringComparison.OrdinalIgnoreCase))
                        throw new ArgumentException("Invalid file name for '" + DwTablename + "'.");
                    // Logs the target path with column and row counts before writing.
                    Default.DSUtilLog(string.Format("{0} with {1} Columns/ {2} Rows", rutaCSV, dt.Columns.Count, dt.Rows.Count), "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

                    try
                    {
                        // A failed delete only records a message; if the file is still locked, the
                        // StreamWriter below throws and the outer catch reports it.
                        Default.SafeFileDelete(rutaCSV);
                    }
                    catch
                    {
                        SetMessageResult(DSToolkitBase.DSUnBracket(DwTablename, false) + " - File is in use by another application or instance, try again later.", false);
                    }


                    // false opens the file for overwrite, not append.
                    using (StreamWriter sw = new StreamWriter(rutaCSV, false))
                    {
                        // Encabezados
                        int columnas = dt.Columns.Count;
                        for (int i = 0; i < columnas; i++)
                        {
                            // DataColumn.ToString gives the column name, and header names are
                            // written without quoting.
                            sw.Write(dt.Columns[i]);
                            if (i < columnas - 1) sw.Write(separador);
                        }
                        sw.Write(sw.NewLine);

                        // Filas
                        foreach (DataRow row in dt.Rows)
                        {
                            for (int i = 0; i < columnas; i++)
                            {
                                // A DBNull cell leaves an empty field between separators.
                                if (!Convert.IsDBNull(row[i]))
                                {
                                    string sCell = row[i].ToString();
                                    // Cells with a comma, quote or line break are wrapped in
                                    // quotes with inner quotes doubled. For example, a"b,c is
                                    // written as "a""b,c".
                                    if (sCell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                                        sCell = "\"" + sCell.Replace("\"", "\"\"") + "\"";
                                    sw.Write(sCell);
                                }
                                if (i < columnas - 1) sw.Write(separador);
                            }
                            sw.Write(sw.NewLine);
                        }
                        sw.Close();
                    }

                    conn.Close();
                    // The download summary is logged only when no job is active.
                    if (string.IsNullOrEmpty(Job_Key_Active.ToString()))
                        Default.DSUtilLog(string.Format(
                            "{0}.csv ({1} rows) downloaded to {2}:{3}DS_Downloads\\",
                            new object[] {
                                DSToolkitBase.DSUnBracket(DwTablename, false),
                                dt.Rows.Count,
                                DSUtil.DSWSAlias(DSConstantArea.EnvrmDeviceKey),
                                Default.PathDirectoryWork
                            }),
                        "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including an unknown table or a rejected file name, ends here with
                // the exception details attached.
                SetMessageResult(string.Format("{0} - File Generation failed [{1}] {2}",
                    DSToolkitBase.DSUnBracket(DwTablename, false), DSToolkitBase.LineNumber(7569), ex.Message), false, Default.GetExceptionInformation(ex));
            }

            // ComandResult holds what the Set/Merge message calls accumulated. The last argument
            // is true when a job is active.
            if (ComandResult != "")
                Default.DSUtilLog(ComandResult, "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, !string.IsNullOrEmpty(Job_Key_Active.ToString()));
        }
        /// <summary>
        /// Updates the UI labels, shows a modal notice and only after it is dismissed queues one
        /// zScriptCommand row that asks for [SP TableauDeploy] with the entity ID. Returns the
        /// result of ExecuteNonQuery.
        /// </summary>
        static public bool DeployScript()
        {
            RefreshUIDisplay.DSTskEvCpLine = "         Deploy Running";
            RefreshUIDisplay.DSTskTitleInf = "         Deploy Tableau";

            MessageBox.Show("Tableau Site deployment started.",
                            DSConstantArea.ETLExecutableName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

            DSInstanceControl.MainSelectControl = DSInstanceControl.SelectControl.Edit;

            Default.User_UnLock(Default.vEntity_Key);

            // Single quotes are doubled so the values can sit inside N'...' literals built by
            // concatenation; adding "" turns a null into an empty string.
            string sEntityID = (Default.vEntity_EntityID + "").Replace("'", "''");
            string sRunID = (DSInstanceControl.RunIDInstance_Old + "").Replace("'", "''");

            // In SP_Command the entity ID is escaped twice, once for the quoted argument and once
            // for the outer literal. For Q'R, the stored command reads [SP TableauDeploy] 'Q''R',
            // which passes Q'R to the procedure.
            return MetaDataSystem.ExecuteNonQuery(@"
                    DECLARE @isExists INT = 0 
                    INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command],[Enabled], [Status], [DTRequest], [DescLog])
                            VALUES(N'" + sRunID + "', N'" +
                                            sEntityID + "', 0, N'Exec', \r\n" +
                                            "                                   N'[SP TableauDeploy] ''" + sEntityID.Replace("'", "''") + "''', 1, 0, GetDate(), \r\n" +
                                            "                                   N'Deploy Script - " + sEntityID + "')",
                                    MetaDataSystem.SQLCommandTimeoutSeconds,
                                   MetaDataSystem.LogOn,
                                   MetaDataSystem.RetryCommand_On);
        }

        /// <summary>
        /// Sets the control column names first, then the definitions and select-list values only
        /// for the activated columns, then the scripts only when an output table is set. With no
        /// output table name, the script fields keep whatever they held before this call.
        /// </summary>
        static public void StartLoad_Name_Column()
        {
            // Definicion de Nombres de columnas control
            Load_Name_Column_UnionID = "[0_UnionID]";
            // The entity column is named after the trimmed entity ID, so "E01" gives "[0_E01]".
            Load_Name_Column_EntityID = "[0_" + Default.vEntity_EntityID.ToString().Trim() + "]";
            Load_Name_Column_TransformedID = "[0_InvalidData]";

            if (DSConstantArea.Activate_ColumnUnionId)
            {
                Load_Definition_Column_UnionID = Load_Name_Column_UnionID + " [nvarchar](100) NULL";
                // Used in a select list: with output schema dbo this is 'dbo' as [0_UnionID],
                // stamping each row with the schema name.
                Load_Content_Column_UnionID = "'" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "' as " + Load_Name_Column_UnionID;
            }

            if (DSConstantArea.Activate_ColumnEntityId)
            {
                Load_Definition_Column_EntityID = Load_Name_Column_EntityID + " [nvarchar](100) NULL";
                Load_Content_Column_EntityID = "'" + Default.vEntity_EntityID.ToString().Trim() + "' as " + Load_Name_Column_EntityID;
            }

            #region Generar las columnas de control de relanzamiento del proceso
            if (!string.IsNullOrEmpty(DSDataWarehouse.TableName_Out))
            {
                #region Script para el codigo de unificacion

                if (DSConstantArea.Activate_ColumnUnionId)
                {

                    // The union script is preceded by SQLDATEFORMAT and guarded by
                    // IF_Exist_Object_Table. It adds the union column when it is missing and,
                    // whenever the column exists, fills its nulls with the schema name through a
                    // dynamic EXEC. Inside that EXEC text the doubled quotes become ordinary
                    // quotes. Errors roll back and are rethrown as 51002 with the line, schema and
                    // table.
                    Load_MkUnionIDC = string.Format(@"
                            {0}
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  {1}
                                  BEGIN
                                    {2}
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                 IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                    Declare @ErrorMsgRT2 NVARCHAR(4000) =  '[DS ERROR: 051002,{3}] {4}.{5}, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51002, @ErrorMsgRT2, 1;
                            END CATCH;
                            ",
                            DSConstantArea.SQLDATEFORMAT,
                             IF_Exist_Object_Table(
                                    DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) ?? "",
                                    DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) ?? ""
                                ),
                            string.IsNullOrEmpty(Load_Name_Column_UnionID) ? " -- without union column" : @"
                                    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                            WHERE t.name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"'
                                              AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false) + @"'
                                              AND s.name =N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                       ALTER TABLE["+ DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + @"].[" + DSDataWarehouse.TableName_Out + "] ADD " + Load_Definition_Column_UnionID + @" ;
                                    IF EXISTS (SELECT 1 FROM sys.columns c
                                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                            WHERE t.name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"'
                                              AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false) + @"'
                                              AND s.name =N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                       EXEC('UPDATE [" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "] SET " + Load_Name_Column_UnionID + " = ''" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + @"''
                                                            where " + Load_Name_Column_UnionID + " is null;')",
                                                            DSToolkitBase.LineNumber(7649),
                                                            DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                                            DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out));
                }
                #endregion
                #region Script para el UserId

                // Unlike the union script, the entity column is filled only in the same block that
                // adds it, so an existing entity column is left untouched. Any <@RunIDInstance@>
                // token in the built script becomes the quoted old run ID.
                if (DSConstantArea.Activate_ColumnEntityId)
                {
                    Load_Script_Column_EntityID = string.Format(@"
                            BEGIN TRY
                                {0}
                                BEGIN
                                    BEGIN TRANSACTION;
                                        {1}
                                    COMMIT TRANSACTION;
                                END
                            END TRY
                            BEGIN CATCH
                                IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                Declare @ErrorMsgRT3 NVARCHAR(4000) = '[DS ERROR: 051003,{2}] {3}.{4}, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51003, @ErrorMsgRT3, 1;
                            END CATCH;
                                     ",
                        IF_Exist_Object_Table(
                                $"{DSDataWarehouse.TableSchemaName_Out.DSQuotMarks()}",
                                $"{DSDataWarehouse.TableName_Out.DSQuotMarks()}"),
                        string.IsNullOrEmpty(Load_Definition_Column_EntityID) ? " -- without Entity ID column" : @"    
                                    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                                                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                                            WHERE t.name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"'
                                                              AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + @"'
                                                              AND s.name =N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                        BEGIN
                                         ALTER TABLE[" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + "] ADD " + Load_Definition_Column_EntityID + @";
                                         EXEC('UPDATE [" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "] SET " + Load_Name_Column_EntityID + " = ''" + Default.vEntity_EntityID.ToString().Trim() + @"'' where " + Load_Name_Column_EntityID + @" is null;')
                                        END",
                                        DSToolkitBase.LineNumber(7685),
                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)).Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");

                    #region Script de control Unificacion/UserId/RunIdStatemen incorporada a la tabla de Salida si no existen

                    //(I) ADDCOLUMNTRUE: Si se marca el borrado [--ADDCOLUMNTRUE] de la sentencia se crean las columnas de manera fisica 

                    Load_Script_Add_Column_Control = string.Format(@"
                                --
                                --            A d d i n g    C o l u m n s
                                --
                                BEGIN TRY 
                                    {0}
                                    BEGIN
                                    BEGIN TRANSACTION;
                                            {1}
                                            {2}
    --ADDCOLUMNTRUE
                                    COMMIT TRANSACTION;
                                    END
                                END TRY
                                BEGIN CATCH
                                    IF @@TRANCOUNT > 0
                                        ROLLBACK TRANSACTION;
                                        Declare @ErrorMsgRT4 NVARCHAR(4000) = '[DS ERROR: 051004,{3}] {4}.{5}, '
                                            + ERROR_MESSAGE()
                                            + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                            + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                            THROW 51004, @ErrorMsgRT4, 1;
                                END CATCH;
                            ",
                                    IF_Exist_Object_Table(
                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) ?? "",
                                        $"{DSDataWarehouse.TableName_Out.DSQuotMarks()}"
                                    ),
                                DSConstantArea.Activate_ColumnEntityId && !string.IsNullOrEmpty(Load_Definition_Column_EntityID) ? @"
                                            IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                                INNER JOIN sys.tables t ON c.object_id = t.object_id
                                                INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                                    WHERE t.name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"'
                                                    AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + @"'
                                                    AND s.name =N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                            BEGIN 
                                                ALTER TABLE["+ DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + "] ADD " + Load_Definition_Column_EntityID + @";
                                                EXEC('UPDATE [" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "] SET " + Load_Name_Column_EntityID + " = ''" + Default.vEntity_EntityID.ToString().Trim() + @"'' where " + Load_Name_Column_EntityID + @" is null;')
                                            END" : " -- without Entity Id column",
                                DSConstantArea.Activate_ColumnUnionId && !string.IsNullOrEmpty(Load_Definition_Column_UnionID) ? @"
                                            IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                                INNER JOIN sys.tables t ON c.object_id = t.object_id
                                                INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                                    WHERE t.name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"'
                                                        AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false) + @"'
                                                        AND s.name =N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                            BEGIN
                                                ALTER TABLE["+ DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + "] ADD " + Load_Definition_Column_UnionID + @" ;
                                                EXEC('UPDATE [" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "] SET " + Load_Name_Column_UnionID + " = ''" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + @"'' where " + Load_Name_Column_UnionID + @" is null;')
                                            END" : " -- without union column",
                                        DSToolkitBase.LineNumber(7734),
                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)).Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                    #endregion

                    // The marker sits on its own SQL comment line in the template, so removing it
                    // leaves the entity and union blocks as the whole body of the transaction.
                    Load_Script_Add_Column_Control = Load_Script_Add_Column_Control.Replace("--ADDCOLUMNTRUE", "");

                    // With an interactive interface active, the script is only stored in the
                    // field; otherwise it runs at once on the master command with the default
                    // timeout in minutes.
                    if (!DSConstantArea.IsActiveInterface)
                    {
                        DSDataWarehouse.Master_SqlCommand.CommandText = Load_Script_Add_Column_Control;
                        DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(7747), DSConstantArea.DefaultCommandTimeoutMinutes);
                    }
                }
                else
                {
                    // With the entity column off, the add-column script is cleared too, so the
                    // union column is then added only through Load_MkUnionIDC.
                    Load_Name_Column_EntityID = string.Empty;
                    Load_Definition_Column_EntityID = string.Empty;
                    Load_Content_Column_EntityID = string.Empty;
                    Load_Script_Column_EntityID = string.Empty;
                    Load_Script_Add_Column_Control = string.Empty;
                }

                #endregion
            }
            #endregion
        }
    }

}
