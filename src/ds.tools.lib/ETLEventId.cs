namespace ds.tools.lib
{
    /// <summary>
    /// Log event codes passed as DSUtilLog's type (Default.SetDataWarehouse); as in Enums.cs, the
    /// numbers are the order they are listed in.
    /// </summary>
    public enum ETLEventId { WMIInvalidParameter }
}
