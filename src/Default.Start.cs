using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public static partial class Default
    {
        #region Start and exit state
        /// <summary>
        /// Result of the last confirming dialog (CTDataWarehouse, DSInformation, the data-source forms).
        /// </summary>
        public static bool ConfirmReturn = false;
        /// <summary>
        /// Status-bar text "User: ... Entity: ...", set by DSGetInterface_footnote.
        /// </summary>
        public static string sInterface_footnote = string.Empty;
        /// <summary>
        /// Set while DSUtilLogRun runs, so a log call made from inside it is not run again.
        /// </summary>
        public static bool IsInDSUtilLog = false;
        public static Thread thrSendMail;
        /// <summary>
        /// The data source being changed to another type, copied into the new form's source.
        /// </summary>
        public static DSDatasource dataSourceToChange;
        public static bool HasTabChange
        {
            get { return dicTabSettingsChange.ContainsValue(true); }
        }
        #endregion

        #region user32
        [DllImport("user32.dll", EntryPoint = "SetWindowText")]
        static extern int SetWindowText(IntPtr hWnd, string text);
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        const uint WM_CLOSE = 0x0010;
        #endregion

        #region Exit
        /// <summary>
        /// Ends the process after the exit steps. reasonCode tells the calling site apart in the debug log.
        /// </summary>
        public static void ETLExit(int exitCode = 0, int reasonCode = 0)
        {
            DSUtilLog("ETL+ exit (" + exitCode + ", " + reasonCode + ")", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
            ETLEndPrapareForExeExit();
            ETLEndEnvironment();
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Releases what this process holds before it exits or hands over to a new instance: the UI
        /// watchdog, the entity lock and the saved parameters.
        /// </summary>
        public static void ETLEndPrapareForExeExit()
        {
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                if (gAppFlagLockAtivate && !string.IsNullOrEmpty(vEntity_Key) && !MainConnector.MetaDataSystem.ConnectionFailure)
                {
                    gAppFlagLockAtivate = false;
                    User_UnLock(vEntity_Key);
                }
                DSCParameters.SaveParameters();
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR : 0961] ETL+ exit: " + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
            }
        }

        /// <summary>
        /// Ends this instance's environment: the refreshes it runs are cancelled.
        /// </summary>
        public static void ETLEndEnvironment()
        {
            try
            {
                if (!cancelToken.IsCancellationRequested)
                {
                    cancelToken.Cancel();
                }
                cancelToken.Dispose();
                cancelToken = new CancellationTokenSource();
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR : 0962] ETL+ exit: " + ex.Message, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
            }
        }

        /// <summary>
        /// A refresh still running when the metadata connection has failed is cancelled.
        /// </summary>
        public static void ETLStopRefresh()
        {
            if (MainConnector.MetaDataSystem.ConnectionFailure && DSInstanceControl.Active_Refresh && !cancelToken.IsCancellationRequested)
            {
                cancelToken.Cancel();
            }
        }
        #endregion

        /// <summary>
        /// The entity chosen in DSADMClientLs is loaded and saved under a new key with the name and ID
        /// given in DSInformation, the way NewEntityOption creates one.
        /// </summary>
        private static bool DuplicateEntityOption()
        {
            DSMetaData.Load(true);
            if (string.IsNullOrEmpty(vEntity_Name_Entity))
            {
                return false;
            }
            string vEntity_Key_Old = vEntity_Key;
            vEntity_Name_Entity = (vEntity_EntityID = string.Empty);
            vEntity_Key = NewEntityKey();
            ConfirmReturn = false;
            Application.Run(new DSInformation());
            if (string.IsNullOrEmpty(vEntity_Name_Entity) || !ConfirmReturn)
            {
                DSUtilLog("Duplicate Entity canceled by user.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return false;
            }
            ConfirmReturn = false;
            vEditEntity_Name_Entity = vEntity_Name_Entity;
            if (!DuplicateEntityTables(vEntity_Key_Old, vEntity_Key))
            {
                DSUtilLog("[DS ERROR : 0963] Duplicate Entity: its data sources and tables were not copied.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
            // As NewEntityOption does: the copied entity's device list and master go, so the load links this device to the copy.
            ResetForEntitySwitchAggressive();
            DSMetaData.Load(fillDataSource: false);
            return true;
        }

        /// <summary>
        /// Copies the data sources, statements and statement columns of entity oldKey to entity newKey.
        /// The n-th source of the old entity (in key order) becomes the n-th new one and the copied
        /// statements point at it; statement IDs count within an entity, so they stay.
        /// </summary>
        private static bool DuplicateEntityTables(string oldKey, string newKey)
        {
            const string sDsColumns = "[AccessFilePath],[AccessFileVersion],[AgentDevice_Key],[AllowUnsafeDownload],[ApiExColumnsJson],[ApiExMainJson],[AuthenticationType],[ClientId],[CsvFileDelimiter],[CsvFileHeader],[CsvFilePath],[CsvFileType],[CsvFlatFile],[DBName],[DefaultForTypeID],[DelimiterColumnName],[DelimiterLeftChar],[DelimiterRightChar],[DelimiterTableName],[DeviceFullName],[DNS],[Enabled],[Encrypt],[ExcelFilePath],[ExcelFileVersion],[FileHeader],[GSpredsheetID],[isDW],[LineOwnerID],[MetadataDictionary],[MetadataETLVersion],[Name],[OPause],[ORead],[OSchema],[OURL],[Password],[PasswordE],[RowMetadata],[Schema],[SchemaName],[SecretId],[ServerName],[SqlConnString],[Tag],[TagIn],[Timeout],[ToolTip],[TrustServerCertificate],[TypeDesc],[TypeID],[UpdatedAt],[UpdateMDictionary],[Username]";
            const string sStColumns = "[AgentDevice_Key],[CreatedAtDW],[EditingUser_Key],[Enabled],[ExtractionSortExpression],[ExtractionSortType],[ForceLoadAllOnce],[isFreeze],[LastDataRefreshAt],[LastRefreshBg],[LineOwnerID],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadConstant],[LoadCtrlColumn],[LoadFunction],[LoadOperator],[LoadPKColumns],[LoadType],[Lock_PID],[Name_Statement],[ObjectType],[ProcessRunID],[RefreshRunID],[RowMetadata],[SourceName],[SourceName_ID],[SourceSchemaName],[SourceTableName],[SourceTargetColumns],[SQLStatement],[StatementDate],[StatementID],[StatementType],[Status],[StructuralModification],[Tag],[TagIn],[TargetSchemaName],[TargetTableName],[TotalRowCount],[UpdatedAt],[UpdatedAtDW],[User_Key],[User_lock_Key],[VersionSequential]";
            const string sScColumns = "[StatementID],[ColumnID],[SourceColumnName],[SourceType],[SourceTypeMirrored],[SourcePK],[SourcePKSequence],[TempType],[TempForceVMax],[TransformSQL],[TargetColumnName],[TargetType],[TargetIsNulls],[TargetPK],[TargetPKSequence],[Load_FilterValue],[Load_ReplaceFilter],[Load_UpsertFilter],[Load_FilterOperator],[UpdatedAt],[RowMetadata],[LineOwnerID]";
            const string sDsOrder = "SELECT [DataSource_Key], ROW_NUMBER() OVER (ORDER BY [DataSource_Key]) AS rn FROM [DataSource] WHERE [Entity_Key] = ";
            return MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                INSERT INTO [DataSource] ({sDsColumns},[Entity_Key])
                    SELECT {sDsColumns},@New_Key FROM [DataSource] WHERE [Entity_Key] = @Old_Key ORDER BY [DataSource_Key];
                INSERT INTO [Statement] ({sStColumns},[Entity_Key],[DataSource_Key])
                    SELECT {sStColumns},@New_Key,
                        COALESCE((SELECT n.[DataSource_Key] FROM ({sDsOrder}@New_Key) n JOIN ({sDsOrder}@Old_Key) o ON o.rn = n.rn WHERE o.[DataSource_Key] = s.[DataSource_Key]), s.[DataSource_Key])
                    FROM [Statement] s WHERE s.[Entity_Key] = @Old_Key;
                INSERT INTO [StatementColumn] ({sScColumns},[Entity_Key])
                    SELECT {sScColumns},@New_Key FROM [StatementColumn] WHERE [Entity_Key] = @Old_Key;", 0, true, false,
                new Microsoft.Data.SqlClient.SqlParameter[] {
                    new Microsoft.Data.SqlClient.SqlParameter("@Old_Key", System.Data.SqlDbType.Int) { Value = int.Parse(oldKey) },
                    new Microsoft.Data.SqlClient.SqlParameter("@New_Key", System.Data.SqlDbType.Int) { Value = int.Parse(newKey) } });
        }
    }
}
