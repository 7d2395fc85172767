// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace ds.tools.lib
{
    /// <summary>Copies a data source of the entity.</summary>
    public static class DSClone
    {
        /// <summary>
        /// Inserts a copy of the data source row (every column but the identity) and returns the
        /// new key; 0 when the source is not found.
        /// </summary>
        public static int CloneDatabase(int entityKey, int dataSourceKey, string connectionStrings)
        {
            return MetadataSystemBase.ExecuteScalar(
                @"DECLARE @Columns nvarchar(max) = STUFF((SELECT ',' + QUOTENAME(c.name) FROM sys.columns c
                        WHERE c.object_id = OBJECT_ID('[DataSource]') AND c.is_identity = 0 AND c.is_computed = 0
                        ORDER BY c.column_id FOR XML PATH('')), 1, 1, '');
                  DECLARE @Sql nvarchar(max) = N'INSERT INTO [DataSource] (' + @Columns + N') SELECT ' + @Columns +
                        N' FROM [DataSource] WHERE [DataSource_Key] = @DataSource_Key AND [Entity_Key] = @Entity_Key;
                          SELECT COALESCE(CAST(SCOPE_IDENTITY() AS int), 0);';
                  EXEC sp_executesql @Sql, N'@DataSource_Key int, @Entity_Key int', @DataSource_Key = @DataSource_Key, @Entity_Key = @Entity_Key;",
                connectionStrings, new SqlParameter[] {
                    new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = dataSourceKey },
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = entityKey }
                });
        }
    }

    /// <summary>Next start of a scheduled job.</summary>
    public static class DSCalcNextRun
    {
        /// <summary>
        /// The first start at or after timeNow. interval: D = every repeatEvery days (with, on those days,
        /// a repeat every recurEvery minutes for duration hours), W = on the days set in weekly
        /// (7 flags, Monday first), M = on the days set in daily (31 flags) of the months set in
        /// monthly (12 flags), O = once. Null when there is none.
        /// </summary>
        /// <param name="connectionStrings">the metadata database; the rules need no query</param>
        public static DateTime? CalculeNextRun(string connectionStrings, string interval, int repeatEvery, string daily, string weekly, string monthly,
            int recurEvery, int duration, DateTime startAt, DateTime timeNow)
        {
            TimeSpan timeOfDay = startAt.TimeOfDay;
            switch ((interval ?? "D").Trim().ToUpper())
            {
                case "O":
                    return startAt >= timeNow ? startAt : (DateTime?)null;
                case "W":
                    return FirstDay(startAt, timeNow, 7 * 53, day =>
                        Flag(weekly, ((int)day.DayOfWeek + 6) % 7)
                        && (repeatEvery <= 1 || ((day - startAt.Date).Days / 7) % repeatEvery == 0));
                case "M":
                    bool anyMonth = (monthly ?? "").Contains('1');
                    bool anyDay = (daily ?? "").Contains('1');
                    return FirstDay(startAt, timeNow, 366 * 2, day =>
                        (!anyMonth || Flag(monthly, day.Month - 1))
                        && (anyDay ? Flag(daily, day.Day - 1) : day.Day == startAt.Day));
                default:
                    int step = Math.Max(1, repeatEvery);
                    int daysFromStart = Math.Max(0, (timeNow.Date - startAt.Date).Days);
                    DateTime day0 = startAt.Date.AddDays(daysFromStart - daysFromStart % step);
                    for (DateTime day = day0; day <= day0.AddDays(step); day = day.AddDays(step))
                    {
                        for (int minutes = 0; ; minutes += recurEvery)
                        {
                            DateTime candidate = day + timeOfDay + TimeSpan.FromMinutes(minutes);
                            if (candidate >= timeNow && candidate >= startAt)
                                return candidate;
                            if (recurEvery <= 0 || minutes + recurEvery > duration * 60)
                                break;
                        }
                    }
                    return null;
            }
        }

        private static bool Flag(string flags, int index)
        {
            return flags != null && index < flags.Length && flags[index] == '1';
        }

        private static DateTime? FirstDay(DateTime startAt, DateTime timeNow, int days, Func<DateTime, bool> isRunDay)
        {
            DateTime first = timeNow.Date > startAt.Date ? timeNow.Date : startAt.Date;
            for (int i = 0; i <= days; i++)
            {
                DateTime candidate = first.AddDays(i) + startAt.TimeOfDay;
                if (candidate >= timeNow && isRunDay(candidate.Date))
                    return candidate;
            }
            return null;
        }
    }

    /// <summary>OAuth 2.0 for OData sources.</summary>
    public static class ODataControlUtils
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// The access token of the service: a password grant (user and password, with the client
        /// id and secret) sent to the token endpoint, which is the given URL when it names one,
        /// else "/oauth2/token" of the service's host.
        /// </summary>
        public static async Task<string> GetBearerTokenAsync(string url, string userName, string password, string clientId, string clientSecret)
        {
            var serviceUri = new Uri(url.Trim());
            Uri tokenUri = serviceUri.AbsolutePath.ToLower().Contains("token") ? serviceUri : new Uri(serviceUri, "/oauth2/token");
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", string.IsNullOrEmpty(userName) ? "client_credentials" : "password"),
                new KeyValuePair<string, string>("client_id", clientId ?? ""),
                new KeyValuePair<string, string>("client_secret", clientSecret ?? "")
            };
            if (!string.IsNullOrEmpty(userName))
            {
                form.Add(new KeyValuePair<string, string>("username", userName.Trim()));
                form.Add(new KeyValuePair<string, string>("password", password ?? ""));
            }
            using (var response = await client.PostAsync(tokenUri, new FormUrlEncodedContent(form)))
            {
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"Token request failed ({(int)response.StatusCode}): {body}");
                return (string)JObject.Parse(body)["access_token"];
            }
        }
    }
}
