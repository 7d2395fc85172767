namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Activity and request codes handed to DSSocket.StartProtocol: Monitor is the Add_Activity
    /// that opens the progress monitor (1); AddRefreshDataSourceLista is the RequestCode of a
    /// data source refresh in DealingProtocol (7, as DSDatasource.UpdateDatasource writes it).
    /// </summary>
    public enum Add_Activity_Code
    {
        Monitor = 1,
        AddRefreshDataSourceLista = 7
    }
}
