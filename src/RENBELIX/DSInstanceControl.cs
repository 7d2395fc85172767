/*
 * Manages two run identifiers held in static fields: a space-padded text run instance and a
 * numeric process run ID. Both are drawn from database sequences, with identity-table fallbacks.
 * StartInstance drives the normal flow: it calls NewInstance for the text identifier, then
 * CreateInstance for the number, and stores that number in both DSProcessRunID and
 * DSProcessRunID_Force. When only a process run ID is forced, NewInstance recovers its
 * RefreshRunID from the protocol and ETL log tables; when only a text identifier is forced,
 * CreateInstance does the reverse lookup. Both paths first run the DSDataWarehouse creation batch
 * if MetaDataSystem.ControlTableCreate is set.
 */
using System;
using System.Data;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.Data.SqlClient;
using MetaDataSystem = EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem;

namespace EvveRo.RENBELIX
{
    public static class DSInstanceControl
    {


        public static bool MissingStatementColumn = true;

        public enum SelectControl
        {
            None = -1,
            NewEntity = 1,
            Edit = 2,
            Delete = 3,
            Duplicate = 4
        }
        public static SelectControl MainSelectControl = SelectControl.None;

        /// <summary>
        /// Starts as a 19-digit local timestamp string taken when the class is initialized, so the
        /// first StartInstance call already sees a non-empty previous identifier.
        /// </summary>
        public static string RunIDInstance_Old { get; set; } = String.Format("{0}", DateTime.Now.ToString("yyMMddHHmmssfffffff"));

        /// <summary>
        /// When non-empty, NewInstance returns this value padded instead of drawing a new one, and
        /// CreateInstance looks up the process run that carries it.
        /// </summary>
        public static string RunIDInstance_Force { get; set; } = String.Empty;

        public static long RunIDInstance_ForceT { get; set; } = 0;   

        public static long DSProcessRunID { get; set; } = 0; 

        /// <summary>
        /// A positive value marks a process run to continue: CreateInstance returns it unchanged
        /// unless a reset is chosen, and NewInstance uses it to look up that run's RefreshRunID.
        /// </summary>
        public static long DSProcessRunID_Force { get; set; } = 0; 

        public static string WatchDog_Active = String.Empty;  
        public static string WatchDog_Notify { get; set; } = String.Empty;  
        public static string WatchDog_MkBlock = String.Empty;  
        public static bool WatchDog_Enabled { get; set; } = false;

        /// <summary>
        /// The flag passed as CreateInstance's ResetInstance argument is true only when the
        /// previous identifier was real (not empty or "0"), differs from the one NewInstance
        /// returned, and a process run ID was forced. The resulting number overwrites both process
        /// run fields. Returns true when the text identifier changed.
        /// </summary>
        public static bool StartInstance()
        {
            string _RunIDInstance = RunIDInstance_Old;
            RunIDInstance_Old = NewInstance();
            bool _MightContinue = false;
            if (!String.IsNullOrEmpty(_RunIDInstance) && _RunIDInstance.Trim() != "0" && _RunIDInstance != RunIDInstance_Old && DSProcessRunID_Force > 0)
            {
                _MightContinue = true;
            }
            long _ProcessRunId = CreateInstance(_MightContinue);
            DSProcessRunID = _ProcessRunId;
            DSProcessRunID_Force = _ProcessRunId;
            return _RunIDInstance != RunIDInstance_Old;
        }

       
        /// <summary>
        /// Returns the forced identifier padded if one is set, or a freshly drawn one on reset,
        /// when no previous identifier exists, or while DSProcessRunID is still 0. Otherwise it
        /// returns whatever the protocol-table lookup produced, which is empty when no lookup ran.
        /// </summary>
        public static string NewInstance(bool ResetInstance = false)
        {
            string _NowRunIDInstance = "";

            bool _NowInstance = false; 

            if (ResetInstance)
            {
                RunIDInstance_Force = "";
            }
            else
            {
                if ((String.IsNullOrEmpty(RunIDInstance_Force) || RunIDInstance_Force.Trim() == "0") && DSProcessRunID_Force > 0 && (String.IsNullOrEmpty(RunIDInstance_Force) || RunIDInstance_Force.Trim() == "0"))
                {
                    // Each protocol table gives at most one RefreshRunID for the forced run. The
                    // added empty row ensures the query returns a row, and because an empty string
                    // sorts lowest, any real identifier wins the descending TOP 1.
                    _NowRunIDInstance = MetaDataSystem.ExecuteScalar_String(
                        String.Format(@"
                            WITH Runs AS (
                                SELECT TOP 1 [RefreshRunID] 
								    FROM [DealingProtocol] WITH (NOLOCK) 
							    Where [ProcessRunID] = {0} 
                                Union 

                                SELECT TOP 1 [RefreshRunID]
                                        FROM[AgentProtocol] WITH(NOLOCK)
                                    Where [ProcessRunID] = {1} 
                                Union 

                                SELECT TOP 1 [RefreshRunID]
                                                FROM[zLog_ETL] WITH(NOLOCK)
                                            Where [ProcessRunID] = {2}
                                Union 
                                SELECT '' as RefreshRunID
                            )
                            SELECT TOP 1 [RefreshRunID]
                                FROM Runs
                                ORDER BY [RefreshRunID] DESC;
                            ", DSProcessRunID_Force, DSProcessRunID_Force, DSProcessRunID_Force)
                        );

                    if (!String.IsNullOrEmpty(_NowRunIDInstance) && RunIDInstance_Old != _NowRunIDInstance)
                    {
                        // Setting RunIDInstance_Force sends control to the forced branch below,
                        // which returns this identifier padded to 50 characters.
                        RunIDInstance_Force = RunIDInstance_Old = _NowRunIDInstance;
                    }
                }
            }

            string _NowRunIDInstance_Old = RunIDInstance_Old;
            
            
            if ( RunIDInstance_Force == string.Empty)
            {
                if ( ResetInstance || String.IsNullOrEmpty(RunIDInstance_Old))
                {
                    _NowRunIDInstance = _NowRunIDInstance_Old = GetInstance();
                    _NowInstance = true;
                }
                else
                    if (DSProcessRunID == 0)
                {
                    _NowRunIDInstance = _NowRunIDInstance_Old = GetInstance();
                    _NowInstance = true;
                }
                
                // Runs the creation batch with dbo as schema and the default entity ID in the
                // entity placeholder. Clearing the flag afterwards keeps this call and
                // CreateInstance from running it again until the flag is set anew.
                if (MetaDataSystem.ControlTableCreate)
                {
                    if (String.IsNullOrEmpty(RunIDInstance_Old))
                    {
                        RunIDInstance_Old = _NowRunIDInstance;
                    }
                    MetaDataSystem.ExecuteNonQuery((@"
                            " + 
                            DSDataWarehouse.Statement_TableStats + @"
                            " + 
                            DSDataWarehouse.Statement_Log_ETL + @"
                            " + DSDataWarehouse.Statement_EntityAttribute)
                            .Replace("zPelvoTor", "dbo")
                            .Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim())
                            , MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, null, false);
                    MetaDataSystem.ControlTableCreate = false;
                }

                // A newly drawn number is returned. When the draw gave nothing, another is
                // drawn unless the previous identifier is empty too.
                if (_NowInstance)
                {
                    if (!String.IsNullOrEmpty(_NowRunIDInstance_Old))
                    {
                        _NowRunIDInstance = _NowRunIDInstance_Old;
                    }
                    else
                    if (RunIDInstance_Old != _NowRunIDInstance)
                    {
                        _NowRunIDInstance = GetInstance();
                    }
                }
            }
            else
            {
                SqlParameter[] _ForceParms = {
                    new SqlParameter{ ParameterName = "@ForceRunID", SqlDbType = SqlDbType.VarChar, Value = RunIDInstance_Force }
                };
                // The forced identifier is echoed through a parameterized SELECT, then left-padded
                // with spaces and cut to 50 characters, so "12345" comes back as 45 spaces
                // followed by "12345".
                _NowRunIDInstance = MetaDataSystem.ExecuteScalar_String(@" Select @ForceRunID AS current_identity_value;", paramCollection: _ForceParms).ToString().PadLeft(50, ' ').Substring(0, 50);
            }

            // Only fills an empty previous identifier; StartInstance overwrites it with the return
            // value anyway.
            if (String.IsNullOrEmpty(RunIDInstance_Old))
            {
                RunIDInstance_Old = _NowRunIDInstance;
            }

            return _NowRunIDInstance;
        }

        /// <summary>
        /// Draws the next UniqueRunIDInstance value and appends Substring(15) of a 19-character
        /// yyMMddHHmmssfffffff timestamp, which is its last four fractional-second digits, then
        /// pads to 50. For example, 812 with a fraction ending 0457 gives "8120457" after 43
        /// spaces. Exceptions are swallowed and the value held at that moment is returned; it is
        /// empty if the first query failed.
        /// </summary>
        private static string GetInstance()
        {
            string _NowRunIDInstance = "";
            
            try
            {
                _NowRunIDInstance = MetaDataSystem.ExecuteScalar_String(@"SELECT NEXT VALUE FOR UniqueRunIDInstance AS Instance;").ToString();

                // A "0" result falls back to the identity of the log table named by
                // Default.vMetaDataSystem_zLog_ETLName. A default row is inserted and deleted in
                // one transaction, so only its identity value remains.
                if (_NowRunIDInstance == "0")
                {
                    _NowRunIDInstance = (MetaDataSystem.ExecuteScalar_String(
                            (@" 
                            Declare @MarkKey int = 0;
							BEGIN TRANSACTION;
								INSERT INTO " + (Default.vMetaDataSystem_zLog_ETLName) + @" DEFAULT VALUES;
								SET @MarkKey = SCOPE_IDENTITY();
								DELETE FROM  " + (Default.vMetaDataSystem_zLog_ETLName) + @" WITH (ROWLOCK) 
									WHERE [zLog_ETL_Key] = @MarkKey;
							COMMIT TRANSACTION;
                            Select @MarkKey AS current_identity_value;")
                            .Replace("zPelvoTor", "dbo")
                        ).ToString() + DateTime.Now.ToString("yyMMddHHmmssfffffff").Substring(15)).PadLeft(50, ' ').Substring(0, 50);
                }
                else
                {
                    _NowRunIDInstance = (_NowRunIDInstance + DateTime.Now.ToString("yyMMddHHmmssfffffff").Substring(15)).PadLeft(50, ' ').Substring(0, 50);
                }
            }
            catch
            {
            }


            return _NowRunIDInstance;
        }
        
        /// <summary>
        /// Returns DSProcessRunID_Force when the run can continue, otherwise a new number from the
        /// UniqueProcessRunID sequence. The caller stores the result; StartInstance writes it to
        /// both process run fields.
        /// </summary>
        public static long CreateInstance(bool ResetInstance = false)
        {
            long _MkInstance = 0;

            // With neither a forced number nor a forced text identifier there is nothing to
            // continue, so a new number is drawn.
            if (DSProcessRunID_Force == 0 && String.IsNullOrEmpty(RunIDInstance_Force))
            {
                ResetInstance = true;
            }


            if (!ResetInstance && !String.IsNullOrEmpty(RunIDInstance_Force))
            {
                if (DSProcessRunID_Force == 0)
                {
                    try
                    {
                        SqlParameter[] _Parms = {
                            new SqlParameter{ ParameterName = "@ForceRunID", SqlDbType = SqlDbType.VarChar, Value = RunIDInstance_Force.Trim() }
                        };
                        // Maps the forced text identifier back to its process run by comparing
                        // trimmed RefreshRunID values, so the 50-character padding is ignored. The
                        // -1 row makes the result -1 when no table matches.
                        string _Ss = MetaDataSystem.ExecuteScalar_String(@"
						WITH Runs AS (
                            SELECT ProcessRunID
                                FROM DealingProtocol WITH (NOLOCK)
                                    WHERE LTRIM(RTRIM(RefreshRunID)) = @ForceRunID
                            UNION ALL
                            SELECT ProcessRunID
                                    FROM [AgentProtocol] WITH (NOLOCK)
                                        WHERE LTRIM(RTRIM(RefreshRunID)) = @ForceRunID
                            UNION ALL
                            SELECT ProcessRunID
                                    FROM [zLog_ETL] WITH (NOLOCK)
                                        WHERE LTRIM(RTRIM(RefreshRunID)) = @ForceRunID
                            Union ALL 
                            SELECT -1 as ProcessRunID
                        )
                        SELECT TOP 1 ProcessRunID
                        FROM Runs
                        ORDER BY ProcessRunID DESC; ", paramCollection: _Parms);
                        // An empty result parses as 0 and any failure also leaves 0; both, like
                        // -1, trigger the reset below.
                        DSProcessRunID_Force = long.Parse(String.IsNullOrEmpty(_Ss) ? "0" : _Ss);
                    }
                    catch { DSProcessRunID_Force = 0; }

                    if (DSProcessRunID_Force <= 0)
                    {
                        ResetInstance = true;
                    }
                }
            }

            if (ResetInstance)
            {
                // Runs the creation batch with DSDataWarehouse.DefaultSchemaName_Out as schema,
                // falling back to dbo; unlike in NewInstance, the entity placeholder is left as
                // is.
                if (MetaDataSystem.ControlTableCreate && DSProcessRunID == 0)
                {
                    DSProcessRunID = _MkInstance;

                    string _DbSchemaName = String.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "dbo" : DSDataWarehouse.DefaultSchemaName_Out;

                    MetaDataSystem.ExecuteNonQuery((@"
                        " +
                           DSDataWarehouse.Statement_TableStats + @"
                        " +
                           DSDataWarehouse.Statement_Log_ETL + @"
                        " + DSDataWarehouse.Statement_EntityAttribute)
                           .Replace("zPelvoTor", _DbSchemaName)
                        , MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, null, false);
                    MetaDataSystem.ControlTableCreate = false;
                }

                // ReleaseAccess_Allowed is called here only while the ping timer is enabled, and
                // again unconditionally after the number is drawn.
                if (DSTimers.LoadCntrlPingTableClock.Enabled)
                {
                    RefreshControl.ReleaseAccess_Allowed();
                }

                try
                {
                    _MkInstance = (long.Parse(MetaDataSystem.ExecuteScalar_Obj(@"SELECT NEXT VALUE FOR UniqueProcessRunID AS Instance;").ToString()));
                }
                catch
                {
                }

                // A failed or zero sequence draw falls back to the identity of zProcessRunID by
                // inserting and deleting a row. This fallback is outside any try, so its errors
                // reach the caller.
                if (_MkInstance == 0)
                {
                    _MkInstance = long.Parse(MetaDataSystem.ExecuteScalar_Obj(
                       @" 
                            Declare @MarkKey int = 0;
							BEGIN TRANSACTION;
								INSERT INTO [zProcessRunID] DEFAULT VALUES;
								SET @MarkKey = SCOPE_IDENTITY(); 
                                DELETE FROM [zProcessRunID] WITH (ROWLOCK) 
										WHERE [ProcessRunID] = @MarkKey;
                            COMMIT TRANSACTION;
                            Select @MarkKey AS current_identity_value;"
                    ).ToString());
                }

                RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ReleaseAccess_Allowed();

            }
            else
            {
                // Continuation: the forced or looked-up process run ID is returned unchanged.
                _MkInstance = DSProcessRunID_Force;
            }

            return _MkInstance;
        }

        public static int CyclicTimerInterval { get; set; } = 3000;

        public static bool Active_Refresh = false;
        public static bool ActiveMonitor = true;
        public static int Object_TimerInterval = 5000;
        public static int Object_TimeMXIntervl = 45000;
        // carried over from DSDataWarehouse.cs
        public static string CTL_UI_WDogActive = string.Empty;

        public static string CTL_UI_WDogNotify = string.Empty;

        public static string CTL_UI_WDogMkBlock = string.Empty;

        public static bool CTL_UI_WDogEnabled { get; set; } = false;

        public static bool CTL_UI_Refresh_On = false;

        public static int CTL_UI_TimerInterval = 2000;

        public static int CTL_UI_TimeMXIntervl = 45000;

        /// <summary>
        /// Clears only the forced process run number. If RunIDInstance_Force is also empty, the
        /// next CreateInstance draws a new number, and NewInstance always skips the protocol-table
        /// lookup.
        /// </summary>
        public static void ResetInstance()
        {
            DSProcessRunID_Force = 0;
        }
    }
}
