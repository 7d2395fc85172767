namespace EvveRo
{
    partial class DSLicense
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
            this.tAgreement = new System.Windows.Forms.RichTextBox();
            this.bDecline = new System.Windows.Forms.Button();
            this.bAgree = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.Location = new System.Drawing.Point(0, 9);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(600, 29);
            this.FTitle.Text = "License Agreement";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tAgreement
            // 
            this.tAgreement.Location = new System.Drawing.Point(12, 48);
            this.tAgreement.Name = "tAgreement";
            this.tAgreement.ReadOnly = true;
            this.tAgreement.Size = new System.Drawing.Size(576, 360);
            this.tAgreement.TabIndex = 0;
            this.tAgreement.Text = "";
            // 
            // bDecline
            // 
            this.bDecline.Location = new System.Drawing.Point(382, 420);
            this.bDecline.Name = "bDecline";
            this.bDecline.Size = new System.Drawing.Size(100, 23);
            this.bDecline.TabIndex = 2;
            this.bDecline.Text = "I Do Not Agree";
            this.bDecline.UseVisualStyleBackColor = true;
            this.bDecline.Click += new System.EventHandler(this.bDecline_Click);
            // 
            // bAgree
            // 
            this.bAgree.Location = new System.Drawing.Point(488, 420);
            this.bAgree.Name = "bAgree";
            this.bAgree.Size = new System.Drawing.Size(100, 23);
            this.bAgree.TabIndex = 1;
            this.bAgree.Text = "I Agree";
            this.bAgree.UseVisualStyleBackColor = true;
            this.bAgree.Click += new System.EventHandler(this.bAgree_Click);
            // 
            // DSLicense
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.tAgreement);
            this.Controls.Add(this.bDecline);
            this.Controls.Add(this.bAgree);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DSLicense";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - License";
            this.ClientSize = new System.Drawing.Size(600, 456);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.RichTextBox tAgreement;
        private System.Windows.Forms.Button bDecline;
        private System.Windows.Forms.Button bAgree;
    }
}
