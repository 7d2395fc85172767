using System;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    partial class TBAgentControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.bSave = new System.Windows.Forms.Button();
            this.dgvAgents = new System.Windows.Forms.DataGridView();
            this.DataSource_Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.customCheckBoxColumn1 = new CustomCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgents)).BeginInit();
            this.SuspendLayout();
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(676, 303);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(91, 23);
            this.bSave.TabIndex = 1;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // dgvAgents
            // 
            this.dgvAgents.AllowUserToAddRows = false;
            this.dgvAgents.AllowUserToDeleteRows = false;
            this.dgvAgents.AllowUserToResizeColumns = false;
            this.dgvAgents.AllowUserToResizeRows = false;
            this.dgvAgents.BackgroundColor = System.Drawing.Color.White;
            this.dgvAgents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAgents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DataSource_Key,
            this.DataSource});
            this.dgvAgents.Location = new System.Drawing.Point(3, 3);
            this.dgvAgents.MultiSelect = false;
            this.dgvAgents.Name = "dgvAgents";
            this.dgvAgents.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvAgents.RowHeadersVisible = false;
            this.dgvAgents.RowHeadersWidth = 51;
            this.dgvAgents.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvAgents.Size = new System.Drawing.Size(764, 294);
            this.dgvAgents.TabIndex = 2;
            this.dgvAgents.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAgents_CellValueChanged);
            this.dgvAgents.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvAgents_DataError);
            // 
            // DataSource_Key
            // 
            this.DataSource_Key.DataPropertyName = "DataSource_Key";
            this.DataSource_Key.HeaderText = "DataSource_Key";
            this.DataSource_Key.MinimumWidth = 6;
            this.DataSource_Key.Name = "DataSource_Key";
            this.DataSource_Key.Visible = false;
            this.DataSource_Key.Width = 6;
            // 
            // DataSource
            // 
            this.DataSource.DataPropertyName = "DataSource";
            this.DataSource.HeaderText = "DataSource";
            this.DataSource.MinimumWidth = 6;
            this.DataSource.Name = "DataSource";
            this.DataSource.Width = 450;
            // 
            // customCheckBoxColumn1
            // 
            this.customCheckBoxColumn1.DataPropertyName = "IsDefault";
            this.customCheckBoxColumn1.HeaderText = "Default?";
            this.customCheckBoxColumn1.Label = null;
            this.customCheckBoxColumn1.MinimumWidth = 6;
            this.customCheckBoxColumn1.Name = "customCheckBoxColumn1";
            this.customCheckBoxColumn1.Width = 50;
            // 
            // TBAgentControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.dgvAgents);
            this.Name = "TBAgentControl";
            this.Size = new System.Drawing.Size(770, 335);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgents)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.DataGridView dgvAgents;
        private CustomCheckBoxColumn customCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataSource_Key;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataSource;
    }
}
