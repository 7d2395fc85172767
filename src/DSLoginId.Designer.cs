namespace EvveRo
{
    partial class DSLoginId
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSLoginId));
            this.bCancel = new System.Windows.Forms.Button();
            this.tToken = new System.Windows.Forms.TextBox();
            this.Username = new System.Windows.Forms.TextBox();
            this.bLogin = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cRemember = new System.Windows.Forms.CheckBox();
            this.lPassword = new System.Windows.Forms.Label();
            this.lRPassword = new System.Windows.Forms.Label();
            this.lToken = new System.Windows.Forms.Label();
            this.lmail = new System.Windows.Forms.Label();
            this.tTPassword = new System.Windows.Forms.TextBox();
            this.tRPassword = new System.Windows.Forms.TextBox();
            this.cNewUser = new System.Windows.Forms.CheckBox();
            this.cSite = new System.Windows.Forms.ComboBox();
            this.lsite = new System.Windows.Forms.Label();
            this.lTitle = new System.Windows.Forms.Label();
            this.bRefresh = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lMessagem = new System.Windows.Forms.Label();
            this.lVersion = new System.Windows.Forms.Label();
            this.bhelp = new System.Windows.Forms.Button();
            this.bForgot = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(232, 191);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 7;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.button2_Click);
            // 
            // tToken
            // 
            this.tToken.Location = new System.Drawing.Point(110, 152);
            this.tToken.Name = "tToken";
            this.tToken.Size = new System.Drawing.Size(281, 20);
            this.tToken.TabIndex = 3;
            // 
            // Username
            // 
            this.Username.Location = new System.Drawing.Point(110, 71);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(281, 20);
            this.Username.TabIndex = 0;
            this.Username.Leave += new System.EventHandler(this.Username_Leave);
            this.Username.Validated += new System.EventHandler(this.Username_Validated);
            // 
            // bLogin
            // 
            this.bLogin.Location = new System.Drawing.Point(313, 191);
            this.bLogin.Name = "bLogin";
            this.bLogin.Size = new System.Drawing.Size(75, 23);
            this.bLogin.TabIndex = 6;
            this.bLogin.Text = "Login";
            this.bLogin.UseVisualStyleBackColor = true;
            this.bLogin.Click += new System.EventHandler(this.bLogin_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-2, 182);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 32;
            // 
            // cRemember
            // 
            this.cRemember.AutoSize = true;
            this.cRemember.Checked = true;
            this.cRemember.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cRemember.Location = new System.Drawing.Point(15, 194);
            this.cRemember.Name = "cRemember";
            this.cRemember.Size = new System.Drawing.Size(77, 17);
            this.cRemember.TabIndex = 4;
            this.cRemember.Text = "Remember";
            this.cRemember.UseVisualStyleBackColor = true;
            this.cRemember.Visible = false;
            // 
            // lPassword
            // 
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(8, 102);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(56, 13);
            this.lPassword.TabIndex = 41;
            this.lPassword.Text = "Password:";
            // 
            // lRPassword
            // 
            this.lRPassword.AutoSize = true;
            this.lRPassword.Location = new System.Drawing.Point(8, 129);
            this.lRPassword.Name = "lRPassword";
            this.lRPassword.Size = new System.Drawing.Size(99, 13);
            this.lRPassword.TabIndex = 40;
            this.lRPassword.Text = "Re-enter password:";
            // 
            // lToken
            // 
            this.lToken.AutoSize = true;
            this.lToken.Location = new System.Drawing.Point(8, 156);
            this.lToken.Name = "lToken";
            this.lToken.Size = new System.Drawing.Size(85, 13);
            this.lToken.TabIndex = 39;
            this.lToken.Text = "PelvoTor Token:";
            // 
            // lmail
            // 
            this.lmail.AutoSize = true;
            this.lmail.Location = new System.Drawing.Point(8, 75);
            this.lmail.Name = "lmail";
            this.lmail.Size = new System.Drawing.Size(35, 13);
            this.lmail.TabIndex = 38;
            this.lmail.Text = "Email:";
            // 
            // tTPassword
            // 
            this.tTPassword.Location = new System.Drawing.Point(110, 98);
            this.tTPassword.Name = "tTPassword";
            this.tTPassword.PasswordChar = '*';
            this.tTPassword.Size = new System.Drawing.Size(281, 20);
            this.tTPassword.TabIndex = 1;
            this.tTPassword.Validated += new System.EventHandler(this.tTPassword_Validated);
            // 
            // tRPassword
            // 
            this.tRPassword.Location = new System.Drawing.Point(110, 124);
            this.tRPassword.Name = "tRPassword";
            this.tRPassword.PasswordChar = '*';
            this.tRPassword.Size = new System.Drawing.Size(281, 20);
            this.tRPassword.TabIndex = 2;
            this.tRPassword.Validated += new System.EventHandler(this.tRPassword_Validated);
            // 
            // cNewUser
            // 
            this.cNewUser.AutoSize = true;
            this.cNewUser.Location = new System.Drawing.Point(125, 194);
            this.cNewUser.Name = "cNewUser";
            this.cNewUser.Size = new System.Drawing.Size(73, 17);
            this.cNewUser.TabIndex = 5;
            this.cNewUser.Text = "New User";
            this.cNewUser.UseVisualStyleBackColor = true;
            this.cNewUser.Visible = false;
            this.cNewUser.CheckedChanged += new System.EventHandler(this.cNewUser_Validated);
            // 
            // cSite
            // 
            this.cSite.Enabled = false;
            this.cSite.FormattingEnabled = true;
            this.cSite.Location = new System.Drawing.Point(110, 152);
            this.cSite.Name = "cSite";
            this.cSite.Size = new System.Drawing.Size(281, 21);
            this.cSite.TabIndex = 44;
            this.cSite.Visible = false;
            // 
            // lsite
            // 
            this.lsite.AutoSize = true;
            this.lsite.Location = new System.Drawing.Point(8, 154);
            this.lsite.Name = "lsite";
            this.lsite.Size = new System.Drawing.Size(36, 13);
            this.lsite.TabIndex = 43;
            this.lsite.Text = "Entity:";
            this.lsite.Visible = false;
            // 
            // lTitle
            // 
            this.lTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lTitle.Location = new System.Drawing.Point(-1, 19);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(402, 29);
            this.lTitle.TabIndex = 51;
            this.lTitle.Text = "User Credentials";
            this.lTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // bRefresh
            // 
            this.bRefresh.Image = global::EvveRo.Properties.Resources.list_refresh;
            this.bRefresh.Location = new System.Drawing.Point(367, 152);
            this.bRefresh.Margin = new System.Windows.Forms.Padding(2);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(23, 20);
            this.bRefresh.TabIndex = 45;
            this.bRefresh.Visible = false;
            this.bRefresh.Click += new System.EventHandler(this.Refresh_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-2, 52);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(408, 14);
            this.pictureBox1.TabIndex = 25;
            this.pictureBox1.TabStop = false;
            // 
            // lMessagem
            // 
            this.lMessagem.AutoSize = true;
            this.lMessagem.ForeColor = System.Drawing.Color.Red;
            this.lMessagem.Location = new System.Drawing.Point(8, 154);
            this.lMessagem.Name = "lMessagem";
            this.lMessagem.Size = new System.Drawing.Size(397, 13);
            this.lMessagem.TabIndex = 52;
            this.lMessagem.Text = "Minimum : 12 characters, Upper case, Lower case, Number and Special character.";
            this.lMessagem.Visible = false;
            // 
            // lVersion
            // 
            this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lVersion.Location = new System.Drawing.Point(291, 37);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(109, 12);
            this.lVersion.TabIndex = 190;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(367, 9);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 191;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // bForgot
            // 
            this.bForgot.Location = new System.Drawing.Point(151, 191);
            this.bForgot.Name = "bForgot";
            this.bForgot.Size = new System.Drawing.Size(75, 23);
            this.bForgot.TabIndex = 192;
            this.bForgot.Text = "Forgot Pwd?";
            this.bForgot.UseVisualStyleBackColor = true;
            this.bForgot.Click += new System.EventHandler(this.bForgot_Click);
            // 
            // DSLoginId
            // 
            this.AcceptButton = this.bLogin;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(402, 225);
            this.Controls.Add(this.bForgot);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.lMessagem);
            this.Controls.Add(this.lTitle);
            this.Controls.Add(this.bRefresh);
            this.Controls.Add(this.cSite);
            this.Controls.Add(this.lsite);
            this.Controls.Add(this.cNewUser);
            this.Controls.Add(this.tRPassword);
            this.Controls.Add(this.tTPassword);
            this.Controls.Add(this.cRemember);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.lRPassword);
            this.Controls.Add(this.lToken);
            this.Controls.Add(this.lmail);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.tToken);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.bLogin);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DSLoginId";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Login";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DSLoginId_FormClosing);
            this.Load += new System.EventHandler(this.DSLoginId_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox tToken;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bLogin;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox cRemember;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.Label lRPassword;
        private System.Windows.Forms.Label lToken;
        private System.Windows.Forms.Label lmail;
        private System.Windows.Forms.TextBox tTPassword;
        private System.Windows.Forms.TextBox tRPassword;
        private System.Windows.Forms.CheckBox cNewUser;
        private System.Windows.Forms.ComboBox cSite;
        private System.Windows.Forms.Label lsite;
        private System.Windows.Forms.Button bRefresh;
        private System.Windows.Forms.Label lTitle;
        private System.Windows.Forms.Label lMessagem;
        private System.Windows.Forms.Label lVersion;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.Button bForgot;
    }
}
