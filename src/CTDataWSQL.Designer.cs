namespace EvveRo
{
    partial class CTDataWSQL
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataWSQL));
            this.label6 = new System.Windows.Forms.Label();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.Password = new System.Windows.Forms.TextBox();
            this.Username = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cDBName = new System.Windows.Forms.ComboBox();
            this.BSave = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bRefresh = new System.Windows.Forms.Button();
            this.tSchema = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cPublic = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.bCreatenow = new System.Windows.Forms.Button();
            this.Autentication = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.dsComboBox1 = new EvveRo.CustomControls.DSComboDevices();
            this.tabProp = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.tStrConn = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabProp.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 144);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Database name:";
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Location = new System.Drawing.Point(9, 87);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(56, 13);
            this.lpassword.TabIndex = 50;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(9, 64);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(36, 13);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "Login:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(174, 346);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // Password
            // 
            this.Password.Enabled = false;
            this.Password.Location = new System.Drawing.Point(99, 84);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(293, 20);
            this.Password.TabIndex = 4;
            this.Password.UseSystemPasswordChar = true;
            // 
            // Username
            // 
            this.Username.Enabled = false;
            this.Username.Location = new System.Drawing.Point(99, 61);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(293, 20);
            this.Username.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 41;
            this.label3.Text = "Authentication:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Location = new System.Drawing.Point(3, 13);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(415, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Data Warehouse";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(99, 6);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(294, 20);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Server name:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(7, 335);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(3, 55);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(415, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // cDBName
            // 
            this.cDBName.FormattingEnabled = true;
            this.cDBName.Location = new System.Drawing.Point(99, 141);
            this.cDBName.Name = "cDBName";
            this.cDBName.Size = new System.Drawing.Size(270, 21);
            this.cDBName.TabIndex = 5;
            this.cDBName.Enter += new System.EventHandler(this.comboBox1_Enter);
            this.cDBName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cDBName_KeyDown);
            this.cDBName.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.cDBName_MouseDoubleClick);
            // 
            // BSave
            // 
            this.BSave.Location = new System.Drawing.Point(255, 346);
            this.BSave.Name = "BSave";
            this.BSave.Size = new System.Drawing.Size(75, 23);
            this.BSave.TabIndex = 7;
            this.BSave.Text = "Save";
            this.BSave.UseVisualStyleBackColor = true;
            this.BSave.Click += new System.EventHandler(this.BSave_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(3, 73);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(128, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "Microsoft SQL Server";
            this.FTitle2.Visible = false;
            // 
            // bRefresh
            // 
            this.bRefresh.Image = global::EvveRo.Properties.Resources.list_refresh;
            this.bRefresh.Location = new System.Drawing.Point(369, 140);
            this.bRefresh.Margin = new System.Windows.Forms.Padding(2);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(23, 22);
            this.bRefresh.TabIndex = 66;
            this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);
            // 
            // tSchema
            // 
            this.tSchema.Location = new System.Drawing.Point(99, 115);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(293, 20);
            this.tSchema.TabIndex = 67;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 118);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 13);
            this.label2.TabIndex = 68;
            this.label2.Text = "Schema:";
            // 
            // cPublic
            // 
            this.cPublic.AutoSize = true;
            this.cPublic.Checked = true;
            this.cPublic.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cPublic.Location = new System.Drawing.Point(94, 283);
            this.cPublic.Name = "cPublic";
            this.cPublic.Size = new System.Drawing.Size(15, 14);
            this.cPublic.TabIndex = 69;
            this.cPublic.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 283);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(69, 13);
            this.label4.TabIndex = 70;
            this.label4.Text = "Multi-Tenant:";
            // 
            // bCreatenow
            // 
            this.bCreatenow.Location = new System.Drawing.Point(336, 346);
            this.bCreatenow.Name = "bCreatenow";
            this.bCreatenow.Size = new System.Drawing.Size(75, 23);
            this.bCreatenow.TabIndex = 71;
            this.bCreatenow.Text = "Create now";
            this.bCreatenow.UseVisualStyleBackColor = true;
            this.bCreatenow.Click += new System.EventHandler(this.bCreatenow_Click);
            // 
            // Autentication
            // 
            this.Autentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Autentication.FormattingEnabled = true;
            this.Autentication.Items.AddRange(new object[] {
            "Windows Authentication",
            "SQL Server Authentication",
            "Microsoft Entra MFA",
            "Microsoft Entra Password",
            "Microsoft Entra Integrated",
            "Microsoft Entra Service Principal",
            "Microsoft Entra Managed Identity",
            "Microsoft Entra Default"});
            this.Autentication.Location = new System.Drawing.Point(99, 32);
            this.Autentication.Name = "Autentication";
            this.Autentication.Size = new System.Drawing.Size(294, 21);
            this.Autentication.TabIndex = 197;
            this.Autentication.SelectedIndexChanged += new System.EventHandler(this.Autentication_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(285, 283);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(81, 13);
            this.label5.TabIndex = 199;
            this.label5.Text = "PelvoTor Cloud:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Enabled = false;
            this.checkBox1.Location = new System.Drawing.Point(373, 283);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(15, 14);
            this.checkBox1.TabIndex = 198;
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.ComboDeviceWidth = 85.42857F;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(39, 303);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(354, 29);
            this.cbAgent.TabIndex = 200;
            this.cbAgent.Visible = false;
            // 
            // dsComboBox1
            // 
            this.dsComboBox1.AgentLabel = "Device:";
            this.dsComboBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dsComboBox1.ComboDeviceWidth = 85.42857F;
            this.dsComboBox1.HaveWTS = false;
            this.dsComboBox1.Location = new System.Drawing.Point(4, 277);
            this.dsComboBox1.Name = "dsComboBox1";
            this.dsComboBox1.SelectedText = "";
            this.dsComboBox1.SelectedValue = "-1";
            this.dsComboBox1.Size = new System.Drawing.Size(386, 29);
            this.dsComboBox1.TabIndex = 200;
            // 
            // tabProp
            // 
            this.tabProp.Controls.Add(this.tabPage1);
            this.tabProp.Controls.Add(this.tabPage2);
            this.tabProp.Location = new System.Drawing.Point(2, 89);
            this.tabProp.Name = "tabProp";
            this.tabProp.SelectedIndex = 0;
            this.tabProp.Size = new System.Drawing.Size(413, 193);
            this.tabProp.TabIndex = 201;
            this.tabProp.SelectedIndexChanged += new System.EventHandler(this.tabProp_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.tServerName);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.Username);
            this.tabPage1.Controls.Add(this.Autentication);
            this.tabPage1.Controls.Add(this.Password);
            this.tabPage1.Controls.Add(this.lusername);
            this.tabPage1.Controls.Add(this.lpassword);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.cDBName);
            this.tabPage1.Controls.Add(this.tSchema);
            this.tabPage1.Controls.Add(this.bRefresh);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(405, 167);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Connection Properties";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.tStrConn);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(405, 167);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Connection String";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label7.Location = new System.Drawing.Point(6, 3);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(274, 13);
            this.label7.TabIndex = 203;
            this.label7.Text = "(Note: Only ADO.NET connection strings are supported.)";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tStrConn
            // 
            this.tStrConn.Location = new System.Drawing.Point(3, 19);
            this.tStrConn.Name = "tStrConn";
            this.tStrConn.Size = new System.Drawing.Size(396, 145);
            this.tStrConn.TabIndex = 0;
            this.tStrConn.Text = "";
            // 
            // CTDataWSQL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(413, 372);
            this.Controls.Add(this.tabProp);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.bCreatenow);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cPublic);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.BSave);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataWSQL";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Data Warehouse - MS SQL Server";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabProp.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lpassword;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cDBName;
        private System.Windows.Forms.Button BSave;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button bRefresh;
        private System.Windows.Forms.TextBox tSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cPublic;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button bCreatenow;
        private System.Windows.Forms.ComboBox Autentication;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox checkBox1;
        private EvveRo.CustomControls.DSComboDevices cbAgent;
        private EvveRo.CustomControls.DSComboDevices dsComboBox1;
        private System.Windows.Forms.TabControl tabProp;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.RichTextBox tStrConn;
        private System.Windows.Forms.Label label7;
    }
}
