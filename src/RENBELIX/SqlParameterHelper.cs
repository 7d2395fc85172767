/*
 * Creates fresh SqlParameter objects from existing ones, so the copies can be added to another
 * command; a SqlParameter already held by one SqlParameterCollection is rejected by a second. Both
 * overloads copy name, value, type, size, direction, nullability, precision, scale and source
 * mapping into a new array of the same length and order.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    public class SqlParameterHelper
    {
        /// <summary>
        /// SqlParameter properties not listed keep their defaults. An empty list gives an empty
        /// array.
        /// </summary>
        public static SqlParameter[] ConvertToSqlParameterArray(List<SqlParameter> parameters)
        {
            SqlParameter[] sqlParameterArray = new SqlParameter[parameters.Count];

            for (int i = 0; i < parameters.Count; i++)
            {
                var copy = parameters[i];
                // SqlDbType is set after the constructor, so the original's declared type replaces
                // any type inferred from Value.
                sqlParameterArray[i] = new SqlParameter(copy.ParameterName, copy.Value)
                {
                    SqlDbType = copy.SqlDbType,
                    Size = copy.Size,
                    Direction = copy.Direction,
                    IsNullable = copy.IsNullable,
                    Precision = copy.Precision,
                    Scale = copy.Scale,
                    SourceColumn = copy.SourceColumn,
                    SourceVersion = copy.SourceVersion
                };
            }

            return sqlParameterArray;
        }

        /// <summary>
        /// Same copy as the list overload, collected in a list and then turned into a new array,
        /// never the one passed in.
        /// </summary>
        public static SqlParameter[] ConvertToSqlParameterArray(SqlParameter[] parameters)
        {
            List<SqlParameter> sqlParameterArray = [];

            for (int i = 0; i < parameters.Length; i++)
            {
                var copy = parameters[i];
                sqlParameterArray.Add(new SqlParameter(copy.ParameterName, copy.Value)
                {
                    SqlDbType = copy.SqlDbType,
                    Size = copy.Size,
                    Direction = copy.Direction,
                    IsNullable = copy.IsNullable,
                    Precision = copy.Precision,
                    Scale = copy.Scale,
                    SourceColumn = copy.SourceColumn,
                    SourceVersion = copy.SourceVersion
                });
            }

            return sqlParameterArray.ToArray();
        }
    }
}
