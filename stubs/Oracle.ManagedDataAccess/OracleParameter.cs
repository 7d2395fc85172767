// Stand-in for Oracle.ManagedDataAccess.Client.OracleParameter and OracleParameterCollection
// (ODP.NET managed driver): a named value that OracleCommand hands to Npgsql, matched by name.
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleParameter
    {
        public OracleParameter(string parameterName, OracleDbType oraType)
        {
            ParameterName = parameterName;
            OracleDbType = oraType;
        }

        public string ParameterName { get; set; }

        public OracleDbType OracleDbType { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The System.Data type that ODP.NET pairs with OracleDbType.
        /// </summary>
        public DbType DbType
        {
            // DbType can only be read in this stub, derived from OracleDbType; ODP.NET's
            // OracleParameter also lets it be set, which changes OracleDbType.
            get
            {
                switch (OracleDbType)
                {
                    case OracleDbType.Varchar2: case OracleDbType.NVarchar2: case OracleDbType.Char:
                    case OracleDbType.NChar: case OracleDbType.Clob: case OracleDbType.NClob: case OracleDbType.Long:
                        return DbType.String;
                    case OracleDbType.Date: return DbType.Date;
                    case OracleDbType.TimeStamp: case OracleDbType.TimeStampLTZ: return DbType.DateTime;
                    case OracleDbType.TimeStampTZ: return DbType.DateTimeOffset;
                    case OracleDbType.Int16: return DbType.Int16;
                    case OracleDbType.Int32: return DbType.Int32;
                    case OracleDbType.Int64: return DbType.Int64;
                    case OracleDbType.Decimal: return DbType.Decimal;
                    case OracleDbType.Double: case OracleDbType.BinaryDouble: return DbType.Double;
                    case OracleDbType.Single: case OracleDbType.BinaryFloat: return DbType.Single;
                    case OracleDbType.Byte: return DbType.Byte;
                    case OracleDbType.Boolean: return DbType.Boolean;
                    case OracleDbType.Blob: case OracleDbType.BFile: case OracleDbType.Raw: case OracleDbType.LongRaw:
                        return DbType.Binary;
                    default: return DbType.Object;
                }
            }
        }
    }

    /// <summary>
    /// This stub's collection offers only Add(name, type) and enumeration, without ODP.NET's
    /// indexers, Count, Remove or Clear.
    /// </summary>
    public sealed class OracleParameterCollection : IEnumerable<OracleParameter>
    {
        readonly List<OracleParameter> items = new List<OracleParameter>();

        public OracleParameter Add(string name, OracleDbType dbType)
        {
            var parameter = new OracleParameter(name, dbType);
            items.Add(parameter);
            return parameter;
        }

        public IEnumerator<OracleParameter> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
