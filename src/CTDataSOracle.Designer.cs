namespace EvveRo
{
    partial class CTDataSOracle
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSOracle));
            this.label6 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.lblPort = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.bConnect = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tAlias = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.tPort = new System.Windows.Forms.TextBox();
            this.tServiceName = new System.Windows.Forms.TextBox();
            this.rdbDefault = new System.Windows.Forms.RadioButton();
            this.rdbTNS = new System.Windows.Forms.RadioButton();
            this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
            this.loginComponent = new EvveRo.CustomControls.StandardLogin();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 231);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(75, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Service name:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(149, 321);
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
            this.lblPort.Location = new System.Drawing.Point(4, 163);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 41;
            this.lblPort.Text = "Port:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.Oracle24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(123, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(151, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Oracle ";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(92, 137);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(294, 20);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 140);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Host name:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-4, 312);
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
            this.lResale.Location = new System.Drawing.Point(4, 341);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // bSave
            // 
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Location = new System.Drawing.Point(230, 321);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 7;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(149, 321);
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
            this.bConnect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bConnect.Location = new System.Drawing.Point(311, 321);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(75, 23);
            this.bConnect.TabIndex = 62;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(4, 99);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(102, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "Oracle Database";
            this.FTitle2.Visible = false;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(2, -7);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(406, 29);
            this.FTitle3.TabIndex = 64;
            this.FTitle3.Text = "ddd Oracle ";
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
            // tAlias
            // 
            this.tAlias.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tAlias.Location = new System.Drawing.Point(92, 73);
            this.tAlias.Name = "tAlias";
            this.tAlias.Size = new System.Drawing.Size(209, 20);
            this.tAlias.TabIndex = 91;
            this.tAlias.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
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
            this.tPort.Location = new System.Drawing.Point(92, 159);
            this.tPort.MaxLength = 6;
            this.tPort.Name = "tPort";
            this.tPort.Size = new System.Drawing.Size(52, 20);
            this.tPort.TabIndex = 194;
            // 
            // tServiceName
            // 
            this.tServiceName.Location = new System.Drawing.Point(92, 228);
            this.tServiceName.Name = "tServiceName";
            this.tServiceName.Size = new System.Drawing.Size(293, 20);
            this.tServiceName.TabIndex = 195;
            this.tServiceName.TextChanged += new System.EventHandler(this.tServiceName_TextChanged);
            // 
            // rdbDefault
            // 
            this.rdbDefault.AutoSize = true;
            this.rdbDefault.Checked = true;
            this.rdbDefault.Location = new System.Drawing.Point(92, 114);
            this.rdbDefault.Name = "rdbDefault";
            this.rdbDefault.Size = new System.Drawing.Size(59, 17);
            this.rdbDefault.TabIndex = 196;
            this.rdbDefault.TabStop = true;
            this.rdbDefault.Text = "Default";
            this.rdbDefault.UseVisualStyleBackColor = true;
            this.rdbDefault.CheckedChanged += new System.EventHandler(this.rdbDefault_CheckedChanged);
            // 
            // rdbTNS
            // 
            this.rdbTNS.AutoSize = true;
            this.rdbTNS.Location = new System.Drawing.Point(163, 114);
            this.rdbTNS.Name = "rdbTNS";
            this.rdbTNS.Size = new System.Drawing.Size(47, 17);
            this.rdbTNS.TabIndex = 197;
            this.rdbTNS.TabStop = true;
            this.rdbTNS.Text = "TNS";
            this.rdbTNS.UseVisualStyleBackColor = true;
            this.rdbTNS.CheckedChanged += new System.EventHandler(this.rdbTNS_CheckedChanged);
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.DataSource_Type.ORACLE;
            this.changeDsButton1.Location = new System.Drawing.Point(370, 2);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(29, 28);
            this.changeDsButton1.TabIndex = 198;
            // 
            // loginComponent
            // 
            this.loginComponent.bEyeLeft = 334;
            this.loginComponent.bPadlockLeft = 360;
            this.loginComponent.EyeButtonEnabled = true;
            this.loginComponent.IsPadLocked = false;
            this.loginComponent.Location = new System.Drawing.Point(4, 179);
            this.loginComponent.LockEnabled = false;
            this.loginComponent.Margin = new System.Windows.Forms.Padding(4);
            this.loginComponent.Name = "loginComponent";
            this.loginComponent.Password = "";
            this.loginComponent.PasswordLeft = 88;
            this.loginComponent.PasswordWidth = 244;
            this.loginComponent.Size = new System.Drawing.Size(386, 49);
            this.loginComponent.TabIndex = 200;
            this.loginComponent.Username = "";
            this.loginComponent.UsernameLeft = 88;
            this.loginComponent.UsernameWidth = 294;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(38, 248);
            this.cbAgent.Margin = new System.Windows.Forms.Padding(4);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(390, 29);
            this.cbAgent.TabIndex = 201;
            // 
            // CTDataSOracle
            // 
            this.AccessibleDescription = "W";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 376);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.loginComponent);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.rdbTNS);
            this.Controls.Add(this.rdbDefault);
            this.Controls.Add(this.tServiceName);
            this.Controls.Add(this.tPort);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tAlias);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSOracle";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Oracle";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tAlias;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.TextBox tPort;
        private System.Windows.Forms.TextBox tServiceName;
        private System.Windows.Forms.RadioButton rdbDefault;
        private System.Windows.Forms.RadioButton rdbTNS;
        private EvveRo.CustomControls.ChangeDsButton changeDsButton1;
        private EvveRo.CustomControls.StandardLogin loginComponent;
        private EvveRo.CustomControls.DSComboDevices cbAgent;
    }
}
