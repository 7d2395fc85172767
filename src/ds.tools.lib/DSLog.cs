// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
namespace ds.tools.lib
{
    /// <summary>
    /// Global debug switches. The command line (-d, -dt, -dtd, -dj, -dl) and the entity's
    /// debug level set them; DSUtilLog reads them to choose its outputs.
    /// </summary>
    public static class DSLog
    {
        #region Switches
        public static bool bDebug_on = false;               // -d: debug argument of DSUtilLog
        public static bool gAppFlagDebugO_on = false;       // debug output to the database log
        public static bool gAppFlagDebugFilelog_on = false; // debug output to the local log file
        public static bool bForceWriteLocalFile = false;    // write to the local file whatever the type
        public static bool bWriteLocalTXT = false;          // local text log on
        public static bool bDebug_Mapping = false;          // debug lines of the mapping
        public static bool bDebug_Load = false;             // debug lines of the load
        public static bool Tracker = false;                 // -dt
        public static bool TrackerDet = false;              // -dtd
        public static bool TrackerJob = false;              // -dj
        public static bool Lockup = false;                  // -dl
        public static bool SegmentedFile = false;           // -dl writes segmented files
        public static int nCaseExecGeral = 39;              // log type of the general execution lines
        public static string TableName = string.Empty;
        #endregion

        #region Log types
        public enum LogType { ERROR = 1, INFORMATION = 2 }
        public enum DSLogType { Niche = 40, Normal = 39 }
        public enum TypeLogRegister { DSLogE = 1 }
        #endregion

        /// <summary>
        /// Re-derives the switches from DSConstantArea.Active_Debug_Level: 0 = cloud log only,
        /// 1 = cloud and HD log, 2 = HD log level 1, 3 = HD log level 2, 4 = left as it is.
        /// </summary>
        public static void DSDebugvalidate()
        {
            switch (EvveRo.RENBELIX.DSConstantArea.Active_Debug_Level)
            {
                case 0:
                    gAppFlagDebugFilelog_on = false;
                    bWriteLocalTXT = false;
                    gAppFlagDebugO_on = false;
                    bDebug_Mapping = false;
                    bDebug_Load = false;
                    break;
                case 1:
                    gAppFlagDebugFilelog_on = true;
                    bWriteLocalTXT = true;
                    gAppFlagDebugO_on = false;
                    bDebug_Mapping = false;
                    bDebug_Load = false;
                    break;
                case 2:
                    gAppFlagDebugFilelog_on = true;
                    bWriteLocalTXT = true;
                    gAppFlagDebugO_on = true;
                    bDebug_Mapping = false;
                    bDebug_Load = false;
                    break;
                case 3:
                    gAppFlagDebugFilelog_on = true;
                    bWriteLocalTXT = true;
                    gAppFlagDebugO_on = true;
                    bDebug_Mapping = true;
                    bDebug_Load = true;
                    bDebug_on = true;
                    break;
                default:
                    break;
            }
        }
    }
}
