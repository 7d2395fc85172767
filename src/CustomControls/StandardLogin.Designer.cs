using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;

namespace EvveRo.CustomControls
{
    partial class StandardLogin
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bPadlock = new System.Windows.Forms.Button();
            this.bEye = new System.Windows.Forms.Button();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.toolTipBtn = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // bPadlock
            // 
            this.bPadlock.Image = global::EvveRo.Properties.Resources.password_lock;
            this.bPadlock.Location = new System.Drawing.Point(360, 25);
            this.bPadlock.Margin = new System.Windows.Forms.Padding(2);
            this.bPadlock.Name = "bPadlock";
            this.bPadlock.Size = new System.Drawing.Size(22, 22);
            this.bPadlock.TabIndex = 201;
            this.bPadlock.Click += new System.EventHandler(this.bPadlock_Click);
            // 
            // bEye
            // 
            this.bEye.Image = global::EvveRo.Properties.Resources.password_show;
            this.bEye.Location = new System.Drawing.Point(334, 25);
            this.bEye.Margin = new System.Windows.Forms.Padding(2);
            this.bEye.Name = "bEye";
            this.bEye.Size = new System.Drawing.Size(22, 22);
            this.bEye.TabIndex = 200;
            this.bEye.Click += new System.EventHandler(this.bEye_Click);
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Location = new System.Drawing.Point(0, 31);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(64, 15);
            this.lpassword.TabIndex = 199;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(0, 6);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(41, 15);
            this.lusername.TabIndex = 198;
            this.lusername.Text = "Login:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(88, 26);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(244, 20);
            this.txtPassword.TabIndex = 197;
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(88, 3);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(294, 20);
            this.txtUsername.TabIndex = 196;
            // 
            // StandardLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bPadlock);
            this.Controls.Add(this.bEye);
            this.Controls.Add(this.lpassword);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUsername);
            this.Name = "StandardLogin";
            this.Size = new System.Drawing.Size(386, 49);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button bPadlock;
        private System.Windows.Forms.Button bEye;
        private System.Windows.Forms.Label lpassword;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.ToolTip toolTipBtn;
    }
}
