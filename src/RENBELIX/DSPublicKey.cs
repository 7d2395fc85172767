namespace EvveRo.RENBELIX
{
    /// <summary>
    /// A row of the metadata's [PublicKey] table: download address and key of a component
    /// (the ETL+ executables, the agent service, the web API), keyed by its alias.
    /// </summary>
    public class DSPublicKey
    {
        public string Alias { get; set; } = string.Empty;
        public string URL { get; set; } = string.Empty;
        public string PublicKey { get; set; } = string.Empty;
    }
}
