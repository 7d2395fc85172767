using System.ComponentModel;
using System.Windows.Forms;

namespace EvveRo.GALVAZA.Mains
{
    partial class DSViewLog
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.DataGridView PreviewShow;
        private System.Windows.Forms.Label LogTitle;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Label Ptblprev;
        private RadioButton rLogStats;
        private RadioButton rLogSummary;
        private NumericUpDown ReportLines;
        private Label lRowsRetrieved;
        private Button bRefresh;
        private Label lVersion;
        private Timer timerRefresh;
        private TableLayoutPanel tableLayoutPanel2;
        private TextBox tSearchLog;
        private Button bSearch;
        private Panel panel1;
        private Button lightbulb;
        private ToolTip toolTipSearch;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSViewLog));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.PreviewShow = new System.Windows.Forms.DataGridView();
            this.LogTitle = new System.Windows.Forms.Label();
            this.lResale = new System.Windows.Forms.Label();
            this.Ptblprev = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.rLogSummary = new System.Windows.Forms.RadioButton();
            this.rLogStats = new System.Windows.Forms.RadioButton();
            this.lVersion = new System.Windows.Forms.Label();
            this.bRefresh = new System.Windows.Forms.Button();
            this.ReportLines = new System.Windows.Forms.NumericUpDown();
            this.lRowsRetrieved = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lightbulb = new System.Windows.Forms.Button();
            this.tSearchLog = new System.Windows.Forms.TextBox();
            this.bSearch = new System.Windows.Forms.Button();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.toolTipSearch = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ReportLines)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 5F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 5F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel1.Controls.Add(this.PreviewShow, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.LogTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lResale, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.Ptblprev, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 4, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(800, 450);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // PreviewShow
            // 
            this.PreviewShow.AllowUserToAddRows = false;
            this.PreviewShow.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightGray;
            this.PreviewShow.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.PreviewShow.BackgroundColor = System.Drawing.SystemColors.ScrollBar;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.PreviewShow.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.PreviewShow.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel1.SetColumnSpan(this.PreviewShow, 5);
            this.PreviewShow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PreviewShow.GridColor = System.Drawing.SystemColors.ControlLight;
            this.PreviewShow.Location = new System.Drawing.Point(2, 57);
            this.PreviewShow.Margin = new System.Windows.Forms.Padding(2);
            this.PreviewShow.Name = "PreviewShow";
            this.PreviewShow.ReadOnly = true;
            this.PreviewShow.RowHeadersWidth = 51;
            this.PreviewShow.RowTemplate.Height = 24;
            this.PreviewShow.Size = new System.Drawing.Size(796, 346);
            this.PreviewShow.TabIndex = 0;
            // 
            // LogTitle
            // 
            this.LogTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.LogTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LogTitle.Location = new System.Drawing.Point(2, 33);
            this.LogTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LogTitle.Name = "LogTitle";
            this.LogTitle.Size = new System.Drawing.Size(314, 22);
            this.LogTitle.TabIndex = 1;
            this.LogTitle.Text = "Title";
            // 
            // lResale
            // 
            this.lResale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tableLayoutPanel1.SetColumnSpan(this.lResale, 2);
            this.lResale.Location = new System.Drawing.Point(2, 408);
            this.lResale.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(476, 37);
            this.lResale.TabIndex = 0;
            this.lResale.Text = "lResale";
            // 
            // Ptblprev
            // 
            this.Ptblprev.AutoSize = true;
            this.Ptblprev.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Ptblprev.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Ptblprev.Location = new System.Drawing.Point(322, 0);
            this.Ptblprev.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.Ptblprev.Name = "Ptblprev";
            this.Ptblprev.Size = new System.Drawing.Size(156, 55);
            this.Ptblprev.TabIndex = 2;
            this.Ptblprev.Text = "ETL+ Log";
            this.Ptblprev.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 7;
            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanel2, 3);
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Controls.Add(this.rLogSummary, 3, 1);
            this.tableLayoutPanel2.Controls.Add(this.rLogStats, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.lVersion, 5, 1);
            this.tableLayoutPanel2.Controls.Add(this.bRefresh, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.ReportLines, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.lRowsRetrieved, 2, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(480, 0);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(320, 55);
            this.tableLayoutPanel2.TabIndex = 53;
            // 
            // rLogSummary
            // 
            this.rLogSummary.BackColor = System.Drawing.SystemColors.Control;
            this.rLogSummary.CheckAlign = System.Drawing.ContentAlignment.TopCenter;
            this.tableLayoutPanel2.SetColumnSpan(this.rLogSummary, 2);
            this.rLogSummary.Dock = System.Windows.Forms.DockStyle.Left;
            this.rLogSummary.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rLogSummary.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rLogSummary.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rLogSummary.Location = new System.Drawing.Point(120, 27);
            this.rLogSummary.Margin = new System.Windows.Forms.Padding(0);
            this.rLogSummary.Name = "rLogSummary";
            this.rLogSummary.Size = new System.Drawing.Size(80, 28);
            this.rLogSummary.TabIndex = 147;
            this.rLogSummary.Text = "Table Stats";
            this.rLogSummary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rLogSummary.UseVisualStyleBackColor = false;
            this.rLogSummary.Click += new System.EventHandler(this.DSViewLog_Load);
            // 
            // rLogStats
            // 
            this.rLogStats.BackColor = System.Drawing.SystemColors.Control;
            this.rLogStats.CheckAlign = System.Drawing.ContentAlignment.TopCenter;
            this.rLogStats.Checked = true;
            this.tableLayoutPanel2.SetColumnSpan(this.rLogStats, 2);
            this.rLogStats.Dock = System.Windows.Forms.DockStyle.Left;
            this.rLogStats.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rLogStats.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rLogStats.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rLogStats.Location = new System.Drawing.Point(40, 27);
            this.rLogStats.Margin = new System.Windows.Forms.Padding(0);
            this.rLogStats.Name = "rLogStats";
            this.rLogStats.Size = new System.Drawing.Size(80, 28);
            this.rLogStats.TabIndex = 148;
            this.rLogStats.TabStop = true;
            this.rLogStats.Text = "ETL Log";
            this.rLogStats.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rLogStats.UseVisualStyleBackColor = false;
            this.rLogStats.Click += new System.EventHandler(this.DSViewLog_Load);
            // 
            // lVersion
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.lVersion, 2);
            this.lVersion.Dock = System.Windows.Forms.DockStyle.Right;
            this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lVersion.Location = new System.Drawing.Point(203, 27);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(114, 28);
            this.lVersion.TabIndex = 189;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bRefresh
            // 
            this.bRefresh.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.bRefresh.ForeColor = System.Drawing.SystemColors.Control;
            this.bRefresh.Image = global::EvveRo.Properties.Resources.source_refresh;
            this.bRefresh.Location = new System.Drawing.Point(0, 27);
            this.bRefresh.Margin = new System.Windows.Forms.Padding(0);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(40, 28);
            this.bRefresh.TabIndex = 149;
            this.bRefresh.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bRefresh.UseVisualStyleBackColor = true;
            this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);
            // 
            // ReportLines
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.ReportLines, 2);
            this.ReportLines.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.ReportLines.Location = new System.Drawing.Point(3, 3);
            this.ReportLines.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.ReportLines.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.ReportLines.Name = "ReportLines";
            this.ReportLines.Size = new System.Drawing.Size(74, 20);
            this.ReportLines.TabIndex = 188;
            this.ReportLines.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // lRowsRetrieved
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.lRowsRetrieved, 3);
            this.lRowsRetrieved.Dock = System.Windows.Forms.DockStyle.Left;
            this.lRowsRetrieved.Location = new System.Drawing.Point(80, 0);
            this.lRowsRetrieved.Margin = new System.Windows.Forms.Padding(0);
            this.lRowsRetrieved.Name = "lRowsRetrieved";
            this.lRowsRetrieved.Size = new System.Drawing.Size(87, 27);
            this.lRowsRetrieved.TabIndex = 187;
            this.lRowsRetrieved.Text = "Rows Retrieved";
            this.lRowsRetrieved.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lightbulb);
            this.panel1.Controls.Add(this.tSearchLog);
            this.panel1.Controls.Add(this.bSearch);
            this.panel1.Location = new System.Drawing.Point(563, 408);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(234, 34);
            this.panel1.TabIndex = 184;
            // 
            // lightbulb
            // 
            this.lightbulb.FlatAppearance.BorderSize = 0;
            this.lightbulb.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lightbulb.ForeColor = System.Drawing.SystemColors.Control;
            this.lightbulb.Image = global::EvveRo.Properties.Resources.lightBulb;
            this.lightbulb.Location = new System.Drawing.Point(210, 2);
            this.lightbulb.Name = "lightbulb";
            this.lightbulb.Size = new System.Drawing.Size(15, 25);
            this.lightbulb.TabIndex = 185;
            this.toolTipSearch.SetToolTip(this.lightbulb, resources.GetString("lightbulb.ToolTip"));
            this.lightbulb.UseVisualStyleBackColor = true;
            // 
            // tSearchLog
            // 
            this.tSearchLog.AllowDrop = true;
            this.tSearchLog.CausesValidation = false;
            this.tSearchLog.Location = new System.Drawing.Point(3, 3);
            this.tSearchLog.Name = "tSearchLog";
            this.tSearchLog.Size = new System.Drawing.Size(180, 20);
            this.tSearchLog.TabIndex = 54;
            // 
            // bSearch
            // 
            this.bSearch.Cursor = System.Windows.Forms.Cursors.Hand;
            this.bSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bSearch.ForeColor = System.Drawing.SystemColors.Control;
            this.bSearch.Image = global::EvveRo.Properties.Resources.misc_search;
            this.bSearch.Location = new System.Drawing.Point(183, 4);
            this.bSearch.Name = "bSearch";
            this.bSearch.Size = new System.Drawing.Size(27, 20);
            this.bSearch.TabIndex = 183;
            this.bSearch.UseVisualStyleBackColor = true;
            this.bSearch.Click += new System.EventHandler(this.bSearch_Click);
            // 
            // timerRefresh
            // 
            this.timerRefresh.Interval = 2000;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // toolTipSearch
            // 
            this.toolTipSearch.AutoPopDelay = 10000;
            this.toolTipSearch.InitialDelay = 500;
            this.toolTipSearch.ReshowDelay = 100;
            // 
            // DSViewLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSViewLog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Log";
            this.Load += new System.EventHandler(this.DSViewLog_Load);
            this.Shown += new System.EventHandler(this.DSViewLog_Shown);
            this.Resize += new System.EventHandler(this.DSViewLog_Resize);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ReportLines)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
