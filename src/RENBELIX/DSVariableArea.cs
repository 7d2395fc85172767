/*
 * Holds process-wide static flags and identifiers plus a helper that builds a run of spaces.
 */
using System.Linq;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Summary description for SVariableArea.
    /// </summary>
    public static class DSVariableArea
    {
        public static string DSFSpace(int iSpaces)
        {
            // Counts below 1 are raised to 1, so 0 or -5 both give " " and 3 gives "   ".
            if (iSpaces < 1)
                iSpaces = 1;
            return string.Concat(Enumerable.Repeat(" ", iSpaces));
        }
        public static bool HasDataSourceChange { get; set; } = false;
        public static int? ObjectId { get; set; } = 0;
        public static int? ObjectType { get; set; } = 0;
    }
}
