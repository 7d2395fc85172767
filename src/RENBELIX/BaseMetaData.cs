using System.Runtime.CompilerServices;
using System.Text;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Base of the per-source *MetaData readers: puts the tables they read into a GenericRoot
    /// (keyed by the table name without brackets) and builds the select line of each table.
    /// </summary>
    public class BaseMetaData
    {
        #region Helpers the readers call unqualified

        protected static int LineNumber(int iMarker = 0, [CallerLineNumber] int iCallerLine = 0) => DSToolkitBase.LineNumber(iMarker, iCallerLine);

        protected static string DSUnBracket(string stringBase, bool trimSpaces = true) => DSToolkitBase.DSUnBracket(stringBase, trimSpaces);

        protected static string DSLowerUnBracket(string stringBase) => DSToolkitBase.DSLowerUnBracket(stringBase);

        #endregion

        /// <summary>
        /// Adds the table to the root, replacing one of the same name, and returns its key
        /// ("schema.name" without brackets).</summary>
        public static string InsertTableInRoot(GenericRoot root, DsTable table)
        {
            string sKey = DSToolkitBase.DSUnBracket(string.IsNullOrEmpty(table.showName) ? table.name : table.showName, false);
            root.tables[sKey] = table;
            return sKey;
        }

        /// <summary>
        /// Sets the statement of the table to a SELECT of all its fields.</summary>
        public static GenericRoot BuildSelectCommandLine(GenericRoot root, string sTableKey)
        {
            if (root == null || string.IsNullOrEmpty(sTableKey) || !root.tables.ContainsKey(sTableKey))
            {
                return root;
            }
            DsTable table = root.tables[sTableKey];
            StringBuilder sbCmdLine = new StringBuilder();
            sbCmdLine.AppendLine("SELECT ");
            if (Default.vStatement_Sort)
            {
                table.fields.Sort();
            }
            foreach (DsField column in table.fields)
            {
                sbCmdLine.AppendLine("          [" + DSToolkitBase.DSUnBracket(column.name, false) + "],");
            }
            string strSql = table.fields.Count > 0 ? sbCmdLine.ToString().Trim().TrimEnd(',') : "SELECT *";
            string sTable = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";
            table.statement = DSToolkitBase.DSDualBracket(strSql + "\r\n  FROM \r\n          " + sTable, false).Replace("[dbo].", string.Empty);
            return root;
        }

        /// <summary>
        /// Builds the select line of every table of the root.</summary>
        public static GenericRoot BuildSelectCommandLine(GenericRoot root)
        {
            if (root != null)
            {
                foreach (string sTableKey in new System.Collections.Generic.List<string>(root.tables.Keys))
                {
                    BuildSelectCommandLine(root, sTableKey);
                }
            }
            return root;
        }

        /// <summary>
        /// Puts the columns mapped for a statement into the root as the fields of its table, when
        /// the source catalog is not read again.</summary>
        public static GenericRoot GetTablesFromStatement(GenericRoot root, DSStatement stmCurr, string sTableName, int iDataSourceTypeID)
        {
            if (root == null || stmCurr == null || string.IsNullOrEmpty(sTableName))
            {
                return root;
            }
            string sKey = DSToolkitBase.DSUnBracket(sTableName, false);
            if (!root.tables.TryGetValue(sKey, out DsTable table))
            {
                string[] parts = sKey.Split('.');
                table = new DsTable
                {
                    name = parts[parts.Length - 1],
                    schema = parts.Length > 1 ? parts[parts.Length - 2] : string.Empty
                };
                table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";
                root.tables[sKey] = table;
            }
            table.fields.Clear();
            table.key.PropertyRef.Clear();
            foreach (DSStatementColumns column in stmCurr.vStamentColumnsList)
            {
                string sType = column.TargetType ?? column.SourceType ?? string.Empty;
                int iSize = sType.IndexOf('(');
                DsField field = new DsField
                {
                    name = column.SourceColumnName,
                    type = sType,
                    size = iSize >= 0 ? sType.Substring(iSize + 1).TrimEnd(')') : string.Empty,
                    sourceType = column.SourceType,
                    isPk = column.SourcePK,
                    PkOrder = column.SourcePKSequence
                };
                table.fields.Add(field);
                if (field.isPk && !table.key.PropertyRef.ContainsKey(field.PkOrder))
                {
                    table.key.PropertyRef.Add(field.PkOrder, field.name);
                }
            }
            return BuildSelectCommandLine(root, sKey);
        }
    }
}
