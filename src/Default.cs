/*
 * Turns the process's command-line arguments into run settings, written both to the caller's ref
 * variables and to shared static state such as DSConstantArea, DSInstanceControl and
 * RefreshControl. When the first argument starts with "-", each dash token becomes a flag whose
 * value is the following tokens, and each accepted pair is collected into a dictionary and then
 * dispatched through a switch. Otherwise the first three arguments are read by position as entity
 * id, start code and job id. Some flags end the process or touch the metadata database while
 * parsing, and any exception stops parsing and is only logged.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using ds.tools.lib;


namespace EvveRo
{
    public static partial class Default
    {
        static void SetCommandLineService(string[] args, ref string ArgEntity_ID, ref string ArgStartC, ref string ArgJobID
                                         , ref string ArgRequest, ref string ArgProcType, ref string ArgDevicename, ref string ArgExecutablename, ref string ArgEntity_KEY
                                         , ref string ArgDatabaseId, ref string ArgTableName
                                         , ref string ArgString, ref string ArgStatementId, ref string ArgDataSourceId, ref string ArgObjectId, ref string ArgKeyProtocol, ref string ArgForceInstance)
        {
            // Cleared first, so a statement id held by the caller never survives a call. The other
            // ref values keep whatever the caller passed unless a flag overwrites them.
            ArgStatementId = string.Empty;
            try
            {
                if (args.Length > 0)
                {
                    // Set whenever any argument is present, including in the positional form.
                    DSConstantArea.ComandLineAtive = true;
                    Dictionary<string, string> listArg = new Dictionary<string, string>();

                    // Every token starting with "-" counts as a flag, wherever it sits in the
                    // array.
                    string[] comandLineModule = args.Where(a => a.StartsWith("-")).ToArray<string>();
                    // Flag parsing only happens when the first argument is a flag. For example,
                    // "12 -d" leaves listArg empty, so the positional branch sets the entity to
                    // "12" and the start code to "-d".
                    if (args[0].ToString().Trim().StartsWith("-"))
                    {
                        foreach (var t in comandLineModule)
                        {
                            int irundm = 1;
                            // Array.IndexOf finds the first occurrence, so a repeated flag reads
                            // the first copy's value. Its second Add throws, and the outer catch
                            // ends parsing.
                            int index = Array.IndexOf(args, t);
                            // The token right after the flag is taken as the start of the value
                            // whatever it begins with. ElementAtOrDefault yields null past the end
                            // of the array.
                            string requestValue = args.ElementAtOrDefault(index + irundm);
                            irundm++;
                            // Further tokens are appended with single spaces until the next dash
                            // token. For example, "-e 12 -r run now" gives -e the value "12" and
                            // -r the value "run now".
                            while (args.Length > index + irundm && !args.ElementAtOrDefault(index + irundm).StartsWith("-"))
                            {
                                requestValue += " " + args.ElementAtOrDefault(index + irundm);
                                irundm++;
                            }
                            if (string.IsNullOrEmpty(requestValue))
                            {
                                requestValue = "";
                            }
                            // Semicolons become commas here, so the list flags below (-lo, -ls,
                            // -ld) see only commas as separators.
                            if (requestValue.Contains(";"))
                            {
                                requestValue = requestValue.Replace(";", ",");
                            }
                            // A non-empty value is kept only when DSFreeFrom_SQLInjection returns
                            // true. Otherwise the flag is dropped with no message.
                            if (string.IsNullOrEmpty(requestValue) || DSFreeFrom_SQLInjection(requestValue))
                            {
                                listArg.Add(t, requestValue);
                            }

                        }
                    }

                    if (listArg.Count > 0)
                    {
                        // Defaults that apply only in flag mode. When several flags set
                        // ArgProcType, the one handled last decides the final value.
                        ArgStartC = "-1"; ArgProcType = "0";
                        foreach (var item in listArg)
                        {
                            if (item.Value == null && item.Key == null) break;
                            // A pair whose key or value contains ".." or "/" is skipped without
                            // any message.
                            if ((item.Value == null || (!item.Value.ToString().Contains("..") && !item.Value.ToString().Contains("/") && !item.Value.ToString().Contains("//"))) &&
                                (item.Key == null || (!item.Key.ToString().Contains("..") && !item.Key.ToString().Contains("/") && !item.Key.ToString().Contains("//"))))
                            {
                                // The key is lower-cased and trimmed, and "- " collapses to "-",
                                // so "-E" and "-e" match the same case.
                                switch (item.Key.ToLower().Trim().Replace("- ", "-"))
                                {

                                    case "-b": { ETLExit(); } break;
                                    case "-e": { ArgEntity_ID = item.Value.ToString().Trim(); } break;
                                    case "-js": { RefreshControl.Job_ID_Step = item.Value.ToString().Trim(); } break;
                                    case "-j": { ArgJobID = item.Value.ToString().Trim(); } break;
                                    case "-t": { ArgStartC = item.Value.ToString().Trim(); } break;
                                    // A bare -d selects debug level 2, and a non-numeric level
                                    // throws into the outer catch. When -d is the only flag, the
                                    // process type is cleared to empty instead of staying "0".
                                    case "-d": { if (string.IsNullOrEmpty(item.Value)) { DSConstantArea.Active_Debug_Level = 2; } else { DSConstantArea.Active_Debug_Level = int.Parse(item.Value.ToString().Trim()); } ds.tools.lib.DSLog.bDebug_on = true; if (listArg.Count == 1) { ArgProcType = string.Empty; } } break;
                                    // The optional value sets the async thread limit. If -async is
                                    // the only flag, both the start code and the process type
                                    // become empty.
                                    case "-async": { DSConstantArea.bAsyncMode = true; if (!string.IsNullOrEmpty(item.Value)) { DSConstantArea.DefaultAsyncThreadLimit = int.Parse(item.Value.ToString().Trim()); } if (listArg.Count == 1) { ArgStartC = ArgProcType = string.Empty; } } break;
                                    case "-r": { ArgRequest = item.Value.ToString().Trim(); ArgProcType = "1"; } break;
                                    // Only "load" and "log" are accepted as UI codes. Any other
                                    // value calls ETLExit and raises an invasion alert with the
                                    // entity id parsed so far, before the process type is set to
                                    // "2".
                                    case "-ui": { ArgUICode = item.Value.ToString().Trim(); switch (ArgUICode) { case "load": break; case "log": break; default: ETLExit(); DSMail.InvasionAlert(ArgEntity_ID, AlertType.Invalid_Argument, ArgUICode); break; } ArgProcType = "2"; } break;
                                    // The four -u* flags and -bpk all switch on install/config
                                    // mode and differ only in process type: 5, 6, 7, 8 and 12.
                                    case "-uc": { gAppFlagInstall_Config_Mode = true; ArgProcType = "5"; } break;
                                    case "-ua": { gAppFlagInstall_Config_Mode = true; ArgProcType = "6"; } break;
                                    case "-ue": { gAppFlagInstall_Config_Mode = true; ArgProcType = "7"; } break;
                                    case "-u": { gAppFlagInstall_Config_Mode = true; ArgProcType = "8"; } break;
                                    case "-bpk": { gAppFlagInstall_Config_Mode = true; ArgProcType = "12"; } break;
                                    case "-gv":
                                        {
                                            ArgProcType = "23";
                                            string gravity_Id = "0";
                                            // The value is split at its first colon, and only the
                                            // part after it becomes the run id. For example,
                                            // "7:42" gives run id 42, while a value with no colon
                                            // leaves the id at 0.
                                            if (item.Value.ToString().Contains(":"))
                                            {
                                                int pos = item.Value.ToString().Trim().IndexOf(":");
                                                string desktopAgent_id = item.Value.ToString().Trim().Substring(0, pos);
                                                gravity_Id = item.Value.ToString().Trim().Substring(pos + 1);
                                            }
                                            else
                                            {
                                                string desktopAgent_id = item.Value.ToString().Trim();
                                            }
                                            // A non-numeric id throws here, and the outer catch
                                            // ends parsing.
                                            long process_Run_Id = Convert.ToInt64(gravity_Id);
                                            DSInstanceControl.DSProcessRunID_Force = process_Run_Id;
                                            DSInstanceControl.DSProcessRunID = process_Run_Id;
                                            DSConstantArea.MonitorActive = true;
                                        }
                                        break;
                                    // -dr, -drs and -dro differ only in process type (20, 21, 22).
                                    // The value round-trips through long, so "007" is stored as
                                    // "7" in both the forced instance and ArgForceInstance.
                                    case "-dr": { ArgProcType = "20"; DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(item.Value.ToString().Trim()); ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString(); DSConstantArea.MonitorActive = true; } break;
                                    case "-drs": { ArgProcType = "21"; DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(item.Value.ToString().Trim()); ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString(); DSConstantArea.MonitorActive = true; } break;
                                    case "-dro": { ArgProcType = "22"; DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(item.Value.ToString().Trim()); ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString(); DSConstantArea.MonitorActive = true; } break;
                                    // Forces the instance like -dr but leaves the process type
                                    // unchanged.
                                    case "-fi": { DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(item.Value.ToString().Trim()); ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString(); DSConstantArea.MonitorActive = true; } break;
                                    case "-i":
                                        {

                                            // One number sets the process run id, its forced copy
                                            // and the forced instance. After the statements below
                                            // run, all three hold the value and monitoring is on.
                                            long process_Run_Id = Convert.ToInt64(item.Value.ToString().Trim());
                                            DSInstanceControl.DSProcessRunID_Force = process_Run_Id;
                                            DSInstanceControl.DSProcessRunID = process_Run_Id;

                                            ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString(); DSConstantArea.MonitorActive = true; DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(item.Value.ToString().Trim()); ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString(); DSConstantArea.MonitorActive = true;
                                        }
                                        break;
                                    case "-k":
                                        {
                                            ArgProcType = "27";
                                            // Value can't be null here because null values were
                                            // replaced by "" earlier. An empty value selects -1
                                            // for the instance and run ids instead of parsing.
                                            if (!string.IsNullOrEmpty(item.Value.ToString().Trim()))
                                            {
                                                DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(item.Value.ToString().Trim());
                                                long process_Run_Id = Convert.ToInt64(item.Value.ToString().Trim());
                                                DSInstanceControl.DSProcessRunID_Force = process_Run_Id;
                                                DSInstanceControl.DSProcessRunID = process_Run_Id;
                                                ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                            }
                                            else
                                            {
                                                DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(-1);
                                                long process_Run_Id = -1;
                                                DSInstanceControl.DSProcessRunID_Force = process_Run_Id;
                                                DSInstanceControl.DSProcessRunID = process_Run_Id;
                                                ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                            }

                                        }
                                        break;
                                    case "-om":
                                        {
                                            ArgProcType = "14";
                                            // The run id comes from the value, but
                                            // ArgForceInstance is taken from whatever
                                            // RunIDInstance_ForceT already holds, from an earlier
                                            // flag or its prior state.
                                            long process_Run_Id = Convert.ToInt64(item.Value.ToString().Trim());
                                            DSInstanceControl.DSProcessRunID_Force = process_Run_Id;
                                            DSInstanceControl.DSProcessRunID = process_Run_Id;
                                            ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                        }
                                        break; 
                                    case "-l":
                                        {
                                            ArgProcType = "25";
                                            long process_Run_Id = Convert.ToInt64(item.Value.ToString().Trim());
                                            DSInstanceControl.DSProcessRunID_Force = process_Run_Id;
                                            DSInstanceControl.DSProcessRunID = process_Run_Id;
                                            // A run id of 0 returns at once, so flags after -l are
                                            // never processed.
                                            if (DSInstanceControl.DSProcessRunID == 0)
                                            {
                                                return;
                                            }
                                            

                                        }
                                        break;

                                    case "-tk":
                                        {
                                            bool isRunProcess = false;
                                            // Looks up the entity key of the agent protocol entry
                                            // whose command line contains "-tk" with this value.
                                            // Single quotes are doubled because the value is
                                            // placed directly into the SQL text.
                                            vEntity_Key = MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format("SELECT [Entity_Key] FROM [DealingProtocol] WITH (NOLOCK)  WHERE [RequestCode] = {0} and [RequestCommand] like '% -tk {1}%';", (int)DSRequestCode.Load_Agent_Load_Term, item.Value.ToString().Trim().Replace("'", "''")));
                                            try
                                            {
                                                // A value that isn't an int, or a failed check,
                                                // leaves isRunProcess false and is ignored.
                                                isRunProcess = DSSocket.IsRunProcess(Convert.ToInt32(item.Value.ToString().Trim()));
                                            }
                                            catch (Exception)
                                            { }

                                            // Clears matching agent protocol entries with status 3
                                            // and "Active Process" when the process is running, or
                                            // -1 and "Dead Process" otherwise. Processing then
                                            // ends with ETLExit.
                                            DSSocket.ClearAgentProtocol("% -tk " + item.Value.ToString().Trim() + "%", 0, 0, 0, isRunProcess ? 3 : -1, isRunProcess ? "Active Process" : "Dead Process");
                                            ETLExit();
                                        }
                                        break;
                                    case "-dv": { ArgDevicename = item.Value.ToString().Trim(); } break;
                                    case "-ex": { ArgExecutablename = item.Value.ToString().Trim(); } break;
                                    case "-ei": { ArgEntity_KEY = item.Value.ToString().Trim(); } break;
                                    case "-di": { ArgDatabaseId = item.Value.ToString().Trim(); } break;
                                    case "-tn": { ArgTableName = item.Value.ToString().Trim(); } break;
                                    // -crd (19) and -sem (18) both pass their text through
                                    // ArgString. Only the process type tells them apart.
                                    case "-crd": { ArgProcType = "19"; ArgString = item.Value.ToString().Trim(); } break;
                                    // Commas become semicolons and outer semicolons are trimmed.
                                    // For example, input "3;4;" is first turned into "3,4," and
                                    // ends as "3;4".
                                    case "-lo": { ArgObjectId = item.Value.ToString().Trim().Replace(",", ";").Trim(';'); } break;
                                    case "-ls":
                                        {
                                            ArgStatementId = item.Value.ToString().Trim().Replace(",", ";").Trim(';');
                                            // A numeric prefix before the first colon selects the
                                            // refresh type. For example, "2:10,11" sets
                                            // RefreshTypeLoadJob to 2 and the statement ids to
                                            // "10;11". A non-numeric prefix is still removed.
                                            if (ArgStatementId.Contains(":"))
                                            {
                                                int pos = ArgStatementId.IndexOf(":");
                                                try
                                                {
                                                    RefreshControl.RefreshTypeLoadJob = int.Parse(ArgStatementId.Substring(0, pos));
                                                    ArgStatementId = ArgStatementId.Substring(pos + 1);
                                                }
                                                catch (Exception)
                                                {
                                                    ArgStatementId = ArgStatementId.Substring(pos + 1);
                                                }
                                            }
                                        }
                                        break;
                                    case "-ld": { ArgDataSourceId = item.Value.ToString().Trim().Replace(",", ";").Trim(';'); } break;

                                    // -cd and -st both map to process type 15: -cd carries its
                                    // value as the key protocol and -st as the statement id.
                                    case "-cd":
                                        {
                                            ArgKeyProtocol = item.Value.ToString().Trim();
                                            ArgProcType = "15";
                                            break;
                                        }
                                    // Sets only the key protocol, so the process type comes from
                                    // other flags or the "0" default.
                                    case "-ak":
                                        {
                                            ArgKeyProtocol = item.Value.ToString().Trim();
                                            break;
                                        }
                                    case "-a":
                                        {
                                            ArgProcType = "3";
                                            break;
                                        }
                                    case "-md":
                                        {
                                            ArgProcType = "4";
                                            break;
                                        }
                                    // -ne, -dsm and -rd all pass their value as the key protocol,
                                    // with process types 9, 10 and 11.
                                    case "-ne":
                                        {
                                            ArgKeyProtocol = item.Value.ToString().Trim();
                                            ArgProcType = "9";
                                            break;
                                        }
                                    case "-dsm":
                                        {

                                            ArgKeyProtocol = item.Value.ToString().Trim();
                                            ArgProcType = "10";
                                            break;
                                        }
                                    case "-rd":
                                        {

                                            ArgKeyProtocol = item.Value.ToString().Trim();
                                            ArgProcType = "11";
                                            break;
                                        }
                                    case "-st":
                                        {

                                            ArgStatementId = item.Value.ToString().Trim();
                                            ArgProcType = "15";
                                            break;
                                        }
                                    case "-ps":
                                        {
                                            ArgProcType = "16";
                                            ArgStatementId = item.Value.ToString().Trim();
                                            break;
                                        }
                                    // Forces the instance from the value, like -fi, but also
                                    // selects process type 17.
                                    case "-pm":
                                        {
                                            ArgProcType = "17";
                                            DSInstanceControl.RunIDInstance_ForceT = Convert.ToInt64(item.Value.ToString().Trim());
                                            ArgForceInstance = DSInstanceControl.RunIDInstance_Force = DSInstanceControl.RunIDInstance_ForceT.ToString();
                                            break;
                                        }
                                    case "-sem":
                                        { ArgProcType = "18"; ArgString = item.Value.ToString().Trim(); break; }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when nothing was collected. This covers both the positional form
                        // and flag input whose values were all rejected.
                        if (args.Length > 0)
                        {
                            ArgEntity_ID = args[0].ToString().Trim();
                        }
                        if (args.Length > 1)
                        {
                            ArgStartC = args[1].ToString();
                        }
                        if (args.Length > 2)
                        {
                            ArgJobID = args[2].ToString();
                        }
                    }
                }
            }
            catch (System.Exception erroCommand)
            {
                // Any exception, such as a failed number parse or a duplicate flag, is logged with
                // its stack trace under code 39. Ref values already assigned keep their values.
                DSUtilLog("DS Error [SetCommandLineService] " + DSConstantArea.gAppCstLineSkip + " - " + erroCommand.Message, erroCommand.StackTrace, gAppCnstETLProdNam, 39, false, ds.tools.lib.DSLog.bDebug_on);
            }
        }
    }
}
