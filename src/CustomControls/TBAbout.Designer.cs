using System;

namespace EvveRo.CustomControls
{
    partial class TBAbout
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TTerms = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lVersion = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // TTerms
            // 
            this.TTerms.BackColor = System.Drawing.Color.White;
            this.TTerms.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TTerms.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TTerms.Location = new System.Drawing.Point(13, 110);
            this.TTerms.Name = "TTerms";
            this.TTerms.ReadOnly = true;
            this.TTerms.Size = new System.Drawing.Size(751, 231);
            this.TTerms.TabIndex = 57;
            this.TTerms.Text = "";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.lVersion);
            this.panel1.Location = new System.Drawing.Point(0, 7);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(778, 101);
            this.panel1.TabIndex = 58;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.PelvotorLG;
            this.pictureBox1.Location = new System.Drawing.Point(256, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(247, 98);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 60;
            this.pictureBox1.TabStop = false;
            // 
            // lVersion
            // 
            this.lVersion.Location = new System.Drawing.Point(615, 86);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(149, 14);
            this.lVersion.TabIndex = 0;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // TBAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.TTerms);
            this.Controls.Add(this.panel1);
            this.Name = "TBAbout";
            this.Size = new System.Drawing.Size(781, 344);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.RichTextBox TTerms;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lVersion;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
