/*
 * Holds one job row as plain settable properties with no logic of its own. It carries the job's
 * schedule fields, its run timestamps, its agent and device identifiers and its WD fields, and the
 * callers named in its summary fill it.
 */
using System;

namespace EvveRo.RENBELIX.DatabaseObjects.Model
{
    /// <summary>
    /// One row of [Job], as DSExport.FillJob and RefreshControl.FillJobDic fill it.
    /// </summary>
    public class DSJob
    {
        public int JobKey { get; set; }
        /// <summary>
        /// Entitykey is an int while EntityID is a string; the two are separate members and nothing
        /// here keeps them in step.
        /// </summary>
        public int Entitykey { get; set; }
        /// <summary>
        /// AgentKey is text, while DSAgent further down is an int.
        /// </summary>
        public string AgentKey { get; set; }
        public string NameJob { get; set; }
        public string EntityID { get; set; }
        public string JobType { get; set; }
        public string FrequencyType { get; set; }
        /// <summary>
        /// The frequency dates and times are kept as text, so any parsing or comparison falls to
        /// the code that reads them.
        /// </summary>
        public string FrequencyBgDate { get; set; }
        public string FrequencyBgTime { get; set; }
        public string FrequencyInterval { get; set; }
        public int FrequencyRepeatEvery { get; set; }
        public int FrequencyRecurEvery { get; set; }
        public int FrequencyDuration { get; set; }
        public int FrequencyStopRunning { get; set; }
        public string FrequencyMonthlyDay { get; set; }
        public string FrequencyWeekly { get; set; }
        public string FrequencyMonthly { get; set; }
        public string FrequencyDaily { get; set; }
        public string FrequencyDays { get; set; }
        /// <summary>
        /// AllTables, LoadType, Status, Enabled, EnableSchedule and RunMissedJobs are plain ints,
        /// and nothing here limits their values.
        /// </summary>
        public int AllTables { get; set; }
        public int LoadType { get; set; }
        /// <summary>
        /// The latest, now and next run times are strings, not DateTime.
        /// </summary>
        public string LatestDateTimeStart { get; set; }
        public string LatestDateTimeEnd { get; set; }
        public string NowDateTimeUpdate { get; set; }
        public string NextDateTimeStart { get; set; }
        public int DSAgent { get; set; }
        public string DeviceName { get; set; }
        public string DeviceID { get; set; }
        public int Status { get; set; }
        public int Enabled { get; set; }
        public int EnableSchedule { get; set; }
        public int RunMissedJobs { get; set; }
        public string UpdatedAt { get; set; }
        public string CreatedAt { get; set; }
        public string WDAlert { get; set; }
        public string WDLastNotification { get; set; }
        public string WDLastRunChecked { get; set; }
        public string AgentDeviceKey { get; set; }
        public string NextRunDtUi { get; set; }
        public string LineOwnerID { get; set; }
        /// <summary>
        /// StartAt and Time_Now are the only DateTime members; they default to DateTime.MinValue
        /// when not set.
        /// </summary>
        public DateTime StartAt { get; set; }
        public DateTime Time_Now { get; set; }
    }
}
