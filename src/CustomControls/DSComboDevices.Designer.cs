using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    partial class DSComboDevices
    {
        private IContainer components = null;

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
            this.cbAgents = new System.Windows.Forms.ComboBox();
            this.DSLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbAgents
            // 
            this.cbAgents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbAgents.FormattingEnabled = true;
            this.cbAgents.Location = new System.Drawing.Point(54, 3);
            this.cbAgents.Name = "cbAgents";
            this.cbAgents.Size = new System.Drawing.Size(293, 21);
            this.cbAgents.TabIndex = 0;
            // 
            // DSLabel
            // 
            this.DSLabel.AutoSize = true;
            this.DSLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.DSLabel.Location = new System.Drawing.Point(4, 0);
            this.DSLabel.Name = "DSLabel";
            this.DSLabel.Size = new System.Drawing.Size(44, 27);
            this.DSLabel.TabIndex = 1;
            this.DSLabel.Text = "Device:";
            this.DSLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.57143F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 85.42857F));
            this.tableLayoutPanel1.Controls.Add(this.cbAgents, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.DSLabel, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(350, 27);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // DSComboDevices
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "DSComboDevices";
            this.Size = new System.Drawing.Size(348, 28);
            this.Load += new System.EventHandler(this.DSComboDevices_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.ComboBox cbAgents;
        private Label DSLabel;
        private TableLayoutPanel tableLayoutPanel1;
    }
}
