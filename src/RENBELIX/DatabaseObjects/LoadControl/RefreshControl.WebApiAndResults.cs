using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    using System;
    using EvveRo.RENBELIX.Model;

    /// <summary>
    /// Controls the refresh process
    /// </summary>
    public static partial class RefreshControl
    {

        /// <summary>
        /// Requests a run of the object through the web API.
        /// </summary>
        /// <param name="ObjectType">Type of the object.</param>
        /// <param name="ObjectID">The object identifier.</param>
        /// <param name="ObjectName">Name of the object.</param>
        /// <param name="Parameters">The parameters.</param>
        /// <param name="timeout">The timeout in minutes</param>
        /// <returns></returns>
        private static bool ToDoWebApi(ds.tools.lib.DSObjectType ObjectType, int ObjectID, string ObjectName, string Parameters, int timeout = 0)
        {
            var ResultOK = false;

            try
            {
                // A blank name or parameter list returns false before any display, request or
                // message. Because this is inside the try, a null argument throws
                // NullReferenceException, which the catch below reports as a failed run.
                if (ObjectName.ToString().Trim() == "" || Parameters.ToString().Trim() == "")
                {
                    return ResultOK;
                }

                // CheckParameters pads the list, and the entity ID goes in front of it; more than
                // four commas makes Enumerable.Repeat throw, which the catch reports.
                Parameters = Default.vEntity_EntityID + "," + CheckParameters(Parameters);

                RefreshUIDisplay.DSTskEvCpLine = "         " + GetObjectTypeName(ObjectType) + " Running - " + ObjectName;
                RefreshUIDisplay.DSTskTitleInf = ObjectName;

                string sURLWebFunction = GetURL("webapi");

                // dtStart is taken before the HTTP request, so the polling timeout below also
                // counts the time the request itself took.
                DateTime dtStart = DateTime.Now;
                DateTime vDateNowClouder = DateTime.Parse(EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String("SELECT GETDATE()"));

                // With ObjectType numeric value 3, ObjectID 12, entity key 7 and run ID 5 this
                // gives "{base}/entities/7/objects/3.12/run?id=5".
                string DSHttpCommand = string.Format("{0}/entities/{1}/objects/{2}.{3}/run?id={4}"
                                            , sURLWebFunction
                                            , Default.vEntity_Key
                                            , (int)ObjectType
                                            , ObjectID
                                            , DSInstanceControl.DSProcessRunID);

                //// 1) Start timer BEFORE the HTTP call
                var sw = System.Diagnostics.Stopwatch.StartNew();

                // If method is async, wrap it
                var Response = System.Threading.Tasks.Task.Run(async () =>
                    await DSHttpComunication.SendHttpRequest(DSHttpCommand)
                ).GetAwaiter().GetResult();

                //// 2) Stop timer AFTER the HTTP call finishes
                sw.Stop();

                // Only HTTP 202 Accepted counts as success; any other code, 200 included, records
                // an error and returns false.
                if (Response.ResponseCode != "202")
                {
                    // The error text prefers ResponseError and falls back to the response body
                    // when it is empty.
                    string reason = string.IsNullOrEmpty(Response.ResponseError)
                        ? Response.ResponseString
                        : Response.ResponseError;

                    // This overwrites any earlier ComandResult and does not set the abort flag.
                    SetMessageResult(ObjectName + " - Error requesting run operation to Web API [" + Response.ResponseCode + "] " + reason);

                    Default.DSUtilLog(
                        ComandResult,
                        string.Format(
                            "URL      : {0}\r\nCode     : {1}\r\nReason   : {2}\r\nBlocked  : {3:#,##0.0}s waiting on this call",
                            DSHttpCommand, Response.ResponseCode, reason, sw.Elapsed.TotalSeconds
                        )
                    );

                    return ResultOK;
                }

                // With the default timeout of 0 there is no waiting: the method returns true as
                // soon as the run is accepted.
                if (timeout > 0)
                {
                    // There are at most 30 checks, with one DefaultTimeThreadSleep between them.
                    // The wait is therefore capped at about 30 sleeps even when timeout allows
                    // longer, and timeout can only end it sooner.
                    for (int i = 0; i < 30; i++)
                    {
                        // The run counts as started once the static ObjectStats_Key row is at Step
                        // 1 to 8. The key is written straight into the SQL text.
                        if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                                SELECT 1
                                                FROM zLog_ObjectStats WITH (UPDLOCK, HOLDLOCK)
                                                WHERE zLog_ObjectStats_Key = {0}
                                                      AND  Step BETWEEN 1 AND 8;"
                                    , ObjectStats_Key)) == 1)
                        {
                            // The success note also goes into ComandResult, so it is not empty
                            // after a successful run.
                            SetMessageResult(ObjectName + " - Web API run operation requested successfully [" + Response.ResponseCode + "]");

                            break;
                        }
                        //// Command sent but not finished
                        else if (DateTime.Now.Subtract(dtStart).TotalMinutes > timeout)
                        {
                            // Running past the timeout is not a failure: the run goes on on the
                            // server and the method still returns true.
                            SetMessageResult(ObjectName + " - The requested web API operation will continue to be processed...");

                            break;
                        }

                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    }
                }

                // Reached whether polling saw the row, timed out or used up its 30 checks.
                ResultOK = true;
            }
            catch (Exception e)
            {
                // The failure message depends on the object type. None of them sets abort, so the
                // caller sees false but the process is not aborted.
                switch (ObjectType)
                {
                    case ds.tools.lib.DSObjectType.Tableau: SetMessageResult("Refresh Tableau Cloud - Process failed!", false, Default.GetExceptionInformation(e)); break;
                    case ds.tools.lib.DSObjectType.PowerBI: SetMessageResult("Refresh Power BI - Process failed!", false, Default.GetExceptionInformation(e)); break;
                    case ds.tools.lib.DSObjectType.Python: SetMessageResult("Regarding the execution of your Python Code - Process failed!", false, Default.GetExceptionInformation(e)); break;
                    default: SetMessageResult("Regarding the execution of your Code - Process failed!", false, Default.GetExceptionInformation(e)); break;
                }
                // ComandResult here holds the failure message just set, with the exception message
                // added to the log entry.
                Default.DSUtilLog(ComandResult + " [" + e.Message + "]");
            }
            return ResultOK;
        }


        /// <summary>
        /// Exports the target table of the statement to a CSV file.
        /// </summary>
        /// <param name="CommandName">Name of the command.</param>
        /// <param name="Parameters">The parameters.</param>
        private static bool ToDoDownloadCSV(this string CommandName, string Parameters)
        {
            bool ResultOK = false;
            string TargetTableName = string.Empty;

            object stmKey;
            Int32 stmID;
            string[] stmParameter;

            // This check is outside the try, so a null CommandName or Parameters throws
            // NullReferenceException to the caller.
            if (CommandName.ToString().Trim() == "" || Parameters.ToString().Trim() == "")
            {
                return ResultOK;
            }



            RefreshUIDisplay.DSTskEvCpLine = "         Download to CSV Running - " + CommandName;
            RefreshUIDisplay.DSTskTitleInf = CommandName.ToString().Trim();

            try
            {
                // Either value of String_Occurrence.Count leads to the same split and parse of the
                // first parameter.
                int NumParameter = Default.String_Occurrence.Count;

                if (NumParameter == 1)
                {
                    stmParameter = Parameters.ToString().Split(',').ToList().ToArray();
                    // The first parameter is the statement's step tag: its three-character type
                    // prefix is skipped, so "10112,..." gives statement 12. A non-numeric value
                    // throws FormatException, which the catch reports as a failed download.
                    stmKey = int.Parse(stmParameter[0].ToString().Substring(3));
                }
                else
                {
                    stmParameter = Parameters.ToString().Split(',').ToList().ToArray();
                    stmKey = int.Parse(stmParameter[0].ToString().Substring(3));
                }

                stmID = int.Parse(stmKey.ToString());
                // A statement that is not cached in dicStatement is read from the Statement table:
                // the enabled, version 0 row of the current entity. In SQL the table name falls
                // back to Name_Statement.
                if (!Default.dicStatement.ContainsKey(stmID))
                {
                    TargetTableName = ((EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj("SELECT COALESCE([TargetTableName],[Name_Statement]) FROM [Statement] WHERE  Entity_Key = " + Default.vEntity_Key + " and Enabled = 1 AND StatementID = " + stmID + " AND[VersionSequential] = 0 ")).ToString());
                    // In single-tenant mode the statement's TargetSchemaName, or the default
                    // output schema if it is empty, is passed through DSWhatIsMySchemaName.
                    // Multi-tenant mode always uses the default output schema.
                    if (!DSDataWarehouse.MultiTenant)
                    {
                        DSDataWarehouse.TableSchemaName_Out = (EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj("SELECT [TargetSchemaName] FROM [Statement] WHERE  Entity_Key = " + Default.vEntity_Key.Trim() + " and Enabled = 1 AND StatementID = " + stmID + " AND[VersionSequential] = 0 ")).ToString();
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(DSDataWarehouse.TableSchemaName_Out) ? DSDataWarehouse.TableSchemaName_Out : DSDataWarehouse.DefaultSchemaName_Out);
                    }
                    else
                    {
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DefaultSchemaName_Out;
                    }
                }
                else
                {
                    var stmParam = Default.dicStatement[(int)stmID];
                    var dspar = Default.dicDataSource[(int)stmParam.vStatement_DataSource_Key];

                    // An empty TargetTableName is filled with the statement name on the cached
                    // object itself, so later readers of dicStatement see it too.
                    if (string.IsNullOrEmpty(stmParam.TargetTableName))
                    {
                        stmParam.TargetTableName = stmParam.vStatement_Name_Statement;
                    }
                    TargetTableName = stmParam.TargetTableName;
                    if (!DSDataWarehouse.MultiTenant)
                    {
                        // Schema lookup order: the statement's TargetSchemaName, then the output
                        // schema of its data source, then DefaultSchemaName_Out.
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicStatement[(int)stmID].TargetSchemaName) ? Default.dicStatement[(int)stmID].TargetSchemaName :
                                                                                    !string.IsNullOrEmpty(Default.dicDataSource[(int)Default.dicStatement[(int)stmID].vStatement_DataSource_Key].vDataSource_Out_Schema) ? Default.dicDataSource[(int)Default.dicStatement[(int)stmID].vStatement_DataSource_Key].vDataSource_Out_Schema : DSDataWarehouse.DefaultSchemaName_Out);
                    }
                    else
                    {
                        DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DefaultSchemaName_Out;
                    }
                }
                // With no table name there is nothing to export. The failure message also makes
                // the final ComandResult check fail.
                if (string.IsNullOrEmpty(TargetTableName))
                {
                    SetMessageResult(" Download to CSV: " + CommandName.ToString() + " - Process failed!");
                    return ResultOK;
                }

                // TableName_Out has not been updated yet, so this log entry shows the schema with
                // the table name left from earlier use.
                Default.DSUtilLog(DSDataWarehouse.TableSchemaName_Out + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false), "_", DSConstantArea.ETLExecutableName, 39, false, ds.tools.lib.DSLog.bDebug_on, false, false, 0, 0);

                DSDataWarehouse.SetDefaultSchemaName_Out();
                // TableName_Out is shared static state, and it keeps this table after the method
                // returns.
                DSDataWarehouse.TableName_Out = DSToolkitBase.DSBracket(TargetTableName.ToString());
                var strFileCsv = DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(TargetTableName.ToString());
                // Only a table with at least one row is exported. An empty table gets a message
                // instead of a file.
                if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) ?? "", DSDataWarehouse.TableSchemaName_Out ?? "") > 0)
                {
                    Exportfile(strFileCsv);
                }
                else
                {
                    // This message fills ComandResult, so an empty table makes the method return
                    // false.
                    SetMessageResult(DSToolkitBase.DSUnBracket(strFileCsv, false) + " - This file has no content.");
                }
            }
            catch (Exception e)
            {
                // If the failure came before the name was resolved, TargetTableName is still empty
                // in this message.
                SetMessageResult(" Download to CSV: " + TargetTableName.ToString() + " - Process failed!");
                Default.DSUtilLog(ComandResult + " [" + e.Message + "]");
            }

            // Success means only that ComandResult is empty. A message set here, by Exportfile, or
            // left from an earlier step without ClearResult makes the result false.
            if (string.IsNullOrEmpty(ComandResult))
            {
                ResultOK = true;
            }

            return ResultOK;
        }



        /// <summary>
        /// Inserts Message information in the ControlResult and MessageAbort
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="AbortProcess"></param>
        public static void MergeMessageResult(string Message, bool AbortProcess = false, string sSourceError = "")
        {
            // A null or empty message is ignored: no state changes and nothing is logged.
            if (!string.IsNullOrEmpty(Message))
            {
                /* 
                 * For example    [ DS ERROR: 123]   < == EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult( "[ DS ERROR: 123] Mensagem de erro detalhada )

                 */
                string OperatorRecorded = "";
                // The key is the text up to and including the first "]". For example, "[DS ERROR:
                // 123] detail" gives "[DS ERROR: 123]".
                if (Message.Contains("]"))
                {
                    int EndCase = Message.IndexOf("]");
                    if (EndCase > 0)
                    {
                        OperatorRecorded = Message.Substring(0, EndCase + 1);
                    }
                    else
                    {
                        // When "]" is the first character, the whole message is used as the key.
                        OperatorRecorded = Message;
                    }
                }
                else
                {
                    OperatorRecorded = Message;
                }

                // A "||" anywhere in the message asks for an abort; the marker is removed before
                // the message is stored. The key was taken before this removal, which is why the
                // check below strips "||" from it.
                if (!AbortProcess && Message.Contains("||"))
                {
                    AbortProcess = true;
                    Message = Message.Replace("||", "");
                }


                // The text up to the first "]" is the message key. Once an abort is recorded, a
                // message whose key is already in ComandResult is not appended again. Without an
                // abort, every message is appended. Once set, ComandAbort stays set when a later
                // message without an abort is appended.
                if (!ComandAbort || !ComandResult.Contains(OperatorRecorded.Replace("||", "")))
                {
                    // Messages are joined with gAppCstLineSkip, and no separator goes in front of
                    // the first one.
                    ComandResult += (string.IsNullOrEmpty(ComandResult) ? string.Empty : DSConstantArea.gAppCstLineSkip) + Message;
                    ComandAbort = ComandAbort || AbortProcess;
                }

                // When both the stored and the new source error are non-empty, the stored value
                // becomes the separator followed by the new source. Otherwise it takes
                // sSourceError as given, so an empty one clears it.
                if (!string.IsNullOrEmpty(ComandSourceError) && !string.IsNullOrEmpty(sSourceError))
                {
                    ComandSourceError = DSConstantArea.gAppCstLineSkip + sSourceError;
                }
                else
                {
                    ComandSourceError = sSourceError;
                }

                // Each call logs the whole accumulated ComandResult, not just the new message.
                Default.DSUtilLog("    -      " + ComandResult, ComandSourceError, DSConstantArea.ETLExecutableName, 40, true, false, false, false, 0, 0);
            }
        }


        /// <summary>
        /// Sets and contains two error message types in a control variable
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="AbortProcess"></param>
        public static void SetMessageResult(string Message, bool AbortProcess = false, string sSourceError = "")
        {
            // Message must not be null, or Contains throws. A "||" marker forces an abort and is
            // removed from the stored text.
            if (!AbortProcess && Message.Contains("||"))
            {
                AbortProcess = true;
                Message = Message.Replace("||", "");
            }

            // Unlike MergeMessageResult, this replaces all three result fields, dropping earlier
            // messages and an earlier abort.
            ComandResult = Message;
            ComandAbort = AbortProcess;
            ComandSourceError = sSourceError;

            Default.DSUtilLog("Error Internal Notification - " + Message, sSourceError, DSConstantArea.ETLExecutableName, 50, true, false, false, false, 0, 0);
        }


        /// <summary>
        /// Sets the load type.
        /// </summary>
        /// <param name="stmCurr">The statement curr.</param>
        public static void SetLoadType(EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            // The job-level override applies only when the statement has no delta control column
            // and its working load type is "2" or "3".
            if (string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl))
            {
                //	***><	When replace optimization is specified in the command line with the param "/JobCode=[2,3]":
                if (stmCurr.Work_LoadType == 2.ToString() || stmCurr.Work_LoadType == 3.ToString())
                {
                    if (RefreshTypeLoadJob > 0 && (stmCurr.Work_LoadType == 2.ToString() || stmCurr.Work_LoadType == 3.ToString()))
                    {
                        // RefreshTypeLoadJob 1 forces an initial load, and 2 runs the replace
                        // adjustment. Any other positive value changes nothing here.
                        switch (RefreshTypeLoadJob)
                        {
                            case 1:
                                Load_Initial = true;
                                break;
                            case 2:
                                SetLoadTypetoReplace(stmCurr);
                                break;
                        }
                    }
                    else if (Load_Initial && stmCurr.vStatement_LoadType == 2.ToString() && stmCurr.ReplaceFilterColumnsName == stmCurr.UpsertFilterColumnsName)
                    {
                        Load_Initial = true;
                    }

                    // Work_LoadType may have just changed from "3" to "2" in SetLoadTypetoReplace.
                    // The delta control is reloaded only when the parsed job type really changes.
                    if (Work_JobType != int.Parse(stmCurr.Work_LoadType))
                    {
                        Work_JobType = int.Parse(stmCurr.Work_LoadType);
                        DSCMapping.GetDeltaControl(stmCurr);
                    }
                }
            }

            // With no job type yet, it falls back to the working load type, or to the configured
            // one when that is empty. A non-numeric value throws FormatException.
            if (Work_JobType < 1)
            {
                Work_JobType = Convert.ToInt32(!string.IsNullOrEmpty(stmCurr.Work_LoadType) ? stmCurr.Work_LoadType : stmCurr.vStatement_LoadType);
            }

            // Structural inspection always runs as job type 1, whatever was chosen above.
            if (StructuralInspector)
            {
                Work_JobType = 1;
            }
        }


        /// <summary>
        /// Sets the type of the load type to replace.
        /// </summary>
        /// <param name="stmCurr">The statement curr.</param>
        private static void SetLoadTypetoReplace(EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            // Only a statement configured as load type "3" and still working as "3" is switched to
            // "2"; all others are left alone.
            if (stmCurr.vStatement_LoadType == 3.ToString())
            {
                if (stmCurr.Work_LoadType == 3.ToString())
                {
                    stmCurr.Work_LoadType = 2.ToString();
                    // Using the same column for both filters outside an initial load is recorded
                    // as an aborting error. Work_LoadType has already been changed to "2" by this
                    // point.
                    if (stmCurr.ReplaceFilterColumnsName == stmCurr.UpsertFilterColumnsName && !Load_Initial)
                    {
                        MergeMessageResult("[DS ERROR: 1273," + DSToolkitBase.LineNumber(2699) + "] When table is set to Upsert, and running a \"Replace when Upsert\" job: if Replace filter = LastModified filter: The Replace and Upsert filters are using the same column for filtering. This is incorrect. Please fix the Replace and/or Upsert filters.", true);
                    }

                    // A missing replace filter is also an aborting error. Its key differs from
                    // error 1273, so both messages can be appended even after the first one sets
                    // abort.
                    if (string.IsNullOrEmpty(stmCurr.ReplaceFilterColumnsName))
                    {
                        MergeMessageResult("[DS ERROR: 1274," + DSToolkitBase.LineNumber(2701) + "] Replace load when Replace filter is missing: Replace filter missing. Unable to load rows. Please configure the Replace filter on the ETL page.", true);
                    }
                }
            }
        }


        /// <summary>
        /// Clears the result in the ControlResult and MessageAbort
        /// </summary>
        public static void ClearResult()
        {
            ComandAbort = false;
            ComandSourceError = ComandResult = string.Empty;
        }
        /// <summary>
        /// Clear the values ​​checked in the DSUpsert 
        /// </summary>
        public static void ClearDelta()
        {
            // Empties every Delta_ value so the next statement does not take over the previous
            // one's cast, convert or type details.
            Delta_Function = Delta_Cast = Delta_Convert = Delta_Script_Value = Delta_Size = string.Empty;
            Delta_DataType_Source = Delta_DataType_Target = string.Empty;
        }

        /// <summary>
        /// Determines whether [is abort process].
        /// </summary>
        /// <returns></returns>
        public static bool IsAbortProcess()
        {
            // Turns a "||" marker that is in ComandResult into an abort. SetMessageResult and
            // MergeMessageResult strip the marker from the text they store.
            if (!ComandAbort && ComandResult.Contains("||"))
            {
                SetAbortProcess();
            }

            return ComandAbort;
        }

        /// <summary>
        /// Sets the abort process.
        /// </summary>
        public static void SetAbortProcess()
        {
            ComandAbort = true;
        }

        /// <summary>
        /// Checks the parameters.
        /// </summary>
        /// <param name="Parameters">The parameters.</param>
        /// <returns></returns>
        public static string CheckParameters(string Parameters)
        {
            // Pads the list so it holds four commas. For "A,,B", DSStringOccur reports 2 and two
            // commas are added, giving "A,,B,,". More than four commas gives a negative count,
            // which throws.
            Parameters += string.Concat(Enumerable.Repeat(",", 4 - Default.DSStringOccur(Parameters.ToString(), ",")));
            // The loop is needed because one Replace pass over ",,," leaves ",NULL,,". "A,,B,,"
            // becomes "A,NULL,B,NULL,".
            while (Parameters.ToString().Contains(",,"))
            {
                Parameters = Parameters.ToString().Replace(",,", ",NULL,");
            }

            // Trailing commas are trimmed, so the example ends as "A,NULL,B,NULL" and its last
            // empty field is dropped.
            Parameters = Parameters.TrimEnd(',');

            if (Parameters.EndsWith(","))
            {
                Parameters += "NULL";
            }
            return Parameters;
        }

        // carried over from RefreshControl.Utils.cs
        private static bool ToDoTableau(this string TableauName, string Parameters)
        {
            // Ignores its arguments and always returns false, so a Tableau run through this path
            // is always reported as not done.
            return false;
        }

        private static string ToProcedureArgumentList(string Parameters)
        {
            // Each comma-separated value that is empty or exactly "NULL" becomes the SQL NULL
            // literal, and every other value is single-quoted with its quotes doubled. "x,,it's"
            // becomes "'x',NULL,'it''s'". Values are not trimmed, so " NULL" is quoted.
            return string.Join(",", Parameters.Split(',').Select(p =>
                (p == "" || p == "NULL") ? "NULL" : "'" + p.Replace("'", "''") + "'"));
        }
    }

}
