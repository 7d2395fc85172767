namespace EvveRo.CustomControls
{
    partial class TBDataWarehouse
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
            this.dgDWS = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bNew = new System.Windows.Forms.Button();
            this.bModify = new System.Windows.Forms.Button();
            this.bConfirm = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgDWS)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgDWS
            // 
            this.dgDWS.AllowUserToAddRows = false;
            this.dgDWS.AllowUserToDeleteRows = false;
            this.dgDWS.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgDWS.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgDWS.BackgroundColor = System.Drawing.Color.White;
            this.dgDWS.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgDWS.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgDWS.Location = new System.Drawing.Point(3, 3);
            this.dgDWS.MultiSelect = false;
            this.dgDWS.Name = "dgDWS";
            this.dgDWS.ReadOnly = true;
            this.dgDWS.RowHeadersVisible = false;
            this.dgDWS.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgDWS.Size = new System.Drawing.Size(764, 274);
            this.dgDWS.TabIndex = 91;
            this.dgDWS.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgDWS_DataBindingComplete);
            this.dgDWS.SelectionChanged += new System.EventHandler(this.dgDWS_SelectionChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.bNew);
            this.panel1.Controls.Add(this.bModify);
            this.panel1.Controls.Add(this.bConfirm);
            this.panel1.Location = new System.Drawing.Point(462, 283);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(305, 31);
            this.panel1.TabIndex = 89;
            // 
            // bNew
            // 
            this.bNew.Location = new System.Drawing.Point(80, 3);
            this.bNew.Name = "bNew";
            this.bNew.Size = new System.Drawing.Size(66, 23);
            this.bNew.TabIndex = 85;
            this.bNew.Text = "Add New";
            this.bNew.UseVisualStyleBackColor = true;
            this.bNew.Click += new System.EventHandler(this.bNew_Click);
            // 
            // bModify
            // 
            this.bModify.Location = new System.Drawing.Point(154, 3);
            this.bModify.Name = "bModify";
            this.bModify.Size = new System.Drawing.Size(66, 23);
            this.bModify.TabIndex = 86;
            this.bModify.Text = "Modify";
            this.bModify.UseVisualStyleBackColor = true;
            this.bModify.Click += new System.EventHandler(this.bModify_Click);
            // 
            // bConfirm
            // 
            this.bConfirm.Location = new System.Drawing.Point(227, 3);
            this.bConfirm.Name = "bConfirm";
            this.bConfirm.Size = new System.Drawing.Size(66, 23);
            this.bConfirm.TabIndex = 87;
            this.bConfirm.Text = "Save";
            this.bConfirm.UseVisualStyleBackColor = true;
            this.bConfirm.Click += new System.EventHandler(this.bConfirm_Click);
            // 
            // TBDataWarehouse
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgDWS);
            this.Controls.Add(this.panel1);
            this.Name = "TBDataWarehouse";
            this.Size = new System.Drawing.Size(770, 319);
            ((System.ComponentModel.ISupportInitialize)(this.dgDWS)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView dgDWS;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button bConfirm;
        private System.Windows.Forms.Button bModify;
        private System.Windows.Forms.Button bNew;
    }
}
