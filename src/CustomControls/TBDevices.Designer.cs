namespace EvveRo.CustomControls
{
    partial class TBDevices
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
            this.components = new System.ComponentModel.Container();
            this.bSave = new System.Windows.Forms.Button();
            this.dgvAgentDefault = new System.Windows.Forms.DataGridView();
            this.AgentDevice_Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsOnline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsDefault = new EvveRo.CustomControls.CustomCheckBoxColumn();
            this.AgentType = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Alias = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeviceFullName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AgentPathPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DevicePath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastAssign = new EvveRo.CustomControls.CustomCheckBoxColumn();
            this.cmsAgentDefault = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteAgentDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.KillAlltoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateThisDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.customCheckBoxColumn1 = new EvveRo.CustomControls.CustomCheckBoxColumn();
            this.dgvDSDevices = new System.Windows.Forms.DataGridView();
            this.DSAgentDevice_Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DSForClient = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.DSAlias = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DSDeviceFullName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DSAgentPathPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTipVersion = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgentDefault)).BeginInit();
            this.cmsAgentDefault.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDSDevices)).BeginInit();
            this.SuspendLayout();
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(676, 303);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(91, 23);
            this.bSave.TabIndex = 1;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // dgvAgentDefault
            // 
            this.dgvAgentDefault.AllowUserToAddRows = false;
            this.dgvAgentDefault.AllowUserToDeleteRows = false;
            this.dgvAgentDefault.AllowUserToResizeColumns = false;
            this.dgvAgentDefault.AllowUserToResizeRows = false;
            this.dgvAgentDefault.BackgroundColor = System.Drawing.Color.White;
            this.dgvAgentDefault.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAgentDefault.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.AgentDevice_Key,
            this.IsOnline,
            this.IsDefault,
            this.AgentType,
            this.Alias,
            this.DeviceFullName,
            this.AgentPathPort,
            this.DevicePath,
            this.LastAssign});
            this.dgvAgentDefault.ContextMenuStrip = this.cmsAgentDefault;
            this.dgvAgentDefault.Location = new System.Drawing.Point(3, 4);
            this.dgvAgentDefault.MultiSelect = false;
            this.dgvAgentDefault.Name = "dgvAgentDefault";
            this.dgvAgentDefault.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvAgentDefault.RowHeadersVisible = false;
            this.dgvAgentDefault.RowHeadersWidth = 51;
            this.dgvAgentDefault.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvAgentDefault.Size = new System.Drawing.Size(764, 145);
            this.dgvAgentDefault.TabIndex = 8;
            this.dgvAgentDefault.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAgentDefault_CellContentClick);
            this.dgvAgentDefault.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAgentDefault_CellMouseEnter);
            this.dgvAgentDefault.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dgvAgentDefault_MouseMove);
            // 
            // AgentDevice_Key
            // 
            this.AgentDevice_Key.DataPropertyName = "AgentDevice_Key";
            this.AgentDevice_Key.HeaderText = "AgentDevice_Key";
            this.AgentDevice_Key.MinimumWidth = 6;
            this.AgentDevice_Key.Name = "AgentDevice_Key";
            this.AgentDevice_Key.Visible = false;
            this.AgentDevice_Key.Width = 125;
            // 
            // IsOnline
            // 
            this.IsOnline.DataPropertyName = "IsOnline";
            this.IsOnline.HeaderText = "IsOnline";
            this.IsOnline.MaxInputLength = 1;
            this.IsOnline.MinimumWidth = 6;
            this.IsOnline.Name = "IsOnline";
            this.IsOnline.Visible = false;
            this.IsOnline.Width = 125;
            // 
            // IsDefault
            // 
            this.IsDefault.DataPropertyName = "IsDefault";
            this.IsDefault.HeaderText = "Master";
            this.IsDefault.Label = null;
            this.IsDefault.MinimumWidth = 6;
            this.IsDefault.Name = "IsDefault";
            this.IsDefault.Width = 50;
            // 
            // AgentType
            // 
            this.AgentType.DataPropertyName = "AgentType";
            this.AgentType.HeaderText = "DS Cloud";
            this.AgentType.MinimumWidth = 6;
            this.AgentType.Name = "AgentType";
            this.AgentType.ReadOnly = true;
            this.AgentType.Visible = false;
            this.AgentType.Width = 60;
            // 
            // Alias
            // 
            this.Alias.DataPropertyName = "Alias";
            this.Alias.HeaderText = "Alias";
            this.Alias.MinimumWidth = 6;
            this.Alias.Name = "Alias";
            this.Alias.Width = 260;
            // 
            // DeviceFullName
            // 
            this.DeviceFullName.DataPropertyName = "DeviceFullName";
            this.DeviceFullName.HeaderText = "Device Address";
            this.DeviceFullName.MinimumWidth = 6;
            this.DeviceFullName.Name = "DeviceFullName";
            this.DeviceFullName.ReadOnly = true;
            this.DeviceFullName.ToolTipText = "* - This device";
            this.DeviceFullName.Width = 200;
            // 
            // AgentPathPort
            // 
            this.AgentPathPort.DataPropertyName = "AgentPathPort";
            this.AgentPathPort.HeaderText = "Host/Port";
            this.AgentPathPort.MinimumWidth = 6;
            this.AgentPathPort.Name = "AgentPathPort";
            // 
            // DevicePath
            // 
            this.DevicePath.DataPropertyName = "DevicePath";
            this.DevicePath.HeaderText = "Device Path";
            this.DevicePath.MinimumWidth = 6;
            this.DevicePath.Name = "DevicePath";
            this.DevicePath.ReadOnly = true;
            this.DevicePath.Visible = false;
            this.DevicePath.Width = 160;
            // 
            // LastAssign
            // 
            this.LastAssign.DataPropertyName = "LastAssign";
            this.LastAssign.HeaderText = "Activate";
            this.LastAssign.Label = null;
            this.LastAssign.MinimumWidth = 6;
            this.LastAssign.Name = "LastAssign";
            this.LastAssign.Width = 70;
            // 
            // cmsAgentDefault
            // 
            this.cmsAgentDefault.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmsAgentDefault.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteAgentDeviceToolStripMenuItem,
            this.KillAlltoolStripMenuItem,
            this.updateThisDeviceToolStripMenuItem});
            this.cmsAgentDefault.Name = "cmsAgentDefault";
            this.cmsAgentDefault.Size = new System.Drawing.Size(181, 70);
            this.cmsAgentDefault.Opening += new System.ComponentModel.CancelEventHandler(this.cmsAgentDefault_Opening);
            // 
            // deleteAgentDeviceToolStripMenuItem
            // 
            this.deleteAgentDeviceToolStripMenuItem.Name = "deleteAgentDeviceToolStripMenuItem";
            this.deleteAgentDeviceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.deleteAgentDeviceToolStripMenuItem.Text = "Delete Agent Device";
            this.deleteAgentDeviceToolStripMenuItem.Click += new System.EventHandler(this.deleteAgentDeviceToolStripMenuItem_Click);
            // 
            // KillAlltoolStripMenuItem
            // 
            this.KillAlltoolStripMenuItem.Name = "KillAlltoolStripMenuItem";
            this.KillAlltoolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.KillAlltoolStripMenuItem.Text = "Kill All ETL+ ";
            this.KillAlltoolStripMenuItem.Click += new System.EventHandler(this.KillAlltoolStripMenuItem_Click);
            // 
            // updateThisDeviceToolStripMenuItem
            // 
            this.updateThisDeviceToolStripMenuItem.Name = "updateThisDeviceToolStripMenuItem";
            this.updateThisDeviceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.updateThisDeviceToolStripMenuItem.Text = "Update this Device";
            this.updateThisDeviceToolStripMenuItem.Click += new System.EventHandler(this.updateThisDeviceToolStripMenuItem_Click);
            // 
            // customCheckBoxColumn1
            // 
            this.customCheckBoxColumn1.DataPropertyName = "IsDefault";
            this.customCheckBoxColumn1.HeaderText = "Default?";
            this.customCheckBoxColumn1.Label = null;
            this.customCheckBoxColumn1.MinimumWidth = 6;
            this.customCheckBoxColumn1.Name = "customCheckBoxColumn1";
            this.customCheckBoxColumn1.Width = 50;
            // 
            // dgvDSDevices
            // 
            this.dgvDSDevices.AllowUserToAddRows = false;
            this.dgvDSDevices.AllowUserToDeleteRows = false;
            this.dgvDSDevices.AllowUserToResizeColumns = false;
            this.dgvDSDevices.AllowUserToResizeRows = false;
            this.dgvDSDevices.BackgroundColor = System.Drawing.Color.White;
            this.dgvDSDevices.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDSDevices.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DSAgentDevice_Key,
            this.DSForClient,
            this.DSAlias,
            this.DSDeviceFullName,
            this.DSAgentPathPort});
            this.dgvDSDevices.Location = new System.Drawing.Point(3, 172);
            this.dgvDSDevices.MultiSelect = false;
            this.dgvDSDevices.Name = "dgvDSDevices";
            this.dgvDSDevices.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvDSDevices.RowHeadersVisible = false;
            this.dgvDSDevices.RowHeadersWidth = 51;
            this.dgvDSDevices.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvDSDevices.Size = new System.Drawing.Size(509, 126);
            this.dgvDSDevices.TabIndex = 9;
            this.dgvDSDevices.Visible = false;
            this.dgvDSDevices.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDSDevices_CellContentClick);
            // 
            // DSAgentDevice_Key
            // 
            this.DSAgentDevice_Key.DataPropertyName = "AgentDevice_Key";
            this.DSAgentDevice_Key.HeaderText = "AgentDevice_Key";
            this.DSAgentDevice_Key.MinimumWidth = 6;
            this.DSAgentDevice_Key.Name = "DSAgentDevice_Key";
            this.DSAgentDevice_Key.Visible = false;
            this.DSAgentDevice_Key.Width = 125;
            // 
            // DSForClient
            // 
            this.DSForClient.DataPropertyName = "ForClient";
            this.DSForClient.HeaderText = "For Client";
            this.DSForClient.MinimumWidth = 6;
            this.DSForClient.Name = "DSForClient";
            this.DSForClient.ReadOnly = true;
            this.DSForClient.Width = 70;
            // 
            // DSAlias
            // 
            this.DSAlias.DataPropertyName = "Alias";
            this.DSAlias.HeaderText = "Alias";
            this.DSAlias.MinimumWidth = 6;
            this.DSAlias.Name = "DSAlias";
            this.DSAlias.Width = 164;
            // 
            // DSDeviceFullName
            // 
            this.DSDeviceFullName.DataPropertyName = "DeviceFullName";
            this.DSDeviceFullName.HeaderText = "Device Address";
            this.DSDeviceFullName.MinimumWidth = 6;
            this.DSDeviceFullName.Name = "DSDeviceFullName";
            this.DSDeviceFullName.ReadOnly = true;
            this.DSDeviceFullName.Width = 125;
            // 
            // DSAgentPathPort
            // 
            this.DSAgentPathPort.DataPropertyName = "AgentPathPort";
            this.DSAgentPathPort.HeaderText = "Host/Port";
            this.DSAgentPathPort.MinimumWidth = 6;
            this.DSAgentPathPort.Name = "DSAgentPathPort";
            this.DSAgentPathPort.Width = 140;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(254)));
            this.label1.Location = new System.Drawing.Point(3, 156);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "PelvoTor Device:";
            // 
            // toolTipVersion
            // 
            this.toolTipVersion.AutomaticDelay = 2000;
            this.toolTipVersion.AutoPopDelay = 20000;
            this.toolTipVersion.InitialDelay = 2000;
            this.toolTipVersion.ReshowDelay = 2000;
            this.toolTipVersion.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTipVersion.ToolTipTitle = "ETL+ / Service Version";
            this.toolTipVersion.UseAnimation = false;
            this.toolTipVersion.UseFading = false;
            // 
            // TBDevices
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvDSDevices);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.dgvAgentDefault);
            this.Controls.Add(this.label1);
            this.Name = "TBDevices";
            this.Size = new System.Drawing.Size(770, 335);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgentDefault)).EndInit();
            this.cmsAgentDefault.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDSDevices)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        public static readonly string THIS_DEVICE = "(This device)";
        static public System.Collections.Generic.Dictionary<int, ds.tools.lib.DSWindowsDevice> dicAgentVersion = new System.Collections.Generic.Dictionary<int, ds.tools.lib.DSWindowsDevice>();

        private System.Windows.Forms.DataGridViewCellEventArgs mouseLocation;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.DataGridView dgvAgentDefault;
        private EvveRo.CustomControls.CustomCheckBoxColumn customCheckBoxColumn1;
        private System.Windows.Forms.ContextMenuStrip cmsAgentDefault;
        private System.Windows.Forms.ToolStripMenuItem deleteAgentDeviceToolStripMenuItem;
        private System.Windows.Forms.DataGridView dgvDSDevices;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTipVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSAgentDevice_Key;
        private System.Windows.Forms.DataGridViewCheckBoxColumn DSForClient;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSAlias;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSDeviceFullName;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSAgentPathPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn AgentDevice_Key;
        private System.Windows.Forms.DataGridViewTextBoxColumn IsOnline;
        private EvveRo.CustomControls.CustomCheckBoxColumn IsDefault;
        private System.Windows.Forms.DataGridViewCheckBoxColumn AgentType;
        private System.Windows.Forms.DataGridViewTextBoxColumn Alias;
        private System.Windows.Forms.DataGridViewTextBoxColumn DeviceFullName;
        private System.Windows.Forms.DataGridViewTextBoxColumn AgentPathPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn DevicePath;
        private EvveRo.CustomControls.CustomCheckBoxColumn LastAssign;
        private System.Windows.Forms.ToolStripMenuItem KillAlltoolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateThisDeviceToolStripMenuItem;
    }
}
