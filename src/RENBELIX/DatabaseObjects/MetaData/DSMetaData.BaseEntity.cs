/*
 * Loads one enabled row of the Entity table, chosen by Default.vEntity_Key, and spreads its
 * columns into shared static settings on Default, DSMail and DSConstantArea that later loading
 * steps read. The SQL text is built with string.Format, embedding the current application time and
 * the entity key, plus two parameters that act as fallbacks for null columns. Only the first row
 * is read; each column is trimmed or parsed, the license code is mapped to a number, and an
 * Analytics_Key of -1 is replaced and written back to the table. The method returns false after
 * logging when anything throws or when no row with an EntityID was read, and true otherwise.
 * GRAConnection must already be open, since the command is executed without opening it.
 */
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System;
using System.Data;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    internal partial class DSMetaData
    {
        /// <summary>
        /// @2022-11: 
        /// Open 1 SqlConnection for all subfunctions (LoadETL, LoadEntity, LoadSources, LoadForTransformation)
        /// </summary>
        /// <param name="GRAConnection">SqlConnection object to perform read the MetatData Views</param>
        /// <param name="MDS_SqlCommand">SqlCommand object to perform read the MetatData Views</param>
        /// <param name="version">Attach this value to filter all MDS table who use version property (ex: Timestamp at inti of process (SELECT GETDATE()) or StatementDate value).</param>
        public static bool LoadBaseEntity(SqlConnection GRAConnection, ref SqlCommand MDS_SqlCommand, string version = "")
        {
            // The caller's variable is given this new command, with no command timeout, and the
            // using block disposes it when the method leaves the block, whether by return or
            // normally.
            using (MDS_SqlCommand = new SqlCommand("", GRAConnection) { CommandTimeout = 0 })
            {
                // Any exception in building, executing or parsing, including a FormatException
                // from Int32.Parse or DateTime.Parse, is caught below and turned into error 1751
                // with a false result.
                try
                {
                    // The {0} value from DSConstantArea.SQLDATEFORMAT is placed before the SELECT,
                    // and the entity key is written into the text itself. Column 10 is the hour
                    // difference from server time to application time: for example, server 12:00
                    // and application 14:00 give 2. Column 11 is server local time minus UTC in
                    // hours. Column 33 falls back to the minute difference between server time and
                    // application time truncated to the minute.
                    MDS_SqlCommand.CommandText = string.Format(@"
                                {0}
                                SELECT Top 1 
                                    [Name_Entity],--0
                                    [EntityID],--1
                                    [URL],--2
                                    [SourceSystem] ,--3
                                    [EntityEmailUsername] ,--4
                                    [EmailNotificationSubject] ,--5
                                    Replace(convert(char(23), [StatementDate], 126),'T',' ') ,--6
                                    [Phone] ,--7
                                    [EmailNotification],--8
                                    COALESCE([DebugLevel],0), --9
                                    DATEDIFF ( HH, GETDATE() ,convert(datetime, '{1:yyyy-MM-dd HH:mm:ss.fff}')), --10
                                    DATEDIFF ( HH, GETUTCDATE() ,GETDATE()), --11
                                    COALESCE([0_EntityID],0), --12
                                    COALESCE(EmailNotificationType,4), --13
                                    [MetadataETLVersion], --14
                                    COALESCE(ETL_License,''), --15
                                    Replace(convert(char(23), [Page_ETL_SavedAt], 126),'T',' '), --16
                                    Replace(convert(char(23), [Page_Source_SavedAt], 126),'T',' '), --17
                                    Replace(convert(char(23), [Page_Job_SavedAt], 126),'T',' '), --18
                                    Replace(convert(char(23), [Page_Setting_SavedAt], 126),'T',' '), --19
                                    Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126),'T',' '),  -- 20
                                    Replace(convert(char(23), [UpdatedAt], 126),'T',' '), --21
                                    COALESCE(SetTruncateTable, 0) AS SetTruncateTable, --22
                                    COALESCE(SetColumnEntityId, 0) AS SetColumnEntityId,   --23
                                    COALESCE(SetColumnUnionId, 0) AS SetColumnUnionId, --24
                                    COALESCE(SetColumnTransformedId, 0) AS SetColumnTransformedId, --25
                                    COALESCE(SetTableTransformed, 0) AS SetTableTransformed, --26
                                    COALESCE(Locked, 0) as Locked, --27
                                    User_Owner_Key, --28
                                    COALESCE(Analytics_Key, 0) as Analytics_Key, --29
                                    COALESCE(AnalyticsB_Key, 0) as AnalyticsB_Key, --30
                                    0 as LocalExecution, --31
                                    COALESCE(Timeout, -1) as Timeout, --32
                                    COALESCE(TimeZoneUI_AddMinutes, CEILING(DATEDIFF(MINUTE, GETDATE(), '{2}'))) as TimeZone, --33
                                    COALESCE(TimeZoneUI_Label, @TimeZoneUI_Label) as TimeZoneUI_Label, --34
                                    COALESCE(DebugOptions, @DebugOptions) as DebugOptions --35
                                FROM Entity 
                                WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = {3}"
                            , DSConstantArea.SQLDATEFORMAT
                            , DateTime.Now
                            , DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                            , Default.vEntity_Key);
                    // These values are only used by COALESCE when the row's TimeZoneUI_Label or
                    // DebugOptions is NULL. A null default is sent as an empty string so the
                    // parameter always carries a value.
                    MDS_SqlCommand.Parameters.AddWithValue("@TimeZoneUI_Label", (object)Default.vEntity_TimeZoneLabel ?? string.Empty);
                    MDS_SqlCommand.Parameters.AddWithValue("@DebugOptions", (object)Default.vEntity_DebugOptions ?? string.Empty);

                    // Cleared before reading so the check after the reader can tell whether a row
                    // was actually loaded.
                    Default.vEntity_EntityID = string.Empty;

                    using (SqlDataReader Rm_SqlCmd = MDS_SqlCommand.ExecuteReader())
                    {
                        // The query returns at most one row, and the loop is also left by the
                        // break after the first row.
                        while (Rm_SqlCmd.Read())
                        {
                            Default.vEntity_Name_Entity = Rm_SqlCmd.GetValue(0).ToString().Trim();
                            Default.vEntity_EntityID = Rm_SqlCmd.GetValue(1).ToString().Trim();
                            Default.vEntity_URL = Rm_SqlCmd.GetValue(2).ToString().Trim();
                            Default.vEntity_SourceSystem = Rm_SqlCmd.GetValue(3).ToString().Trim();
                            DSMail.Email_list_UserMasters = Rm_SqlCmd.GetValue(4).ToString().Trim();
                            DSMail.NotificationSubject = Rm_SqlCmd.GetValue(5).ToString().Trim();
                            // A non-empty version argument overrides the StatementDate column and
                            // is normalised to millisecond format; an unparsable version throws
                            // and ends in error 1751.
                            Default.vEntity_Version = string.IsNullOrEmpty(version)
                                ? Rm_SqlCmd.GetValue(6).ToString().Trim()
                                : DateTime.Parse(version).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            Default.vEntity_Phone = Rm_SqlCmd.GetValue(7).ToString().Trim();
                            DSMail.Email_List_Notification = Rm_SqlCmd.GetValue(8).ToString().Trim();

                            // The entity's DebugLevel only replaces the active level when none is
                            // set yet (0), so a level already set before this call is kept.
                            if (string.IsNullOrEmpty(DSConstantArea.Active_Debug_Level.ToString())
                                || DSConstantArea.Active_Debug_Level == 0)
                            {
                                DSConstantArea.Active_Debug_Level = Int32.Parse(Rm_SqlCmd.GetValue(9).ToString());
                            }

                            // These hour offsets come from the computed columns 10 and 11, so they
                            // describe the clocks at execution time rather than stored data.
                            Default.vEntity_UserDiffGMT2SRV = Int32.Parse(Rm_SqlCmd.GetValue(10).ToString());
                            Default.vEntity_UserDiffGMTDefault = Int32.Parse(Rm_SqlCmd.GetValue(11).ToString());
                            DSMail.NotificationType = Int32.Parse(Rm_SqlCmd.GetValue(13).ToString());

                            // Column 12 is selected but not read here.
                            Default.vEntity_MetadataETLVersion = Rm_SqlCmd.GetValue(14).ToString().Trim();

                            //License
                            switch (Rm_SqlCmd.GetValue(15).ToString().Trim().ToLower())
                            {

                                // Two-letter codes are compared after trimming and lower-casing,
                                // so "DA " and "da" both give 1.
                                case "da":
                                    Default.vEntity_License = 1;
                                    break;
                                case "va":
                                    Default.vEntity_License = 2;
                                    break;
                                case "di":
                                    Default.vEntity_License = 3;
                                    break;
                                case "ad":
                                    Default.vEntity_License = 4;
                                    break;
                                case "pr":
                                    Default.vEntity_License = 5;
                                    break;
                                case "en":
                                    Default.vEntity_License = 6;
                                    break;
                                case "li":
                                    Default.vEntity_License = 7;
                                    break;
                                case "ru":
                                    Default.vEntity_License = 8;
                                    break;

                                // An empty code, which COALESCE produces for a NULL ETL_License,
                                // and any unknown code both give 0.
                                default:
                                    Default.vEntity_License = 0; //Default trial
                                    break;
                            }

                            //Save At..
                            Default.vEntity_ETL_SavedAt = Rm_SqlCmd.GetValue(16).ToString().Trim();
                            Default.vEntity_Source_SavedAt = Rm_SqlCmd.GetValue(17).ToString().Trim();
                            Default.vEntity_Job_SavedAt = Rm_SqlCmd.GetValue(18).ToString().Trim();
                            Default.vEntity_Page_Setting_SavedAt = Rm_SqlCmd.GetValue(19).ToString().Trim();
                            Default.vEntity_ClientInfo_SavedAt = Rm_SqlCmd.GetValue(20).ToString().Trim();
                            Default.vEntity_UpdatedAt = Rm_SqlCmd.GetValue(21).ToString().Trim();

                            // COALESCE makes NULL flags 0, so each of these flags is true only
                            // when the column holds exactly 1.
                            DSConstantArea.TruncateTable_on = Int32.Parse(Rm_SqlCmd.GetValue(22).ToString()) == 1;
                            DSConstantArea.Activate_ColumnEntityId = Int32.Parse(Rm_SqlCmd.GetValue(23).ToString()) == 1;
                            DSConstantArea.Activate_ColumnUnionId = Int32.Parse(Rm_SqlCmd.GetValue(24).ToString()) == 1;
                            DSConstantArea.Activate_ColumnTransformedId = Int32.Parse(Rm_SqlCmd.GetValue(25).ToString()) == 1;
                            DSConstantArea.Activate_TableTransformed = Int32.Parse(Rm_SqlCmd.GetValue(26).ToString()) == 1;

                            Default.vEntity_Locked = Int32.Parse(Rm_SqlCmd.GetValue(27).ToString()) == 1;
                            // User_Owner_Key has no COALESCE, so a NULL gives an empty string,
                            // Int32.Parse throws, and the method returns false through the catch.
                            Default.vEntity_User_Owner_Key = Int32.Parse(Rm_SqlCmd.GetValue(28).ToString());

                            if (Rm_SqlCmd.GetValue(29) != null || (Rm_SqlCmd.GetValue(29).ToString()).Trim() != "")
                            {
                                // COALESCE turns a NULL Analytics_Key into 0, so -1 only arises
                                // from a stored -1.
                                int Analytics_Key = Int32.Parse(Rm_SqlCmd.GetValue(29).ToString());
                                if (Analytics_Key == -1)
                                {
                                    // A stored -1 becomes 2 when the license maps to 2 and 1
                                    // otherwise, and that choice is saved to the Entity row so
                                    // later loads read it directly.
                                    Default.vEntity_AnalyticsSettings_Tableau = (Default.vEntity_License == 2 ? 2 : 1);

                                    string sql = @"UPDATE [Entity] SET Analytics_Key = @Analytics_Key WHERE Entity_Key = @Entity_Key;";
                                    SqlParameter[] parameters = new SqlParameter[]
                                    {
                                        new SqlParameter("@Analytics_Key", SqlDbType.Int) { Value = Default.vEntity_AnalyticsSettings_Tableau },
                                        new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key }
                                    };
                                    // The update goes through MetaDataSystem with its own timeout,
                                    // logging and retry settings, not through MDS_SqlCommand,
                                    // while the reader is still open.
                                    MetaDataSystem.ExecuteNonQuery(
                                        sql,
                                        MetaDataSystem.SQLCommandTimeoutSeconds,
                                        MetaDataSystem.LogOn,
                                        MetaDataSystem.RetryCommand_On,
                                        parameters);
                                }
                                else
                                {
                                    // Any other stored value, including the COALESCE default of 0,
                                    // is taken as the Tableau setting unchanged.
                                    Default.vEntity_AnalyticsSettings_Tableau = Analytics_Key;
                                }
                            }
                            else
                            {
                                Default.vEntity_AnalyticsSettings_Tableau = Int32.Parse(Rm_SqlCmd.GetValue(29).ToString());
                            }

                            if (Rm_SqlCmd.GetValue(30) != null || (Rm_SqlCmd.GetValue(30).ToString()).Trim() != "")
                            {
                                // A NULL AnalyticsB_Key arrives as 0 through COALESCE, so this
                                // parse receives a number from the SQL.
                                Default.vEntity_AnalyticsSettings_PowerBI = Int32.Parse(Rm_SqlCmd.GetValue(30).ToString());
                            }

                            // The query always selects a literal 0 here, so this flag is set to
                            // false.
                            Default.vEntity_LocalExecution = Int32.Parse(
                            Rm_SqlCmd.GetValue(31).ToString()) == 1;

                            // Timeout SQL configs
                            Default.vEntity_Timeout = string.IsNullOrEmpty(Rm_SqlCmd.GetValue(32).ToString())
                                                           || Int32.Parse(Rm_SqlCmd.GetValue(32).ToString()) == -1
                                                           ? DSConstantArea.DefaultCommandTimeoutSeconds
                                                           : Int32.Parse(Rm_SqlCmd.GetValue(32).ToString());

                            // These columns are read by their aliases rather than by position.
                            Default.vEntity_TimeZone = Int32.Parse(Rm_SqlCmd["TimeZone"].ToString());

                            Default.vEntity_TimeZoneLabel = Rm_SqlCmd["TimeZoneUI_Label"].ToString();

                            //Add debug options
                            Default.vEntity_DebugOptions = Rm_SqlCmd["DebugOptions"].ToString();
                            // Empty options stop here and leave DebugOptionsList as it was; the
                            // break also ends the row loop.
                            if (string.IsNullOrEmpty(Default.vEntity_DebugOptions)) { break; }
                            // Each character becomes one flag appended to the list: "101" adds
                            // true, false, true. Entries already in the list are not removed
                            // first.
                            for (int i = 0; i < Default.vEntity_DebugOptions.Length; i++)
                            {
                                Default.DebugOptionsList.Add(Default.vEntity_DebugOptions[i] == '1');
                            }

                            // Only the first row is read.
                            break;
                        }
                    }
                }
                catch (Exception exError)
                {
                    // The message is set first because DSUtilLog then logs
                    // RefreshControl.ComandResult, which holds it.
                    RefreshControl.SetMessageResult($"[DS ERROR: 1751] - Initialization failed, Entity({Default.vEntity_Key}){exError.Message}", false, Default.GetExceptionInformation(exError)); //[DS ERROR: 1751]
                    Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(exError), DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    return false;
                }

                // An empty EntityID means no enabled Entity row matched the key, or the matched
                // row's EntityID was blank.
                if (string.IsNullOrEmpty(Default.vEntity_EntityID))
                {
                    RefreshControl.SetMessageResult($"[DS ERROR: 4404] - Initialization failed, Entity({Default.vEntity_Key}) not found!", false, ""); //[DS ERROR: 4404]
                    Default.DSUtilLog($"{RefreshControl.ComandResult} [Load#2]", "", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    return false;
                }
            }

            // Reached only after a row with a non-empty EntityID was read without any exception.
            return true;
        }
    }
}
