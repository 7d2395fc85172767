/*
 * Shows a modal grid of a statement's columns where the user picks a warehouse data type, a T-SQL
 * expression, a Force flag and an ordered Key+ set for each column. MountDesignData builds a
 * DataTable from the statement in Default.dicStatement, and DSDesign_Load binds it and fills each
 * row's type combo from the hidden dwCol cell. Type picks go through RecordColumnType and
 * InsertValueInCombobox into the static editedTypeColumns, while Force and Key+ clicks update
 * dicSourceTarget and the instance's keysOrder. btnConfirmEdit_Click then writes every row back
 * into the statement's column list, the "|"-joined vStatement_SourceTargetColumns, the key list
 * and the tree node labels, and removes duplicate column records. The static dictionaries are
 * shared by every instance of the dialog, and DSDesign_FormClosed puts editedTypeColumns back to
 * its state at load unless the dialog closed with DialogResult.Yes.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Runtime.Remoting.Contexts;

namespace EvveRo
{
    /// <summary>
    /// Before the form loads, the caller must set CurrentTreeNode, whose Name parses to the
    /// statement id and whose Parent.Name parses to the metadata source id, and DsKeyNode, the key
    /// into Default.dicDataSource read by InsertValueInCombobox.
    /// </summary>
    public class DSDesign : Form
    {
        #region Global Variables
        /// <summary>
        /// Icon index for the row being saved; btnConfirmEdit_Click resets it to
        /// IconCode_ColumnBase for each row and then may switch it to one of the other IconCode_
        /// values.
        /// </summary>
        public static int Iconcode = 0;
        /// <summary>
        /// The IconCode_ values are image indexes for tree nodes, passed to
        /// SetTypeInTreeViewFastNode when a row is saved.
        /// </summary>
        public static int IconCode_ColumnBase = 2;
        public static int IconCode_ColumnModi = 6;
        public static int IconCode_ColumnPKBs = 7;
        public static int IconCode_ColumnPKMd = 8;
        public TreeNode CurrentTreeNode { get; set; }
        public static Dictionary<int, DataTable> loadedDesignFromDS = new Dictionary<int, DataTable>();
        /// <summary>
        /// Comma-joined Key+ column names, built by SetPksList from keysOrder in key order.
        /// </summary>
        public string tPK { get; set; }

        // Changed columns type
        public int DsKeyNode { get; set; }
        /// <summary>
        /// This is keyed by tree node name, '_' and field name, as are dicSourceTarget and
        /// targetUpdate. It is static, so a confirmed dialog's entries outlive the form, and the node-name prefix keeps
        /// statements apart.
        /// </summary>
        public static Dictionary<string, string> editedTypeColumns { get; set; } = new Dictionary<string, string>();
        // editedTypeColumns as it was when the dialog opened, put back when the dialog closes unconfirmed.
        private Dictionary<string, string> editedTypeColumnsAtOpen;
        public TreeNodeCollection tnColumns { get; set; }
        // Dictionary to store columns XPress, if pk (0 and idx), varchar(max)
        public static Dictionary<string, SourceTargetNew> dicSourceTarget = new Dictionary<string, SourceTargetNew>();
        /// <summary>
        /// Pass-through to the caption label, so a caller can set the table name shown above the
        /// grid.
        /// </summary>
        public string lblTableNameProp
        {
            get { return lblTableName.Text; }
            set { lblTableName.Text = value; }
        }
        public static string tQueryProp { get; set; }

        /// <summary>
        /// Maps Key+ order number to column name. MountDesignData seeds it during load, each Key+
        /// click adds or removes an entry, RearrangePKTargetKeys renumbers it from 1, and
        /// SetPksList writes it out on confirm.
        /// </summary>
        public SortedList<int, string> keysOrder { get; set; } = new SortedList<int, string>();

        public static EvveRo.CustomControls.TreeViewFast SourceTableForDW { get; set; }

        /// <summary>
        /// StatementColumn_Key of each column skipped as a duplicate, mapped to its statement id;
        /// DeleteDuplicatedColumns removes these records on confirm.
        /// </summary>
        public static Dictionary<int, int> duplicatedColumns { get; set; } = new Dictionary<int, int>();
        /// <summary>
        /// Unbracketed target names already placed in the grid by MountDesignData; used only to
        /// detect duplicates in a single build.
        /// </summary>
        public static List<string> addedColumns = new List<string>();
        public static bool isDataSourceConnected { get; set; }

        /// <summary>
        /// Per-field overrides that DSDesign_Load applies, matched by lower-cased unbracketed name,
        /// only when the statement has no column list.
        /// </summary>
        public static List<DSC.Model.SourceTargetNew> sourceTargetlist { get; set; } = new List<DSC.Model.SourceTargetNew>();
        #endregion

        #region Designer Fields
        private System.ComponentModel.IContainer components;
        private Label label4;
        private Button btnCancelEdit;
        private Button btnConfirmEdit;
        private Label lblTableName;
        private DSGridView dgvFields;
        private PictureBox pictureBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Button bhelp;
        private Label lResale;
        private Label lVersion;
        private DataGridViewTextBoxColumn PK;
        private DataGridViewTextBoxColumn fieldCol;
        private DataGridViewTextBoxColumn typeOrigin;
        private DataGridViewCheckBoxColumn Force;
        private DataGridViewTextBoxColumn PKTarget;
        private DataGridViewComboBoxColumn typeCol;
        private DataGridViewTextBoxColumn xpressCol;
        private DataGridViewTextBoxColumn isDsKeyCol;
        private DataGridViewTextBoxColumn dwCol;
        private ContextMenuStrip cmsForceAll;
        private ToolStripMenuItem tsmForceAll;
        private ToolStripMenuItem tmsAllVarchar;
        private ToolStripMenuItem tmsAllDateTime;
        private ToolStripMenuItem tsmUnforced;
        private Button lightbulb;
        private ToolTip toolTipDesign;
        #endregion

        public DSDesign()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Builds the unbound DataTable behind the grid, with every column holding text, from the
        /// statement with id stmId. It also adds each target key to _keysOrder and records
        /// duplicates in the static lists. Any exception ends the build silently, so the caller may
        /// get an empty or partly filled table.
        /// </summary>
        public static DataTable MountDesignData(int stmId, SortedList<int, string> _keysOrder)
        {
            // Both lists are static and describe only the latest build, so they are emptied first.
            duplicatedColumns.Clear();
            addedColumns.Clear();
            DataTable dtDesign_Left = new DataTable();
            dtDesign_Left.Columns.Add("PK");
            dtDesign_Left.Columns.Add("PKTarget");
            dtDesign_Left.Columns.Add("fieldCol");
            dtDesign_Left.Columns.Add("xpressCol");
            dtDesign_Left.Columns.Add("typeOrigin");
            dtDesign_Left.Columns.Add("dwCol");
            dtDesign_Left.Columns.Add("isDsKeyCol");
            dtDesign_Left.Columns.Add("Force");
            try
            {
                // An unknown stmId throws here and is caught by the outer catch, which leaves an
                // empty table.
                DSStatement stm = Default.dicStatement[stmId];
                string tableName = DSStatement.GetOriginalTableFromStatement(stm);
                int sourceId = stm.vStatement_DataSource_Key;

                // If a not select statement try and fails Work_Statement more then 1 retries (from P.U. columns issues)
                // This extra if was added to handle that.
                if (string.IsNullOrEmpty(stm.vStatement_SQLStatement_Light))
                    DSCMapping.Work_Statement(stm);

                // Rebuilds the control column list from the light SQL when that list is empty but
                // columns exist; the filter below depends on Work_CtrlColumnName.
                if (string.IsNullOrEmpty(stm.Work_CtrlColumnSList) && Default.dicStatement[stmId].vStamentColumnsList.Count > 0)
                    DSCMapping.BuildColumnList(stm.vStatement_SQLStatement_Light, stm, true);

                // With no statement columns at all, falls back to the field list held in
                // metadataObj for the source and table, if both are known and that list has
                // fields.
                if (Default.dicStatement[stmId].vStamentColumnsList.Count == 0)
                    if (Default.metadataObj.ContainsKey(sourceId) && Default.metadataObj[sourceId].tables.ContainsKey(tableName) && Default.metadataObj[sourceId].tables[tableName].fields.Count > 0)
                        Default.dicStatement[stmId].InsertFieldsInStmColList(Default.metadataObj[sourceId].tables[tableName], stm);

                // Rows come out sorted by unbracketed target name, ignoring case, and the grid is
                // made unsortable, so this order is the one the user sees.
                if (Default.dicStatement[stmId].vStamentColumnsList.Count > 0)
                {
                    // Bring PKs, TargetPK
                    DSCMapping.BuildTargetPKSequence(stm);

                    // Order design  as Pks at the top of design
                    foreach (DSStatementColumns c in stm.vStamentColumnsList.OrderBy(c => DSToolkitBase.DSUnBracket(c.TargetColumnName), StringComparer.CurrentCultureIgnoreCase))
                    {
                        // Columns whose source name is not in the control list are left out of the
                        // grid.
                        if (!stm.Work_CtrlColumnName.Contains(DSToolkitBase.DSUnBracket(c.SourceColumnName, false))) continue;

                        // A later column with the same unbracketed target name as one already
                        // shown is not displayed but queued for deletion on confirm.
                        if (addedColumns.Contains(DSToolkitBase.DSUnBracket(c.TargetColumnName)))
                        {
                            duplicatedColumns.Add(c.StatementColumn_Key, c.StatementID);
                            continue;
                        }

                        DataRow row = dtDesign_Left.NewRow();
                        row["PK"] = c.SourcePKSequence;
                        row["PKTarget"] = c.TargetPKSequence;
                        row["fieldCol"] = DSToolkitBase.DSUnBracket(c.TargetColumnName);
                        row["typeOrigin"] = c.SourceType.ToLower();
                        string dwType = ReturnDwTypeAsVarchar50(c);
                        row["dwCol"] = dwType; // Compare types

                        row["Force"] = c.Temp_Tbl_ForceVMax ? "1" : "0";
                        // A char key column with no transform gets a default cast to its key type;
                        // for example a key typed char(10) gets TRY_CAST([name] AS ...) using the
                        // ReturnDwTypeAsVarchar50 result.
                        row["xpressCol"] = (c.TransformSQL == "" && c.TargetPKSequence > 0 && c.TargetType.ToLower().Contains("char(") ? "TRY_CAST([" + c.TargetColumnName + "] AS " + dwType + ")" : c.TransformSQL);
                        dtDesign_Left.Rows.Add(row);

                        addedColumns.Add(DSToolkitBase.DSUnBracket(c.TargetColumnName));

                        try
                        {
                            if (c.TargetPKSequence > 0)
                            {
                                // Key sequences must be unique in the SortedList; a taken sequence
                                // moves to one past the highest, for example keys {1,2} and a
                                // second column with sequence 1 gives 3, and the row's PKTarget
                                // shows that number.
                                int kId = _keysOrder.ContainsKey(c.TargetPKSequence) ? _keysOrder.Last().Key + 1 : c.TargetPKSequence;
                                _keysOrder.Add(kId, c.TargetColumnName);
                                row["PKTarget"] = kId;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch { }

            return dtDesign_Left;
        }
        /// <summary>
        /// Returns the type stored in dwCol. Non-key columns, and keys whose target type has no
        /// "char(", get TargetType lower-cased. Char keys get a varchar type of at most 50, with
        /// varchar(50) on any failure.
        /// </summary>
        public static string ReturnDwTypeAsVarchar50(DSStatementColumns cols)
        {
            int dwTypeSize = 50;
            string defaultCharPk = "varchar(50)";
            if (cols.TargetPKSequence > 0 && cols.TargetType.ToLower().Contains("char("))
            {
                try
                {
                    // A max-sized char key can't be kept, so it takes the 50 default.
                    if (cols.TargetType.ToLower().Contains("max")) return defaultCharPk;
                    // Takes the text between "(" and the final character, for example "char(10)"
                    // with "(" at index 4 yields start 5 and length 8 - 4 - 2 = 2, giving "10".
                    string tgtColSize = cols.TargetType.Substring(cols.TargetType.IndexOf('(') + 1, cols.TargetType.Length - cols.TargetType.IndexOf('(') - 2);
                    // Sizes above 50 are capped, so "char(200)" becomes "50"; a non-numeric size
                    // throws and falls to the catch.
                    if (int.Parse(tgtColSize) > dwTypeSize) tgtColSize = dwTypeSize.ToString();
                    if (dwTypeSize.ToString() != tgtColSize)
                        defaultCharPk = defaultCharPk.Replace("({defaultSize})", "(" + tgtColSize + ")");
                    return defaultCharPk;
                }
                catch
                {
                    return "varchar(50)";
                }
            }
            else
            {
                // Any type other than a key with "char(" passes through unchanged apart from case.
                return cols.TargetType.ToLower();
            }
        }
        #region Event Handlers

        /// <summary>
        /// Binds the grid, adds the Key+ checkbox column and puts a starting type in every combo.
        /// Event handlers that react to cell changes are detached while this runs.
        /// </summary>
        private void DSDesign_Load(object sender, EventArgs e)
        {
            // Copies the shared dictionary rather than referencing it, so later edits can be
            // thrown away by DSDesign_FormClosed.
            editedTypeColumnsAtOpen = new Dictionary<string, string>(editedTypeColumns);
            try
            {
                lVersion.Text = Default.gAppCnstETLTopVrsn;

                // https://docs.microsoft.com/en-us/dotnet/desktop/winforms/controls/walkthrough-using-a-check-box-column-in-the-windows-forms-datagridview-control
                CustomCheckBoxColumn cbxCol = new CustomCheckBoxColumn
                {
                    Width = 50,
                    Label = "",
                    Name = "PKSeqTarget",
                    HeaderText = "Key +",
                    ToolTipText = "Key+: Indexing for Upsert and OData extractions.\r\nUpsert: Select columns for a unique key.\r\nLarge OData extractions: Select columns for an index as granular as possible and time ascending."
                };
                cbxCol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                // Placed at index 1, just after the source key column; the other handlers find it
                // by the name PKSeqTarget.
                dgvFields.Columns.Insert(1, cbxCol);

                TreeNode currentNode = CurrentTreeNode;
                // The node name must parse to a statement id or the catch below shows the error.
                int tag = int.Parse(currentNode.Name);

                string editedTypekey = string.Empty;

                // Passes this form's keysOrder, so the Key+ numbers from the statement are in
                // place before any click.
                dgvFields.DataSource = MountDesignData(tag, keysOrder);
                // Detached so the cell changes below don't run the Key+ fill for every change; it
                // is attached again and called once after the loop.
                dgvFields.DataBindingComplete -= dgvFields_DataBindingComplete;
                foreach (DataGridViewRow row in dgvFields.Rows)
                {
                    // The sourceTargetlist overlay is used only for statements with no column
                    // list. A matched field is shown in bold, and its key, expression and type
                    // fill cells that are still empty or zero.
                    if (Default.dicStatement[tag].vStamentColumnsList.Count <= 0)
                    {
                        int SourceTargetIndex = sourceTargetlist.FindIndex(s => DSToolkitBase.DSLowerUnBracket(s.fieldName) == DSToolkitBase.DSLowerUnBracket(row.Cells["fieldCol"].Value.ToString()));
                        if (SourceTargetIndex >= 0)
                        {
                            row.Cells["fieldCol"].Style = new DataGridViewCellStyle() { Font = new Font(dgvFields.Font, FontStyle.Bold) };
                            if (row.Cells["PK"].Value.ToString() == "0")
                                row.Cells["PK"].Value = sourceTargetlist[SourceTargetIndex].isPk;
                            if (row.Cells["xpressCol"].Value.ToString().Trim() == "")
                                row.Cells["xpressCol"].Value = sourceTargetlist[SourceTargetIndex].xpress;
                            if (!string.IsNullOrEmpty(sourceTargetlist[SourceTargetIndex].columnType.Trim()))
                            {
                                row.Cells["dwCol"].Value = sourceTargetlist[SourceTargetIndex].columnType.ToLower();
                                row.Cells["typeCol"].Value = sourceTargetlist[SourceTargetIndex].columnType.ToLower();
                            }
                        }
                    }
                    // Just with user change
                    editedTypekey = DSToolkitBase.DSUnBracket(CurrentTreeNode.Name + "_" + row.Cells["fieldCol"].Value.ToString());
                    // typeCol has no data binding, so its Value is null unless the overlay above
                    // set it; in that case the combo gets the hidden dwCol type.
                    if (!editedTypeColumns.ContainsKey(editedTypekey) || row.Cells["typeCol"].Value == null)
                    {
                        string initialValue = RecoverOriginalValueFromDW(row);
                        InsertValueInCombobox(initialValue, row);
                    }
                }
                dgvFields.DataBindingComplete += dgvFields_DataBindingComplete;
                // Mono raises DataBindingComplete inside the DataSource setter, before the grid has a current row: the Key + boxes are filled now that it has one
                dgvFields_DataBindingComplete(dgvFields, new DataGridViewBindingCompleteEventArgs(System.ComponentModel.ListChangedType.Reset));
                lResale.Text = Default.sInterface_footnote.ToString().Trim();
            }
            catch (Exception ex)
            {
                // Any failure during load shows the exception message to the user and is logged;
                // the grid may then be only partly filled.
                MessageBox.Show("[DS ERROR: 0235] An unexpected behavior happened! Contact support@vendor.example for assistance." + ex.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Default.DSUtilLog("DS Error [ 4300,4413]" + ex.Message, Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Records or overwrites the type picked for a key, so the last pick for a field wins.
        /// </summary>
        private void MarkEditedRow(string currentComboValue, string fieldName)
        {
            if (editedTypeColumns.ContainsKey(fieldName))
                editedTypeColumns[fieldName] = currentComboValue;
            else
                editedTypeColumns.Add(fieldName, currentComboValue);
        }

        /// <summary>
        /// Only the data error raised for the first cell of the first row is cancelled; the others
        /// are left as raised.
        /// </summary>
        private void dgvFields_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex == 0)
            {
                //cancel the error.
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Makes the type combo editable, so the user can type a size such as varchar(120) that is
        /// not in the list.
        /// </summary>
        private void dgvFields_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Verifica se o controle atual é ComboBox
            if (e.Control is ComboBox)
            {
                var cb = e.Control as ComboBox;
                cb.FormattingEnabled = true;
                cb.DropDownStyle = ComboBoxStyle.DropDown;

                // Remove eventos para evitar duplicatas
                cb.LostFocus -= ComboBox_LostFocus;
                cb.LostFocus += ComboBox_LostFocus;
                // The editing control is reused between cells; keeping the current row index in
                // its Name lets ComboBox_LostFocus find the row, and the -= before += keeps a
                // single handler attached.
                cb.Name = dgvFields.CurrentCell.RowIndex.ToString();
            }
        }

        /// <summary>
        /// Accepts a type when its part before "(" is in columntypesSqlServer; for example
        /// "decimal(18,2)" is checked as "decimal".
        /// </summary>
        private bool ValidateTypeColumn(string value, string fieldName)
        {
            var columnType = value.Split('(');
            return DSCSqlServerMetaData.columntypesSqlServer.Contains(columnType[0]);
        }
        /// <summary>
        /// Records whatever text is in the combo when it loses focus, against the row stored in its
        /// Name.
        /// </summary>
        private void ComboBox_LostFocus(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;
            RecordColumnType(cb.Text, int.Parse(cb.Name));
        }

        /// <summary>The type picked for a row's column, checked and recorded.</summary>
        private void RecordColumnType(string currentComboValue, int rowIndex)
        {
            try
            {
                // Cell changes made while recording must not run the Key+ fill, so that handler is
                // off until the end.
                dgvFields.DataBindingComplete -= dgvFields_DataBindingComplete;
                var columnType = currentComboValue.Split('(');
                var dataGridViewRow = dgvFields.Rows[rowIndex];
                string keyField = dataGridViewRow.Cells["fieldCol"].Value.ToString();
                string editedTypekey = DSToolkitBase.DSUnBracket(CurrentTreeNode.Name + "_" + keyField);

                // Only a known base type is stored and applied to the row; otherwise the user is
                // told and nothing changes.
                if (ValidateTypeColumn(columnType[0], keyField))
                {
                    MarkEditedRow(currentComboValue, editedTypekey);
                    InsertValueInCombobox(currentComboValue, dataGridViewRow, true);
                }
                else
                {
                    MessageBox.Show(@"Invalid data type.", @"ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                dgvFields.DataBindingComplete += dgvFields_DataBindingComplete;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS ERL - ComboBox_LostFocus [{DSToolkitBase.LineNumber(307)}]", Default.GetExceptionInformation(ex),
                                          DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }
        }
        /// <summary>
        /// Records a type picked in typeCol when editing ends.
        /// </summary>
        private void dgvFields_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Under Mono the drop-down raises no LostFocus: the type picked is recorded here, unless ComboBox_LostFocus has recorded it
            if (e.RowIndex < 0 || e.ColumnIndex != dgvFields.Columns["typeCol"].Index) return;
            var dataGridViewRow = dgvFields.Rows[e.RowIndex];
            string currentComboValue = dataGridViewRow.Cells["typeCol"].Value?.ToString();
            string editedTypekey = DSToolkitBase.DSUnBracket(CurrentTreeNode.Name + "_" + dataGridViewRow.Cells["fieldCol"].Value.ToString());
            // Skips an empty value, and a value equal, ignoring case, to the one already recorded
            // for this field, so a pick recorded on LostFocus is not processed or prompted for
            // twice.
            if (string.IsNullOrEmpty(currentComboValue) || (editedTypeColumns.ContainsKey(editedTypekey) && editedTypeColumns[editedTypekey].ToLower() == currentComboValue.ToLower())) return;
            RecordColumnType(currentComboValue, e.RowIndex);
        }
        /// <summary>
        /// Handles clicks on the Force and Key+ checkboxes: it updates dicSourceTarget and, for
        /// Key+, keysOrder and the number shown beside the box.
        /// </summary>
        private void dgvFields_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;

            // Detached while running, because EndEdit and the cell changes below can raise further
            // clicks; it is attached again at the end, after errors too.
            dgvFields.CellContentClick -= dgvFields_CellContentClick;
            var dataGridView = (DataGridView)sender;
            try
            {
                var row = dataGridView.Rows[e.RowIndex];
                string keyField = row.Cells["fieldCol"].FormattedValue.ToString();
                string editedTypekey = DSToolkitBase.DSUnBracket(CurrentTreeNode.Name + "_" + keyField);

                if (e.ColumnIndex == dgvFields.Columns["Force"].Index)
                {
                    // Commit the edit so the checkbox value is up to date (the default doesnt work)
                    dataGridView.EndEdit();

                    SourceTargetNew x = new SourceTargetNew
                    {
                        fieldName = keyField,
                        columnType = row.Cells["typeCol"].FormattedValue.ToString(),
                        isPk = row.Cells["PK"].FormattedValue.ToString(),
                        xpress = row.Cells["xpressCol"].FormattedValue.ToString(),
                        isVMax = row.Cells["Force"].Value.ToString(),
                        isPkDw = row.Cells["PKSeqTarget"].Value.ToString()
                    };

                    // Forcing rewrites the expression to a varchar(max) cast; SetComboToVarchar
                    // leaves the type cells unchanged for "max".
                    if (x.isVMax == "1")
                    {
                        SetComboToVarchar(row, "max");
                    }

                    // For a field already present, only isVMax is updated; the other snapshot
                    // values are taken only the first time.
                    if (dicSourceTarget.ContainsKey(editedTypekey))
                        dicSourceTarget[editedTypekey].isVMax = x.isVMax;
                    else
                        dicSourceTarget.Add(editedTypekey, x);
                }
                else if (e.ColumnIndex == dgvFields.Columns["PKSeqTarget"].Index)
                {
                    dataGridView.EndEdit();

                    SourceTargetNew x = new SourceTargetNew
                    {
                        fieldName = keyField,
                        columnType = row.Cells["typeCol"].FormattedValue.ToString(),
                        isPk = row.Cells["PK"].FormattedValue.ToString(),
                        xpress = row.Cells["xpressCol"].FormattedValue.ToString(),
                        isVMax = row.Cells["Force"].Value.ToString(),
                        isPkDw = row.Cells["PKSeqTarget"].Value.ToString()
                    };

                    CustomCheckBoxCell cbxCell = (CustomCheckBoxCell)row.Cells[e.ColumnIndex];
                    // The checkbox value reads "True" when checked. A char column with no
                    // expression gets a varchar(50) cast before the varchar(max) check runs.
                    if (x.isPkDw == "True")
                    {
                        x.xpress = x.xpress == "" && x.columnType.ToLower().Contains("char(") ? "TRY_CAST([" + keyField + "] AS varchar(50))" : x.xpress;
                        row.Cells["xpressCol"].Value = x.xpress;
                        VerifyVarcharMaxType(row, cbxCell);
                    }
                    if (dicSourceTarget.ContainsKey(editedTypekey))
                        dicSourceTarget[editedTypekey].isPkDw = x.isPkDw;
                    else
                        dicSourceTarget.Add(editedTypekey, x);

                    int KeyIDNumber = 0;
                    // Read after VerifyVarcharMaxType, which may have cleared the box when the
                    // user cancelled.
                    if ((bool)cbxCell.Value)
                    {
                        // A newly checked column takes the next number after the highest, for
                        // example keys {1,2} give 3, or 1 when none exist.
                        KeyIDNumber = keysOrder.Count > 0 ? keysOrder.Last().Key + 1 : 1;
                        keysOrder.Add(KeyIDNumber, keyField);
                    }
                    else
                    {
                        // Unchecking removes the entry whose number is shown on the cell's label,
                        // then renumbers the others from 1.
                        KeyIDNumber = keysOrder.Last().Key - 1;
                        keysOrder.Remove(int.Parse(cbxCell.Label));
                        RearrangePKTargetKeys(cbxCell);
                    }
                    // An unchecked box shows "0", the value DSDesign_Load and btnConfirmEdit_Click
                    // read as "no key".
                    cbxCell.Label = (bool)cbxCell.Value ? KeyIDNumber.ToString() : "0";

                    dgvFields.Refresh();
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [371,{DSToolkitBase.LineNumber(396)}]", Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }

            dgvFields.CellContentClick += dgvFields_CellContentClick;
        }

        /// <summary>
        /// Renumbers keysOrder from 1 without changing the order, then copies each column's new
        /// number to its Key+ label. For example {1:A, 3:C, 4:D} becomes {1:A, 2:C, 3:D}.
        /// </summary>
        private void RearrangePKTargetKeys(CustomCheckBoxCell cbxCell)
        {
            int tot = keysOrder.Count;
            SortedList<int, string> _keysOrder = new SortedList<int, string>();
            if (tot > 0)
            {
                // SortedList.Keys is in ascending order, so position a - 1 holds the a-th smallest
                // key.
                for (int a = 1; a <= tot; a++)
                {
                    _keysOrder.Add(a, keysOrder[keysOrder.Keys[a - 1]]);
                }
                keysOrder = _keysOrder;
            }
            // Only rows whose field name is still in keysOrder get a new label; the unchecked
            // row's label is set by the caller.
            foreach (DataGridViewRow r in dgvFields.Rows)
            {
                CustomCheckBoxCell cb = (CustomCheckBoxCell)r.Cells[cbxCell.ColumnIndex];
                string tgtColNm = r.Cells["fieldCol"].Value.ToString();
                var keyFoundIndex = keysOrder.IndexOfValue(tgtColNm);
                if (keyFoundIndex >= 0)
                {
                    cb.Label = keysOrder.Keys[keyFoundIndex].ToString();
                }
            }
        }
        /// <summary>
        /// Checks the hidden dwCol type, not the combo, for varchar(max) on a column just checked
        /// as Key+.
        /// </summary>
        private void VerifyVarcharMaxType(DataGridViewRow row, DataGridViewCheckBoxCell cbxCell)
        {
            if (row.Cells["dwCol"].FormattedValue.ToString().ToLower().Contains("varchar(max)"))
            {
                // OK narrows the type to varchar(50); Cancel takes the key check back off.
                if (DialogResult.OK == MessageBox.Show(@"PK cannot use varchar(max). Format changed to varchar(50). We recommend reviewing the varchar size."
                    , @"Info for Column " + row.Cells["fieldCol"].FormattedValue?.ToString(), MessageBoxButtons.OKCancel))
                {
                    SetComboToVarchar(row, "50");
                }
                else
                {
                    cbxCell.Value = false;
                }
            }
        }
        /// <summary>
        /// Turns a row into a varchar of the given size, or only rewrites its expression when size
        /// is "max". changeXpress false keeps the existing expression.
        /// </summary>
        private void SetComboToVarchar(DataGridViewRow row, string size, bool changeXpress = true)
        {
            try
            {
                // Puts the row's dwCol type into the combo as a user change, which can ask the
                // user to overwrite the expression before the steps below run.
                InsertValueInCombobox(((DataGridViewTextBoxCell)row.Cells["dwCol"]).Value.ToString(), row, true);
                dgvFields.DataBindingComplete -= dgvFields_DataBindingComplete;
                // For "max" the type cells stay as they are; any other size sets both the hidden
                // dwCol and the combo, for example "50" gives varchar(50).
                if (size != "max")
                {
                    ((DataGridViewTextBoxCell)row.Cells["dwCol"]).Value = "varchar(" + size + ")";
                    ((DataGridViewComboBoxCell)row.Cells["typeCol"]).Value = "varchar(" + size + ")";
                }
                // Example: field Code with size "50" gives TRY_CAST([Code] AS varchar(50)).
                if (changeXpress)
                    ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = SetXpressColumnToChar(((DataGridViewTextBoxCell)row.Cells["fieldCol"]).Value.ToString(), size);
                dgvFields.DataBindingComplete += dgvFields_DataBindingComplete;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS ERL - SetComboToVarchar [435,{DSToolkitBase.LineNumber(463)}]", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }
        }
        /// <summary>
        /// Puts a type into a row's combo, first adding it to that cell's items, which a combo cell
        /// needs before it will hold the value. It may also propose or write a matching conversion
        /// expression.
        /// </summary>
        private void InsertValueInCombobox(string currentValueType, DataGridViewRow row, bool fromUserChange = false)
        {
            // Between Origin, Dw and User inputed value ...from custom SQL with wrong datatype...
            if (!((DataGridViewComboBoxCell)row.Cells["typeCol"]).Items.Contains(currentValueType))
                ((DataGridViewComboBoxCell)row.Cells["typeCol"]).Items.Add(currentValueType);
            // The source type is compared with the new type below to decide whether the user is
            // asked before the expression changes.
            string originValueType = ((DataGridViewTextBoxCell)row.Cells["typeOrigin"]).Value.ToString();
            ((DataGridViewComboBoxCell)row.Cells["typeCol"]).Value = currentValueType.ToLower();


            // Expressions are worked out for user changes, or for a starting type that differs
            // from the source when the data source has TypeID 1.
            if (fromUserChange || (currentValueType != originValueType && Default.dicDataSource[DsKeyNode].vDataSource_TypeID == 1))
            {
                string xpressColValue = ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value.ToString();
                string[] _currentValueType = currentValueType.Split('(');
                string fieldName = ((DataGridViewTextBoxCell)row.Cells["fieldCol"]).Value.ToString();
                string overWriteXpressColumn = ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value.ToString();
                // The switch uses the base type before "(", so "datetime2(7)" goes to datetime2
                // and "time(7)" to time.
                switch (_currentValueType[0])
                {
                    // timestamp takes the BINARY(8) to VARCHAR(23) conversion from
                    // SetXpressColumnToChar.
                    case "timestamp":
                        overWriteXpressColumn = SetXpressColumnToChar(fieldName, "23");
                        break;
                    case "date":
                        overWriteXpressColumn = "TRY_CONVERT(date, " + Default.DSBracket(fieldName) + ")";
                        break;
                    case "time":
                        overWriteXpressColumn = "TRY_CONVERT(time, " + Default.DSBracket(fieldName) + ")";
                        break;
                    case "datetime2":
                        overWriteXpressColumn = "TRY_CONVERT(datetime2, " + Default.DSBracket(fieldName) + ")";
                        break;
                    case "datetime":
                        overWriteXpressColumn = "TRY_CONVERT(datetime, " + Default.DSBracket(fieldName) + ")";
                        break;
                    case "real":
                    case "decimal":
                    case "numeric":
                    case "int":
                    case "float":
                    case "money":
                        // Numeric types keep their full text, so "decimal(18,2)" gives
                        // TRY_CONVERT(decimal(18,2), [field]).
                        overWriteXpressColumn = "TRY_CONVERT(" + currentValueType + ", " + Default.DSBracket(fieldName) + ")";
                        break;
                    default:
                        // To work with varchar(max) try convert!
                        if (_currentValueType.Length > 1)
                            overWriteXpressColumn = SetXpressColumnToChar(fieldName, _currentValueType[1].TrimEnd(')'));
                        else
                        {
                            // A type with no size passes ",", which makes SetXpressColumnToChar
                            // return an empty expression; sized types such as "char(10)" give a
                            // varchar(10) cast.
                            overWriteXpressColumn = SetXpressColumnToChar(fieldName, ",");
                        }
                        break;
                }
                // A type that differs from the source is applied only if the user answers Yes. The
                // expression is written and Force set to "1", and only when either the proposed or
                // the current expression is non-empty.
                if (currentValueType != originValueType)
                {
                    // Without a user change no dialog is shown and nothing is written here.
                    if ((!string.IsNullOrEmpty(overWriteXpressColumn) || !string.IsNullOrEmpty(xpressColValue)) && fromUserChange
                          && MessageBox.Show($"Changed data type from {originValueType} to {currentValueType}. " +
                        $"Overwrite T-SQL to: {overWriteXpressColumn} Confirm ? (Recommended: Yes)", @"Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // yes = 6 and No = 7
                        ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = overWriteXpressColumn;
                        ((DataGridViewCheckBoxCell)row.Cells["Force"]).Value = "1";
                    }
                }
                else if (fromUserChange)
                {
                    ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = overWriteXpressColumn;
                    ((DataGridViewCheckBoxCell)row.Cells["Force"]).Value = "1";
                }
                // During load, a starting type of exactly "datetime" gets its TRY_CONVERT
                // expression without asking.
                if (!fromUserChange && currentValueType == "datetime")
                {
                    ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = overWriteXpressColumn;
                }
            }
        }
        /// <summary>
        /// The hidden dwCol cell holds the type MountDesignData worked out, or the sourceTargetlist
        /// override set during load.
        /// </summary>
        private string RecoverOriginalValueFromDW(DataGridViewRow row)
        {
            return row.Cells["dwCol"].Value.ToString();
        }
        /// <summary>
        /// A size containing a comma yields an empty expression. "23" converts the value to
        /// BINARY(8) and then to text with style 1, which in SQL Server gives hex text with a 0x
        /// prefix. Any other size is a plain TRY_CAST to varchar of that size.
        /// </summary>
        private string SetXpressColumnToChar(string fieldName, string size)
        {
            return size.Contains(',') ?
                string.Empty
                :
                (size == "23" ?
                "TRY_CONVERT(VARCHAR(" + size + "), TRY_CONVERT(BINARY(8),[" + fieldName + "]), 1)" :
                                "TRY_CAST([" + fieldName + "] AS varchar(" + size + "))");
        }
        /// <summary>
        /// Writes every grid row back into the statement and the tree, then closes. Any exception
        /// is only logged.
        /// </summary>
        private void btnConfirmEdit_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder sourceTargetNames = new StringBuilder();
                TreeNode currentNode = CurrentTreeNode;
                int tag = int.Parse(currentNode.Name);
                string keyField;
                string s;
                string comboValueType = string.Empty;
                bool isPk = false,
                     isPkMd = false,
                     isVMax = false,
                     isKeyIdx = false;

                // Keyed like editedTypeColumns, so each field appears at most once in the joined
                // column list.
                Dictionary<string, string> targetUpdate = new Dictionary<string, string>();
                DSStatement stmUpdated = Default.dicStatement[tag];
                stmUpdated.vStatement_LoadUKColumns = string.Empty;

                string schema = stmUpdated.vStatement_DsSchemaName;


                string tbl = stmUpdated.vStatement_DsTableName;
                string tableName = (string.IsNullOrEmpty(schema) ? "" : schema + ".") + tbl;

                // The metadata lookup below uses the statement's original table name.
                tableName = DSStatement.GetOriginalTableFromStatement(stmUpdated);

                foreach (DataGridViewRow dataGridViewRow in dgvFields.Rows)
                {
                    Iconcode = IconCode_ColumnBase;
                    keyField = dataGridViewRow.Cells["fieldCol"].Value.ToString();
                    // A source key is any PK value other than "0"; Force counts when it is "1";
                    // Key+ counts when the box is checked.
                    isPk = dataGridViewRow.Cells["PK"].Value != null && !dataGridViewRow.Cells["PK"].Value.ToString().Equals("0");
                    isVMax = dataGridViewRow.Cells["Force"].Value != null && dataGridViewRow.Cells["Force"].Value.ToString().Equals("1");
                    // The checkbox cell holds a bool after DSDesign_Load, hence the cast.
                    isPkMd = dataGridViewRow.Cells["PKSeqTarget"].Value != null && (bool)dataGridViewRow.Cells["PKSeqTarget"].Value;
                    s = DSToolkitBase.DSUnBracket(CurrentTreeNode.Name + "_" + keyField);

                    try
                    {
                        // Marks a row as a metadata key when the source's field list has this name
                        // flagged isPk; lookup failures, such as an unknown table, are ignored.
                        if (Default.metadataObj.Count > 0 && Default.metadataObj[int.Parse(CurrentTreeNode.Parent.Name)].tables.Count > 0)
                        {
                            List<DsField> Fields = Default.metadataObj[int.Parse(CurrentTreeNode.Parent.Name)].tables[tableName].fields;
                            if (Fields != null && Fields.Count > 0)
                            {
                                DsField fld = Fields.Find(f => DSToolkitBase.DSUnBracket(f.name) == DSToolkitBase.DSUnBracket(keyField))
                                    ?.Clone() as DsField;
                                if (fld != null) isKeyIdx = fld.isPk;
                            }
                        }
                    }
                    catch { }
                    // A row counts as changed if it has an expression, is any kind of key, or had
                    // its type picked in this or an earlier confirmed dialog. Only changed rows go
                    // into the joined list.
                    if (!string.IsNullOrEmpty(dataGridViewRow.Cells["xpressCol"].Value.ToString()) || isKeyIdx || isPkMd || isPk || editedTypeColumns.ContainsKey(s))
                    {

                        // A recorded pick wins over the computed dwCol type.
                        comboValueType = editedTypeColumns.ContainsKey(s) ? editedTypeColumns[s] : RecoverOriginalValueFromDW(dataGridViewRow);
                        // A key with no type gets IconCode_ColumnPKBs, a Key+ row gets
                        // IconCode_ColumnPKMd, and any other changed row gets IconCode_ColumnModi.
                        Iconcode = string.IsNullOrEmpty(comboValueType) && (isPk || isKeyIdx) ? IconCode_ColumnPKBs :
                                                         isPkMd ? IconCode_ColumnPKMd : IconCode_ColumnModi;

                        SetTypeInTreeViewFastNode(CurrentTreeNode, keyField, comboValueType, Iconcode);
                        // One record per column, for example
                        // "Amount|decimal(18,2)|TRY_CONVERT(decimal(18,2), [Amount])|0|0|1" for a
                        // Key+ column with no source key.
                        string sourceTarget = dataGridViewRow.Cells["fieldCol"].Value.ToString().Trim() + "|"
                            + comboValueType + "|"
                            + dataGridViewRow.Cells["xpressCol"].Value.ToString().Trim() + "|"
                            + (isPk ? "1" : "0") + "|0|"
                            + (isPkMd ? "1" : "0");

                        if (!targetUpdate.ContainsKey(s))
                        {
                            targetUpdate.Add(s, sourceTarget);
                        }
                    }
                    else
                    {
                        comboValueType = RecoverOriginalValueFromDW(dataGridViewRow);
                        SetTypeInTreeViewFastNode(CurrentTreeNode, keyField, comboValueType, Iconcode);
                    }
                    // Finds the statement column by exact target name, then by unbracketed name,
                    // so both "[Amount]" and "Amount" match.
                    var sourceTargetIndex = Default.dicStatement[tag].vStamentColumnsList.FindIndex(c => c.TargetColumnName == keyField);
                    if (sourceTargetIndex == -1) sourceTargetIndex = Default.dicStatement[tag].vStamentColumnsList.FindIndex(c => DSToolkitBase.DSUnBracket(c.TargetColumnName) == DSToolkitBase.DSUnBracket(keyField));

                    if (sourceTargetIndex > -1)
                    {
                        DSStatementColumns stmColsTemp = Default.dicStatement[tag].vStamentColumnsList[sourceTargetIndex];

                        if (stmColsTemp != null)
                        {
                            // Temporary helpers to create native DW tables
                            if (isVMax) stmColsTemp.Temp_Tbl_Type = "varchar(max)";

                            // Source key order comes from the PK cell and Key+ order from the
                            // checkbox label; both are 0 when the flag is off.
                            stmColsTemp.SourcePKSequence = isPk ? int.Parse(((DataGridViewTextBoxCell)dataGridViewRow.Cells["PK"]).Value.ToString()) : 0;
                            // The label holds the renumbered position that RearrangePKTargetKeys
                            // set.
                            stmColsTemp.TargetPKSequence = isPkMd ? int.Parse(((CustomCheckBoxCell)dataGridViewRow.Cells["PKSeqTarget"]).Label) : 0;
                            stmColsTemp.Temp_Tbl_ForceVMax = isVMax;
                            stmColsTemp.TargetPK = isPkMd;
                            stmColsTemp.TransformSQL = dataGridViewRow.Cells["xpressCol"].Value.ToString().Trim();

                            // A changed target type marks the statement as structurally modified,
                            // checked before TargetType is overwritten below.
                            if (!stmUpdated.Work_UI_IsStructModify && stmColsTemp.TargetType.ToLower().Trim() != comboValueType.ToLower().Trim())
                                stmUpdated.Work_UI_IsEditing = stmUpdated.Work_UI_IsStructModify = true;

                            stmColsTemp.TargetType = comboValueType;
                            stmColsTemp.TargetTypeConvertToAlterTBL = dataGridViewRow.Cells["typeOrigin"].Value.ToString();
                        }
                        Default.dicStatement[tag].vStamentColumnsList[sourceTargetIndex] = stmColsTemp;
                    }
                    // Forcing alone marks the statement as being edited.
                    if (isVMax && !stmUpdated.Work_UI_IsEditing) stmUpdated.Work_UI_IsEditing = true;
                }

                //  flag as changed columns .. or do not store field at all
                foreach (KeyValuePair<string, string> pair in targetUpdate)
                {
                    sourceTargetNames.Append(pair.Value + ';');
                }

                // Writes the Key+ names in order to vStatement_LoadUKColumns, which was emptied at
                // the start.
                SetPksList(tag, keysOrder);

                // The stored list is replaced only when at least one row counted as changed.
                if (sourceTargetNames.Length > 0) Default.dicStatement[tag].vStatement_SourceTargetColumns = sourceTargetNames.ToString();
                // Duplicates found by the last MountDesignData run are deleted only on confirm.
                DeleteDuplicatedColumns();

                stmUpdated.Work_UI_IsStructModify = stmUpdated.Work_UI_IsEditing = true;
                Default.DSUtilLog("Table Design saved: " + Default.dicDataSource[stmUpdated.vStatement_DataSource_Key].vDataSource_Out_Schema + "." + stmUpdated.vStatement_Name_Statement, "", DSConstantArea.ETLExecutableName,
                    100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                // The button's DialogResult is Yes, so DSDesign_FormClosed keeps the recorded type
                // picks.
                Close();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [ 4426,{DSToolkitBase.LineNumber(710)}] An unexpected behavior happened! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }
        }
        /// <summary>
        /// Deletes the duplicate column records from the StatementColumn table, then removes them
        /// from each statement's in-memory list; errors are logged and the rest is skipped.
        /// </summary>
        private void DeleteDuplicatedColumns()
        {
            try
            {
                if (duplicatedColumns.Count == 0) return;

                // Keys are ints, so the list is digits and commas, for example "12,15".
                string stmts = string.Join(",", duplicatedColumns.Keys);
                MetaDataSystem.ExecuteNonQuery("DELETE FROM [StatementColumn] WHERE [StatementColumn_Key] IN (" + stmts.TrimEnd(',') + ")", MetaDataSystem.SQLCommandTimeoutSeconds,
                    MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On);

                // The value of each entry is the statement id, so each record is removed from its
                // own statement.
                foreach (KeyValuePair<int, int> stm in duplicatedColumns)
                {
                    Default.dicStatement[stm.Value].vStamentColumnsList.RemoveAll(c => c.StatementColumn_Key == stm.Key);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [ 4427,{DSToolkitBase.LineNumber(735)}] - Erro when Delete Duplicated Columns! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                    1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }
        }
        /// <summary>
        /// Appends each Key+ name in key order, for example {1:"Id", 2:"Date"} gives "Id,Date", and
        /// stores the result as the statement's unique key list.
        /// </summary>
        private void SetPksList(int stmId, SortedList<int, string> keysOrder)
        {
            foreach (KeyValuePair<int, string> pair in keysOrder)
            {
                // tPK starts null, and += on a null string acts as appending to an empty one.
                tPK += (pair.Value + ',');
            }
            Default.dicStatement[stmId].vStatement_LoadUKColumns = tPK.TrimEnd(',');
            tPK = tPK.TrimEnd(',');
        }
        /// <summary>
        /// Updates the tree node for a field: text "Name (type)" and icon when a type is given, or
        /// only the icon for key rows without one.
        /// </summary>
        private static void SetTypeInTreeViewFastNode(TreeNode tn, string keyField, string comboValueType, int Iconcode)
        {
            try
            {
                // Just set back when new value is not pk
                string[] _comboValueType = comboValueType.Split('(');
                // An empty type leaves the node text alone; its icon changes only for the two key
                // icons.
                if (comboValueType.Trim() != "")
                {
                    if (DSCSqlServerMetaData.columntypesSqlServer.Contains(_comboValueType[0].Trim()))
                    {
                        // Example: "decimal(18,2)" becomes "(decimal(18,2))", so the node reads
                        // "Amount (decimal(18,2))".
                        if (!comboValueType.StartsWith("("))
                            comboValueType = "(" + comboValueType + ")";

                        // Searches child nodes at any depth, first for the bracketed name, then
                        // for the plain one.
                        var fixlocation = tn.Nodes.Find(Default.DSBracket(keyField), true);
                        if (fixlocation.Length == 0)
                            fixlocation = tn.Nodes.Find(keyField, true);

                        if (fixlocation.Length > 0)
                        {
                            fixlocation[0].Text = (keyField + " " + comboValueType).Trim();
                            fixlocation[0].SelectedImageIndex = fixlocation[0].ImageIndex = Iconcode;
                        }
                        else
                            MessageBox.Show(@"Can't find field : " + keyField, @"ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(@"Invalid data type in Field: " + keyField, @"ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else if (Iconcode == IconCode_ColumnPKBs || Iconcode == IconCode_ColumnPKMd)
                {
                    // Looks up the node directly by key among the immediate children only.
                    tn.Nodes[keyField].SelectedImageIndex = tn.Nodes[keyField].ImageIndex = Iconcode;
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [ 621,{DSToolkitBase.LineNumber(789)}] An unexpected behavior happened! Contact support@vendor.example for assistance."
                    , Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }
        }

        #endregion
        /// <summary>
        /// The button's DialogResult is Cancel, so closing restores the type picks as they were at
        /// load.
        /// </summary>
        private void btnCancelEdit_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Assigns back the copy taken at load, so every pick recorded since then is discarded; a
        /// confirmed close keeps them for the next dialog.
        /// </summary>
        private void DSDesign_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancel, Esc or the window's close discard the types picked in this dialog.
            if (DialogResult != DialogResult.Yes)
                editedTypeColumns = editedTypeColumnsAtOpen;
        }
        // Help Design
        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the help page through the shell's default handler for web addresses.
            Process process1 = new Process();
            process1.StartInfo.FileName = "https://help.vendor.example/wiki/spaces/DS/pages/1637023747/ETL+Design+Page";
            process1.Start();
        }

        /// <summary>
        /// Fills every Key+ checkbox that has no value yet from the row's PKTarget text: "0" is
        /// unchecked, and any other value is checked and shown with that number and the edit icon.
        /// It does nothing while the grid has no current row.
        /// </summary>
        private void dgvFields_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            if (dgvFields.CurrentRow != null)
            {
                foreach (DataGridViewRow row in dgvFields.Rows)
                {
                    if (((DataGridViewCheckBoxCell)row.Cells["PKSeqTarget"]).Value == null)
                    {
                        // PKTarget holds the order number set by MountDesignData, for example "2"
                        // for the second key.
                        bool isPkDw = ((DataGridViewTextBoxCell)row.Cells["PKTarget"]).Value.ToString() != "0";
                        ((DataGridViewCheckBoxCell)row.Cells["PKSeqTarget"]).Value = isPkDw;
                        ((CustomCheckBoxCell)row.Cells["PKSeqTarget"]).Label = ((DataGridViewTextBoxCell)row.Cells["PKTarget"]).Value.ToString();
                        ((CustomCheckBoxCell)row.Cells["PKSeqTarget"]).Icon = isPkDw ? Resources.edit1 : new Bitmap(1, 1);
                    }
                }
            }
        }

        /// <summary>
        /// No column can be sorted, so rows stay in the order MountDesignData gave them.
        /// </summary>
        private void dgvFields_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;
        }


        /// <summary>
        /// Sets every Force cell to "1", the column's TrueValue; btnConfirmEdit_Click reads the
        /// cells directly, so no other state is updated.
        /// </summary>
        private void tsmForceAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dgvFields.Rows)
            {
                ((DataGridViewCheckBoxCell)row.Cells["Force"]).Value = "1";
            }
        }

        private void tsmUnforced_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dgvFields.Rows)
            {
                ((DataGridViewCheckBoxCell)row.Cells["Force"]).Value = "0";
            }
        }

        /// <summary>
        /// Forces rows whose source type contains "varchar" or "string", which includes nvarchar.
        /// </summary>
        private void tmsAllVarchar_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dgvFields.Rows)
            {
                string originalType = ((DataGridViewTextBoxCell)row.Cells["typeOrigin"]).Value.ToString().ToLower();
                if (originalType.Contains("varchar") || originalType.Contains("string"))
                    ((DataGridViewCheckBoxCell)row.Cells["Force"]).Value = "1";
            }
        }

        /// <summary>
        /// Forces rows whose source type contains "datetime", which also matches datetime2 and
        /// smalldatetime.
        /// </summary>
        private void tmsAllDateTime_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dgvFields.Rows)
            {
                string originalType = ((DataGridViewTextBoxCell)row.Cells["typeOrigin"]).Value.ToString().ToLower();
                if (originalType.Contains("datetime"))
                    ((DataGridViewCheckBoxCell)row.Cells["Force"]).Value = "1";
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer's components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Each bound column's DataPropertyName matches a column name in the
        /// MountDesignData table; typeCol has no binding and is filled in code. Force uses "1" and
        /// "0" as its true and false values. Enter and Esc map to Confirm and Cancel, whose
        /// DialogResult values Yes and Cancel decide what DSDesign_FormClosed keeps.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSDesign));
            this.label4 = new Label();
            this.btnCancelEdit = new Button();
            this.btnConfirmEdit = new Button();
            this.lblTableName = new Label();
            this.pictureBox1 = new PictureBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lightbulb = new Button();
            this.lVersion = new Label();
            this.panel1 = new Panel();
            this.bhelp = new Button();
            this.dgvFields = new DSGridView();
            this.PK = new DataGridViewTextBoxColumn();
            this.fieldCol = new DataGridViewTextBoxColumn();
            this.typeOrigin = new DataGridViewTextBoxColumn();
            this.Force = new DataGridViewCheckBoxColumn();
            this.PKTarget = new DataGridViewTextBoxColumn();
            this.typeCol = new DataGridViewComboBoxColumn();
            this.xpressCol = new DataGridViewTextBoxColumn();
            this.isDsKeyCol = new DataGridViewTextBoxColumn();
            this.dwCol = new DataGridViewTextBoxColumn();
            this.cmsForceAll = new ContextMenuStrip(this.components);
            this.tsmForceAll = new ToolStripMenuItem();
            this.tmsAllVarchar = new ToolStripMenuItem();
            this.tmsAllDateTime = new ToolStripMenuItem();
            this.tsmUnforced = new ToolStripMenuItem();
            this.lResale = new Label();
            this.toolTipDesign = new ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).BeginInit();
            this.cmsForceAll.SuspendLayout();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.label4, 2);
            this.label4.Dock = DockStyle.Fill;
            this.label4.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = SystemColors.ControlText;
            this.label4.ImeMode = ImeMode.NoControl;
            this.label4.Location = new Point(3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(920, 50);
            this.label4.TabIndex = 47;
            this.label4.Text = "Design";
            this.label4.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnCancelEdit
            // 
            this.btnCancelEdit.DialogResult = DialogResult.Cancel;
            this.btnCancelEdit.Location = new Point(30, 3);
            this.btnCancelEdit.Name = "btnCancelEdit";
            this.btnCancelEdit.Size = new Size(75, 23);
            this.btnCancelEdit.TabIndex = 44;
            this.btnCancelEdit.Text = "Cancel";
            this.btnCancelEdit.UseVisualStyleBackColor = true;
            this.btnCancelEdit.Click += new EventHandler(this.btnCancelEdit_Click);
            // 
            // btnConfirmEdit
            // 
            this.btnConfirmEdit.DialogResult = DialogResult.Yes;
            this.btnConfirmEdit.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnConfirmEdit.Location = new Point(113, 3);
            this.btnConfirmEdit.Name = "btnConfirmEdit";
            this.btnConfirmEdit.Size = new Size(75, 23);
            this.btnConfirmEdit.TabIndex = 43;
            this.btnConfirmEdit.Text = "Confirm";
            this.btnConfirmEdit.UseVisualStyleBackColor = true;
            this.btnConfirmEdit.Click += new EventHandler(this.btnConfirmEdit_Click);
            // 
            // lblTableName
            // 
            this.lblTableName.AutoSize = true;
            this.lblTableName.Dock = DockStyle.Left;
            this.lblTableName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTableName.Location = new Point(3, 56);
            this.lblTableName.Name = "lblTableName";
            this.lblTableName.Size = new Size(97, 35);
            this.lblTableName.TabIndex = 46;
            this.lblTableName.Text = "lblTableName";
            this.lblTableName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.pictureBox1, 3);
            this.pictureBox1.Dock = DockStyle.Top;
            this.pictureBox1.Image = Resources.Splash;
            this.pictureBox1.ImeMode = ImeMode.NoControl;
            this.pictureBox1.Location = new Point(3, 53);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(941, 1);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 48;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.WaitOnLoad = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 21F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.lightbulb, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.lVersion, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.bhelp, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblTableName, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.dgvFields, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lResale, 0, 5);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 6F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            this.tableLayoutPanel1.Size = new Size(967, 769);
            this.tableLayoutPanel1.TabIndex = 49;
            // 
            // lightbulb
            // 
            this.lightbulb.Dock = DockStyle.Bottom;
            this.lightbulb.FlatAppearance.BorderSize = 0;
            this.lightbulb.FlatStyle = FlatStyle.Flat;
            this.lightbulb.ForeColor = SystemColors.Control;
            this.lightbulb.Image = Resources.lightBulb;
            this.lightbulb.Location = new Point(929, 22);
            this.lightbulb.Name = "lightbulb";
            this.lightbulb.Size = new Size(15, 25);
            this.lightbulb.TabIndex = 184;
            this.lightbulb.UseVisualStyleBackColor = true;
            // 
            // lVersion
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.lVersion, 2);
            this.lVersion.Dock = DockStyle.Right;
            this.lVersion.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = ContentAlignment.MiddleRight;
            this.lVersion.Location = new Point(816, 56);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new Size(128, 35);
            this.lVersion.TabIndex = 129;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 3);
            this.panel1.Controls.Add(this.btnCancelEdit);
            this.panel1.Controls.Add(this.btnConfirmEdit);
            this.panel1.Dock = DockStyle.Right;
            this.panel1.Location = new Point(764, 738);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(200, 28);
            this.panel1.TabIndex = 49;
            // 
            // bhelp
            // 
            this.bhelp.Dock = DockStyle.Bottom;
            this.bhelp.FlatStyle = FlatStyle.Flat;
            this.bhelp.ForeColor = SystemColors.Control;
            this.bhelp.Image = Resources.misc_help;
            this.bhelp.ImageAlign = ContentAlignment.BottomCenter;
            this.bhelp.Location = new Point(950, 22);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new Size(14, 25);
            this.bhelp.TabIndex = 181;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new EventHandler(this.bhelp_Click);
            // 
            // dgvFields
            // 
            this.dgvFields.AllowUserToAddRows = false;
            this.dgvFields.AllowUserToDeleteRows = false;
            this.dgvFields.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = Color.FromArgb(224, 224, 224);
            this.dgvFields.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvFields.BackgroundColor = Color.White;
            this.dgvFields.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            this.dgvFields.Columns.AddRange(new DataGridViewColumn[] {
            this.PK,
            this.fieldCol,
            this.typeOrigin,
            this.Force,
            this.PKTarget,
            this.typeCol,
            this.xpressCol,
            this.isDsKeyCol,
            this.dwCol});
            this.tableLayoutPanel1.SetColumnSpan(this.dgvFields, 4);
            this.dgvFields.ContextMenuStrip = this.cmsForceAll;
            this.dgvFields.Dock = DockStyle.Fill;
            this.dgvFields.Location = new Point(3, 94);
            this.dgvFields.MultiSelect = false;
            this.dgvFields.Name = "dgvFields";
            this.dgvFields.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dgvFields.RowHeadersVisible = false;
            this.dgvFields.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.dgvFields.Size = new Size(961, 633);
            this.dgvFields.TabIndex = 5;
            this.dgvFields.CellContentClick += new DataGridViewCellEventHandler(this.dgvFields_CellContentClick);
            this.dgvFields.CellEndEdit += new DataGridViewCellEventHandler(this.dgvFields_CellEndEdit);
            this.dgvFields.ColumnAdded += new DataGridViewColumnEventHandler(this.dgvFields_ColumnAdded);
            this.dgvFields.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.dgvFields_DataBindingComplete);
            this.dgvFields.DataError += new DataGridViewDataErrorEventHandler(this.dgvFields_DataError);
            this.dgvFields.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.dgvFields_EditingControlShowing);
            // 
            // PK
            // 
            this.PK.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.PK.DataPropertyName = "PK";
            this.PK.FillWeight = 30F;
            this.PK.HeaderText = "Src PK";
            this.PK.Name = "PK";
            this.PK.ReadOnly = true;
            this.PK.Resizable = DataGridViewTriState.False;
            this.PK.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.PK.ToolTipText = "Source Unique Key";
            this.PK.Width = 50;
            // 
            // fieldCol
            // 
            this.fieldCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.fieldCol.DataPropertyName = "fieldCol";
            this.fieldCol.FillWeight = 60.07781F;
            this.fieldCol.HeaderText = "Column Name";
            this.fieldCol.Name = "fieldCol";
            this.fieldCol.ReadOnly = true;
            this.fieldCol.Width = 310;
            // 
            // typeOrigin
            // 
            this.typeOrigin.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.typeOrigin.DataPropertyName = "typeOrigin";
            this.typeOrigin.HeaderText = "Source Data Type";
            this.typeOrigin.Name = "typeOrigin";
            this.typeOrigin.ReadOnly = true;
            // 
            // Force
            // 
            this.Force.DataPropertyName = "Force";
            this.Force.FalseValue = "0";
            this.Force.HeaderText = "Force";
            this.Force.Name = "Force";
            this.Force.ToolTipText = "During the process convert the contents of the source format to character.";
            this.Force.TrueValue = "1";
            this.Force.Width = 50;
            // 
            // PKTarget
            // 
            this.PKTarget.DataPropertyName = "PKTarget";
            this.PKTarget.FillWeight = 35F;
            this.PKTarget.HeaderText = "Key +";
            this.PKTarget.Name = "PKTarget";
            this.PKTarget.Resizable = DataGridViewTriState.False;
            this.PKTarget.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.PKTarget.ToolTipText = "Data Warehouse Unique Key";
            this.PKTarget.Visible = false;
            this.PKTarget.Width = 35;
            // 
            // typeCol
            // 
            this.typeCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.typeCol.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            this.typeCol.DropDownWidth = 100;
            this.typeCol.FillWeight = 120F;
            this.typeCol.HeaderText = "Dw Data Type";
            this.typeCol.Items.AddRange(new object[] {
            "bigint",
            "binary(50)",
            "bit",
            "char(10)",
            "date",
            "datetime",
            "datetime2(7)",
            "datetimeoffset(7)",
            "decimal(18,0)",
            "float",
            "geography",
            "geometry",
            "hierarchyid",
            "image",
            "int",
            "money",
            "nchar(10)",
            "ntext",
            "numeric(18,0)",
            "real",
            "smalldatetime",
            "smallint",
            "smallmoney",
            "sql_variant",
            "text",
            "time(7)",
            "timestamp",
            "tinyint",
            "uniqueidentifier",
            "varbinary(50)",
            "varbinary(max)",
            "varchar(50)",
            "varchar(max)",
            "xml"});
            this.typeCol.Name = "typeCol";
            this.typeCol.Resizable = DataGridViewTriState.False;
            this.typeCol.Width = 110;
            // 
            // xpressCol
            // 
            this.xpressCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.xpressCol.DataPropertyName = "xpressCol";
            dataGridViewCellStyle2.NullValue = null;
            this.xpressCol.DefaultCellStyle = dataGridViewCellStyle2;
            this.xpressCol.FillWeight = 60.07781F;
            this.xpressCol.HeaderText = "T-SQL Expression. e.g., LEFT(ColumnName,5)";
            this.xpressCol.Name = "xpressCol";
            this.xpressCol.ToolTipText = "Transform SQL Expression, MS-SQL standard ";
            // 
            // isDsKeyCol
            // 
            this.isDsKeyCol.DataPropertyName = "isDsKeyCol";
            this.isDsKeyCol.HeaderText = "";
            this.isDsKeyCol.Name = "isDsKeyCol";
            this.isDsKeyCol.Visible = false;
            // 
            // dwCol
            // 
            this.dwCol.DataPropertyName = "dwCol";
            this.dwCol.HeaderText = "";
            this.dwCol.Name = "dwCol";
            this.dwCol.Visible = false;
            // 
            // cmsForceAll
            // 
            this.cmsForceAll.Items.AddRange(new ToolStripItem[] {
            this.tsmForceAll,
            this.tmsAllVarchar,
            this.tmsAllDateTime,
            this.tsmUnforced});
            this.cmsForceAll.Name = "cmsForceAll";
            this.cmsForceAll.Size = new Size(175, 92);
            this.cmsForceAll.Text = "Force";
            // 
            // tsmForceAll
            // 
            this.tsmForceAll.Name = "tsmForceAll";
            this.tsmForceAll.Size = new Size(174, 22);
            this.tsmForceAll.Text = "Force All";
            this.tsmForceAll.Click += new EventHandler(this.tsmForceAll_Click);
            // 
            // tmsAllVarchar
            // 
            this.tmsAllVarchar.Name = "tmsAllVarchar";
            this.tmsAllVarchar.Size = new Size(174, 22);
            this.tmsAllVarchar.Text = "Force All Varchar";
            this.tmsAllVarchar.Click += new EventHandler(this.tmsAllVarchar_Click);
            // 
            // tmsAllDateTime
            // 
            this.tmsAllDateTime.Name = "tmsAllDateTime";
            this.tmsAllDateTime.Size = new Size(174, 22);
            this.tmsAllDateTime.Text = "Force All DateTime";
            this.tmsAllDateTime.Click += new EventHandler(this.tmsAllDateTime_Click);
            // 
            // tsmUnforced
            // 
            this.tsmUnforced.Name = "tsmUnforced";
            this.tsmUnforced.Size = new Size(174, 22);
            this.tsmUnforced.Text = "Unforced All";
            this.tsmUnforced.Click += new EventHandler(this.tsmUnforced_Click);
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new Point(3, 735);
            this.lResale.Name = "lResale";
            this.lResale.Size = new Size(45, 13);
            this.lResale.TabIndex = 183;
            this.lResale.Text = "Resales";
            // 
            // toolTipDesign
            // 
            this.toolTipDesign.ToolTipIcon = ToolTipIcon.Info;
            this.toolTipDesign.ToolTipTitle = "Tip";
            // 
            // DSDesign
            // 
            this.AcceptButton = this.btnConfirmEdit;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelEdit;
            this.ClientSize = new Size(967, 769);
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSDesign";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Design Dw Columns";
            this.Load += new EventHandler(this.DSDesign_Load);
            this.FormClosed += new FormClosedEventHandler(this.DSDesign_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).EndInit();
            this.cmsForceAll.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
