/*
 * Loads one entity's analytics refresh token, together with the URL and user of the analytics
 * server it is linked to, in a single SQL query against the metadata database. PopulateAnalytics
 * opens its own connection and binds the key as an INT parameter. It copies the first row's three
 * columns into a new instance and returns that instance even when no row matched.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX.DatabaseObjects.Model
{
    /// <summary>
    /// The analytics settings of an entity: [AnalyticsSettings] with the server its
    /// [AnalyticsBPISettings] row points at in [AnalyticsServer].
    /// </summary>
    public class AnalyticsSettings
    {
        public int Analytics_Key { get; set; }
        public string AnalyticsServerURL { get; set; }
        public string AnalyticsServerUser { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// Reads the settings of one Analytics_Key; the values stay null when no row matches.
        /// </summary>
        public static AnalyticsSettings PopulateAnalytics(int analyticsKey)
        {
            // The key is set before the query runs, so the returned object carries it even when no
            // row is found.
            AnalyticsSettings analytics = new AnalyticsSettings { Analytics_Key = analyticsKey };
            // Both joins are LEFT joins, so a settings row with no BPI link or no server still
            // comes back, with a null URL and user.
            using (SqlConnection connection = new SqlConnection(MetaDataSystem.ConnectionStrings))
            using (SqlCommand command = new SqlCommand(@"SELECT TOP 1 s.[RefreshToken], v.[AnalyticsServerURL], v.[AnalyticsServerUsername]
                                                        FROM [AnalyticsSettings] s WITH (NOLOCK)
                                                        LEFT JOIN [AnalyticsBPISettings] b WITH (NOLOCK) ON b.[Analytics_Key] = s.[Analytics_Key]
                                                        LEFT JOIN [AnalyticsServer] v WITH (NOLOCK) ON v.[AnalyticsServer_Key] = b.[AnalyticsServer_Key]
                                                        WHERE s.[Analytics_Key] = @Analytics_Key", connection))
            {
                command.Parameters.Add(new SqlParameter("@Analytics_Key", SqlDbType.Int) { Value = analyticsKey });
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Each column is checked for DBNull first because the left joins can yield
                        // nulls, and GetString would throw on one.
                        analytics.RefreshToken = reader.IsDBNull(0) ? null : reader.GetString(0);
                        analytics.AnalyticsServerURL = reader.IsDBNull(1) ? null : reader.GetString(1);
                        // The column is AnalyticsServerUsername but it lands in
                        // AnalyticsServerUser.
                        analytics.AnalyticsServerUser = reader.IsDBNull(2) ? null : reader.GetString(2);
                    }
                }
            }
            return analytics;
        }
    }
}
