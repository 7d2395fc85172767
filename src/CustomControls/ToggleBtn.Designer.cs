namespace EvveRo.CustomControls
{
    partial class ToggleBtn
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
            this.bParse = new System.Windows.Forms.Button();
            this.toolTipBtn = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // bParse
            // 
            this.bParse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bParse.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.bParse.ForeColor = System.Drawing.SystemColors.Control;
            this.bParse.Image = global::EvveRo.Properties.Resources.ParseON_c;
            this.bParse.Location = new System.Drawing.Point(0, 0);
            this.bParse.Margin = new System.Windows.Forms.Padding(2);
            this.bParse.Name = "bParse";
            this.bParse.Size = new System.Drawing.Size(31, 20);
            this.bParse.TabIndex = 117;
            this.bParse.Tag = "Parse";
            this.bParse.UseVisualStyleBackColor = true;
            this.bParse.Click += new System.EventHandler(this.ClickHandler);
            // 
            // ToggleBtn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.bParse);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ToggleBtn";
            this.Size = new System.Drawing.Size(31, 20);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button bParse;
        private System.Windows.Forms.ToolTip toolTipBtn;
    }
}
