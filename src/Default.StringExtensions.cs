using EvveRo.RENBELIX;

namespace EvveRo
{
    public static partial class Default
    {
        #region String Extension

        // The s.X() forms of the DSToolkitBase helpers that Default has no extension of its own for.
        public static string DSUnBracket(this string stringBase, bool trimSpaces = true) => DSToolkitBase.DSUnBracket(stringBase, trimSpaces);

        public static string DSLowerUnBracket(this string stringBase) => DSToolkitBase.DSLowerUnBracket(stringBase);

        public static int DSCharOccur(this string stringBase, char cFind) => DSToolkitBase.DSCharOccur(stringBase, cFind);

        public static bool DSStringContainsAS(this string stringBase) => DSToolkitBase.DSStringContainsAS(stringBase);

        public static string DSUnWithoutHarps(this string stringBase) => DSToolkitBase.DSUnWithoutHarps(stringBase);

        #endregion
    }
}
