/*
 * Builds the job form's controls, menus and timers, then wires their events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// Layout stays suspended while properties are set, then resumes at the end.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DSJobs));
            label2 = new Label();
            Form_Close = new Button();
            panel1 = new Panel();
            panel2 = new Panel();
            loadTypemsnl4 = new Label();
            loadTypemsnl3 = new Label();
            loadTypemsnl2 = new Label();
            loadTypemsnl1 = new Label();
            flowLayoutPanel2 = new FlowLayoutPanel();
            radioButton6 = new RadioButton();
            radioButton5 = new RadioButton();
            label13 = new Label();
            rLTUPD = new RadioButton();
            rLTRWC = new RadioButton();
            rLTRPC = new RadioButton();
            lResale = new Label();
            label14 = new Label();
            rLTAPP = new RadioButton();
            label3 = new Label();
            AARefesh = new RadioButton();
            DWrefresh = new RadioButton();
            FullRefresh = new RadioButton();
            label1 = new Label();
            label29 = new Label();
            bRefreshNow = new Button();
            pictureBox1 = new PictureBox();
            ckLstTables = new CheckedListBox();
            panel7 = new Panel();
            BatchList = new DataGridView();
            pk = new DataGridViewTextBoxColumn();
            IconControl = new DataGridViewImageColumn();
            Status = new DataGridViewTextBoxColumn();
            Loadx = new DataGridViewTextBoxColumn();
            Batch_Name = new DataGridViewTextBoxColumn();
            Start = new DataGridViewTextBoxColumn();
            TLast = new DataGridViewTextBoxColumn();
            TNext = new DataGridViewTextBoxColumn();
            TDevice = new DataGridViewTextBoxColumn();
            DS_Agent = new DataGridViewCheckBoxColumn();
            Type = new DataGridViewImageColumn();
            Run = new DataGridViewImageColumn();
            Add = new DataGridViewImageColumn();
            Delete = new DataGridViewImageColumn();
            Settings = new DataGridViewImageColumn();
            menuSchGrid = new ContextMenuStrip(components);
            toolRunJob = new ToolStripMenuItem();
            toolRunJobAgent = new ToolStripMenuItem();
            endJobViaAgent1 = new ToolStripMenuItem();
            toolProperties = new ToolStripMenuItem();
            toolMore = new ToolStripMenuItem();
            runJobViaAgent = new ToolStripMenuItem();
            endJobViaAgent = new ToolStripMenuItem();
            toolEnabledJob = new ToolStripMenuItem();
            toolDisableJob = new ToolStripMenuItem();
            renameJobToolStripMenuItem = new ToolStripMenuItem();
            deleteJobToolStripMenuItem = new ToolStripMenuItem();
            createWinShortcutToolStripMenuItem1 = new ToolStripMenuItem();
            agentMonitorToolStripMenuItem1 = new ToolStripMenuItem();
            toolEnabledJob1 = new ToolStripMenuItem();
            toolDisabledJob1 = new ToolStripMenuItem();
            toolStripAddRB = new ToolStripMenuItem();
            toolStripCreateWS = new ToolStripMenuItem();
            toolStripRename = new ToolStripMenuItem();
            toolStripDeleteRB = new ToolStripMenuItem();
            label17 = new Label();
            BatchEnabled = new Panel();
            lSteps = new Label();
            pCtrl = new Panel();
            pCtrlTVLine = new Panel();
            lblState = new Button();
            imageList1 = new ImageList(components);
            pAddItens = new Panel();
            chkWaitCompletion = new CheckBox();
            lTimeout = new Label();
            tTimeout = new TextBox();
            AServer = new ComboBox();
            cTablename = new ComboBox();
            pictureBox2 = new PictureBox();
            lSubTitleScript = new Label();
            tProjectStart = new TextBox();
            lScriptStart = new Label();
            panel15 = new Panel();
            lTitleScript = new Label();
            tProjectParent = new TextBox();
            lScriptPProject = new Label();
            tTableauDS = new TextBox();
            tProject_Name = new TextBox();
            lScriptName = new Label();
            lScriptProject = new Label();
            bSaveScript = new Button();
            bAddCancel = new Button();
            TableauURL = new Label();
            CtrlTVRoot = new CustomControls.TreeViewFast();
            CtrlTVToolTips = new Label();
            CtrlTVNodes = new CustomControls.TreeViewFast();
            menuSchTree = new ContextMenuStrip(components);
            toolStripTableau = new ToolStripMenuItem();
            toolStripAddScript = new ToolStripMenuItem();
            Script2 = new ToolStripMenuItem();
            commandLineToolStripMenuItem2 = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripMenuItem();
            pythonToolStripMenuItem = new ToolStripMenuItem();
            powerBIToolStripMenuItem = new ToolStripMenuItem();
            Tableau2 = new ToolStripMenuItem();
            tsqlToolStripMenuItem = new ToolStripMenuItem();
            labelToolStripMenuItem1 = new ToolStripMenuItem();
            toolStripDelete = new ToolStripMenuItem();
            toolStripBRun = new ToolStripMenuItem();
            toolStripConfigScript = new ToolStripMenuItem();
            panel12 = new Panel();
            label33 = new Label();
            panel16 = new Panel();
            Refresht2 = new Label();
            label38 = new Label();
            label31 = new Label();
            pSettings = new Panel();
            label4 = new Label();
            pSchedule = new Panel();
            bShowServerTime = new Button();
            label43 = new Label();
            cRunMissedJobs = new CheckBox();
            nRepeat_task = new NumericUpDown();
            dtpStart = new DateTimePicker();
            lForduration = new Label();
            Repeat_task = new CheckBox();
            label20 = new Label();
            lForduration2 = new Label();
            label39 = new Label();
            numericUpDown1 = new NumericUpDown();
            nForduration = new NumericUpDown();
            label22 = new Label();
            lRepeat_task = new Label();
            label26 = new Label();
            Freq_occur = new ComboBox();
            cbAgentJob = new CustomControls.DSComboDevices();
            cSchedule = new CheckBox();
            cLoadType = new ComboBox();
            cEnabled = new CheckBox();
            panel9 = new Panel();
            button2 = new Button();
            radioButton9 = new RadioButton();
            label34 = new Label();
            bApply = new Button();
            pWts = new Panel();
            button5 = new Button();
            pictureBox4 = new PictureBox();
            label35 = new Label();
            bDuplicata = new Button();
            bCreateShortcut = new Button();
            labelType = new Label();
            Create_Shortcut = new CheckBox();
            panel8 = new Panel();
            panel4 = new Panel();
            bToDown = new Button();
            bToTop = new Button();
            CtrlBtDeployTableau = new Button();
            CtrlBtAdd = new Button();
            CtrlBtDel = new Button();
            CtrlBtCopy = new Button();
            CtrlBtRun = new Button();
            bDownArrow = new DSRepeatButton();
            bUpArrow = new DSRepeatButton();
            label36 = new Label();
            panel13 = new Panel();
            panel3 = new Panel();
            pictureBox3 = new PictureBox();
            lWTSRepeat = new Label();
            label45 = new Label();
            lWTSStart = new Label();
            panel5 = new Panel();
            label18 = new Label();
            label19 = new Label();
            flowLayoutPanel1 = new FlowLayoutPanel();
            ROnly_time = new RadioButton();
            RRecurring = new RadioButton();
            label16 = new Label();
            panelD = new Panel();
            panelM = new Panel();
            CWeek = new ComboBox();
            Cdays = new ComboBox();
            label27 = new Label();
            label25 = new Label();
            RMonthThe = new RadioButton();
            panel6 = new Panel();
            cJanuary = new CheckBox();
            cDecember = new CheckBox();
            cFebruary = new CheckBox();
            cNovember = new CheckBox();
            cMarch = new CheckBox();
            cOctober = new CheckBox();
            cApril = new CheckBox();
            cSeptember = new CheckBox();
            cMay = new CheckBox();
            cAugust = new CheckBox();
            cJune = new CheckBox();
            cJuly = new CheckBox();
            RMonthDay = new RadioButton();
            Pallday = new Panel();
            D31 = new CheckBox();
            D30 = new CheckBox();
            D29 = new CheckBox();
            D28 = new CheckBox();
            D21 = new CheckBox();
            D14 = new CheckBox();
            D07 = new CheckBox();
            D27 = new CheckBox();
            D20 = new CheckBox();
            D13 = new CheckBox();
            D06 = new CheckBox();
            D26 = new CheckBox();
            D19 = new CheckBox();
            D12 = new CheckBox();
            D05 = new CheckBox();
            D25 = new CheckBox();
            D18 = new CheckBox();
            D11 = new CheckBox();
            D04 = new CheckBox();
            D24 = new CheckBox();
            D17 = new CheckBox();
            D10 = new CheckBox();
            D03 = new CheckBox();
            D23 = new CheckBox();
            D16 = new CheckBox();
            D09 = new CheckBox();
            D02 = new CheckBox();
            D22 = new CheckBox();
            D15 = new CheckBox();
            D08 = new CheckBox();
            label30 = new Label();
            D01 = new CheckBox();
            panelW = new Panel();
            Sunday = new CheckBox();
            Saturday = new CheckBox();
            Friday = new CheckBox();
            Thursday = new CheckBox();
            Wednesday = new CheckBox();
            Tuesday = new CheckBox();
            Monday = new CheckBox();
            label21 = new Label();
            label23 = new Label();
            numericUpDown2 = new NumericUpDown();
            radioButton14 = new RadioButton();
            panel10 = new Panel();
            panel11 = new Panel();
            label42 = new Label();
            label41 = new Label();
            label40 = new Label();
            tWinPass = new TextBox();
            tWinUser = new TextBox();
            label5 = new Label();
            label8 = new Label();
            cMarkServer = new CheckBox();
            Tableau = new ToolStripMenuItem();
            Script = new ToolStripMenuItem();
            CommandLine = new ToolStripMenuItem();
            TableauSubset = new CheckBox();
            bSaveonly = new Button();
            label37 = new Label();
            MenuAdd = new ContextMenuStrip(components);
            ExportCSV = new ToolStripMenuItem();
            pythonScriptviaETLWebOnlyToolStripMenuItem = new ToolStripMenuItem();
            PowerBI = new ToolStripMenuItem();
            tableauCloudExtractRefreshToolStripMenuItem = new ToolStripMenuItem();
            tSQLScriptviaETLWebOnlyToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            labelToolStripMenuItem = new ToolStripMenuItem();
            tProcessing = new System.Windows.Forms.Timer(components);
            pback = new Panel();
            bPath = new Button();
            button13 = new Button();
            button8 = new Button();
            checkBox1 = new CheckBox();
            bJobProperties = new Button();
            bRefresh = new Button();
            bhelp = new Button();
            bSettings = new Button();
            lVersion = new Label();
            bDelete2 = new Button();
            bAgent = new Button();
            bMenuRun = new Button();
            bMore = new Button();
            b_Rename = new Button();
            bAdd = new Button();
            bCreatShot = new Button();
            lBeta = new Label();
            tSearch = new TextBox();
            bSearch = new Button();
            bLog = new Button();
            lDWDisplay = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            lNotification = new Label();
            toolTipBtn = new ToolTip(components);
            tableauAuxToolStripMenuItem = new ToolStripMenuItem();
            tAgentMonitor = new System.Windows.Forms.Timer(components);
            tEndJobMonitor = new System.Windows.Forms.Timer(components);
            tAgentRefresh = new System.Windows.Forms.Timer(components);
            mRun = new ToolStripMenuItem();
            mKill = new ToolStripMenuItem();
            mEnabled = new ToolStripMenuItem();
            mDisable = new ToolStripMenuItem();
            renameJobToolStripMenuItem1 = new ToolStripMenuItem();
            deleteJobToolStripMenuItem1 = new ToolStripMenuItem();
            createWinShortcutToolStripMenuItem = new ToolStripMenuItem();
            agentMonitorToolStripMenuItem = new ToolStripMenuItem();
            mAControl = new ContextMenuStrip(components);
            MenuPath = new ContextMenuStrip(components);
            PathApp = new ToolStripMenuItem();
            PathWork = new ToolStripMenuItem();
            MenuRunAgent = new ContextMenuStrip(components);
            MRunAgentLocal = new ToolStripMenuItem();
            MRunAgentRemoto = new ToolStripMenuItem();
            endJobToolStripMenuItem = new ToolStripMenuItem();
            toolTipJobStatus = new ToolTip(components);
            dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
            dataGridViewCheckBoxColumn2 = new DataGridViewCheckBoxColumn();
            flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)BatchList).BeginInit();
            menuSchGrid.SuspendLayout();
            BatchEnabled.SuspendLayout();
            pCtrl.SuspendLayout();
            pAddItens.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
            menuSchTree.SuspendLayout();
            pSettings.SuspendLayout();
            pSchedule.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nRepeat_task).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nForduration).BeginInit();
            pWts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox4).BeginInit();
            panel4.SuspendLayout();
            panel13.SuspendLayout();
            panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox3).BeginInit();
            flowLayoutPanel1.SuspendLayout();
            panelM.SuspendLayout();
            panel6.SuspendLayout();
            Pallday.SuspendLayout();
            panelW.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDown2).BeginInit();
            panel10.SuspendLayout();
            MenuAdd.SuspendLayout();
            pback.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            mAControl.SuspendLayout();
            MenuPath.SuspendLayout();
            MenuRunAgent.SuspendLayout();
            SuspendLayout();
            // 
            // label2
            // 
            label2.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label2.ForeColor = SystemColors.ControlText;
            label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label2.Location = new Point(10, 11);
            label2.Name = "label2";
            label2.Size = new Size(951, 29);
            label2.TabIndex = 41;
            label2.Text = "Job";
            label2.TextAlign = ContentAlignment.TopCenter;
            // 
            // Form_Close
            // 
            Form_Close.Location = new Point(797, 547);
            Form_Close.Name = "Form_Close";
            Form_Close.Size = new Size(75, 23);
            Form_Close.TabIndex = 8;
            Form_Close.Text = "Back";
            Form_Close.UseVisualStyleBackColor = true;
            Form_Close.Click += Form_Close_Click;
            Form_Close.KeyDown += Form_Close_KeyDown;
            // 
            // panel1
            // 
            panel1.BackColor = SystemColors.ControlLightLight;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Location = new Point(2, 540);
            panel1.Name = "panel1";
            panel1.Size = new Size(963, 1);
            panel1.TabIndex = 44;
            // 
            // panel2
            // 
            panel2.BorderStyle = BorderStyle.FixedSingle;
            panel2.Enabled = false;
            panel2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            panel2.Location = new Point(14, 377);
            panel2.Name = "panel2";
            panel2.Size = new Size(457, 119);
            panel2.TabIndex = 61;
            // 
            // loadTypemsnl4
            // 
            loadTypemsnl4.AutoSize = true;
            loadTypemsnl4.Font = new Font("Microsoft Sans Serif", 7F);
            loadTypemsnl4.Location = new Point(337, 458);
            loadTypemsnl4.Name = "loadTypemsnl4";
            loadTypemsnl4.Size = new Size(136, 13);
            loadTypemsnl4.TabIndex = 173;
            loadTypemsnl4.Text = "the refresh schedule tables.";
            loadTypemsnl4.TextAlign = ContentAlignment.MiddleCenter;
            loadTypemsnl4.Visible = false;
            // 
            // loadTypemsnl3
            // 
            loadTypemsnl3.AutoSize = true;
            loadTypemsnl3.Font = new Font("Microsoft Sans Serif", 7F);
            loadTypemsnl3.Location = new Point(337, 446);
            loadTypemsnl3.Name = "loadTypemsnl3";
            loadTypemsnl3.Size = new Size(118, 13);
            loadTypemsnl3.TabIndex = 172;
            loadTypemsnl3.Text = "refresh schedule tables.";
            loadTypemsnl3.TextAlign = ContentAlignment.MiddleCenter;
            loadTypemsnl3.Visible = false;
            // 
            // loadTypemsnl2
            // 
            loadTypemsnl2.AutoSize = true;
            loadTypemsnl2.Font = new Font("Microsoft Sans Serif", 7F);
            loadTypemsnl2.Location = new Point(76, 46);
            loadTypemsnl2.Name = "loadTypemsnl2";
            loadTypemsnl2.Size = new Size(175, 13);
            loadTypemsnl2.TabIndex = 171;
            loadTypemsnl2.Text = "(Forces a full refresh for all records)  ";
            loadTypemsnl2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // loadTypemsnl1
            // 
            loadTypemsnl1.AutoSize = true;
            loadTypemsnl1.Font = new Font("Microsoft Sans Serif", 7F);
            loadTypemsnl1.Location = new Point(76, 22);
            loadTypemsnl1.Name = "loadTypemsnl1";
            loadTypemsnl1.Size = new Size(185, 13);
            loadTypemsnl1.TabIndex = 170;
            loadTypemsnl1.Text = "(Load Type from the  ETL+ main page)";
            loadTypemsnl1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // flowLayoutPanel2
            // 
            flowLayoutPanel2.Controls.Add(radioButton6);
            flowLayoutPanel2.Controls.Add(radioButton5);
            flowLayoutPanel2.Location = new Point(5, 18);
            flowLayoutPanel2.Name = "flowLayoutPanel2";
            flowLayoutPanel2.Size = new Size(107, 48);
            flowLayoutPanel2.TabIndex = 157;
            // 
            // radioButton6
            // 
            radioButton6.AutoSize = true;
            radioButton6.Checked = true;
            radioButton6.FlatStyle = FlatStyle.System;
            radioButton6.Font = new Font("Microsoft Sans Serif", 7.25F);
            radioButton6.Location = new Point(3, 3);
            radioButton6.Name = "radioButton6";
            radioButton6.Size = new Size(65, 18);
            radioButton6.TabIndex = 147;
            radioButton6.TabStop = true;
            radioButton6.Text = "Default";
            radioButton6.TextAlign = ContentAlignment.TopLeft;
            radioButton6.UseVisualStyleBackColor = true;
            radioButton6.CheckedChanged += radioButton6_CheckedChanged;
            // 
            // radioButton5
            // 
            radioButton5.FlatStyle = FlatStyle.System;
            radioButton5.Font = new Font("Microsoft Sans Serif", 7.25F);
            radioButton5.Location = new Point(3, 27);
            radioButton5.Name = "radioButton5";
            radioButton5.Size = new Size(99, 18);
            radioButton5.TabIndex = 148;
            radioButton5.Text = "Alternative";
            radioButton5.TextAlign = ContentAlignment.TopLeft;
            radioButton5.UseVisualStyleBackColor = true;
            radioButton5.CheckedChanged += radioButton5_CheckedChanged;
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            label13.Location = new Point(15, 69);
            label13.Name = "label13";
            label13.Size = new Size(20, 15);
            label13.TabIndex = 62;
            label13.Text = "ID";
            // 
            // rLTUPD
            // 
            rLTUPD.AutoSize = true;
            rLTUPD.Enabled = false;
            rLTUPD.FlatStyle = FlatStyle.System;
            rLTUPD.Font = new Font("Microsoft Sans Serif", 7.25F);
            rLTUPD.Location = new Point(21, 522);
            rLTUPD.Name = "rLTUPD";
            rLTUPD.Size = new Size(61, 18);
            rLTUPD.TabIndex = 7;
            rLTUPD.Text = "Upsert";
            rLTUPD.UseVisualStyleBackColor = true;
            rLTUPD.CheckedChanged += rLTUPD_CheckedChanged;
            // 
            // rLTRWC
            // 
            rLTRWC.Enabled = false;
            rLTRWC.FlatStyle = FlatStyle.System;
            rLTRWC.Font = new Font("Microsoft Sans Serif", 7.25F);
            rLTRWC.Location = new Point(21, 504);
            rLTRWC.Name = "rLTRWC";
            rLTRWC.Size = new Size(117, 18);
            rLTRWC.TabIndex = 6;
            rLTRWC.Text = "Replace";
            rLTRWC.UseVisualStyleBackColor = true;
            rLTRWC.CheckedChanged += rLTRWC_CheckedChanged;
            // 
            // rLTRPC
            // 
            rLTRPC.AutoSize = true;
            rLTRPC.Checked = true;
            rLTRPC.Enabled = false;
            rLTRPC.FlatStyle = FlatStyle.System;
            rLTRPC.Font = new Font("Microsoft Sans Serif", 7.25F);
            rLTRPC.Location = new Point(21, 486);
            rLTRPC.Name = "rLTRPC";
            rLTRPC.Size = new Size(55, 18);
            rLTRPC.TabIndex = 5;
            rLTRPC.TabStop = true;
            rLTRPC.Text = "Load";
            rLTRPC.UseVisualStyleBackColor = true;
            rLTRPC.CheckedChanged += rLTRPC_CheckedChanged;
            // 
            // lResale
            // 
            lResale.AutoSize = true;
            lResale.Location = new Point(5, 544);
            lResale.Name = "lResale";
            lResale.Size = new Size(45, 13);
            lResale.TabIndex = 80;
            lResale.Text = "Resales";
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label14.Location = new Point(10, 5);
            label14.Name = "label14";
            label14.Size = new Size(67, 13);
            label14.TabIndex = 81;
            label14.Text = "Load type:";
            // 
            // rLTAPP
            // 
            rLTAPP.AutoSize = true;
            rLTAPP.Enabled = false;
            rLTAPP.FlatStyle = FlatStyle.System;
            rLTAPP.Font = new Font("Microsoft Sans Serif", 7.25F);
            rLTAPP.Location = new Point(-668, 592);
            rLTAPP.Name = "rLTAPP";
            rLTAPP.Size = new Size(68, 18);
            rLTAPP.TabIndex = 113;
            rLTAPP.Text = "Append";
            rLTAPP.UseVisualStyleBackColor = true;
            rLTAPP.CheckedChanged += rLTAPP_CheckedChanged;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
            label3.Location = new Point(14, 173);
            label3.Name = "label3";
            label3.Size = new Size(168, 16);
            label3.TabIndex = 114;
            label3.Text = "Data Warehouse Table";
            // 
            // AARefesh
            // 
            AARefesh.AutoSize = true;
            AARefesh.Location = new Point(1052, 101);
            AARefesh.Name = "AARefesh";
            AARefesh.Size = new Size(86, 17);
            AARefesh.TabIndex = 124;
            AARefesh.Text = "Tableau only";
            AARefesh.UseVisualStyleBackColor = true;
            AARefesh.Visible = false;
            // 
            // DWrefresh
            // 
            DWrefresh.AutoSize = true;
            DWrefresh.Location = new Point(1052, 74);
            DWrefresh.Name = "DWrefresh";
            DWrefresh.Size = new Size(125, 17);
            DWrefresh.TabIndex = 123;
            DWrefresh.Text = "Data warehouse only";
            DWrefresh.UseVisualStyleBackColor = true;
            DWrefresh.Visible = false;
            // 
            // FullRefresh
            // 
            FullRefresh.AutoSize = true;
            FullRefresh.Checked = true;
            FullRefresh.Location = new Point(1052, 51);
            FullRefresh.Name = "FullRefresh";
            FullRefresh.Size = new Size(169, 17);
            FullRefresh.TabIndex = 122;
            FullRefresh.TabStop = true;
            FullRefresh.Text = "Data warehouse and Tableau ";
            FullRefresh.UseVisualStyleBackColor = true;
            FullRefresh.Visible = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.ForeColor = SystemColors.ControlText;
            label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label1.Location = new Point(1049, 32);
            label1.Name = "label1";
            label1.Size = new Size(101, 16);
            label1.TabIndex = 121;
            label1.Text = "Refresh Type";
            label1.Visible = false;
            // 
            // label29
            // 
            label29.AutoSize = true;
            label29.Location = new Point(24, 443);
            label29.Name = "label29";
            label29.Size = new Size(73, 13);
            label29.TabIndex = 149;
            label29.Text = "Use the mode";
            // 
            // bRefreshNow
            // 
            bRefreshNow.Location = new Point(291, 196);
            bRefreshNow.Name = "bRefreshNow";
            bRefreshNow.Size = new Size(85, 23);
            bRefreshNow.TabIndex = 159;
            bRefreshNow.Text = "Refresh Now";
            bRefreshNow.UseVisualStyleBackColor = true;
            bRefreshNow.Visible = false;
            bRefreshNow.Click += bRunAgentNow_Click;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.Splash;
            pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            pictureBox1.Location = new Point(4, 58);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(963, 4);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 40;
            pictureBox1.TabStop = false;
            pictureBox1.Visible = false;
            pictureBox1.WaitOnLoad = true;
            // 
            // ckLstTables
            // 
            ckLstTables.CheckOnClick = true;
            ckLstTables.FormattingEnabled = true;
            ckLstTables.Location = new Point(14, 191);
            ckLstTables.Name = "ckLstTables";
            ckLstTables.Size = new Size(476, 154);
            ckLstTables.TabIndex = 160;
            ckLstTables.SelectedIndexChanged += ckLstTables_SelectedIndexChanged;
            // 
            // panel7
            // 
            panel7.BackColor = SystemColors.ControlText;
            panel7.Location = new Point(490, 2);
            panel7.Name = "panel7";
            panel7.Size = new Size(2, 462);
            panel7.TabIndex = 163;
            panel7.Visible = false;
            // 
            // BatchList
            // 
            BatchList.AllowUserToAddRows = false;
            BatchList.AllowUserToDeleteRows = false;
            BatchList.AllowUserToResizeColumns = false;
            BatchList.AllowUserToResizeRows = false;
            dataGridViewCellStyle.BackColor = Color.White;
            BatchList.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle;
            BatchList.BackgroundColor = SystemColors.ActiveBorder;
            BatchList.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.ActiveBorder;
            dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Control;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.ControlText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            BatchList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            BatchList.ColumnHeadersHeight = 29;
            BatchList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            BatchList.ColumnHeadersVisible = false;
            BatchList.Columns.AddRange(new DataGridViewColumn[] { pk, IconControl, Status, Loadx, Batch_Name, Start, TLast, TNext, TDevice, DS_Agent, Type, Run, Add, Delete, Settings });
            BatchList.ContextMenuStrip = menuSchGrid;
            BatchList.EditMode = DataGridViewEditMode.EditOnF2;
            BatchList.GridColor = SystemColors.Control;
            BatchList.Location = new Point(8, 85);
            BatchList.MultiSelect = false;
            BatchList.Name = "BatchList";
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = Color.White;
            dataGridViewCellStyle3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = SystemColors.Control;
            dataGridViewCellStyle3.SelectionForeColor = SystemColors.ControlDarkDark;
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
            BatchList.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            BatchList.RowHeadersWidth = 51;
            BatchList.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            BatchList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            BatchList.ShowCellToolTips = false;
            BatchList.Size = new Size(480, 293);
            BatchList.TabIndex = 164;
            BatchList.Visible = false;
            BatchList.CellEndEdit += BatchList_CellEndEdit;
            BatchList.RowHeightChanged += BatchList_RowHeightChanged;
            BatchList.SelectionChanged += BatchList_SelectionChanged;
            BatchList.Click += BatchList_changer;
            BatchList.KeyDown += BatchList_KeyDown;
            BatchList.KeyUp += BatchList_changer;
            BatchList.MouseLeave += BatchList_MouseLeave;
            BatchList.MouseMove += BatchList_MouseMove;
            // 
            // pk
            // 
            pk.Frozen = true;
            pk.HeaderText = "ID";
            pk.MinimumWidth = 6;
            pk.Name = "pk";
            pk.ReadOnly = true;
            pk.Resizable = DataGridViewTriState.False;
            pk.Width = 20;
            // 
            // IconControl
            // 
            IconControl.Frozen = true;
            IconControl.HeaderText = "IconControl";
            IconControl.MinimumWidth = 6;
            IconControl.Name = "IconControl";
            IconControl.ReadOnly = true;
            IconControl.Width = 125;
            // 
            // Status
            // 
            Status.Frozen = true;
            Status.HeaderText = "Status";
            Status.MinimumWidth = 6;
            Status.Name = "Status";
            Status.ToolTipText = "Job Situation - Current Action - Agent Status";
            Status.Width = 125;
            // 
            // Loadx
            // 
            Loadx.Frozen = true;
            Loadx.HeaderText = "Loadx";
            Loadx.MinimumWidth = 6;
            Loadx.Name = "Loadx";
            Loadx.Width = 125;
            // 
            // Batch_Name
            // 
            Batch_Name.Frozen = true;
            Batch_Name.HeaderText = "Batch Name";
            Batch_Name.MinimumWidth = 6;
            Batch_Name.Name = "Batch_Name";
            Batch_Name.Resizable = DataGridViewTriState.False;
            Batch_Name.SortMode = DataGridViewColumnSortMode.NotSortable;
            Batch_Name.Width = 430;
            // 
            // Start
            // 
            Start.Frozen = true;
            Start.HeaderText = "Start";
            Start.MinimumWidth = 6;
            Start.Name = "Start";
            Start.Visible = false;
            Start.Width = 125;
            // 
            // TLast
            // 
            TLast.Frozen = true;
            TLast.HeaderText = "TLast";
            TLast.MinimumWidth = 6;
            TLast.Name = "TLast";
            TLast.Width = 125;
            // 
            // TNext
            // 
            TNext.Frozen = true;
            TNext.HeaderText = "TNext";
            TNext.MinimumWidth = 6;
            TNext.Name = "TNext";
            TNext.Width = 125;
            // 
            // TDevice
            // 
            TDevice.Frozen = true;
            TDevice.HeaderText = "TDevice";
            TDevice.MinimumWidth = 6;
            TDevice.Name = "TDevice";
            TDevice.Width = 125;
            // 
            // DS_Agent
            // 
            DS_Agent.Frozen = true;
            DS_Agent.HeaderText = "DS_Agent";
            DS_Agent.MinimumWidth = 6;
            DS_Agent.Name = "DS_Agent";
            DS_Agent.Resizable = DataGridViewTriState.False;
            DS_Agent.Visible = false;
            DS_Agent.Width = 125;
            // 
            // Type
            // 
            Type.Frozen = true;
            Type.HeaderText = "Type";
            Type.MinimumWidth = 6;
            Type.Name = "Type";
            Type.Visible = false;
            Type.Width = 125;
            // 
            // Run
            // 
            Run.Frozen = true;
            Run.HeaderText = "Run";
            Run.Image = Properties.Resources.Batch_Run3;
            Run.MinimumWidth = 6;
            Run.Name = "Run";
            Run.Resizable = DataGridViewTriState.False;
            Run.Visible = false;
            Run.Width = 125;
            // 
            // Add
            // 
            Add.Frozen = true;
            Add.HeaderText = "Add";
            Add.MinimumWidth = 6;
            Add.Name = "Add";
            Add.ReadOnly = true;
            Add.Resizable = DataGridViewTriState.False;
            Add.Visible = false;
            Add.Width = 125;
            // 
            // Delete
            // 
            Delete.Frozen = true;
            Delete.HeaderText = "Delete";
            Delete.MinimumWidth = 6;
            Delete.Name = "Delete";
            Delete.ReadOnly = true;
            Delete.Resizable = DataGridViewTriState.False;
            Delete.Visible = false;
            Delete.Width = 125;
            // 
            // Settings
            // 
            Settings.Frozen = true;
            Settings.HeaderText = "Settings";
            Settings.MinimumWidth = 6;
            Settings.Name = "Settings";
            Settings.ReadOnly = true;
            Settings.Resizable = DataGridViewTriState.False;
            Settings.Visible = false;
            Settings.Width = 125;
            // 
            // menuSchGrid
            // 
            menuSchGrid.ImageScalingSize = new Size(20, 20);
            menuSchGrid.Items.AddRange(new ToolStripItem[] { toolRunJob, toolRunJobAgent, endJobViaAgent1, toolProperties, toolMore, toolEnabledJob1, toolDisabledJob1, toolStripAddRB, toolStripCreateWS, toolStripRename, toolStripDeleteRB });
            menuSchGrid.Name = "menuSchGrid";
            menuSchGrid.Size = new Size(214, 246);
            // 
            // toolRunJob
            // 
            toolRunJob.Image = Properties.Resources.job_run;
            toolRunJob.ImageScaling = ToolStripItemImageScaling.None;
            toolRunJob.Name = "toolRunJob";
            toolRunJob.Size = new Size(213, 22);
            toolRunJob.Text = "Run Job";
            toolRunJob.Click += bRunAgentNow_Click;
            // 
            // toolRunJobAgent
            // 
            toolRunJobAgent.Image = Properties.Resources.target_runjobagent;
            toolRunJobAgent.ImageScaling = ToolStripItemImageScaling.None;
            toolRunJobAgent.Name = "toolRunJobAgent";
            toolRunJobAgent.Size = new Size(213, 22);
            toolRunJobAgent.Text = "Run Job via Agent";
            toolRunJobAgent.Visible = false;
            toolRunJobAgent.Click += bRunAgentRemote_Click;
            // 
            // endJobViaAgent1
            // 
            endJobViaAgent1.Image = Properties.Resources.job_stop;
            endJobViaAgent1.ImageScaling = ToolStripItemImageScaling.None;
            endJobViaAgent1.Name = "endJobViaAgent1";
            endJobViaAgent1.Size = new Size(213, 22);
            endJobViaAgent1.Text = "End Job via Agent";
            endJobViaAgent1.Click += mKill_Click;
            // 
            // toolProperties
            // 
            toolProperties.Image = Properties.Resources.source_properties;
            toolProperties.ImageScaling = ToolStripItemImageScaling.None;
            toolProperties.Name = "toolProperties";
            toolProperties.Size = new Size(213, 22);
            toolProperties.Text = "Properties";
            toolProperties.Click += bJobProperties_Click;
            // 
            // toolMore
            // 
            toolMore.DropDownItems.AddRange(new ToolStripItem[] { runJobViaAgent, endJobViaAgent, toolEnabledJob, toolDisableJob, renameJobToolStripMenuItem, deleteJobToolStripMenuItem, createWinShortcutToolStripMenuItem1, agentMonitorToolStripMenuItem1 });
            toolMore.Image = Properties.Resources.target_otheractions;
            toolMore.ImageScaling = ToolStripItemImageScaling.None;
            toolMore.Name = "toolMore";
            toolMore.Size = new Size(213, 22);
            toolMore.Text = "More Action";
            // 
            // runJobViaAgent
            // 
            runJobViaAgent.Image = Properties.Resources.job_run;
            runJobViaAgent.ImageScaling = ToolStripItemImageScaling.None;
            runJobViaAgent.Name = "runJobViaAgent";
            runJobViaAgent.Size = new Size(180, 22);
            runJobViaAgent.Text = "Run Job via Agent";
            runJobViaAgent.Visible = false;
            runJobViaAgent.Click += bRunAgentRemote_Click;
            // 
            // endJobViaAgent
            // 
            endJobViaAgent.Image = Properties.Resources.target_runjobagent;
            endJobViaAgent.ImageScaling = ToolStripItemImageScaling.None;
            endJobViaAgent.Name = "endJobViaAgent";
            endJobViaAgent.Size = new Size(180, 22);
            endJobViaAgent.Text = "End Job via Agent";
            endJobViaAgent.Visible = false;
            endJobViaAgent.Click += mKill_Click;
            // 
            // toolEnabledJob
            // 
            toolEnabledJob.Image = Properties.Resources.Agent_TurnON_gray;
            toolEnabledJob.ImageScaling = ToolStripItemImageScaling.None;
            toolEnabledJob.Name = "toolEnabledJob";
            toolEnabledJob.Size = new Size(180, 22);
            toolEnabledJob.Text = "Enabled Job";
            toolEnabledJob.Visible = false;
            toolEnabledJob.Click += mEnabled_Click;
            // 
            // toolDisableJob
            // 
            toolDisableJob.Image = Properties.Resources.Agent_TurnOFF_gray;
            toolDisableJob.ImageScaling = ToolStripItemImageScaling.None;
            toolDisableJob.Name = "toolDisableJob";
            toolDisableJob.Size = new Size(180, 22);
            toolDisableJob.Text = "Disable Job";
            toolDisableJob.Visible = false;
            toolDisableJob.Click += mDisable_Click;
            // 
            // renameJobToolStripMenuItem
            // 
            renameJobToolStripMenuItem.Image = Properties.Resources.target_rename;
            renameJobToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            renameJobToolStripMenuItem.Name = "renameJobToolStripMenuItem";
            renameJobToolStripMenuItem.Size = new Size(180, 22);
            renameJobToolStripMenuItem.Text = "Rename Job";
            renameJobToolStripMenuItem.Click += b_Rename_Click;
            // 
            // deleteJobToolStripMenuItem
            // 
            deleteJobToolStripMenuItem.Image = Properties.Resources.source_delete;
            deleteJobToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            deleteJobToolStripMenuItem.Name = "deleteJobToolStripMenuItem";
            deleteJobToolStripMenuItem.Size = new Size(180, 22);
            deleteJobToolStripMenuItem.Text = "Delete Job";
            deleteJobToolStripMenuItem.Click += bdelete;
            // 
            // createWinShortcutToolStripMenuItem1
            // 
            createWinShortcutToolStripMenuItem1.Image = Properties.Resources.job_shortcut;
            createWinShortcutToolStripMenuItem1.ImageScaling = ToolStripItemImageScaling.None;
            createWinShortcutToolStripMenuItem1.Name = "createWinShortcutToolStripMenuItem1";
            createWinShortcutToolStripMenuItem1.Size = new Size(180, 22);
            createWinShortcutToolStripMenuItem1.Text = "Create Win Shortcut";
            createWinShortcutToolStripMenuItem1.Click += bCreatShot_Click;
            // 
            // agentMonitorToolStripMenuItem1
            // 
            agentMonitorToolStripMenuItem1.Image = Properties.Resources.Agent_Actions1;
            agentMonitorToolStripMenuItem1.ImageScaling = ToolStripItemImageScaling.None;
            agentMonitorToolStripMenuItem1.Name = "agentMonitorToolStripMenuItem1";
            agentMonitorToolStripMenuItem1.Size = new Size(180, 22);
            agentMonitorToolStripMenuItem1.Text = "Agent Monitor";
            agentMonitorToolStripMenuItem1.Visible = false;
            agentMonitorToolStripMenuItem1.Click += bRunMonitorAgent_Click;
            // 
            // toolEnabledJob1
            // 
            toolEnabledJob1.Image = Properties.Resources.Agent_TurnON_gray;
            toolEnabledJob1.ImageScaling = ToolStripItemImageScaling.None;
            toolEnabledJob1.Name = "toolEnabledJob1";
            toolEnabledJob1.Size = new Size(213, 22);
            toolEnabledJob1.Text = "Enable Job";
            toolEnabledJob1.Visible = false;
            toolEnabledJob1.Click += mEnabled_Click;
            // 
            // toolDisabledJob1
            // 
            toolDisabledJob1.Image = Properties.Resources.Agent_TurnOFF_gray;
            toolDisabledJob1.ImageScaling = ToolStripItemImageScaling.None;
            toolDisabledJob1.Name = "toolDisabledJob1";
            toolDisabledJob1.Size = new Size(213, 22);
            toolDisabledJob1.Text = "Disabled Job";
            toolDisabledJob1.Visible = false;
            toolDisabledJob1.Click += mDisable_Click;
            // 
            // toolStripAddRB
            // 
            toolStripAddRB.Image = Properties.Resources.source_add;
            toolStripAddRB.ImageScaling = ToolStripItemImageScaling.None;
            toolStripAddRB.Name = "toolStripAddRB";
            toolStripAddRB.Size = new Size(213, 22);
            toolStripAddRB.Text = "Add Job";
            toolStripAddRB.Visible = false;
            toolStripAddRB.Click += bAdd1_Click;
            // 
            // toolStripCreateWS
            // 
            toolStripCreateWS.Image = Properties.Resources.job_shortcut;
            toolStripCreateWS.ImageScaling = ToolStripItemImageScaling.None;
            toolStripCreateWS.Name = "toolStripCreateWS";
            toolStripCreateWS.Size = new Size(213, 22);
            toolStripCreateWS.Text = "Create Windows Shortcuts";
            toolStripCreateWS.Visible = false;
            toolStripCreateWS.Click += bCreatShot_Click;
            // 
            // toolStripRename
            // 
            toolStripRename.Image = Properties.Resources.target_rename;
            toolStripRename.ImageScaling = ToolStripItemImageScaling.None;
            toolStripRename.Name = "toolStripRename";
            toolStripRename.Size = new Size(213, 22);
            toolStripRename.Text = "Rename Job";
            toolStripRename.Visible = false;
            toolStripRename.Click += b_Rename_Click;
            // 
            // toolStripDeleteRB
            // 
            toolStripDeleteRB.Image = Properties.Resources.source_delete;
            toolStripDeleteRB.ImageScaling = ToolStripItemImageScaling.None;
            toolStripDeleteRB.Name = "toolStripDeleteRB";
            toolStripDeleteRB.Size = new Size(213, 22);
            toolStripDeleteRB.Text = "Delete Job";
            toolStripDeleteRB.Visible = false;
            toolStripDeleteRB.Click += bdelete;
            // 
            // label17
            // 
            label17.AutoSize = true;
            label17.Location = new Point(446, 68);
            label17.Name = "label17";
            label17.Size = new Size(46, 13);
            label17.TabIndex = 167;
            label17.Text = "Enabled";
            label17.Visible = false;
            // 
            // BatchEnabled
            // 
            BatchEnabled.Controls.Add(lSteps);
            BatchEnabled.Controls.Add(pCtrl);
            BatchEnabled.Controls.Add(panel16);
            BatchEnabled.Controls.Add(Refresht2);
            BatchEnabled.Controls.Add(label38);
            BatchEnabled.Controls.Add(label31);
            BatchEnabled.Controls.Add(pSettings);
            BatchEnabled.Controls.Add(bApply);
            BatchEnabled.Controls.Add(pWts);
            BatchEnabled.Controls.Add(Create_Shortcut);
            BatchEnabled.Controls.Add(bRefreshNow);
            BatchEnabled.Controls.Add(panel8);
            BatchEnabled.Controls.Add(panel7);
            BatchEnabled.Controls.Add(panel4);
            BatchEnabled.Controls.Add(rLTRPC);
            BatchEnabled.Controls.Add(rLTRWC);
            BatchEnabled.Controls.Add(rLTUPD);
            BatchEnabled.Controls.Add(rLTAPP);
            BatchEnabled.Controls.Add(label3);
            BatchEnabled.Controls.Add(panel13);
            BatchEnabled.Controls.Add(ckLstTables);
            BatchEnabled.Controls.Add(panel10);
            BatchEnabled.Controls.Add(panel2);
            BatchEnabled.Controls.Add(loadTypemsnl4);
            BatchEnabled.Controls.Add(loadTypemsnl3);
            BatchEnabled.Controls.Add(label29);
            BatchEnabled.Controls.Add(label42);
            BatchEnabled.Controls.Add(label41);
            BatchEnabled.Controls.Add(label40);
            BatchEnabled.Controls.Add(tWinPass);
            BatchEnabled.Controls.Add(tWinUser);
            BatchEnabled.Controls.Add(label5);
            BatchEnabled.Controls.Add(label8);
            BatchEnabled.Controls.Add(cMarkServer);
            BatchEnabled.Location = new Point(2, 68);
            BatchEnabled.Name = "BatchEnabled";
            BatchEnabled.Size = new Size(1209, 468);
            BatchEnabled.TabIndex = 169;
            // 
            // lSteps
            // 
            lSteps.AutoSize = true;
            lSteps.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            lSteps.ForeColor = SystemColors.ControlText;
            lSteps.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            lSteps.Location = new Point(493, 0);
            lSteps.Name = "lSteps";
            lSteps.Size = new Size(65, 15);
            lSteps.TabIndex = 161;
            lSteps.Text = "Job 1 Step";
            // 
            // pCtrl
            // 
            pCtrl.BackColor = Color.White;
            pCtrl.BorderStyle = BorderStyle.FixedSingle;
            pCtrl.Controls.Add(pCtrlTVLine);
            pCtrl.Controls.Add(lblState);
            pCtrl.Controls.Add(pAddItens);
            pCtrl.Controls.Add(CtrlTVRoot);
            pCtrl.Controls.Add(CtrlTVToolTips);
            pCtrl.Controls.Add(CtrlTVNodes);
            pCtrl.Controls.Add(panel12);
            pCtrl.Controls.Add(label33);
            pCtrl.ForeColor = Color.White;
            pCtrl.Location = new Point(667, 17);
            pCtrl.Name = "pCtrl";
            pCtrl.Size = new Size(473, 453);
            pCtrl.TabIndex = 187;
            pCtrl.MouseMove += pCtrl_MouseMove;
            // 
            // pCtrlTVLine
            // 
            pCtrlTVLine.BackColor = SystemColors.ControlLightLight;
            pCtrlTVLine.BorderStyle = BorderStyle.FixedSingle;
            pCtrlTVLine.Location = new Point(510, 410);
            pCtrlTVLine.Name = "pCtrlTVLine";
            pCtrlTVLine.Size = new Size(392, 1);
            pCtrlTVLine.TabIndex = 188;
            pCtrlTVLine.Visible = false;
            // 
            // lblState
            // 
            lblState.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            lblState.BackColor = Color.Transparent;
            lblState.BackgroundImageLayout = ImageLayout.None;
            lblState.FlatAppearance.BorderSize = 0;
            lblState.FlatStyle = FlatStyle.Flat;
            lblState.ImageAlign = ContentAlignment.MiddleLeft;
            lblState.ImageIndex = 0;
            lblState.ImageList = imageList1;
            lblState.Location = new Point(488, 387);
            lblState.Name = "lblState";
            lblState.Size = new Size(427, 21);
            lblState.TabIndex = 187;
            lblState.Text = "     dfdgfd";
            lblState.TextAlign = ContentAlignment.MiddleLeft;
            lblState.UseVisualStyleBackColor = false;
            lblState.Visible = false;
            // 
            // imageList1
            // 
            imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            imageList1.TransparentColor = Color.Transparent;
            for (int i = imageList1.Images.Count; i < 35; i++) imageList1.Images.Add(new Bitmap(16, 16)); // the icon set does not ship: blank placeholders
            imageList1.Images.SetKeyName(0, "db icon1.png");
            imageList1.Images.SetKeyName(1, "table icon1.png");
            imageList1.Images.SetKeyName(2, "Tableau.ico");
            imageList1.Images.SetKeyName(3, "CloudScript.ico");
            imageList1.Images.SetKeyName(4, "Script.ico");
            imageList1.Images.SetKeyName(5, "target_download.png");
            imageList1.Images.SetKeyName(6, "PowerBI_a_16x16.jpg");
            imageList1.Images.SetKeyName(7, "Tableau.ico");
            imageList1.Images.SetKeyName(8, "Label16x16.png");
            imageList1.Images.SetKeyName(9, "check.ico");
            imageList1.Images.SetKeyName(10, "check2.ico");
            imageList1.Images.SetKeyName(11, "checks.ico");
            imageList1.Images.SetKeyName(12, "selection.ico");
            imageList1.Images.SetKeyName(13, "window.ico");
            imageList1.Images.SetKeyName(14, "window_preferences.ico");
            imageList1.Images.SetKeyName(15, "table.ico");
            imageList1.Images.SetKeyName(16, "table_preferences.ico");
            imageList1.Images.SetKeyName(17, "table_sql.ico");
            imageList1.Images.SetKeyName(18, "table_sql_check.ico");
            imageList1.Images.SetKeyName(19, "chart.ico");
            imageList1.Images.SetKeyName(20, "column-chart.ico");
            imageList1.Images.SetKeyName(21, "note_edit.ico");
            imageList1.Images.SetKeyName(22, "column-chart.ico");
            imageList1.Images.SetKeyName(23, "table.ico");
            imageList1.Images.SetKeyName(24, "TableAll.png");
            imageList1.Images.SetKeyName(25, "TableReplace.png");
            imageList1.Images.SetKeyName(26, "TableUpsert.png");
            imageList1.Images.SetKeyName(27, "TableAppend.png");
            imageList1.Images.SetKeyName(28, "TableFreeze.png");
            imageList1.Images.SetKeyName(29, "dot-chart.ico");
            imageList1.Images.SetKeyName(30, "line-chart.ico");
            imageList1.Images.SetKeyName(31, "t_sql_script_16x16.png");
            imageList1.Images.SetKeyName(32, "python_16x16.png");
            imageList1.Images.SetKeyName(33, "change_to_view_16x16.png");
            imageList1.Images.SetKeyName(34, "freeze_t-sql_script_16x16.png");
            // 
            // pAddItens
            // 
            pAddItens.BackColor = SystemColors.Window;
            pAddItens.Controls.Add(chkWaitCompletion);
            pAddItens.Controls.Add(lTimeout);
            pAddItens.Controls.Add(tTimeout);
            pAddItens.Controls.Add(AServer);
            pAddItens.Controls.Add(cTablename);
            pAddItens.Controls.Add(pictureBox2);
            pAddItens.Controls.Add(lSubTitleScript);
            pAddItens.Controls.Add(tProjectStart);
            pAddItens.Controls.Add(lScriptStart);
            pAddItens.Controls.Add(panel15);
            pAddItens.Controls.Add(lTitleScript);
            pAddItens.Controls.Add(tProjectParent);
            pAddItens.Controls.Add(lScriptPProject);
            pAddItens.Controls.Add(tTableauDS);
            pAddItens.Controls.Add(tProject_Name);
            pAddItens.Controls.Add(lScriptName);
            pAddItens.Controls.Add(lScriptProject);
            pAddItens.Controls.Add(bSaveScript);
            pAddItens.Controls.Add(bAddCancel);
            pAddItens.Controls.Add(TableauURL);
            pAddItens.ForeColor = SystemColors.WindowText;
            pAddItens.Location = new Point(0, 62);
            pAddItens.Name = "pAddItens";
            pAddItens.Size = new Size(466, 305);
            pAddItens.TabIndex = 186;
            pAddItens.Visible = false;
            pAddItens.VisibleChanged += pAddItens_VisibleChanged;
            // 
            // chkWaitCompletion
            // 
            chkWaitCompletion.AutoSize = true;
            chkWaitCompletion.Location = new Point(12, 236);
            chkWaitCompletion.Name = "chkWaitCompletion";
            chkWaitCompletion.Size = new Size(157, 17);
            chkWaitCompletion.TabIndex = 190;
            chkWaitCompletion.Text = "Wait for process completion";
            chkWaitCompletion.UseVisualStyleBackColor = true;
            chkWaitCompletion.CheckedChanged += chkWaitCompletion_CheckedChanged;
            // 
            // lTimeout
            // 
            lTimeout.AutoSize = true;
            lTimeout.Enabled = false;
            lTimeout.Location = new Point(247, 238);
            lTimeout.Name = "lTimeout";
            lTimeout.Size = new Size(73, 13);
            lTimeout.TabIndex = 191;
            lTimeout.Text = "Timeout (min):";
            // 
            // tTimeout
            // 
            tTimeout.Enabled = false;
            tTimeout.Location = new Point(334, 234);
            tTimeout.MaxLength = 5;
            tTimeout.Name = "tTimeout";
            tTimeout.Size = new Size(60, 20);
            tTimeout.TabIndex = 192;
            tTimeout.TextAlign = HorizontalAlignment.Right;
            tTimeout.KeyPress += tTimeout_KeyPress;
            // 
            // AServer
            // 
            AServer.DropDownStyle = ComboBoxStyle.DropDownList;
            AServer.Font = new Font("Microsoft Sans Serif", 8.25F);
            AServer.FormattingEnabled = true;
            AServer.Items.AddRange(new object[] { "Default (ETL page's Load Type)", "Force Load All", "Force Replace when Upsert, default for others." });
            AServer.Location = new Point(138, 199);
            AServer.Name = "AServer";
            AServer.Size = new Size(314, 21);
            AServer.TabIndex = 206;
            // 
            // cTablename
            // 
            cTablename.FormattingEnabled = true;
            cTablename.Location = new Point(138, 101);
            cTablename.Name = "cTablename";
            cTablename.Size = new Size(314, 21);
            cTablename.Sorted = true;
            cTablename.TabIndex = 169;
            // 
            // pictureBox2
            // 
            pictureBox2.Image = Properties.Resources.Splash;
            pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            pictureBox2.Location = new Point(7, 87);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(447, 4);
            pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox2.TabIndex = 162;
            pictureBox2.TabStop = false;
            pictureBox2.Visible = false;
            pictureBox2.WaitOnLoad = true;
            // 
            // lSubTitleScript
            // 
            lSubTitleScript.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lSubTitleScript.ForeColor = Color.Black;
            lSubTitleScript.Location = new Point(11, 37);
            lSubTitleScript.Name = "lSubTitleScript";
            lSubTitleScript.Size = new Size(443, 60);
            lSubTitleScript.TabIndex = 167;
            lSubTitleScript.Text = "Requirement: Tableau Extract hosted at your https://bi-portal.example site, and you're using PelvoTor's cloud data warehousing.";
            // 
            // tProjectStart
            // 
            tProjectStart.Location = new Point(138, 176);
            tProjectStart.Name = "tProjectStart";
            tProjectStart.Size = new Size(314, 20);
            tProjectStart.TabIndex = 165;
            // 
            // lScriptStart
            // 
            lScriptStart.AutoSize = true;
            lScriptStart.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lScriptStart.ForeColor = Color.Black;
            lScriptStart.Location = new Point(12, 180);
            lScriptStart.Name = "lScriptStart";
            lScriptStart.Size = new Size(84, 15);
            lScriptStart.TabIndex = 166;
            lScriptStart.Text = "Parent Project:";
            lScriptStart.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel15
            // 
            panel15.BackColor = SystemColors.ControlLightLight;
            panel15.BorderStyle = BorderStyle.FixedSingle;
            panel15.Location = new Point(7, 262);
            panel15.Name = "panel15";
            panel15.Size = new Size(447, 1);
            panel15.TabIndex = 164;
            // 
            // lTitleScript
            // 
            lTitleScript.Font = new Font("Microsoft Sans Serif", 18F);
            lTitleScript.ForeColor = SystemColors.ControlText;
            lTitleScript.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            lTitleScript.Location = new Point(7, 7);
            lTitleScript.Name = "lTitleScript";
            lTitleScript.Size = new Size(447, 29);
            lTitleScript.TabIndex = 163;
            lTitleScript.Text = "Script";
            lTitleScript.TextAlign = ContentAlignment.TopCenter;
            // 
            // tProjectParent
            // 
            tProjectParent.Location = new Point(138, 151);
            tProjectParent.Name = "tProjectParent";
            tProjectParent.Size = new Size(314, 20);
            tProjectParent.TabIndex = 160;
            // 
            // lScriptPProject
            // 
            lScriptPProject.AutoSize = true;
            lScriptPProject.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lScriptPProject.ForeColor = Color.Black;
            lScriptPProject.Location = new Point(12, 155);
            lScriptPProject.Name = "lScriptPProject";
            lScriptPProject.Size = new Size(84, 15);
            lScriptPProject.TabIndex = 161;
            lScriptPProject.Text = "Parent Project:";
            lScriptPProject.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tTableauDS
            // 
            tTableauDS.Location = new Point(138, 101);
            tTableauDS.Name = "tTableauDS";
            tTableauDS.Size = new Size(314, 20);
            tTableauDS.TabIndex = 156;
            // 
            // tProject_Name
            // 
            tProject_Name.Location = new Point(138, 126);
            tProject_Name.Name = "tProject_Name";
            tProject_Name.Size = new Size(314, 20);
            tProject_Name.TabIndex = 157;
            // 
            // lScriptName
            // 
            lScriptName.AutoSize = true;
            lScriptName.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lScriptName.ForeColor = Color.Black;
            lScriptName.Location = new Point(12, 105);
            lScriptName.Name = "lScriptName";
            lScriptName.Size = new Size(80, 15);
            lScriptName.TabIndex = 158;
            lScriptName.Text = "Extract Name:";
            lScriptName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lScriptProject
            // 
            lScriptProject.AutoSize = true;
            lScriptProject.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lScriptProject.ForeColor = Color.Black;
            lScriptProject.Location = new Point(12, 130);
            lScriptProject.Name = "lScriptProject";
            lScriptProject.Size = new Size(47, 15);
            lScriptProject.TabIndex = 159;
            lScriptProject.Text = "Project:";
            lScriptProject.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // bSaveScript
            // 
            bSaveScript.BackColor = SystemColors.ActiveBorder;
            bSaveScript.ForeColor = SystemColors.ControlText;
            bSaveScript.Location = new Point(382, 272);
            bSaveScript.Name = "bSaveScript";
            bSaveScript.Size = new Size(75, 23);
            bSaveScript.TabIndex = 10;
            bSaveScript.Text = "Save";
            bSaveScript.UseVisualStyleBackColor = false;
            bSaveScript.Click += bAddConfirm_Click;
            // 
            // bAddCancel
            // 
            bAddCancel.BackColor = SystemColors.ActiveBorder;
            bAddCancel.ForeColor = SystemColors.ControlText;
            bAddCancel.Location = new Point(301, 272);
            bAddCancel.Name = "bAddCancel";
            bAddCancel.Size = new Size(75, 23);
            bAddCancel.TabIndex = 9;
            bAddCancel.Text = "Back";
            bAddCancel.UseVisualStyleBackColor = false;
            bAddCancel.Click += button2_Click;
            // 
            // TableauURL
            // 
            TableauURL.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            TableauURL.ForeColor = Color.Black;
            TableauURL.Location = new Point(12, 203);
            TableauURL.Name = "TableauURL";
            TableauURL.Size = new Size(443, 27);
            TableauURL.TabIndex = 168;
            TableauURL.Text = "Tableau Server URL:        https://bi-portal.example";
            TableauURL.Visible = false;
            // 
            // CtrlTVRoot
            // 
            CtrlTVRoot.BorderStyle = BorderStyle.None;
            CtrlTVRoot.CheckBoxes = true;
            CtrlTVRoot.HotTracking = true;
            CtrlTVRoot.ImageIndex = 0;
            CtrlTVRoot.ImageList = imageList1;
            CtrlTVRoot.Location = new Point(-8, 1);
            CtrlTVRoot.Name = "CtrlTVRoot";
            CtrlTVRoot.SelectedImageIndex = 0;
            CtrlTVRoot.Size = new Size(455, 18);
            CtrlTVRoot.TabIndex = 5;
            CtrlTVRoot.AfterCheck += CtrlTVRoot_AfterCheck;
            CtrlTVRoot.AfterSelect += CtrlTVRoot_AfterSelect;
            CtrlTVRoot.KeyDown += CtrlTVRoot_KeyDown;
            CtrlTVRoot.MouseMove += CtrlTVRoot_MouseMove;
            // 
            // CtrlTVToolTips
            // 
            CtrlTVToolTips.AutoSize = true;
            CtrlTVToolTips.BackColor = SystemColors.Info;
            CtrlTVToolTips.FlatStyle = FlatStyle.System;
            CtrlTVToolTips.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            CtrlTVToolTips.ForeColor = Color.Black;
            CtrlTVToolTips.Location = new Point(496, 370);
            CtrlTVToolTips.Name = "CtrlTVToolTips";
            CtrlTVToolTips.Size = new Size(66, 12);
            CtrlTVToolTips.TabIndex = 165;
            CtrlTVToolTips.Text = "CtrlTVToolTips";
            CtrlTVToolTips.TextAlign = ContentAlignment.MiddleLeft;
            CtrlTVToolTips.Visible = false;
            // 
            // CtrlTVNodes
            // 
            CtrlTVNodes.AllowDrop = true;
            CtrlTVNodes.BorderStyle = BorderStyle.None;
            CtrlTVNodes.CheckBoxes = true;
            CtrlTVNodes.ContextMenuStrip = menuSchTree;
            CtrlTVNodes.FullRowSelect = true;
            CtrlTVNodes.HideSelection = false;
            CtrlTVNodes.HotTracking = true;
            CtrlTVNodes.ImageIndex = 24;
            CtrlTVNodes.ImageList = imageList1;
            CtrlTVNodes.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            CtrlTVNodes.ItemHeight = 16;
            CtrlTVNodes.Location = new Point(-8, 18);
            CtrlTVNodes.Name = "CtrlTVNodes";
            CtrlTVNodes.SelectedImageIndex = 24;
            CtrlTVNodes.ShowNodeToolTips = true;
            CtrlTVNodes.Size = new Size(473, 432);
            CtrlTVNodes.TabIndex = 1;
            CtrlTVNodes.AfterCheck += CtrlTVNodes_AfterCheck;
            CtrlTVNodes.ItemDrag += CtrlTVNodes_ItemDrag;
            CtrlTVNodes.AfterSelect += CtrlTVNodes_AfterSelect;
            CtrlTVNodes.NodeMouseClick += CtrlTVNodes_NodeMouseClick;
            CtrlTVNodes.DragDrop += CtrlTVNodes_DragDrop;
            CtrlTVNodes.DragEnter += CtrlTVNodes_DragEnter;
            CtrlTVNodes.KeyDown += CtrlTVNodes_KeyDown;
            CtrlTVNodes.MouseClick += CtrlTVNodes_MouseClick;
            CtrlTVNodes.MouseHover += CtrlTVNodes_MouseHover;
            CtrlTVNodes.MouseUp += CtrlTVNodes_MouseUp;
            // 
            // menuSchTree
            // 
            menuSchTree.ImageScalingSize = new Size(20, 20);
            menuSchTree.Items.AddRange(new ToolStripItem[] { toolStripTableau, toolStripAddScript, toolStripDelete, toolStripBRun, toolStripConfigScript });
            menuSchTree.Name = "menuSchTree";
            menuSchTree.Size = new Size(232, 114);
            // 
            // toolStripTableau
            // 
            toolStripTableau.Image = Properties.Resources.Tableau;
            toolStripTableau.ImageScaling = ToolStripItemImageScaling.None;
            toolStripTableau.Name = "toolStripTableau";
            toolStripTableau.Size = new Size(231, 22);
            toolStripTableau.Text = "Deploy Tableau Script";
            toolStripTableau.Visible = false;
            toolStripTableau.Click += CtrlBtDeployTableau_Click;
            // 
            // toolStripAddScript
            // 
            toolStripAddScript.DropDownItems.AddRange(new ToolStripItem[] { Script2, commandLineToolStripMenuItem2, toolStripMenuItem1, pythonToolStripMenuItem, powerBIToolStripMenuItem, Tableau2, tsqlToolStripMenuItem, labelToolStripMenuItem1 });
            toolStripAddScript.Image = (Image)resources.GetObject("toolStripAddScript.Image");
            toolStripAddScript.ImageScaling = ToolStripItemImageScaling.None;
            toolStripAddScript.Name = "toolStripAddScript";
            toolStripAddScript.Size = new Size(231, 22);
            toolStripAddScript.Text = "Add Script";
            toolStripAddScript.MouseHover += toolStripAddScript_MouseHover;
            // 
            // Script2
            // 
            Script2.Image = Properties.Resources.CloudScript;
            Script2.ImageScaling = ToolStripItemImageScaling.None;
            Script2.Name = "Script2";
            Script2.Size = new Size(254, 22);
            Script2.Text = "Cloud Script";
            Script2.Click += Script_Click;
            // 
            // commandLineToolStripMenuItem2
            // 
            commandLineToolStripMenuItem2.Image = Properties.Resources.Script;
            commandLineToolStripMenuItem2.ImageScaling = ToolStripItemImageScaling.None;
            commandLineToolStripMenuItem2.Name = "commandLineToolStripMenuItem2";
            commandLineToolStripMenuItem2.Size = new Size(254, 22);
            commandLineToolStripMenuItem2.Text = "Command Line";
            commandLineToolStripMenuItem2.Click += Command_Line_Click;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Image = Properties.Resources.target_download;
            toolStripMenuItem1.ImageScaling = ToolStripItemImageScaling.None;
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(254, 22);
            toolStripMenuItem1.Text = "Download to CSV";
            toolStripMenuItem1.Click += ExportCSV_Click;
            // 
            // pythonToolStripMenuItem
            // 
            pythonToolStripMenuItem.Enabled = false;
            pythonToolStripMenuItem.Image = Properties.Resources.python_16x16;
            pythonToolStripMenuItem.Name = "pythonToolStripMenuItem";
            pythonToolStripMenuItem.Size = new Size(254, 22);
            pythonToolStripMenuItem.Text = "Python Script (via ETL+ Web only)";
            // 
            // powerBIToolStripMenuItem
            // 
            powerBIToolStripMenuItem.Image = (Image)resources.GetObject("powerBIToolStripMenuItem.Image");
            powerBIToolStripMenuItem.Name = "powerBIToolStripMenuItem";
            powerBIToolStripMenuItem.Size = new Size(254, 22);
            powerBIToolStripMenuItem.Text = "Power BI";
            powerBIToolStripMenuItem.Click += PowerBI_Click;
            // 
            // Tableau2
            // 
            Tableau2.Image = Properties.Resources.Tableau;
            Tableau2.ImageScaling = ToolStripItemImageScaling.None;
            Tableau2.Name = "Tableau2";
            Tableau2.Size = new Size(254, 22);
            Tableau2.Text = "Tableau Extract Refresh";
            Tableau2.Click += Tableau_Click;
            // 
            // tsqlToolStripMenuItem
            // 
            tsqlToolStripMenuItem.Enabled = false;
            tsqlToolStripMenuItem.Image = Properties.Resources.t_sql_script_16x16;
            tsqlToolStripMenuItem.Name = "tsqlToolStripMenuItem";
            tsqlToolStripMenuItem.Size = new Size(254, 22);
            tsqlToolStripMenuItem.Text = "T-SQL Script (via ETL+ Web only)";
            // 
            // labelToolStripMenuItem1
            // 
            labelToolStripMenuItem1.Image = Properties.Resources.Label16x16;
            labelToolStripMenuItem1.Name = "labelToolStripMenuItem1";
            labelToolStripMenuItem1.Size = new Size(254, 22);
            labelToolStripMenuItem1.Text = "Label";
            labelToolStripMenuItem1.Click += Label_Click;
            // 
            // toolStripDelete
            // 
            toolStripDelete.Enabled = false;
            toolStripDelete.Image = Properties.Resources.source_delete;
            toolStripDelete.ImageScaling = ToolStripItemImageScaling.None;
            toolStripDelete.Name = "toolStripDelete";
            toolStripDelete.Size = new Size(231, 22);
            toolStripDelete.Text = "Delete Script                (Del)";
            toolStripDelete.Click += CtrlBtDel_Click;
            // 
            // toolStripBRun
            // 
            toolStripBRun.Enabled = false;
            toolStripBRun.Image = Properties.Resources.Batch_Run3;
            toolStripBRun.ImageScaling = ToolStripItemImageScaling.None;
            toolStripBRun.Name = "toolStripBRun";
            toolStripBRun.Size = new Size(231, 22);
            toolStripBRun.Text = "Run Script";
            toolStripBRun.Click += CtrlBtRun_Click;
            // 
            // toolStripConfigScript
            // 
            toolStripConfigScript.Enabled = false;
            toolStripConfigScript.Image = Properties.Resources.source_properties;
            toolStripConfigScript.ImageScaling = ToolStripItemImageScaling.None;
            toolStripConfigScript.Name = "toolStripConfigScript";
            toolStripConfigScript.Size = new Size(231, 22);
            toolStripConfigScript.Text = "Script Properties         (Ctrl + I)";
            toolStripConfigScript.Click += CtrlBtCopy_Click;
            // 
            // panel12
            // 
            panel12.BackColor = SystemColors.ActiveBorder;
            panel12.Location = new Point(-3, 428);
            panel12.Name = "panel12";
            panel12.Size = new Size(208, 20);
            panel12.TabIndex = 159;
            panel12.Visible = false;
            // 
            // label33
            // 
            label33.AutoSize = true;
            label33.Location = new Point(16, -18);
            label33.Name = "label33";
            label33.Size = new Size(236, 13);
            label33.TabIndex = 9;
            label33.Text = "Select Item, click Arrows to change refresh order";
            // 
            // panel16
            // 
            panel16.BackColor = SystemColors.ControlText;
            panel16.Location = new Point(489, 24);
            panel16.Name = "panel16";
            panel16.Size = new Size(2, 450);
            panel16.TabIndex = 219;
            // 
            // Refresht2
            // 
            Refresht2.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            Refresht2.Location = new Point(410, 1);
            Refresht2.Name = "Refresht2";
            Refresht2.Size = new Size(25, 12);
            Refresht2.TabIndex = 218;
            Refresht2.Text = "10";
            Refresht2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label38
            // 
            label38.AutoSize = true;
            label38.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label38.ForeColor = SystemColors.ActiveCaptionText;
            label38.Location = new Point(306, 1);
            label38.Name = "label38";
            label38.Size = new Size(49, 15);
            label38.TabIndex = 207;
            label38.Text = "Start at";
            // 
            // label31
            // 
            label31.AutoSize = true;
            label31.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            label31.ForeColor = SystemColors.ActiveCaptionText;
            label31.Location = new Point(146, 1);
            label31.Name = "label31";
            label31.Size = new Size(40, 15);
            label31.TabIndex = 206;
            label31.Text = "Name";
            // 
            // pSettings
            // 
            pSettings.Controls.Add(label4);
            pSettings.Controls.Add(pSchedule);
            pSettings.Controls.Add(cbAgentJob);
            pSettings.Controls.Add(cSchedule);
            pSettings.Controls.Add(cLoadType);
            pSettings.Controls.Add(cEnabled);
            pSettings.Controls.Add(panel9);
            pSettings.Controls.Add(button2);
            pSettings.Controls.Add(radioButton9);
            pSettings.Controls.Add(label34);
            pSettings.Location = new Point(4, 147);
            pSettings.Name = "pSettings";
            pSettings.Size = new Size(487, 351);
            pSettings.TabIndex = 196;
            pSettings.Visible = false;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label4.Location = new Point(145, 206);
            label4.Name = "label4";
            label4.Size = new Size(32, 15);
            label4.TabIndex = 192;
            label4.Text = "App:";
            // 
            // pSchedule
            // 
            pSchedule.Controls.Add(bShowServerTime);
            pSchedule.Controls.Add(label43);
            pSchedule.Controls.Add(cRunMissedJobs);
            pSchedule.Controls.Add(nRepeat_task);
            pSchedule.Controls.Add(dtpStart);
            pSchedule.Controls.Add(lForduration);
            pSchedule.Controls.Add(Repeat_task);
            pSchedule.Controls.Add(label20);
            pSchedule.Controls.Add(lForduration2);
            pSchedule.Controls.Add(label39);
            pSchedule.Controls.Add(numericUpDown1);
            pSchedule.Controls.Add(nForduration);
            pSchedule.Controls.Add(label22);
            pSchedule.Controls.Add(lRepeat_task);
            pSchedule.Controls.Add(label26);
            pSchedule.Controls.Add(Freq_occur);
            pSchedule.Location = new Point(89, 243);
            pSchedule.Name = "pSchedule";
            pSchedule.Size = new Size(386, 76);
            pSchedule.TabIndex = 208;
            // 
            // bShowServerTime
            // 
            bShowServerTime.BackgroundImage = Properties.Resources.clock;
            bShowServerTime.BackgroundImageLayout = ImageLayout.Center;
            bShowServerTime.FlatAppearance.BorderSize = 0;
            bShowServerTime.FlatStyle = FlatStyle.Flat;
            bShowServerTime.Location = new Point(351, 4);
            bShowServerTime.Name = "bShowServerTime";
            bShowServerTime.Size = new Size(27, 23);
            bShowServerTime.TabIndex = 208;
            bShowServerTime.UseVisualStyleBackColor = true;
            bShowServerTime.Visible = false;
            bShowServerTime.Click += bShowServerTime_Click;
            // 
            // label43
            // 
            label43.AutoSize = true;
            label43.Font = new Font("Segoe UI", 9.1F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label43.ForeColor = Color.DarkRed;
            label43.Location = new Point(94, 49);
            label43.Name = "label43";
            label43.Size = new Size(241, 17);
            label43.TabIndex = 206;
            label43.Text = "Configure this schedule in ETL+ Web.";
            // 
            // cRunMissedJobs
            // 
            cRunMissedJobs.AutoSize = true;
            cRunMissedJobs.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cRunMissedJobs.Location = new Point(205, 31);
            cRunMissedJobs.Name = "cRunMissedJobs";
            cRunMissedJobs.Size = new Size(112, 19);
            cRunMissedJobs.TabIndex = 207;
            cRunMissedJobs.Text = "Run missed jobs";
            cRunMissedJobs.UseVisualStyleBackColor = true;
            cRunMissedJobs.CheckedChanged += cRunMissedJobs_CheckedChanged;
            // 
            // nRepeat_task
            // 
            nRepeat_task.Font = new Font("Microsoft Sans Serif", 8.25F);
            nRepeat_task.Location = new Point(131, 53);
            nRepeat_task.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            nRepeat_task.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nRepeat_task.Name = "nRepeat_task";
            nRepeat_task.Size = new Size(40, 20);
            nRepeat_task.TabIndex = 132;
            nRepeat_task.Value = new decimal(new int[] { 1, 0, 0, 0 });
            nRepeat_task.ValueChanged += numericUpDown3_ValueChanged;
            // 
            // dtpStart
            // 
            dtpStart.CalendarFont = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            dtpStart.CustomFormat = "MMM dd, yyyy  hh:mm tt";
            dtpStart.Format = DateTimePickerFormat.Custom;
            dtpStart.Location = new Point(182, 5);
            dtpStart.Name = "dtpStart";
            dtpStart.ShowUpDown = true;
            dtpStart.Size = new Size(140, 20);
            dtpStart.TabIndex = 197;
            dtpStart.ValueChanged += dtpStart_ValueChanged;
            // 
            // lForduration
            // 
            lForduration.AutoSize = true;
            lForduration.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lForduration.Location = new Point(201, 56);
            lForduration.Name = "lForduration";
            lForduration.Size = new Size(95, 15);
            lForduration.TabIndex = 180;
            lForduration.Text = "For a duration of";
            // 
            // Repeat_task
            // 
            Repeat_task.AutoSize = true;
            Repeat_task.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Repeat_task.Location = new Point(15, 54);
            Repeat_task.Name = "Repeat_task";
            Repeat_task.Size = new Size(117, 19);
            Repeat_task.TabIndex = 178;
            Repeat_task.Text = "Repeat task every";
            Repeat_task.UseVisualStyleBackColor = true;
            Repeat_task.CheckedChanged += Repeat_task_CheckedChanged;
            Repeat_task.MouseClick += Repeat_task_MouseClick;
            // 
            // label20
            // 
            label20.AutoSize = true;
            label20.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label20.Location = new Point(12, 33);
            label20.Name = "label20";
            label20.Size = new Size(76, 15);
            label20.TabIndex = 129;
            label20.Text = "Recurs every:";
            // 
            // lForduration2
            // 
            lForduration2.AutoSize = true;
            lForduration2.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lForduration2.Location = new Point(341, 56);
            lForduration2.Name = "lForduration2";
            lForduration2.Size = new Size(40, 15);
            lForduration2.TabIndex = 182;
            lForduration2.Text = "hours.";
            // 
            // label39
            // 
            label39.AutoSize = true;
            label39.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label39.Location = new Point(324, 7);
            label39.Name = "label39";
            label39.Size = new Size(27, 15);
            label39.TabIndex = 198;
            label39.Text = "PST";
            // 
            // numericUpDown1
            // 
            numericUpDown1.Location = new Point(92, 30);
            numericUpDown1.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            numericUpDown1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Size = new Size(48, 20);
            numericUpDown1.TabIndex = 130;
            numericUpDown1.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDown1.ValueChanged += numericUpDown1_ValueChanged;
            // 
            // nForduration
            // 
            nForduration.Font = new Font("Microsoft Sans Serif", 8.25F);
            nForduration.Location = new Point(299, 53);
            nForduration.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            nForduration.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nForduration.Name = "nForduration";
            nForduration.Size = new Size(40, 20);
            nForduration.TabIndex = 181;
            nForduration.Value = new decimal(new int[] { 1, 0, 0, 0 });
            nForduration.ValueChanged += numericUpDown4_ValueChanged;
            // 
            // label22
            // 
            label22.AutoSize = true;
            label22.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label22.Location = new Point(146, 33);
            label22.Name = "label22";
            label22.Size = new Size(42, 15);
            label22.TabIndex = 131;
            label22.Text = "day(s).";
            // 
            // lRepeat_task
            // 
            lRepeat_task.AutoSize = true;
            lRepeat_task.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lRepeat_task.Location = new Point(171, 56);
            lRepeat_task.Name = "lRepeat_task";
            lRepeat_task.Size = new Size(31, 15);
            lRepeat_task.TabIndex = 184;
            lRepeat_task.Text = "min.";
            // 
            // label26
            // 
            label26.AutoSize = true;
            label26.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label26.Location = new Point(142, 8);
            label26.Name = "label26";
            label26.Size = new Size(37, 15);
            label26.TabIndex = 152;
            label26.Text = "Start :";
            // 
            // Freq_occur
            // 
            Freq_occur.DisplayMember = "1";
            Freq_occur.DropDownStyle = ComboBoxStyle.DropDownList;
            Freq_occur.FormattingEnabled = true;
            Freq_occur.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "One Time" });
            Freq_occur.Location = new Point(16, 5);
            Freq_occur.Name = "Freq_occur";
            Freq_occur.Size = new Size(124, 21);
            Freq_occur.TabIndex = 139;
            Freq_occur.ValueMember = "0";
            Freq_occur.SelectedIndexChanged += Freq_occur_SelectedIndexChanged;
            Monday.CheckedChanged += Monday_CheckedChanged;
            Tuesday.CheckedChanged += Tuesday_CheckedChanged;
            Wednesday.CheckedChanged += Wednesday_CheckedChanged;
            Thursday.CheckedChanged += Thursday_CheckedChanged;
            Friday.CheckedChanged += Friday_CheckedChanged;
            Saturday.CheckedChanged += Saturday_CheckedChanged;
            Sunday.CheckedChanged += Sunday_CheckedChanged;
            foreach (CheckBox day in new[] { D01, D02, D03, D04, D05, D06, D07, D08, D09, D10, D11, D12, D13, D14 }) day.CheckedChanged += D01to14_CheckedChanged;
            D15.CheckedChanged += D15_CheckedChanged;
            D16.CheckedChanged += D16_CheckedChanged;
            D17.CheckedChanged += D17_CheckedChanged;
            D18.CheckedChanged += D18_CheckedChanged;
            D19.CheckedChanged += D19_CheckedChanged;
            D20.CheckedChanged += D20_CheckedChanged;
            D21.CheckedChanged += D21_CheckedChanged;
            D22.CheckedChanged += D22_CheckedChanged;
            D23.CheckedChanged += D23_CheckedChanged;
            D24.CheckedChanged += D24_CheckedChanged;
            D25.CheckedChanged += D25_CheckedChanged;
            D26.CheckedChanged += D26_CheckedChanged;
            D27.CheckedChanged += D27_CheckedChanged;
            D28.CheckedChanged += D28_CheckedChanged;
            D29.CheckedChanged += D29_CheckedChanged;
            D30.CheckedChanged += D30_CheckedChanged;
            D31.CheckedChanged += D31_CheckedChanged;
            cJanuary.CheckedChanged += cJanuary_CheckedChanged;
            cFebruary.CheckedChanged += cFebruary_CheckedChanged;
            cMarch.CheckedChanged += cMarch_CheckedChanged;
            cApril.CheckedChanged += cApril_CheckedChanged;
            cMay.CheckedChanged += cMay_CheckedChanged;
            cJune.CheckedChanged += cJune_CheckedChanged;
            cJuly.CheckedChanged += cJuly_CheckedChanged;
            cAugust.CheckedChanged += cAugust_CheckedChanged;
            cSeptember.CheckedChanged += cSeptember_CheckedChanged;
            cOctober.CheckedChanged += cOctober_CheckedChanged;
            cNovember.CheckedChanged += cNovember_CheckedChanged;
            cDecember.CheckedChanged += December_CheckedChanged;
            ROnly_time.CheckedChanged += ROnly_time_CheckedChanged;
            RRecurring.CheckedChanged += RRecurring_CheckedChanged;
            RMonthThe.CheckedChanged += RMonthThe_CheckedChanged;
            RMonthDay.CheckedChanged += RMonthDay_CheckedChanged;
            Cdays.SelectedIndexChanged += Cdays_SelectedIndexChanged;
            CWeek.SelectedIndexChanged += CWeek_SelectedIndexChanged;
            // 
            // cbAgentJob
            // 
            cbAgentJob.AgentLabel = "";
            cbAgentJob.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            cbAgentJob.ComboDeviceWidth = 47F;
            cbAgentJob.HaveWTS = true;
            cbAgentJob.Location = new Point(132, 201);
            cbAgentJob.Margin = new Padding(4);
            cbAgentJob.Name = "cbAgentJob";
            cbAgentJob.SelectedText = "";
            cbAgentJob.SelectedValue = "0";
            cbAgentJob.Size = new Size(355, 25);
            cbAgentJob.TabIndex = 203;
            cbAgentJob.SelectedIndexChanged += cbAgent_SelectedIndexChanged;
            // 
            // cSchedule
            // 
            cSchedule.AutoSize = true;
            cSchedule.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold);
            cSchedule.Location = new Point(8, 247);
            cSchedule.Name = "cSchedule";
            cSchedule.Size = new Size(82, 21);
            cSchedule.TabIndex = 207;
            cSchedule.Text = "Schedule";
            cSchedule.UseVisualStyleBackColor = true;
            cSchedule.CheckedChanged += cSchedule_CheckedChanged;
            // 
            // cLoadType
            // 
            cLoadType.DropDownStyle = ComboBoxStyle.DropDownList;
            cLoadType.Font = new Font("Microsoft Sans Serif", 8.25F);
            cLoadType.FormattingEnabled = true;
            cLoadType.Items.AddRange(new object[] { "Default (ETL page's Load Type)", "Force Load All", "Force Replace when Upsert, default for others." });
            cLoadType.Location = new Point(217, 176);
            cLoadType.Name = "cLoadType";
            cLoadType.Size = new Size(262, 21);
            cLoadType.TabIndex = 205;
            cLoadType.SelectedIndexChanged += cLoadType_SelectedIndexChanged_1;
            // 
            // cEnabled
            // 
            cEnabled.AutoSize = true;
            cEnabled.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold);
            cEnabled.Location = new Point(8, 176);
            cEnabled.Name = "cEnabled";
            cEnabled.Size = new Size(102, 21);
            cEnabled.TabIndex = 195;
            cEnabled.Text = "Enabled Job";
            cEnabled.UseVisualStyleBackColor = true;
            cEnabled.CheckedChanged += cEnabled_CheckedChanged;
            // 
            // panel9
            // 
            panel9.BackColor = SystemColors.ControlLightLight;
            panel9.BorderStyle = BorderStyle.FixedSingle;
            panel9.Location = new Point(5, 236);
            panel9.Name = "panel9";
            panel9.Size = new Size(475, 1);
            panel9.TabIndex = 190;
            // 
            // button2
            // 
            button2.Location = new Point(336, 325);
            button2.Name = "button2";
            button2.Size = new Size(112, 23);
            button2.TabIndex = 172;
            button2.Text = "Scheduler Settings";
            button2.UseVisualStyleBackColor = true;
            button2.Visible = false;
            button2.Click += button2_Click_1;
            // 
            // radioButton9
            // 
            radioButton9.AutoSize = true;
            radioButton9.Enabled = false;
            radioButton9.FlatStyle = FlatStyle.System;
            radioButton9.Font = new Font("Microsoft Sans Serif", 7.25F);
            radioButton9.Location = new Point(-668, 592);
            radioButton9.Name = "radioButton9";
            radioButton9.Size = new Size(68, 18);
            radioButton9.TabIndex = 113;
            radioButton9.Text = "Append";
            radioButton9.UseVisualStyleBackColor = true;
            // 
            // label34
            // 
            label34.AutoSize = true;
            label34.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label34.Location = new Point(145, 179);
            label34.Name = "label34";
            label34.Size = new Size(62, 15);
            label34.TabIndex = 82;
            label34.Text = "Load type:";
            // 
            // bApply
            // 
            bApply.Enabled = false;
            bApply.Location = new Point(509, 444);
            bApply.Name = "bApply";
            bApply.Size = new Size(95, 23);
            bApply.TabIndex = 194;
            bApply.Text = "Apply";
            bApply.UseVisualStyleBackColor = true;
            bApply.Visible = false;
            // 
            // pWts
            // 
            pWts.Controls.Add(button5);
            pWts.Controls.Add(pictureBox4);
            pWts.Controls.Add(label35);
            pWts.Controls.Add(bDuplicata);
            pWts.Controls.Add(bCreateShortcut);
            pWts.Controls.Add(labelType);
            pWts.Location = new Point(3, 122);
            pWts.Name = "pWts";
            pWts.Size = new Size(483, 306);
            pWts.TabIndex = 195;
            pWts.Visible = false;
            pWts.MouseMove += pWts_MouseMove;
            // 
            // button5
            // 
            button5.BackColor = Color.Transparent;
            button5.BackgroundImageLayout = ImageLayout.Stretch;
            button5.FlatAppearance.BorderSize = 0;
            button5.FlatStyle = FlatStyle.Flat;
            button5.Image = Properties.Resources.source_delete;
            button5.Location = new Point(491, 69);
            button5.Name = "button5";
            button5.Size = new Size(23, 21);
            button5.TabIndex = 195;
            button5.UseVisualStyleBackColor = false;
            button5.Click += bJobProperties_Click;
            // 
            // pictureBox4
            // 
            pictureBox4.Image = Properties.Resources.Splash;
            pictureBox4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            pictureBox4.Location = new Point(1, 8);
            pictureBox4.Name = "pictureBox4";
            pictureBox4.Size = new Size(480, 4);
            pictureBox4.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox4.TabIndex = 185;
            pictureBox4.TabStop = false;
            pictureBox4.WaitOnLoad = true;
            // 
            // label35
            // 
            label35.AutoSize = true;
            label35.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label35.ForeColor = SystemColors.ControlText;
            label35.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label35.Location = new Point(53, 44);
            label35.Name = "label35";
            label35.Size = new Size(40, 16);
            label35.TabIndex = 183;
            label35.Text = "User";
            label35.Visible = false;
            // 
            // bDuplicata
            // 
            bDuplicata.Location = new Point(426, 38);
            bDuplicata.Name = "bDuplicata";
            bDuplicata.Size = new Size(36, 23);
            bDuplicata.TabIndex = 157;
            bDuplicata.Text = "Duplicate";
            bDuplicata.UseVisualStyleBackColor = true;
            bDuplicata.Visible = false;
            // 
            // bCreateShortcut
            // 
            bCreateShortcut.Location = new Point(426, 84);
            bCreateShortcut.Name = "bCreateShortcut";
            bCreateShortcut.Size = new Size(36, 23);
            bCreateShortcut.TabIndex = 186;
            bCreateShortcut.Text = "Create Shortcut";
            bCreateShortcut.UseVisualStyleBackColor = true;
            bCreateShortcut.Visible = false;
            bCreateShortcut.Click += bCreatShot_Click;
            // 
            // labelType
            // 
            labelType.AutoSize = true;
            labelType.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelType.ForeColor = SystemColors.ControlText;
            labelType.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            labelType.Location = new Point(53, 153);
            labelType.Name = "labelType";
            labelType.Size = new Size(60, 16);
            labelType.TabIndex = 158;
            labelType.Text = "Options";
            labelType.Visible = false;
            // 
            // Create_Shortcut
            // 
            Create_Shortcut.AutoSize = true;
            Create_Shortcut.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Create_Shortcut.Location = new Point(398, 265);
            Create_Shortcut.Name = "Create_Shortcut";
            Create_Shortcut.Size = new Size(89, 16);
            Create_Shortcut.TabIndex = 186;
            Create_Shortcut.Text = "Create Shortcut";
            Create_Shortcut.UseVisualStyleBackColor = true;
            Create_Shortcut.Visible = false;
            Create_Shortcut.Click += Create_Shortcut_Click;
            // 
            // panel8
            // 
            panel8.BackColor = SystemColors.ControlLightLight;
            panel8.BorderStyle = BorderStyle.FixedSingle;
            panel8.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            panel8.Location = new Point(31, 477);
            panel8.Name = "panel8";
            panel8.Size = new Size(301, 2);
            panel8.TabIndex = 177;
            // 
            // panel4
            // 
            panel4.Controls.Add(bToDown);
            panel4.Controls.Add(bToTop);
            panel4.Controls.Add(CtrlBtDeployTableau);
            panel4.Controls.Add(CtrlBtAdd);
            panel4.Controls.Add(CtrlBtDel);
            panel4.Controls.Add(CtrlBtCopy);
            panel4.Controls.Add(CtrlBtRun);
            panel4.Controls.Add(bDownArrow);
            panel4.Controls.Add(bUpArrow);
            panel4.Controls.Add(label36);
            panel4.Location = new Point(495, -7);
            panel4.Name = "panel4";
            panel4.Size = new Size(468, 29);
            panel4.TabIndex = 187;
            panel4.MouseMove += panel4_MouseMove;
            // 
            // bToDown
            // 
            bToDown.BackColor = Color.Transparent;
            bToDown.BackgroundImageLayout = ImageLayout.None;
            bToDown.FlatAppearance.BorderSize = 0;
            bToDown.FlatStyle = FlatStyle.Flat;
            bToDown.Image = Properties.Resources.job_movebottom;
            bToDown.Location = new Point(272, 3);
            bToDown.Name = "bToDown";
            bToDown.Size = new Size(23, 23);
            bToDown.TabIndex = 16;
            bToDown.UseVisualStyleBackColor = false;
            bToDown.Click += bToDown_Click;
            // 
            // bToTop
            // 
            bToTop.BackColor = Color.Transparent;
            bToTop.BackgroundImageLayout = ImageLayout.None;
            bToTop.FlatAppearance.BorderSize = 0;
            bToTop.FlatStyle = FlatStyle.Flat;
            bToTop.ForeColor = SystemColors.ActiveCaptionText;
            bToTop.Image = Properties.Resources.job_movetop;
            bToTop.Location = new Point(200, 3);
            bToTop.Name = "bToTop";
            bToTop.Size = new Size(20, 22);
            bToTop.TabIndex = 15;
            bToTop.UseVisualStyleBackColor = false;
            bToTop.Click += bToTop_Click;
            // 
            // CtrlBtDeployTableau
            // 
            CtrlBtDeployTableau.BackColor = Color.Transparent;
            CtrlBtDeployTableau.BackgroundImageLayout = ImageLayout.Stretch;
            CtrlBtDeployTableau.FlatAppearance.BorderSize = 0;
            CtrlBtDeployTableau.FlatStyle = FlatStyle.Flat;
            CtrlBtDeployTableau.Image = Properties.Resources.Tableau;
            CtrlBtDeployTableau.Location = new Point(338, 3);
            CtrlBtDeployTableau.Name = "CtrlBtDeployTableau";
            CtrlBtDeployTableau.Size = new Size(23, 21);
            CtrlBtDeployTableau.TabIndex = 14;
            CtrlBtDeployTableau.UseVisualStyleBackColor = false;
            CtrlBtDeployTableau.Visible = false;
            CtrlBtDeployTableau.Click += CtrlBtDeployTableau_Click;
            // 
            // CtrlBtAdd
            // 
            CtrlBtAdd.BackColor = Color.Transparent;
            CtrlBtAdd.BackgroundImageLayout = ImageLayout.Stretch;
            CtrlBtAdd.FlatAppearance.BorderSize = 0;
            CtrlBtAdd.FlatStyle = FlatStyle.Flat;
            CtrlBtAdd.Image = Properties.Resources.source_add;
            CtrlBtAdd.Location = new Point(364, 3);
            CtrlBtAdd.Name = "CtrlBtAdd";
            CtrlBtAdd.Size = new Size(23, 21);
            CtrlBtAdd.TabIndex = 13;
            CtrlBtAdd.UseVisualStyleBackColor = false;
            CtrlBtAdd.Click += CtrlBtAdd_Click;
            // 
            // CtrlBtDel
            // 
            CtrlBtDel.BackColor = Color.Transparent;
            CtrlBtDel.BackgroundImageLayout = ImageLayout.Stretch;
            CtrlBtDel.Enabled = false;
            CtrlBtDel.FlatAppearance.BorderSize = 0;
            CtrlBtDel.FlatStyle = FlatStyle.Flat;
            CtrlBtDel.Image = Properties.Resources.source_delete;
            CtrlBtDel.Location = new Point(390, 3);
            CtrlBtDel.Name = "CtrlBtDel";
            CtrlBtDel.Size = new Size(23, 21);
            CtrlBtDel.TabIndex = 12;
            CtrlBtDel.UseVisualStyleBackColor = false;
            CtrlBtDel.Click += CtrlBtDel_Click;
            // 
            // CtrlBtCopy
            // 
            CtrlBtCopy.BackColor = Color.Transparent;
            CtrlBtCopy.BackgroundImageLayout = ImageLayout.Stretch;
            CtrlBtCopy.Enabled = false;
            CtrlBtCopy.FlatAppearance.BorderSize = 0;
            CtrlBtCopy.FlatStyle = FlatStyle.Flat;
            CtrlBtCopy.Image = Properties.Resources.source_properties;
            CtrlBtCopy.Location = new Point(442, 3);
            CtrlBtCopy.Name = "CtrlBtCopy";
            CtrlBtCopy.Size = new Size(23, 21);
            CtrlBtCopy.TabIndex = 11;
            CtrlBtCopy.UseVisualStyleBackColor = false;
            CtrlBtCopy.Click += CtrlBtCopy_Click;
            // 
            // CtrlBtRun
            // 
            CtrlBtRun.BackColor = Color.Transparent;
            CtrlBtRun.BackgroundImageLayout = ImageLayout.Stretch;
            CtrlBtRun.Enabled = false;
            CtrlBtRun.FlatAppearance.BorderSize = 0;
            CtrlBtRun.FlatStyle = FlatStyle.Flat;
            CtrlBtRun.Image = Properties.Resources.job_run;
            CtrlBtRun.Location = new Point(416, 3);
            CtrlBtRun.Name = "CtrlBtRun";
            CtrlBtRun.Size = new Size(23, 21);
            CtrlBtRun.TabIndex = 10;
            CtrlBtRun.UseVisualStyleBackColor = false;
            CtrlBtRun.Click += CtrlBtRun_Click;
            // 
            // bDownArrow
            // 
            bDownArrow.BackColor = Color.Transparent;
            bDownArrow.BackgroundImageLayout = ImageLayout.None;
            bDownArrow.FlatAppearance.BorderSize = 0;
            bDownArrow.FlatStyle = FlatStyle.Flat;
            bDownArrow.Image = Properties.Resources.job_movedown;
            bDownArrow.InitialDelay = 500;
            bDownArrow.Location = new Point(247, 3);
            bDownArrow.Name = "bDownArrow";
            bDownArrow.RepeatDelay = 100;
            bDownArrow.Size = new Size(23, 23);
            bDownArrow.TabIndex = 4;
            bDownArrow.UseVisualStyleBackColor = false;
            bDownArrow.Click += bDownArrow_Click;
            // 
            // bUpArrow
            // 
            bUpArrow.BackColor = Color.Transparent;
            bUpArrow.BackgroundImageLayout = ImageLayout.None;
            bUpArrow.FlatAppearance.BorderSize = 0;
            bUpArrow.FlatStyle = FlatStyle.Flat;
            bUpArrow.ForeColor = SystemColors.ActiveCaptionText;
            bUpArrow.Image = Properties.Resources.job_moveup;
            bUpArrow.InitialDelay = 500;
            bUpArrow.Location = new Point(222, 4);
            bUpArrow.Name = "bUpArrow";
            bUpArrow.RepeatDelay = 100;
            bUpArrow.Size = new Size(23, 23);
            bUpArrow.TabIndex = 3;
            bUpArrow.UseVisualStyleBackColor = false;
            bUpArrow.Click += bUpArrow_Click;
            // 
            // label36
            // 
            label36.AutoSize = true;
            label36.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            label36.ForeColor = SystemColors.ControlText;
            label36.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label36.Location = new Point(118, 7);
            label36.Name = "label36";
            label36.Size = new Size(227, 15);
            label36.TabIndex = 162;
            label36.Text = "Last Run                        Next Run                ";
            // 
            // panel13
            // 
            panel13.Controls.Add(panel3);
            panel13.Controls.Add(panel5);
            panel13.Controls.Add(label18);
            panel13.Controls.Add(label19);
            panel13.Controls.Add(flowLayoutPanel1);
            panel13.Controls.Add(label16);
            panel13.Controls.Add(panelD);
            panel13.Controls.Add(panelM);
            panel13.Controls.Add(panelW);
            panel13.Controls.Add(radioButton14);
            panel13.Location = new Point(3, 133);
            panel13.Name = "panel13";
            panel13.Size = new Size(487, 666);
            panel13.TabIndex = 186;
            // 
            // panel3
            // 
            panel3.Controls.Add(pictureBox3);
            panel3.Controls.Add(lWTSRepeat);
            panel3.Controls.Add(label45);
            panel3.Controls.Add(lWTSStart);
            panel3.Location = new Point(5, 31);
            panel3.Name = "panel3";
            panel3.Size = new Size(459, 306);
            panel3.TabIndex = 196;
            panel3.MouseMove += panel3_MouseMove;
            // 
            // pictureBox3
            // 
            pictureBox3.Image = Properties.Resources.Splash;
            pictureBox3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            pictureBox3.Location = new Point(2, 181);
            pictureBox3.Name = "pictureBox3";
            pictureBox3.Size = new Size(480, 4);
            pictureBox3.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox3.TabIndex = 196;
            pictureBox3.TabStop = false;
            pictureBox3.Visible = false;
            pictureBox3.WaitOnLoad = true;
            // 
            // lWTSRepeat
            // 
            lWTSRepeat.AutoSize = true;
            lWTSRepeat.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lWTSRepeat.Location = new Point(141, 187);
            lWTSRepeat.Name = "lWTSRepeat";
            lWTSRepeat.Size = new Size(200, 12);
            lWTSRepeat.TabIndex = 163;
            lWTSRepeat.Text = "Repeat every 60 min, for a duration of 12 hours. ";
            lWTSRepeat.Visible = false;
            // 
            // label45
            // 
            label45.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label45.ForeColor = SystemColors.ControlText;
            label45.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label45.Location = new Point(52, 187);
            label45.Name = "label45";
            label45.Size = new Size(378, 16);
            label45.TabIndex = 162;
            label45.Text = "Windows Task Scheduler (WTS)";
            label45.TextAlign = ContentAlignment.MiddleCenter;
            label45.Visible = false;
            // 
            // lWTSStart
            // 
            lWTSStart.AutoSize = true;
            lWTSStart.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lWTSStart.Location = new Point(139, 205);
            lWTSStart.Name = "lWTSStart";
            lWTSStart.Size = new Size(205, 12);
            lWTSStart.TabIndex = 150;
            lWTSStart.Text = "Start 10/01/2021 at 03:30:00, recurs every 1 day.";
            lWTSStart.Visible = false;
            // 
            // panel5
            // 
            panel5.BackColor = SystemColors.ControlLightLight;
            panel5.BorderStyle = BorderStyle.FixedSingle;
            panel5.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            panel5.Location = new Point(92, 203);
            panel5.Name = "panel5";
            panel5.Size = new Size(301, 2);
            panel5.TabIndex = 185;
            // 
            // label18
            // 
            label18.AutoSize = true;
            label18.Location = new Point(13, 194);
            label18.Name = "label18";
            label18.Size = new Size(57, 13);
            label18.TabIndex = 186;
            label18.Text = "Frequency";
            // 
            // label19
            // 
            label19.AutoSize = true;
            label19.Location = new Point(20, 214);
            label19.Name = "label19";
            label19.Size = new Size(44, 13);
            label19.TabIndex = 187;
            label19.Text = "Occurs:";
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Controls.Add(ROnly_time);
            flowLayoutPanel1.Controls.Add(RRecurring);
            flowLayoutPanel1.Location = new Point(10, 140);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new Size(90, 45);
            flowLayoutPanel1.TabIndex = 190;
            // 
            // ROnly_time
            // 
            ROnly_time.AutoSize = true;
            ROnly_time.Location = new Point(3, 3);
            ROnly_time.Name = "ROnly_time";
            ROnly_time.Size = new Size(74, 17);
            ROnly_time.TabIndex = 153;
            ROnly_time.TabStop = true;
            ROnly_time.Text = "One Time ";
            ROnly_time.UseVisualStyleBackColor = true;
            // 
            // RRecurring
            // 
            RRecurring.AutoSize = true;
            RRecurring.Location = new Point(3, 26);
            RRecurring.Name = "RRecurring";
            RRecurring.Size = new Size(71, 17);
            RRecurring.TabIndex = 154;
            RRecurring.TabStop = true;
            RRecurring.Text = "Recurring";
            RRecurring.UseVisualStyleBackColor = true;
            // 
            // label16
            // 
            label16.AutoSize = true;
            label16.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label16.ForeColor = SystemColors.ControlText;
            label16.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label16.Location = new Point(2, 122);
            label16.Name = "label16";
            label16.Size = new Size(72, 16);
            label16.TabIndex = 184;
            label16.Text = "Schedule";
            label16.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // panelD
            // 
            panelD.Location = new Point(27, 236);
            panelD.Name = "panelD";
            panelD.Size = new Size(352, 48);
            panelD.TabIndex = 191;
            panelD.Visible = false;
            // 
            // panelM
            // 
            panelM.Controls.Add(CWeek);
            panelM.Controls.Add(Cdays);
            panelM.Controls.Add(label27);
            panelM.Controls.Add(label25);
            panelM.Controls.Add(RMonthThe);
            panelM.Controls.Add(panel6);
            panelM.Controls.Add(RMonthDay);
            panelM.Controls.Add(Pallday);
            panelM.Location = new Point(26, 204);
            panelM.Name = "panelM";
            panelM.Size = new Size(356, 212);
            panelM.TabIndex = 189;
            panelM.Visible = false;
            // 
            // CWeek
            // 
            CWeek.DisplayMember = "1";
            CWeek.DropDownStyle = ComboBoxStyle.DropDownList;
            CWeek.FormattingEnabled = true;
            CWeek.Items.AddRange(new object[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday", "Day", "Weekday", "Weekendday" });
            CWeek.Location = new Point(117, 170);
            CWeek.Name = "CWeek";
            CWeek.Size = new Size(93, 21);
            CWeek.TabIndex = 141;
            CWeek.ValueMember = "1";
            // 
            // Cdays
            // 
            Cdays.DisplayMember = "1";
            Cdays.DropDownStyle = ComboBoxStyle.DropDownList;
            Cdays.FormattingEnabled = true;
            Cdays.Items.AddRange(new object[] { "First", "Second", "Third", "Fourth", "Last" });
            Cdays.Location = new Point(16, 170);
            Cdays.Name = "Cdays";
            Cdays.Size = new Size(100, 21);
            Cdays.TabIndex = 140;
            Cdays.ValueMember = "1";
            // 
            // label27
            // 
            label27.AutoSize = true;
            label27.Location = new Point(211, 174);
            label27.Name = "label27";
            label27.Size = new Size(45, 13);
            label27.TabIndex = 142;
            label27.Text = "of every";
            // 
            // label25
            // 
            label25.AutoSize = true;
            label25.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label25.Location = new Point(264, 3);
            label25.Name = "label25";
            label25.Size = new Size(56, 13);
            label25.TabIndex = 144;
            label25.Text = "Month(s)";
            label25.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // RMonthThe
            // 
            RMonthThe.AutoSize = true;
            RMonthThe.Location = new Point(4, 147);
            RMonthThe.Name = "RMonthThe";
            RMonthThe.Size = new Size(44, 17);
            RMonthThe.TabIndex = 136;
            RMonthThe.Text = "The";
            RMonthThe.TextAlign = ContentAlignment.TopLeft;
            RMonthThe.UseVisualStyleBackColor = true;
            // 
            // panel6
            // 
            panel6.BorderStyle = BorderStyle.FixedSingle;
            panel6.Controls.Add(cJanuary);
            panel6.Controls.Add(cDecember);
            panel6.Controls.Add(cFebruary);
            panel6.Controls.Add(cNovember);
            panel6.Controls.Add(cMarch);
            panel6.Controls.Add(cOctober);
            panel6.Controls.Add(cApril);
            panel6.Controls.Add(cSeptember);
            panel6.Controls.Add(cMay);
            panel6.Controls.Add(cAugust);
            panel6.Controls.Add(cJune);
            panel6.Controls.Add(cJuly);
            panel6.Location = new Point(261, 12);
            panel6.Name = "panel6";
            panel6.Size = new Size(75, 198);
            panel6.TabIndex = 164;
            // 
            // cJanuary
            // 
            cJanuary.AutoSize = true;
            cJanuary.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cJanuary.Location = new Point(3, 3);
            cJanuary.Name = "cJanuary";
            cJanuary.Size = new Size(57, 16);
            cJanuary.TabIndex = 152;
            cJanuary.Text = "January";
            cJanuary.UseVisualStyleBackColor = true;
            // 
            // cDecember
            // 
            cDecember.AutoSize = true;
            cDecember.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cDecember.Location = new Point(3, 179);
            cDecember.Name = "cDecember";
            cDecember.Size = new Size(67, 16);
            cDecember.TabIndex = 163;
            cDecember.Text = "December";
            cDecember.UseVisualStyleBackColor = true;
            // 
            // cFebruary
            // 
            cFebruary.AutoSize = true;
            cFebruary.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cFebruary.Location = new Point(3, 19);
            cFebruary.Name = "cFebruary";
            cFebruary.Size = new Size(61, 16);
            cFebruary.TabIndex = 153;
            cFebruary.Text = "February";
            cFebruary.UseVisualStyleBackColor = true;
            // 
            // cNovember
            // 
            cNovember.AutoSize = true;
            cNovember.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cNovember.Location = new Point(3, 163);
            cNovember.Name = "cNovember";
            cNovember.Size = new Size(68, 16);
            cNovember.TabIndex = 162;
            cNovember.Text = "November";
            cNovember.UseVisualStyleBackColor = true;
            // 
            // cMarch
            // 
            cMarch.AutoSize = true;
            cMarch.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cMarch.Location = new Point(3, 35);
            cMarch.Name = "cMarch";
            cMarch.Size = new Size(51, 16);
            cMarch.TabIndex = 154;
            cMarch.Text = "March";
            cMarch.UseVisualStyleBackColor = true;
            // 
            // cOctober
            // 
            cOctober.AutoSize = true;
            cOctober.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cOctober.Location = new Point(3, 147);
            cOctober.Name = "cOctober";
            cOctober.Size = new Size(57, 16);
            cOctober.TabIndex = 161;
            cOctober.Text = "October";
            cOctober.UseVisualStyleBackColor = true;
            // 
            // cApril
            // 
            cApril.AutoSize = true;
            cApril.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cApril.Location = new Point(3, 51);
            cApril.Name = "cApril";
            cApril.Size = new Size(43, 16);
            cApril.TabIndex = 155;
            cApril.Text = "April";
            cApril.UseVisualStyleBackColor = true;
            // 
            // cSeptember
            // 
            cSeptember.AutoSize = true;
            cSeptember.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cSeptember.Location = new Point(3, 131);
            cSeptember.Name = "cSeptember";
            cSeptember.Size = new Size(69, 16);
            cSeptember.TabIndex = 160;
            cSeptember.Text = "September";
            cSeptember.UseVisualStyleBackColor = true;
            // 
            // cMay
            // 
            cMay.AutoSize = true;
            cMay.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cMay.Location = new Point(3, 67);
            cMay.Name = "cMay";
            cMay.Size = new Size(43, 16);
            cMay.TabIndex = 156;
            cMay.Text = "May";
            cMay.UseVisualStyleBackColor = true;
            // 
            // cAugust
            // 
            cAugust.AutoSize = true;
            cAugust.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cAugust.Location = new Point(3, 115);
            cAugust.Name = "cAugust";
            cAugust.Size = new Size(54, 16);
            cAugust.TabIndex = 159;
            cAugust.Text = "August";
            cAugust.UseVisualStyleBackColor = true;
            // 
            // cJune
            // 
            cJune.AutoSize = true;
            cJune.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cJune.Location = new Point(3, 83);
            cJune.Name = "cJune";
            cJune.Size = new Size(44, 16);
            cJune.TabIndex = 157;
            cJune.Text = "June";
            cJune.UseVisualStyleBackColor = true;
            // 
            // cJuly
            // 
            cJuly.AutoSize = true;
            cJuly.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cJuly.Location = new Point(3, 99);
            cJuly.Name = "cJuly";
            cJuly.Size = new Size(41, 16);
            cJuly.TabIndex = 158;
            cJuly.Text = "July";
            cJuly.UseVisualStyleBackColor = true;
            // 
            // RMonthDay
            // 
            RMonthDay.AutoSize = true;
            RMonthDay.Location = new Point(4, 45);
            RMonthDay.Name = "RMonthDay";
            RMonthDay.Size = new Size(44, 17);
            RMonthDay.TabIndex = 135;
            RMonthDay.Text = "Day";
            RMonthDay.UseVisualStyleBackColor = true;
            // 
            // Pallday
            // 
            Pallday.BorderStyle = BorderStyle.FixedSingle;
            Pallday.Controls.Add(D31);
            Pallday.Controls.Add(D30);
            Pallday.Controls.Add(D29);
            Pallday.Controls.Add(D28);
            Pallday.Controls.Add(D21);
            Pallday.Controls.Add(D14);
            Pallday.Controls.Add(D07);
            Pallday.Controls.Add(D27);
            Pallday.Controls.Add(D20);
            Pallday.Controls.Add(D13);
            Pallday.Controls.Add(D06);
            Pallday.Controls.Add(D26);
            Pallday.Controls.Add(D19);
            Pallday.Controls.Add(D12);
            Pallday.Controls.Add(D05);
            Pallday.Controls.Add(D25);
            Pallday.Controls.Add(D18);
            Pallday.Controls.Add(D11);
            Pallday.Controls.Add(D04);
            Pallday.Controls.Add(D24);
            Pallday.Controls.Add(D17);
            Pallday.Controls.Add(D10);
            Pallday.Controls.Add(D03);
            Pallday.Controls.Add(D23);
            Pallday.Controls.Add(D16);
            Pallday.Controls.Add(D09);
            Pallday.Controls.Add(D02);
            Pallday.Controls.Add(D22);
            Pallday.Controls.Add(D15);
            Pallday.Controls.Add(D08);
            Pallday.Controls.Add(label30);
            Pallday.Controls.Add(D01);
            Pallday.Location = new Point(14, 69);
            Pallday.Name = "Pallday";
            Pallday.Size = new Size(242, 76);
            Pallday.TabIndex = 153;
            // 
            // D31
            // 
            D31.AutoSize = true;
            D31.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D31.Location = new Point(73, 57);
            D31.Name = "D31";
            D31.Size = new Size(34, 16);
            D31.TabIndex = 195;
            D31.Text = "31";
            D31.TextAlign = ContentAlignment.TopCenter;
            D31.UseVisualStyleBackColor = true;
            // 
            // D30
            // 
            D30.AutoSize = true;
            D30.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D30.Location = new Point(39, 57);
            D30.Name = "D30";
            D30.Size = new Size(34, 16);
            D30.TabIndex = 194;
            D30.Text = "30";
            D30.TextAlign = ContentAlignment.TopCenter;
            D30.UseVisualStyleBackColor = true;
            // 
            // D29
            // 
            D29.AutoSize = true;
            D29.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D29.Location = new Point(5, 57);
            D29.Name = "D29";
            D29.Size = new Size(34, 16);
            D29.TabIndex = 193;
            D29.Text = "29";
            D29.TextAlign = ContentAlignment.TopCenter;
            D29.UseVisualStyleBackColor = true;
            // 
            // D28
            // 
            D28.AutoSize = true;
            D28.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D28.Location = new Point(209, 44);
            D28.Name = "D28";
            D28.Size = new Size(34, 16);
            D28.TabIndex = 192;
            D28.Text = "28";
            D28.TextAlign = ContentAlignment.TopCenter;
            D28.UseVisualStyleBackColor = true;
            // 
            // D21
            // 
            D21.AutoSize = true;
            D21.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D21.Location = new Point(209, 31);
            D21.Name = "D21";
            D21.Size = new Size(34, 16);
            D21.TabIndex = 191;
            D21.Text = "21";
            D21.TextAlign = ContentAlignment.TopCenter;
            D21.UseVisualStyleBackColor = true;
            // 
            // D14
            // 
            D14.AutoSize = true;
            D14.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D14.Location = new Point(209, 18);
            D14.Name = "D14";
            D14.Size = new Size(34, 16);
            D14.TabIndex = 190;
            D14.Text = "14";
            D14.TextAlign = ContentAlignment.TopCenter;
            D14.UseVisualStyleBackColor = true;
            // 
            // D07
            // 
            D07.AutoSize = true;
            D07.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D07.Location = new Point(209, 5);
            D07.Name = "D07";
            D07.Size = new Size(34, 16);
            D07.TabIndex = 189;
            D07.Text = "07";
            D07.TextAlign = ContentAlignment.TopCenter;
            D07.UseVisualStyleBackColor = true;
            // 
            // D27
            // 
            D27.AutoSize = true;
            D27.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D27.Location = new Point(175, 44);
            D27.Name = "D27";
            D27.Size = new Size(34, 16);
            D27.TabIndex = 188;
            D27.Text = "27";
            D27.TextAlign = ContentAlignment.TopCenter;
            D27.UseVisualStyleBackColor = true;
            // 
            // D20
            // 
            D20.AutoSize = true;
            D20.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D20.Location = new Point(175, 31);
            D20.Name = "D20";
            D20.Size = new Size(34, 16);
            D20.TabIndex = 187;
            D20.Text = "20";
            D20.TextAlign = ContentAlignment.TopCenter;
            D20.UseVisualStyleBackColor = true;
            // 
            // D13
            // 
            D13.AutoSize = true;
            D13.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D13.Location = new Point(175, 18);
            D13.Name = "D13";
            D13.Size = new Size(34, 16);
            D13.TabIndex = 186;
            D13.Text = "13";
            D13.TextAlign = ContentAlignment.TopCenter;
            D13.UseVisualStyleBackColor = true;
            // 
            // D06
            // 
            D06.AutoSize = true;
            D06.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D06.Location = new Point(175, 5);
            D06.Name = "D06";
            D06.Size = new Size(34, 16);
            D06.TabIndex = 185;
            D06.Text = "06";
            D06.TextAlign = ContentAlignment.TopCenter;
            D06.UseVisualStyleBackColor = true;
            // 
            // D26
            // 
            D26.AutoSize = true;
            D26.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D26.Location = new Point(141, 44);
            D26.Name = "D26";
            D26.Size = new Size(34, 16);
            D26.TabIndex = 184;
            D26.Text = "26";
            D26.TextAlign = ContentAlignment.TopCenter;
            D26.UseVisualStyleBackColor = true;
            // 
            // D19
            // 
            D19.AutoSize = true;
            D19.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D19.Location = new Point(141, 31);
            D19.Name = "D19";
            D19.Size = new Size(34, 16);
            D19.TabIndex = 183;
            D19.Text = "19";
            D19.TextAlign = ContentAlignment.TopCenter;
            D19.UseVisualStyleBackColor = true;
            // 
            // D12
            // 
            D12.AutoSize = true;
            D12.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D12.Location = new Point(141, 18);
            D12.Name = "D12";
            D12.Size = new Size(34, 16);
            D12.TabIndex = 182;
            D12.Text = "12";
            D12.TextAlign = ContentAlignment.TopCenter;
            D12.UseVisualStyleBackColor = true;
            // 
            // D05
            // 
            D05.AutoSize = true;
            D05.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D05.Location = new Point(141, 5);
            D05.Name = "D05";
            D05.Size = new Size(34, 16);
            D05.TabIndex = 181;
            D05.Text = "05";
            D05.TextAlign = ContentAlignment.TopCenter;
            D05.UseVisualStyleBackColor = true;
            // 
            // D25
            // 
            D25.AutoSize = true;
            D25.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D25.Location = new Point(107, 44);
            D25.Name = "D25";
            D25.Size = new Size(34, 16);
            D25.TabIndex = 180;
            D25.Text = "25";
            D25.TextAlign = ContentAlignment.TopCenter;
            D25.UseVisualStyleBackColor = true;
            // 
            // D18
            // 
            D18.AutoSize = true;
            D18.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D18.Location = new Point(107, 31);
            D18.Name = "D18";
            D18.Size = new Size(34, 16);
            D18.TabIndex = 179;
            D18.Text = "18";
            D18.TextAlign = ContentAlignment.TopCenter;
            D18.UseVisualStyleBackColor = true;
            // 
            // D11
            // 
            D11.AutoSize = true;
            D11.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D11.Location = new Point(107, 18);
            D11.Name = "D11";
            D11.Size = new Size(34, 16);
            D11.TabIndex = 178;
            D11.Text = "11";
            D11.TextAlign = ContentAlignment.TopCenter;
            D11.UseVisualStyleBackColor = true;
            // 
            // D04
            // 
            D04.AutoSize = true;
            D04.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D04.Location = new Point(107, 5);
            D04.Name = "D04";
            D04.Size = new Size(34, 16);
            D04.TabIndex = 177;
            D04.Text = "04";
            D04.TextAlign = ContentAlignment.TopCenter;
            D04.UseVisualStyleBackColor = true;
            // 
            // D24
            // 
            D24.AutoSize = true;
            D24.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D24.Location = new Point(73, 44);
            D24.Name = "D24";
            D24.Size = new Size(34, 16);
            D24.TabIndex = 176;
            D24.Text = "24";
            D24.TextAlign = ContentAlignment.TopCenter;
            D24.UseVisualStyleBackColor = true;
            // 
            // D17
            // 
            D17.AutoSize = true;
            D17.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D17.Location = new Point(73, 31);
            D17.Name = "D17";
            D17.Size = new Size(34, 16);
            D17.TabIndex = 175;
            D17.Text = "17";
            D17.TextAlign = ContentAlignment.TopCenter;
            D17.UseVisualStyleBackColor = true;
            // 
            // D10
            // 
            D10.AutoSize = true;
            D10.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D10.Location = new Point(73, 18);
            D10.Name = "D10";
            D10.Size = new Size(34, 16);
            D10.TabIndex = 174;
            D10.Text = "10";
            D10.TextAlign = ContentAlignment.TopCenter;
            D10.UseVisualStyleBackColor = true;
            // 
            // D03
            // 
            D03.AutoSize = true;
            D03.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D03.Location = new Point(73, 5);
            D03.Name = "D03";
            D03.Size = new Size(34, 16);
            D03.TabIndex = 173;
            D03.Text = "03";
            D03.TextAlign = ContentAlignment.TopCenter;
            D03.UseVisualStyleBackColor = true;
            // 
            // D23
            // 
            D23.AutoSize = true;
            D23.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D23.Location = new Point(39, 44);
            D23.Name = "D23";
            D23.Size = new Size(34, 16);
            D23.TabIndex = 172;
            D23.Text = "23";
            D23.TextAlign = ContentAlignment.TopCenter;
            D23.UseVisualStyleBackColor = true;
            // 
            // D16
            // 
            D16.AutoSize = true;
            D16.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D16.Location = new Point(39, 31);
            D16.Name = "D16";
            D16.Size = new Size(34, 16);
            D16.TabIndex = 171;
            D16.Text = "16";
            D16.TextAlign = ContentAlignment.TopCenter;
            D16.UseVisualStyleBackColor = true;
            // 
            // D09
            // 
            D09.AutoSize = true;
            D09.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D09.Location = new Point(39, 18);
            D09.Name = "D09";
            D09.Size = new Size(34, 16);
            D09.TabIndex = 170;
            D09.Text = "09";
            D09.TextAlign = ContentAlignment.TopCenter;
            D09.UseVisualStyleBackColor = true;
            // 
            // D02
            // 
            D02.AutoSize = true;
            D02.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D02.Location = new Point(39, 5);
            D02.Name = "D02";
            D02.Size = new Size(34, 16);
            D02.TabIndex = 169;
            D02.Text = "02";
            D02.TextAlign = ContentAlignment.TopCenter;
            D02.UseVisualStyleBackColor = true;
            // 
            // D22
            // 
            D22.AutoSize = true;
            D22.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D22.Location = new Point(5, 44);
            D22.Name = "D22";
            D22.Size = new Size(34, 16);
            D22.TabIndex = 168;
            D22.Text = "22";
            D22.TextAlign = ContentAlignment.TopCenter;
            D22.UseVisualStyleBackColor = true;
            // 
            // D15
            // 
            D15.AutoSize = true;
            D15.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D15.Location = new Point(5, 31);
            D15.Name = "D15";
            D15.Size = new Size(34, 16);
            D15.TabIndex = 167;
            D15.Text = "15";
            D15.TextAlign = ContentAlignment.TopCenter;
            D15.UseVisualStyleBackColor = true;
            // 
            // D08
            // 
            D08.AutoSize = true;
            D08.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D08.Location = new Point(5, 18);
            D08.Name = "D08";
            D08.Size = new Size(34, 16);
            D08.TabIndex = 166;
            D08.Text = "08";
            D08.TextAlign = ContentAlignment.TopCenter;
            D08.UseVisualStyleBackColor = true;
            // 
            // label30
            // 
            label30.AutoSize = true;
            label30.Location = new Point(196, 60);
            label30.Name = "label30";
            label30.Size = new Size(45, 13);
            label30.TabIndex = 134;
            label30.Text = "of every";
            // 
            // D01
            // 
            D01.AutoSize = true;
            D01.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            D01.Location = new Point(5, 5);
            D01.Name = "D01";
            D01.Size = new Size(34, 16);
            D01.TabIndex = 165;
            D01.Text = "01";
            D01.TextAlign = ContentAlignment.TopCenter;
            D01.UseVisualStyleBackColor = true;
            // 
            // panelW
            // 
            panelW.Controls.Add(Sunday);
            panelW.Controls.Add(Saturday);
            panelW.Controls.Add(Friday);
            panelW.Controls.Add(Thursday);
            panelW.Controls.Add(Wednesday);
            panelW.Controls.Add(Tuesday);
            panelW.Controls.Add(Monday);
            panelW.Controls.Add(label21);
            panelW.Controls.Add(label23);
            panelW.Controls.Add(numericUpDown2);
            panelW.Location = new Point(30, 237);
            panelW.Name = "panelW";
            panelW.Size = new Size(353, 79);
            panelW.TabIndex = 188;
            panelW.Visible = false;
            // 
            // Sunday
            // 
            Sunday.Location = new Point(254, 57);
            Sunday.Name = "Sunday";
            Sunday.Size = new Size(83, 17);
            Sunday.TabIndex = 141;
            Sunday.Text = "Sunday";
            Sunday.UseVisualStyleBackColor = true;
            // 
            // Saturday
            // 
            Saturday.Location = new Point(254, 34);
            Saturday.Name = "Saturday";
            Saturday.Size = new Size(83, 17);
            Saturday.TabIndex = 140;
            Saturday.Text = "Saturday";
            Saturday.UseVisualStyleBackColor = true;
            // 
            // Friday
            // 
            Friday.Location = new Point(176, 34);
            Friday.Name = "Friday";
            Friday.Size = new Size(83, 17);
            Friday.TabIndex = 139;
            Friday.Text = "Friday";
            Friday.UseVisualStyleBackColor = true;
            // 
            // Thursday
            // 
            Thursday.Location = new Point(94, 57);
            Thursday.Name = "Thursday";
            Thursday.Size = new Size(83, 17);
            Thursday.TabIndex = 138;
            Thursday.Text = "Thursday";
            Thursday.UseVisualStyleBackColor = true;
            // 
            // Wednesday
            // 
            Wednesday.Location = new Point(94, 34);
            Wednesday.Name = "Wednesday";
            Wednesday.Size = new Size(83, 17);
            Wednesday.TabIndex = 137;
            Wednesday.Text = "Wednesday";
            Wednesday.UseVisualStyleBackColor = true;
            // 
            // Tuesday
            // 
            Tuesday.Location = new Point(14, 57);
            Tuesday.Name = "Tuesday";
            Tuesday.Size = new Size(83, 17);
            Tuesday.TabIndex = 136;
            Tuesday.Text = "Tuesday";
            Tuesday.UseVisualStyleBackColor = true;
            // 
            // Monday
            // 
            Monday.Location = new Point(14, 34);
            Monday.Name = "Monday";
            Monday.Size = new Size(83, 17);
            Monday.TabIndex = 135;
            Monday.Text = "Monday";
            Monday.UseVisualStyleBackColor = true;
            // 
            // label21
            // 
            label21.AutoSize = true;
            label21.Location = new Point(135, 13);
            label21.Name = "label21";
            label21.Size = new Size(62, 13);
            label21.TabIndex = 134;
            label21.Text = "Week(s) on";
            // 
            // label23
            // 
            label23.AutoSize = true;
            label23.Location = new Point(1, 13);
            label23.Name = "label23";
            label23.Size = new Size(73, 13);
            label23.TabIndex = 132;
            label23.Text = "Recurs every:";
            // 
            // numericUpDown2
            // 
            numericUpDown2.Location = new Point(81, 9);
            numericUpDown2.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
            numericUpDown2.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDown2.Name = "numericUpDown2";
            numericUpDown2.Size = new Size(46, 20);
            numericUpDown2.TabIndex = 133;
            numericUpDown2.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // radioButton14
            // 
            radioButton14.AutoSize = true;
            radioButton14.Enabled = false;
            radioButton14.FlatStyle = FlatStyle.System;
            radioButton14.Font = new Font("Microsoft Sans Serif", 7.25F);
            radioButton14.Location = new Point(-668, 592);
            radioButton14.Name = "radioButton14";
            radioButton14.Size = new Size(68, 18);
            radioButton14.TabIndex = 113;
            radioButton14.Text = "Append";
            radioButton14.UseVisualStyleBackColor = true;
            // 
            // panel10
            // 
            panel10.Controls.Add(loadTypemsnl1);
            panel10.Controls.Add(loadTypemsnl2);
            panel10.Controls.Add(label14);
            panel10.Controls.Add(flowLayoutPanel2);
            panel10.Controls.Add(panel11);
            panel10.Location = new Point(13, 371);
            panel10.Name = "panel10";
            panel10.Size = new Size(461, 74);
            panel10.TabIndex = 184;
            // 
            // panel11
            // 
            panel11.BorderStyle = BorderStyle.FixedSingle;
            panel11.Enabled = false;
            panel11.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            panel11.Location = new Point(4, 13);
            panel11.Name = "panel11";
            panel11.Size = new Size(473, 55);
            panel11.TabIndex = 173;
            // 
            // label42
            // 
            label42.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label42.Location = new Point(509, 402);
            label42.Name = "label42";
            label42.Size = new Size(458, 41);
            label42.TabIndex = 222;
            label42.Text = resources.GetString("label42.Text");
            label42.TextAlign = ContentAlignment.MiddleLeft;
            label42.Visible = false;
            // 
            // label41
            // 
            label41.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label41.Location = new Point(507, 292);
            label41.Name = "label41";
            label41.Size = new Size(458, 22);
            label41.TabIndex = 221;
            label41.Text = "PelvoTor Agent Deployment";
            label41.TextAlign = ContentAlignment.MiddleLeft;
            label41.Visible = false;
            // 
            // label40
            // 
            label40.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label40.Location = new Point(509, 314);
            label40.Name = "label40";
            label40.Size = new Size(458, 13);
            label40.TabIndex = 220;
            label40.Text = "Local Windows Admin Credentials (to run the Agent as a service via WTS):";
            label40.TextAlign = ContentAlignment.MiddleLeft;
            label40.Visible = false;
            // 
            // tWinPass
            // 
            tWinPass.Location = new Point(592, 359);
            tWinPass.Name = "tWinPass";
            tWinPass.PasswordChar = '*';
            tWinPass.Size = new Size(193, 20);
            tWinPass.TabIndex = 130;
            tWinPass.Visible = false;
            tWinPass.TextChanged += tWinPass_TextChanged;
            // 
            // tWinUser
            // 
            tWinUser.Location = new Point(592, 332);
            tWinUser.Name = "tWinUser";
            tWinUser.Size = new Size(193, 20);
            tWinUser.TabIndex = 129;
            tWinUser.Visible = false;
            tWinUser.TextChanged += tWinUser_TextChanged;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label5.Location = new Point(529, 361);
            label5.Name = "label5";
            label5.Size = new Size(60, 15);
            label5.TabIndex = 132;
            label5.Text = "Password:";
            label5.Visible = false;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label8.Location = new Point(529, 336);
            label8.Name = "label8";
            label8.Size = new Size(66, 15);
            label8.TabIndex = 131;
            label8.Text = "User name:";
            label8.Visible = false;
            // 
            // cMarkServer
            // 
            cMarkServer.AutoSize = true;
            cMarkServer.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cMarkServer.Location = new Point(515, 383);
            cMarkServer.Name = "cMarkServer";
            cMarkServer.Size = new Size(205, 19);
            cMarkServer.TabIndex = 196;
            cMarkServer.Text = "Mark this machine as agent server";
            cMarkServer.UseVisualStyleBackColor = true;
            cMarkServer.Visible = false;
            cMarkServer.CheckedChanged += cMarkServer_CheckedChanged;
            // 
            // Tableau
            // 
            Tableau.Image = Properties.Resources.Tableau;
            Tableau.ImageScaling = ToolStripItemImageScaling.None;
            Tableau.Name = "Tableau";
            Tableau.Size = new Size(258, 26);
            Tableau.Text = "Tableau Extract Refresh";
            Tableau.Click += Tableau_Click;
            // 
            // Script
            // 
            Script.Image = Properties.Resources.CloudScript;
            Script.ImageScaling = ToolStripItemImageScaling.None;
            Script.Name = "Script";
            Script.Size = new Size(258, 26);
            Script.Text = "Cloud Script";
            Script.Click += Script_Click;
            // 
            // CommandLine
            // 
            CommandLine.Image = Properties.Resources.Script;
            CommandLine.ImageScaling = ToolStripItemImageScaling.None;
            CommandLine.Name = "CommandLine";
            CommandLine.Size = new Size(258, 26);
            CommandLine.Text = "Command Line";
            CommandLine.Click += Command_Line_Click;
            // 
            // TableauSubset
            // 
            TableauSubset.AutoSize = true;
            TableauSubset.Font = new Font("Microsoft Sans Serif", 8.25F);
            TableauSubset.Location = new Point(1052, 12);
            TableauSubset.Name = "TableauSubset";
            TableauSubset.Size = new Size(101, 17);
            TableauSubset.TabIndex = 185;
            TableauSubset.Text = "Tableau Subset";
            TableauSubset.UseVisualStyleBackColor = true;
            TableauSubset.Visible = false;
            TableauSubset.CheckedChanged += TableauSubset_CheckedChanged;
            // 
            // bSaveonly
            // 
            bSaveonly.Location = new Point(888, 547);
            bSaveonly.Name = "bSaveonly";
            bSaveonly.Size = new Size(75, 23);
            bSaveonly.TabIndex = 171;
            bSaveonly.Text = "Save";
            bSaveonly.UseVisualStyleBackColor = true;
            bSaveonly.Click += bSaveonly_Click;
            bSaveonly.KeyDown += bSaveonly_KeyDown;
            // 
            // label37
            // 
            label37.AutoSize = true;
            label37.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            label37.Location = new Point(98, 69);
            label37.Name = "label37";
            label37.Size = new Size(33, 15);
            label37.TabIndex = 172;
            label37.Text = "Load";
            // 
            // MenuAdd
            // 
            MenuAdd.ImageScalingSize = new Size(20, 20);
            MenuAdd.Items.AddRange(new ToolStripItem[] { Script, CommandLine, ExportCSV, pythonScriptviaETLWebOnlyToolStripMenuItem, PowerBI, tableauCloudExtractRefreshToolStripMenuItem, Tableau, tSQLScriptviaETLWebOnlyToolStripMenuItem, toolStripSeparator1, labelToolStripMenuItem });
            MenuAdd.Name = "MenuTargetTable";
            MenuAdd.Size = new Size(259, 244);
            // 
            // ExportCSV
            // 
            ExportCSV.Image = Properties.Resources.target_download;
            ExportCSV.ImageScaling = ToolStripItemImageScaling.None;
            ExportCSV.Name = "ExportCSV";
            ExportCSV.Size = new Size(258, 26);
            ExportCSV.Text = "Download to CSV";
            ExportCSV.Click += ExportCSV_Click;
            // 
            // pythonScriptviaETLWebOnlyToolStripMenuItem
            // 
            pythonScriptviaETLWebOnlyToolStripMenuItem.Enabled = false;
            pythonScriptviaETLWebOnlyToolStripMenuItem.Image = Properties.Resources.python_16x16;
            pythonScriptviaETLWebOnlyToolStripMenuItem.Name = "pythonScriptviaETLWebOnlyToolStripMenuItem";
            pythonScriptviaETLWebOnlyToolStripMenuItem.Size = new Size(258, 26);
            pythonScriptviaETLWebOnlyToolStripMenuItem.Text = "Python Script (via ETL+ Web only)";
            // 
            // PowerBI
            // 
            PowerBI.Image = (Image)resources.GetObject("PowerBI.Image");
            PowerBI.ImageScaling = ToolStripItemImageScaling.None;
            PowerBI.Name = "PowerBI";
            PowerBI.Size = new Size(258, 26);
            PowerBI.Text = "Power BI ";
            PowerBI.Click += PowerBI_Click;
            // 
            // tableauCloudExtractRefreshToolStripMenuItem
            // 
            tableauCloudExtractRefreshToolStripMenuItem.Image = Properties.Resources.Tableau;
            tableauCloudExtractRefreshToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            tableauCloudExtractRefreshToolStripMenuItem.Name = "tableauCloudExtractRefreshToolStripMenuItem";
            tableauCloudExtractRefreshToolStripMenuItem.Size = new Size(258, 26);
            tableauCloudExtractRefreshToolStripMenuItem.Text = "Tableau Cloud Extract Refresh";
            tableauCloudExtractRefreshToolStripMenuItem.Visible = false;
            tableauCloudExtractRefreshToolStripMenuItem.Click += WTableau_Click;
            // 
            // tSQLScriptviaETLWebOnlyToolStripMenuItem
            // 
            tSQLScriptviaETLWebOnlyToolStripMenuItem.Enabled = false;
            tSQLScriptviaETLWebOnlyToolStripMenuItem.Image = Properties.Resources.t_sql_script_16x16;
            tSQLScriptviaETLWebOnlyToolStripMenuItem.Name = "tSQLScriptviaETLWebOnlyToolStripMenuItem";
            tSQLScriptviaETLWebOnlyToolStripMenuItem.Size = new Size(258, 26);
            tSQLScriptviaETLWebOnlyToolStripMenuItem.Text = "T-SQL Script (via ETL+ Web only)";
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(255, 6);
            // 
            // labelToolStripMenuItem
            // 
            labelToolStripMenuItem.Image = Properties.Resources.Label16x16;
            labelToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            labelToolStripMenuItem.Name = "labelToolStripMenuItem";
            labelToolStripMenuItem.Size = new Size(258, 26);
            labelToolStripMenuItem.Text = "Label";
            labelToolStripMenuItem.Click += Label_Click;
            // 
            // tProcessing
            // 
            tProcessing.Interval = 500;
            tProcessing.Tick += tProcessing_Tick;
            // 
            // pback
            // 
            pback.BackColor = Color.Transparent;
            pback.Controls.Add(BatchList);
            pback.Controls.Add(bPath);
            pback.Controls.Add(button13);
            pback.Controls.Add(button8);
            pback.Controls.Add(checkBox1);
            pback.Controls.Add(bJobProperties);
            pback.Controls.Add(bRefresh);
            pback.Controls.Add(bhelp);
            pback.Controls.Add(bSettings);
            pback.Controls.Add(lVersion);
            pback.Controls.Add(bDelete2);
            pback.Controls.Add(bAgent);
            pback.Controls.Add(bMenuRun);
            pback.Controls.Add(bMore);
            pback.Controls.Add(b_Rename);
            pback.Controls.Add(bAdd);
            pback.Controls.Add(bCreatShot);
            pback.Controls.Add(TableauSubset);
            pback.Controls.Add(label1);
            pback.Controls.Add(FullRefresh);
            pback.Controls.Add(DWrefresh);
            pback.Controls.Add(AARefesh);
            pback.Controls.Add(bSaveonly);
            pback.Controls.Add(label17);
            pback.Controls.Add(lResale);
            pback.Controls.Add(label13);
            pback.Controls.Add(lBeta);
            pback.Controls.Add(label37);
            pback.Controls.Add(Form_Close);
            pback.Controls.Add(panel1);
            pback.Controls.Add(pictureBox1);
            pback.Controls.Add(BatchEnabled);
            pback.Controls.Add(tSearch);
            pback.Controls.Add(bSearch);
            pback.Controls.Add(label2);
            pback.Controls.Add(bLog);
            pback.Controls.Add(lDWDisplay);
            pback.Controls.Add(tableLayoutPanel1);
            pback.Dock = DockStyle.Fill;
            pback.Location = new Point(0, 0);
            pback.Name = "pback";
            pback.Size = new Size(1269, 575);
            pback.TabIndex = 186;
            pback.MouseMove += pback_MouseMove;
            // 
            // bPath
            // 
            bPath.FlatStyle = FlatStyle.Flat;
            bPath.ForeColor = SystemColors.Control;
            bPath.Image = Properties.Resources.misc_workfolder;
            bPath.Location = new Point(888, 13);
            bPath.Name = "bPath";
            bPath.Size = new Size(27, 25);
            bPath.TabIndex = 211;
            bPath.UseVisualStyleBackColor = true;
            bPath.Click += bPath_Click;
            // 
            // button13
            // 
            button13.FlatStyle = FlatStyle.Flat;
            button13.ForeColor = SystemColors.Control;
            button13.Image = Properties.Resources.misc_log;
            button13.Location = new Point(867, 13);
            button13.Name = "button13";
            button13.Size = new Size(27, 25);
            button13.TabIndex = 207;
            button13.UseVisualStyleBackColor = true;
            button13.Click += button13_Click;
            // 
            // button8
            // 
            button8.BackColor = Color.Transparent;
            button8.BackgroundImageLayout = ImageLayout.Stretch;
            button8.FlatAppearance.BorderSize = 0;
            button8.FlatStyle = FlatStyle.Flat;
            button8.Image = Properties.Resources.job_expand;
            button8.Location = new Point(459, 64);
            button8.Name = "button8";
            button8.Size = new Size(23, 21);
            button8.TabIndex = 206;
            button8.UseVisualStyleBackColor = false;
            button8.Click += button8_Click_1;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Checked = true;
            checkBox1.CheckState = CheckState.Checked;
            checkBox1.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            checkBox1.Location = new Point(529, 20);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(15, 14);
            checkBox1.TabIndex = 205;
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.Visible = false;
            // 
            // bJobProperties
            // 
            bJobProperties.BackColor = Color.Transparent;
            bJobProperties.BackgroundImageLayout = ImageLayout.Stretch;
            bJobProperties.FlatAppearance.BorderSize = 0;
            bJobProperties.FlatStyle = FlatStyle.Flat;
            bJobProperties.Image = Properties.Resources.source_properties;
            bJobProperties.Location = new Point(252, 64);
            bJobProperties.Name = "bJobProperties";
            bJobProperties.Size = new Size(23, 21);
            bJobProperties.TabIndex = 200;
            bJobProperties.UseVisualStyleBackColor = false;
            bJobProperties.Click += bJobProperties_Click;
            // 
            // bRefresh
            // 
            bRefresh.BackColor = Color.Transparent;
            bRefresh.BackgroundImageLayout = ImageLayout.Stretch;
            bRefresh.FlatAppearance.BorderSize = 0;
            bRefresh.FlatStyle = FlatStyle.Flat;
            bRefresh.Image = Properties.Resources.source_refresh;
            bRefresh.Location = new Point(434, 64);
            bRefresh.Name = "bRefresh";
            bRefresh.Size = new Size(23, 21);
            bRefresh.TabIndex = 199;
            bRefresh.UseVisualStyleBackColor = false;
            bRefresh.Click += bRefresh_Click;
            // 
            // bhelp
            // 
            bhelp.FlatStyle = FlatStyle.Flat;
            bhelp.ForeColor = SystemColors.Control;
            bhelp.Image = Properties.Resources.misc_help;
            bhelp.Location = new Point(907, 13);
            bhelp.Name = "bhelp";
            bhelp.Size = new Size(27, 25);
            bhelp.TabIndex = 191;
            bhelp.UseVisualStyleBackColor = true;
            bhelp.Click += bhelp_Click;
            // 
            // bSettings
            // 
            bSettings.FlatStyle = FlatStyle.Flat;
            bSettings.ForeColor = SystemColors.Control;
            bSettings.Image = Properties.Resources.misc_settings;
            bSettings.Location = new Point(935, 13);
            bSettings.Name = "bSettings";
            bSettings.Size = new Size(27, 25);
            bSettings.TabIndex = 190;
            bSettings.UseVisualStyleBackColor = true;
            bSettings.Click += bSettings_Click;
            // 
            // lVersion
            // 
            lVersion.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lVersion.ImageAlign = ContentAlignment.MiddleRight;
            lVersion.Location = new Point(775, 43);
            lVersion.Name = "lVersion";
            lVersion.Size = new Size(192, 12);
            lVersion.TabIndex = 189;
            lVersion.Text = "Version";
            lVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // bDelete2
            // 
            bDelete2.BackColor = Color.Transparent;
            bDelete2.BackgroundImageLayout = ImageLayout.Stretch;
            bDelete2.FlatAppearance.BorderSize = 0;
            bDelete2.FlatStyle = FlatStyle.Flat;
            bDelete2.Image = Properties.Resources.source_delete;
            bDelete2.Location = new Point(316, 64);
            bDelete2.Name = "bDelete2";
            bDelete2.Size = new Size(23, 21);
            bDelete2.TabIndex = 16;
            bDelete2.UseVisualStyleBackColor = false;
            bDelete2.Visible = false;
            bDelete2.Click += bdelete;
            // 
            // bAgent
            // 
            bAgent.BackColor = Color.Transparent;
            bAgent.BackgroundImageLayout = ImageLayout.Stretch;
            bAgent.FlatAppearance.BorderSize = 0;
            bAgent.FlatStyle = FlatStyle.Flat;
            bAgent.Image = Properties.Resources.Agent_Actions1;
            bAgent.Location = new Point(360, 64);
            bAgent.Name = "bAgent";
            bAgent.Size = new Size(23, 21);
            bAgent.TabIndex = 204;
            bAgent.UseVisualStyleBackColor = false;
            bAgent.Click += bRunMonitorAgent_Click;
            // 
            // bMenuRun
            // 
            bMenuRun.BackColor = Color.Transparent;
            bMenuRun.BackgroundImageLayout = ImageLayout.Stretch;
            bMenuRun.FlatAppearance.BorderSize = 0;
            bMenuRun.FlatStyle = FlatStyle.Flat;
            bMenuRun.Image = Properties.Resources.job_run;
            bMenuRun.Location = new Point(201, 64);
            bMenuRun.Name = "bMenuRun";
            bMenuRun.Size = new Size(23, 21);
            bMenuRun.TabIndex = 15;
            bMenuRun.UseVisualStyleBackColor = false;
            bMenuRun.Click += bMenuRun_Click;
            // 
            // bMore
            // 
            bMore.BackColor = Color.Transparent;
            bMore.BackgroundImageLayout = ImageLayout.Stretch;
            bMore.FlatAppearance.BorderSize = 0;
            bMore.FlatStyle = FlatStyle.Flat;
            bMore.Image = Properties.Resources.target_otheractions;
            bMore.Location = new Point(278, 64);
            bMore.Name = "bMore";
            bMore.Size = new Size(23, 21);
            bMore.TabIndex = 198;
            bMore.UseVisualStyleBackColor = false;
            bMore.Click += bCheck_Click_1;
            // 
            // b_Rename
            // 
            b_Rename.FlatStyle = FlatStyle.Flat;
            b_Rename.Font = new Font("Microsoft Sans Serif", 7F);
            b_Rename.ForeColor = SystemColors.Control;
            b_Rename.Image = Properties.Resources.target_rename;
            b_Rename.Location = new Point(335, 64);
            b_Rename.Name = "b_Rename";
            b_Rename.Size = new Size(20, 21);
            b_Rename.TabIndex = 196;
            b_Rename.TextAlign = ContentAlignment.TopCenter;
            b_Rename.UseVisualStyleBackColor = true;
            b_Rename.Visible = false;
            b_Rename.Click += b_Rename_Click;
            // 
            // bAdd
            // 
            bAdd.BackColor = Color.Transparent;
            bAdd.BackgroundImageLayout = ImageLayout.Stretch;
            bAdd.FlatAppearance.BorderSize = 0;
            bAdd.FlatStyle = FlatStyle.Flat;
            bAdd.Image = Properties.Resources.source_add;
            bAdd.Location = new Point(226, 64);
            bAdd.Name = "bAdd";
            bAdd.Size = new Size(23, 21);
            bAdd.TabIndex = 188;
            bAdd.UseVisualStyleBackColor = false;
            bAdd.Click += bAdd1_Click;
            // 
            // bCreatShot
            // 
            bCreatShot.BackColor = Color.Transparent;
            bCreatShot.BackgroundImageLayout = ImageLayout.Stretch;
            bCreatShot.FlatAppearance.BorderSize = 0;
            bCreatShot.FlatStyle = FlatStyle.Flat;
            bCreatShot.Image = Properties.Resources.job_shortcut;
            bCreatShot.Location = new Point(383, 64);
            bCreatShot.Name = "bCreatShot";
            bCreatShot.Size = new Size(23, 21);
            bCreatShot.TabIndex = 187;
            bCreatShot.UseVisualStyleBackColor = false;
            bCreatShot.Click += bCreatShot_Click;
            // 
            // lBeta
            // 
            lBeta.AutoSize = true;
            lBeta.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            lBeta.Location = new Point(33, 69);
            lBeta.Name = "lBeta";
            lBeta.Size = new Size(42, 15);
            lBeta.TabIndex = 197;
            lBeta.Text = "Status";
            // 
            // tSearch
            // 
            tSearch.Location = new Point(724, 15);
            tSearch.Multiline = true;
            tSearch.Name = "tSearch";
            tSearch.Size = new Size(121, 20);
            tSearch.TabIndex = 190;
            tSearch.WordWrap = false;
            tSearch.TextChanged += tSearch_TextChanged;
            // 
            // bSearch
            // 
            bSearch.FlatStyle = FlatStyle.Flat;
            bSearch.ForeColor = SystemColors.Control;
            bSearch.Image = Properties.Resources.misc_search;
            bSearch.Location = new Point(847, 14);
            bSearch.Name = "bSearch";
            bSearch.Size = new Size(25, 23);
            bSearch.TabIndex = 189;
            bSearch.UseVisualStyleBackColor = true;
            bSearch.Click += bSearch_Click;
            // 
            // bLog
            // 
            bLog.FlatStyle = FlatStyle.Flat;
            bLog.ForeColor = SystemColors.Control;
            bLog.Image = Properties.Resources.LogFile;
            bLog.Location = new Point(878, 12);
            bLog.Name = "bLog";
            bLog.Size = new Size(27, 25);
            bLog.TabIndex = 192;
            bLog.UseVisualStyleBackColor = true;
            bLog.Visible = false;
            bLog.Click += bLog_Click;
            // 
            // lDWDisplay
            // 
            lDWDisplay.Location = new Point(6, 38);
            lDWDisplay.Name = "lDWDisplay";
            lDWDisplay.Size = new Size(959, 13);
            lDWDisplay.TabIndex = 208;
            lDWDisplay.Text = "Data Warehouse :  XXXXXXXXXXXXXXX";
            lDWDisplay.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 336F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 168F));
            tableLayoutPanel1.Controls.Add(lNotification, 1, 0);
            tableLayoutPanel1.Location = new Point(1, 541);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(963, 33);
            tableLayoutPanel1.TabIndex = 212;
            // 
            // lNotification
            // 
            lNotification.ForeColor = Color.DarkRed;
            lNotification.Location = new Point(339, 0);
            lNotification.Name = "lNotification";
            lNotification.Size = new Size(453, 31);
            lNotification.TabIndex = 188;
            lNotification.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // toolTipBtn
            // 
            toolTipBtn.AutomaticDelay = 0;
            toolTipBtn.AutoPopDelay = 5000;
            toolTipBtn.InitialDelay = 100;
            toolTipBtn.ReshowDelay = 500;
            toolTipBtn.UseAnimation = false;
            toolTipBtn.UseFading = false;
            // 
            // tableauAuxToolStripMenuItem
            // 
            tableauAuxToolStripMenuItem.Name = "tableauAuxToolStripMenuItem";
            tableauAuxToolStripMenuItem.Size = new Size(180, 22);
            tableauAuxToolStripMenuItem.Text = "TableauAux";
            // 
            // tAgentMonitor
            // 
            tAgentMonitor.Interval = 1000;
            tAgentMonitor.Tick += tAgentMonitor_Tick;
            // 
            // tEndJobMonitor
            // 
            tEndJobMonitor.Interval = 17000;
            tEndJobMonitor.Tick += tEndJobMonitor_Tick;
            // 
            // tAgentRefresh
            // 
            tAgentRefresh.Interval = 20000;
            tAgentRefresh.Tick += tAgentRefresh_Tick;
            // 
            // mRun
            // 
            mRun.Image = Properties.Resources.target_runjobagent;
            mRun.ImageScaling = ToolStripItemImageScaling.None;
            mRun.Name = "mRun";
            mRun.Size = new Size(180, 22);
            mRun.Text = "Run Job via Agent";
            mRun.Visible = false;
            mRun.Click += bRunAgentRemote_Click;
            // 
            // mKill
            // 
            mKill.Image = Properties.Resources.job_stop;
            mKill.ImageScaling = ToolStripItemImageScaling.None;
            mKill.Name = "mKill";
            mKill.Size = new Size(180, 22);
            mKill.Text = "End Job";
            mKill.Visible = false;
            mKill.Click += mKill_Click;
            // 
            // mEnabled
            // 
            mEnabled.Image = Properties.Resources.Agent_TurnON_gray;
            mEnabled.ImageScaling = ToolStripItemImageScaling.None;
            mEnabled.Name = "mEnabled";
            mEnabled.Size = new Size(180, 22);
            mEnabled.Text = "Enabled";
            mEnabled.Visible = false;
            mEnabled.Click += mEnabled_Click;
            // 
            // mDisable
            // 
            mDisable.Image = Properties.Resources.Agent_TurnOFF_gray;
            mDisable.ImageScaling = ToolStripItemImageScaling.None;
            mDisable.Name = "mDisable";
            mDisable.Size = new Size(180, 22);
            mDisable.Text = "Disable";
            mDisable.Visible = false;
            mDisable.Click += mDisable_Click;
            // 
            // renameJobToolStripMenuItem1
            // 
            renameJobToolStripMenuItem1.Image = Properties.Resources.target_rename;
            renameJobToolStripMenuItem1.ImageScaling = ToolStripItemImageScaling.None;
            renameJobToolStripMenuItem1.Name = "renameJobToolStripMenuItem1";
            renameJobToolStripMenuItem1.Size = new Size(180, 22);
            renameJobToolStripMenuItem1.Text = "Rename Job (F2)";
            renameJobToolStripMenuItem1.Click += b_Rename_Click;
            // 
            // deleteJobToolStripMenuItem1
            // 
            deleteJobToolStripMenuItem1.Image = Properties.Resources.source_delete;
            deleteJobToolStripMenuItem1.ImageScaling = ToolStripItemImageScaling.None;
            deleteJobToolStripMenuItem1.Name = "deleteJobToolStripMenuItem1";
            deleteJobToolStripMenuItem1.Size = new Size(180, 22);
            deleteJobToolStripMenuItem1.Text = "Delete Job";
            deleteJobToolStripMenuItem1.Click += bdelete;
            // 
            // createWinShortcutToolStripMenuItem
            // 
            createWinShortcutToolStripMenuItem.Image = Properties.Resources.job_shortcut;
            createWinShortcutToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            createWinShortcutToolStripMenuItem.Name = "createWinShortcutToolStripMenuItem";
            createWinShortcutToolStripMenuItem.Size = new Size(180, 22);
            createWinShortcutToolStripMenuItem.Text = "Create Win Shortcut";
            createWinShortcutToolStripMenuItem.Click += bCreatShot_Click;
            // 
            // agentMonitorToolStripMenuItem
            // 
            agentMonitorToolStripMenuItem.Image = Properties.Resources.Agent_Actions1;
            agentMonitorToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            agentMonitorToolStripMenuItem.Name = "agentMonitorToolStripMenuItem";
            agentMonitorToolStripMenuItem.Size = new Size(180, 22);
            agentMonitorToolStripMenuItem.Text = "Agent Monitor";
            agentMonitorToolStripMenuItem.Visible = false;
            agentMonitorToolStripMenuItem.Click += bRunMonitorAgent_Click;
            // 
            // mAControl
            // 
            mAControl.ImageScalingSize = new Size(20, 20);
            mAControl.Items.AddRange(new ToolStripItem[] { mRun, mKill, mEnabled, mDisable, renameJobToolStripMenuItem1, deleteJobToolStripMenuItem1, createWinShortcutToolStripMenuItem, agentMonitorToolStripMenuItem });
            mAControl.Name = "mAControl";
            mAControl.Size = new Size(181, 180);
            // 
            // MenuPath
            // 
            MenuPath.ImageScalingSize = new Size(20, 20);
            MenuPath.Items.AddRange(new ToolStripItem[] { PathApp, PathWork });
            MenuPath.Name = "MenuPath";
            MenuPath.Size = new Size(176, 48);
            // 
            // PathApp
            // 
            PathApp.Name = "PathApp";
            PathApp.Size = new Size(175, 22);
            PathApp.Text = "ETL+ App Folder";
            PathApp.Click += PathApp_Click;
            // 
            // PathWork
            // 
            PathWork.Name = "PathWork";
            PathWork.Size = new Size(175, 22);
            PathWork.Text = "ETL+ Working Files";
            PathWork.Click += PathWork_Click;
            // 
            // MenuRunAgent
            // 
            MenuRunAgent.ImageScalingSize = new Size(20, 20);
            MenuRunAgent.Items.AddRange(new ToolStripItem[] { MRunAgentLocal, MRunAgentRemoto, endJobToolStripMenuItem });
            MenuRunAgent.Name = "MenuPath";
            MenuRunAgent.Size = new Size(170, 70);
            MenuRunAgent.Opening += MenuRunAgent_Opening;
            // 
            // MRunAgentLocal
            // 
            MRunAgentLocal.Image = Properties.Resources.job_run;
            MRunAgentLocal.ImageScaling = ToolStripItemImageScaling.None;
            MRunAgentLocal.Name = "MRunAgentLocal";
            MRunAgentLocal.Size = new Size(169, 22);
            MRunAgentLocal.Text = "Run Job";
            MRunAgentLocal.Click += bRunAgentNow_Click;
            // 
            // MRunAgentRemoto
            // 
            MRunAgentRemoto.Image = Properties.Resources.target_runjobagent;
            MRunAgentRemoto.ImageScaling = ToolStripItemImageScaling.None;
            MRunAgentRemoto.Name = "MRunAgentRemoto";
            MRunAgentRemoto.Size = new Size(169, 22);
            MRunAgentRemoto.Text = "Run Job via Agent";
            MRunAgentRemoto.Visible = false;
            MRunAgentRemoto.Click += bRunAgentRemote_Click;
            // 
            // endJobToolStripMenuItem
            // 
            endJobToolStripMenuItem.Image = Properties.Resources.job_stop;
            endJobToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            endJobToolStripMenuItem.Name = "endJobToolStripMenuItem";
            endJobToolStripMenuItem.Size = new Size(169, 22);
            endJobToolStripMenuItem.Text = "End Job";
            endJobToolStripMenuItem.Click += mKill_Click;
            // 
            // toolTipJobStatus
            // 
            toolTipJobStatus.AutomaticDelay = 2000;
            toolTipJobStatus.AutoPopDelay = 20000;
            toolTipJobStatus.InitialDelay = 2000;
            toolTipJobStatus.ReshowDelay = 2000;
            toolTipJobStatus.ToolTipIcon = ToolTipIcon.Info;
            toolTipJobStatus.ToolTipTitle = "Job Info:";
            toolTipJobStatus.UseAnimation = false;
            toolTipJobStatus.UseFading = false;
            // 
            // dataGridViewCheckBoxColumn1
            // 
            dataGridViewCheckBoxColumn1.FalseValue = "0";
            dataGridViewCheckBoxColumn1.Frozen = true;
            dataGridViewCheckBoxColumn1.HeaderText = "Enabled";
            dataGridViewCheckBoxColumn1.MinimumWidth = 6;
            dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            dataGridViewCheckBoxColumn1.Resizable = DataGridViewTriState.False;
            dataGridViewCheckBoxColumn1.TrueValue = "1";
            dataGridViewCheckBoxColumn1.Visible = false;
            dataGridViewCheckBoxColumn1.Width = 40;
            // 
            // dataGridViewCheckBoxColumn2
            // 
            dataGridViewCheckBoxColumn2.Frozen = true;
            dataGridViewCheckBoxColumn2.HeaderText = "DS_Agent";
            dataGridViewCheckBoxColumn2.MinimumWidth = 6;
            dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";
            dataGridViewCheckBoxColumn2.Resizable = DataGridViewTriState.False;
            dataGridViewCheckBoxColumn2.Visible = false;
            dataGridViewCheckBoxColumn2.Width = 125;
            // 
            // DSJobs
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(1269, 575);
            Controls.Add(pback);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "DSJobs";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "PelvoTor ETL Plus - Job";
            FormClosing += DSMScheduler_FormClosing;
            Load += DSMScheduler_Load;
            KeyDown += DSMScheduler_KeyDown;
            MouseMove += DSMScheduler_MouseMove;
            flowLayoutPanel2.ResumeLayout(false);
            flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ((System.ComponentModel.ISupportInitialize)BatchList).EndInit();
            menuSchGrid.ResumeLayout(false);
            BatchEnabled.ResumeLayout(false);
            BatchEnabled.PerformLayout();
            pCtrl.ResumeLayout(false);
            pCtrl.PerformLayout();
            pAddItens.ResumeLayout(false);
            pAddItens.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
            menuSchTree.ResumeLayout(false);
            pSettings.ResumeLayout(false);
            pSettings.PerformLayout();
            pSchedule.ResumeLayout(false);
            pSchedule.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nRepeat_task).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown1).EndInit();
            ((System.ComponentModel.ISupportInitialize)nForduration).EndInit();
            pWts.ResumeLayout(false);
            pWts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox4).EndInit();
            panel4.ResumeLayout(false);
            panel4.PerformLayout();
            panel13.ResumeLayout(false);
            panel13.PerformLayout();
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox3).EndInit();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            panelM.ResumeLayout(false);
            panelM.PerformLayout();
            panel6.ResumeLayout(false);
            panel6.PerformLayout();
            Pallday.ResumeLayout(false);
            Pallday.PerformLayout();
            panelW.ResumeLayout(false);
            panelW.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDown2).EndInit();
            panel10.ResumeLayout(false);
            panel10.PerformLayout();
            MenuAdd.ResumeLayout(false);
            pback.ResumeLayout(false);
            pback.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            mAControl.ResumeLayout(false);
            MenuPath.ResumeLayout(false);
            MenuRunAgent.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
