/*
 * Holds one column mapping of a statement: its source name and type, temp table type and
 * transform, load filter settings, target name, type and key flags, and control fields for
 * ordering and state. Its only behaviour is a copy constructor, which DSStatement.DeepCopy uses to
 * duplicate columns.
 */
namespace EvveRo.RENBELIX.Model
{
    public class DSStatementColumns
    {
        /// <summary>
        /// Leaves every property at its default: strings null, numbers 0 and flags false.
        /// ConvertStmColListinTable calls TargetType.ToLower, so TargetType must be set on such a
        /// column before that runs.
        /// </summary>
        public DSStatementColumns()
        {
        }

        /// <summary>
        /// Copies each of the class's properties one by one; strings are immutable, so the copy
        /// shares nothing changeable with copyCol. A null copyCol throws NullReferenceException. A
        /// property added to the class must also be copied here, or copies get its default value.
        /// </summary>
        public DSStatementColumns(DSStatementColumns copyCol)
        {
            StatementColumn_Key = copyCol.StatementColumn_Key;
            Entity_Key = copyCol.Entity_Key;
            StatementID = copyCol.StatementID;
            ColumnID = copyCol.ColumnID;
            SourceColumnName = copyCol.SourceColumnName;
            SourceType = copyCol.SourceType;
            SourceTypeMirrored = copyCol.SourceTypeMirrored;
            SourcePK = copyCol.SourcePK;
            SourcePKSequence = copyCol.SourcePKSequence;
            Temp_Tbl_ForceVMax = copyCol.Temp_Tbl_ForceVMax;
            Temp_Tbl_Type = copyCol.Temp_Tbl_Type;
            TransformSQL = copyCol.TransformSQL;
            Load_ReplaceFilter = copyCol.Load_ReplaceFilter;
            Load_UpsertFilter = copyCol.Load_UpsertFilter;
            Load_FilterValue = copyCol.Load_FilterValue;
            Load_FilterOperator = copyCol.Load_FilterOperator;
            TargetColumnName = copyCol.TargetColumnName;
            TargetType = copyCol.TargetType;
            TargetTypeConvertToAlterTBL = copyCol.TargetTypeConvertToAlterTBL;
            TargetPK = copyCol.TargetPK;
            TargetPKSequence = copyCol.TargetPKSequence;
            TargetIsNulls = copyCol.TargetIsNulls;
            IconCode = copyCol.IconCode;
            Ctrl_Modified = copyCol.Ctrl_Modified;
            Ctrl_Exist = copyCol.Ctrl_Exist;
            Ctrl_SortMapping = copyCol.Ctrl_SortMapping;
            RowMetadata = copyCol.RowMetadata;
        }

        public int StatementColumn_Key { get; set; }
        public int Entity_Key { get; set; }
        public int StatementID { get; set; }
        public int ColumnID { get; set; }
        public string SourceColumnName { get; set; }
        public string SourceType { get; set; }
        public string SourceTypeMirrored { get; set; }

        public bool SourcePK { get; set; }
        /// <summary>
        /// InsertFieldsInStmColList uses this value as the column's starting key in its sorted PK
        /// list, moving up to the next free key on a clash.
        /// </summary>
        public int SourcePKSequence { get; set; }
        public bool Temp_Tbl_ForceVMax { get; set; }
        public string Temp_Tbl_Type { get; set; }
        public string TransformSQL { get; set; }
        public int Load_ReplaceFilter { get; set; }
        public int Load_UpsertFilter { get; set; }
        public string Load_FilterValue { get; set; }
        public string Load_FilterOperator { get; set; }
        public string TargetColumnName { get; set; }

        private string targettype;
        /// <summary>
        /// The setter stores the value unchanged. ConvertStmColListinTable splits this text at '('
        /// to read type, size, precision and scale, so 'decimal(18,2)' gives type 'decimal'.
        /// </summary>
        public string TargetType {
            get { return targettype; }
            set {
                targettype = value;
            }

        }

        public string TargetTypeConvertToAlterTBL { get; set; }

        public bool TargetPK { get; set; }
        public int TargetPKSequence { get; set; }
        public bool TargetIsNulls { get; set; }

        public int IconCode { get; set; }
        public bool Ctrl_Modified { get; set; }
        public bool Ctrl_Exist { get; set; }
        /// <summary>
        /// InsertFieldsInStmColList sets this to the field's position among the fields it processed
        /// in that call.
        /// </summary>
        public int Ctrl_SortMapping { get; set; }
        public string RowMetadata { get; set; }
    }
}
