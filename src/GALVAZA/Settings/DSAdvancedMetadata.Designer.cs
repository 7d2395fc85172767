namespace EvveRo.GALVAZA.Settings
{
    partial class DSAdvancedMetadata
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
            this.lServerName = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.lDBName = new System.Windows.Forms.Label();
            this.tDBName = new System.Windows.Forms.TextBox();
            this.lLogin = new System.Windows.Forms.Label();
            this.tLogin = new System.Windows.Forms.TextBox();
            this.lPassword = new System.Windows.Forms.Label();
            this.tPassword = new System.Windows.Forms.TextBox();
            this.bCheck = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.Location = new System.Drawing.Point(0, 9);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(416, 29);
            this.FTitle.Text = "Metadata Server";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lServerName / tServerName
            // 
            this.lServerName.Location = new System.Drawing.Point(12, 60);
            this.lServerName.Name = "lServerName";
            this.lServerName.Size = new System.Drawing.Size(100, 20);
            this.lServerName.Text = "Server";
            this.tServerName.Location = new System.Drawing.Point(118, 57);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(286, 20);
            this.tServerName.TabIndex = 1;
            // 
            // lDBName / tDBName
            // 
            this.lDBName.Location = new System.Drawing.Point(12, 90);
            this.lDBName.Name = "lDBName";
            this.lDBName.Size = new System.Drawing.Size(100, 20);
            this.lDBName.Text = "Database";
            this.tDBName.Location = new System.Drawing.Point(118, 87);
            this.tDBName.Name = "tDBName";
            this.tDBName.Size = new System.Drawing.Size(286, 20);
            this.tDBName.TabIndex = 2;
            // 
            // lLogin / tLogin
            // 
            this.lLogin.Location = new System.Drawing.Point(12, 120);
            this.lLogin.Name = "lLogin";
            this.lLogin.Size = new System.Drawing.Size(100, 20);
            this.lLogin.Text = "Login";
            this.tLogin.Location = new System.Drawing.Point(118, 117);
            this.tLogin.Name = "tLogin";
            this.tLogin.Size = new System.Drawing.Size(286, 20);
            this.tLogin.TabIndex = 3;
            // 
            // lPassword / tPassword
            // 
            this.lPassword.Location = new System.Drawing.Point(12, 150);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(100, 20);
            this.lPassword.Text = "Password";
            this.tPassword.Location = new System.Drawing.Point(118, 147);
            this.tPassword.Name = "tPassword";
            this.tPassword.Size = new System.Drawing.Size(286, 20);
            this.tPassword.TabIndex = 4;
            this.tPassword.UseSystemPasswordChar = true;
            // 
            // bCheck
            // 
            this.bCheck.Location = new System.Drawing.Point(164, 195);
            this.bCheck.Name = "bCheck";
            this.bCheck.Size = new System.Drawing.Size(78, 23);
            this.bCheck.TabIndex = 5;
            this.bCheck.Text = "Test";
            this.bCheck.UseVisualStyleBackColor = true;
            this.bCheck.Click += new System.EventHandler(this.bCheck_Click);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(248, 195);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 6;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(329, 195);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 7;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // DSAdvancedMetadata
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 236);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.lServerName);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.lDBName);
            this.Controls.Add(this.tDBName);
            this.Controls.Add(this.lLogin);
            this.Controls.Add(this.tLogin);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.tPassword);
            this.Controls.Add(this.bCheck);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DSAdvancedMetadata";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Metadata Conn Config";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.Label lServerName;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label lDBName;
        private System.Windows.Forms.TextBox tDBName;
        private System.Windows.Forms.Label lLogin;
        private System.Windows.Forms.TextBox tLogin;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.TextBox tPassword;
        private System.Windows.Forms.Button bCheck;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bSave;
    }
}
