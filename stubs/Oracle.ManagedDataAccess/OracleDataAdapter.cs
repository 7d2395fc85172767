// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataAdapter (ODP.NET managed driver): fills a
// DataTable from its OracleCommand through an NpgsqlDataAdapter on the PostgreSQL connection.
using System;
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataAdapter : IDisposable
    {
        readonly NpgsqlDataAdapter adapter;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            adapter = new NpgsqlDataAdapter(selectCommand.ToNpgsql());
        }

        public bool ReturnProviderSpecificTypes
        {
            get { return adapter.ReturnProviderSpecificTypes; }
            set { adapter.ReturnProviderSpecificTypes = value; }
        }

        public int Fill(DataTable dataTable)
        {
            return adapter.Fill(dataTable);
        }

        public void Dispose()
        {
            adapter.Dispose();
        }
    }
}
