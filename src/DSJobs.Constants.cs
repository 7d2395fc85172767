/*
 * Holds static settings and state that every DSJobs instance shares: icon slot numbers for job
 * states, timer intervals in milliseconds, a notification text and a refresh flag. It also holds
 * the step that cancels and releases _cts.
 */
using EvveRo.RENBELIX;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        private static int CurrentRow_Index = 0;
        public static bool toRefreshJobState { get; set; } = false;
        /// <summary> Async Job States Images
        private static int IconRefreshCodeall = 24;
        private static int IconRefreshCodereplace = 25;
        private static int IconRefreshCodeupsert = 26;
        private static int IconRefreshCodeappend = 27;
        private static int IconRefreshCodeFreeze = 28;
        private static int IconTSQLscript = 31;
        private static int IconPython = 32;
        private static int IconView = 33;
        private static int IconTSQLFreeze = 34;

        /// <summary>DEFAULT_TIMER_INTERVAL
        public static int DEFAULT_TIMER_INTERVAL = 5000;
        
        
        /// <summary>FAST_TIMER_INTERVAL
        public static int FAST_TIMER_INTERVAL = 2000;
        public static string DynNotificationText { get; set; } = "";
        /// <summary>
        /// Has no await, so it runs synchronously. Any exception, such as from a second call after
        /// disposal, is swallowed, which makes repeat calls harmless.
        /// </summary>
        private async Task CloseWindow()
        {
            try
            {
                _cts.Cancel();
                _cts.Dispose();
            }
            catch (Exception e1)
            {
            }
        }
    }
}
