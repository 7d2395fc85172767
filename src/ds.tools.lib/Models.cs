// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace ds.tools.lib
{
    #region Job state
    /// <summary>State of one job of the entity, as the job list shows it.</summary>
    public class DSJobStatus
    {
        public string Job_Key { get; set; }
        public string Entity_Key { get; set; }
        /// <summary>
        /// This is "-1" when the job has no device, from the COALESCE in the query.
        /// </summary>
        public string AgentDevice_Key { get; set; }
        /// <summary>
        /// Enabled and EnableSchedule hold "0" or "1". The reader passes them through
        /// Convert.ToInt32 first, so a bit column reads "1" rather than "True", which is the text
        /// GetStatusJob3words compares against.
        /// </summary>
        public string Enabled { get; set; }
        public string EnableSchedule { get; set; }
        /// <summary>
        /// This holds the text of EndStatus.Running when the job's agent protocol row has a
        /// positive PID and that return code, and "0" otherwise, including when there is no such
        /// row.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// This is "1" when the job has no device (key null or at most 0) or when the device's
        /// LastRun plus AgentDeviceRefreshTime seconds is still ahead of now. A device with no
        /// LastRun is counted from one day ago, so it reads "0" unless the refresh time exceeds a
        /// day.
        /// </summary>
        public string IsOnline { get; set; }
        /// <summary>
        /// NextRun and LastRun are "-" when the date is null, because FORMAT of null concatenated
        /// with the label gives NULL and COALESCE falls back to the dash.
        /// </summary>
        public string NextRun { get; set; }
        public string LastRun { get; set; }

        /// <summary>
        /// The active jobs of the entity (Status 0), in the job list's order, with their run state
        /// (from the agent protocol row of the job), the online state of their agent and their
        /// next and last run, shown with the time zone label.
        /// </summary>
        public static List<DSJobStatus> GetJobsState(string connectionStrings, int entityKey, string timeZoneLabel, bool onlyEnabled)
        {
            // The LEFT JOINs keep jobs that have no protocol row or no device. Writing
            // "@OnlyEnabled = 0 OR J.Enabled = 1" lets one statement serve both the filtered and
            // the unfiltered list. @Running is compared and also returned, so Status can only be
            // that value or 0.
            string sql = @"SELECT J.Job_Key, J.Entity_Key, COALESCE(J.AgentDevice_Key, -1) as AgentDevice_Key,
                    COALESCE(J.Enabled, 0) as Enabled, COALESCE(J.EnableSchedule, 1) as EnableSchedule,
                    CASE WHEN COALESCE(AP.PID, 0) > 0 AND COALESCE(AP.ReturnCode, 0) = @Running THEN @Running ELSE 0 END as Status,
                    CASE WHEN COALESCE(J.AgentDevice_Key, 0) <= 0 OR DATEADD(ss, @RefreshTime, COALESCE(AD.LastRun, GETDATE() - 1)) > GETDATE() THEN 1 ELSE 0 END as IsOnline,
                    COALESCE(FORMAT(J.NextDateTimeStart, 'MMM dd, hh:mm tt') + ' ' + @TimeZoneLabel, '-') as NextRun,
                    COALESCE(FORMAT(J.LatestDateTimeStart, 'MMM dd, hh:mm tt') + ' ' + @TimeZoneLabel, '-') as LastRun
                FROM [Job] J WITH (NOLOCK)
                    LEFT JOIN [AgentProtocol] AP WITH (NOLOCK) ON AP.Entity_Key = J.Entity_Key AND AP.Job_Key = J.Job_Key AND AP.RequestCode = @RequestCode
                    LEFT JOIN [AgentDevice] AD WITH (NOLOCK) ON AD.AgentDevice_Key = J.AgentDevice_Key
                WHERE J.Entity_Key = @Entity_Key AND J.[Status] = 0 AND (@OnlyEnabled = 0 OR J.Enabled = 1)
                ORDER BY J.Entity_Key, J.Job_Key";
            // ExecReaderToList opens its own connection, runs the query with these parameters and
            // calls the lambda once per row, so the list comes back in the ORDER BY order.
            return MetadataSystemBase.ExecReaderToList<DSJobStatus>(sql, connectionStrings, r => new DSJobStatus
            {
                Job_Key = r["Job_Key"].ToString(),
                Entity_Key = r["Entity_Key"].ToString(),
                AgentDevice_Key = r["AgentDevice_Key"].ToString(),
                Enabled = Convert.ToInt32(r["Enabled"]).ToString(),
                EnableSchedule = Convert.ToInt32(r["EnableSchedule"]).ToString(),
                Status = r["Status"].ToString(),
                IsOnline = r["IsOnline"].ToString(),
                NextRun = r["NextRun"].ToString(),
                LastRun = r["LastRun"].ToString()
            }, new SqlParameter[] {
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = entityKey },
                new SqlParameter("@TimeZoneLabel", SqlDbType.NVarChar, 50) { Value = timeZoneLabel ?? "" },
                new SqlParameter("@OnlyEnabled", SqlDbType.Bit) { Value = onlyEnabled },
                new SqlParameter("@Running", SqlDbType.Int) { Value = (int)EndStatus.Running },
                new SqlParameter("@RequestCode", SqlDbType.Int) { Value = (int)RefreshProtocol.Agent_Acess },
                new SqlParameter("@RefreshTime", SqlDbType.Int) { Value = EvveRo.RENBELIX.DSConstantArea.AgentDeviceRefreshTime }
            });
        }

        /// <summary>
        /// "RUN" while the job runs; otherwise three letters: schedule S(cheduled) or D(isabled),
        /// job E(nabled) or R(estricted), agent O(nline) or T(urned off).
        /// </summary>
        public static string GetStatusJob3words(DSJobStatus jobStatus)
        {
            // A missing status reads as everything off: schedule disabled, job restricted, agent
            // turned off.
            if (jobStatus == null)
                return "D R T";
            // A running job shows "RUN" whatever its three flags say.
            if (jobStatus.Status == ((int)EndStatus.Running).ToString())
                return "RUN";
            // Only the exact text "0" gives D, so any other value, even an empty string, reads as
            // scheduled, while E and O need exactly "1". For example, EnableSchedule "1", Enabled
            // "0" and IsOnline "1" give "S R O".
            return (jobStatus.EnableSchedule == "0" ? "D" : "S") + " "
                + (jobStatus.Enabled == "1" ? "E" : "R") + " "
                + (jobStatus.IsOnline == "1" ? "O" : "T");
        }
    }

    /// <summary>Progress of the load steps (rows of zLog_ObjectStats) sent to the monitor.</summary>
    public class DSJobProgressNews
    {
        /// <summary>
        /// Steps starts as an empty list, so when the query fails the caller still gets an empty
        /// list and not null.
        /// </summary>
        public List<Dictionary<string, object>> Steps { get; set; } = new List<Dictionary<string, object>>();

        /// <param name="sqlWhere">the condition, built by the caller, of the zLog_ObjectStats rows</param>
        public DSJobProgressNews(string sqlWhere, string connectionStrings)
        {
            // Failures are logged and not thrown, so construction always completes and Steps
            // simply stays empty.
            try
            {
                // sqlWhere is appended after WHERE exactly as given and carries no parameters. An
                // empty or malformed condition makes the statement fail, and that failure goes to
                // the log.
                Steps = MetadataSystemBase.ExecReaderToList<Dictionary<string, object>>(
                    @"SELECT [zLog_ObjectStats_Key], [ObjectID], [ObjectName], [ObjectType], [Step], [Status], [RecCount],
                             [RowsInserted], [RowsUpdated], [RowsDeleted], [DTBegin], [DTEnd], [UpdatedAt]
                      FROM [zLog_ObjectStats] WITH (NOLOCK) WHERE " + sqlWhere,
                    connectionStrings, r =>
                    {
                        // Each row becomes a dictionary keyed by column name.
                        var row = new Dictionary<string, object>();
                        // The loop copies every column the reader returns, so the keys follow the
                        // SELECT list.
                        for (int i = 0; i < r.FieldCount; i++)
                            row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                        // Database nulls are stored as null rather than DBNull.Value, so they
                        // serialize as plain JSON null.
                        return row;
                    });
            }
            catch (Exception ex)
            {
                EvveRo.Default.DSUtilLog("[DS ERROR : 7102] DSJobProgressNews failed.", ex.Message, EvveRo.RENBELIX.DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
            }
        }
    }
    #endregion

    #region Views synchronised between the warehouse and the ETL
    public class ViewObject
    {
        public string ObjectId { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string StatementId { get; set; }
        public string ModifyDate { get; set; }
        public string SQLDW { get; set; }
        public string SQLETL { get; set; }
    }
    #endregion

    #region Export structure (what the user checked in the export tree)
    public class EntityStructure
    {
        public int entity_key { get; set; }
        public string entity_id { get; set; }
        public int user_key { get; set; }
        public string user_name { get; set; }
        public bool ischecked { get; set; }
        /// <summary>
        /// The list starts empty, so sources can be added to a new entity without a null check.
        /// </summary>
        public List<DatasourceStructure> DatasourceStructures { get; set; } = new List<DatasourceStructure>();
    }

    public class DatasourceStructure
    {
        public int datasource_key { get; set; }
        public bool ischecked { get; set; }
        /// <summary>
        /// The list starts empty for the same reason, so objects can be added straight away.
        /// </summary>
        public List<ObjectStructure> ObjectStructures { get; set; } = new List<ObjectStructure>();
    }

    public class ObjectStructure
    {
        public int object_id { get; set; }
        public DSObjectType object_type { get; set; }
        public bool ischecked { get; set; }
    }
    #endregion

    #region Messages
    /// <summary>A DSUtilLog call kept while another one is being written.</summary>
    public class DSLogObject
    {
        public string DSUL_MSN { get; set; }
        public string DSUL_MSN2 { get; set; }
        public string DSUL_MSNTitle { get; set; }
        public int DSUL_Type { get; set; }
        public bool DSUL_WDatabase { get; set; }
        public bool DSUL_Debug { get; set; }
        public bool DSUL_Write { get; set; }
        public bool DSUL_DisplayMessage { get; set; }
        public int TimeAutoClose { get; set; }
        public int Control { get; set; }
    }

    /// <summary>A request sent to the agent service.</summary>
    public class DSMessage
    {
        public long id { get; set; }
        public string type { get; set; }
        public string to { get; set; }
        public string function { get; set; }
        public string parameters { get; set; }
    }

    /// <summary>Answer of an HTTP request: status code, body and error text.</summary>
    public class DSResponse
    {
        public string ResponseCode { get; set; }
        public string ResponseString { get; set; }
        public string ResponseError { get; set; }
    }

    /// <summary>Answer of the monitor websocket.</summary>
    public class DsResponse
    {
    }

    /// <summary>An error returned as JSON in place of a result ("-1" = failed).</summary>
    public class ReturnErrorObject
    {
        public string Code { get; set; }
        public string JsonReturn { get; set; }
    }

    /// <summary>Rows of a preview returned as JSON: Code "1" = rows, "204" = no rows.</summary>
    public class ReturnPreviewObject
    {
        public string Code { get; set; }
        public string JsonReturn { get; set; }

        /// <summary>
        /// The code argument is used only when the table has rows.
        /// </summary>
        public static string CreateReturnJson(DataTable dataTable, string code)
        {
            // Code becomes "204" whenever the table is null or has no rows, whatever code the
            // caller passed. A null table gives JsonReturn "[]", while an empty table gives the
            // serializer's own output for it.
            var preview = new ReturnPreviewObject
            {
                Code = (dataTable == null || dataTable.Rows.Count == 0) ? "204" : code,
                JsonReturn = dataTable == null ? "[]" : JsonConvert.SerializeObject(dataTable)
            };
            // JsonReturn is already JSON text, so this outer serialization escapes it as a string,
            // and a reader must parse twice to reach the rows.
            return JsonConvert.SerializeObject(preview);
        }
    }
    #endregion
}
