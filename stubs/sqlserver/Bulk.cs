// Stand-in for SQL Server: the bulk load that SqlBulkCopy sends (its metadata probe, "insert bulk", the BulkLoad rows).
namespace EvveRo.Stubs.SqlServer;

partial class Session
{
    public bool Bulk(string sql) => false;
    void BulkCollations(string table) { throw new TsqlError(50000, "bulk load is not supported by the stand-in yet"); }
    public void BulkLoad(byte[] data) { Out.Message(true, 50000, 1, 16, "bulk load is not supported by the stand-in yet"); Out.Done(0xFD, 2, 0, 0); }
}
