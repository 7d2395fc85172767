/*
 * Turns the process arguments into run settings for the ETL. SetCommandLineService fills the
 * caller's ref variables and sets shared static state on RefreshControl, DSInstanceControl,
 * DSConstantArea and the debug flags. Several switches call ETLExit straight away. Arguments come
 * in one of two forms. In switch form, each dash token collects the tokens after it into a
 * dictionary, and a switch statement then applies the entries. In positional form, the tokens are
 * an entity id, a start code and a job id. Whatever parsing does, the finally block starts the
 * instance when an entity is known, runs VerifyEtlMetadataVersion when vEntity_Key is set, and
 * derives the protocol keys from the joined command line.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using ds.tools.lib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using static EvveRo.RENBELIX.DSConstantArea;
using static ds.tools.lib.DSLog;
using static ds.tools.lib.DSUtil;

namespace EvveRo
{
    public static partial class Default
    {

        #region Private Deginition ( Setting CommandLine )

        /// <summary>
        /// This process charge the all conditiions required by ETL, this is a first step to run a ETL
        /// </summary>
        private static void SetCommandLineService(string[] args, ref string ArgEntity_ID, ref string ArgStartC, ref string ArgJobID, ref string ArgRequest, ref string ArgProcType, ref string ArgDevicename
            , ref string ArgExecutablename, ref string ArgEntity_KEY, ref string ArgDatabaseId, ref string ArgTableName, ref string ArgString, ref string ArgStatementId, ref string ArgDataSourceId
            , ref string ArgObjectId, ref string ArgKeyProtocol, ref string ArgForceInstance)
        {
            // ArgStatementId is the only ref argument reset on entry. Every other one keeps the
            // caller's value unless a switch or the positional form overwrites it.
            ArgStatementId = string.Empty;
            try
            {

                #region // DICIONARIO PARA PARAMETROS
                // With no arguments nothing is parsed, but the finally block still runs with
                // whatever the ref variables and statics already hold.
                if (args.Length > 0)
                {

                    DSConstantArea.ComandLineAtive = true;
                    // The arguments are joined with single spaces. The finally block reads this
                    // text to derive the agent and dealing protocol keys.
                    RefreshControl.CommandLineBase = string.Join(" ", args);
                    Dictionary<string, string> liArgs = new Dictionary<string, string>();
                    // Collects every token that begins with a dash, in the order given; each one
                    // becomes a candidate dictionary key.
                    string[] switches = args.Where(a => a.StartsWith("-")).ToArray();

                    // Switch parsing happens only when the first token is itself a switch.
                    // Otherwise liArgs stays empty and the positional branch further down is used.
                    if (args[0].ToString().Trim().StartsWith("-"))
                    {

                        foreach (var s in switches)
                        {
                            int counter = 1;
                            // Array.IndexOf returns the first position of the token, so the value
                            // is always collected after the first occurrence of that text.
                            int i = Array.IndexOf(args, s);
                            // The value starts with the token right after the switch. Each later
                            // token is then appended with a space until one starts with a dash or
                            // the arguments run out. Example: "-e Sales Data -j 7" gives -e the
                            // value "Sales Data" and -j the value "7".
                            var value = args.ElementAtOrDefault(i + counter);
                            counter += 1;
                            while (args.Length > i + counter && !args.ElementAtOrDefault(i + counter).StartsWith("-"))
                            {
                                value = value + " " + args.ElementAtOrDefault(i + counter);
                                counter += 1;
                            };

                            // A switch that is the last token gets null from ElementAtOrDefault.
                            // It is stored as an empty string so the handlers' Trim and Contains
                            // calls work on it.
                            if (string.IsNullOrEmpty(value))
                            {
                                value = "";
                            }

                            // Semicolons become commas here. The -lo, -vs, -ls, -ds and -ld
                            // handlers turn commas back into semicolons, so "-lo 3;4" still ends
                            // up as "3;4".
                            if (value.Contains(";"))
                            {
                                value = value.Replace(";", ",");
                            }

                            // Only empty values, or values for which DSFreeFrom_SQLInjection
                            // returns true, are kept; others are dropped without a message. A
                            // switch repeated on the line makes Add throw on the duplicate key.
                            // The outer catch then logs it, and no switch is applied.
                            if (string.IsNullOrEmpty(value) || DSFreeFrom_SQLInjection(value))
                                liArgs.Add(s, value);
                        }
                    }
                    if (liArgs.Count != 0)
                    {
                        // These are the switch-form defaults. Later cases overwrite them, so when
                        // several type-setting switches are given, the last one applied decides
                        // ArgProcType.
                        ArgStartC = "-1";
                        ArgProcType = "0";
                        foreach (var entradaArgumento in liArgs)
                        {
                            if (entradaArgumento.Value == null && entradaArgumento.Key == null)
                            {
                                break;
                            }
                            // An entry whose key or value contains ".." or "/" is skipped
                            // entirely, so no handler ever sees such a value.
                            if ((entradaArgumento.Value == null || (!entradaArgumento.Value.ToString().Contains("..") && !entradaArgumento.Value.ToString().Contains("/") && !entradaArgumento.Value.ToString().Contains("//")))
                                && (entradaArgumento.Key == null || (!entradaArgumento.Key.ToString().Contains("..") && !entradaArgumento.Key.ToString().Contains("/") && !entradaArgumento.Key.ToString().Contains("//"))))
                            {
                                // Keys are compared lower-cased and trimmed, so "-E" and "-e"
                                // select the same case. A key written with a space after the dash
                                // is folded to the dashed form.
                                switch (entradaArgumento.Key.ToLower().Trim().Replace("- ", "-"))
                                {
                                    #region All options for ETLPLeus
                                    case "-b":
                                        // -b calls ETLExit with an Ok status and
                                        // ArgumentBlockedExit, ignoring any value.
                                        ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentBlockedExit);
                                        break;

                                    case "-e":
                                        ArgEntity_ID = entradaArgumento.Value.ToString().Trim();
                                        break;

                                    case "-js":
                                        // -js stores the job step directly on RefreshControl
                                        // rather than in a ref argument.
                                        RefreshControl.Job_ID_Step = entradaArgumento.Value.ToString().Trim();
                                        break;

                                    case "-j":
                                        ArgJobID = entradaArgumento.Value.ToString().Trim();
                                        break;

                                    case "-t":
                                        ArgStartC = entradaArgumento.Value.ToString().Trim(); ;
                                        break;

                                    case "-fmh":
                                        // -fmh only sets DSUtil.ForceMasterHere; its value is
                                        // ignored, as it is for the debug flag switches below.
                                        DSUtil.ForceMasterHere = true;
                                        break;

                                    // Debug mode
                                    case "-dt":
                                        Tracker = true;
                                        break;
                                    // -dtd turns on both Tracker and TrackerDet, while -dt sets
                                    // only Tracker.
                                    case "-dtd":
                                        Tracker = true;
                                        TrackerDet = true;
                                        break;
                                    case "-dl":
                                        // -dl always switches Lockup and SegmentedFile on
                                        // together.
                                        Lockup = true;
                                        SegmentedFile = true;
                                        break;
                                    case "-dm":
                                        DSInstanceControl.ActiveMonitor = true;
                                        break;
                                    case "-dj":
                                        TrackerJob = true;
                                        break;
                                    case "-d":
                                        // With no value the debug level is 2. Otherwise the value
                                        // must parse as an int, and a non-number throws into the
                                        // outer catch, leaving later switches unapplied.
                                        if (string.IsNullOrEmpty(entradaArgumento.Value))
                                            DSConstantArea.Active_Debug_Level = 2;
                                        else
                                            DSConstantArea.Active_Debug_Level = int.Parse(entradaArgumento.Value.ToString().Trim());
                                        bDebug_on = true;
                                        // When -d is the only kept switch, ArgProcType is cleared
                                        // from its "0" default, so the parser leaves no process
                                        // type for the run.
                                        if (liArgs.Count == 1)
                                            ArgProcType = string.Empty;
                                        break;
                                    case "-async":
                                        DSConstantArea.bAsyncMode = true;
                                        // The optional value sets the thread limit, for example
                                        // "-async 4" gives 4. When -async is the only switch, both
                                        // ArgStartC and ArgProcType are cleared from their
                                        // defaults.
                                        if (!string.IsNullOrEmpty(entradaArgumento.Value))
                                            DefaultAsyncThreadLimit = int.Parse(entradaArgumento.Value.ToString().Trim());
                                        if (liArgs.Count == 1)
                                            ArgStartC = ArgProcType = string.Empty;
                                        break;

                                    case "-r":
                                        ArgRequest = entradaArgumento.Value.ToString().Trim();
                                        // -r records the request text and selects process type
                                        // "1".
                                        ArgProcType = "1";
                                        break;

                                    case "-ui":
                                        // ArgUICode is assigned before validation, so
                                        // InvasionAlert receives the rejected value itself.
                                        ArgUICode = entradaArgumento.Value.ToString().Trim();
                                        // Only "load", "log" and "agent" (the Agent Monitor of the
                                        // job manager) are accepted. Any other value sends an
                                        // Invalid_Argument alert through the [EMail] settings and
                                        // then calls ETLExit with ArgumentInvalidExit.
                                        switch (ArgUICode)
                                        {
                                            case "load": case "log": case "agent":
                                                break;
                                            default:
                                                DSC.DSMail.LoadCredentialMail();
                                                DSC.DSMail.InvasionAlert(ArgEntity_ID, AlertType.Invalid_Argument, ArgUICode);
                                                ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentInvalidExit);
                                                break;
                                        }
                                        ArgProcType = "2";
                                        break;

                                    case "-uc":
                                        // -uc, -ua, -ue, -u and -bpk all set
                                        // gAppFlagInstall_Config_Mode and RefreshControl's object
                                        // id and type. They differ in the object id and in
                                        // ArgProcType: 5, 6, 7, 8 and 12.
                                        gAppFlagInstall_Config_Mode = true;
                                        ArgProcType = "5";
                                        // -uc and -u point ObjectId at ETLMetaDataSetup, -ua at
                                        // ETLSubsystemName, -ue at ETLDataObjects and -bpk at
                                        // ETLHistory. ObjectType is ETLSubsystemName for all of
                                        // them.
                                        RefreshControl.ObjectId = (int)DortaVikStructureTable.ETLMetaDataSetup; ;
                                        RefreshControl.ObjectType = (int)DSControlStructureType.ETLSubsystemName;
                                        break;


                                    case "-ua":
                                        gAppFlagInstall_Config_Mode = true;
                                        ArgProcType = "6";
                                        RefreshControl.ObjectId = (int)DSControlStructureType.ETLSubsystemName;
                                        RefreshControl.ObjectType = (int)DSControlStructureType.ETLSubsystemName;
                                        break;

                                    case "-ue":
                                        RefreshControl.ObjectId = (int)DSControlStructureType.ETLDataObjects;
                                        RefreshControl.ObjectType = (int)DSControlStructureType.ETLSubsystemName;
                                        gAppFlagInstall_Config_Mode = true;
                                        ArgProcType = "7";
                                        break;

                                    case "-u":
                                        gAppFlagInstall_Config_Mode = true;
                                        RefreshControl.ObjectId = (int)DortaVikStructureTable.ETLMetaDataSetup;
                                        RefreshControl.ObjectType = (int)DSControlStructureType.ETLSubsystemName;
                                        ArgProcType = "8";
                                        break;

                                    case "-bpk":
                                        gAppFlagInstall_Config_Mode = true;
                                        RefreshControl.ObjectId = (int)DSControlStructureType.ETLHistory;
                                        RefreshControl.ObjectType = (int)DSControlStructureType.ETLSubsystemName;
                                        ArgProcType = "12";
                                        break;

                                    case "-gv":
                                        // The -gv value may be "code:id", and the text after the
                                        // first colon becomes the run id. Example: "5:123" sets
                                        // DSProcessRunID and DSProcessRunID_Force to 123. "5"
                                        // alone leaves the id part at "0", so both become 0.
                                        ArgProcType = "23";
                                        string BuSystemCode = "0";
                                        string vLoadJobdetail = "0";
                                        
                                        if (entradaArgumento.Value.ToString().Contains(":"))
                                        {
                                            int indexDP = entradaArgumento.Value.ToString().Trim().IndexOf(":");
                                            BuSystemCode = entradaArgumento.Value.ToString().Trim().Substring(0, indexDP);
                                            vLoadJobdetail = entradaArgumento.Value.ToString().Trim().Substring(indexDP + 1);
                                        }
                                        else
                                        {
                                            BuSystemCode = entradaArgumento.Value.ToString().Trim();
                                        }

                                        // Convert.ToInt64 throws on a non-numeric id part, and
                                        // that exception goes to the outer catch.
                                        long RequestCode = Convert.ToInt64(vLoadJobdetail);
                                        DSInstanceControl.DSProcessRunID_Force = RequestCode;
                                        DSInstanceControl.DSProcessRunID = RequestCode;
                                        DSConstantArea.MonitorActive = true;
                                        break;

                                    case "-dr":
                                        ArgProcType = "20";
                                        // -dr forces an instance. RunIDInstance_ForceT holds the
                                        // number, and RunIDInstance_Force and ArgForceInstance get
                                        // its text. DSProcessRunID is not touched.
                                        DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        DSConstantArea.MonitorActive = true;
                                        break;
                                    // This switch sets only the run id. The instance string
                                    // comes from RunIDInstance_ForceT as it already stands.
                                    case "-dri":
                                        ArgProcType = "20";
                                        long ForceInstExec = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        DSInstanceControl.DSProcessRunID_Force = ForceInstExec;
                                        DSInstanceControl.DSProcessRunID = ForceInstExec;
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        DSConstantArea.MonitorActive = true;
                                        break;


                                    case "-drs":
                                        // -drs and -dro set the same values: the number becomes
                                        // the forced instance, the run id and the forced run id.
                                        // They differ only in ArgProcType, 21 or 22.
                                        ArgProcType = "21";
                                        DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        DSConstantArea.MonitorActive = true;
                                        break;
                                    case "-dro":
                                        ArgProcType = "22";
                                        DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        DSConstantArea.MonitorActive = true;
                                        break;
                                    case "-fi":
                                        // -fi forces only the instance and sets MonitorActive,
                                        // without changing ArgProcType or the run ids.
                                        DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        DSConstantArea.MonitorActive = true;
                                        break;
                                    case "-i":
                                        // -i puts one number into the run id, the forced run id
                                        // and the forced instance. Unlike the switches around it,
                                        // it sets neither ArgProcType nor MonitorActive.
                                        long curInstID = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        DSInstanceControl.DSProcessRunID_Force = curInstID;
                                        DSInstanceControl.DSProcessRunID = curInstID;
                                        DSInstanceControl.RunIDInstance_ForceT = curInstID;
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        break;

                                    case "-k":
                                        ArgProcType = "27";
                                        // With a number, both run ids take it and ArgForceInstance
                                        // is its text; "-k 88" gives 88. With an empty value, the
                                        // run ids and forced instance all become -1 and
                                        // ArgForceInstance becomes "-1".
                                        if (!string.IsNullOrEmpty(entradaArgumento.Value.ToString().Trim()))
                                        {
                                            long cd_key = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                            DSInstanceControl.DSProcessRunID_Force = cd_key;
                                            DSInstanceControl.DSProcessRunID = cd_key;
                                            ArgForceInstance = DSInstanceControl.DSProcessRunID_Force.ToString();
                                        }
                                        else
                                        {
                                            DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(-1);
                                            DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = -1;
                                            ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        }
                                        break;

                                    case "-om":
                                        ArgProcType = "14";
                                        // -om sets the same three ids as -drs, but uses
                                        // ArgProcType 14 and sets DSInstanceControl.ActiveMonitor
                                        // instead of MonitorActive.
                                        DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        DSInstanceControl.ActiveMonitor = true;
                                        break;

                                    case "-l":
                                        {
                                            try
                                            {
                                                ArgProcType = "25";
                                                // The first character of the value is the admin flag
                                                // and the rest is the run id. "1456" gives DSADMMODE
                                                // true and run id 456; "0456" gives false and 456.
                                                // An empty value, or "1" alone, throws here or in
                                                // the next conversion and reaches the catch.
                                                DSADMMODE = entradaArgumento.Value.ToString().Trim().Substring(0, 1) == "1" ? true : false;
                                                long cd_KEY = Convert.ToInt64(entradaArgumento.Value.ToString().Trim().Remove(0, 1));
                                                DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = cd_KEY;
                                                // Returns the entity key recorded in DealingProtocol
                                                // for this run when a positive one exists, and -1
                                                // otherwise. The unioned -1 row sorts below any
                                                // positive key, and TOP 1 takes the highest.
                                                vEntity_Key = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($@"
                                            WITH Runs AS (
                                                SELECT TOP 1 [Entity_Key] 
																FROM [DealingProtocol] WITH (NOLOCK) 
							                                 	Where [Entity_Key]  > 0 and 
                                                        [ProcessRunID] = {DSInstanceControl.DSProcessRunID_Force.ToString()} 
                                                Union 
                                                SELECT -1 as [Entity_Key]
                                            )
                                            SELECT TOP 1 [Entity_Key]
                                                FROM Runs
                                                ORDER BY [Entity_Key] DESC;", true);

                                                ArgEntity_KEY = vEntity_Key;

                                                // When DealingProtocol has no positive key for the
                                                // run, zLog_ETL is searched the same way. The result
                                                // also goes into vEntity_Key, which the finally
                                                // block checks.
                                                if (ArgEntity_KEY == "" || Convert.ToInt32(ArgEntity_KEY) < 1)
                                                {
                                                    vEntity_Key = ArgEntity_KEY = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($@"
                                            WITH Runs AS (
                                                SELECT TOP 1 [Entity_Key]
                                                                FROM[zLog_ETL] WITH (NOLOCK)
							                                 	Where [Entity_Key]  > 0 and 
                                                                    [ProcessRunID] = {DSInstanceControl.DSProcessRunID_Force.ToString()}
                                                Union 
                                                SELECT -1 as [Entity_Key]
                                            )
                                            SELECT TOP 1 [Entity_Key]
                                                FROM Runs
                                                ORDER BY [Entity_Key] DESC;", true);
                                                }

                                                // Exits with ArgumentRequestEmptyExit when the run
                                                // id is 0 or neither table gave a positive entity
                                                // key.
                                                if (DSInstanceControl.DSProcessRunID == 0 || ArgEntity_KEY == "" || Convert.ToInt32(ArgEntity_KEY) < 1)
                                                {
                                                    ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentRequestEmptyExit);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                // Failures from the prefix split, the number
                                                // conversions or either query end here with
                                                // ArgumentRequestInvalidExit instead of the
                                                // empty-request code.
                                                ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentRequestInvalidExit);
                                            }
                                        }
                                        break;
                                    // kill process
                                    case "-tk":
                                        {
                                            bool StatusCd = false;
                                            // The -tk value is treated as a process id. The entity
                                            // key is taken from the kill request in
                                            // DealingProtocol whose command text contains " -tk "
                                            // followed by that value. Single quotes are doubled in
                                            // the search text.
                                            vEntity_Key = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($@"
                                                SELECT [Entity_Key] FROM [DealingProtocol] WITH (NOLOCK)  
                                                    WHERE [RequestCode] = {(int)DSRequestCode.Kill} and 
                                                          [RequestCommand] like '% -tk {entradaArgumento.Value.ToString().Trim().Replace("'", "''")}%';", true);
                                            try
                                            {
                                                // IsRunProcess decides whether the process still
                                                // runs. A value that doesn't parse as an int is
                                                // swallowed here and leaves StatusCd false.
                                                StatusCd = DSSocket.IsRunProcess(Convert.ToInt32(entradaArgumento.Value.ToString().Trim()));
                                            }
                                            catch { }
                                            // The same " -tk <value>" pattern selects the agent
                                            // protocol rows to clear. Status is Work with "Active
                                            // Process" when the process runs, or Err with "Dead
                                            // Process" otherwise.
                                            DSSocket.ClearAgentProtocol($@"% -tk {entradaArgumento.Value.ToString().Trim()}%", 0, 0, 0, (StatusCd ? (int)DSProcessStatus.Work : (int)DSProcessStatusRetun.Err), (StatusCd ? "Active Process" : "Dead Process"));
                                            ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentRequestKillExecutionExit);
                                        }
                                        break;

                                    // Find parameter for execustion CLI
                                    case "-dv":
                                        // -dv, -ex, -ei, -di and -tn copy their trimmed values
                                        // into ref arguments without touching ArgProcType. A value
                                        // from -ei also makes the finally block start the
                                        // instance.
                                        ArgDevicename = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-ex":
                                        ArgExecutablename = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-ei":
                                        ArgEntity_KEY = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-di":
                                        ArgDatabaseId = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-tn":
                                        ArgTableName = entradaArgumento.Value.ToString().Trim();
                                        break;

                                    case "-lo":
                                        // Commas go back to semicolons and outer semicolons are
                                        // trimmed. "-lo ;4;5;" arrives as ",4,5," and leaves as
                                        // "4;5".
                                        ArgObjectId = entradaArgumento.Value.ToString().Trim().Replace(",", ";").Trim(';');
                                        break;

                                    case "-vm":
                                        ArgProcType = "26";
                                        // -vm rebuilds functional metadata with both version
                                        // numbers 0 and true as the third argument, then exits
                                        // with ArgumentMetadataVerificationExit.
                                        DSMetaData.BuildFunctionalEtlMetada(0, 0, true);
                                        ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentMetadataVerificationExit);
                                        break;

                                    case "-vs":
                                        {
                                            // -vs sets StructuralInspector and then reads its
                                            // value exactly as -ls does.
                                            RefreshControl.StructuralInspector = true;
                                            ArgStatementId = entradaArgumento.Value.ToString().Trim().Replace(",", ";").Trim(';');
                                            // For "2:10;11", the text before the first colon
                                            // becomes RefreshTypeLoadJob 2 and the statement ids
                                            // become "10;11". If the prefix isn't a number, the
                                            // catch still drops it and keeps only the ids.
                                            if (ArgStatementId.Contains(":"))
                                            {
                                                int indexStatemenJOB = ArgStatementId.IndexOf(":");
                                                try
                                                {
                                                    RefreshControl.RefreshTypeLoadJob = Int32.Parse(ArgStatementId.Substring(0, indexStatemenJOB));
                                                    ArgStatementId = ArgStatementId.Substring(indexStatemenJOB + 1);
                                                }
                                                catch (Exception)
                                                {
                                                    ArgStatementId = ArgStatementId.Substring(indexStatemenJOB + 1);
                                                }
                                            }

                                        }
                                        break;
                                    case "-agdebug":
                                        // -agdebug and -fc do nothing but call ETLExit with their
                                        // own message code.
                                        ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentAgentStatusDebugExit);
                                        break;

                                    case "-fc":
                                        ETLExit((int)DSProcessStatusRetun.Ok, (int)DSMessageReturn.ArgumentClenUpProcessExit);
                                        break;

                                    case "-ls":
                                        {
                                            // Same value handling as -vs, but without
                                            // StructuralInspector.
                                            ArgStatementId = entradaArgumento.Value.ToString().Trim().Replace(",", ";").Trim(';');
                                            if (ArgStatementId.Contains(":"))
                                            {
                                                int indexStatemenJOB = ArgStatementId.IndexOf(":");
                                                try
                                                {
                                                    RefreshControl.RefreshTypeLoadJob = Int32.Parse(ArgStatementId.Substring(0, indexStatemenJOB));
                                                    ArgStatementId = ArgStatementId.Substring(indexStatemenJOB + 1);
                                                }
                                                catch (Exception)
                                                {
                                                    ArgStatementId = ArgStatementId.Substring(indexStatemenJOB + 1);
                                                }
                                            }
                                        }
                                        break;

                                    case "-ds":
                                        // -ds takes a semicolon list of statement ids and selects
                                        // process type 30.
                                        ArgStatementId = entradaArgumento.Value.ToString().Trim().Replace(",", ";").Trim(';');
                                        ArgProcType = "30";
                                        break;

                                    case "-ld":
                                        ArgDataSourceId = entradaArgumento.Value.ToString().Trim().Replace(",", ";").Trim(';');
                                        break;

                                    case "-cd":
                                        // -cd, -ne, -dsm and -rd put their value into
                                        // ArgKeyProtocol with ArgProcType 15, 9, 10 and 11. -ak
                                        // sets ArgKeyProtocol alone.
                                        ArgKeyProtocol = entradaArgumento.Value.ToString().Trim();
                                        ArgProcType = "15";
                                        break;

                                    case "-ak":
                                        ArgKeyProtocol = entradaArgumento.Value.ToString().Trim();
                                        break;

                                    case "-a":
                                        // -a and -md only choose process types 3 and 4, and ignore
                                        // any value.
                                        ArgProcType = "3";
                                        break;
                                    case "-md":
                                        ArgProcType = "4";
                                        break;
                                    case "-ne":
                                        ArgKeyProtocol = entradaArgumento.Value.ToString().Trim();
                                        ArgProcType = "9";
                                        break;
                                    case "-dsm":
                                        ArgKeyProtocol = entradaArgumento.Value.ToString().Trim();
                                        ArgProcType = "10";
                                        break;
                                    case "-rd":
                                        ArgKeyProtocol = entradaArgumento.Value.ToString().Trim();
                                        ArgProcType = "11";
                                        break;

                                    case "-st":
                                        // -st shares process type 15 with -cd but fills
                                        // ArgStatementId instead of ArgKeyProtocol. -ps does the
                                        // same with type 16.
                                        ArgStatementId = entradaArgumento.Value.ToString().Trim();
                                        ArgProcType = "15";
                                        break;

                                    case "-ps":
                                        ArgProcType = "16";
                                        ArgStatementId = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-pm":
                                        ArgProcType = "17";
                                        // -pm sets both run ids from its value, but
                                        // ArgForceInstance comes from RunIDInstance_ForceT as it
                                        // already stands.
                                        DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = Convert.ToInt64(entradaArgumento.Value.ToString().Trim());
                                        ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        break;
                                    case "-sem":
                                        ArgProcType = "18";
                                        // -sem, -crd and -cvw pass their value through ArgString
                                        // with types 18, 19 and 28. -gdwv only sets type 29.
                                        ArgString = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-crd":
                                        ArgProcType = "19";
                                        ArgString = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-cvw":
                                        ArgProcType = "28";
                                        ArgString = entradaArgumento.Value.ToString().Trim();
                                        break;
                                    case "-gdwv":
                                        ArgProcType = "29";
                                        break;
                                    // Unknown switches are ignored.
                                    default:
                                        break;

                                        #endregion


                                }
                            }
                        }
                    }
                    else if (args.Length > 0)
                    {
                        // Positional form: "Sales 0 12" gives ArgEntity_ID "Sales", ArgStartC "0"
                        // and ArgJobID "12". Missing trailing tokens leave those ref values as the
                        // caller passed them.
                        ArgEntity_ID = args[0].ToString().Trim();
                        if (args.Length > 1)
                            ArgStartC = args[1].ToString();
                        if (args.Length > 2)
                            ArgJobID = args[2].ToString();
                    }

                }

            #endregion

            }
            catch (Exception erro)
            {
                // Any parsing exception is logged with CommandLineParserError and not rethrown.
                // Switches after the failing one are not applied, but the finally block still
                // runs.
                DSUtilLog($"DS Error [SetCommandLineService] {DSConstantArea.gAppCstLineSkip} - {erro.Message}"
                    , erro.StackTrace, DSConstantArea.ETLExecutableName, (int)DSMessageReturn.CommandLineParserError, false, bDebug_on);
            }
            finally
            {
                // The instance is started whenever an entity id or entity key is known.
                // RunIDInstance_Old is cleared first.
                if (!string.IsNullOrEmpty(ArgEntity_KEY) || !string.IsNullOrEmpty(ArgEntity_ID))
                {
                    DSInstanceControl.RunIDInstance_Old = "";
                    DSInstanceControl.StartInstance();
                }

                // vEntity_Key is static; in this method only -l and -tk assign it, and the version
                // check runs only when it holds something.
                if (!string.IsNullOrEmpty(vEntity_Key))
                {
                    VerifyEtlMetadataVersion();
                }

                // -l runs (type 25) skip protocol setup, and so does an empty CommandLineBase.
                if (!string.IsNullOrEmpty(RefreshControl.CommandLineBase) && ArgProcType != "25")
                {
                    DSUtilLog("Establishing call guidelines", "_", DSConstantArea.ETLExecutableName, (int)DSMessageReturn.CommandLineParserError, bDebug_on, bDebug_on);
                    // The agent and dealing keys both come from the command line text.
                    RefreshControl.AgentProtocolKey = RefreshControl.SetAgentProtocolKey(RefreshControl.CommandLineBase);
                    RefreshControl.DealingProtocolKey = RefreshControl.SetDealingProtocolKey(RefreshControl.CommandLineBase);
                    // A request key is looked up only when the dealing key and the run id are both
                    // positive; for example, run id 0 from "-gv 5" leaves DealingRequestKey
                    // unchanged.
                    if (RefreshControl.DealingProtocolKey > 0 && DSInstanceControl.DSProcessRunID > 0)
                    {
                        RefreshControl.DealingRequestKey = RefreshControl.SetDealingRequestKey(DSInstanceControl.DSProcessRunID);
                    }
                    DSUtilLog($@"Communication protocol:
                                        AgentProtocol:{RefreshControl.AgentProtocolKey}
                                        DealingProtocol:{RefreshControl.DealingProtocolKey}
                                        DealingRequest:{RefreshControl.DealingRequestKey}"
                                                                  , "_", DSConstantArea.ETLExecutableName, (int)DSMessageReturn.CommandLineParserError, bDebug_on, bDebug_on);
                }
            }
        }


        /// <summary>
        /// Compares the metadata version stored on the Entity row for vEntity_Key with the running
        /// version, and rebuilds functional metadata when CompareCurrentVersion returns zero or
        /// less. vEntity_Key must be set and the metadata connection usable.
        /// </summary>
        private static void VerifyEtlMetadataVersion()
        {

            // Dots are removed, and a leading "202" is cut by two characters. "202.98" becomes
            // "20298" and then "298", which is parsed into the number later passed to
            // BuildFunctionalEtlMetada. This parse is outside the try, so a non-numeric version
            // throws to the caller.
            string vCompartableEtlVersion = DSConstantArea.ETLVersion.Replace(".", "");

            if (vCompartableEtlVersion.StartsWith("202"))
                vCompartableEtlVersion = vCompartableEtlVersion.Substring(2);
            long vEtlVersionNumber = long.Parse(vCompartableEtlVersion);

            // Get ETL Metadata Version   
            string vEtlMetadataVersion;

            try
            {
                // This is the digit count of the shortened running version. It is the target width
                // for padding the stored version.
                int vTotalSize = vCompartableEtlVersion.Replace(".", "").Length;

                // COALESCE replaces a null column with the first 11 characters of ETLVersion. A
                // version shorter than 11 characters makes Substring throw, which lands in the
                // catch.
                vEtlMetadataVersion = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($"SELECT COALESCE([MetadataETLVersion],'{DSConstantArea.ETLVersion.Substring(0, 11)}') FROM [Entity] WHERE Entity_Key = {vEntity_Key}", true).ToString().TrimEnd();

                if (string.IsNullOrEmpty(vEtlMetadataVersion))
                    vEtlMetadataVersion = DSConstantArea.ETLVersion.Replace(".", "").TrimEnd();

                int vcontrolVersionSize = vEtlMetadataVersion.Replace(".", "").Length;

                if (vTotalSize > vcontrolVersionSize)
                {
                    vEtlMetadataVersion = vEtlMetadataVersion + "." + string.Concat(Enumerable.Repeat("0", vTotalSize - vcontrolVersionSize));
                }
            }
            catch (Exception err)
            {
                // On any failure, the error is logged, a MetadataETLVersion char(12) column is
                // added to Entity, and the column is read again without COALESCE.
                DSUtilLog($"[DS ERROR: ERL 123] - {err.Message}", GetExceptionInformation(err), DSConstantArea.ETLExecutableName, (int)DSMessageReturn.CommandLineParserError, false, bDebug_on);
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery("ALTER TABLE [Entity] ADD [MetadataETLVersion] char(12) NULL", MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On);
                vEtlMetadataVersion = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj($"SELECT [MetadataETLVersion] FROM [Entity] WHERE Entity_Key = {vEntity_Key}", 0).ToString().TrimEnd();
            }

            // The stored version gets the same "202" cut as the running version, and
            // gAppCnstETLVersion gets it below after losing its "v". This keeps the compared
            // strings in the same shortened form.
            if (vEtlMetadataVersion.StartsWith("202"))
                vEtlMetadataVersion = vEtlMetadataVersion.Substring(2).TrimEnd();


            // Get ETLPLus Version  
            string vEtlPlusSourceVersion = gAppCnstETLVersion.Replace("v", "");
            if (vEtlPlusSourceVersion.StartsWith("202"))
                vEtlPlusSourceVersion = vEtlPlusSourceVersion.Substring(2).TrimEnd();

            // The device list is filled before any rebuild when it is still empty.
            if (dicAgentDeviceList.Count == 0)
                ConfigureEnvironmentDevice();

            // The rebuild receives the running version number and the stored version's digits,
            // with false as the third argument, unlike the 0, 0, true call made by -vm.
            if (CompareCurrentVersion(vEtlMetadataVersion, vEtlPlusSourceVersion) <= 0)
                DSMetaData.BuildFunctionalEtlMetada(vEtlVersionNumber, long.Parse(vEtlMetadataVersion.Replace(".", "")), false);
        }

        #endregion
    }
}
