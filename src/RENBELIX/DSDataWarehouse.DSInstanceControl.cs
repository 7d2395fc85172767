/*
 * Issues and tracks two run identifiers of this process in the metadata database: a string
 * instance ID (RefreshRunID) and a numeric ProcessRunID. StartInstance is the entry point. It
 * calls NewInstance for the string ID, then CreateInstance for the number, and stores that number
 * in both DSProcessRunID and DSProcessRunID_Force. All state is static, so values forced before
 * the call (RunIDInstance_Force, DSProcessRunID_Force) make both methods reuse an earlier run
 * found in zLog_ETL instead of drawing new numbers. While ControlTableCreate is set, either method
 * may run the control-table scripts, and both call ReleaseAccess_Allowed with instance IDs.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    public static class DSInstanceControl
    {
        /// <summary>
        /// Starts as the load time stamp, so the first StartInstance call sees an old value that is
        /// neither empty nor "0".
        /// </summary>
        public static string RunIDInstance_Old { get; set; } = DateTime.Now.ToString("yyMMddHHmmssfffffff");
        /// <summary>
        /// When set, NewInstance returns this value fitted to 50 characters instead of generating
        /// an ID.
        /// </summary>
        public static string RunIDInstance_Force { get; set; } = string.Empty;
        public static long RunIDInstance_ForceT { get; set; } = 0;

        /// <summary>
        /// DSProcessRunID_Force, when above 0, makes NewInstance and CreateInstance reuse that run
        /// instead of drawing a new number.
        /// </summary>
        public static long DSProcessRunID { get; set; } = 0;
        public static long DSProcessRunID_Force { get; set; } = 0;

        public static string CTL_UI_WDogActive = string.Empty;
        public static string CTL_UI_WDogNotify = string.Empty;
        public static string CTL_UI_WDogMkBlock = string.Empty;
        public static bool CTL_UI_WDogEnabled { get; set; } = false;

        public static bool CTL_UI_Refresh_On = false;
        public static int CTL_UI_TimerInterval = 2000;
        public static int CTL_UI_TimeMXIntervl = 45000;
        public static int CyclicTimerInterval = 8000;

        public static bool StartInstance()
        {
            // reset Run Instance Control to a new Instance
            string instOld = RunIDInstance_Old;
            RunIDInstance_Old = NewInstance();

            // The two ifs nest. A forced process run is dropped only when a real old instance
            // existed and the new one differs. ResetInstance zeroes DSProcessRunID_Force, so
            // CreateInstance then draws a fresh number.
            if (!string.IsNullOrEmpty(instOld) && instOld.Trim() != "0" && instOld != RunIDInstance_Old)
            if (DSProcessRunID_Force > 0) ResetInstance();

            long newProcID = CreateInstance();

            DSProcessRunID = newProcID;
            DSProcessRunID_Force = newProcID;

            return instOld != RunIDInstance_Old;
        }

        public static string NewInstance()
        {
            // A forced ID of "0" counts as absent here. With a forced process run number, the
            // RefreshRunID logged for it becomes both the forced and the old instance ID. A
            // non-empty result then sends control to the else branch below.
            if (RunIDInstance_Force == string.Empty || RunIDInstance_Force.Trim() == "0")
            {
                // By Redefining the Control
                if (DSProcessRunID_Force > 0)
                {
                    // check if Control Setup was not Secured
                    if (string.IsNullOrEmpty(RunIDInstance_Force) || RunIDInstance_Force.Trim() == "0")
                    {
                        // load last instance based on latest RunID
                        string qryRes = MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format(@"SELECT TOP 1 [RefreshRunID] 
								FROM [zLog_ETL] WITH (NOLOCK) 
							Where [ProcessRunID] = {0} 
							Order by ProcessRunID Desc;", DSProcessRunID_Force),true,null);
                        RunIDInstance_Force = qryRes;
                        RunIDInstance_Old = qryRes;
                    }
                }
            }

            string instanceID = "";
            instanceID = GetInstance();

            string oldInstID = RunIDInstance_Old;
            bool clearInstID = false;

            if (RunIDInstance_Force == string.Empty)
            {
                // With no old ID, or no process run yet, RunIDInstance_Old takes the fresh ID for
                // the time being, so the release at 749 uses it. clearInstID marks it for
                // restoring at 754.
                if (string.IsNullOrEmpty(RunIDInstance_Old))
                {
                    RunIDInstance_Old = instanceID;
                    clearInstID = true;
                }
                else if (DSProcessRunID == 0)
                {
                    RunIDInstance_Old = instanceID;
                    clearInstID = true;
                }

                // The control-table scripts run once per ControlTableCreate request. zPelvoTor is
                // replaced with dbo, so they create dbo.zLog_ETL and dbo.zLog_TableStats plus the
                // tables of Statement_EntityAttribute. Clearing the flag stops later calls from
                // running them again.
                if (MainConnector.MetaDataSystem.ControlTableCreate)
                {
                    RunIDInstance_Old = instanceID;
                    MainConnector.MetaDataSystem.ExecuteNonQuery((@"
                        " + DSDataWarehouse.Statement_TableStats + @"
                        " + DSDataWarehouse.Statement_Log_ETL + @"
                        " + DSDataWarehouse.Statement_EntityAttribute).Replace("zPelvoTor", "dbo"),DSConstantArea.DefaultCommandTimeout,false,true,null,false); 
                    MainConnector.MetaDataSystem.ControlTableCreate = false;
                }

                if (DSTimers.LoadCntrlPingTableClock.Enabled)
                { Default.ReleaseAccess_Allowed(0, RunIDInstance_Old); }

                // A second ID is drawn after the scripts, and it is the one released and returned.
                // The first only served as the temporary old ID.
                instanceID = GetInstance();
                Default.ReleaseAccess_Allowed(0, instanceID);

                // Puts back the ID held on entry or, if there was none, the returned ID.
                if (clearInstID)
                {
                    if (!string.IsNullOrEmpty(oldInstID))
                    { RunIDInstance_Old = oldInstID; }
                    else
                    { RunIDInstance_Old = instanceID; }
                }
            }
            else
            {
                // Forced branch: the forced ID is sent to the database as a parameter and echoed
                // back, then fitted to 50 characters.
                SqlParameter[] parametersNew = new SqlParameter[]
                { new SqlParameter("@ForceRunID", SqlDbType.VarChar) { Value = RunIDInstance_Force }, };
                // PadLeft(50) followed by Substring(0, 50) always yields 50 characters. For
                // example, "12" becomes 48 spaces plus "12", and a longer value keeps only its
                // first 50.
                instanceID = MainConnector.MetaDataSystem.ExecuteScalar_String(@" Select @ForceRunID AS current_identity_value;",false,parametersNew).ToString().PadLeft(50, ' ').Substring(0, 50);
            }
            return instanceID;
        }

        /// <summary>
        /// Builds a new instance ID from the UniqueRunIDInstance sequence. When the sequence
        /// returns "0", it uses instead the identity of a row inserted into and at once deleted
        /// from the zLog_ETL table in one transaction. The last four characters of a 19-character
        /// time stamp, the end of its seven fractional-second digits, are appended. For example,
        /// sequence 1234 at fraction 5678901 gives "12348901", padded left to 50 characters. Any
        /// error is swallowed and the value held so far is returned, which is empty if the first
        /// query failed.
        /// </summary>
        private static string GetInstance()
        {
            string instID = "";

            try
            {
                instID = MainConnector.MetaDataSystem.ExecuteScalar_String(@"SELECT NEXT VALUE FOR UniqueRunIDInstance AS Instance;",true,null).ToString();
                if (instID == "0")
                {
                    instID = (MainConnector.MetaDataSystem.ExecuteScalar_String((@" 
                            Declare @MarkKey int = 0;
							BEGIN TRANSACTION;
								INSERT INTO " + Default.vMetaDataSystem_zLog_ETLName + @" DEFAULT VALUES;
								SET @MarkKey = SCOPE_IDENTITY();
								DELETE FROM  " + Default.vMetaDataSystem_zLog_ETLName + @" WITH (ROWLOCK) 
									WHERE [zLog_ETL_Key] = @MarkKey;
							COMMIT TRANSACTION;
                            Select @MarkKey AS current_identity_value;").Replace("zPelvoTor", "dbo"), false, null).ToString() + System.DateTime.Now.ToString("yyMMddHHmmssfffffff").Substring(15)).PadLeft(50, ' ').Substring(0, 50);
                }
                else
                {
                    instID = (instID + System.DateTime.Now.ToString("yyMMddHHmmssfffffff").Substring(15)).PadLeft(50, ' ').Substring(0, 50);
                }
            }
            catch { }

            return instID;
        }

        public static void ResetInstance()
        {
            DSProcessRunID_Force = 0;
        }

        public static long CreateInstance()
        {
            long res = 0;
            // With a forced instance but no forced number, the latest ProcessRunID logged for that
            // instance is read. Trim on both sides lets the space-padded 50-character IDs match. A
            // failed lookup or parse resets the forced number to 0.
            if (DSProcessRunID_Force == 0 && !string.IsNullOrEmpty(RunIDInstance_Force))
            {
                try
                {
                    SqlParameter[] parametersNew = new SqlParameter[]
                    { new SqlParameter("@ForceRunID", SqlDbType.VarChar) { Value = RunIDInstance_Force }, };
                    string temp = MainConnector.MetaDataSystem.ExecuteScalar_String(@"
								SELECT TOP 1 [ProcessRunID] FROM [zLog_ETL] WITH (NOLOCK) 
										where Trim(RefreshRunID) = Trim(@ForceRunID)
									order by ProcessRunID Desc;",true,parametersNew);
                    DSProcessRunID_Force = long.Parse(string.IsNullOrEmpty(temp) ? "0": temp);
                }
                catch { ResetInstance(); }
            }

            if (DSProcessRunID_Force == 0)
            {
                // res is still 0 here, so DSProcessRunID stays 0. Clearing ControlTableCreate
                // stops NewInstance and this method from both running the scripts.
                if (MainConnector.MetaDataSystem.ControlTableCreate && DSProcessRunID == 0)
                {
                    DSProcessRunID = res;
                    MainConnector.MetaDataSystem.ExecuteNonQuery((@"
                        " + DSDataWarehouse.Statement_TableStats + @"
                        " + DSDataWarehouse.Statement_Log_ETL + @"
                        " + DSDataWarehouse.Statement_EntityAttribute).Replace("zPelvoTor", "dbo"), DSConstantArea.DefaultCommandTimeout, false, true, null, false);
                    MainConnector.MetaDataSystem.ControlTableCreate = false;
                }

                if (DSTimers.LoadCntrlPingTableClock.Enabled)
                { Default.ReleaseAccess_Allowed(0, RunIDInstance_Old); }

                // A new number comes from the UniqueProcessRunID sequence. A result of 0 falls
                // back to the identity of a row inserted into and deleted from zProcessRunID in
                // one transaction.
                res = long.Parse(MainConnector.MetaDataSystem.ExecuteScalar_Obj(@"SELECT NEXT VALUE FOR UniqueProcessRunID AS Instance;",0,null).ToString());
                if (res == 0)
                {
                    res = long.Parse(MainConnector.MetaDataSystem.ExecuteScalar_Obj(@" 
                            Declare @MarkKey int = 0;
							BEGIN TRANSACTION;
								INSERT INTO [zProcessRunID] DEFAULT VALUES;
								SET @MarkKey = SCOPE_IDENTITY(); 
                                DELETE FROM [zProcessRunID] WITH (ROWLOCK) 
										WHERE [ProcessRunID] = @MarkKey;
                            COMMIT TRANSACTION;
                            Select @MarkKey AS current_identity_value;",0,null).ToString());
                }

                Default.ReleaseAccess_Allowed(0, RunIDInstance_Old);
            }
            else
            {
                // A forced number is returned as it is; StartInstance then copies it into
                // DSProcessRunID.
                res = DSProcessRunID_Force;
            }

            return res;
        }
    }
}
