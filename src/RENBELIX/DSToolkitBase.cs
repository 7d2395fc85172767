using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// String and SQL-identifier helpers, called as DSToolkitBase.X(s) or, through using static, as X(s);
    /// the s.X() forms are the string extensions of Default.
    /// </summary>
    public static partial class DSToolkitBase
    {
        #region Source line markers

        /// <summary>
        /// Line number put into log markers: the given marker number, or else the caller's source line.</summary>
        public static int LineNumber(int iMarker = 0, [CallerLineNumber] int iCallerLine = 0)
        {
            return iMarker != 0 ? iMarker : iCallerLine;
        }

        #endregion

        #region Brackets and quotes

        public static string DSBracket(string stringBase) => Default.DSBracket(stringBase);

        public static string DSDualBracket(string stringBase, bool removeAposthrophes = false) => Default.DSDualBracket(stringBase, removeAposthrophes);

        /// <summary>
        /// "[schema].[name]" becomes "schema.name"; with trimSpaces the result is also trimmed.</summary>
        public static string DSUnBracket(string stringBase, bool trimSpaces = true)
        {
            if (string.IsNullOrEmpty(stringBase))
            {
                return string.Empty;
            }
            string result = stringBase.Replace("[", "").Replace("]", "");
            return trimSpaces ? result.Trim() : result;
        }

        public static string DSLowerUnBracket(string stringBase) => DSUnBracket(stringBase).ToLower();

        public static string DSQuotMarks(string stringBase) => Default.DSQuotMarks(stringBase);

        public static string DSUnQuotMarks(string stringBase) => Default.DSUnQuotMarks(stringBase);

        /// <summary>
        /// Apostrophes become acute accents before text is saved or checked for SQL injection.</summary>
        public static string DSWithoutHarps(string stringBase) => string.IsNullOrEmpty(stringBase) ? string.Empty : stringBase.Replace("'", "´");

        /// <summary>
        /// Turns the acute accents of DSWithoutHarps back into apostrophes.</summary>
        public static string DSUnWithoutHarps(string stringBase) => string.IsNullOrEmpty(stringBase) ? string.Empty : stringBase.Replace("´", "'");

        #endregion

        #region Search and split

        public static string DSReplace(string stringBase, string oldChar, string newChar, StringComparison sComparison) => Default.DSReplace(stringBase, oldChar, newChar, sComparison);

        public static int DSCharOccur(string stringBase, char cFind) => string.IsNullOrEmpty(stringBase) ? 0 : stringBase.Count(c => c == cFind);

        /// <summary>
        /// Splits the text on a keyword, in any letter case.</summary>
        public static string[] DSSplitKeyword(string stringBase, string sKeyword)
        {
            if (string.IsNullOrEmpty(stringBase))
            {
                return new string[] { string.Empty };
            }
            if (string.IsNullOrEmpty(sKeyword))
            {
                return new string[] { stringBase };
            }
            return Regex.Split(stringBase, Regex.Escape(sKeyword), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// True when the column expression carries an AS alias.</summary>
        public static bool DSStringContainsAS(string stringBase)
        {
            return !string.IsNullOrEmpty(stringBase) && Regex.IsMatch(stringBase, @"[\s\]\)]AS\s", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns a batch mark that does not occur in the command: the given one, or the first of
        /// its numbered variants the command text does not hold.</summary>
        public static string DSCharMarksBlocks(string sCommand, string sMark)
        {
            string sResult = sMark;
            for (int i = 1; !string.IsNullOrEmpty(sCommand) && sCommand.IndexOf(sResult, StringComparison.OrdinalIgnoreCase) >= 0; i++)
            {
                sResult = sMark.TrimEnd(';') + i + ";";
            }
            return sResult;
        }

        /// <summary>
        /// Turns the comparison and logical operators of a SQL filter into OData $filter operators
        /// (= eq, except after an option such as $filter=); text between apostrophes stays as it is.</summary>
        public static string DSFilterSQLtoOdata(string sFilter)
        {
            if (string.IsNullOrEmpty(sFilter))
            {
                return string.Empty;
            }
            string[] parts = sFilter.Split('\'');
            for (int i = 0; i < parts.Length; i += 2)
            {
                string p = Regex.Replace(parts[i], @"\s*(<>|!=)\s*", " ne ");
                p = Regex.Replace(p, @"\s*>=\s*", " ge ");
                p = Regex.Replace(p, @"\s*<=\s*", " le ");
                p = Regex.Replace(p, @"(?<!\$[A-Za-z]+)(?<=[\w\]\)])\s*=\s*(?=[\w'\[\(\-]|$)", " eq ");
                p = Regex.Replace(p, @"\s*>\s*", " gt ");
                p = Regex.Replace(p, @"\s*<\s*", " lt ");
                parts[i] = Regex.Replace(p, @"\b(AND|OR|NOT)\b", m => m.Value.ToLower(), RegexOptions.IgnoreCase);
            }
            return string.Join("'", parts);
        }

        #endregion
    }
}
