/*
 * Models one extraction statement with its mapped columns and the many Work_ fields used while a
 * load is built. GetOriginalTableFromStatement works out the source table name, falling back to
 * PolishingName, which derives a name from a reduced form of the statement text and writes the
 * parsed schema and table back onto the statement it is given. ConvertSTCinSC parses the stored
 * source-target string into column objects, ConvertStmColListinTable turns the column list into a
 * DsTable, and InsertFieldsInStmColList adds columns for new table fields and rebuilds the key
 * column list. Several steps read and write shared state in Default, such as the data source
 * dictionary and the column change lists.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using ds.tools.lib;

namespace EvveRo.RENBELIX.Model
{
    public class DSStatement
    {
        public int vStatement_Key { get; set; } = 0;
        public int vStatement_ID { get; set; } = 0;
        public int vStatement_Entity_Key { get; set; } = 0;
        public int vStatement_StatementType { get; set; } = 0;
        public int vStatement_DataSource_Key { get; set; } = 0;
        public string vStatement_Name_Statement { get; set; }
        private string _Statement_SQLStatement = "";

        /// <summary>
        /// Reads back the stored text with every trailing ';' removed, so "select 1;;" gives
        /// "select 1"; the setter stores the value unchanged.
        /// </summary>
        public string vStatement_SQLStatement
        {
            get
            {
                return _Statement_SQLStatement.TrimEnd(';');
            }
            set
            {
                _Statement_SQLStatement = value;
            }
        }
        /// <summary>
        /// When set, PolishingName uses it instead of computing DSCMapping.Light_Statement from
        /// vStatement_SQLStatement.
        /// </summary>
        public string vStatement_SQLStatement_Light { get; set; }
        public string vStatementVersion { get; set; }
        /// <summary>
        /// PolishingName overwrites this and vStatement_DsSchemaName with the names it parses.
        /// </summary>
        public string vStatement_DsTableName { get; set; }
        public string vStatement_DsSchemaName { get; set; }
        public string vStatement_Option { get; set; }
        public string vStatement_Value { get; set; }
        /// <summary>
        /// Entries are separated by ';' and each holds name|type|transform|key flag, as
        /// ConvertSTCinSC reads them; ConvertStmColListinTable only checks that it is non-empty.
        /// </summary>
        public string vStatement_SourceTargetColumns { get; set; }
        public string vStatement_LoadFunction { get; set; }
        public string vStatement_LoadType { get; set; }
        /// <summary>
        /// Comma-separated key column names, rebuilt by InsertFieldsInStmColList in PK sequence
        /// order and also reached as vStatement_LoadPKColumns.
        /// </summary>
        public string vStatement_LoadUKColumns { get; set; }
        public string WorkMappingColumns_SourcePK { get; set; }
        public string ActiveFilterColumnsName { get; set; }
        public string ReplaceFilterColumnsName { get; set; }
        public string UpsertFilterColumnsName { get; set; }
        public string LoadOperatorDelta { get; set; }
        public string LoadConstantDelta { get; set; }
        public string TablesAssociates { get; set; } = string.Empty;
        public int ExtractionSortType { get; set; }
        public string ExtractionSortExpression { get; set; }
        public string TargetTableName { get; set; } = string.Empty;
        public string TargetSchemaName { get; set; } = string.Empty;
        public string Work_TargetSchemaName { get; set; } = string.Empty;
        /// <summary>
        /// Make a blueprint of the Stament called as Model in DSStamentColumn.cs cs
        /// </summary>
        public List<DSStatementColumns> vStamentColumnsList { get; set; } = new List<DSStatementColumns>();
        public bool Work_UI_IsEditing { get; set; }
        public bool BulkCopyColumnMappings { get; set; }
        public bool Work_UI_IsStructModify { get; set; }
        public string Work_LoadType { get; set; }
        public bool Work_Ctrl_ColumnReset { get; set; } = false;
        public bool Work_Ctrl_Remapping { get; set; } = false;
        public bool Work_Ctrl_RemapReset { get; set; } = false;
        public int Work_Ctrl_isFreeze { get; set; }
        public string Work_LoadFinalStructureinDW { get; set; } = string.Empty;
        public string Work_LoadTempStructure { get; set; } = string.Empty;
        public string Work_LoadInsertColumns { get; set; } = string.Empty;
        public string Work_LoadTMP2FinalTransformations { get; set; } = string.Empty;
        public string Work_LoadUKColumns { get; set; } = string.Empty;
        public string Work_DeltaColumnCntrl { get; set; } = string.Empty;
        /// <summary>
        /// Column list from DSCMapping.GetColumnList_byStatement; InsertFieldsInStmColList
        /// recomputes it when a field's name is missing and maps only fields it contains.
        /// </summary>
        public string Work_CtrlColumnSList { get; set; } = string.Empty;
        /// <summary>
        /// When non-empty, GetOriginalTableFromStatement checks that the derived table name occurs
        /// in it and derives the name again otherwise.
        /// </summary>
        public string Work_LoadStatement { get; set; } = string.Empty;
        public string Work_StatementTemp { get; set; } = string.Empty;
        public int Work_LoadRowCount { get; set; }
        public int Work_TotalRowCount { get; set; }
        /// <summary>
        /// MemberwiseClone in DeepCopy copies only the reference, so a copy shares this list and
        /// Work_CtrlColumnType with its source.
        /// </summary>
        public List<string> Work_CtrlColumnName { get; set; } = new List<string>();
        public List<string> Work_CtrlColumnType { get; set; } = new List<string>();
        public int Work_RefreshStep { get; set; }
        public int ObjectStats_Key { get; set; }
        public string vStatement_Tag { get; set; }
        public bool vStatement_TagIn { get; set; }
        public string vStatement_RowMetadata { get; set; }
        public string vStatement_UpdatedAtDW { get; set; }
        public string vStatement_CreatedAtDW { get; set; }
        public int Work_IsComplex { get; set; } = -1;
        public string LastDataRefreshAt { get; set; } = "";
        public int vStatement_ObjectType { get; set; } = 1;

        /// <summary>
        /// The clone shares every reference-type field with the source except the column list,
        /// which is refilled with new objects from the DSStatementColumns copy constructor, so
        /// editing a copied column leaves the source's column untouched.
        /// </summary>
        public DSStatement DeepCopy()
        {
            DSStatement copyStm = (DSStatement)MemberwiseClone();

            copyStm.vStamentColumnsList = new List<DSStatementColumns>();

            foreach (DSStatementColumns copyCol in vStamentColumnsList.ToList())
                copyStm.vStamentColumnsList.Add(new DSStatementColumns(copyCol));
            return copyStm;
        }


        /// <summary>
        /// Obtem a tabela original do stament
        /// </summary>
        /// <param name="stmCurr"></param>
        /// <returns></returns>
        public static string GetOriginalTableFromStatement(DSStatement stmCurr)
        {
            // A null statement yields an empty string.
            if (stmCurr == null) return "";

            // A stored table name is returned at once, unbracketed and prefixed with the raw
            // schema when one is set: schema sales and table [orders] give sales.orders.
            // Everything below runs only when no table name is stored.
            if (!string.IsNullOrEmpty(stmCurr.vStatement_DsTableName))
                return string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) ? DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName, false) : string.Join("", stmCurr.vStatement_DsSchemaName, ".", DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName, false));

            // With the table name empty, this holds just the schema and a dot, or an empty string
            // when the schema is empty or dbo in any case.
            string tbName = string.Join("", string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) || stmCurr.vStatement_DsSchemaName.ToLower() == "dbo" ? "" : string.Join("", stmCurr.vStatement_DsSchemaName, "."), stmCurr.vStatement_DsTableName);

            // For OData sources a name not wrapped in brackets is dropped, so the name is derived
            // by PolishingName below.
            if (!tbName.StartsWith("[") ||
                !tbName.EndsWith("]"))
                if (RefreshControl.IsOdata((DataSource_Type)Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID))
                    tbName = string.Empty;

            // Within this block PolishingName runs only when the name is empty, whatever the
            // source type.
            if (string.IsNullOrEmpty(tbName) ||
                RefreshControl.IsOdata((DataSource_Type)Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID) ||
                RefreshControl.IsGSheet((DataSource_Type)Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID))
            {
                if (string.IsNullOrEmpty(tbName))
                    tbName = PolishingName(stmCurr);
            }

            // PolishingName may have filled vStatement_DsTableName, so this can now hold. A name
            // for which DSValidColumn returns text with '[' is searched in the upper-cased,
            // bracketed load statement; any other must appear with a space on each side in the
            // lower-cased, unbracketed statement. When the name is not found, PolishingName
            // derives it again.
            if (!string.IsNullOrEmpty(stmCurr.Work_LoadStatement) &&
                !string.IsNullOrEmpty(stmCurr.vStatement_DsTableName) &&
                    Default.DSValidColumn(stmCurr.vStatement_DsTableName).Contains("[") &&
                        !DSToolkitBase.DSBracket(stmCurr.Work_LoadStatement.ToUpper()).Contains(DSToolkitBase.DSBracket(tbName.ToUpper())))
                tbName = PolishingName(stmCurr);
            else if (!string.IsNullOrEmpty(stmCurr.Work_LoadStatement) &&
                !string.IsNullOrEmpty(stmCurr.vStatement_DsTableName) &&
                    !Default.DSValidColumn(stmCurr.vStatement_DsTableName).Contains("[") &&
                        !DSToolkitBase.DSLowerUnBracket(stmCurr.Work_LoadStatement).Contains(string.Join("", " ", DSToolkitBase.DSLowerUnBracket(tbName), " ")))
                tbName = PolishingName(stmCurr);


            // Last fallback: parse again, then use the statement's own name, and prefix the data
            // source's output schema.
            if (string.IsNullOrEmpty(tbName))
            {
                tbName = PolishingName(stmCurr);

                // The output schema is worked out once from the data source's schema and stored on
                // the shared data source entry, so later calls reuse it.
                if (string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Out_Schema))
                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Schema) ? Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Schema.ToString().Trim() : "");

                string schemaName = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Out_Schema;

                if (string.IsNullOrEmpty(tbName))
                    tbName = stmCurr.vStatement_Name_Statement;

                // Out schema stage and name orders give stage.orders; an empty schema leaves
                // orders.
                tbName = string.Join("", string.IsNullOrEmpty(schemaName) ? "" : string.Join("", schemaName, "."), tbName);
            }

            return DSToolkitBase.DSUnBracket(tbName, false);
        }

        /// <summary>
        /// Reformata o nome de objetos para extração
        /// </summary>
        /// <param name="stmCurr"></param>
        /// <returns></returns>
        public static string PolishingName(DSStatement stmCurr)
        {
            // A stored light statement is used as is; otherwise one is computed from the full
            // statement text.
            string sqlLight = string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light;
            var adjoin = RefreshControl.IsOdata((DataSource_Type)Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID);

            // The calls apply from the inside out: the UNION cut first, then WHERE, HAVING, GROUP
            // BY, ORDER BY and JOIN, and the FROM call last, the only one given the OData flag.
            string tableName = DSCMapping.TruncateAfterWord(
                DSCMapping.TruncateBeforeWord(
                    DSCMapping.TruncateBeforeWord(
                        DSCMapping.TruncateBeforeWord(
                            DSCMapping.TruncateBeforeWord(
                                DSCMapping.TruncateBeforeWord(
                                    DSCMapping.TruncateBeforeWord(
                                        sqlLight, "UNION"), "WHERE"), "HAVING"), "GROUP BY"), "ORDER BY"), " JOIN"), "FROM", adjoin);

            // Drops a bracketed alias after a bracketed name: "[sales].[orders] [o]" has three '['
            // and a " [", so it becomes "[sales].[orders]".
            if (DSToolkitBase.DSCharOccur(tableName, '[') > 1 && tableName.Contains(" ["))
                tableName = tableName.Substring(0, tableName.IndexOf(" ["));


            // A name not fully bracketed is cut at its first space, "orders o" giving "orders";
            // OData names keep their spaces.
            if (!tableName.StartsWith("[") || !tableName.EndsWith("]"))
                if (!RefreshControl.IsOdata((DataSource_Type)Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID) && tableName.Contains(" "))
                    tableName = tableName.Substring(0, tableName.IndexOf(" "));

            // Only upper-case AS is matched here.
            if (tableName.Contains(" AS ") || tableName.Contains(" AS["))
                tableName = tableName.Substring(0, tableName.IndexOf(" AS"));

            // A bracketed alias with no space: "[orders]AS[o]" becomes "[orders]".
            if (tableName.Contains("]AS"))
                tableName = tableName.Substring(0, tableName.IndexOf("]AS"));

            // An unbracketed comma list keeps only its first name: "orders,customers" gives
            // "orders".
            if (!tableName.StartsWith("[") && tableName.Contains(","))
                tableName = tableName.Substring(0, tableName.IndexOf(","));

            // A name still holding JOIN in any case gives an empty result, and the statement's
            // stored names are left unchanged.
            if (tableName.ToUpper().Contains(" JOIN "))
            {
                tableName = string.Empty;
            }
            else
            {
                // A dotted name is split after unbracketing; the parts replace the statement's
                // schema and table, with a log line, when either differs.
                if (tableName.Contains("."))
                {
                    string[] arrTable = DSToolkitBase.DSUnBracket(tableName, false).Split('.');
                    // With three parts, such as db.sales.orders, only the last two are read, as
                    // schema and table.
                    if (arrTable.Length > 2) { arrTable = arrTable.Skip(arrTable.Length - 2).ToArray(); }
                    // The stored schema and table are replaced when either differs from the
                    // parsed ones.
                    if (DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsSchemaName, false) != DSToolkitBase.DSUnBracket(arrTable[0], false) ||
                            DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName, false) != DSToolkitBase.DSUnBracket(arrTable[1], false))
                    {
                        stmCurr.vStatement_DsSchemaName = arrTable[0];
                        stmCurr.vStatement_DsTableName = arrTable[1];
                        Default.DSUtilLog("              Adjusting Table name to (" + tableName + ")", "_", DSConstantArea.ETLExecutableName, 39, false, ds.tools.lib.DSLog.bDebug_on);
                    }
                }
                else
                {
                    // For an undotted name the stored schema is cleared unless it is dbo in any
                    // case, and the name becomes the table.
                    if (string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) || stmCurr.vStatement_DsSchemaName.ToLower() != "dbo")
                        stmCurr.vStatement_DsSchemaName = string.Empty;
                    stmCurr.vStatement_DsTableName = tableName;
                }

                // Rebuilds the result from the updated fields, omitting an empty or dbo schema:
                // sales and orders give sales.orders, dbo and orders give orders.
                tableName = string.Join
                (
                    "",
                    string.IsNullOrEmpty
                    (
                        stmCurr.vStatement_DsSchemaName) ||
                        stmCurr.vStatement_DsSchemaName.ToLower() == "dbo" ? "" :
                            string.Join("", stmCurr.vStatement_DsSchemaName, "."),
                            stmCurr.vStatement_DsTableName);
            }
            return DSToolkitBase.DSUnBracket(tableName, false);
        }

        /// <summary>
        /// Converte a coluna de mapeamento em coluna de controle
        /// </summary>
        /// <returns></returns>
        public List<DSStatementColumns> ConvertSTCinSC()
        {
            List<DSStatementColumns> lstStmColumns = new List<DSStatementColumns>();
            // A null mapping string gives an empty list, as does one holding only blank entries.
            if (vStatement_SourceTargetColumns != null)
            {
                foreach (string mappingColumns in vStatement_SourceTargetColumns.Split(';'))
                {
                    if (mappingColumns.Trim() != string.Empty)
                    {
                        // Each entry needs at least four '|' parts or indexing throws;
                        // "[id]|int||1" gives column id of type int with no transform, marked as
                        // key since the fourth part is non-empty and not "0". The source type also
                        // seeds the temp table type.
                        string[] dim = mappingColumns.Split('|');
                        var stmCol = new DSStatementColumns
                        {
                            SourceColumnName = DSToolkitBase.DSUnBracket(dim[0], false),
                            SourceType = dim[1],
                            Temp_Tbl_Type = dim[1],
                            TransformSQL = dim[2],
                            SourcePK = (!string.IsNullOrEmpty(dim[3]) && dim[3] != "0"),
                            StatementID = vStatement_ID,
                            Entity_Key = vStatement_Entity_Key
                        };
                        lstStmColumns.Add(stmCol);
                    }
                }
            }
            return lstStmColumns;
        }

        /// <summary>
        /// Converte Lista de Mapeamento para DsTable
        /// </summary>
        /// <returns></returns>
        public DsTable ConvertStmColListinTable()
        {
            // The statement text comes through the getter, so trailing ';' are already removed.
            var _responseData = new DsTable()
            {
                name = vStatement_Name_Statement,
                schema = vStatement_DsSchemaName,
                statement = vStatement_SQLStatement
            };

            // With no schema the name is just bracketed; otherwise both parts are unbracketed and
            // rebracketed as [schema].[name].
            _responseData.showName = string.IsNullOrEmpty(_responseData.schema) ? DSToolkitBase.DSBracket(_responseData.name) : string.Join("", "[", DSToolkitBase.DSUnBracket(_responseData.schema, false), "].[", DSToolkitBase.DSUnBracket(_responseData.name, false), "]");

            // Fields are built only when the source-target string is non-empty, but they come from
            // vStamentColumnsList, not from that string.
            if (!string.IsNullOrEmpty(vStatement_SourceTargetColumns))
            {
                string[] typArray = new string[0];
                string size = "";
                string precision = "";
                string scale = string.Empty;

                // Adiciona as Colunas básicas do Mapping
                foreach (var col in vStamentColumnsList)
                {
                    size = "";
                    precision = "";
                    scale = string.Empty;
                    // TargetType is lower-cased and split at '(': "decimal(18,2)" gives "decimal"
                    // and "18,2)".
                    typArray = col.TargetType.ToLower().Split('(');
                    // For types other than nchar and varchar the text inside the parentheses is
                    // the size, "0" when absent or blank, so "int" gives "0" and "nvarchar(max)"
                    // gives "max". nchar and varchar keep a size only when it parses as a positive
                    // integer, so "varchar(50)" gives "50" and "varchar(max)" ends as "0".
                    if (!(typArray[0].ToLower().Equals("nchar") || typArray[0].ToString().ToLower().Equals("varchar")))
                        size = typArray.Length>1 ? typArray[1].TrimEnd(')').Trim() == string.Empty ? "0" : typArray[1].TrimEnd(')').Trim() : "0";
                    else if (typArray.Length > 1 && int.TryParse(typArray[1].TrimEnd(')'), out int parsedSize) && parsedSize > 0)
                        size = parsedSize.ToString();
                    // Besides this, the field's source type has its "()" replaced by "(-1)" only
                    // when the size is "max".
                    if (string.IsNullOrEmpty(size))
                        size = "0";
                    // A size with a comma or dot is split into precision and scale: "18,2" gives
                    // precision 18 and scale 2, while size itself keeps "18,2".
                    if (size.Replace(".", ",").Contains(","))
                    {
                        string[] pre = size.Replace(".", ",").Split(',');

                        precision = pre[0].Trim() == string.Empty ? "0" : pre[0].Trim();
                        scale = pre[1].Trim() == string.Empty ? "0" : pre[1].Trim();
                    }

                    // Adiciona a coluna à tabela
                    var tableField = new DsField()
                    {
                        name = Default.DSValidColumn(col.SourceColumnName),
                        type = typArray[0].Trim(),
                        size = size,
                        precision = precision,
                        scale = scale,
                        sourceType = col.SourceType.Contains("()") && size.ToLower() == "max" ? col.SourceType.Replace("()", "(-1)") : col.SourceType,
                        isPk = col.SourcePK
                    };

                    // A key field whose name, ignoring case and brackets, is already present
                    // replaces that entry; any other field is appended, so a repeated non-key name
                    // appears twice.
                    if (tableField.isPk && _responseData.fields.Exists(f => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(tableField.name))))
                        _responseData.fields[_responseData.fields.FindIndex(f => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(tableField.name)))] = tableField;
                    else
                        _responseData.fields.Add(tableField);
                }
            }
            return _responseData;
        }

        /// <summary>
        /// Inserir novos campos da tabela na lista de campos mapeados
        /// </summary>
        /// <param name="table"></param>
        /// <param name="stmCurr"></param>
        public void InsertFieldsInStmColList(DsTable table, DSStatement stmCurr)
        {
            string mirrorType = string.Empty;
            string newColType;
            int sortMap = 0;

            // The working key list is seeded from the stored one only when empty.
            if (string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns)) stmCurr.Work_LoadUKColumns = stmCurr.vStatement_LoadUKColumns;

            // Build new fields
            if (table.fields.Count > 0)
            {
                // Key column names by PK sequence, for columns added here and for those already
                // mapped.
                SortedList<int, string> sortPK = new SortedList<int, string>();
                foreach (DsField field in table.fields)
                {
                    // The column list is recomputed from the statement whenever a field's
                    // bracketed lower-case name is missing from it.
                    if (!stmCurr.Work_CtrlColumnSList.ToLower().Contains(DSToolkitBase.DSBracket(field.name.ToLower())))
                    {
                        stmCurr.Work_CtrlColumnSList = DSCMapping.GetColumnList_byStatement(stmCurr.vStatement_SQLStatement, stmCurr);
                    }

                    // Looks in stmCurr's list ignoring case and brackets, while new columns go to
                    // this instance's list and ColumnID counts that list; the two are one list
                    // only when stmCurr is this instance.
                    int idxNewCol = stmCurr.vStamentColumnsList.FindIndex((c) => DSToolkitBase.DSLowerUnBracket(c.SourceColumnName) == DSToolkitBase.DSLowerUnBracket(field.name));
                    string newColTransform = string.Empty;
                    // Counts every field in order, so Ctrl_SortMapping is a new column's 1-based
                    // position in table.fields; the third field gets 3 even if the first two were
                    // already mapped.
                    sortMap += 1;
                    if (idxNewCol < 0)
                    {
                        // Only fields named in the column list are added, and this test is
                        // case-sensitive unlike the one above.
                        if (stmCurr.Work_CtrlColumnSList.Contains(field.name))
                        {

                            mirrorType = DSCMapping.GetBasicFormat(field.type);
                            bool withoutSize = DSCMapping.GetTypeWithoutSize(field.type);
                            // "varchar" with size 50 becomes "varchar(50)"; types
                            // GetTypeWithoutSize marks, types already holding "(" and blank sizes
                            // get no suffix.
                            newColType = field.type + (field.size.Trim() != string.Empty && !withoutSize && !field.type.Contains("(") ? "(" + field.size + ")" : "");

                            // A field listed in Default.ChangLstColumn takes the type from entry
                            // [1] and the transform from entry [2] of Default.ConvetColumn at the
                            // same index, each only when non-empty.
                            if (Default.ChangLstColumn.Count > 0)
                            {
                                int changeColIdx = Default.ChangLstColumn.FindIndex((c) => DSToolkitBase.DSLowerUnBracket(c) == DSToolkitBase.DSLowerUnBracket(field.name));
                                if (changeColIdx >= 0 && !string.IsNullOrEmpty(Default.ChangLstColumn[changeColIdx].Trim()) && DSToolkitBase.DSLowerUnBracket(Default.ChangLstColumn[changeColIdx]) == DSToolkitBase.DSLowerUnBracket(field.name))
                                {
                                    if (((string[])Default.ConvetColumn[changeColIdx])[1].ToString() != "")
                                        newColType = ((string[])Default.ConvetColumn[changeColIdx])[1].ToString();
                                    if (((string[])Default.ConvetColumn[changeColIdx])[2].ToString() != "")
                                        newColTransform = ((string[])Default.ConvetColumn[changeColIdx])[2].ToString();
                                }
                            }

                            // SQL Server's timestamp is an 8-byte rowversion that cannot be
                            // written explicitly, so the copy is typed varbinary(8); the test
                            // ignores case.
                            if (newColType.ToLower() == "timestamp")
                                newColType = "varbinary(8)";

                            // For statements other than views, a source type of exactly "datetime"
                            // forces the max temp type and replaces any transform with
                            // TRY_CONVERT, such as "TRY_CONVERT(datetime, [created])".
                            bool isSpecialOrigin = (stmCurr.vStatement_StatementType != (int)StatementType.View && field.sourceType == "datetime");

                            // The adjusted transform is used only when isSpecialOrigin is false.
                            newColTransform = DSCMapping.DsAjustTransformation(string.Join("", " ", DSToolkitBase.DSBracket(stmCurr.vStatement_Name_Statement), ".", field.name, "."), newColTransform);

                            // Default.vEntity_Key must hold integer text, as int.Parse throws
                            // otherwise. TargetPK depends on PkOrder being positive while SourcePK
                            // copies isPk, so the two can differ.
                            DSStatementColumns newCol = new DSStatementColumns()
                            {
                                SourceColumnName = field.name,
                                SourceType = field.sourceType,
                                SourcePK = field.isPk,
                                SourcePKSequence = field.PkOrder,
                                Entity_Key = int.Parse(Default.vEntity_Key),
                                StatementID = vStatement_ID,
                                ColumnID = vStamentColumnsList.Count + 1,

                                Temp_Tbl_Type = newColType,
                                Temp_Tbl_ForceVMax = isSpecialOrigin,
                                TransformSQL = isSpecialOrigin ? "TRY_CONVERT(datetime, " + DSToolkitBase.DSBracket(field.name) + ")" : newColTransform,
                                Load_ReplaceFilter = 0,
                                Load_UpsertFilter = 0,
                                Load_FilterValue = null,
                                Load_FilterOperator = null,

                                TargetColumnName = field.name,
                                TargetType = newColType,
                                TargetPK = (field.PkOrder > 0),
                                TargetPKSequence = field.PkOrder,
                                TargetIsNulls = true,

                                SourceTypeMirrored = mirrorType,
                                Ctrl_Exist = true,
                                Ctrl_SortMapping = sortMap
                            };

                            // Key columns are ordered by PK sequence: 2:"B" and 1:"A" give "A,B". A
                            // key column whose sequence is already taken is placed at the next free one.
                            if (newCol.SourcePK) { int pkKey = newCol.SourcePKSequence; while (sortPK.ContainsKey(pkKey)) { pkKey++; } sortPK.Add(pkKey, newCol.SourceColumnName); }

                            vStamentColumnsList.Add(newCol);
                        }
                    }
                    // An already mapped key column keeps its place in the key list.
                    else if (stmCurr.vStamentColumnsList[idxNewCol].SourcePK) { int pkKey = stmCurr.vStamentColumnsList[idxNewCol].SourcePKSequence; while (sortPK.ContainsKey(pkKey)) { pkKey++; } sortPK.Add(pkKey, stmCurr.vStamentColumnsList[idxNewCol].SourceColumnName); }

                }
                // Holds the key columns added in this call and those already mapped, in PK
                // sequence order. It is empty when the table's fields give none.
                vStatement_LoadUKColumns = string.Join(",", sortPK.Values).TrimEnd(',');
            }
        }
        // DSStatement.cs's name for the key columns ([LoadPKColumns]) that this copy keeps in vStatement_LoadUKColumns
        public string vStatement_LoadPKColumns { get => vStatement_LoadUKColumns; set => vStatement_LoadUKColumns = value; }

        /// <summary>
        /// A value of its own, not linked to Work_LoadUKColumns the way vStatement_LoadPKColumns is
        /// to vStatement_LoadUKColumns.
        /// </summary>
        public string Work_LoadPKColumns { get; set; } = string.Empty;

        /// <summary>
        /// vStatement_ObjectType values the statement editor tests: a DW table is
        /// ds.tools.lib.DSObjectType.Table; GSheetTable and BigQueryView are values no code of this
        /// program writes into [Statement].[ObjectType].
        /// </summary>
        public enum StatementObjectType
        {
            DW_Table = ds.tools.lib.DSObjectType.Table,
            GSheetTable = 20,
            BigQueryView = 21
        }
    }
}
