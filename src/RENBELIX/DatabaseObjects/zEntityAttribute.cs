/*
 * Reads and writes the single [zEntityAttribute] metadata row of an entity. GetZEntityAtribute
 * copies the row into this instance's own properties and returns the same instance, so a caller
 * tells a found row from a missing one by Entity_Key being non-zero. Read failures are logged, not
 * thrown. InsertZEntityAtribute writes the values of the instance it is given through
 * MetaDataSystem.ExecuteNonQuery and only ever adds a row; a row already present for that
 * Entity_Key is left as it is.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// The entity's reporting attributes, one [zEntityAttribute] row of the metadata per
    /// entity: P&amp;L type, first month of the fiscal year, current-year-end value and the
    /// reporting date the zEntity statements use.
    /// </summary>
    public class zEntityAttribute
    {
        public string EntityID { get; set; } = string.Empty;
        public int Entity_Key { get; set; } = 0;
        /// <summary>
        /// These defaults hold only until a row is read; a NULL PnLType or CYE_Value in the row
        /// turns into an empty string, not back into the default.
        /// </summary>
        public string PnLType { get; set; } = "S";
        /// <summary>
        /// Falls back to 1 both before any read and when the column is NULL.
        /// </summary>
        public int FYrStart_Int2 { get; set; } = 1;
        public string CYE_Value { get; set; } = string.Empty;
        public int ReportingDateSelection { get; set; } = 0;

        /// <summary>
        /// Fills this object from the entity's row and returns it; without a row Entity_Key stays 0.</summary>
        public zEntityAttribute GetZEntityAtribute(int iEntity_Key)
        {
            // Cleared first so that a missing row, or a failure before the read, leaves 0 as the
            // miss signal; the other properties keep whatever values they had before the call.
            Entity_Key = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(MetaDataSystem.ConnectionStrings))
                using (SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 [EntityID],[Entity_Key],[PnLType],[FYrStart_Int2],[CYE_Value],[ReportingDateSelection]
                                FROM [zEntityAttribute] WITH (NOLOCK) WHERE [Entity_Key] = @Entity_Key", conn))
                {
                    cmd.CommandTimeout = MetaDataSystem.SQLCommandTimeoutShortSeconds;
                    cmd.Parameters.Add(new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = iEntity_Key });
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // TOP 1 with a single Read means only one row is used even if several
                        // share the key; with no ORDER BY, which one is not fixed.
                        if (reader.Read())
                        {
                            // DBNull.ToString() yields an empty string, so NULL text columns
                            // become empty rather than null, and Trim drops any CHAR padding.
                            EntityID = reader["EntityID"].ToString().Trim();
                            Entity_Key = reader["Entity_Key"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Entity_Key"]);
                            PnLType = reader["PnLType"].ToString().Trim();
                            FYrStart_Int2 = reader["FYrStart_Int2"] == DBNull.Value ? 1 : Convert.ToInt32(reader["FYrStart_Int2"]);
                            CYE_Value = reader["CYE_Value"].ToString().Trim();
                            ReportingDateSelection = reader["ReportingDateSelection"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ReportingDateSelection"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure (connection, timeout, conversion) is logged as ZEA 0001 and
                // swallowed; fields assigned before the failing step keep their new values.
                Default.DSUtilLog("[DS ERROR : ZEA 0001] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }
            return this;
        }

        /// <summary>
        /// Writes the attributes as the entity's row, unless the entity already has one.</summary>
        public void InsertZEntityAtribute(zEntityAttribute attribute)
        {
            SqlParameter[] paramCollection =
            {
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 100) { Value = attribute.EntityID ?? string.Empty },
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = attribute.Entity_Key },
                new SqlParameter("@PnLType", SqlDbType.Char, 1) { Value = attribute.PnLType ?? string.Empty },
                new SqlParameter("@FYrStart_Int2", SqlDbType.Int) { Value = attribute.FYrStart_Int2 },
                new SqlParameter("@CYE_Value", SqlDbType.NVarChar, 50) { Value = attribute.CYE_Value ?? string.Empty },
                new SqlParameter("@ReportingDateSelection", SqlDbType.Int) { Value = attribute.ReportingDateSelection },
            };
            // The existence check leaves an existing row untouched instead of updating it;
            // UpdatedAt and CreatedAt both get the server's current time.
            MetaDataSystem.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM [zEntityAttribute] WHERE Entity_Key = @Entity_Key)
                                       INSERT INTO [zEntityAttribute] ([EntityID],[Entity_Key],[PnLType],[FYrStart_Int2],[CYE_Value],[ReportingDateSelection],[UpdatedAt],[CreatedAt])
                                               VALUES (@EntityID,@Entity_Key,@PnLType,@FYrStart_Int2,@CYE_Value,@ReportingDateSelection,getdate(),getdate())",
                MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, paramCollection, false);
        }
    }
}
