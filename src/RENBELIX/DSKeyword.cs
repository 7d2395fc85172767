/*
 * Provides fixed word and character lists as lookup tables. The character lists come from
 * splitting a string into one-character strings through Chars, and the word lists are written out
 * in full. Every list is a static readonly field filled once, when the class is first used. The
 * field cannot be pointed at another list, but the List itself can still be changed, so an item
 * added or removed by any caller is seen by every other user. Chars is a static method that reads
 * no fields, so the field initializers can call it no matter where they appear in the class.
 */
using System.Collections.Generic;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Word and character lists for the password rules, the SQL- and command-injection checks,
    /// the bracketing of column names and the SQL syntax highlighting.
    /// </summary>
    public static class DSKeyword
    {
        #region Password characters

        /// <summary>
        /// Each password class is a list of one-character strings, so a character can be tested
        /// with a plain string lookup; this one holds the 26 capitals A to Z.
        /// </summary>
        public static readonly List<string> PSWUpperChar = Chars("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        public static readonly List<string> PSWLowerChar = Chars("abcdefghijklmnopqrstuvwxyz");
        /// <summary>
        /// Holds the ten digits, each as its own string.
        /// </summary>
        public static readonly List<string> PSWNumberChar = Chars("0123456789");
        /// <summary>
        /// The C# escapes \\ and \" stand for one backslash and one double quote, so the list holds
        /// 32 single-character entries. The space character is not one of them.
        /// </summary>
        public static readonly List<string> PSWSpecialChar = Chars("!@#$%^&*()-_=+[]{}|;:,.<>/?~`\\\"'");

        #endregion

        #region Injection checks

        /// <summary>
        /// Text that must not appear in a value stored by the UI (checked with DSFreeFrom_SQLInjection).</summary>
        public static readonly List<string> SQLInjectionKeyWord = new List<string>
        {
            "--", "/*", "*/", "'", "XP_", "SP_", "EXEC ", "EXECUTE ", "DROP ", "ALTER ", "CREATE ", "TRUNCATE ",
            "INSERT ", "UPDATE ", "DELETE ", "MERGE ", "SELECT ", "UNION ", "GRANT ", "REVOKE ", "SHUTDOWN"
        };

        /// <summary>
        /// Commands a source statement must not run (checked with DSCMDInjection).</summary>
        public static readonly List<string> CMDInjectionKW = new List<string>
        {
            "DROP", "DELETE", "INSERT", "UPDATE", "TRUNCATE", "ALTER", "CREATE", "MERGE", "EXEC", "EXECUTE",
            "GRANT", "REVOKE", "DENY", "SHUTDOWN", "BACKUP", "RESTORE", "DBCC", "KILL", "XP_CMDSHELL", "SP_EXECUTESQL"
        };

        #endregion

        #region Column names that need brackets (DSValidColumn)

        /// <summary>
        /// Entries are upper case, so a lower- or mixed-case name matches only if the caller's
        /// comparison ignores case. "WITHIN GROUP" holds a space and can only equal a name that
        /// contains the same two words. The last row adds common words such as DATE, NAME, TYPE and
        /// STATUS, so columns with those names also count as needing brackets.
        /// </summary>
        public static readonly List<string> ResrvKeyWord = new List<string>
        {
            "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "AUTHORIZATION", "BACKUP", "BEGIN", "BETWEEN", "BREAK",
            "BROWSE", "BULK", "BY", "CASCADE", "CASE", "CHECK", "CHECKPOINT", "CLOSE", "CLUSTERED", "COALESCE",
            "COLLATE", "COLUMN", "COMMIT", "COMPUTE", "CONSTRAINT", "CONTAINS", "CONTAINSTABLE", "CONTINUE",
            "CONVERT", "CREATE", "CROSS", "CURRENT", "CURRENT_DATE", "CURRENT_TIME", "CURRENT_TIMESTAMP",
            "CURRENT_USER", "CURSOR", "DATABASE", "DBCC", "DEALLOCATE", "DECLARE", "DEFAULT", "DELETE", "DENY",
            "DESC", "DISK", "DISTINCT", "DISTRIBUTED", "DOUBLE", "DROP", "DUMP", "ELSE", "END", "ERRLVL", "ESCAPE",
            "EXCEPT", "EXEC", "EXECUTE", "EXISTS", "EXIT", "EXTERNAL", "FETCH", "FILE", "FILLFACTOR", "FOR",
            "FOREIGN", "FREETEXT", "FREETEXTTABLE", "FROM", "FULL", "FUNCTION", "GOTO", "GRANT", "GROUP", "HAVING",
            "HOLDLOCK", "IDENTITY", "IDENTITY_INSERT", "IDENTITYCOL", "IF", "IN", "INDEX", "INNER", "INSERT",
            "INTERSECT", "INTO", "IS", "JOIN", "KEY", "KILL", "LEFT", "LIKE", "LINENO", "LOAD", "MERGE", "NATIONAL",
            "NOCHECK", "NONCLUSTERED", "NOT", "NULL", "NULLIF", "OF", "OFF", "OFFSETS", "ON", "OPEN",
            "OPENDATASOURCE", "OPENQUERY", "OPENROWSET", "OPENXML", "OPTION", "OR", "ORDER", "OUTER", "OVER",
            "PERCENT", "PIVOT", "PLAN", "PRECISION", "PRIMARY", "PRINT", "PROC", "PROCEDURE", "PUBLIC", "RAISERROR",
            "READ", "READTEXT", "RECONFIGURE", "REFERENCES", "REPLICATION", "RESTORE", "RESTRICT", "RETURN",
            "REVERT", "REVOKE", "RIGHT", "ROLLBACK", "ROWCOUNT", "ROWGUIDCOL", "RULE", "SAVE", "SCHEMA",
            "SECURITYAUDIT", "SELECT", "SEMANTICKEYPHRASETABLE", "SEMANTICSIMILARITYDETAILSTABLE",
            "SEMANTICSIMILARITYTABLE", "SESSION_USER", "SET", "SETUSER", "SHUTDOWN", "SOME", "STATISTICS",
            "SYSTEM_USER", "TABLE", "TABLESAMPLE", "TEXTSIZE", "THEN", "TO", "TOP", "TRAN", "TRANSACTION", "TRIGGER",
            "TRUNCATE", "TRY_CONVERT", "TSEQUAL", "UNION", "UNIQUE", "UNPIVOT", "UPDATE", "UPDATETEXT", "USE", "USER",
            "VALUES", "VARYING", "VIEW", "WAITFOR", "WHEN", "WHERE", "WHILE", "WITH", "WITHIN GROUP", "WRITETEXT",
            "DATE", "TIME", "TIMESTAMP", "YEAR", "MONTH", "DAY", "NAME", "TYPE", "STATUS", "VALUE", "LEVEL"
        };

        /// <summary>
        /// First characters that make a name need brackets.</summary>
        public static readonly List<string> StartKeyWord = Chars("0123456789_@#$");

        /// <summary>
        /// Characters that make a name need brackets anywhere in it.</summary>
        public static readonly List<string> SpecialKeyWord = Chars(" -+*/\\%&|^!~=<>()[]{}.,;:'\"?`´");

        #endregion

        #region SQL syntax highlighting

        /// <summary>
        /// Holds 18 single-character operator and punctuation tokens; two-character operators such
        /// as &lt;&gt; or &gt;= have no entry of their own and appear as two separate characters.
        /// </summary>
        public static readonly List<string> SqlMetacharacters = Chars("*+-/%=<>(),;.!&|^~");

        /// <summary>
        /// LEFT and RIGHT are in both this list and ResrvSqlFunction, so the same word fits two
        /// categories; which one a highlighter uses depends on the order in which it tests the
        /// lists.
        /// </summary>
        public static readonly List<string> ResrvSqlKeyWord = new List<string>
        {
            "ADD", "ALTER", "AS", "ASC", "BEGIN", "BREAK", "BY", "CASE", "CHECK", "CLOSE", "COLUMN", "COMMIT",
            "CONSTRAINT", "CONTINUE", "CREATE", "CROSS", "CURSOR", "DATABASE", "DEALLOCATE", "DECLARE", "DEFAULT",
            "DELETE", "DESC", "DISTINCT", "DROP", "ELSE", "END", "EXCEPT", "EXEC", "EXECUTE", "FETCH", "FOR",
            "FOREIGN", "FROM", "FULL", "FUNCTION", "GO", "GOTO", "GROUP", "HAVING", "IDENTITY", "IF", "INDEX",
            "INNER", "INSERT", "INTERSECT", "INTO", "JOIN", "KEY", "LEFT", "MERGE", "NOCOUNT", "OFF", "ON", "OPEN",
            "ORDER", "OUTER", "OVER", "PARTITION", "PIVOT", "PRIMARY", "PRINT", "PROC", "PROCEDURE", "RETURN",
            "RIGHT", "ROLLBACK", "SCHEMA", "SELECT", "SET", "TABLE", "THEN", "TOP", "TRAN", "TRANSACTION",
            "TRIGGER", "TRUNCATE", "UNION", "UNIQUE", "UNPIVOT", "UPDATE", "USE", "VALUES", "VIEW", "WHEN", "WHERE",
            "WHILE", "WITH", "NOLOCK", "ROWLOCK", "UPDLOCK", "OUTPUT", "RAISERROR", "THROW", "TRY", "CATCH"
        };

        /// <summary>
        /// DAY, MONTH and YEAR are also in ResrvKeyWord, which serves bracketing rather than
        /// highlighting, so editing one list does not change the other.
        /// </summary>
        public static readonly List<string> ResrvSqlFunction = new List<string>
        {
            "ABS", "AVG", "CAST", "CEILING", "CHARINDEX", "COALESCE", "CONCAT", "CONVERT", "COUNT", "COUNT_BIG",
            "DATEADD", "DATEDIFF", "DATEFROMPARTS", "DATENAME", "DATEPART", "DAY", "EOMONTH", "FLOOR", "FORMAT",
            "GETDATE", "GETUTCDATE", "ISNULL", "ISNUMERIC", "LAG", "LEAD", "LEFT", "LEN", "LOWER", "LTRIM", "MAX",
            "MIN", "MONTH", "NEWID", "NULLIF", "OBJECT_ID", "PATINDEX", "RANK", "REPLACE", "REPLICATE", "RIGHT",
            "ROUND", "ROW_NUMBER", "RTRIM", "SCHEMA_NAME", "STRING_AGG", "STUFF", "SUBSTRING", "SUM", "SYSDATETIME",
            "TRIM", "TRY_CAST", "TRY_CONVERT", "UPPER", "YEAR", "DENSE_RANK", "NTILE", "IIF", "CHOOSE"
        };

        /// <summary>
        /// These words are also in ResrvKeyWord; the two lists are kept separately.
        /// </summary>
        public static readonly List<string> ResrvSqlOperator = new List<string>
        {
            "AND", "OR", "NOT", "IN", "LIKE", "BETWEEN", "IS", "NULL", "EXISTS", "ALL", "ANY", "SOME"
        };

        /// <summary>
        /// Unlike the other lists, this one mixes case: "sys" and most catalog view names are lower
        /// case, while INFORMATION_SCHEMA is upper case.
        /// </summary>
        public static readonly List<string> SystemObjectKeyWord = new List<string>
        {
            "sys", "INFORMATION_SCHEMA", "sysobjects", "syscolumns", "sysindexes", "objects", "columns", "tables",
            "schemas", "views", "types"
        };

        #endregion

        /// <summary>
        /// Splits the text into one string per UTF-16 char, keeping the order and any duplicates;
        /// an empty argument gives an empty list, and null would make the foreach throw.
        /// </summary>
        private static List<string> Chars(string sChars)
        {
            List<string> list = new List<string>();
            foreach (char c in sChars)
            {
                list.Add(c.ToString());
            }
            return list;
        }
    }
}
