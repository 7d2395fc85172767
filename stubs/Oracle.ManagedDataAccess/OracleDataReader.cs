// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataReader (ODP.NET managed driver): reads the
// rows of an NpgsqlDataReader. Its schema table is Npgsql's, with ProviderType holding the
// OracleDbType of each column and integer columns given the precision of the Oracle NUMBER that
// holds them, as ODP.NET reports them.
using System;
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : IDisposable
    {
        readonly NpgsqlDataReader reader;

        internal OracleDataReader(NpgsqlDataReader npgsqlReader)
        {
            reader = npgsqlReader;
        }

        /// <summary>
        /// This stub offers only reading by column name, while ODP.NET's reader also has ordinal
        /// access and typed getters.
        /// </summary>
        public object this[string name] => reader[name];

        public bool Read()
        {
            return reader.Read();
        }

        public DataTable GetSchemaTable()
        {
            DataTable schema = reader.GetSchemaTable();
            schema.Columns.Remove("ProviderType");
            schema.Columns.Add("ProviderType", typeof(int));
            foreach (DataRow column in schema.Rows)
            {
                string pgType = column["DataTypeName"].ToString();
                OracleDbType oraType;
                switch (pgType)
                {
                    case "smallint": oraType = OracleDbType.Int16; Number(column, 5); break;
                    case "integer": oraType = OracleDbType.Int32; Number(column, 10); break;
                    case "bigint": oraType = OracleDbType.Int64; Number(column, 19); break;
                    case "numeric": oraType = OracleDbType.Decimal; break;
                    case "real": case "double precision": oraType = OracleDbType.Double; break;
                    // A varchar whose ColumnSize is not above 0 is reported as Clob, matching the
                    // CLOB that all_tab_cols shows for a varchar without a length.
                    case "character varying": oraType = Convert.ToInt32(column["ColumnSize"]) > 0 ? OracleDbType.Varchar2 : OracleDbType.Clob; break;
                    case "character": oraType = OracleDbType.Char; break;
                    case "date": oraType = OracleDbType.Date; break;
                    case "timestamp without time zone": oraType = OracleDbType.TimeStamp; break;
                    case "timestamp with time zone": oraType = OracleDbType.TimeStampTZ; break;
                    case "boolean": oraType = OracleDbType.Boolean; break;
                    case "bytea": oraType = OracleDbType.Blob; break;
                    default: oraType = OracleDbType.Clob; break;
                }
                column["ProviderType"] = (int)oraType;
            }
            return schema;
        }

        static void Number(DataRow column, int precision)
        {
            column["NumericPrecision"] = precision;
            column["NumericScale"] = 0;
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
