/*
 * Holds the shared state of the DSJobs form: its designer controls, the untyped lists that carry
 * schedule and job-step values, a set of public flags named after control events, and the timer
 * and queue used for notifications. The constructor builds a notification timer that ticks every
 * 2500 ms. A background loop calls DisplayJobNotificationAsync every two seconds and then enqueues
 * the current DynNotificationText. The timer's tick handler drains that queue into lNotification
 * and applies the UI block rules. GetStepIcon is a static lookup that turns a step's object type,
 * and for tables and T-SQL scripts its statement record, into an icon number.
 */
using EvveRo.RENBELIX;
using ds.tools.lib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// Plain counters and flags shared by the form's partial-class handlers; the values here
        /// are their state before anything is loaded.
        /// </summary>
        int CtrlBtAddType = 0;

        bool AgentActive = false;
        bool DsplExpand = false;
        int StatementStatus = 0;

        /// <summary>
        /// Declared here rather than among the designer-built controls, so InitializeComponent does
        /// not create it and the constructor has to.
        /// </summary>
        private System.Windows.Forms.Timer tNotificationandAccessControl;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button Form_Close;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.RadioButton rLTUPD;
        private System.Windows.Forms.RadioButton rLTRWC;
        private System.Windows.Forms.RadioButton rLTRPC;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.RadioButton rLTAPP;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton AARefesh;
        private System.Windows.Forms.RadioButton DWrefresh;
        private System.Windows.Forms.RadioButton FullRefresh;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radioButton5;
        private System.Windows.Forms.RadioButton radioButton6;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Button bMore;
        private System.Windows.Forms.Button bRefresh;
        private System.Windows.Forms.Button bRefreshNow;
        private System.Windows.Forms.CheckedListBox ckLstTables;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.DataGridView BatchList;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Button bAgent;
        private System.Windows.Forms.Panel BatchEnabled;
        private System.Windows.Forms.Button bSaveonly;
        private System.Windows.Forms.Label loadTypemsnl1;
        private System.Windows.Forms.Label loadTypemsnl4;
        private System.Windows.Forms.Label loadTypemsnl3;
        private System.Windows.Forms.Label loadTypemsnl2;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.CheckBox TableauSubset;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.CheckBox Create_Shortcut;
        private System.Windows.Forms.Panel pCtrl;
        private System.Windows.Forms.Button CtrlBtAdd;
        private System.Windows.Forms.Button CtrlBtDel;
        private System.Windows.Forms.Button CtrlBtCopy;
        private System.Windows.Forms.Button CtrlBtRun;
        private EvveRo.RENBELIX.DSRepeatButton bDownArrow;
        private EvveRo.RENBELIX.DSRepeatButton bUpArrow;
        private System.Windows.Forms.Label label33;
        private EvveRo.CustomControls.TreeViewFast CtrlTVRoot;
        private EvveRo.CustomControls.TreeViewFast CtrlTVNodes;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.Label lRepeat_task;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.NumericUpDown nForduration;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label lForduration2;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.NumericUpDown nRepeat_task;
        private System.Windows.Forms.Label lForduration;
        private System.Windows.Forms.CheckBox Repeat_task;
        private System.Windows.Forms.TextBox tWinUser;
        private System.Windows.Forms.TextBox tWinPass;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox Freq_occur;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Panel pAddItens;
        private System.Windows.Forms.CheckBox chkWaitCompletion;
        private System.Windows.Forms.Label lTimeout;
        private System.Windows.Forms.TextBox tTimeout;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.Label lTitleScript;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.TextBox tProjectParent;
        private System.Windows.Forms.Label lScriptPProject;
        private System.Windows.Forms.TextBox tTableauDS;
        private System.Windows.Forms.TextBox tProject_Name;
        private System.Windows.Forms.Label lScriptName;
        private System.Windows.Forms.Label lScriptProject;
        private System.Windows.Forms.Button bSaveScript;
        private System.Windows.Forms.Button bAddCancel;
        private System.Windows.Forms.ContextMenuStrip MenuAdd;
        private System.Windows.Forms.ToolStripMenuItem Tableau;
        private System.Windows.Forms.ToolStripMenuItem Script;
        private System.Windows.Forms.ToolStripMenuItem Tableau2;
        private System.Windows.Forms.ToolStripMenuItem Script2;
        private System.Windows.Forms.Label CtrlTVToolTips;
        private System.Windows.Forms.Button lblState;
        private System.Windows.Forms.Panel pCtrlTVLine;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Timer tProcessing;
        private System.Windows.Forms.Panel pback;
        private System.Windows.Forms.ToolStripMenuItem CommandLine;
        private System.Windows.Forms.ToolStripMenuItem commandLineToolStripMenuItem2;
        private System.Windows.Forms.TextBox tProjectStart;
        private System.Windows.Forms.Label lScriptStart;
        private System.Windows.Forms.ToolTip toolTipBtn;
        private System.Windows.Forms.Label lSubTitleScript;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button CtrlBtDeployTableau;
        private System.Windows.Forms.Button bAdd;
        private System.Windows.Forms.Button bCreatShot;
        private System.Windows.Forms.Label lVersion;
        private System.Windows.Forms.Button bSettings;
        private System.Windows.Forms.Button bDelete2;
        private System.Windows.Forms.Button bMenuRun;
        private System.Windows.Forms.Label TableauURL;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.Button bLog;
        private System.Windows.Forms.Button b_Rename;
        private System.Windows.Forms.TextBox tSearch;
        private System.Windows.Forms.Button bSearch;
        private System.Windows.Forms.ContextMenuStrip menuSchGrid;
        private System.Windows.Forms.ToolStripMenuItem toolRunJob;
        private System.Windows.Forms.ToolStripMenuItem toolStripRename;
        private System.Windows.Forms.ToolStripMenuItem toolStripAddRB;
        private System.Windows.Forms.ToolStripMenuItem toolStripCreateWS;
        private System.Windows.Forms.ToolStripMenuItem toolStripDeleteRB;
        private System.Windows.Forms.Button bToDown;
        private System.Windows.Forms.Button bToTop;
        private System.Windows.Forms.ContextMenuStrip menuSchTree;
        private System.Windows.Forms.ToolStripMenuItem toolStripTableau;
        private System.Windows.Forms.ToolStripMenuItem toolStripAddScript;
        private System.Windows.Forms.ToolStripMenuItem toolStripDelete;
        private System.Windows.Forms.ToolStripMenuItem toolStripBRun;
        private System.Windows.Forms.ToolStripMenuItem toolStripConfigScript;
        private System.Windows.Forms.ToolStripMenuItem tableauAuxToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExportCSV;
        private System.Windows.Forms.Label lBeta;
        private System.Windows.Forms.ComboBox cTablename;
        private System.Windows.Forms.ToolStripMenuItem toolEnabledJob1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.Panel pSettings;
        private System.Windows.Forms.RadioButton radioButton9;
        private System.Windows.Forms.Button bJobProperties;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Button bApply;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStripMenuItem toolRunJobAgent;
        private System.Windows.Forms.ToolStripMenuItem toolProperties;
        private System.Windows.Forms.ToolStripMenuItem toolMore;
        private System.Windows.Forms.ToolStripMenuItem endJobViaAgent;
        private System.Windows.Forms.ToolStripMenuItem toolEnabledJob;
        private System.Windows.Forms.ToolStripMenuItem toolDisableJob;
        private System.Windows.Forms.ToolStripMenuItem renameJobToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteJobToolStripMenuItem;
        private System.Windows.Forms.Timer tAgentMonitor;
        private System.Windows.Forms.Timer tEndJobMonitor;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Timer tAgentRefresh;
        private System.Windows.Forms.ToolStripMenuItem toolDisabledJob1;
        private System.Windows.Forms.ToolStripMenuItem endJobViaAgent1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.Button button13;
        private System.Windows.Forms.CheckBox cEnabled;
        private System.Windows.Forms.CheckBox cMarkServer;
        private System.Windows.Forms.DateTimePicker dtpStart;
        private System.Windows.Forms.Label Refresht2;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Panel panel16;
        private System.Windows.Forms.ToolStripMenuItem runJobViaAgent;
        private System.Windows.Forms.ToolStripMenuItem createWinShortcutToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem agentMonitorToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem mRun;
        private System.Windows.Forms.ToolStripMenuItem mKill;
        private System.Windows.Forms.ToolStripMenuItem mEnabled;
        private System.Windows.Forms.ToolStripMenuItem mDisable;
        private System.Windows.Forms.ToolStripMenuItem renameJobToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem deleteJobToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem createWinShortcutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem agentMonitorToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip mAControl;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label lDWDisplay;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
        private System.Windows.Forms.Button bPath;
        private System.Windows.Forms.ContextMenuStrip MenuPath;
        private System.Windows.Forms.ToolStripMenuItem PathApp;
        private System.Windows.Forms.ToolStripMenuItem PathWork;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lNotification;
        private System.Windows.Forms.ContextMenuStrip MenuRunAgent;
        private System.Windows.Forms.ToolStripMenuItem MRunAgentLocal;
        private System.Windows.Forms.ToolStripMenuItem MRunAgentRemoto;
        private System.Windows.Forms.ComboBox cLoadType;
        private System.Windows.Forms.ToolStripMenuItem endJobToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PowerBI;
        private System.Windows.Forms.ToolStripMenuItem powerBIToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem labelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tableauCloudExtractRefreshToolStripMenuItem;
        public EvveRo.CustomControls.DSComboDevices cbAgentJob;
        private System.Windows.Forms.ComboBox AServer;
        private System.Windows.Forms.DataGridViewTextBoxColumn pk;
        private System.Windows.Forms.DataGridViewImageColumn IconControl;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewTextBoxColumn Loadx;
        private System.Windows.Forms.DataGridViewTextBoxColumn Batch_Name;
        private System.Windows.Forms.DataGridViewTextBoxColumn Start;
        private System.Windows.Forms.DataGridViewTextBoxColumn TLast;
        private System.Windows.Forms.DataGridViewTextBoxColumn TNext;
        private System.Windows.Forms.DataGridViewTextBoxColumn TDevice;
        private System.Windows.Forms.DataGridViewCheckBoxColumn DS_Agent;
        private System.Windows.Forms.DataGridViewImageColumn Type;
        private System.Windows.Forms.DataGridViewImageColumn Run;
        private System.Windows.Forms.DataGridViewImageColumn Add;
        private System.Windows.Forms.DataGridViewImageColumn Delete;
        private System.Windows.Forms.DataGridViewImageColumn Settings;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.ToolTip toolTipJobStatus;
        private System.Windows.Forms.CheckBox cSchedule;
        private System.Windows.Forms.Panel pSchedule;
        private System.Windows.Forms.Label lSteps;
        private System.Windows.Forms.Panel pWts;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Button bDuplicata;
        private System.Windows.Forms.Button bCreateShortcut;
        private System.Windows.Forms.Label labelType;
        private System.Windows.Forms.Panel panel13;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label lWTSRepeat;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label lWTSStart;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.RadioButton ROnly_time;
        private System.Windows.Forms.RadioButton RRecurring;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Panel panelD;
        private System.Windows.Forms.Panel panelM;
        private System.Windows.Forms.ComboBox CWeek;
        private System.Windows.Forms.ComboBox Cdays;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.RadioButton RMonthThe;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.CheckBox cJanuary;
        private System.Windows.Forms.CheckBox cDecember;
        private System.Windows.Forms.CheckBox cFebruary;
        private System.Windows.Forms.CheckBox cNovember;
        private System.Windows.Forms.CheckBox cMarch;
        private System.Windows.Forms.CheckBox cOctober;
        private System.Windows.Forms.CheckBox cApril;
        private System.Windows.Forms.CheckBox cSeptember;
        private System.Windows.Forms.CheckBox cMay;
        private System.Windows.Forms.CheckBox cAugust;
        private System.Windows.Forms.CheckBox cJune;
        private System.Windows.Forms.CheckBox cJuly;
        private System.Windows.Forms.RadioButton RMonthDay;
        private System.Windows.Forms.Panel Pallday;
        private System.Windows.Forms.CheckBox D31;
        private System.Windows.Forms.CheckBox D30;
        private System.Windows.Forms.CheckBox D29;
        private System.Windows.Forms.CheckBox D28;
        private System.Windows.Forms.CheckBox D21;
        private System.Windows.Forms.CheckBox D14;
        private System.Windows.Forms.CheckBox D07;
        private System.Windows.Forms.CheckBox D27;
        private System.Windows.Forms.CheckBox D20;
        private System.Windows.Forms.CheckBox D13;
        private System.Windows.Forms.CheckBox D06;
        private System.Windows.Forms.CheckBox D26;
        private System.Windows.Forms.CheckBox D19;
        private System.Windows.Forms.CheckBox D12;
        private System.Windows.Forms.CheckBox D05;
        private System.Windows.Forms.CheckBox D25;
        private System.Windows.Forms.CheckBox D18;
        private System.Windows.Forms.CheckBox D11;
        private System.Windows.Forms.CheckBox D04;
        private System.Windows.Forms.CheckBox D24;
        private System.Windows.Forms.CheckBox D17;
        private System.Windows.Forms.CheckBox D10;
        private System.Windows.Forms.CheckBox D03;
        private System.Windows.Forms.CheckBox D23;
        private System.Windows.Forms.CheckBox D16;
        private System.Windows.Forms.CheckBox D09;
        private System.Windows.Forms.CheckBox D02;
        private System.Windows.Forms.CheckBox D22;
        private System.Windows.Forms.CheckBox D15;
        private System.Windows.Forms.CheckBox D08;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.CheckBox D01;
        private System.Windows.Forms.Panel panelW;
        private System.Windows.Forms.CheckBox Sunday;
        private System.Windows.Forms.CheckBox Saturday;
        private System.Windows.Forms.CheckBox Friday;
        private System.Windows.Forms.CheckBox Thursday;
        private System.Windows.Forms.CheckBox Wednesday;
        private System.Windows.Forms.CheckBox Tuesday;
        private System.Windows.Forms.CheckBox Monday;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.NumericUpDown numericUpDown2;
        private System.Windows.Forms.RadioButton radioButton14;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.CheckBox cRunMissedJobs;
        private System.Windows.Forms.Button bShowServerTime;
        private System.Windows.Forms.ToolStripMenuItem tSQLScriptviaETLWebOnlyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pythonScriptviaETLWebOnlyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pythonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsqlToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem labelToolStripMenuItem1;

        /// <summary>
        /// Builds the designer controls first, so cbAgentJob exists before it is used below, then
        /// creates the notification timer by hand.
        /// </summary>
        public DSJobs()
        {
            InitializeComponent();
            tNotificationandAccessControl = new System.Windows.Forms.Timer();
            // 2500 ms between ticks. The tick handler stops the timer on entry and decides in its
            // finally block whether to start it again, so this gap is counted from the end of each
            // tick.
            tNotificationandAccessControl.Interval = 2500;
            // The lambda only forwards sender and arguments to the named handler. The timer is
            // created here but not started.
            tNotificationandAccessControl.Tick += (s, ev) => { tNotificationandAccessControl_Tick(s, ev); };
            cbAgentJob.FillComboBox(true);
            CurrentRow_Index = 0;
        }

        /// <summary>
        /// Each schedule attribute has its own ArrayList. Because ArrayList is untyped, every
        /// element is read back as object and needs a cast or conversion.
        /// </summary>
        private ArrayList vRefreshSchedule_RunMissedJobs = new ArrayList();
        private ArrayList vRefreshSchedule_EnableSchedule = new ArrayList();

        private ArrayList vRefreshSchedule_Enabled = new ArrayList();
        private ArrayList vRefreshSchedule_Modify = new ArrayList();
        private ArrayList vRefreshSchedule_ReturnCodeStatus = new ArrayList();
        private ArrayList vRefreshSchedule_StatusRunning = new ArrayList();
        private ArrayList vRefreshSchedule_StartAt = new ArrayList();
        private ArrayList vRefreshSchedule_NextRun = new ArrayList();
        private ArrayList vRefreshSchedule_LastRun = new ArrayList();
        private ArrayList vRefreshSchedule_DeviceName = new ArrayList();
        private ArrayList vRefreshSchedule_AgentKey = new ArrayList();
        private ArrayList lJobStep_Name_Item = new ArrayList();
        /// <summary>
        /// The string fields declared among the lists start as empty strings, not null, so string
        /// operations on them do not throw before they are first assigned.
        /// </summary>
        private string sJobStep_Name_Item = "";
        private ArrayList lJobStep_KeyItem = new ArrayList();
        private string vJobStep_KeyItem = "";
        private ArrayList BtchLSTableID = new ArrayList();
        private ArrayList BtchLSTable = new ArrayList();
        private string sRJobStep_Type = "";
        private ArrayList vRefreshSchedule_Frequency_Type = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_BgDate = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_BgTime = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Interval = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Repeat_Every = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Weekly = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Monthly = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Daily = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Monthly_DayC = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Monthly_Day = new ArrayList();
        private ArrayList vRefreshSchedule_RunnigControl = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Recur_Every = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Duration = new ArrayList();
        private ArrayList vRefreshSchedule_Frequency_Stop_Running = new ArrayList();
        private string sJobStep_Parameters = "";
        private string sJobStep_Line = "";
        private string sJobStep_TimeOut = "";
        private string sJobStep_Checkd = "";
        private ArrayList vRefreshSchedule_Alltables = new ArrayList();
        private ArrayList vRefreshSchedule_TableauSubset = new ArrayList();
        private ArrayList vRefreshSchedule_DefaultRefresh = new ArrayList();
        private ArrayList vRefreshSchedule_RefreshLoadType = new ArrayList();
        private ArrayList vRefreshSchedule_LastRefresh = new ArrayList();
        private ArrayList vRefreshSchedule_NextRefresh = new ArrayList();
        private string sRefreshScheduleTable_LoadType = "";
        private string sRefreshScheduleTable_DefaultRefresh = "";
        /// <summary>
        /// Tooltip text for jobs, keyed by an int.
        /// </summary>
        Dictionary<int, string> dicJobTooltip = new Dictionary<int, string>();

        /// <summary>
        /// Each of these arrays starts with exactly one element, an empty string. Index 0 can
        /// therefore be read before anything else is assigned, while index 1 is out of range.
        /// </summary>
        private string[] dftJobStep_Name_Item = { "" };
        private string[] dftJobStep_KeyItem = { "" };
        private string[] dftJobStep_Type = { "" };
        private string[] dftJobStep_Parameters = { "" };
        private string[] dftJobStep_TimeOut = { "" };
        private string[] dftJobStep_Line = { "" };
        private string[] dftJobStep_Checkd = { "" };
        private string[] dftJobStep_FCheckd = { "" };
        private string[] dftRefreshScheduleTable_LoadType = { "" };
        private string[] dftRefreshScheduleTable_DefaultRefresh = { "" };
        /// <summary>
        /// Both flags start true, so the first pass through any code that checks them takes the
        /// true branch.
        /// </summary>
        private bool LoadMod = true;
        private bool ReLoadAll = true;

        /// <summary>
        /// The fields set to -1 start at a value that no valid zero-based index can hold.
        /// </summary>
        private int iScriptType = -1;
        /// <summary>
        /// Starts at 10. Nothing in this file changes or reads it.
        /// </summary>
        private int RefreshCount = 10;
        private int BtchCurrentRow = -1;
        private ArrayList lreferencetems = new ArrayList();
        private ArrayList lJobStep_Type = new ArrayList();
        private ArrayList lJobStep_Parameters = new ArrayList();
        private ArrayList lJobStep_TimeOut = new ArrayList();
        private ArrayList lJobStep_Line = new ArrayList();
        private ArrayList lJobStep_Checkd = new ArrayList();
        private ArrayList lRefreshScheduleTable_LoadType = new ArrayList();

        /// <summary>
        /// Public, so code outside this class can read and change it directly. Keys and values are
        /// both strings.
        /// </summary>
        public Dictionary<string, string> dicJobsStateSS = new Dictionary<string, string>();
        private int currRowIndex = -1;

        /// <summary>
        /// Public flags, each named after one control event. Like all bool fields they start false,
        /// so they have no effect until code sets them.
        /// </summary>
        public bool _suppressBatchListSelectionChanged;
        public bool _suppressCtrlTVNodesAfterCheck;
        public bool _suppressCtrlTVNodesAfterSelect;
        public bool _suppressCtrlTVRootAfterCheck;
        public bool _suppressCtrlTVRootAfterSelect;
        public bool _suppressCLoadTypeSelectedIndexChanged;

        public bool _suppressCEnabledCheckedChanged;
        public bool _suppressCMarkServerCheckedChanged;

        public bool _suppressCScheduleCheckedChanged;
        public bool _suppressCRefreshCheckedChanged;
        public bool _suppressCRunMissedJobsCheckedChanged;
        public bool _suppressCEnableScheduleCheckedChanged;

        public bool _suppressCbAgentSelectedIndexChanged;

        public bool _suppressDtpStartValueChanged;

        /// <summary>
        /// Static, so it reads only static data: the Default.dicStatement records and the icon
        /// constants. The tag argument is used only for Table and TSQLScript steps, and every other
        /// type ignores it. Any DSObjectType not listed in the switch returns 0.
        /// </summary>
        public static int GetStepIcon(DSObjectType objType, String ctrlTVRootTables_Tag)
        {
            int iIcon = 0;
            switch (objType)
            {
                // Table steps choose an icon from their statement's load type, and the freeze flag
                // can then override that choice.
                case DSObjectType.Table:
                         
                    int iIconTemp = 0;
                            // The tag is turned into an ID by TagObjectKeytoID and parsed as an
                            // int, and the load type is parsed from its ToString form. int.Parse
                            // throws a FormatException if either one is not a plain integer.
                            switch (int.Parse(Default.dicStatement[int.Parse(TagObjectKeytoID(ctrlTVRootTables_Tag))].vStatement_LoadType.ToString()))
                            {
                                // Every load type other than 2, 3 or 4, including 0 and 1, falls
                                // to the default icon. The default label comes first, but switch
                                // order does not matter, so it still only catches values no case
                                // matches.
                                default:
                                    iIconTemp = IconRefreshCodeall;
                                    break;
                                case 2:
                                    iIconTemp = IconRefreshCodereplace;
                                    break;
                                case 3:
                                    iIconTemp = IconRefreshCodeupsert;
                                    break;
                                case 4:
                                    iIconTemp = IconRefreshCodeappend;
                                    break;
                            }
                    // The freeze check runs after the load-type choice, so a frozen table always
                    // shows the freeze icon. For example, load type 3 with Work_Ctrl_isFreeze 0
                    // returns IconRefreshCodeupsert, while load type 3 with Work_Ctrl_isFreeze 1
                    // returns IconRefreshCodeFreeze. Only the exact value 1 counts as frozen.
                    if (Default.dicStatement[int.Parse(TagObjectKeytoID(ctrlTVRootTables_Tag))].Work_Ctrl_isFreeze == 1)
                    {
                        iIconTemp = IconRefreshCodeFreeze;
                    }
                   
                        iIcon = (int) iIconTemp;
                    break;
                case DSObjectType.View:
                    iIcon = (int)IconView;
                    break;
                case DSObjectType.TSQLScript:
                    // iIconTemp is declared inside the Table section, but every section of a
                    // switch shares one scope. That makes the name visible here, and this section
                    // assigns it before reading it.
                    iIconTemp = (int)IconTSQLscript;
                    // T-SQL scripts have no load-type variants. The only choice is between the
                    // script icon and the freeze icon, again decided by Work_Ctrl_isFreeze == 1.
                    if (Default.dicStatement[int.Parse(TagObjectKeytoID(ctrlTVRootTables_Tag))].Work_Ctrl_isFreeze == 1)
                    {
                        iIconTemp = IconTSQLFreeze;
                    }
                    iIcon = (int)iIconTemp;
                    break;
                case DSObjectType.Tableau:
                    // Tableau, Label, PowerBI, Script, CommandLine and Export2CSV return literal
                    // numbers rather than named icon constants like the other cases.
                    iIcon = 2;
                    break;
                case DSObjectType.Label:
                    iIcon = 8;
                    break;
                case DSObjectType.PowerBI:
                    iIcon = 6;
                    break;
                case DSObjectType.Script:
                    iIcon = 3;
                    break;
                case DSObjectType.CommandLine:
                    iIcon = 4;
                    break;
                case DSObjectType.Export2CSV:
                    iIcon = 5;
                    break;
                case DSObjectType.Python:
                    iIcon = IconPython;
                    break;
            }
            return iIcon;
        }

        /// <summary>
        /// Connects the two sides of the notification flow: BackgroundService enqueues text and the
        /// timer tick dequeues it. A ConcurrentQueue allows the two to run on different threads
        /// without a lock.
        /// </summary>
        private readonly ConcurrentQueue<string> _messageQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Source of cancellation for the background loop. BackgroundService takes only a token,
        /// and the loop stops once that token is cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// An async void loop, so callers cannot await it or see its exceptions. Each pass waits
        /// two seconds, refreshes the notification, then queues the resulting text.
        /// </summary>
        private async void BackgroundService(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // On cancellation, Task.Delay throws. The empty catch below absorbs that, and
                    // the while condition then sees the cancelled token and ends the loop, so no
                    // further pass runs.
                    await Task.Delay(2000, token);
                    // DisplayJobNotificationAsync returns only after DisplayJobNotificationAction
                    // has finished, because Control.Invoke is synchronous. The text queued on the
                    // next line therefore reflects that completed run.
                    DisplayJobNotificationAsync();

                    // Each pass queues the text even if it has not changed. The consumer drops
                    // repeats by comparing them with the label text.
                    _messageQueue.Enqueue(DynNotificationText);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, as Windows Forms timer ticks do. The handler stops the timer,
        /// applies the block rules, moves queued text into lNotification, and then restarts or
        /// stops the timer in its finally block.
        /// </summary>
        private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first means no new interval starts while this handler runs. Only the
                // finally block can start the timer again.
                tNotificationandAccessControl.Stop();

                // With license value 8, ControlUIBlockUse runs here, and the finally block then
                // always stops the timer. So under that license it runs once for each time the
                // timer is started.
                if (Default.vEntity_License == 8) { ControlUIBlockUse(); }

                // Returning here still runs the finally block. The timer keeps polling while the
                // active ID differs from the Job value, but it skips the save-button check and the
                // queue.
                if (DSTimers.GALVAZAActivate_ID != UIBlockUse.Job.ToString()) return;

                // WatchDog_MkBlock is searched for each name wrapped in pipe characters, so a
                // match needs the exact name between delimiters, not just a substring. A match for
                // either Main or Job disables bSaveonly, and nothing in this handler ever enables
                // it again.
                if (DSInstanceControl.WatchDog_MkBlock.Contains("|" + UIBlockUse.Main + "|") || DSInstanceControl.WatchDog_MkBlock.Contains("|" + UIBlockUse.Job + "|"))
                {
                    bSaveonly.Enabled = false;
                }

                // Under license 8, a notification that mentions "close" (matched
                // case-insensitively through ToLower) stays on screen and the queue is left
                // undrained.
                if (!string.IsNullOrEmpty(lNotification.Text) && lNotification.Text.ToLower().Contains("close") && Default.vEntity_License == 8) return;

                // Empties the whole queue on each tick, so only the last message queued since the
                // previous tick stays visible. For example, with the queue holding "A" then "B"
                // and the label showing "A", "A" is skipped and the label ends up showing "B".
                while (_messageQueue.TryDequeue(out string msg))
                {
                    if (lNotification.Text != msg)
                    {
                        // The tick already runs on the UI thread, and Control.Invoke called from
                        // the control's own thread runs the delegate immediately.
                        this.Invoke((Action)(() =>
                        {
                            lNotification.Text = msg;
                        }));
                    }
                }
            }
            catch { }
            finally
            {
                // The timer restarts only when the license is not 8 and the label does not contain
                // "close". Once stopped here, nothing in this file starts it again. Because the
                // check runs in finally, it also runs after the early return and after any
                // exception swallowed by the empty catch.
                if (Default.vEntity_License != 8 && !lNotification.Text.ToLower().Contains("close"))
                {
                    tNotificationandAccessControl.Start();
                }
                else
                {
                    tNotificationandAccessControl.Stop();
                }
            }
        }

        /// <summary>
        /// Despite its name, this method runs synchronously and returns nothing to await. It makes
        /// sure DisplayJobNotificationAction always runs on the UI thread.
        /// </summary>
        private void DisplayJobNotificationAsync()
        {
            // True when called from a thread other than the form's, for example a continuation of
            // BackgroundService that did not resume on the UI context. Invoke blocks the caller
            // until the action has finished.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => {
                    DisplayJobNotificationAction();
                }));
                // Without this return, the action would run a second time, on the wrong thread.
                return;
            }

            // Reached only when the caller is already on the UI thread, so the action runs
            // directly.
            DisplayJobNotificationAction();
        }
    }
}
