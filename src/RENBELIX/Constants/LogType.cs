namespace EvveRo.RENBELIX.Constants
{
    /// <summary>
    /// DSUtilLog types of the mapping's transformation log: TL_TypeError is an error (type 1).
    /// </summary>
    public enum LogType
    {
        TL_TypeError = 1
    }
}
