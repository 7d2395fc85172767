namespace EvveRo.RENBELIX.Constants
{
    /// <summary>
    /// Data source types the mapping compares against vDataSource_TypeID.
    /// </summary>
    public enum eDSDataSourceType
    {
        Excel = DataSource_Type.EXCEL
    }
}
