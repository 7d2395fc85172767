namespace EvveRo.RENBELIX
{
    /// <summary>
    /// DSUtilLog type of a failure while reading the objects of a source: an error (type 1).
    /// </summary>
    public static class LogTypes
    {
        public const int ObjectName = 1;
    }

    /// <summary>
    /// DSMain edit modes: All is the mode with nothing being edited (Editmode 0).
    /// </summary>
    public enum EditMode
    {
        All = 0
    }
}
