namespace EvveRo.RENBELIX.Constants
{
    /// <summary>
    /// Statement load types the mapping log names: Replace (2) and Upsert (3), as RefreshControl
    /// numbers Work_JobType.
    /// </summary>
    public enum eDSLoadType
    {
        LTRepl = 2,
        LTUpsert = 3
    }
}
