namespace EvveRo
{
    partial class CTDataSGSheet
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSGSheet));
            this.bCancel = new System.Windows.Forms.Button();
            this.lblPort = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tSSheetId = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.bConnect = new System.Windows.Forms.Button();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.tPort = new System.Windows.Forms.TextBox();
            this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.lSchema = new System.Windows.Forms.Label();
            this.tSchema = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(149, 229);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(4, 160);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(87, 13);
            this.lblPort.TabIndex = 41;
            this.lblPort.Text = "Target (optional):";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.GoogleSheet_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(84, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(252, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Google Sheets";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tSSheetId
            // 
            this.tSSheetId.Location = new System.Drawing.Point(92, 131);
            this.tSSheetId.Name = "tSSheetId";
            this.tSSheetId.Size = new System.Drawing.Size(294, 20);
            this.tSSheetId.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 134);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Spreadsheet ID:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-4, 220);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-4, 64);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(408, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(4, 255);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(232, 229);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 7;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(149, 229);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(75, 23);
            this.BSkip.TabIndex = 61;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // bConnect
            // 
            this.bConnect.Location = new System.Drawing.Point(314, 229);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(75, 23);
            this.bConnect.TabIndex = 62;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(2, -7);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(406, 29);
            this.FTitle3.TabIndex = 64;
            this.FTitle3.Text = "ddd Google Sheets";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // chkSchema
            // 
            this.chkSchema.AutoSize = true;
            this.chkSchema.Location = new System.Drawing.Point(308, 75);
            this.chkSchema.Name = "chkSchema";
            this.chkSchema.Size = new System.Drawing.Size(65, 17);
            this.chkSchema.TabIndex = 93;
            this.chkSchema.Text = "Schema";
            this.chkSchema.UseVisualStyleBackColor = true;
            this.chkSchema.CheckedChanged += new System.EventHandler(this.chkSchema_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(56, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            this.tDNS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new System.Drawing.Point(92, 73);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new System.Drawing.Size(209, 20);
            this.tDNS.TabIndex = 91;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(320, 2);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // tPort
            // 
            this.tPort.Location = new System.Drawing.Point(92, 154);
            this.tPort.MaxLength = 50;
            this.tPort.Name = "tPort";
            this.tPort.Size = new System.Drawing.Size(294, 20);
            this.tPort.TabIndex = 194;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.DataSource_Type.GSHEET;
            this.changeDsButton1.Location = new System.Drawing.Point(371, 2);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(23, 23);
            this.changeDsButton1.TabIndex = 195;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.ComboDeviceWidth = 85.42857F;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(38, 176);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(389, 29);
            this.cbAgent.TabIndex = 197;
            // 
            // lSchema
            // 
            this.lSchema.AutoSize = true;
            this.lSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lSchema.Location = new System.Drawing.Point(9, 105);
            this.lSchema.Name = "lSchema";
            this.lSchema.Size = new System.Drawing.Size(80, 13);
            this.lSchema.TabIndex = 207;
            this.lSchema.Text = "Schema Name:";
            this.lSchema.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            this.tSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tSchema.Location = new System.Drawing.Point(91, 102);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(210, 20);
            this.tSchema.TabIndex = 206;
            // 
            // CTDataSGSheet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 283);
            this.Controls.Add(this.lSchema);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.tPort);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tSSheetId);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSGSheet";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - GSheets";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tSSheetId;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.TextBox tPort;
        private EvveRo.CustomControls.ChangeDsButton changeDsButton1;
        private EvveRo.CustomControls.DSComboDevices cbAgent;
        private System.Windows.Forms.Label lSchema;
        private System.Windows.Forms.TextBox tSchema;
    }
}
