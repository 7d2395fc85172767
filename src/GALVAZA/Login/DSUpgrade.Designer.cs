namespace EvveRo.GALVAZA.Login
{
    partial class DSUpgrade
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSUpgrade));
            this.clbEntities = new System.Windows.Forms.CheckedListBox();
            this.bConfirm = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // clbEntities
            // 
            this.clbEntities.CheckOnClick = true;
            this.clbEntities.Font = new System.Drawing.Font("Consolas", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clbEntities.FormattingEnabled = true;
            this.clbEntities.Location = new System.Drawing.Point(12, 23);
            this.clbEntities.Name = "clbEntities";
            this.clbEntities.Size = new System.Drawing.Size(776, 364);
            this.clbEntities.TabIndex = 0;
            this.clbEntities.SelectedIndexChanged += new System.EventHandler(this.clbEntities_SelectedIndexChanged);
            // 
            // bConfirm
            // 
            this.bConfirm.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.bConfirm.Location = new System.Drawing.Point(696, 406);
            this.bConfirm.Name = "bConfirm";
            this.bConfirm.Size = new System.Drawing.Size(92, 32);
            this.bConfirm.TabIndex = 1;
            this.bConfirm.Text = "Confirm";
            this.bConfirm.UseVisualStyleBackColor = true;
            this.bConfirm.Click += new System.EventHandler(this.bConfirm_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.No;
            this.button2.Location = new System.Drawing.Point(574, 406);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 32);
            this.button2.TabIndex = 2;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // DSUpgrade
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.bConfirm);
            this.Controls.Add(this.clbEntities);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DSUpgrade";
            this.Text = "PelvoTor ETL Plus - Upgrade";
            this.Load += new System.EventHandler(this.DSUpgrade_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckedListBox clbEntities;
        private System.Windows.Forms.Button bConfirm;
        private System.Windows.Forms.Button button2;
    }
}
