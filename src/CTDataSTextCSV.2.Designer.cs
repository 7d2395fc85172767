namespace EvveRo
{
    partial class CTDataSTextCSV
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSTextCSV));
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.FilePath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.bConnect = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lResale = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Header = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.Format = new System.Windows.Forms.ComboBox();
            this.TDelimited = new System.Windows.Forms.Label();
            this.CDelimited = new System.Windows.Forms.TextBox();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.BSkip = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.chkFlatFile = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.unsafeDownloadToggle = new EvveRo.CustomControls.ToggleBtn();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
            this.lSchema = new System.Windows.Forms.Label();
            this.tSchema = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(34, 146);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(51, 13);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "File Path:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(151, 296);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // FilePath
            // 
            this.FilePath.Location = new System.Drawing.Point(92, 143);
            this.FilePath.Name = "FilePath";
            this.FilePath.Size = new System.Drawing.Size(244, 20);
            this.FilePath.TabIndex = 1;
            this.FilePath.TextChanged += new System.EventHandler(this.FilePath_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(44, 174);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 13);
            this.label3.TabIndex = 41;
            this.label3.Text = "Format:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.CSV_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(110, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(164, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Text File";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bConnect
            // 
            this.bConnect.Location = new System.Drawing.Point(310, 296);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(75, 23);
            this.bConnect.TabIndex = 3;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-4, 286);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(2, 317);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-4, 65);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(408, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // Header
            // 
            this.Header.AutoSize = true;
            this.Header.Checked = true;
            this.Header.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Header.Location = new System.Drawing.Point(21, 226);
            this.Header.Name = "Header";
            this.Header.Size = new System.Drawing.Size(157, 17);
            this.Header.TabIndex = 73;
            this.Header.Text = "First row has Column names";
            this.Header.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(334, 142);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(52, 21);
            this.button1.TabIndex = 74;
            this.button1.Text = "Browser";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Format
            // 
            this.Format.Enabled = false;
            this.Format.Items.AddRange(new object[] {
            "Delimited",
            "Fixed",
            "TabDelimitad"});
            this.Format.Location = new System.Drawing.Point(92, 171);
            this.Format.Name = "Format";
            this.Format.Size = new System.Drawing.Size(126, 21);
            this.Format.TabIndex = 75;
            this.Format.SelectionChangeCommitted += new System.EventHandler(this.Format_SelectionChangeCommitted);
            // 
            // TDelimited
            // 
            this.TDelimited.AutoSize = true;
            this.TDelimited.Enabled = false;
            this.TDelimited.Location = new System.Drawing.Point(226, 174);
            this.TDelimited.Name = "TDelimited";
            this.TDelimited.Size = new System.Drawing.Size(50, 13);
            this.TDelimited.TabIndex = 77;
            this.TDelimited.Text = "Delimiter:";
            // 
            // CDelimited
            // 
            this.CDelimited.Enabled = false;
            this.CDelimited.Location = new System.Drawing.Point(289, 171);
            this.CDelimited.Name = "CDelimited";
            this.CDelimited.Size = new System.Drawing.Size(23, 20);
            this.CDelimited.TabIndex = 78;
            this.CDelimited.Text = ",";
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(21, 129);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(56, 13);
            this.FTitle2.TabIndex = 79;
            this.FTitle2.Text = "Text File";
            this.FTitle2.Visible = false;
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(70, 296);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(75, 23);
            this.BSkip.TabIndex = 81;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(231, 296);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 83;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // chkSchema
            // 
            this.chkSchema.AutoSize = true;
            this.chkSchema.Location = new System.Drawing.Point(316, 75);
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
            this.label2.Location = new System.Drawing.Point(53, 76);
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
            this.tDNS.Size = new System.Drawing.Size(216, 20);
            this.tDNS.TabIndex = 91;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(321, 5);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 192;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle3.Location = new System.Drawing.Point(-3, -5);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(406, 29);
            this.FTitle3.TabIndex = 80;
            this.FTitle3.Text = "ddd CSV ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // chkFlatFile
            // 
            this.chkFlatFile.AutoSize = true;
            this.chkFlatFile.Location = new System.Drawing.Point(185, 226);
            this.chkFlatFile.Name = "chkFlatFile";
            this.chkFlatFile.Size = new System.Drawing.Size(163, 17);
            this.chkFlatFile.TabIndex = 196;
            this.chkFlatFile.Text = "Allow Flat File extraction data";
            this.chkFlatFile.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 251);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(121, 13);
            this.label1.TabIndex = 199;
            this.label1.Text = "Allow unsafe downloads";
            // 
            // unsafeDownloadToggle
            // 
            this.unsafeDownloadToggle.HasChanged = false;
            this.unsafeDownloadToggle.IsParse = false;
            this.unsafeDownloadToggle.Location = new System.Drawing.Point(142, 248);
            this.unsafeDownloadToggle.Margin = new System.Windows.Forms.Padding(2);
            this.unsafeDownloadToggle.Name = "unsafeDownloadToggle";
            this.unsafeDownloadToggle.Size = new System.Drawing.Size(31, 20);
            this.unsafeDownloadToggle.TabIndex = 196;
            this.unsafeDownloadToggle.TooltipName = "Allow unsafe downloads";
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.ComboDeviceWidth = 85.42857F;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(38, 194);
            this.cbAgent.Margin = new System.Windows.Forms.Padding(6);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(386, 29);
            this.cbAgent.TabIndex = 195;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.DataSource_Type.CSV;
            this.changeDsButton1.Location = new System.Drawing.Point(372, 5);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(23, 23);
            this.changeDsButton1.TabIndex = 193;
            // 
            // lSchema
            // 
            this.lSchema.AutoSize = true;
            this.lSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lSchema.Location = new System.Drawing.Point(6, 101);
            this.lSchema.Name = "lSchema";
            this.lSchema.Size = new System.Drawing.Size(80, 13);
            this.lSchema.TabIndex = 207;
            this.lSchema.Text = "Schema Name:";
            this.lSchema.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            this.tSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tSchema.Location = new System.Drawing.Point(94, 97);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(214, 20);
            this.tSchema.TabIndex = 206;
            // 
            // CTDataSTextCSV
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 349);
            this.Controls.Add(this.lSchema);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.unsafeDownloadToggle);
            this.Controls.Add(this.chkFlatFile);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.CDelimited);
            this.Controls.Add(this.TDelimited);
            this.Controls.Add(this.Format);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.Header);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.FilePath);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSTextCSV";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Text";
            this.Load += new System.EventHandler(this.DataText_Load_1);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox FilePath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.CheckBox Header;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox Format;
        private System.Windows.Forms.Label TDelimited;
        private System.Windows.Forms.TextBox CDelimited;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.Label FTitle3;
        private CustomControls.ChangeDsButton changeDsButton1;
        private CustomControls.DSComboDevices cbAgent;
        private CustomControls.ToggleBtn unsafeDownloadToggle;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkFlatFile;
        private System.Windows.Forms.Label lSchema;
        private System.Windows.Forms.TextBox tSchema;
    }
}
