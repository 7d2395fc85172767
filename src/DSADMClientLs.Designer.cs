namespace EvveRo
{
    partial class DSADMClientLs
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.FTitle = new System.Windows.Forms.Label();
            this.dgvEntities = new System.Windows.Forms.DataGridView();
            this.cEntityID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cLocked = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bNew = new System.Windows.Forms.Button();
            this.bDuplicate = new System.Windows.Forms.Button();
            this.bDelete = new System.Windows.Forms.Button();
            this.bEdit = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvEntities)).BeginInit();
            this.SuspendLayout();
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.Location = new System.Drawing.Point(0, 9);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(560, 29);
            this.FTitle.Text = "Entities";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dgvEntities
            // 
            this.dgvEntities.AllowUserToAddRows = false;
            this.dgvEntities.AllowUserToDeleteRows = false;
            this.dgvEntities.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvEntities.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cEntityID,
            this.cName,
            this.cVersion,
            this.cLocked});
            this.dgvEntities.Location = new System.Drawing.Point(12, 48);
            this.dgvEntities.MultiSelect = false;
            this.dgvEntities.Name = "dgvEntities";
            this.dgvEntities.ReadOnly = true;
            this.dgvEntities.RowHeadersVisible = false;
            this.dgvEntities.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvEntities.Size = new System.Drawing.Size(536, 300);
            this.dgvEntities.TabIndex = 0;
            this.dgvEntities.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvEntities_CellDoubleClick);
            // 
            // columns
            // 
            this.cEntityID.HeaderText = "Entity ID";
            this.cEntityID.Name = "cEntityID";
            this.cName.HeaderText = "Name";
            this.cName.Name = "cName";
            this.cVersion.HeaderText = "Version";
            this.cVersion.Name = "cVersion";
            this.cLocked.HeaderText = "Locked";
            this.cLocked.Name = "cLocked";
            // 
            // bNew
            // 
            this.bNew.Location = new System.Drawing.Point(12, 360);
            this.bNew.Name = "bNew";
            this.bNew.Size = new System.Drawing.Size(75, 23);
            this.bNew.TabIndex = 1;
            this.bNew.Text = "New";
            this.bNew.UseVisualStyleBackColor = true;
            this.bNew.Click += new System.EventHandler(this.bNew_Click);
            // 
            // bDuplicate
            // 
            this.bDuplicate.Location = new System.Drawing.Point(93, 360);
            this.bDuplicate.Name = "bDuplicate";
            this.bDuplicate.Size = new System.Drawing.Size(75, 23);
            this.bDuplicate.TabIndex = 2;
            this.bDuplicate.Text = "Duplicate";
            this.bDuplicate.UseVisualStyleBackColor = true;
            this.bDuplicate.Click += new System.EventHandler(this.bDuplicate_Click);
            // 
            // bDelete
            // 
            this.bDelete.Location = new System.Drawing.Point(174, 360);
            this.bDelete.Name = "bDelete";
            this.bDelete.Size = new System.Drawing.Size(75, 23);
            this.bDelete.TabIndex = 3;
            this.bDelete.Text = "Delete";
            this.bDelete.UseVisualStyleBackColor = true;
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // bEdit
            // 
            this.bEdit.Location = new System.Drawing.Point(473, 360);
            this.bEdit.Name = "bEdit";
            this.bEdit.Size = new System.Drawing.Size(75, 23);
            this.bEdit.TabIndex = 4;
            this.bEdit.Text = "Open";
            this.bEdit.UseVisualStyleBackColor = true;
            this.bEdit.Click += new System.EventHandler(this.bEdit_Click);
            // 
            // DSADMClientLs
            // 
            this.AcceptButton = this.bEdit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 396);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.dgvEntities);
            this.Controls.Add(this.bNew);
            this.Controls.Add(this.bDuplicate);
            this.Controls.Add(this.bDelete);
            this.Controls.Add(this.bEdit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DSADMClientLs";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Entities";
            ((System.ComponentModel.ISupportInitialize)(this.dgvEntities)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.DataGridView dgvEntities;
        private System.Windows.Forms.DataGridViewTextBoxColumn cEntityID;
        private System.Windows.Forms.DataGridViewTextBoxColumn cName;
        private System.Windows.Forms.DataGridViewTextBoxColumn cVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn cLocked;
        private System.Windows.Forms.Button bNew;
        private System.Windows.Forms.Button bDuplicate;
        private System.Windows.Forms.Button bDelete;
        private System.Windows.Forms.Button bEdit;
    }
}
