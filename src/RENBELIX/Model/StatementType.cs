namespace EvveRo.RENBELIX.Model
{
    /// <summary>
    /// [Statement].[StatementType]: 0 is a statement read from a view (the older DSStatement tests
    /// the same column against 0).
    /// </summary>
    public enum StatementType
    {
        View = 0
    }
}
