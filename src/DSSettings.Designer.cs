namespace EvveRo
{
    partial class DSSettings
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSSettings));
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.lResale = new System.Windows.Forms.Label();
            this.bBack = new System.Windows.Forms.Button();
            this.lVersion = new System.Windows.Forms.Label();
            this.bhelp = new System.Windows.Forms.Button();
            this.MenuPath = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.PathApp = new System.Windows.Forms.ToolStripMenuItem();
            this.PathWork = new System.Windows.Forms.ToolStripMenuItem();
            this.tNotificationandAccessControl = new System.Windows.Forms.Timer(this.components);
            this.tabControlSettings = new System.Windows.Forms.TabControl();
            this.MenuPath.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-1, 418);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(780, 1);
            this.panel1.TabIndex = 49;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(-1, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(788, 29);
            this.label2.TabIndex = 40;
            this.label2.Text = "Settings";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(3, 428);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 67;
            this.lResale.Text = "Resales";
            // 
            // bBack
            // 
            this.bBack.Location = new System.Drawing.Point(699, 428);
            this.bBack.Name = "bBack";
            this.bBack.Size = new System.Drawing.Size(81, 23);
            this.bBack.TabIndex = 86;
            this.bBack.Text = "Back";
            this.bBack.UseVisualStyleBackColor = true;
            this.bBack.Click += new System.EventHandler(this.Back_Click);
            // 
            // lVersion
            // 
            this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lVersion.Location = new System.Drawing.Point(588, 40);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(192, 12);
            this.lVersion.TabIndex = 190;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(744, 12);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 195;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // MenuPath
            // 
            this.MenuPath.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PathApp,
            this.PathWork});
            this.MenuPath.Name = "MenuPath";
            this.MenuPath.Size = new System.Drawing.Size(68, 48);
            // 
            // PathApp
            // 
            this.PathApp.Name = "PathApp";
            this.PathApp.Size = new System.Drawing.Size(67, 22);
            // 
            // PathWork
            // 
            this.PathWork.Name = "PathWork";
            this.PathWork.Size = new System.Drawing.Size(67, 22);
            // 
            // tNotificationandAccessControl
            // 
            this.tNotificationandAccessControl.Enabled = true;
            this.tNotificationandAccessControl.Interval = 500;
            this.tNotificationandAccessControl.Tick += new System.EventHandler(this.tNotificationandAccessControl_Tick);
            // 
            // tabControlSettings
            // 
            this.tabControlSettings.Location = new System.Drawing.Point(2, 55);
            this.tabControlSettings.Name = "tabControlSettings";
            this.tabControlSettings.SelectedIndex = 0;
            this.tabControlSettings.Size = new System.Drawing.Size(778, 358);
            this.tabControlSettings.TabIndex = 213;
            this.tabControlSettings.SelectedIndexChanged += new System.EventHandler(this.tabControlSettings_SelectedIndexChanged);
            // 
            // DSSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(784, 457);
            this.Controls.Add(this.tabControlSettings);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.bBack);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DSSettings";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DSSettings_FormClosing);
            this.Load += new System.EventHandler(this.DSSettings_Load);
            this.MenuPath.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
