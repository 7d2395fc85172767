namespace EvveRo.GALVAZA.Mains
{
    partial class DSPreview
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSPreview));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.PreviewShow = new System.Windows.Forms.DataGridView();
            this.ltblprev = new System.Windows.Forms.Label();
            this.lResale = new System.Windows.Forms.Label();
            this.Ptblprev = new System.Windows.Forms.Label();
            this.lVersion = new System.Windows.Forms.Label();
            this.bClose = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel1.Controls.Add(this.PreviewShow, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.ltblprev, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lResale, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.Ptblprev, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lVersion, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.bClose, 2, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 41F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 41F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1022, 587);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // PreviewShow
            // 
            this.PreviewShow.AllowUserToAddRows = false;
            this.PreviewShow.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightGray;
            this.PreviewShow.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.PreviewShow.BackgroundColor = System.Drawing.SystemColors.ScrollBar;
            this.PreviewShow.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.PreviewShow.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.PreviewShow.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel1.SetColumnSpan(this.PreviewShow, 3);
            this.PreviewShow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PreviewShow.GridColor = System.Drawing.SystemColors.ControlLight;
            this.PreviewShow.Location = new System.Drawing.Point(2, 43);
            this.PreviewShow.Margin = new System.Windows.Forms.Padding(2);
            this.PreviewShow.Name = "PreviewShow";
            this.PreviewShow.ReadOnly = true;
            this.PreviewShow.RowHeadersWidth = 51;
            this.PreviewShow.RowTemplate.Height = 24;
            this.PreviewShow.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.PreviewShow.Size = new System.Drawing.Size(1018, 501);
            this.PreviewShow.TabIndex = 0;
            // 
            // ltblprev
            // 
            this.ltblprev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ltblprev.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ltblprev.Location = new System.Drawing.Point(2, 24);
            this.ltblprev.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.ltblprev.Name = "ltblprev";
            this.ltblprev.Size = new System.Drawing.Size(404, 17);
            this.ltblprev.TabIndex = 1;
            this.ltblprev.Text = "ltblprev";
            // 
            // lResale
            // 
            this.lResale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lResale.Location = new System.Drawing.Point(2, 550);
            this.lResale.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(296, 37);
            this.lResale.TabIndex = 0;
            this.lResale.Text = "lResale";
            // 
            // Ptblprev
            // 
            this.Ptblprev.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.Ptblprev.AutoSize = true;
            this.Ptblprev.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Ptblprev.Location = new System.Drawing.Point(456, 0);
            this.Ptblprev.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.Ptblprev.Name = "Ptblprev";
            this.Ptblprev.Size = new System.Drawing.Size(107, 29);
            this.Ptblprev.TabIndex = 2;
            this.Ptblprev.Text = "Preview";
            this.Ptblprev.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lVersion
            // 
            this.lVersion.Dock = System.Windows.Forms.DockStyle.Right;
            this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lVersion.Location = new System.Drawing.Point(891, 0);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(128, 41);
            this.lVersion.TabIndex = 129;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bClose
            // 
            this.bClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.bClose.Location = new System.Drawing.Point(941, 552);
            this.bClose.Margin = new System.Windows.Forms.Padding(6);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 29);
            this.bClose.TabIndex = 130;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // DSPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1022, 587);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "DSPreview";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Preview";
            this.Load += new System.EventHandler(this.DSPreview_Load);
            this.Resize += new System.EventHandler(this.DSPreview_Resize);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.DataGridView PreviewShow;
        private System.Windows.Forms.Label ltblprev;
        private System.Windows.Forms.Label Ptblprev;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Label lVersion;
        private System.Windows.Forms.Button bClose;
    }
}
