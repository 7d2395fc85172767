namespace EvveRo.GALVAZA.Settings
{
    partial class DSTokenMetaConn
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSTokenMetaConn));
            this.FTitle = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.bCancel = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bAdvanced = new System.Windows.Forms.Button();
            this.bCheck = new System.Windows.Forms.Button();
            this.tabProp = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tTokenConn = new System.Windows.Forms.RichTextBox();
            this.cmsConnections = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmLocal = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmAlpha1 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmBeta1 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmDW3 = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabProp.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.cmsConnections.SuspendLayout();
            this.SuspendLayout();
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Location = new System.Drawing.Point(0, 9);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(422, 29);
            this.FTitle.TabIndex = 81;
            this.FTitle.Text = "Metadata Server";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(5, 51);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(422, 14);
            this.pictureBox1.TabIndex = 80;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(248, 305);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 82;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bSave
            // 
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Location = new System.Drawing.Point(329, 305);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 83;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(5, 287);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 84;
            // 
            // bAdvanced
            // 
            this.bAdvanced.Location = new System.Drawing.Point(8, 305);
            this.bAdvanced.Name = "bAdvanced";
            this.bAdvanced.Size = new System.Drawing.Size(75, 23);
            this.bAdvanced.TabIndex = 86;
            this.bAdvanced.Text = "Advanced";
            this.bAdvanced.UseVisualStyleBackColor = true;
            this.bAdvanced.Click += new System.EventHandler(this.bAdvanced_Click);
            // 
            // bCheck
            // 
            this.bCheck.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bCheck.Location = new System.Drawing.Point(164, 305);
            this.bCheck.Name = "bCheck";
            this.bCheck.Size = new System.Drawing.Size(78, 23);
            this.bCheck.TabIndex = 200;
            this.bCheck.Text = "Test";
            this.bCheck.UseVisualStyleBackColor = true;
            this.bCheck.Click += new System.EventHandler(this.bCheck_Click);
            // 
            // tabProp
            // 
            this.tabProp.Controls.Add(this.tabPage1);
            this.tabProp.Location = new System.Drawing.Point(2, 66);
            this.tabProp.Name = "tabProp";
            this.tabProp.SelectedIndex = 0;
            this.tabProp.Size = new System.Drawing.Size(409, 201);
            this.tabProp.TabIndex = 201;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.tTokenConn);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(401, 175);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "ETL+ Token";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tTokenConn
            // 
            this.tTokenConn.ContextMenuStrip = this.cmsConnections;
            this.tTokenConn.Location = new System.Drawing.Point(2, 3);
            this.tTokenConn.Name = "tTokenConn";
            this.tTokenConn.Size = new System.Drawing.Size(396, 169);
            this.tTokenConn.TabIndex = 205;
            this.tTokenConn.Text = "";
            this.tTokenConn.TextChanged += new System.EventHandler(this.tTokenConn_TextChanged);
            // 
            // cmsConnections
            // 
            this.cmsConnections.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmLocal,
            this.tsmAlpha1,
            this.tsmBeta1,
            this.tsmDW3});
            this.cmsConnections.Name = "cmsConnections";
            this.cmsConnections.Size = new System.Drawing.Size(181, 114);
            this.cmsConnections.Opening += new System.ComponentModel.CancelEventHandler(this.cmsConnections_Opening);
            // 
            // tsmLocal
            // 
            this.tsmLocal.Name = "tsmLocal";
            this.tsmLocal.Size = new System.Drawing.Size(180, 22);
            this.tsmLocal.Text = "Local";
            this.tsmLocal.Click += new System.EventHandler(this.tsmLocal_Click);
            // 
            // tsmAlpha1
            // 
            this.tsmAlpha1.Name = "tsmAlpha1";
            this.tsmAlpha1.Size = new System.Drawing.Size(180, 22);
            this.tsmAlpha1.Text = "Alpha1";
            this.tsmAlpha1.Click += new System.EventHandler(this.tsmAlpha1_Click);
            // 
            // tsmBeta1
            // 
            this.tsmBeta1.Name = "tsmBeta1";
            this.tsmBeta1.Size = new System.Drawing.Size(180, 22);
            this.tsmBeta1.Text = "Beta1";
            this.tsmBeta1.Click += new System.EventHandler(this.tsmBeta1_Click);
            // 
            // tsmDW3
            // 
            this.tsmDW3.Name = "tsmDW3";
            this.tsmDW3.Size = new System.Drawing.Size(180, 22);
            this.tsmDW3.Text = "Dw3";
            this.tsmDW3.Click += new System.EventHandler(this.tsmDW3_Click);
            // 
            // DSTokenMetaConn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 351);
            this.Controls.Add(this.tabProp);
            this.Controls.Add(this.bCheck);
            this.Controls.Add(this.bAdvanced);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSTokenMetaConn";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Metadata Conn Config";
            this.Load += new System.EventHandler(this.DSTokenMetaConn_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabProp.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.cmsConnections.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button bAdvanced;
        private System.Windows.Forms.Button bCheck;
        private System.Windows.Forms.TabControl tabProp;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.RichTextBox tTokenConn;
        private System.Windows.Forms.ContextMenuStrip cmsConnections;
        private System.Windows.Forms.ToolStripMenuItem tsmLocal;
        private System.Windows.Forms.ToolStripMenuItem tsmAlpha1;
        private System.Windows.Forms.ToolStripMenuItem tsmBeta1;
        private System.Windows.Forms.ToolStripMenuItem tsmDW3;
    }
}
