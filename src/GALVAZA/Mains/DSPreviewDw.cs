/*
 * Shows the first rows of the warehouse table that belongs to the statement selected in a target
 * tree. The constructor only stores the tree, and the tree is read when the form's Load event
 * runs. The Load handler climbs from the selected node to its level-1 ancestor, whose Name holds
 * the statement id. It then builds a schema-qualified name from the statement and its data source,
 * asks SQL Server to resolve and quote that name, and fills a read-only grid with a TOP query.
 * Every failure path shows or logs a message and closes the form, so the grid is bound only on
 * success.
 */
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace EvveRo.GALVAZA.Mains
{
    /// <summary>
    /// "Preview Data Warehouse": the first rows of the warehouse table of the statement selected
    /// in the target tree.
    /// </summary>
    public class DSPreviewDw : Form
    {
        private const int PreviewRows = 1000;

        private readonly TreeViewFast tvwDWTables;
        private DataGridView PreviewShow;
        private Label ltblprev;

        /// <summary>
        /// InitializeComponent wires the Load handler, so the tree's selection is read when the
        /// form is shown, not here.
        /// </summary>
        public DSPreviewDw(TreeViewFast tvwDWTables)
        {
            this.tvwDWTables = tvwDWTables;
            InitializeComponent();
        }

        private void DSPreviewDw_Load(object sender, EventArgs e)
        {
            try
            {
                // A column node previews the table it belongs to.
                TreeNode node = tvwDWTables.SelectedNode;
                // For example, a node at level 3 moves to its parent at level 2, then to level 1,
                // and the loop stops; a level-0 node is left as is and rejected below.
                while (node != null && node.Level > 1)
                    node = node.Parent;

                int stmId = 0;
                // The conditions short-circuit in order, so ContainsKey runs only with an id that
                // TryParse produced; a root node, a non-numeric Name or an unknown id all end
                // here.
                if (node == null || node.Level != 1 || !int.TryParse(node.Name, out stmId) || !Default.dicStatement.ContainsKey(stmId))
                {
                    MessageBox.Show("Select a table of the Data Warehouse to preview.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Close();
                    return;
                }

                // The warehouse name is built as Download to CSV builds it: output schema of the
                // data source, then the statement name.
                var statement = Default.dicStatement[stmId];
                // A data source key missing from dicDataSource throws here, and the catch below
                // then logs the error and closes the form.
                string tableName = Default.DSBracket(Default.dicDataSource[statement.vStatement_DataSource_Key].vDataSource_Out_Schema.ToString())
                                   + "." + DSToolkitBase.DSUnBracket(statement.vStatement_Name_Statement, false);
                ltblprev.Text = tableName;

                // DSAdvancedMetadata's Save assigns this connection string, so the preview reads
                // whatever server was last saved there.
                using (SqlConnection conn = new SqlConnection(DSDataWarehouse.ConnectionStrings))
                {
                    conn.Open();

                    // The name is resolved on the server, so only QUOTENAME output reaches the
                    // SELECT text.
                    string quotedTable;
                    using (SqlCommand cmdName = new SqlCommand(@"
                        DECLARE @id INT = OBJECT_ID(@t);
                        SELECT CASE WHEN @id IS NULL THEN NULL ELSE QUOTENAME(OBJECT_SCHEMA_NAME(@id)) + '.' + QUOTENAME(OBJECT_NAME(@id)) END;", conn))
                    {
                        cmdName.Parameters.Add("@t", SqlDbType.NVarChar, 4000).Value = tableName;
                        // OBJECT_ID yields NULL for a name it cannot resolve, so the batch returns
                        // NULL, ExecuteScalar hands back DBNull, and the as cast turns that into
                        // null.
                        quotedTable = cmdName.ExecuteScalar() as string;
                    }

                    if (string.IsNullOrEmpty(quotedTable))
                    {
                        MessageBox.Show("The table " + tableName + " does not exist in the Data Warehouse yet.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Close();
                        return;
                    }

                    // TOP has no ORDER BY, so which rows appear is not fixed, and NOLOCK can
                    // return rows of a load still in progress.
                    using (SqlCommand cmd = new SqlCommand("SELECT TOP (@Rows) * FROM " + quotedTable + " WITH (NOLOCK)", conn))
                    {
                        cmd.Parameters.Add("@Rows", SqlDbType.Int).Value = PreviewRows;
                        cmd.CommandTimeout = RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutSeconds;
                        DataTable dt = new DataTable();
                        using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                        {
                            // The connection is already open, so Fill uses it and leaves it open
                            // for the using block to close.
                            adp.Fill(dt);
                        }
                        PreviewShow.DataSource = dt;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a command timeout, is logged under PVW002, and the form
                // closes without binding the grid.
                Default.DSUtilLog("[DS ERROR: PVW002] Preview Data Warehouse failed - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
                Close();
            }
        }

        private void PreviewShow_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Cells whose value cannot be shown stay blank instead of raising the grid's dialog.
            e.ThrowException = false;
        }

        /// <summary>
        /// Controls are docked in reverse order of addition, so the label added last takes the top
        /// strip and the grid added first fills the rest; swapping the two Add calls would let the
        /// grid cover the label.
        /// </summary>
        private void InitializeComponent()
        {
            this.PreviewShow = new System.Windows.Forms.DataGridView();
            this.ltblprev = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).BeginInit();
            this.SuspendLayout();
            // 
            // ltblprev
            // 
            this.ltblprev.Dock = System.Windows.Forms.DockStyle.Top;
            this.ltblprev.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.ltblprev.Name = "ltblprev";
            this.ltblprev.Size = new System.Drawing.Size(1124, 28);
            this.ltblprev.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PreviewShow
            // 
            this.PreviewShow.AllowUserToAddRows = false;
            this.PreviewShow.AllowUserToDeleteRows = false;
            this.PreviewShow.BackgroundColor = System.Drawing.Color.White;
            this.PreviewShow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PreviewShow.Name = "PreviewShow";
            this.PreviewShow.ReadOnly = true;
            this.PreviewShow.RowHeadersVisible = false;
            this.PreviewShow.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.PreviewShow_DataError);
            // 
            // DSPreviewDw
            // 
            this.ClientSize = new System.Drawing.Size(1124, 600);
            this.Controls.Add(this.PreviewShow);
            this.Controls.Add(this.ltblprev);
            this.Name = "DSPreviewDw";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Preview Data Warehouse";
            this.Load += new System.EventHandler(this.DSPreviewDw_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
