/*
 * Collects facts about the host machine and its SQL Server data warehouse, compares them with the
 * snapshot saved in the metadata database, logs what changed and saves the new snapshot. GetDevice
 * drives the sequence: LoadInfo resets the static fields and fills them from the AgentDevice and
 * DataWarehouse_Info rows. When the snapshot is stale or a reload is forced, GetDevice measures
 * the application's drive, GetInfoEnvironment builds a text report of OS, processors,
 * connectivity, TCP ports and drives, and GetDWInfo may replace the database fields with live
 * values. Every step writes to the shared static fields, and differences collect as '||'-separated
 * entries in LogInformation. SaveInfo then writes the fields back, so LoadInfo must run before
 * GetDWInfo and SaveInfo for the comparisons and the writes to mean anything.
 */
namespace EvveRo.RENBELIX
{
    using ds.tools.lib;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    /// <summary>
    /// Holds one static snapshot of host and database facts in the fields at the bottom of the
    /// class; every method reads or writes those same fields, so calls from different places see
    /// and change one shared copy.
    /// </summary>
    internal class DSInfo
    {
        /// <summary>
        /// Win32 call used by IsServer and OSGetProductInfo to get the product-type code for a
        /// given OS and service-pack version; both callers pass service pack 0.0, ignore the
        /// returned bool and use only the out value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetProductInfo")]
        private static extern bool GetProductInfo(
            int osMajorVersion,
            int osMinorVersion,
            int spMajorVersion,
            int spMinorVersion,
            out uint productType);
        /// <summary>
        /// Loads the last saved snapshot from the metadata database into the static fields. It
        /// first resets every field, then runs two independent reads, each on its own connection:
        /// the AgentDevice row for EnvrmDeviceKey and the DataWarehouse_Info row for
        /// DSDataWarehouse.Key. Any field whose row is missing or unreadable keeps its reset value.
        /// </summary>
        public static void LoadInfo()
        {
            // The reset comes first so values from an earlier call never survive a failed or empty
            // read; GetDWInfo later compares live values against whatever is left here.
            Collation = "";
            RecoveryModel = "";
            CompatibilityLevel = 0;
            UserAccess = "";
            ReadOnly = false;
            AutoShrink = false;
            AutoClose = false;
            Encrypted = false;
            DBCreate_date = DateTime.Now;
            DBSizeMB = 0;
            DBUsedMB = 0;
            DBFreeMB = 0;
            LogSizeMB = 0;
            HDSizeMB = 0;
            HDUsedMB = 0;
            HDFreeMB = 0;
            CurrentPath = string.Empty;
            DriveLetter = string.Empty;
            // Set to yesterday rather than now, so that when no AgentDevice row is read GetDevice
            // sees a date other than today and forces a full refresh.
            UpdatedAt = DateTime.Now.AddDays(-1);
            // Get Device Info
            try
            {
                using (SqlConnection oConn_Meta = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        oConn_Meta.Open();
                    }
                    catch (Exception ex)
                    {
                        // When ConnectionFailure is set, the failure is not logged and the method
                        // goes on; the ExecuteReader below then throws on the closed connection
                        // and the empty catch swallows it, so this read is simply skipped. Only
                        // when the flag is clear does it log and return, which also skips the
                        // second read.
                        if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            Default.DSUtilLog("[DS ERROR: 0400E LoadInfo#1]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                            return;
                        }
                    }
                    // A CommandTimeout of 0 lets the query run with no time limit.
                    SqlCommand cmd = new SqlCommand("", oConn_Meta) { CommandTimeout = 0 };
                    try
                    {
                        // The SQLDATEFORMAT text is placed in front of the SELECT in the same
                        // batch, and the device key is spliced into the text as a number.
                        cmd.CommandText = string.Format(@"
                            {0}
                            SELECT 
                              HDSizeMB, HDUsedMB,HDFreeMB,
                                CurrentPath, DriveLetter, EnvironmentInfo, UpdatedAt
                          FROM [AgentDevice] where [AgentDevice_Key] = {1}", DSConstantArea.SQLDATEFORMAT, DSConstantArea.EnvrmDeviceKey);
                        SqlDataReader dr = cmd.ExecuteReader();

                        // Only the first row is used: break leaves the loop after one pass, and
                        // with no row every field keeps its reset value.
                        while (dr.Read())
                        {
                            // Each value goes through ToString and back, so a NULL column becomes
                            // an empty string and Convert.ToDecimal throws; the empty catch then
                            // ends the mapping, and this field and all later fields of the row
                            // keep their reset values.
                            HDSizeMB = Convert.ToDecimal(dr["HDSizeMB"].ToString());
                            HDUsedMB = Convert.ToDecimal(dr["HDUsedMB"].ToString());
                            HDFreeMB = Convert.ToDecimal(dr["HDFreeMB"].ToString());
                            DriveLetter = dr["DriveLetter"].ToString().Trim();
                            CurrentPath = dr["CurrentPath"].ToString().Trim();
                            EnvironmentInfo = dr["EnvironmentInfo"].ToString().Trim();
                            // This stored timestamp drives GetDevice's once-a-day check: a value
                            // from today lets GetDevice skip the refresh, provided the size checks
                            // also pass.
                            UpdatedAt = Convert.ToDateTime(dr["UpdatedAt"].ToString());
                            break;
                        }
                        dr.Close();
                    }
                    catch { }
                }
            }
            catch { }

            // Second, separate read on its own connection, so it still runs after the first block
            // failed silently; it is skipped only when the first block logged and returned.
            try
            {
                using (SqlConnection oConn_Meta = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    try
                    {
                        oConn_Meta.Open();
                    }
                    catch (Exception ex)
                    {
                        if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                        {
                            Default.DSUtilLog("[DS ERROR: 0400E LoadInfo#2]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                            return;
                        }
                    }
                    SqlCommand cmd = new SqlCommand("", oConn_Meta) { CommandTimeout = 0 };
                    try
                    {
                        // Reads the saved database facts for this data warehouse; the key is
                        // concatenated into the query text as a number.
                        cmd.CommandText = @"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            SELECT [Collation]
                                  ,[RecoveryModel]
                                  ,[CompatibilityLevel]
                                  ,[UserAccess]
                                  ,[ReadOnly]
                                  ,[AutoShrink]
                                  ,[AutoClose]
                                  ,[Encrypted]
                                  ,[DBCreate_date]
                                  ,[DBSizeMB]
                                  ,[DBUsedMB]
                                  ,[DBFreeMB]
                                  ,[LogSizeMB]
                                  ,[UpdatedAt]
                                  ,[CreatedAt]
                              FROM [DataWarehouse_Info] where [DataWarehouse_Key] = " + DSDataWarehouse.Key;
                        SqlDataReader dr = cmd.ExecuteReader();

                        // As above, only the first matching row is mapped before break.
                        while (dr.Read())
                        {
                            Collation = dr["Collation"].ToString().Trim();
                            RecoveryModel = dr["RecoveryModel"].ToString().Trim();
                            CompatibilityLevel = 0;
                            UserAccess = dr["UserAccess"].ToString().Trim();
                            // A NULL flag counts as false; the DBNull test runs before
                            // Convert.ToBoolean, which would throw on DBNull.
                            ReadOnly = !(dr["ReadOnly"] is DBNull) && Convert.ToBoolean(dr["ReadOnly"]);
                            AutoShrink = !(dr["AutoShrink"] is DBNull) && Convert.ToBoolean(dr["AutoShrink"]);
                            AutoClose = !(dr["AutoClose"] is DBNull) && Convert.ToBoolean(dr["AutoClose"]);
                            Encrypted = !(dr["Encrypted"] is DBNull) && Convert.ToBoolean(dr["Encrypted"]);
                            // Unlike the flags, the date and the sizes have no NULL guard: the
                            // empty string from a NULL column makes the conversion throw, leaving
                            // this field and the remaining ones at their reset values.
                            DBCreate_date = Convert.ToDateTime(dr["DBCreate_date"].ToString());
                            DBSizeMB = Convert.ToDecimal(dr["DBSizeMB"].ToString());
                            DBUsedMB = Convert.ToDecimal(dr["DBUsedMB"].ToString());
                            DBFreeMB = Convert.ToDecimal(dr["DBFreeMB"].ToString());
                            LogSizeMB = Convert.ToDecimal(dr["LogSizeMB"].ToString());
                            break;
                        }
                        dr.Close();
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape the inner blocks arrive here, such as one raised
                // while building the connection; they are logged and the method returns.
                Default.DSUtilLog("[DS ERROR: ERL 7," + DSToolkitBase.LineNumber(212).ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return;
            }

        }

        /// <summary>
        /// Reads live facts from the data warehouse server and merges them into the static fields.
        /// It records the server edition and version line, then compares the database's properties
        /// in sys.databases with the values LoadInfo put in the fields, appending a '||Label (old
        /// to new)' entry to LogInformation for each difference before overwriting the field. Two
        /// further queries refresh the data-file and log-file sizes. Each step opens its own
        /// connection, and a failed open is logged and ends the method, skipping the steps after
        /// it.
        /// </summary>
        public static void GetDWInfo()
        {
            string s = string.Empty;
            try
            {
                // Builds one text line from SERVERPROPERTY, shaped like 'SQL SERVER - <edition>
                // (<version>) <level>', and adds it to LogInformation. If this call or its
                // ToString throws, the outer catch logs and returns, and no property or size below
                // is read.
                s = DatabaseObjects.MainConnector.DataWarehouse.ExecuteScalar_Obj(@"SELECT 'SQL SERVER - ' + CAST(SERVERPROPERTY('Edition') AS varchar(150)) + ' (' + CAST(SERVERPROPERTY('ProductVersion')AS varchar(50)) + ') ' + CAST(SERVERPROPERTY('ProductLevel')AS varchar(50)) AS Info;", DSConstantArea.DefaultCommandTimeout).ToString();
                if (!string.IsNullOrEmpty(s))
                {
                    LogInformation += "|| " + s;
                }

                // This connection goes to the data warehouse itself, not the metadata database; an
                // open failure here is always logged, with no ConnectionFailure check as in
                // LoadInfo.
                using (SqlConnection oConn_Meta = new SqlConnection(DatabaseObjects.MainConnector.DataWarehouse.ConnectionStrings))
                {
                    try
                    {
                        oConn_Meta.Open();
                    }
                    catch (Exception ex)
                    {
                        Default.DSUtilLog("[DS ERROR: 0400E LoadInfo#3]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        return;
                    }
                    // Defaults that stand in for the live values when sys.databases returns no
                    // row; the comparisons below then treat them as current.
                    string NewCollation = "";
                    string NewRecoveryModel = "";
                    int NewCompatibilityLevel = 0;
                    string NewUserAccess = "";
                    bool NewReadOnly = false;
                    bool NewAutoShrink = false;
                    bool NewAutoClose = false;
                    bool NewEncrypted = false;
                    DateTime NewDBCreate_date = DateTime.Now;

                    SqlCommand cmd = new SqlCommand("", oConn_Meta) { CommandTimeout = 0 };
                    try
                    {
                        cmd.CommandText = @"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            SELECT 
                                collation_name AS [collation],
                                recovery_model_desc AS [RecoveryModel],
                                compatibility_level AS [CompatibilityLevel],
                                user_access_desc AS [UserAccess],
                                is_read_only AS [ReadOnly],
                                is_auto_shrink_on AS [AutoShrink],
                                is_auto_close_on AS [AutoClose],
                                is_encrypted AS [Encrypted],
                                create_date AS [Create_date]
                            FROM 
                                sys.databases
	                            where name = @DBName";
                        // The database name goes in as a parameter. A null DBName becomes an empty
                        // string, which matches no database, so the defaults above are compared
                        // and stored.
                        cmd.Parameters.AddWithValue("@DBName", (object)DSDataWarehouse.DBName ?? string.Empty);
                        SqlDataReader dr = cmd.ExecuteReader();

                        while (dr.Read())
                        {
                            // The alias is [collation] in lower case; SqlDataReader's name lookup
                            // falls back to a case-insensitive match, so 'Collation' still finds
                            // it. All mapping and comparing share one try, so a conversion error
                            // here skips every comparison below.
                            NewCollation = dr["Collation"].ToString().Trim();
                            NewRecoveryModel = dr["RecoveryModel"].ToString().Trim();
                            NewCompatibilityLevel = Convert.ToInt32(dr["CompatibilityLevel"].ToString());
                            NewUserAccess = dr["UserAccess"].ToString().Trim();
                            NewReadOnly = Convert.ToBoolean(dr["ReadOnly"]);
                            NewAutoShrink = Convert.ToBoolean(dr["AutoShrink"]);
                            NewAutoClose = Convert.ToBoolean(dr["AutoClose"]);
                            NewEncrypted = Convert.ToBoolean(dr["Encrypted"]);
                            NewDBCreate_date = Convert.ToDateTime(dr["Create_date"].ToString());

                            break;
                        }
                        dr.Close();


                        // Each comparison appends an old-to-new entry and adopts the live value.
                        // For example, stored 'Latin1_General_CI_AS' and live
                        // 'SQL_Latin1_General_CP1_CI_AS' add '||Collation (Latin1_General_CI_AS to
                        // SQL_Latin1_General_CP1_CI_AS)'. When LoadInfo found no row, the old side
                        // is empty and the entry reads '( to ...', which GetDevice trims when it
                        // logs.
                        if (Collation != NewCollation)
                        {
                            LogInformation += "||Collation (" + Collation + " to " + NewCollation + ")";
                            Collation = NewCollation;
                        }

                        if (RecoveryModel != NewRecoveryModel)
                        {
                            LogInformation += "||Recovery Model (" + RecoveryModel + " to " + NewRecoveryModel + ")";
                            RecoveryModel = NewRecoveryModel;
                        }

                        // The integer and boolean entries are built with string.Format, so they
                        // read like 'Compatibility Level (0 to 150)' or 'isReadOnly (False to
                        // True)'.
                        if (CompatibilityLevel != NewCompatibilityLevel)
                        {
                            LogInformation += string.Format("||Compatibility Level ({0} to {1})", CompatibilityLevel, NewCompatibilityLevel);
                            CompatibilityLevel = NewCompatibilityLevel;
                        }

                        if (UserAccess != NewUserAccess)
                        {
                            LogInformation += "||User Access (" + UserAccess + " to " + NewUserAccess + ")";
                            UserAccess = NewUserAccess;
                        }

                        if (ReadOnly != NewReadOnly)
                        {
                            LogInformation += string.Format("||isReadOnly ({0} to {1})", ReadOnly, NewReadOnly);
                            ReadOnly = NewReadOnly;
                        }

                        if (AutoShrink != NewAutoShrink)
                        {
                            LogInformation += string.Format("||isAutoShrink ({0} to {1})", AutoShrink, NewAutoShrink);
                            AutoShrink = NewAutoShrink;
                        }

                        if (AutoClose != NewAutoClose)
                        {
                            LogInformation += string.Format("||isAutoClose ({0} to {1})", AutoClose, NewAutoClose);
                            AutoClose = NewAutoClose;
                        }

                        if (Encrypted != NewEncrypted)
                        {
                            LogInformation += string.Format("||isEncrypted ({0} to {1})", Encrypted, NewEncrypted);
                            Encrypted = NewEncrypted;
                        }

                        // DateTime inequality compares ticks, so any difference at all between the
                        // stored and live creation dates is logged as a change.
                        if (DBCreate_date != NewDBCreate_date)
                        {
                            LogInformation += string.Format("||DB Create date ({0} to {1})", DBCreate_date, NewDBCreate_date);
                            DBCreate_date = NewDBCreate_date;
                        }

                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 7," + DSToolkitBase.LineNumber(345).ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return;
            }

            try
            {
                #region Get DB size Info
                // Data-file sizes use a fresh connection. This query and the log query below each
                // start with their own USE, because both sys.database_files and FILEPROPERTY read
                // the connection's current database.
                using (SqlConnection oConn_Meta = new SqlConnection(DatabaseObjects.MainConnector.DataWarehouse.ConnectionStrings))
                {
                    try
                    {
                        oConn_Meta.Open();
                    }
                    catch (Exception ex)
                    {
                        Default.DSUtilLog("[DS ERROR: 0400E LoadInfo#4]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        return;
                    }

                    try
                    {
                        SqlCommand cmd = new SqlCommand("", oConn_Meta) { CommandTimeout = 0 };
                        // DBName is wrapped by DSBracket and spliced after USE. Sizes are in 8 KB
                        // pages, so page count × 8 / 1024 gives MB: 1280 pages gives 1280 × 8 /
                        // 1024 = 10.00 MB. Type 0 selects the data (ROWS) files.
                        cmd.CommandText = @"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            Use " + DSToolkitBase.DSBracket(DSDataWarehouse.DBName) + @"
                                SELECT
                                    DB_NAME() AS DatabaseName,
                                    type_desc AS FileType,
                                    CAST(size * 8.0 / 1024 AS DECIMAL(18,2)) AS SizeMB,
                                    CAST(FILEPROPERTY(name, 'SpaceUsed') * 8.0 / 1024 AS DECIMAL(18,2)) AS UsedMB,
                                    CAST((size - FILEPROPERTY(name, 'SpaceUsed')) * 8.0 / 1024 AS DECIMAL(18,2)) AS FreeMB,
	                                physical_name
                                FROM sys.database_files where type = 0";
                        SqlDataReader dr = cmd.ExecuteReader();

                        // Only the first returned data file is kept: break stops after one row, so
                        // a database with several data files reports the figures of just one of
                        // them.
                        while (dr.Read())
                        {
                            DBSizeMB = Convert.ToDecimal(dr["SizeMB"].ToString());
                            DBUsedMB = Convert.ToDecimal(dr["UsedMB"].ToString());
                            DBFreeMB = Convert.ToDecimal(dr["FreeMB"].ToString());

                            break;
                        }
                        dr.Close();
                    }
                    catch { }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 7," + DSToolkitBase.LineNumber(399).ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return;
            }

            try
            {
                #region Get Log size Info
                using (SqlConnection oConn_Meta = new SqlConnection(DatabaseObjects.MainConnector.DataWarehouse.ConnectionStrings))
                {
                    try
                    {
                        oConn_Meta.Open();
                    }
                    catch (Exception ex)
                    {
                        Default.DSUtilLog("[DS ERROR: 0400E LoadInfo#5]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        return;
                    }

                    try
                    {
                        SqlCommand cmd = new SqlCommand("", oConn_Meta) { CommandTimeout = 0 };
                        // Same query as the data-file one but with type 1, the log file; only its
                        // total SizeMB is kept, in LogSizeMB.
                        cmd.CommandText = @"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            Use " + DSToolkitBase.DSBracket(DSDataWarehouse.DBName) + @"
                            SELECT
                                DB_NAME() AS DatabaseName,
                                type_desc AS FileType,
                                CAST(size * 8.0 / 1024 AS DECIMAL(18,2)) AS SizeMB,
                                CAST(FILEPROPERTY(name, 'SpaceUsed') * 8.0 / 1024 AS DECIMAL(18,2)) AS UsedMB,
                                CAST((size - FILEPROPERTY(name, 'SpaceUsed')) * 8.0 / 1024 AS DECIMAL(18,2)) AS FreeMB,
	                            physical_name
                            FROM sys.database_files where type = 1";
                        SqlDataReader dr = cmd.ExecuteReader();

                        while (dr.Read())
                        {
                            LogSizeMB = Convert.ToDecimal(dr["SizeMB"].ToString());
                            break;
                        }
                        dr.Close();
                    }
                    catch (Exception) { }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 7," + DSToolkitBase.LineNumber(451).ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return;
            }
        }


        /// <summary>
        /// Writes the current static fields back to the metadata database in two statements: the
        /// MERGE into DataWarehouse_Info and an UPDATE of the AgentDevice row. Nothing in this
        /// method catches exceptions, so a failure of either statement reaches the caller, and a
        /// failed MERGE means the UPDATE never runs.
        /// </summary>
        public static void SaveInfo()
        {
            // MERGE inserts or updates the single row for DataWarehouse_Key, with the values
            // spliced into the text and the database's creation date as a parameter. Sizes use
            // the invariant culture, because a comma decimal separator would turn "12,50" into two
            // columns. Flags go in as 1 or 0. When GetDWInfo did not run, the database fields
            // still hold what LoadInfo read and are written back as they came.
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"
                            MERGE INTO [DataWarehouse_Info] AS target
                            USING(SELECT
                                       {0} AS DataWarehouse_Key,
                                       {1} AS Entity_Key,
                                       '{2}' AS Collation,
                                       '{3}' AS RecoveryModel,
                                       {4} AS CompatibilityLevel,
                                       '{5}' AS UserAccess,
                                       {6} AS ReadOnly,
                                       {7}AS AutoShrink,
                                       {8} AS AutoClose,
                                       {9} AS Encrypted,
                                       @DBCreate_date AS DBCreate_date,
                                       {10} AS DBSizeMB,
                                       {11} AS DBUsedMB,
                                       {12} AS DBFreeMB,
                                       {13} AS LogSizeMB,
                                       GETDATE() AS UpdatedAt
                                  ) AS source
                               ON target.DataWarehouse_Key = source.DataWarehouse_Key
                                    WHEN MATCHED THEN
                                        UPDATE SET
                                            Collation = source.Collation,
                                            RecoveryModel = source.RecoveryModel,
                                            CompatibilityLevel = source.CompatibilityLevel,
                                            UserAccess = source.UserAccess,
                                            ReadOnly = source.ReadOnly,
                                            AutoShrink = source.AutoShrink,
                                            AutoClose = source.AutoClose,
                                            Encrypted = source.Encrypted,
                                            DBCreate_date = source.DBCreate_date,
                                            DBSizeMB = source.DBSizeMB,
                                            DBUsedMB = source.DBUsedMB,
                                            DBFreeMB = source.DBFreeMB,
                                            LogSizeMB = source.LogSizeMB,
                                            UpdatedAt = source.UpdatedAt
                                    WHEN NOT MATCHED THEN
                                        INSERT (
                                            DataWarehouse_Key,
                                            Entity_Key,
                                            Collation,
                                            RecoveryModel,
                                            CompatibilityLevel,
                                            UserAccess,
                                            ReadOnly,
                                            AutoShrink,
                                            AutoClose,
                                            Encrypted,
                                            DBCreate_date,
                                            DBSizeMB,
                                            DBUsedMB,
                                            DBFreeMB,
                                            LogSizeMB,
                                            UpdatedAt
                                        )
                                        VALUES (
                                            source.DataWarehouse_Key,
                                            source.Entity_Key,
                                            source.Collation,
                                            source.RecoveryModel,
                                            source.CompatibilityLevel,
                                            source.UserAccess,
                                            source.ReadOnly,
                                            source.AutoShrink,
                                            source.AutoClose,
                                            source.Encrypted,
                                            source.DBCreate_date,
                                            source.DBSizeMB,
                                            source.DBUsedMB,
                                            source.DBFreeMB,
                                            source.LogSizeMB,
                                            source.UpdatedAt
                                        );",
                                        DSDataWarehouse.Key,
                                        Default.vEntity_Key,
                                        Collation,
                                        RecoveryModel,
                                        CompatibilityLevel,
                                        UserAccess,
                                        (ReadOnly ? "1" : "0"),
                                        (AutoShrink ? "1" : "0"),
                                        (AutoClose ? "1" : "0"),
                                        (Encrypted ? "1" : "0"),
                                        DBSizeMB.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                        DBUsedMB.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                        DBFreeMB.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                        LogSizeMB.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                        ), paramCollection: new[] { new SqlParameter("@DBCreate_date", System.Data.SqlDbType.DateTime) { Value = DBCreate_date } });

            // Only updates an existing AgentDevice row; if no row has this key, the statement
            // changes nothing and no row is created. Path and drive text have single quotes
            // doubled so a path like C:\it's\ stays one SQL literal; the disk sizes use the
            // invariant culture for the same reason as the sizes above.
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"
                                UPDATE [AgentDevice]
                                        Set HDSizeMB = {0}, HDUsedMB = {1},HDFreeMB = {2},
                                            CurrentPath = '{3}', DriveLetter = '{4}', EnvironmentInfo = '{5}', UpdatedAt = GetDate()
                                        Where [AgentDevice_Key] = {6}",
                                        HDSizeMB.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                        HDUsedMB.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                        HDFreeMB.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                        CurrentPath.Replace("'", "''"),
                                        DriveLetter.Replace("'", "''"),
                                        DSToolkitBase.DSQuotMarks(EnvironmentInfo),
                                        DSConstantArea.EnvrmDeviceKey
                                        ));
        }


        /// <summary>
        /// Entry point that loads the stored snapshot and, when needed, refreshes and saves it.
        /// Without lReLoad it does anything only while a device key is set and DriveLetter is still
        /// empty; once a refresh stores a drive name, later calls return at once. With lReLoad it
        /// always reloads and refreshes.
        /// </summary>
        public static void GetDevice(bool lReLoad = false)
        {
            // The single | evaluates both operands; since neither has side effects, the result is
            // the same as with ||.
            if ((DSConstantArea.EnvrmDeviceKey > 0 && DriveLetter == string.Empty) | lReLoad)
            {
                LoadInfo();
                if (!lReLoad)
                {
                    #region Update
                    // Refresh when the stored snapshot is from another day, has no disk size, or
                    // has no used database size while Default.IsDeviceHere returns true for the
                    // device key and vEntity_LocalExecution. Because LoadInfo resets UpdatedAt to
                    // yesterday, a missing AgentDevice row always leads to a refresh.
                    if (UpdatedAt.Date != DateTime.Now.Date || HDSizeMB == 0 || (DBUsedMB == 0 && Default.IsDeviceHere(DSConstantArea.EnvrmDeviceKey, Default.vEntity_LocalExecution)))
                    {
                        lReLoad = true;
                    }
                    #endregion
                }

                // Reached when the reload was forced or the stored snapshot was judged stale
                // above.
                if (lReLoad)
                {
                    #region Get HD Info Information
                    // Measures the drive that holds the application's base directory, which need
                    // not be the system drive.
                    string sFile = AppDomain.CurrentDomain.BaseDirectory;
                    string pathRoot = Path.GetPathRoot(sFile);
                    DriveInfo drive = new DriveInfo(pathRoot);
                    // Byte counts are divided as long integers before becoming decimals, so the MB
                    // values are truncated: 500,107,862,016 bytes / 1,048,576 gives 476,940. Used
                    // space is total size minus the space available to the current user, so any
                    // space withheld from this user by a quota counts as used.
                    HDSizeMB = drive.TotalSize / 1048576L;
                    HDUsedMB = (drive.TotalSize - drive.AvailableFreeSpace) / 1048576L;
                    HDFreeMB = drive.AvailableFreeSpace / 1048576L;

                    // A changed path or drive letter is logged as an old-to-new entry;
                    // EnvironmentInfo is rebuilt right after this in every case.
                    if (CurrentPath != sFile)
                    {
                        LogInformation += "||Current Path (" + CurrentPath + " to " + sFile + ")";
                        CurrentPath = sFile;
                        EnvironmentInfo = "";
                    }

                    if (DriveLetter != drive.Name)
                    {
                        LogInformation += "||Drive Letter (" + DriveLetter + " to " + drive.Name + ")";
                        DriveLetter = drive.Name;
                        EnvironmentInfo = "";
                    }

                    // Builds the full environment report; GetInfoEnvironment also appends
                    // '||System Information : Updated' to LogInformation, so the change log below
                    // is written on every refresh.
                    EnvironmentInfo = GetInfoEnvironment();
                    Default.DSUtilLog(EnvironmentInfo, "_", Default.gAppCnstETLProdNam, 40, true);

                    // Live database facts are read only when IsDeviceHere returns true; otherwise
                    // the DataWarehouse_Info fields keep what LoadInfo read and SaveInfo writes
                    // them back unchanged.
                    if (Default.IsDeviceHere(DSConstantArea.EnvrmDeviceKey, Default.vEntity_LocalExecution))
                    {
                        GetDWInfo();
                    }

                    #region Log
                    if (!string.IsNullOrEmpty(LogInformation))
                    {
                        // '||' separators become line breaks through gAppCstLineSkip, and '( to'
                        // becomes '(' so an entry with an empty old value reads 'Current Path
                        // (C:\App\)' instead of 'Current Path ( to C:\App\)'. Nothing in this
                        // class clears LogInformation, so entries from earlier refreshes in the
                        // same process appear again here.
                        Default.DSUtilLog(string.Format("{0} - {1}, Environment changes we identified the following changes:{2}", DSUtil.MasterDevicePK, DSUtil.MasterDeviceName, LogInformation.Replace("||", DSConstantArea.gAppCstLineSkip).Replace("( to", "(").Replace("  to", "")), "_", Default.gAppCnstETLProdNam, 150, true);
                    }
                    #endregion

                    // Runs last, after every source has updated the fields; GetDevice has no try
                    // around it, so an exception from SaveInfo reaches GetDevice's caller.
                    SaveInfo();
                    #endregion
                }
            }
        }

        /// <summary>
        /// Builds a multi-section text report with '||' as the line separator and converts the
        /// separators to real line breaks at the end. Each section has its own try, so a failing
        /// section is dropped, or in the ping case reported as Failure, while the other sections
        /// still appear.
        /// </summary>
        public static string GetInfoEnvironment()
        {
            System.Text.StringBuilder sReturn = new System.Text.StringBuilder();
            sReturn.Clear();

            try
            {
                // System Info
                sReturn.Append("System Information:");
                // OS Version & Service Pack
                try
                {
                    Version version = Environment.OSVersion.Version;
                    // The edition name comes from OSGetProductInfo; the numbers and system
                    // directory follow, e.g. 'OS Version: Windows 10 Pro
                    // (10.0.19045),C:\Windows\system32'.
                    sReturn.Append(string.Format("||   OS Version: {0} ({1}.{2}.{3}),{4} ", OSGetProductInfo(version), version.Major, version.Minor, version.Build, Environment.SystemDirectory));
                }
                catch { }

                // Get Processor info
                try
                {
                    // Appended before the WMI query, so this line stays in the report even if the
                    // query throws.
                    sReturn.Append("||     Processor ID :" + DSConstantArea.EnvrmIdPrcss + ", PID :" + DSConstantArea.EnvrmProcessID + ", Domain Name :" + DSConstantArea.EnvrmDomnNam + ", Name :" + DSConstantArea.EnvrmFullNam + ", Full Name :" + Default.gAppEnv_DeviceUserName + ", Installed Culture :" + System.Globalization.CultureInfo.InstalledUICulture.NativeName);
                    System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                    foreach (System.Management.ManagementObject processor in searcher.Get())
                    {
                        // One block per processor object returned by WMI. The Architecture value
                        // is unboxed as ushort; a missing or differently typed value throws and
                        // ends the CPU section, dropping any later processors.
                        sReturn.Append(string.Format(@"||        More CPU Details:
               Name:              {0}
               Manufacturer:      {1}
               Architecture:      {2}
               Number Of Cores:   {3}
               Threads (Logical): {4}
               Processor Id:      {5}
               Max Clock Speed:   {6} MHz
               Revision:          {7}
               Version:           {8}
               Address Width:     {9}-bit
               Socket:            {10}
               Status:            {11}
               Virtualization:    {12}",
                        processor["Name"],
                        processor["Manufacturer"],
                        GetArchitecture((ushort)processor["Architecture"]),
                        processor["NumberOfCores"],
                        processor["NumberOfLogicalProcessors"],
                        processor["ProcessorId"],
                        processor["MaxClockSpeed"],
                        processor["Revision"],
                        processor["Version"],
                        processor["AddressWidth"],
                        processor["SocketDesignation"],
                        processor["Status"],
                        processor["VirtualizationFirmwareEnabled"]
                        ));
                    }
                }
                catch { }

                // Framework version
                try
                {
                    sReturn.Append(string.Format("||Kernel .Net Framework {0}, Version ETL {1}, Platform {2}-bit.", Default.GetRunningFrameworkVersion(), Default.gAppCnstETLVersion, DSConstantArea.EnvrmPltfmBits));
                }
                catch { }

                // Connection and Port
                try
                {
                    #region Connection Test
                    Ping pingSender = new Ping();
                    // A failed ping status and an exception, such as an unresolvable host name,
                    // both end up reported as Failure.
                    PingReply reply = pingSender.Send("connectivity-check.example");

                    sReturn.Append("||Testing active internet connection. Pinging connectivity-check.example: " + (reply.Status == IPStatus.Success ? "Successful" : "Failure"));
                    #endregion
                }
                catch
                {
                    sReturn.Append("||Testing active internet connection. Pinging connectivity-check.example: Failure");
                }

                try
                {
                    // Local ports of current TCP connections and the ports of active listeners,
                    // each list de-duplicated and sorted ascending.
                    List<int> ports = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                        .Select(x => x.LocalEndPoint.Port).Distinct().Select(x => x).OrderBy(x => x).ToList();
                    List<int> ListenerPorts = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners()
                        .Select(x => x.Port).Distinct().Select(x => x).OrderBy(x => x).ToList();

                    #region Connection Test
                    sReturn.Append("||Testing active Port");
                    sReturn.Append("||      Listeners:");
                    sReturn.Append("||      " + string.Join(",  ", ListenerPorts));
                    foreach (int p in ListenerPorts)
                    {
                        // A port in use normally cannot be bound again, so a line appears only for
                        // listed ports that can still be bound on both IPv4 and IPv6.
                        if (CanStartServer(p))
                            sReturn.Append(string.Format("||      TCP Listener starts correctly on port: {0}", p));
                    }
                    sReturn.Append("||      Connections:");
                    sReturn.Append("||      " + string.Join(",  ", ports));
                    foreach (int p in ports)
                    {
                        if (CanStartServer(p))
                            sReturn.Append(string.Format("||      TCP Listener starts correctly on port: {0}", p));
                    }

                    #endregion

                    // After the merge, ports holds both lists, so the scan below skips every port
                    // already reported above.
                    ports.AddRange(ListenerPorts);

                    // Scans downward from the highest known port to 1024: a highest port of 1100
                    // gives 77 candidates, 1100 down to 1024. If both lists are empty, Max throws
                    // and the catch ends this section.
                    for (int p = ports.Max(); p >= 1024; p--)
                    {
                        // Candidates equal to the listed values or inside the listed inclusive
                        // ranges are skipped without a bind test.
                        if ((p < 50000 || p > 50059)
                            && p != 80
                            && p != 5357
                            && p != 8884
                            && (p < 50866 || p > 50965)
                            && (p < 50966 || p > 51065)
                            && (p < 52658 || p > 52757)
                            && (p < 52858 || p > 52957)
                            && (p < 53058 || p > 53157)
                            && (p < 53158 || p > 53257)
                            && (p < 53258 || p > 53357)
                            && (p < 53358 || p > 53457)
                            && (p < 53629 || p > 53728)
                            && (p < 54830 || p > 54929)
                            && (p < 55030 || p > 55129)
                            && (p < 55130 || p > 55229)
                            && (p < 55230 || p > 55329)
                            && (p < 55330 || p > 55429)
                            && (p < 55430 || p > 55529)
                            && (p < 55530 || p > 55629)
                            && p != 64120
                            && p != 64121
                            && p != 64122
                            )
                        {
                            // Only ports that fail the bind test are reported, so the output names
                            // the ports in the scanned span that this process cannot listen on.
                            if (!ports.Contains(p))
                            {
                                if (!CanStartServer(p))
                                    sReturn.Append(string.Format("||      TcpListener cannot start on port: {0}", p));
                            }
                        }
                    }
                }
                catch { }

                try
                {
                    #region Print Drive Info
                    // Get a list of all drives
                    DriveInfo[] drives = DriveInfo.GetDrives();

                    // Lists every drive; IsReady guards the label, format and size properties,
                    // which throw on a drive that is not ready, such as an empty optical drive.
                    // Byte counts use the #,##0 format, e.g. 1,234,567 bytes.
                    foreach (DriveInfo drive in drives)
                    {
                        sReturn.Append("||    Drive " + drive.Name);
                        sReturn.Append(string.Format("||      Drive type: {0}", drive.DriveType));

                        if (drive.IsReady)
                        {
                            sReturn.Append("||      Volume label: " + drive.VolumeLabel);
                            sReturn.Append("||      File system : " + drive.DriveFormat);
                            sReturn.Append(string.Format("||      Available space to current user: {0:#,##0} bytes", drive.AvailableFreeSpace));
                            sReturn.Append(string.Format("||      Total available space: {0:#,##0} bytes", drive.TotalFreeSpace));
                            sReturn.Append(string.Format("||      Total size of drive: {0:#,##0} bytes", drive.TotalSize));
                        }
                    }
                    #endregion
                }
                catch { }

            }
            catch (Exception ex)
            {
                // Only errors outside the section-level try blocks arrive here; the partial report
                // built so far is still returned.
                Default.DSUtilLog("ETL Environment Error: " + ex.Message, "_", Default.gAppCnstETLProdNam, 1, false, true);
            }
            // Appended even when the report failed part way, which keeps LogInformation non-empty
            // after every call.
            LogInformation += "||System Information : Updated";
            return sReturn.ToString().Replace("||", DSConstantArea.gAppCstLineSkip);
        }
        /// <summary>
        /// Reports whether a listener can bind the port on all IPv4 addresses and then on all IPv6
        /// addresses; both must succeed. Each listener is stopped in finally, so the port is
        /// released right after its test. Only SocketException turns into false; other exceptions,
        /// such as a port outside 0 to 65535 rejected by the TcpListener constructor, reach the
        /// caller.
        /// </summary>
        private static bool CanStartServer(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }

            // Second test on IPv6; on a host without IPv6 support Start throws SocketException, so
            // the result there is false.
            listener = new TcpListener(IPAddress.IPv6Any, port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }

            return true;
        }

        /// <summary>
        /// Returns true when the product-type code from GetProductInfo lies between 0x0D and 0x3F
        /// inclusive, decimal 13 to 63; the call's bool result is not checked. Any exception, such
        /// as the entry point being unavailable, gives false.
        /// </summary>
        private static bool IsServer()
        {
            try
            {
                Version version = Environment.OSVersion.Version;
                uint edition;
                bool result = GetProductInfo(
                version.Major,
                version.Minor,
                0,
                0,
                out edition);

                return edition >= 0x0000000D && edition <= 0x0000003F;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Maps an OS version to a client Windows name. For 10.0 the build thresholds are tested
        /// from highest to lowest, so the first one reached wins: build 19045 gives 'Windows 10
        /// 22H2', 22000 gives 'Windows 11 21H2', and 18363 falls through to plain 'Windows 10'.
        /// Versions matching no branch, such as 6.4 or 5.0, return the undetermined text.
        /// </summary>
        private static string GetWindowsName(Version version)
        {
            // Identifica a versão do Windows com base na versão do sistema operacional
            try
            {
                int major = version.Major;
                int minor = version.Minor;
                int build = version.Build;

                if (major == 10 && minor == 0)
                {
                    if (build >= 22631) return "Windows 11 23H2"; // Versão 23H2 (se aplicável)
                    if (build >= 22621) return "Windows 11 22H2"; // Versão 22H2
                    if (build >= 22000) return "Windows 11 21H2"; // Versão 21H2
                    if (build >= 19045) return "Windows 10 22H2"; // Versão 22H2
                    if (build >= 19044) return "Windows 10 21H2"; // Versão 21H2
                    if (build >= 19043) return "Windows 10 21H1"; // Versão 21H1
                    if (build >= 19042) return "Windows 10 20H2"; // Versão 20H2
                    if (build >= 19041) return "Windows 10 2004"; // Versão 2004
                    return "Windows 10"; // Versões anteriores
                }
                else if (major == 6)
                {
                    if (minor == 3) return "Windows 8.1"; // Versão 8.1 (Windows 8.1 e Server 2012 R2)
                    if (minor == 2) return "Windows 8"; // Versão 8 (Windows 8 e Server 2012) 
                    if (minor == 1) return "Windows 7"; // Versão 7
                    if (minor == 0) return "Windows Vista"; // Versão Vista
                }
                else if (major == 5)
                {
                    if (minor == 1) return "Windows XP"; // Versão XP
                    if (minor == 2) return "Windows Server 2003"; // Versão Server 2003
                }

            }
            catch { }

            return "Windows Version Undetermined";
        }
        /// <summary>
        /// Server counterpart with the same descending-threshold order: for 10.0, build 20348 gives
        /// 'Windows Server 2022' and 17763 gives 'Windows Server 2019', while any build below 14393
        /// gives plain 'Windows Server'.
        /// </summary>
        private static string GetWindowsSRVName(Version version)
        {
            // Identifica a versão do Windows com base na versão do sistema operacional
            try
            {
                int major = version.Major;
                int minor = version.Minor;
                int build = version.Build;

                if (major == 10 && minor == 0)
                {
                    if (build >= 25398) return "Windows Server 2025"; // Versão 2025 (se aplicável)
                    if (build >= 20348) return "Windows Server 2022"; // Versão 2022
                    if (build >= 17763) return "Windows Server 2019"; // Versão 2019
                    if (build >= 14393) return "Windows Server 2016"; // Versão 2016
                    return "Windows Server"; // Versões anteriores
                }
                else if (major == 6)
                {
                    if (minor == 3) return "Windows Server 2012 R2"; // Versão 8.1 (Windows 8.1 e Server 2012 R2)
                    if (minor == 2) return "Windows Server 2012"; // Versão 8 (Windows 8 e Server 2012) 
                    if (minor == 1) return "Windows Server 2008 R2"; // Versão 7
                    if (minor == 0) return "Windows Server 2008"; // Versão Vista
                }
                else if (major <= 5)
                {
                    // This branch covers every major version up to 5, so 4.0 gives 'Windows NT
                    // Server 4.0' and 5.2 gives 'Windows Server 2003'; other minor values fall
                    // through to the undetermined text.
                    if (minor == 2) return "Windows Server 2003"; // Versão Server 2003
                    if (minor == 1) return "Windows Server 2000"; // Versão Server 2000
                    if (minor == 0) return "Windows NT Server 4.0"; // Versão NT Server 4.0
                }
            }
            catch { }

            return "Windows Version Undetermined";
        }

        /// <summary>
        /// Translates the Win32_Processor Architecture code into a name; codes without a case, such
        /// as 4 or 12, return the default text.
        /// </summary>
        static string GetArchitecture(ushort arch)
        {
            switch (arch)
            {
                case 0: return "x86";
                case 1: return "MIPS";
                case 2: return "Alpha";
                case 3: return "PowerPC";
                case 5: return "ARM";
                case 6: return "Itanium-based systems";
                case 9: return "x64";
                default: return "Desconhecida";
            }
        }


        /// <summary>
        /// Turns the product-type code from GetProductInfo into an edition name for the OS line of
        /// GetInfoEnvironment, querying with the running OS version and service pack 0.0.
        /// </summary>
        internal static string OSGetProductInfo(System.Version version)
        {
            try
            {
                uint cSKU;
                GetProductInfo(version.Major, version.Minor, 0, 0, out cSKU);

                switch (cSKU)
                {
                    case 0x00000006: return "Business";
                    case 0x00000010: return "Business N";
                    case 0x00000012: return "HPC Edition";
                    case 0x00000040: return "Server Hyper Core V";						
                    case 0x00000065: return "Windows 10 Home";
                    case 0x00000063: return "Windows 10 Home China";
                    case 0x00000062: return "Windows 10 Home N";
                    case 0x00000064: return "Windows 10 Home Single Language";
                    case 0x00000050: return "Server Datacenter(evaluation installation)";
                    case 0x00000091: return "Server Datacenter, Semi-Annual Channel(core installation)";
                    case 0x00000092: return "Server Standard, Semi-Annual Channel(core installation)";
                    case 0x00000008: return "Server Datacenter(full installation. For Server Core installations of Windows Server 2012 and later, use the method, Determining whether Server Core is running.)";
                    case 0x0000000C: return "Server Datacenter(core installation, Windows Server 2008 R2 and earlier)";
                    case 0x00000027: return "Server Datacenter without Hyper-V(core installation)";
                    case 0x00000025: return "Server Datacenter without Hyper-V(full installation)";
                    case 0x00000079: return "Windows 10 Education";
                    case 0x0000007A: return "Windows 10 Education N";
                    case 0x00000004: return "Windows 10 Enterprise";
                    case 0x00000046: return "Windows 10 Enterprise E";
                    case 0x00000048: return "Windows 10 Enterprise Evaluation";
                    case 0x0000001B: return "Windows 10 Enterprise N";
                    case 0x00000054: return "Windows 10 Enterprise N Evaluation";
                    case 0x0000007D: return "Windows 10 Enterprise 2015 LTSB";
                    case 0x00000081: return "Windows 10 Enterprise 2015 LTSB Evaluation";
                    case 0x0000007E: return "Windows 10 Enterprise 2015 LTSB N";
                    case 0x00000082: return "Windows 10 Enterprise 2015 LTSB N Evaluation";
                    case 0x0000000A: return "Server Enterprise(full installation)";
                    case 0x0000000E: return "Server Enterprise(core installation)";
                    case 0x00000029: return "Server Enterprise without Hyper-V(core installation)";
                    case 0x0000000F: return "Server Enterprise for Itanium - based Systems";
                    case 0x00000026: return "Server Enterprise without Hyper - V(full installation)";
                    case 0x0000003C: return "Windows Essential Server Solution Additional";
                    case 0x0000003E: return "Windows Essential Server Solution Additional SVC";
                    case 0x0000003B: return "Windows Essential Server Solution Management";
                    case 0x0000003D: return "Windows Essential Server Solution Management SVC";
                    case 0x00000002: return "Home Basic";
                    case 0x00000043: return "Not supported";
                    case 0x00000005: return "Home Basic N";
                    case 0x00000003: return "Home Premium";
                    case 0x00000044: return "Not supported";
                    case 0x0000001A: return "Home Premium N";
                    case 0x00000022: return "Windows Home Server 2011";
                    case 0x00000013: return "Windows Storage Server 2008 R2 Essentials";
                    case 0x0000002A: return "Microsoft Hyper - V Server";
                    case 0x000000BC: return "Windows IoT Enterprise";
                    case 0x000000BF: return "Windows IoT Enterprise LTSC";
                    case 0x0000007B: return "Windows 10 IoT Core";
                    case 0x00000083: return "Windows 10 IoT Core Commercial";
                    case 0x0000001E: return "Windows Essential Business Server Management Server";
                    case 0x00000020: return "Windows Essential Business Server Messaging Server";
                    case 0x0000001F: return "Windows Essential Business Server Security Server";
                    case 0x00000068: return "Windows 10 Mobile";
                    case 0x00000085: return "Windows 10 Mobile Enterprise";
                    case 0x0000004D: return "Windows MultiPoint Server Premium(full installation)";
                    case 0x0000004C: return "Windows MultiPoint Server Standard(full installation)";
                    case 0x00000077: return "Windows 10 Team";
                    case 0x000000A4: return "Windows 10 Pro Education";
                    case 0x000000A1: return "Windows 10 Pro for Workstations";
                    case 0x000000A2: return "Windows 10 Pro for Workstations N";
                    case 0x00000030: return "Windows 10 Pro";
                    case 0x00000045: return "Not supported";
                    case 0x00000031: return "Windows 10 Pro N";
                    case 0x00000067: return "Professional with Media Center";
                    case 0x00000032: return "Windows Small Business Server 2011 Essentials";
                    case 0x00000036: return "Server For SB Solutions EM";
                    case 0x00000033: return "Server For SB Solutions";
                    case 0x00000037: return "Server For SB Solutions EM";
                    case 0x00000018: return "Windows Server 2008 for Windows Essential Server Solutions";
                    case 0x00000023: return "Windows Server 2008 without Hyper - V for Windows Essential Server Solutions";
                    case 0x00000021: return "Server Foundation";
                    case 0x000000AF: return "Windows 10 Enterprise for Virtual Desktops";
                    case 0x00000009: return "Windows Small Business Server";
                    case 0x00000019: return "Small Business Server Premium";
                    case 0x0000003F: return "Small Business Server Premium(core installation)";
                    case 0x00000038: return "Windows MultiPoint Server";
                    case 0x0000004F: return "Server Standard(evaluation installation)";
                    case 0x00000007: return "Server Standard(full installation.For Server Core installations of Windows Server 2012 and later, use the method, Determining whether Server Core is running.)";
                    case 0x0000000D: return "Server Standard(core installation, Windows Server 2008 R2 and earlier)";
                    case 0x00000028: return "Server Standard without Hyper - V(core installation)";
                    case 0x00000024: return "Server Standard without Hyper - V";
                    case 0x00000034: return "Server Solutions Premium";
                    case 0x00000035: return "Server Solutions Premium(core installation)";
                    case 0x0000000B: return "Starter";
                    case 0x00000042: return "Not supported";
                    case 0x0000002F: return "Starter N";
                    case 0x00000017: return "Storage Server Enterprise";
                    case 0x0000002E: return "Storage Server Enterprise(core installation)";
                    case 0x00000014: return "Storage Server Expressv";
                    case 0x0000002B: return "Storage Server Express(core installation)";
                    case 0x0000005F: return "Storage Server Standard(evaluation installation)";
                    case 0x00000015: return "Storage Server Standard";
                    case 0x0000002C: return "Storage Server Standard(core installation)";
                    case 0x0000005E: return "Storage Server Workgroup(evaluation installation)";
                    case 0x00000016: return "Storage Server Workgroup";
                    case 0x0000002D: return "Storage Server Workgroup(core installation)";
                    case 0x00000001: return "Ultimate";
                    case 0x00000047: return "Not supported";
                    case 0x0000001C: return "Ultimate N";
                    case 0x00000000: return "An unknown product";
                    case 0x00000011: return "Web Server(full installation)";
                    case 0x0000001D: return "Web Server(core installation)";
                    default: break;
                }

                // Codes without a case report their value in decimal, so 0xB4 gives 'Windows
                // Undetermined Version (180)'.
                return string.Format("Windows Undetermined Version ({0})", cSKU);
            }
            catch
            {
                // Reached when the native call throws, for example if the entry point cannot be
                // found; no code is available to show then.
                return "Windows Undetermined Version";
            }
        }

        /// <summary>
        /// Database properties: filled from DataWarehouse_Info by LoadInfo, replaced with live
        /// sys.databases values by GetDWInfo, and written back by SaveInfo.
        /// </summary>
        public static string Collation = "";
        public static string RecoveryModel = "";
        public static int CompatibilityLevel = 0;
        public static string UserAccess = "";
        public static bool ReadOnly = false;
        public static bool AutoShrink = false;
        public static bool AutoClose = false;
        public static bool Encrypted = false;
        public static DateTime DBCreate_date = DateTime.Now;
        /// <summary>
        /// Timestamp of the stored AgentDevice row; GetDevice compares only its date part with
        /// today's date.
        /// </summary>
        public static DateTime UpdatedAt = DateTime.Now;

        /// <summary>
        /// MB sizes of the first data file and of the log file, set by GetDWInfo's
        /// sys.database_files queries or loaded from DataWarehouse_Info.
        /// </summary>
        public static decimal DBSizeMB = 0;
        public static decimal DBUsedMB = 0;
        public static decimal DBFreeMB = 0;
        public static decimal LogSizeMB = 0;

        /// <summary>
        /// Whole-MB disk figures for the drive holding the application base directory, truncated by
        /// GetDevice's integer division.
        /// </summary>
        public static decimal HDSizeMB = 0;
        public static decimal HDUsedMB = 0;
        public static decimal HDFreeMB = 0;

        public static string CurrentPath = string.Empty;
        /// <summary>
        /// DriveLetter doubles as a loaded marker: while it is empty and a device key is set, each
        /// GetDevice call loads again and may refresh.
        /// </summary>
        public static string DriveLetter = string.Empty;
        /// <summary>
        /// The environment report with real line breaks, stored in the AgentDevice row by SaveInfo.
        /// </summary>
        public static string EnvironmentInfo = string.Empty;
        /// <summary>
        /// Accumulates '||'-separated change entries from GetDWInfo, GetDevice and
        /// GetInfoEnvironment; nothing in this class clears it.
        /// </summary>
        public static string LogInformation = string.Empty;
    }
}
