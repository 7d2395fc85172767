/*
 * Models one extraction statement of a data source: its SQL text, its source and target names, its
 * load options and its list of mapped columns, and works out which source table the statement
 * reads. GetOriginalTableFromStatement prefers the stored table name; otherwise it builds
 * schema.table and falls back to PolishingName, which cuts a name out of the SQL text and writes
 * the schema and table it finds back onto the statement. ConvertSTCinSC and
 * ConvertStmColListinTable reshape the column text and the column list, while
 * InsertFieldsInStmColList adds metadata fields as new columns and rebuilds
 * vStatement_LoadPKColumns. Several paths read and write shared Default state, such as
 * dicDataSource, ChangLstColumn, ConvetColumn and vEntity_Key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using System.Data.Common;
using MySql.Data.MySqlClient;
using Npgsql;
using ds.tools.lib; 
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using static System.Net.Mime.MediaTypeNames;

namespace EvveRo.RENBELIX.Model {
    public class DSStatement {

        public int vStatement_Key { get; set; }
        public int vStatement_ID { get; set; }

        public
        int vStatement_Entity_Key { get; set; }
        public int vStatement_StatementType { get; set; }

        public int vStatement_DataSource_Key { get; set; }

        public string vStatement_Name_Statement { get; set; }
        private string _Statement_SQLStatement = "";
        /// <summary>
        /// Reads strip every trailing semicolon, so 'SELECT 1;;' reads as 'SELECT 1' while the
        /// stored text keeps them. Assigning null makes later reads throw NullReferenceException.
        /// </summary>
        public string vStatement_SQLStatement
        {
            get  {   return _Statement_SQLStatement.TrimEnd(';'); }
            set  {    _Statement_SQLStatement = value;  }
        }
        public string vStatement_SQLStatement_Light { get; set; }
        public string vStatementVersion { get; set; }
        public string vStatement_DsTableName { get; set; }

        public string vStatement_DsSchemaName { get; set; }
        public string vStatement_Option { get; set; }
        public string vStatement_Value { get; set; }
        public string vStatement_SourceTargetColumns { get; set; }
     
        public string LastDataRefreshAt { get; set; } = "";
        public string vStatement_LoadFunction { get; set; } 
        public string vStatement_LoadType { get; set; } 
        public string vStatement_LoadPKColumns { get; set; }
        public string WorkMappingColumns_SourcePK { get; set; }
        public string ActiveFilterColumnsName { get; set; }
        public string ReplaceFilterColumnsName { get; set; }
        public string UpsertFilterColumnsName { get; set; }
        public string TablesAssociates { get; set; } = string.Empty;
        public string TargetTableName { get; set; } = string.Empty;
        public string TargetSchemaName { get; set; } = string.Empty;
        public string Work_TargetSchemaName { get; set; } = string.Empty;
        public string LoadOperatorDelta { get; set; }
        public string LoadConstantDelta { get; set; }

        public bool Work_UI_IsEditing { get; set; }
        public bool BulkCopyColumnMappings { get;set; } 
        public bool Work_UI_IsStructModify { get; set; }
        public string Work_LoadType { get; set; }
        public bool Work_Ctrl_ColumnReset { get; set; }

        public string Work_LoadFinalStructureinDW { get; set; } = string.Empty;
        public string Work_LoadTempStructure { get; set; } = string.Empty;
        public string Work_LoadInsertColumns { get; set; } = string.Empty;
        public string Work_LoadTMP2FinalTransformations { get; set; } = string.Empty;
        public string Work_LoadPKColumns { get; set; } = string.Empty;
        public string Work_DeltaColumnCntrl { get; set; } = string.Empty;
        public string Work_CtrlColumnSList { get; set; } = string.Empty;

        public bool Work_Ctrl_Remapping { get; set; }
        public bool Work_Ctrl_RemapReset { get; set; }
        public int Work_Ctrl_isFreeze { get; set; }
        public int Work_LoadRowCount { get; set; }
        public int Work_TotalRowCount { get; set; }
        public string Work_LoadStatement { get; set; } = string.Empty;
        public string Work_StatementTemp { get; set; } = string.Empty;
        public int Work_RefreshStep { get; set; }

        public int ObjectStats_Key { get; set; } 
        public int vStatement_ObjectType { get; set; } = 1;
        public string vStatement_Tag { get; set; }
        public bool vStatement_TagIn { get; set; }
        public string vStatement_RowMetadata { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so the methods below can loop over it and call
        /// FindIndex on it without a null check.
        /// </summary>
        public List<DSStatementColumns> vStamentColumnsList { get; set; } = new List<DSStatementColumns>();
        public List<string> Work_CtrlColumnName { get; set; } = new List<string>();
        public List<string> Work_CtrlColumnType { get; set; } = new List<string>();

        #region Deep Copy
        /// <summary>
        /// Makes a deep copy of this <see cref="DSStatement"/>.
        /// </summary>
        /// <returns>Copy of this instance</returns>
        public DSStatement DeepCopy()
        {
            // MemberwiseClone copies every field, so value fields and strings are independent. The
            // list references, including Work_CtrlColumnName and Work_CtrlColumnType, still point
            // at the original's lists unless they are replaced as below.
            DSStatement loc_Return = (DSStatement)this.MemberwiseClone();


            // new List<> with append of new objetcts.
            loc_Return.vStamentColumnsList = new List<DSStatementColumns>();
            // Each column goes through the copy constructor, so edits to a copied column do not
            // reach the original. ToList loops over a snapshot of the list.
            foreach (DSStatementColumns stc in vStamentColumnsList.ToList())
            {
                loc_Return.vStamentColumnsList.Add(new DSStatementColumns(stc));
            }

            return loc_Return;
        }
        #endregion
        /// <summary>
        /// Get the table name of the table in the source database.
        /// Produces the following names, in priority order.
        /// 1st - [schema.table from DF_Show]
        /// 2nd - [scan of the last Query.FROM] -> 
        /// 3rd - [statement name]
        /// </summary>
        /// <param name="stmCurr"></param>
        /// <returns></returns>
        public static string GetOriginalTableFromStatement (DSStatement stmCurr)
        {
            // [schema.table from DF_Show]
            if (!string.IsNullOrEmpty(stmCurr.vStatement_DsTableName)) { return DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName ); }

            // The early return above leaves vStatement_DsTableName null or empty here. This line
            // therefore yields either '' (no schema or 'dbo') or a schema with a trailing dot,
            // such as 'sales.'.
            string origTable = ( string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) || stmCurr.vStatement_DsSchemaName.ToLower() == "dbo" ? "" : stmCurr.vStatement_DsSchemaName+ ".") + stmCurr.vStatement_DsTableName;
            // dicDataSource must hold the statement's data source key, or this lookup throws
            // KeyNotFoundException. For type 2 this always empties the name, since the text built
            // above can never end in ']'.
            if (!origTable.StartsWith("[") || !origTable.EndsWith("]") ) {             if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == 2) {        origTable = string.Empty;             }                 }
            

            // Whatever the source type, only an empty name is replaced from the SQL text here. A
            // type 7 value such as 'sales.' is kept.
            if (string.IsNullOrEmpty(origTable)|| Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == 2 || Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == 7)
            {
                if (string.IsNullOrEmpty(origTable))
                {
                    origTable = PolishingName(stmCurr);
                }

                  
            }

            // PolishingName writes the parsed schema and table back onto stmCurr, so this check
            // can pass even though the table name was empty on entry. For a bracketed stored name,
            // the bracketed, upper-cased load statement must contain the bracketed name; otherwise
            // the name is parsed again.
            if (!string.IsNullOrEmpty(stmCurr.Work_LoadStatement) && !string.IsNullOrEmpty(stmCurr.vStatement_DsTableName) && Default.DSValidColumn(stmCurr.vStatement_DsTableName).Contains("["))
            {
                if (!DSToolkitBase.DSBracket(stmCurr.Work_LoadStatement.ToUpper()).Contains(DSToolkitBase.DSBracket(origTable.ToUpper())))
                {
                    origTable = PolishingName(stmCurr);
                }
            }
            else if (!string.IsNullOrEmpty(stmCurr.Work_LoadStatement) && !string.IsNullOrEmpty(stmCurr.vStatement_DsTableName) && !Default.DSValidColumn(stmCurr.vStatement_DsTableName).Contains("["))
            {
                // An unbracketed name must appear in the lower-cased, unbracketed load statement
                // with a space on each side. A name at the very end of the text has no trailing
                // space, so it fails this test and triggers a reparse.
                if (!DSToolkitBase.DSLowerUnBracket(stmCurr.Work_LoadStatement).Contains(" " + DSToolkitBase.DSLowerUnBracket(origTable) + " "))
                {
                    origTable = PolishingName(stmCurr);
                }
            }
                // [scan last FROM]
                if (string.IsNullOrEmpty(origTable) )
            {
               // Reached only when every earlier step left the name empty. The data source's
               // output schema is worked out by DSWhatIsMySchemaName and stored in the shared
               // dicDataSource entry the first time it is empty, so later statements of that
               // source reuse it. The statement name is the last fallback, so schema 'stage' and
               // statement 'Orders' give 'stage.Orders'.
               origTable = PolishingName(stmCurr);
                if (string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Out_Schema))
                {
                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Schema) ? Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Schema.ToString().Trim() : "");
                }
                string schema = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Out_Schema;
                if (string.IsNullOrEmpty(origTable)) 
                {origTable = stmCurr.vStatement_Name_Statement;}
                origTable = (string.IsNullOrEmpty(schema) ? "" : schema + ".") + origTable;
                
            }

            // [Remove Brackets]
            return DSToolkitBase.DSUnBracket( origTable);
        }

        /// <summary>
        /// Remove the feildlist from the SELECT statement.
        /// Delimits the name in the FROM clausule
        /// Remove the WHERE clausule
        /// Reclean and remove Brackets.
        /// </summary>
        /// <returns></returns>
        public static string PolishingName(DSStatement stmCurr)
        {
            string origTable = string.Empty;
            #region var origTable = stmCurr...


            // Uses the stored light SQL when present and otherwise builds it with Light_Statement
            // from vStatement_SQLStatement. It then passes the text through TruncateBeforeWord
            // with UNION, WHERE, HAVING, GROUP BY, ORDER BY and ' JOIN' in that order, and finally
            // through TruncateAfterWord with FROM.
            origTable = RENBELIXMapping.TruncateAfterWord(RENBELIXMapping.TruncateBeforeWord(RENBELIXMapping.TruncateBeforeWord(RENBELIXMapping.TruncateBeforeWord( RENBELIXMapping.TruncateBeforeWord(RENBELIXMapping.TruncateBeforeWord( RENBELIXMapping.TruncateBeforeWord( string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stmCurr.vStatement_SQLStatement): stmCurr.vStatement_SQLStatement_Light, "UNION"), "WHERE"), "HAVING"), "GROUP BY"), "ORDER BY"), " JOIN"), "FROM");







            // With more than one '[' and a ' [' present, everything from the first ' [' on is cut,
            // so '[sales].[orders] [o]' becomes '[sales].[orders]'.
            if (DSToolkitBase.DSCharOccur( origTable, '[')>1 && origTable.Contains(" [") ) { origTable = origTable.Substring(0,origTable.IndexOf(" [")); }
            if (!origTable.StartsWith("[") || !origTable.EndsWith("]"))
            {
                // Unless the text is fully bracketed, everything from the first space on is
                // dropped, so 'sales.orders o' becomes 'sales.orders'. Data source type 2 is
                // exempt, so its names can keep spaces.
                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != 2 && origTable.Contains(" ")) { origTable = origTable.Substring(0, origTable.IndexOf(" ")); }
            }
            // The match is case-sensitive, so only an upper-case alias is cut, such as '[orders]
            // AS[o]' becoming '[orders]'.
            if (origTable.Contains(" AS ")|| origTable.Contains(" AS[")) { origTable = origTable.Substring(0, origTable.IndexOf(" AS")); }
            // Handles an alias with no space before AS, so '[orders]AS o' becomes '[orders]AS' at
            // the space cut above and then '[orders]' here.
            if (origTable.Contains("]AS")) { origTable = origTable.Substring(0, origTable.IndexOf("]AS")); }

           
           
                // An unbracketed comma list keeps only its first entry, so 'orders,customers'
                // becomes 'orders'.
                if (!origTable.StartsWith("[") && origTable.Contains(",")) {             origTable = origTable.Substring(0, origTable.IndexOf(","));         }
            






            // Any ' JOIN ' still present, in any letter case, gives an empty result and leaves the
            // statement's stored schema and table untouched.
            if (origTable.ToUpper().Contains(" JOIN "))
            {
                origTable =string.Empty;
            }
            else
            {
                if (origTable.Contains("."))
                {
                    // With three parts, such as db.sales.orders, only the last two are read, as
                    // schema and table.
                    string[] tableSplited = DSToolkitBase.DSUnBracket(origTable).Split('.');
                    if (tableSplited.Length > 2) { tableSplited = tableSplited.Skip(tableSplited.Length - 2).ToArray(); }
                    // The stored names are replaced when either schema or table differs. With
                    // stored "sales"/"orders" and a parsed "sales.customers", the stored names are
                    // replaced.
                    if ((DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsSchemaName) != DSToolkitBase.DSUnBracket(tableSplited[0]) || DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName) != DSToolkitBase.DSUnBracket(tableSplited[1])))
                    {
                        // Both sides pass through DSUnBracket before the comparison above, and the
                        // debug log line is written only when the stored names are replaced.
                        stmCurr.vStatement_DsSchemaName = tableSplited[0];
                        stmCurr.vStatement_DsTableName = tableSplited[1];
                        Default.DSUtilLog("              Adjusting Table name to (" + origTable + ")", "_", Default.gAppCnstETLProdNam, 39,false, DSLog.bDebug_on);
                    }
                }
                else
                {
                    // Without a dot, a stored schema other than 'dbo' (any case) is cleared while
                    // 'dbo' is kept, and the whole remaining text becomes the table name.
                    if (string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) || stmCurr.vStatement_DsSchemaName.ToLower() != "dbo") { stmCurr.vStatement_DsSchemaName = string.Empty;         }
                    stmCurr.vStatement_DsTableName = origTable;
                }
                // 'dbo' or an empty schema gives a bare table name, so 'dbo'/'orders' gives
                // 'orders' and 'sales'/'orders' gives 'sales.orders'.
                origTable = (string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) || stmCurr.vStatement_DsSchemaName.ToLower() == "dbo" ? "" : stmCurr.vStatement_DsSchemaName + ".") + stmCurr.vStatement_DsTableName;
            }
            #endregion
            return DSToolkitBase.DSUnBracket(origTable);
        }


        /// <summary>
        /// Converts the vStatement_SourceTargetColumns TBL content in a Columns Array with masic information.
        /// </summary>
        /// <returns>List of columns</returns>
        public List<DSStatementColumns> ConvertSTCinSC()
        {
            // Builds and returns a new list, and leaves vStamentColumnsList unchanged. A null
            // column text gives an empty list.
            List<DSStatementColumns> listRENBELIX = new List<DSStatementColumns>();
            if (vStatement_SourceTargetColumns != null)
            {
                // Entries are separated by ';' and blank ones are skipped. '[Id]|int||1' gives
                // SourceColumnName 'Id' after DSUnBracket, 'int' as both SourceType and
                // Temp_Tbl_Type, an empty TransformSQL and SourcePK true.
                foreach (string colValue in vStatement_SourceTargetColumns.Split(new char[] { ';' }))
                {
                    if (colValue.Trim() != "")
                    {
                        // Each entry needs at least four '|' parts, or the index reads below throw
                        // IndexOutOfRangeException. A PK part that is empty or '0' means false,
                        // and any other text means true.
                        String[] colVarious = colValue.Split(new char[] { '|' });
                        DSStatementColumns worKDSC = new DSStatementColumns()
                        {  SourceColumnName= Default.DSUnBracket( colVarious[0]),
                            SourceType = colVarious[1],
                            Temp_Tbl_Type= colVarious[1],
                            TransformSQL = colVarious[2],
                            SourcePK = !string.IsNullOrEmpty(colVarious[3]) && colVarious[3] != "0",
                            StatementID = vStatement_ID,
                            Entity_Key = vStatement_Entity_Key,
                            
                        };
                        listRENBELIX.Add(worKDSC);
                    }
                }
            }

            return listRENBELIX;
        }

        /// <summary>
        /// Converts the statement columns in a metadata table.
        /// </summary>
        /// <returns>Table with its fields</returns>
        public DsTable ConvertStmColListinTable()
        {
            // The table takes the statement name, not vStatement_DsTableName. showName brackets
            // schema and name separately, so schema 'sales' and name 'orders' give
            // '[sales].[orders]'.
            DsTable table = new DsTable() { name = vStatement_Name_Statement, schema = vStatement_DsSchemaName, statement = vStatement_SQLStatement };
            table.showName = string.IsNullOrEmpty(table.schema) ? DSToolkitBase.DSBracket(table.name) : "[" + DSToolkitBase.DSUnBracket(table.schema) + "].[" + DSToolkitBase.DSUnBracket(table.name) + "]";

            // The column text only acts as a gate here: when it is null or empty no fields are
            // added, but the fields themselves come from vStamentColumnsList.
            if (!string.IsNullOrEmpty(vStatement_SourceTargetColumns))
            {
                string[] typeParts = new string[0];
                string colSize = "";
                string colPrecision = "";
                string colScale = string.Empty;
                foreach (DSStatementColumns stc in vStamentColumnsList)
                {
                    colSize = ""; colPrecision = ""; colScale = string.Empty;
                    // A null TargetType throws here. For types other than nchar and varchar, the
                    // text inside the parentheses becomes the size, or '0' when it is missing or
                    // blank, so 'decimal(18,2)' gives size '18,2'.
                    typeParts = stc.TargetType.ToLower().Split('(');
                    if (!typeParts[0].ToLower().Equals("nchar") && !typeParts[0].ToLower().Equals("varchar"))
                    {
                        colSize = typeParts.Length > 1 ? (typeParts[1].TrimEnd(')').Trim() == string.Empty ? "0" : typeParts[1].TrimEnd(')').Trim()) : "0";
                    }
                    else if (typeParts.Length > 1)
                    {
                        // For nchar and varchar, a positive number is kept, zero or a negative
                        // number is dropped and becomes '0' below, and other text such as 'max' is
                        // kept as it is.
                        string sizeText = typeParts[1].TrimEnd(')').Trim();
                        int sizeValue;
                        if (int.TryParse(sizeText, out sizeValue)) { if (sizeValue > 0) { colSize = sizeValue.ToString(); } }
                        else { colSize = sizeText; }
                    }
                    if (string.IsNullOrEmpty(colSize)) { colSize = "0"; }

                    // A comma or dot splits the size into precision and scale, so '18,2' or '18.2'
                    // give precision '18' and scale '2' while size keeps the full text. Without
                    // either mark, both stay empty.
                    if (colSize.Replace(".", ",").Contains(","))
                    {
                        string[] sizeParts = colSize.Replace(".", ",").Split(',');
                        colPrecision = sizeParts[0].Trim() == string.Empty ? "0" : sizeParts[0].Trim();
                        colScale = sizeParts[1].Trim() == string.Empty ? "0" : sizeParts[1].Trim();
                    }

                    // Empty parentheses in the source type become '(-1)' only when the size is
                    // 'max', so source 'varchar()' with target 'varchar(max)' gives 'varchar(-1)'.
                    DsField newField = new DsField()
                    {
                        name = Default.DSValidColumn(stc.SourceColumnName),
                        type = typeParts[0].Trim(),
                        size = colSize,
                        precision = colPrecision,
                        scale = colScale,
                        sourceType = stc.SourceType.Contains("()") && colSize.ToLower() == "max" ? stc.SourceType.Replace("()", "(-1)") : stc.SourceType,
                        isPk = stc.SourcePK
                    };

                    // Only PK fields are checked for an earlier field of the same name after
                    // DSLowerUnBracket, and a later PK field replaces that one in place. Non-PK
                    // fields are always appended, even when a name repeats.
                    int existPos = newField.isPk ? table.fields.FindIndex(delegate (DsField f) { return DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(newField.name)); }) : -1;
                    if (existPos >= 0) { table.fields[existPos] = newField; }
                    else { table.fields.Add(newField); }
                }
            }
            return table;
        }
   
        /// <summary>
        /// Includes the metadata columns in the Statement
        /// </summary>
        /// <param name="table"></param>
        /// <param name="stmCurr"></param>
        public void InsertFieldsInStmColList(DsTable table, DSStatement stmCurr)
        {
            string tempRegisterValue = string.Empty;
            int colSort = 0;

            // The work PK list is filled from vStatement_LoadPKColumns only when it is null or
            // empty, so an existing work value is kept.
            if (string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns)) { stmCurr.Work_LoadPKColumns = stmCurr.vStatement_LoadPKColumns; }

            // With no fields, that copy is the only change and vStatement_LoadPKColumns is left as
            // it is.
            if (table.fields.Count > 0)
            {
                // Keys are PK positions, so Values come out in ascending order of position.
                SortedList<int, string> stlPkCols = new SortedList<int, string>();
                foreach (DsField field in table.fields)
                {
                    // The lookup searches stmCurr's column list, while new columns below go to
                    // this instance's list; the two are the same when the method is called on
                    // stmCurr itself.
                    int rowindex = stmCurr.vStamentColumnsList.FindIndex(delegate (DSStatementColumns c) { return DSToolkitBase.DSLowerUnBracket(c.SourceColumnName) == DSToolkitBase.DSLowerUnBracket(field.name); });
                    // A non-blank Work_CtrlColumnSList works as a filter, by substring match on
                    // the bracketed lower-case name; when it is blank, every field is processed.
                    // Skipped fields get no sort number and no PK position.
                    bool hasCNCols = stmCurr.Work_CtrlColumnSList.ToLower().Contains(DSToolkitBase.DSBracket(field.name.ToLower()));

                    if (stmCurr.Work_CtrlColumnSList.Trim() != "" && !hasCNCols) { /* do nothiing */ }
                    else
                    {
                        string tmpTransfSyntax = string.Empty;
                        // Counts every processed field, mapped or not, so the third processed
                        // field gets Ctrl_SortMapping 3 even when the first two were already
                        // mapped.
                        colSort++;
                        if (rowindex < 0)
                        {
                            // Convert source type in SQL Standard Type.
                            tempRegisterValue = RENBELIXMapping.GetBasicFormat(field.type);

                            //Check the type of the columns defined by Metadata
                            bool typeWithoutSize = RENBELIXMapping.GetTypeWithoutSize(field.type);
                            // The size is appended only when it is non-blank, GetTypeWithoutSize
                            // returns false and the type has no '(' yet. Type 'varchar' with size
                            // '50' then gives 'varchar(50)'. A null size throws.
                            string TempTableType = field.type + (((field.size.Trim() != string.Empty) && (!typeWithoutSize) && (!field.type.Contains('('))) ? "(" + field.size + ")" : "");
      

                            // Re-walks the type and mirror transformation from constraint Types-Transformation
                            if (Default.ChangLstColumn.Count > 0)
                            {
                                // ChangLstColumn and ConvetColumn are read at the same index, so
                                // they must stay parallel. ConvetColumn entry wPos is a string
                                // array whose item 1 overrides the temp type and whose item 2
                                // becomes the transform, each only when non-empty.
                                int wPos = Default.ChangLstColumn.FindIndex(delegate (string c) { return DSToolkitBase.DSLowerUnBracket(c ) == DSToolkitBase.DSLowerUnBracket(field.name); });
                                if (wPos >= 0 && !string.IsNullOrEmpty(Default.ChangLstColumn[wPos].Trim()) && (DSToolkitBase.DSLowerUnBracket(Default.ChangLstColumn[wPos])) == DSToolkitBase.DSLowerUnBracket(field.name))
                                {
                                    if (((string[])Default.ConvetColumn[wPos])[1].ToString() != "") { TempTableType = ((string[])Default.ConvetColumn[wPos])[1].ToString(); }
                                    if (((string[])Default.ConvetColumn[wPos])[2].ToString() != "") { tmpTransfSyntax = ((string[])Default.ConvetColumn[wPos])[2].ToString(); }
                                }
                            }

                            // Applied after any override from ConvetColumn, so an override to
                            // 'timestamp' in any letter case also ends up as varchar(23).
                            if (TempTableType.ToLower() == "timestamp") { TempTableType = "varchar(23)"; }

                            // The match is case-sensitive on exactly 'datetime'. When it applies,
                            // the TRY_CONVERT transform below replaces any transform taken from
                            // ConvetColumn.
                            bool _isForceVMax = stmCurr.vStatement_StatementType != 0 && field.sourceType == "datetime";


                            // Entity_Key parses the shared Default.vEntity_Key and throws unless
                            // it holds an integer. ColumnID is this list's count plus one, so a
                            // list of 5 gives 6. TargetPK follows PkOrder > 0 rather than isPk, so
                            // a PK field with PkOrder 0 gets SourcePK true but TargetPK false.
                            DSStatementColumns stmCol = new DSStatementColumns()
                            {
                                SourceColumnName = field.name,
                                SourceType = field.sourceType,
                                SourcePK = field.isPk,
                                SourcePKSequence = field.PkOrder,
                                Entity_Key = int.Parse(Default.vEntity_Key),
                                StatementID = vStatement_ID,
                                ColumnID = vStamentColumnsList.Count + 1,


                                SourceTypeMirrored = tempRegisterValue,
                                Temp_Tbl_Type = TempTableType,
                                Temp_Tbl_ForceVMax = _isForceVMax,
                                TransformSQL = _isForceVMax ?  "TRY_CONVERT(datetime, "+DSToolkitBase.DSBracket(field.name) + ")": tmpTransfSyntax,


                                Load_ReplaceFilter = 0,
                                Load_UpsertFilter = 0,
                                Load_FilterValue = null,
                                Load_FilterOperator = null,

                                TargetColumnName = field.name,
                                TargetType = TempTableType,
                                TargetPK = field.PkOrder > 0,
                                TargetPKSequence = field.PkOrder,
                                TargetIsNulls = true,

                                Ctrl_Exist = true,
                                Ctrl_SortMapping = colSort,
                            };
                            // PK columns are ordered by PkOrder. A PK field whose PkOrder is
                            // already taken is placed at the next free position.
                            if (stmCol.SourcePK) { int pkKey = stmCol.SourcePKSequence; while (stlPkCols.ContainsKey(pkKey)) { pkKey++; } stlPkCols.Add(pkKey, stmCol.SourceColumnName); }

                            // New columns always go to this instance's list. Already mapped
                            // columns are left unchanged apart from their PK position.
                            vStamentColumnsList.Add(stmCol);

                        }
                        // An already mapped PK column keeps its place in the PK list.
                        else if (stmCurr.vStamentColumnsList[rowindex].SourcePK) { int pkKey = stmCurr.vStamentColumnsList[rowindex].SourcePKSequence; while (stlPkCols.ContainsKey(pkKey)) { pkKey++; } stlPkCols.Add(pkKey, stmCurr.vStamentColumnsList[rowindex].SourceColumnName); }
                    }
                }

                // The PK columns added in this call and those already mapped are listed, for
                // example "Id,LineNo".
                vStatement_LoadPKColumns = string.Join(",", stlPkCols.Values).TrimEnd(',');
            }

        }

    }
}
