namespace EvveRo.CustomControls
{
    partial class ChangeDsButton
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bChange = new System.Windows.Forms.Button();
            this.MenuDsChange = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MGSheet = new System.Windows.Forms.ToolStripMenuItem();
            this.MMySQL = new System.Windows.Forms.ToolStripMenuItem();
            this.MMS_Access = new System.Windows.Forms.ToolStripMenuItem();
            this.MMS_Excel = new System.Windows.Forms.ToolStripMenuItem();
            this.MMS_SQL_Server = new System.Windows.Forms.ToolStripMenuItem();
            this.MOData = new System.Windows.Forms.ToolStripMenuItem();
            this.MODBC = new System.Windows.Forms.ToolStripMenuItem();
            this.MOracle = new System.Windows.Forms.ToolStripMenuItem();
            this.MPostgres = new System.Windows.Forms.ToolStripMenuItem();
            this.MText = new System.Windows.Forms.ToolStripMenuItem();
            this.MSqlite = new System.Windows.Forms.ToolStripMenuItem();
            this.MMariadb = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTipBtn = new System.Windows.Forms.ToolTip(this.components);
            this.MenuDsChange.SuspendLayout();
            this.SuspendLayout();
            // 
            // bChange
            // 
            this.bChange.ContextMenuStrip = this.MenuDsChange;
            this.bChange.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bChange.ForeColor = System.Drawing.SystemColors.Control;
            this.bChange.Image = global::EvveRo.Properties.Resources.source_properties;
            this.bChange.Location = new System.Drawing.Point(0, 0);
            this.bChange.Name = "bChange";
            this.bChange.Size = new System.Drawing.Size(23, 23);
            this.bChange.TabIndex = 96;
            this.toolTipBtn.SetToolTip(this.bChange, "Change Datasource");
            this.bChange.UseVisualStyleBackColor = true;
            this.bChange.Click += new System.EventHandler(this.bChange_Click);
            // 
            // MenuDsChange
            // 
            this.MenuDsChange.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.MenuDsChange.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MGSheet,
            this.MMySQL,
            this.MMS_Access,
            this.MMS_Excel,
            this.MMS_SQL_Server,
            this.MOData,
            this.MODBC,
            this.MOracle,
            this.MPostgres,
            this.MText,
            this.MSqlite,
            this.MMariadb});
            this.MenuDsChange.Name = "cmsDataSource";
            this.MenuDsChange.Size = new System.Drawing.Size(155, 316);
            // 
            // MGSheet
            // 
            this.MGSheet.Image = global::EvveRo.Properties.Resources.GoogleSheet_16x16;
            this.MGSheet.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MGSheet.Name = "MGSheet";
            this.MGSheet.Size = new System.Drawing.Size(154, 26);
            this.MGSheet.Text = "Google Sheets";
            this.MGSheet.Click += new System.EventHandler(this.MGSheet_Click);
            // 
            // MMySQL
            // 
            this.MMySQL.Image = global::EvveRo.Properties.Resources.MySQL16x16;
            this.MMySQL.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MMySQL.Name = "MMySQL";
            this.MMySQL.Size = new System.Drawing.Size(154, 26);
            this.MMySQL.Text = "MySQL";
            this.MMySQL.Click += new System.EventHandler(this.MMySQL_Click);
            // 
            // MMS_Access
            // 
            this.MMS_Access.Image = global::EvveRo.Properties.Resources.MsAccess_16x16;
            this.MMS_Access.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MMS_Access.Name = "MMS_Access";
            this.MMS_Access.Size = new System.Drawing.Size(154, 26);
            this.MMS_Access.Text = "MS Access";
            this.MMS_Access.Click += new System.EventHandler(this.MMS_Access_Click);
            // 
            // MMS_Excel
            // 
            this.MMS_Excel.Image = global::EvveRo.Properties.Resources.Excel_16x16;
            this.MMS_Excel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MMS_Excel.Name = "MMS_Excel";
            this.MMS_Excel.Size = new System.Drawing.Size(154, 26);
            this.MMS_Excel.Text = "MS Excel";
            this.MMS_Excel.Click += new System.EventHandler(this.MMS_Excel_Click);
            // 
            // MMS_SQL_Server
            // 
            this.MMS_SQL_Server.Image = global::EvveRo.Properties.Resources.SQL_16x16;
            this.MMS_SQL_Server.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MMS_SQL_Server.Name = "MMS_SQL_Server";
            this.MMS_SQL_Server.Size = new System.Drawing.Size(154, 26);
            this.MMS_SQL_Server.Text = "MS SQL Server";
            this.MMS_SQL_Server.Click += new System.EventHandler(this.MMS_SQL_Server_Click);
            // 
            // MOData
            // 
            this.MOData.Image = global::EvveRo.Properties.Resources.OData_16x16;
            this.MOData.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MOData.Name = "MOData";
            this.MOData.Size = new System.Drawing.Size(154, 26);
            this.MOData.Text = "OData";
            this.MOData.Click += new System.EventHandler(this.MOData_Click);
            // 
            // MODBC
            // 
            this.MODBC.Image = global::EvveRo.Properties.Resources.ODBC_16x16;
            this.MODBC.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MODBC.Name = "MODBC";
            this.MODBC.Size = new System.Drawing.Size(154, 26);
            this.MODBC.Text = "ODBC";
            this.MODBC.Click += new System.EventHandler(this.MODBC_Click);
            // 
            // MOracle
            // 
            this.MOracle.Image = global::EvveRo.Properties.Resources.Oracle16x16;
            this.MOracle.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MOracle.Name = "MOracle";
            this.MOracle.Size = new System.Drawing.Size(154, 26);
            this.MOracle.Text = "Oracle";
            this.MOracle.Click += new System.EventHandler(this.MOracle_Click);
            // 
            // MPostgres
            // 
            this.MPostgres.Image = global::EvveRo.Properties.Resources.Postgres16x16;
            this.MPostgres.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MPostgres.Name = "MPostgres";
            this.MPostgres.Size = new System.Drawing.Size(154, 26);
            this.MPostgres.Text = "Postgres";
            this.MPostgres.Click += new System.EventHandler(this.MPostgres_Click);
            // 
            // MText
            // 
            this.MText.Image = global::EvveRo.Properties.Resources.CSV_16x16;
            this.MText.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MText.Name = "MText";
            this.MText.Size = new System.Drawing.Size(154, 26);
            this.MText.Text = "Text/CSV";
            this.MText.Click += new System.EventHandler(this.MText_Click);
            // 
            // MSqlite
            // 
            this.MSqlite.Image = global::EvveRo.Properties.Resources.SQLite16x16_transparent;
            this.MSqlite.Name = "MSqlite";
            this.MSqlite.Size = new System.Drawing.Size(154, 26);
            this.MSqlite.Text = "SQLite";
            this.MSqlite.Click += new System.EventHandler(this.MSqlite_Click);
            // 
            // MMariadb
            // 
            this.MMariadb.Image = global::EvveRo.Properties.Resources.MariaDB16x16_transparent;
            this.MMariadb.Name = "MMariadb";
            this.MMariadb.Size = new System.Drawing.Size(154, 26);
            this.MMariadb.Text = "MariaDb";
            this.MMariadb.Click += new System.EventHandler(this.MMariaDb_Click);
            // 
            // toolTipBtn
            // 
            this.toolTipBtn.AutomaticDelay = 0;
            this.toolTipBtn.AutoPopDelay = 5000;
            this.toolTipBtn.InitialDelay = 100;
            this.toolTipBtn.ReshowDelay = 500;
            this.toolTipBtn.ShowAlways = true;
            this.toolTipBtn.UseAnimation = false;
            this.toolTipBtn.UseFading = false;
            // 
            // ChangeDsButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.bChange);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ChangeDsButton";
            this.Size = new System.Drawing.Size(23, 23);
            this.toolTipBtn.SetToolTip(this, "Change Datasource");
            this.MenuDsChange.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button bChange;
        private System.Windows.Forms.ToolTip toolTipBtn;
        private System.Windows.Forms.ContextMenuStrip MenuDsChange;
        private System.Windows.Forms.ToolStripMenuItem MGSheet;
        private System.Windows.Forms.ToolStripMenuItem MMySQL;
        private System.Windows.Forms.ToolStripMenuItem MMS_Access;
        private System.Windows.Forms.ToolStripMenuItem MMS_Excel;
        private System.Windows.Forms.ToolStripMenuItem MMS_SQL_Server;
        private System.Windows.Forms.ToolStripMenuItem MOData;
        private System.Windows.Forms.ToolStripMenuItem MODBC;
        private System.Windows.Forms.ToolStripMenuItem MOracle;
        private System.Windows.Forms.ToolStripMenuItem MPostgres;
        private System.Windows.Forms.ToolStripMenuItem MText;
        private System.Windows.Forms.ToolStripMenuItem MSqlite;
        private System.Windows.Forms.ToolStripMenuItem MMariadb;
    }
}
