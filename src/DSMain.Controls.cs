/*
 * Declares the main window's controls and builds them in InitializeComponent at fixed pixel
 * positions, nearly all inside the pback panel that fills the form. Events are wired to the form's
 * handler methods, and many controls share one handler, such as the toolbar buttons and the
 * context-menu items that do the same job. The two tree views hold the source and target objects,
 * each with its own context menu, and the target tree takes its node icons from
 * TreeViewFastImageList by index. Dispose releases what was registered with the components
 * container.
 */
using CsvHelper;
using EvveRo.CustomControls;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Data.SqlClient;
using MySql.Data.MySqlClient;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using IOPath = System.IO.Path;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Windows.Forms;
using Path = System.IO.Path;
using Timer = System.Windows.Forms.Timer;
using Task = System.Threading.Tasks.Task;
using System.Management;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        #region Controls

        // Labels
        private Label lCentral;
        private Label lSourceObjects;
        private Label label1;
        private Label lSchemaname;
        private Label lDWDisplay;
        private Label lTargetObjects;
        private Label lResale;
        private Label lVersion;
        private Label lLTDesc;
        /// <summary>
        /// Hidden label sitting to the right of ReportLines inside Ptblprev.
        /// </summary>
        private Label lRowsRetrieved;
        private Label ltblprev;
        private Label label21;
        private Label label20;
        private Label label19;
        private Label label18;
        private Label label15;
        /// <summary>
        /// Tips appear after 500 ms, stay up for 5000 ms, and reappear after 100 ms when moving
        /// between controls.
        /// </summary>
        private ToolTip toolTipBtn;
        // Buttons
        private Button Form_Close;
        /// <summary>
        /// Its DialogResult is Cancel and it is the form's CancelButton, so Esc runs
        /// Form_Close_Click.
        /// </summary>
        private Button bSaveall;
        /// <summary>
        /// Starts disabled; it shares panel8 with bParse, inside the load-type strip.
        /// </summary>
        private Button btnConfirm;
        /// <summary>
        /// Hidden, labelled "Close", but wired to bBack_Click rather than Form_Close_Click.
        /// </summary>
        private Button bBack;
        private Button bPath;
        private Button bhelp;
        private Button bSearch;
        /// <summary>
        /// bLog_Click is also raised by bRefresh and by both log-type radio buttons.
        /// </summary>
        private Button bLog;
        private Button bSettings;
        private Button bInfo;
        /// <summary>
        /// Hidden and wired to bConnect_Click.
        /// </summary>
        private Button BRefreshNw;
        /// <summary>
        /// Handles Move as well as Click.
        /// </summary>
        private Button bOpenDSJob;
        private Button bParse;
        /// <summary>
        /// Uses bDelete_Click, while the Delete menu item with the same Tag uses Delete_Click.
        /// </summary>
        private Button b_Delete;
        private Button bRefresh;
        private Button b_Add;
        private Button b_Duplicate;
        private Button b_Rename;
        private Button b_Design;
        private Button b_Preview;
        private Button b_Upload;
        private Button bMoreIcons;
        private Button bCloneSource;
        private Button bDsChange;
        /// <summary>
        /// MenuDsBtnAdd is its ContextMenuStrip, so a right-click lists the source types while a
        /// left click runs bDsAdd_Click.
        /// </summary>
        private Button bDsAdd;
        /// <summary>
        /// Runs the same handler as the "Delete Source" menu item.
        /// </summary>
        private Button bDsDelete;
        private Button bDsRefresh;
        private Button bDsProperties;
        private Button bDsAddTable;
        /// <summary>
        /// button13 through button4 have no Click handlers and sit inside PLoadType below its 40 px
        /// height.
        /// </summary>
        private Button button13;
        private Button button11;
        private Button button12;
        private Button button9;
        private Button button10;
        private Button button3;
        private Button button4;
        private Button bExport;
        private Button bCancel;
        /// <summary>
        /// Left at the default size at 0,0 in pback with no handler.
        /// </summary>
        private Button bAbout;
        /// <summary>
        /// Runs Design_Click, like the Design menu item and b_Design.
        /// </summary>
        private Button tEditPK;
        // Textboxes / RichTextBox
        private RichTextBox TQuery;
        /// <summary>
        /// Hidden; shares TQuery_KeyUp with the query box.
        /// </summary>
        private TextBox tQname;
        /// <summary>
        /// Hidden, borderless editor at the footer with KeyDown, Leave and Validated handlers.
        /// </summary>
        private TextBox teditname;
        private TextBox textBox3;
        private TextBox textBox1;
        // ComboBoxes & controls
        private ComboBox cOptionValue;
        private ComboBox cUpdatedate;
        /// <summary>
        /// ControlLoadTypeLS, comboBox5 and comboBox4 have no event handlers.
        /// </summary>
        private ComboBox ControlLoadTypeLS;
        private ComboBox comboBox5;
        private ComboBox comboBox4;
        /// <summary>
        /// DropDownList, so only the four listed levels can be chosen, with index 0 being off.
        /// </summary>
        private ComboBox Debugmode;
        private ListBox listBox2;
        /// <summary>
        /// Bounded 100 to 10000 in steps of 500 from a default of 1000; one step down gives 500,
        /// and a second clamps at 100.
        /// </summary>
        private NumericUpDown ReportLines;
        /// <summary>
        /// ImageIndex values are positions in TreeViewFastImageList, so reordering its keys changes
        /// which icon each index shows.
        /// </summary>
        private TreeViewFast tvwDWTables;
        /// <summary>
        /// Shares tvwDWTables' NodeMouseClick handler.
        /// </summary>
        private TreeViewFast tvwSourceTables;
        // Panels / Tables
        private TableLayoutPanel FootPanel;
        /// <summary>
        /// One pixel high at y 732, so it draws a separator line above the footer.
        /// </summary>
        private Panel panel1;
        /// <summary>
        /// At 463x90 it clips pLTControls, which is 669x134.
        /// </summary>
        private Panel pLoadtypeM;
        /// <summary>
        /// Starts disabled and offset by -15,-6 inside pLoadtypeM, so its left and top edges are
        /// cut off.
        /// </summary>
        private Panel pLTControls;
        private Panel panel7;
        private Panel panel8;
        /// <summary>
        /// Kept 40 px high and hidden, so children placed lower than that are clipped.
        /// </summary>
        private Panel PLoadType;
        /// <summary>
        /// Mouse movement and leaving are handled on the panel itself, not on its buttons.
        /// </summary>
        private Panel pBtsTable;
        /// <summary>
        /// Only 234 px wide, so bCloneSource at x 227 with width 20 shows just its first 7 px once
        /// made visible.
        /// </summary>
        private Panel pBtsDSource;
        /// <summary>
        /// Hidden at start; its height of 62 cuts off fLogType, which runs from y 36 to 66.
        /// </summary>
        private Panel Ptblprev;
        /// <summary>
        /// pLoadtypeM is added last, so it sits behind the load-mode buttons and panels drawn over
        /// it.
        /// </summary>
        private Panel pLtype;
        /// <summary>
        /// Hidden; placed at y 97 with height 30 in the 117 px pLtype, so its lower 10 px are
        /// clipped.
        /// </summary>
        private Panel pExpBtn;
        private Panel pback;
        /// <summary>
        /// Hidden; holds the Table/View statement-type pair, with Table checked.
        /// </summary>
        private Panel panel10;
        private FlowLayoutPanel fLogType;
        // Controls
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        private PictureBox pictureBox4;
        /// <summary>
        /// Checked and hidden; CheckedChanged still runs when code changes it.
        /// </summary>
        private CheckBox checkBox1;
        /// <summary>
        /// Checked and hidden, with no handler.
        /// </summary>
        private CheckBox checkBox2;
        private RadioButton rLTAPP;
        private RadioButton rLTRPC;
        private RadioButton rLTRWC;
        /// <summary>
        /// The four load-mode buttons share the pLtype parent, which makes them one exclusive
        /// group; rLTRPC ("All") starts checked.
        /// </summary>
        private RadioButton rLTUPD;
        private RadioButton rLogSummary;
        /// <summary>
        /// rLogStats and rLogSummary both raise bLog_Click on CheckedChanged, so switching between
        /// them calls it twice: once for the button losing the check and once for the one gaining
        /// it.
        /// </summary>
        private RadioButton rLogStats;
        private RadioButton QlStatementType_Table;
        private RadioButton QlStatementType_View;
        #region Context menu strings

        /// <summary>
        /// Opening runs before display, and ItemClicked fires for every top-level item on top of
        /// that item's own Click.
        /// </summary>
        private ContextMenuStrip MenuDataSource;
        /// <summary>
        /// Its Name is "cmsDataSource", the same Name as MenuDataSource.
        /// </summary>
        private ContextMenuStrip MenuDsBtnAdd;
        /// <summary>
        /// Not attached to any control here.
        /// </summary>
        private ContextMenuStrip MenuPath;
        /// <summary>
        /// Attached to tvwDWTables; MenuTargetTable_Opening runs each time it opens.
        /// </summary>
        private ContextMenuStrip MenuTargetTable;

        #endregion Context menu strings

        #region Menu items

        private ToolStripMenuItem addTableToolStripMenuItem;
        /// <summary>
        /// Shares Add_Click with b_Add.
        /// </summary>
        private ToolStripMenuItem Add;
        private ToolStripMenuItem CreateView;
        /// <summary>
        /// Disabled from the start.
        /// </summary>
        private ToolStripMenuItem AClickUp;
        private ToolStripMenuItem AGSheet;
        private ToolStripMenuItem AMariaDB;
        private ToolStripMenuItem AMS_Access;
        private ToolStripMenuItem AMS_Excel;
        private ToolStripMenuItem AMS_SQL_Server;
        private ToolStripMenuItem AMYSQL;
        private ToolStripMenuItem AOData;
        private ToolStripMenuItem AODBC;
        private ToolStripMenuItem AOracle;
        private ToolStripMenuItem APostgres;
        private ToolStripMenuItem AText;
        private ToolStripMenuItem ASQLite;
        private ToolStripMenuItem addToolStripMenuItem;
        /// <summary>
        /// The B items reuse the A items' handlers, minus ClickUp, MariaDB and SQLite.
        /// </summary>
        private ToolStripMenuItem BGSheet;
        private ToolStripMenuItem BMYSQL;
        private ToolStripMenuItem BMS_Access;
        private ToolStripMenuItem BMSExcel;
        private ToolStripMenuItem BMSSQLServer;
        private ToolStripMenuItem BOData;
        private ToolStripMenuItem BODBC;
        private ToolStripMenuItem BOracle;
        private ToolStripMenuItem BPostgres;
        private ToolStripMenuItem Btext;
        private ToolStripMenuItem ChangeToTable;
        private ToolStripMenuItem ChangeToView;
        /// <summary>
        /// Collapse_Click is also run by collapseAll2.
        /// </summary>
        private ToolStripMenuItem Collapse;
        private ToolStripMenuItem collapseAll2;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem Delete;
        private ToolStripMenuItem Design;
        private ToolStripMenuItem Download2CSV;
        private ToolStripMenuItem downloadToCSV2;
        private ToolStripMenuItem Duplicate;
        private ToolStripMenuItem Expand;
        private ToolStripMenuItem expandAll2;
        private ToolStripMenuItem ExportStructure;
        /// <summary>
        /// Disabled and has no Click handler.
        /// </summary>
        private ToolStripMenuItem extractAPIToolStripMenuItem;
        private ToolStripMenuItem FreezeTable1;
        private ToolStripMenuItem ImportStructure;
        private ToolStripMenuItem loadAllColumns2;
        /// <summary>
        /// Has no handler; its submenu items reuse the top-level items' handlers.
        /// </summary>
        private ToolStripMenuItem MoreAction;
        private ToolStripMenuItem PathApp;
        private ToolStripMenuItem PathWork;
        private ToolStripMenuItem Preview;
        private ToolStripMenuItem PreviewDatawarehouse;
        private ToolStripMenuItem propertiesToolStripMenuItem;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripMenuItem Rename;
        /// <summary>
        /// Hidden and disabled; routes to bConfirm_Click like btnConfirm.
        /// </summary>
        private ToolStripMenuItem Save_edit;
        private ToolStripMenuItem showColumns2;
        /// <summary>
        /// Hidden, while showColumns2 under More Actions is visible and runs the same handler.
        /// </summary>
        private ToolStripMenuItem Show_Columns;
        /// <summary>
        /// Hidden, as is loadAllColumns2, which shares its handler.
        /// </summary>
        private ToolStripMenuItem ShowAllColumns;
        /// <summary>
        /// Shares synchronizeToolStripMenuItem_Click with the source menu's item.
        /// </summary>
        private ToolStripMenuItem Synchronize;
        private ToolStripMenuItem synchronizeToolStripMenuItem;
        /// <summary>
        /// Disabled at start; runs b_Upload_Click like b_Upload.
        /// </summary>
        private ToolStripMenuItem Upload_Now;

        #endregion Menu items

        #region Backgroundwork

        /// <summary>
        /// Only DoWork is wired, and it runs off the UI thread, so it must not touch controls
        /// directly.
        /// </summary>
        private BackgroundWorker bwMain;

        #endregion Backgroundwork

        // Helpers
        private HelpProvider helpProvider1;
        /// <summary>
        /// Filled from the resource stream and padded to 60 images so every key from 0 to 59
        /// exists.
        /// </summary>
        private ImageList TreeViewFastImageList;
        private IContainer components;
        private Label lField;
        private Label lLTHeader;
        private Label lLTSort;
        /// <summary>
        /// Shows the incremental rule: the column picked in cUpdatedate is compared &gt;= the value
        /// chosen through cOptionValue.
        /// </summary>
        private Label lOperator;
        private Label lValue;
        private Label PKRequired;
        /// <summary>
        /// Sits at the same spot as PKRequired; both start hidden.
        /// </summary>
        private Label tPK;
        private Label lSetDebug;
        private Label label17;
        private Label label16;
        /// <summary>
        /// Visible from startup; no events are wired.
        /// </summary>
        private NotifyIcon notifyIcon1;
        private TextBox tSearch;
        /// <summary>
        /// Placed in FootPanel's middle column: 963 minus the fixed 336 and 168 leaves 459 px.
        /// </summary>
        private Label lNotification;
        #endregion Controls

        /// <summary>
        /// Positions are absolute pixels because AutoScaleMode is None. KeyPreview lets the form's
        /// KeyDown see keys before the focused control. Esc triggers Form_Close as CancelButton,
        /// and the window opens minimized.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSMain));
            this.lCentral = new System.Windows.Forms.Label();
            this.lSourceObjects = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.TQuery = new System.Windows.Forms.RichTextBox();
            this.Form_Close = new System.Windows.Forms.Button();
            this.bSaveall = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tQname = new System.Windows.Forms.TextBox();
            this.pLoadtypeM = new System.Windows.Forms.Panel();
            this.pLTControls = new System.Windows.Forms.Panel();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.lValue = new System.Windows.Forms.Label();
            this.PKRequired = new System.Windows.Forms.Label();
            this.tPK = new System.Windows.Forms.Label();
            this.cUpdatedate = new System.Windows.Forms.ComboBox();
            this.lOperator = new System.Windows.Forms.Label();
            this.lField = new System.Windows.Forms.Label();
            this.cOptionValue = new System.Windows.Forms.ComboBox();
            this.tEditPK = new System.Windows.Forms.Button();
            this.lLTSort = new System.Windows.Forms.Label();
            this.lLTHeader = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.lTargetObjects = new System.Windows.Forms.Label();
            this.rLTUPD = new System.Windows.Forms.RadioButton();
            this.rLTRWC = new System.Windows.Forms.RadioButton();
            this.rLTRPC = new System.Windows.Forms.RadioButton();
            this.lResale = new System.Windows.Forms.Label();
            this.lLTDesc = new System.Windows.Forms.Label();
            this.b_Delete = new System.Windows.Forms.Button();
            this.btnConfirm = new System.Windows.Forms.Button();
            this.MenuTargetTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Upload_Now = new System.Windows.Forms.ToolStripMenuItem();
            this.Preview = new System.Windows.Forms.ToolStripMenuItem();
            this.Show_Columns = new System.Windows.Forms.ToolStripMenuItem();
            this.ShowAllColumns = new System.Windows.Forms.ToolStripMenuItem();
            this.Collapse = new System.Windows.Forms.ToolStripMenuItem();
            this.Expand = new System.Windows.Forms.ToolStripMenuItem();
            this.Download2CSV = new System.Windows.Forms.ToolStripMenuItem();
            this.Design = new System.Windows.Forms.ToolStripMenuItem();
            this.Rename = new System.Windows.Forms.ToolStripMenuItem();
            this.Duplicate = new System.Windows.Forms.ToolStripMenuItem();
            this.Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.Add = new System.Windows.Forms.ToolStripMenuItem();
            this.CreateView = new System.Windows.Forms.ToolStripMenuItem();
            this.Save_edit = new System.Windows.Forms.ToolStripMenuItem();
            this.FreezeTable1 = new System.Windows.Forms.ToolStripMenuItem();
            this.ExportStructure = new System.Windows.Forms.ToolStripMenuItem();
            this.ImportStructure = new System.Windows.Forms.ToolStripMenuItem();
            this.PreviewDatawarehouse = new System.Windows.Forms.ToolStripMenuItem();
            this.MoreAction = new System.Windows.Forms.ToolStripMenuItem();
            this.showColumns2 = new System.Windows.Forms.ToolStripMenuItem();
            this.loadAllColumns2 = new System.Windows.Forms.ToolStripMenuItem();
            this.collapseAll2 = new System.Windows.Forms.ToolStripMenuItem();
            this.expandAll2 = new System.Windows.Forms.ToolStripMenuItem();
            this.downloadToCSV2 = new System.Windows.Forms.ToolStripMenuItem();
            this.ChangeToView = new System.Windows.Forms.ToolStripMenuItem();
            this.ChangeToTable = new System.Windows.Forms.ToolStripMenuItem();
            this.Synchronize = new System.Windows.Forms.ToolStripMenuItem();
            this.teditname = new System.Windows.Forms.TextBox();
            this.bBack = new System.Windows.Forms.Button();
            this.ltblprev = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.PLoadType = new System.Windows.Forms.Panel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.button13 = new System.Windows.Forms.Button();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.ControlLoadTypeLS = new System.Windows.Forms.ComboBox();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.comboBox4 = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button11 = new System.Windows.Forms.Button();
            this.button12 = new System.Windows.Forms.Button();
            this.button9 = new System.Windows.Forms.Button();
            this.button10 = new System.Windows.Forms.Button();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.label15 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.Ptblprev = new System.Windows.Forms.Panel();
            this.fLogType = new System.Windows.Forms.FlowLayoutPanel();
            this.rLogStats = new System.Windows.Forms.RadioButton();
            this.rLogSummary = new System.Windows.Forms.RadioButton();
            this.ReportLines = new System.Windows.Forms.NumericUpDown();
            this.lRowsRetrieved = new System.Windows.Forms.Label();
            this.bRefresh = new System.Windows.Forms.Button();
            this.Debugmode = new System.Windows.Forms.ComboBox();
            this.lSetDebug = new System.Windows.Forms.Label();
            this.BRefreshNw = new System.Windows.Forms.Button();
            this.bOpenDSJob = new System.Windows.Forms.Button();
            this.bInfo = new System.Windows.Forms.Button();
            this.bAbout = new System.Windows.Forms.Button();
            this.rLTAPP = new System.Windows.Forms.RadioButton();
            this.b_Add = new System.Windows.Forms.Button();
            this.b_Duplicate = new System.Windows.Forms.Button();
            this.b_Rename = new System.Windows.Forms.Button();
            this.b_Preview = new System.Windows.Forms.Button();
            this.b_Upload = new System.Windows.Forms.Button();
            this.pBtsTable = new System.Windows.Forms.Panel();
            this.bMoreIcons = new System.Windows.Forms.Button();
            this.b_Design = new System.Windows.Forms.Button();
            this.panel8 = new System.Windows.Forms.Panel();
            this.bParse = new System.Windows.Forms.Button();
            this.pBtsDSource = new System.Windows.Forms.Panel();
            this.bCloneSource = new System.Windows.Forms.Button();
            this.bDsChange = new System.Windows.Forms.Button();
            this.bDsAdd = new System.Windows.Forms.Button();
            this.MenuDsBtnAdd = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.AGSheet = new System.Windows.Forms.ToolStripMenuItem();
            this.AMYSQL = new System.Windows.Forms.ToolStripMenuItem();
            this.AMS_Access = new System.Windows.Forms.ToolStripMenuItem();
            this.AMS_Excel = new System.Windows.Forms.ToolStripMenuItem();
            this.AMS_SQL_Server = new System.Windows.Forms.ToolStripMenuItem();
            this.AOData = new System.Windows.Forms.ToolStripMenuItem();
            this.AODBC = new System.Windows.Forms.ToolStripMenuItem();
            this.AOracle = new System.Windows.Forms.ToolStripMenuItem();
            this.APostgres = new System.Windows.Forms.ToolStripMenuItem();
            this.AText = new System.Windows.Forms.ToolStripMenuItem();
            this.AClickUp = new System.Windows.Forms.ToolStripMenuItem();
            this.AMariaDB = new System.Windows.Forms.ToolStripMenuItem();
            this.ASQLite = new System.Windows.Forms.ToolStripMenuItem();
            this.extractAPIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bDsDelete = new System.Windows.Forms.Button();
            this.bDsRefresh = new System.Windows.Forms.Button();
            this.bDsProperties = new System.Windows.Forms.Button();
            this.bDsAddTable = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.panel10 = new System.Windows.Forms.Panel();
            this.QlStatementType_View = new System.Windows.Forms.RadioButton();
            this.QlStatementType_Table = new System.Windows.Forms.RadioButton();
            this.lVersion = new System.Windows.Forms.Label();
            this.pLtype = new System.Windows.Forms.Panel();
            this.pExpBtn = new System.Windows.Forms.Panel();
            this.bCancel = new System.Windows.Forms.Button();
            this.bExport = new System.Windows.Forms.Button();
            this.pback = new System.Windows.Forms.Panel();
            this.FootPanel = new System.Windows.Forms.TableLayoutPanel();
            this.lNotification = new System.Windows.Forms.Label();
            this.bPath = new System.Windows.Forms.Button();
            this.bhelp = new System.Windows.Forms.Button();
            this.bSearch = new System.Windows.Forms.Button();
            this.bLog = new System.Windows.Forms.Button();
            this.tSearch = new System.Windows.Forms.TextBox();
            this.bSettings = new System.Windows.Forms.Button();
            this.lSchemaname = new System.Windows.Forms.Label();
            this.tvwDWTables = new EvveRo.CustomControls.TreeViewFast();
            this.TreeViewFastImageList = new System.Windows.Forms.ImageList(this.components);
            this.tvwSourceTables = new EvveRo.CustomControls.TreeViewFast();
            this.MenuDataSource = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BGSheet = new System.Windows.Forms.ToolStripMenuItem();
            this.BMYSQL = new System.Windows.Forms.ToolStripMenuItem();
            this.BMS_Access = new System.Windows.Forms.ToolStripMenuItem();
            this.BMSExcel = new System.Windows.Forms.ToolStripMenuItem();
            this.BMSSQLServer = new System.Windows.Forms.ToolStripMenuItem();
            this.BOData = new System.Windows.Forms.ToolStripMenuItem();
            this.BODBC = new System.Windows.Forms.ToolStripMenuItem();
            this.BOracle = new System.Windows.Forms.ToolStripMenuItem();
            this.BPostgres = new System.Windows.Forms.ToolStripMenuItem();
            this.Btext = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.synchronizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lDWDisplay = new System.Windows.Forms.Label();
            this.toolTipBtn = new System.Windows.Forms.ToolTip(this.components);
            this.MenuPath = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.PathApp = new System.Windows.Forms.ToolStripMenuItem();
            this.PathWork = new System.Windows.Forms.ToolStripMenuItem();
            this.bwMain = new System.ComponentModel.BackgroundWorker();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.pLoadtypeM.SuspendLayout();
            this.pLTControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            this.MenuTargetTable.SuspendLayout();
            this.PLoadType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.Ptblprev.SuspendLayout();
            this.fLogType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ReportLines)).BeginInit();
            this.pBtsTable.SuspendLayout();
            this.panel8.SuspendLayout();
            this.pBtsDSource.SuspendLayout();
            this.MenuDsBtnAdd.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel10.SuspendLayout();
            this.pLtype.SuspendLayout();
            this.pExpBtn.SuspendLayout();
            this.pback.SuspendLayout();
            this.FootPanel.SuspendLayout();
            this.MenuDataSource.SuspendLayout();
            this.MenuPath.SuspendLayout();
            this.SuspendLayout();
            // 
            // lCentral
            // 
            this.lCentral.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lCentral.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lCentral.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lCentral.Location = new System.Drawing.Point(4, 8);
            this.lCentral.Name = "lCentral";
            this.lCentral.Size = new System.Drawing.Size(959, 29);
            this.lCentral.TabIndex = 41;
            this.lCentral.Text = "Extract, Transform and Load (ETL)";
            this.lCentral.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lSourceObjects
            // 
            this.lSourceObjects.AutoSize = true;
            this.lSourceObjects.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lSourceObjects.Location = new System.Drawing.Point(8, 69);
            this.lSourceObjects.Name = "lSourceObjects";
            this.lSourceObjects.Size = new System.Drawing.Size(88, 13);
            this.lSourceObjects.TabIndex = 48;
            this.lSourceObjects.Text = "Source Object";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.Location = new System.Drawing.Point(501, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 47;
            this.label1.Text = "Extract SQL";
            // 
            // TQuery
            // 
            this.TQuery.AcceptsTab = true;
            this.TQuery.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TQuery.DetectUrls = false;
            this.TQuery.Enabled = false;
            this.TQuery.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.TQuery.ForeColor = System.Drawing.SystemColors.WindowText;
            this.TQuery.Location = new System.Drawing.Point(504, 86);
            this.TQuery.Name = "TQuery";
            this.TQuery.Size = new System.Drawing.Size(462, 263);
            this.TQuery.TabIndex = 0;
            this.TQuery.Text = "";
            this.TQuery.WordWrap = false;
            this.TQuery.TextChanged += new System.EventHandler(this.TQuery_TextChanged);
            this.TQuery.Enter += new System.EventHandler(this.TQuery_Enter);
            this.TQuery.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TQuery_KeyDown);
            this.TQuery.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TQuery_KeyUp);
            // 
            // Form_Close
            // 
            this.Form_Close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Form_Close.Location = new System.Drawing.Point(795, 741);
            this.Form_Close.Name = "Form_Close";
            this.Form_Close.Size = new System.Drawing.Size(75, 23);
            this.Form_Close.TabIndex = 8;
            this.Form_Close.Text = "Close";
            this.Form_Close.UseVisualStyleBackColor = true;
            this.Form_Close.Click += new System.EventHandler(this.Form_Close_Click);
            // 
            // bSaveall
            // 
            this.bSaveall.Location = new System.Drawing.Point(880, 741);
            this.bSaveall.Name = "bSaveall";
            this.bSaveall.Size = new System.Drawing.Size(75, 23);
            this.bSaveall.TabIndex = 9;
            this.bSaveall.Text = "Save";
            this.bSaveall.UseVisualStyleBackColor = true;
            this.bSaveall.Click += new System.EventHandler(this.bSaveall_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(5, 732);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(961, 1);
            this.panel1.TabIndex = 44;
            // 
            // tQname
            // 
            this.tQname.Location = new System.Drawing.Point(646, 65);
            this.tQname.Name = "tQname";
            this.tQname.Size = new System.Drawing.Size(319, 20);
            this.tQname.TabIndex = 0;
            this.tQname.Text = "tQname";
            this.tQname.Visible = false;
            this.tQname.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TQuery_KeyUp);
            // 
            // pLoadtypeM
            // 
            this.pLoadtypeM.BackColor = System.Drawing.SystemColors.Control;
            this.pLoadtypeM.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pLoadtypeM.Controls.Add(this.pLTControls);
            this.pLoadtypeM.Location = new System.Drawing.Point(1, 1);
            this.pLoadtypeM.Name = "pLoadtypeM";
            this.pLoadtypeM.Size = new System.Drawing.Size(463, 90);
            this.pLoadtypeM.TabIndex = 61;
            // 
            // pLTControls
            // 
            this.pLTControls.Controls.Add(this.pictureBox4);
            this.pLTControls.Controls.Add(this.lValue);
            this.pLTControls.Controls.Add(this.PKRequired);
            this.pLTControls.Controls.Add(this.tPK);
            this.pLTControls.Controls.Add(this.cUpdatedate);
            this.pLTControls.Controls.Add(this.lOperator);
            this.pLTControls.Controls.Add(this.lField);
            this.pLTControls.Controls.Add(this.cOptionValue);
            this.pLTControls.Controls.Add(this.tEditPK);
            this.pLTControls.Controls.Add(this.lLTSort);
            this.pLTControls.Controls.Add(this.lLTHeader);
            this.pLTControls.Enabled = false;
            this.pLTControls.Location = new System.Drawing.Point(-15, -6);
            this.pLTControls.Name = "pLTControls";
            this.pLTControls.Size = new System.Drawing.Size(669, 134);
            this.pLTControls.TabIndex = 70;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Location = new System.Drawing.Point(0, 0);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(100, 26);
            this.pictureBox4.TabIndex = 131;
            this.pictureBox4.TabStop = false;
            // 
            // lValue
            // 
            this.lValue.AutoSize = true;
            this.lValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lValue.Location = new System.Drawing.Point(247, 50);
            this.lValue.Name = "lValue";
            this.lValue.Size = new System.Drawing.Size(163, 13);
            this.lValue.TabIndex = 130;
            this.lValue.Text = "Column with Last Modified Value:";
            // 
            // PKRequired
            // 
            this.PKRequired.AutoSize = true;
            this.PKRequired.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.PKRequired.ForeColor = System.Drawing.Color.DarkRed;
            this.PKRequired.Location = new System.Drawing.Point(105, 78);
            this.PKRequired.Name = "PKRequired";
            this.PKRequired.Size = new System.Drawing.Size(310, 13);
            this.PKRequired.TabIndex = 129;
            this.PKRequired.Text = "Key+ required! Click Design and create a unique key.";
            this.PKRequired.Visible = false;
            // 
            // tPK
            // 
            this.tPK.AutoSize = true;
            this.tPK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tPK.Location = new System.Drawing.Point(105, 78);
            this.tPK.Name = "tPK";
            this.tPK.Size = new System.Drawing.Size(104, 13);
            this.tPK.TabIndex = 128;
            this.tPK.Text = "Column1,Column2....";
            this.tPK.Visible = false;
            // 
            // cUpdatedate
            // 
            this.cUpdatedate.FormattingEnabled = true;
            this.cUpdatedate.Location = new System.Drawing.Point(21, 67);
            this.cUpdatedate.Name = "cUpdatedate";
            this.cUpdatedate.Size = new System.Drawing.Size(207, 21);
            this.cUpdatedate.TabIndex = 127;
            this.cUpdatedate.SelectedIndexChanged += new System.EventHandler(this.cUpdatedate_SelectedIndexChanged);
            // 
            // lOperator
            // 
            this.lOperator.AutoSize = true;
            this.lOperator.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lOperator.Location = new System.Drawing.Point(228, 71);
            this.lOperator.Name = "lOperator";
            this.lOperator.Size = new System.Drawing.Size(19, 13);
            this.lOperator.TabIndex = 126;
            this.lOperator.Text = ">=";
            // 
            // lField
            // 
            this.lField.AutoSize = true;
            this.lField.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lField.Location = new System.Drawing.Point(18, 50);
            this.lField.Name = "lField";
            this.lField.Size = new System.Drawing.Size(163, 13);
            this.lField.TabIndex = 124;
            this.lField.Text = "Column with Last Modified Value:";
            // 
            // cOptionValue
            // 
            this.cOptionValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.cOptionValue.FormattingEnabled = true;
            this.cOptionValue.Items.AddRange(new object[] {
            "Max value from the data warehouse ",
            "SQL Expression."});
            this.cOptionValue.Location = new System.Drawing.Point(250, 67);
            this.cOptionValue.Name = "cOptionValue";
            this.cOptionValue.Size = new System.Drawing.Size(207, 21);
            this.cOptionValue.TabIndex = 123;
            this.cOptionValue.SelectedIndexChanged += new System.EventHandler(this.cOptionValue_SelectedIndexChanged);
            this.cOptionValue.ValueMemberChanged += new System.EventHandler(this.cOptionValue_ValueMemberChanged);
            this.cOptionValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cOptionValue_KeyPress);
            this.cOptionValue.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cOptionValue_KeyUp);
            this.cOptionValue.Leave += new System.EventHandler(this.cOptionValue_Leave);
            this.cOptionValue.Validated += new System.EventHandler(this.cOptionValue_Validated);
            // 
            // tEditPK
            // 
            this.tEditPK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.tEditPK.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.tEditPK.ForeColor = System.Drawing.SystemColors.Control;
            this.tEditPK.Image = global::EvveRo.Properties.Resources.target_edit;
            this.tEditPK.Location = new System.Drawing.Point(18, 73);
            this.tEditPK.Name = "tEditPK";
            this.tEditPK.Size = new System.Drawing.Size(22, 22);
            this.tEditPK.TabIndex = 122;
            this.tEditPK.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.tEditPK.UseVisualStyleBackColor = true;
            this.tEditPK.Click += new System.EventHandler(this.Design_Click);
            // 
            // lLTSort
            // 
            this.lLTSort.AutoSize = true;
            this.lLTSort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lLTSort.Location = new System.Drawing.Point(42, 78);
            this.lLTSort.Name = "lLTSort";
            this.lLTSort.Size = new System.Drawing.Size(65, 13);
            this.lLTSort.TabIndex = 73;
            this.lLTSort.Text = "Unique Key:";
            // 
            // lLTHeader
            // 
            this.lLTHeader.AutoSize = true;
            this.lLTHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lLTHeader.Location = new System.Drawing.Point(18, 29);
            this.lLTHeader.Name = "lLTHeader";
            this.lLTHeader.Size = new System.Drawing.Size(38, 13);
            this.lLTHeader.TabIndex = 71;
            this.lLTHeader.Text = "Field : ";
            // 
            // panel7
            // 
            this.panel7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel7.Location = new System.Drawing.Point(374, 1);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(92, 23);
            this.panel7.TabIndex = 71;
            // 
            // lTargetObjects
            // 
            this.lTargetObjects.AutoSize = true;
            this.lTargetObjects.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lTargetObjects.Location = new System.Drawing.Point(249, 69);
            this.lTargetObjects.Name = "lTargetObjects";
            this.lTargetObjects.Size = new System.Drawing.Size(85, 13);
            this.lTargetObjects.TabIndex = 62;
            this.lTargetObjects.Text = "Target Object";
            // 
            // rLTUPD
            // 
            this.rLTUPD.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.rLTUPD.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rLTUPD.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.rLTUPD.Image = global::EvveRo.Properties.Resources.TableUpsert;
            this.rLTUPD.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rLTUPD.Location = new System.Drawing.Point(185, 2);
            this.rLTUPD.Name = "rLTUPD";
            this.rLTUPD.Size = new System.Drawing.Size(71, 20);
            this.rLTUPD.TabIndex = 7;
            this.rLTUPD.Text = "Upsert";
            this.rLTUPD.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rLTUPD.UseVisualStyleBackColor = false;
            this.rLTUPD.CheckedChanged += new System.EventHandler(this.rLTUPD_CheckedChanged);
            // 
            // rLTRWC
            // 
            this.rLTRWC.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.rLTRWC.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rLTRWC.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.rLTRWC.Image = global::EvveRo.Properties.Resources.TableReplace;
            this.rLTRWC.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rLTRWC.Location = new System.Drawing.Point(104, 2);
            this.rLTRWC.Name = "rLTRWC";
            this.rLTRWC.Size = new System.Drawing.Size(82, 20);
            this.rLTRWC.TabIndex = 6;
            this.rLTRWC.Text = "Replace";
            this.rLTRWC.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rLTRWC.UseVisualStyleBackColor = false;
            this.rLTRWC.CheckedChanged += new System.EventHandler(this.rLTRWC_CheckedChanged);
            // 
            // rLTRPC
            // 
            this.rLTRPC.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.rLTRPC.Checked = true;
            this.rLTRPC.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rLTRPC.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.rLTRPC.Image = global::EvveRo.Properties.Resources.table_icon1;
            this.rLTRPC.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rLTRPC.Location = new System.Drawing.Point(46, 2);
            this.rLTRPC.Name = "rLTRPC";
            this.rLTRPC.Size = new System.Drawing.Size(51, 20);
            this.rLTRPC.TabIndex = 5;
            this.rLTRPC.TabStop = true;
            this.rLTRPC.Text = "All";
            this.rLTRPC.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rLTRPC.UseVisualStyleBackColor = false;
            this.rLTRPC.CheckedChanged += new System.EventHandler(this.rLTRPC_CheckedChanged);
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(4, 736);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 80;
            this.lResale.Text = "Resales";
            // 
            // lLTDesc
            // 
            this.lLTDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lLTDesc.Location = new System.Drawing.Point(2, 6);
            this.lLTDesc.Name = "lLTDesc";
            this.lLTDesc.Size = new System.Drawing.Size(39, 13);
            this.lLTDesc.TabIndex = 81;
            this.lLTDesc.Text = "Load:";
            // 
            // b_Delete
            // 
            this.b_Delete.Enabled = false;
            this.b_Delete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Delete.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.b_Delete.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Delete.Image = global::EvveRo.Properties.Resources.source_delete;
            this.b_Delete.Location = new System.Drawing.Point(113, 11);
            this.b_Delete.Name = "b_Delete";
            this.b_Delete.Size = new System.Drawing.Size(20, 21);
            this.b_Delete.TabIndex = 6;
            this.b_Delete.Tag = "Delete";
            this.b_Delete.UseVisualStyleBackColor = true;
            this.b_Delete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // btnConfirm
            // 
            this.btnConfirm.Enabled = false;
            this.btnConfirm.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnConfirm.Location = new System.Drawing.Point(4, 0);
            this.btnConfirm.Name = "btnConfirm";
            this.btnConfirm.Size = new System.Drawing.Size(56, 23);
            this.btnConfirm.TabIndex = 2;
            this.btnConfirm.Text = "Confirm";
            this.btnConfirm.UseVisualStyleBackColor = true;
            this.btnConfirm.Click += new System.EventHandler(this.bConfirm_Click);
            // 
            // MenuTargetTable
            // 
            this.MenuTargetTable.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.MenuTargetTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Upload_Now,
            this.Preview,
            this.Show_Columns,
            this.ShowAllColumns,
            this.Collapse,
            this.Expand,
            this.Download2CSV,
            this.Design,
            this.Rename,
            this.Duplicate,
            this.Delete,
            this.Add,
            this.CreateView,
            this.Save_edit,
            this.FreezeTable1,
            this.ExportStructure,
            this.ImportStructure,
            this.PreviewDatawarehouse,
            this.MoreAction,
            this.ChangeToView,
            this.ChangeToTable,
            this.Synchronize});
            this.MenuTargetTable.Name = "MenuTargetTable";
            this.MenuTargetTable.Size = new System.Drawing.Size(252, 488);
            this.MenuTargetTable.Opening += new System.ComponentModel.CancelEventHandler(this.MenuTargetTable_Opening);
            // 
            // Upload_Now
            // 
            this.Upload_Now.Enabled = false;
            this.Upload_Now.Image = ((System.Drawing.Image)(resources.GetObject("Upload_Now.Image")));
            this.Upload_Now.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Upload_Now.Name = "Upload_Now";
            this.Upload_Now.Size = new System.Drawing.Size(251, 22);
            this.Upload_Now.Text = "Load Now                  (Ctrl + L)";
            this.Upload_Now.Click += new System.EventHandler(this.b_Upload_Click);
            // 
            // Preview
            // 
            this.Preview.Enabled = false;
            this.Preview.Image = global::EvveRo.Properties.Resources.target_preview;
            this.Preview.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Preview.Name = "Preview";
            this.Preview.Size = new System.Drawing.Size(251, 22);
            this.Preview.Text = "Preview Table            (Ctrl + P)";
            this.Preview.Click += new System.EventHandler(this.Preview_Click);
            // 
            // Show_Columns
            // 
            this.Show_Columns.Image = global::EvveRo.Properties.Resources.target_columns;
            this.Show_Columns.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Show_Columns.Name = "Show_Columns";
            this.Show_Columns.Size = new System.Drawing.Size(251, 22);
            this.Show_Columns.Text = "Show Columns         (Ctrl + O)";
            this.Show_Columns.Visible = false;
            this.Show_Columns.Click += new System.EventHandler(this.Show_Columns_Click);
            // 
            // ShowAllColumns
            // 
            this.ShowAllColumns.Image = global::EvveRo.Properties.Resources.Column_Expand_black1;
            this.ShowAllColumns.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ShowAllColumns.Name = "ShowAllColumns";
            this.ShowAllColumns.Size = new System.Drawing.Size(251, 22);
            this.ShowAllColumns.Text = "Load All Columns";
            this.ShowAllColumns.Visible = false;
            this.ShowAllColumns.Click += new System.EventHandler(this.ShowAllColumns_Click);
            // 
            // Collapse
            // 
            this.Collapse.Image = global::EvveRo.Properties.Resources.target_collapse;
            this.Collapse.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Collapse.Name = "Collapse";
            this.Collapse.Size = new System.Drawing.Size(251, 22);
            this.Collapse.Text = "Collapse All         (Alt + Shift + ←)";
            this.Collapse.Click += new System.EventHandler(this.Collapse_Click);
            // 
            // Expand
            // 
            this.Expand.Image = global::EvveRo.Properties.Resources.target_expand;
            this.Expand.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Expand.Name = "Expand";
            this.Expand.Size = new System.Drawing.Size(251, 22);
            this.Expand.Text = "Expand All         (Alt + Shift + →)";
            this.Expand.Click += new System.EventHandler(this.Expand_Click);
            // 
            // Download2CSV
            // 
            this.Download2CSV.Image = global::EvveRo.Properties.Resources.target_download;
            this.Download2CSV.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Download2CSV.Name = "Download2CSV";
            this.Download2CSV.Size = new System.Drawing.Size(251, 22);
            this.Download2CSV.Tag = "Download2CSV";
            this.Download2CSV.Text = "Download to CSV";
            this.Download2CSV.Click += new System.EventHandler(this.Download2CSV_Click);
            // 
            // Design
            // 
            this.Design.Image = global::EvveRo.Properties.Resources.target_edit;
            this.Design.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Design.Name = "Design";
            this.Design.Size = new System.Drawing.Size(251, 22);
            this.Design.Text = "Design                        (Ctrl + D)";
            this.Design.Click += new System.EventHandler(this.Design_Click);
            // 
            // Rename
            // 
            this.Rename.Enabled = false;
            this.Rename.Image = ((System.Drawing.Image)(resources.GetObject("Rename.Image")));
            this.Rename.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Rename.Name = "Rename";
            this.Rename.Size = new System.Drawing.Size(251, 22);
            this.Rename.Tag = "Rename";
            this.Rename.Text = "Rename Object            (F2)";
            this.Rename.Click += new System.EventHandler(this.Rename_Click);
            // 
            // Duplicate
            // 
            this.Duplicate.Enabled = false;
            this.Duplicate.Image = ((System.Drawing.Image)(resources.GetObject("Duplicate.Image")));
            this.Duplicate.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Duplicate.Name = "Duplicate";
            this.Duplicate.Size = new System.Drawing.Size(251, 22);
            this.Duplicate.Tag = "Duplicate";
            this.Duplicate.Text = "Duplicate Object          (Ctrl + 2)";
            this.Duplicate.Click += new System.EventHandler(this.Duplicate_Click);
            // 
            // Delete
            // 
            this.Delete.Enabled = false;
            this.Delete.Image = global::EvveRo.Properties.Resources.source_delete;
            this.Delete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Delete.Name = "Delete";
            this.Delete.Size = new System.Drawing.Size(251, 22);
            this.Delete.Tag = "Delete";
            this.Delete.Text = "Delete Object                (Ctrl + Del)";
            this.Delete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // Add
            // 
            this.Add.Image = global::EvveRo.Properties.Resources.source_add;
            this.Add.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Add.Name = "Add";
            this.Add.Size = new System.Drawing.Size(251, 22);
            this.Add.Tag = "Add New";
            this.Add.Text = "Create Table";
            this.Add.Click += new System.EventHandler(this.Add_Click);
            // 
            // CreateView
            // 
            this.CreateView.Image = global::EvveRo.Properties.Resources.source_add;
            this.CreateView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.CreateView.Name = "CreateView";
            this.CreateView.Size = new System.Drawing.Size(251, 22);
            this.CreateView.Text = "Create View";
            this.CreateView.Click += new System.EventHandler(this.createViewToolStripMenuItem_Click);
            // 
            // Save_edit
            // 
            this.Save_edit.Enabled = false;
            this.Save_edit.Name = "Save_edit";
            this.Save_edit.Size = new System.Drawing.Size(251, 22);
            this.Save_edit.Text = "Save edit";
            this.Save_edit.Visible = false;
            this.Save_edit.Click += new System.EventHandler(this.bConfirm_Click);
            // 
            // FreezeTable1
            // 
            this.FreezeTable1.Image = global::EvveRo.Properties.Resources.TableFrozen2;
            this.FreezeTable1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.FreezeTable1.Name = "FreezeTable1";
            this.FreezeTable1.Size = new System.Drawing.Size(251, 22);
            this.FreezeTable1.Text = "Freeze";
            this.FreezeTable1.Click += new System.EventHandler(this.FreezeTable1_Click);
            // 
            // ExportStructure
            // 
            this.ExportStructure.Image = global::EvveRo.Properties.Resources.misc_log;
            this.ExportStructure.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ExportStructure.Name = "ExportStructure";
            this.ExportStructure.Size = new System.Drawing.Size(251, 22);
            this.ExportStructure.Text = "Export Metadata";
            this.ExportStructure.Click += new System.EventHandler(this.exportStructureToolStripMenuItem_Click);
            // 
            // ImportStructure
            // 
            this.ImportStructure.Image = global::EvveRo.Properties.Resources.list_refresh;
            this.ImportStructure.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ImportStructure.Name = "ImportStructure";
            this.ImportStructure.Size = new System.Drawing.Size(251, 22);
            this.ImportStructure.Text = "Import Metadata";
            this.ImportStructure.Click += new System.EventHandler(this.importStructureToolStripMenuItem_Click);
            // 
            // PreviewDatawarehouse
            // 
            this.PreviewDatawarehouse.Image = global::EvveRo.Properties.Resources.preview1;
            this.PreviewDatawarehouse.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.PreviewDatawarehouse.Name = "PreviewDatawarehouse";
            this.PreviewDatawarehouse.Size = new System.Drawing.Size(251, 22);
            this.PreviewDatawarehouse.Text = "Preview Data Warehouse";
            this.PreviewDatawarehouse.Click += new System.EventHandler(this.previewDatawarehouseToolStripMenuItem_Click);
            // 
            // MoreAction
            // 
            this.MoreAction.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showColumns2,
            this.loadAllColumns2,
            this.collapseAll2,
            this.expandAll2,
            this.downloadToCSV2});
            this.MoreAction.Image = global::EvveRo.Properties.Resources.target_otheractions;
            this.MoreAction.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.MoreAction.Name = "MoreAction";
            this.MoreAction.Size = new System.Drawing.Size(251, 22);
            this.MoreAction.Text = "More Actions";
            this.MoreAction.ToolTipText = "More Actions";
            // 
            // showColumns2
            // 
            this.showColumns2.Image = global::EvveRo.Properties.Resources.target_columns;
            this.showColumns2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.showColumns2.Name = "showColumns2";
            this.showColumns2.Size = new System.Drawing.Size(248, 22);
            this.showColumns2.Text = "Show Columns         (Ctrl + O)";
            this.showColumns2.Click += new System.EventHandler(this.Show_Columns_Click);
            // 
            // loadAllColumns2
            // 
            this.loadAllColumns2.Image = global::EvveRo.Properties.Resources.Column_Expand_black1;
            this.loadAllColumns2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.loadAllColumns2.Name = "loadAllColumns2";
            this.loadAllColumns2.Size = new System.Drawing.Size(248, 22);
            this.loadAllColumns2.Text = "Load All Columns";
            this.loadAllColumns2.Visible = false;
            this.loadAllColumns2.Click += new System.EventHandler(this.ShowAllColumns_Click);
            // 
            // collapseAll2
            // 
            this.collapseAll2.Image = global::EvveRo.Properties.Resources.target_collapse;
            this.collapseAll2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.collapseAll2.Name = "collapseAll2";
            this.collapseAll2.Size = new System.Drawing.Size(248, 22);
            this.collapseAll2.Text = "Collapse All         (Alt + Shift + ←)";
            this.collapseAll2.Click += new System.EventHandler(this.Collapse_Click);
            // 
            // expandAll2
            // 
            this.expandAll2.Image = global::EvveRo.Properties.Resources.target_expand;
            this.expandAll2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.expandAll2.Name = "expandAll2";
            this.expandAll2.Size = new System.Drawing.Size(248, 22);
            this.expandAll2.Text = "Expand All         (Alt + Shift + →)";
            this.expandAll2.Click += new System.EventHandler(this.Expand_Click);
            // 
            // downloadToCSV2
            // 
            this.downloadToCSV2.Image = global::EvveRo.Properties.Resources.target_download;
            this.downloadToCSV2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.downloadToCSV2.Name = "downloadToCSV2";
            this.downloadToCSV2.Size = new System.Drawing.Size(248, 22);
            this.downloadToCSV2.Text = "Download to CSV";
            this.downloadToCSV2.Click += new System.EventHandler(this.Download2CSV_Click);
            // 
            // ChangeToView
            // 
            this.ChangeToView.Image = global::EvveRo.Properties.Resources.change_to_view_16x16;
            this.ChangeToView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ChangeToView.Name = "ChangeToView";
            this.ChangeToView.Size = new System.Drawing.Size(251, 22);
            this.ChangeToView.Text = "Change to View";
            this.ChangeToView.Click += new System.EventHandler(this.changeToViewToolStripMenuItem_Click);
            // 
            // ChangeToTable
            // 
            this.ChangeToTable.Image = global::EvveRo.Properties.Resources.table_icon1;
            this.ChangeToTable.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.ChangeToTable.Name = "ChangeToTable";
            this.ChangeToTable.Size = new System.Drawing.Size(251, 22);
            this.ChangeToTable.Text = "Change to Table";
            this.ChangeToTable.Click += new System.EventHandler(this.changeToTableToolStripMenuItem_Click);
            // 
            // Synchronize
            // 
            this.Synchronize.Image = global::EvveRo.Properties.Resources.source_remoterefresh;
            this.Synchronize.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Synchronize.Name = "Synchronize";
            this.Synchronize.Size = new System.Drawing.Size(251, 22);
            this.Synchronize.Text = "Synchronize Views";
            this.Synchronize.Click += new System.EventHandler(this.synchronizeToolStripMenuItem_Click);
            // 
            // teditname
            // 
            this.teditname.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.teditname.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.teditname.Location = new System.Drawing.Point(4, 753);
            this.teditname.Name = "teditname";
            this.teditname.Size = new System.Drawing.Size(224, 13);
            this.teditname.TabIndex = 92;
            this.teditname.Text = "teditname";
            this.teditname.Visible = false;
            this.teditname.KeyDown += new System.Windows.Forms.KeyEventHandler(this.teditname_KeyDown);
            this.teditname.Leave += new System.EventHandler(this.teditname_Leave);
            this.teditname.Validated += new System.EventHandler(this.teditname_Validated);
            // 
            // bBack
            // 
            this.bBack.Location = new System.Drawing.Point(795, 11);
            this.bBack.Name = "bBack";
            this.bBack.Size = new System.Drawing.Size(54, 23);
            this.bBack.TabIndex = 94;
            this.bBack.Text = "Close";
            this.bBack.UseVisualStyleBackColor = true;
            this.bBack.Visible = false;
            this.bBack.Click += new System.EventHandler(this.bBack_Click);
            // 
            // ltblprev
            // 
            this.ltblprev.AutoSize = true;
            this.ltblprev.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.ltblprev.Location = new System.Drawing.Point(3, 40);
            this.ltblprev.Name = "ltblprev";
            this.ltblprev.Size = new System.Drawing.Size(129, 16);
            this.ltblprev.TabIndex = 95;
            this.ltblprev.Text = "Table Preview pg";
            this.ltblprev.Visible = false;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Location = new System.Drawing.Point(362, 351);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(136, 17);
            this.checkBox1.TabIndex = 102;
            this.checkBox1.Text = "Use delimited identifiers";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // PLoadType
            // 
            this.PLoadType.Controls.Add(this.pictureBox3);
            this.PLoadType.Controls.Add(this.pictureBox2);
            this.PLoadType.Controls.Add(this.label21);
            this.PLoadType.Controls.Add(this.label20);
            this.PLoadType.Controls.Add(this.label19);
            this.PLoadType.Controls.Add(this.button13);
            this.PLoadType.Controls.Add(this.textBox3);
            this.PLoadType.Controls.Add(this.label18);
            this.PLoadType.Controls.Add(this.label17);
            this.PLoadType.Controls.Add(this.label16);
            this.PLoadType.Controls.Add(this.ControlLoadTypeLS);
            this.PLoadType.Controls.Add(this.comboBox5);
            this.PLoadType.Controls.Add(this.comboBox4);
            this.PLoadType.Controls.Add(this.textBox1);
            this.PLoadType.Controls.Add(this.button11);
            this.PLoadType.Controls.Add(this.button12);
            this.PLoadType.Controls.Add(this.button9);
            this.PLoadType.Controls.Add(this.button10);
            this.PLoadType.Controls.Add(this.listBox2);
            this.PLoadType.Controls.Add(this.label15);
            this.PLoadType.Controls.Add(this.button3);
            this.PLoadType.Controls.Add(this.button4);
            this.PLoadType.Location = new System.Drawing.Point(511, 427);
            this.PLoadType.Name = "PLoadType";
            this.PLoadType.Size = new System.Drawing.Size(422, 40);
            this.PLoadType.TabIndex = 103;
            this.PLoadType.Visible = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox3.Location = new System.Drawing.Point(3, 507);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(972, 4);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox3.TabIndex = 70;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.WaitOnLoad = true;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(1, 223);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(972, 4);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 69;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.WaitOnLoad = true;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(566, 7);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(56, 13);
            this.label21.TabIndex = 68;
            this.label21.Text = "YYYYYYY";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(392, 7);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(105, 13);
            this.label20.TabIndex = 67;
            this.label20.Text = "XXXXXXXXXXXXXX";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(22, 7);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(40, 13);
            this.label19.TabIndex = 66;
            this.label19.Text = "Control";
            // 
            // button13
            // 
            this.button13.Location = new System.Drawing.Point(885, 26);
            this.button13.Name = "button13";
            this.button13.Size = new System.Drawing.Size(75, 23);
            this.button13.TabIndex = 65;
            this.button13.Text = "Add";
            this.button13.UseVisualStyleBackColor = true;
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(701, 28);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(166, 20);
            this.textBox3.TabIndex = 64;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(701, 7);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(48, 13);
            this.label18.TabIndex = 63;
            this.label18.Text = "Function";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(701, 71);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(55, 13);
            this.label17.TabIndex = 62;
            this.label17.Text = "Statement";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(701, 54);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(78, 13);
            this.label16.TabIndex = 61;
            this.label16.Text = "Constant value";
            // 
            // ControlLoadTypeLS
            // 
            this.ControlLoadTypeLS.FormattingEnabled = true;
            this.ControlLoadTypeLS.Location = new System.Drawing.Point(20, 28);
            this.ControlLoadTypeLS.Name = "ControlLoadTypeLS";
            this.ControlLoadTypeLS.Size = new System.Drawing.Size(361, 21);
            this.ControlLoadTypeLS.TabIndex = 60;
            // 
            // comboBox5
            // 
            this.comboBox5.FormattingEnabled = true;
            this.comboBox5.Items.AddRange(new object[] {
            "Hours",
            "Days",
            "Months",
            "Years"});
            this.comboBox5.Location = new System.Drawing.Point(568, 27);
            this.comboBox5.Name = "comboBox5";
            this.comboBox5.Size = new System.Drawing.Size(117, 21);
            this.comboBox5.TabIndex = 59;
            // 
            // comboBox4
            // 
            this.comboBox4.FormattingEnabled = true;
            this.comboBox4.Items.AddRange(new object[] {
            "First value",
            "Average value",
            "Last value",
            "Constant value",
            "Function",
            "Statement"});
            this.comboBox4.Location = new System.Drawing.Point(395, 27);
            this.comboBox4.Name = "comboBox4";
            this.comboBox4.Size = new System.Drawing.Size(157, 21);
            this.comboBox4.TabIndex = 58;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(278, 257);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(688, 20);
            this.textBox1.TabIndex = 57;
            // 
            // button11
            // 
            this.button11.Location = new System.Drawing.Point(808, 467);
            this.button11.Name = "button11";
            this.button11.Size = new System.Drawing.Size(75, 23);
            this.button11.TabIndex = 55;
            this.button11.Text = "Create PK";
            this.button11.UseVisualStyleBackColor = true;
            // 
            // button12
            // 
            this.button12.Location = new System.Drawing.Point(893, 467);
            this.button12.Name = "button12";
            this.button12.Size = new System.Drawing.Size(75, 23);
            this.button12.TabIndex = 56;
            this.button12.Text = "Preview";
            this.button12.UseVisualStyleBackColor = true;
            // 
            // button9
            // 
            this.button9.Location = new System.Drawing.Point(637, 467);
            this.button9.Name = "button9";
            this.button9.Size = new System.Drawing.Size(75, 23);
            this.button9.TabIndex = 53;
            this.button9.Text = "Add Index";
            this.button9.UseVisualStyleBackColor = true;
            // 
            // button10
            // 
            this.button10.Location = new System.Drawing.Point(722, 467);
            this.button10.Name = "button10";
            this.button10.Size = new System.Drawing.Size(75, 23);
            this.button10.TabIndex = 54;
            this.button10.Text = "Delite";
            this.button10.UseVisualStyleBackColor = true;
            // 
            // listBox2
            // 
            this.listBox2.FormattingEnabled = true;
            this.listBox2.Location = new System.Drawing.Point(278, 301);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(689, 108);
            this.listBox2.TabIndex = 52;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(9, 242);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(76, 13);
            this.label15.TabIndex = 50;
            this.label15.Text = "Source Tables";
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(798, 675);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 10;
            this.button3.Text = "Cancel";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(883, 675);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 23);
            this.button4.TabIndex = 11;
            this.button4.Text = "OK";
            this.button4.UseVisualStyleBackColor = true;
            // 
            // Ptblprev
            // 
            this.Ptblprev.Controls.Add(this.fLogType);
            this.Ptblprev.Controls.Add(this.ReportLines);
            this.Ptblprev.Controls.Add(this.lRowsRetrieved);
            this.Ptblprev.Controls.Add(this.bRefresh);
            this.Ptblprev.Controls.Add(this.Debugmode);
            this.Ptblprev.Controls.Add(this.lSetDebug);
            this.Ptblprev.Controls.Add(this.ltblprev);
            this.Ptblprev.Location = new System.Drawing.Point(504, 355);
            this.Ptblprev.Name = "Ptblprev";
            this.Ptblprev.Size = new System.Drawing.Size(451, 62);
            this.Ptblprev.TabIndex = 51;
            this.Ptblprev.Visible = false;
            // 
            // fLogType
            // 
            this.fLogType.Controls.Add(this.rLogStats);
            this.fLogType.Controls.Add(this.rLogSummary);
            this.fLogType.Location = new System.Drawing.Point(169, 36);
            this.fLogType.Name = "fLogType";
            this.fLogType.Size = new System.Drawing.Size(261, 30);
            this.fLogType.TabIndex = 159;
            this.fLogType.Visible = false;
            // 
            // rLogStats
            // 
            this.rLogStats.BackColor = System.Drawing.SystemColors.Control;
            this.rLogStats.CheckAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.rLogStats.Checked = true;
            this.rLogStats.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rLogStats.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.rLogStats.Location = new System.Drawing.Point(3, 3);
            this.rLogStats.Name = "rLogStats";
            this.rLogStats.Size = new System.Drawing.Size(77, 22);
            this.rLogStats.TabIndex = 148;
            this.rLogStats.TabStop = true;
            this.rLogStats.Text = "ETL Log";
            this.rLogStats.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rLogStats.UseVisualStyleBackColor = false;
            this.rLogStats.CheckedChanged += new System.EventHandler(this.bLog_Click);
            // 
            // rLogSummary
            // 
            this.rLogSummary.BackColor = System.Drawing.SystemColors.Control;
            this.rLogSummary.CheckAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.rLogSummary.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rLogSummary.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.rLogSummary.Location = new System.Drawing.Point(86, 3);
            this.rLogSummary.Name = "rLogSummary";
            this.rLogSummary.Size = new System.Drawing.Size(93, 22);
            this.rLogSummary.TabIndex = 147;
            this.rLogSummary.Text = "Table Stats";
            this.rLogSummary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rLogSummary.UseVisualStyleBackColor = false;
            this.rLogSummary.CheckedChanged += new System.EventHandler(this.bLog_Click);
            // 
            // ReportLines
            // 
            this.ReportLines.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.ReportLines.Location = new System.Drawing.Point(28, 18);
            this.ReportLines.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.ReportLines.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.ReportLines.Name = "ReportLines";
            this.ReportLines.Size = new System.Drawing.Size(75, 20);
            this.ReportLines.TabIndex = 188;
            this.ReportLines.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // lRowsRetrieved
            // 
            this.lRowsRetrieved.AutoSize = true;
            this.lRowsRetrieved.Location = new System.Drawing.Point(109, 20);
            this.lRowsRetrieved.Name = "lRowsRetrieved";
            this.lRowsRetrieved.Size = new System.Drawing.Size(83, 13);
            this.lRowsRetrieved.TabIndex = 187;
            this.lRowsRetrieved.Text = "Rows Retrieved";
            this.lRowsRetrieved.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lRowsRetrieved.Visible = false;
            // 
            // bRefresh
            // 
            this.bRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.bRefresh.ForeColor = System.Drawing.SystemColors.Control;
            this.bRefresh.Image = global::EvveRo.Properties.Resources.source_refresh;
            this.bRefresh.Location = new System.Drawing.Point(115, 40);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(17, 19);
            this.bRefresh.TabIndex = 149;
            this.bRefresh.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bRefresh.UseVisualStyleBackColor = true;
            this.bRefresh.Click += new System.EventHandler(this.bLog_Click);
            // 
            // Debugmode
            // 
            this.Debugmode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Debugmode.FormattingEnabled = true;
            this.Debugmode.Items.AddRange(new object[] {
            "Debug Off",
            "Debug Level 0",
            "Debug Level 1",
            "Debug Level 2"});
            this.Debugmode.Location = new System.Drawing.Point(7, 37);
            this.Debugmode.Name = "Debugmode";
            this.Debugmode.Size = new System.Drawing.Size(121, 21);
            this.Debugmode.TabIndex = 186;
            this.Debugmode.Visible = false;
            this.Debugmode.SelectedIndexChanged += new System.EventHandler(this.Debugmode_SelectedIndexChanged);
            // 
            // lSetDebug
            // 
            this.lSetDebug.AutoSize = true;
            this.lSetDebug.Location = new System.Drawing.Point(134, 42);
            this.lSetDebug.Name = "lSetDebug";
            this.lSetDebug.Size = new System.Drawing.Size(73, 13);
            this.lSetDebug.TabIndex = 185;
            this.lSetDebug.Text = "Cloud log only";
            this.lSetDebug.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lSetDebug.Visible = false;
            // 
            // BRefreshNw
            // 
            this.BRefreshNw.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BRefreshNw.ForeColor = System.Drawing.SystemColors.Control;
            this.BRefreshNw.Image = global::EvveRo.Properties.Resources.BatchUpload1;
            this.BRefreshNw.Location = new System.Drawing.Point(65, 11);
            this.BRefreshNw.Name = "BRefreshNw";
            this.BRefreshNw.Size = new System.Drawing.Size(20, 21);
            this.BRefreshNw.TabIndex = 110;
            this.BRefreshNw.UseVisualStyleBackColor = true;
            this.BRefreshNw.Visible = false;
            this.BRefreshNw.Click += new System.EventHandler(this.bConnect_Click);
            // 
            // bOpenDSJob
            // 
            this.bOpenDSJob.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bOpenDSJob.ForeColor = System.Drawing.SystemColors.Control;
            this.bOpenDSJob.Image = global::EvveRo.Properties.Resources.target_job;
            this.bOpenDSJob.Location = new System.Drawing.Point(302, 3);
            this.bOpenDSJob.Name = "bOpenDSJob";
            this.bOpenDSJob.Size = new System.Drawing.Size(33, 32);
            this.bOpenDSJob.TabIndex = 109;
            this.bOpenDSJob.UseVisualStyleBackColor = true;
            this.bOpenDSJob.Click += new System.EventHandler(this.bOpenDSJob_Click);
            this.bOpenDSJob.Move += new System.EventHandler(this.bOpenDSJob_Move);
            // 
            // bInfo
            // 
            this.bInfo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bInfo.ForeColor = System.Drawing.SystemColors.Control;
            this.bInfo.Image = global::EvveRo.Properties.Resources.information;
            this.bInfo.Location = new System.Drawing.Point(878, 11);
            this.bInfo.Name = "bInfo";
            this.bInfo.Size = new System.Drawing.Size(25, 23);
            this.bInfo.TabIndex = 112;
            this.bInfo.UseVisualStyleBackColor = true;
            this.bInfo.Visible = false;
            this.bInfo.Click += new System.EventHandler(this.bInfo_Click);
            // 
            // bAbout
            // 
            this.bAbout.Location = new System.Drawing.Point(0, 0);
            this.bAbout.Name = "bAbout";
            this.bAbout.Size = new System.Drawing.Size(75, 23);
            this.bAbout.TabIndex = 214;
            // 
            // rLTAPP
            // 
            this.rLTAPP.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.rLTAPP.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rLTAPP.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.rLTAPP.Image = global::EvveRo.Properties.Resources.TableAppend;
            this.rLTAPP.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rLTAPP.Location = new System.Drawing.Point(256, 2);
            this.rLTAPP.Name = "rLTAPP";
            this.rLTAPP.Size = new System.Drawing.Size(77, 20);
            this.rLTAPP.TabIndex = 113;
            this.rLTAPP.Text = "Append";
            this.rLTAPP.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.rLTAPP.UseVisualStyleBackColor = false;
            this.rLTAPP.CheckedChanged += new System.EventHandler(this.rLTAPP_CheckedChanged);
            // 
            // b_Add
            // 
            this.b_Add.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Add.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Add.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Add.Image = global::EvveRo.Properties.Resources.source_add;
            this.b_Add.Location = new System.Drawing.Point(89, 11);
            this.b_Add.Name = "b_Add";
            this.b_Add.Size = new System.Drawing.Size(20, 21);
            this.b_Add.TabIndex = 115;
            this.b_Add.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Add.UseVisualStyleBackColor = true;
            this.b_Add.Click += new System.EventHandler(this.Add_Click);
            // 
            // b_Duplicate
            // 
            this.b_Duplicate.Enabled = false;
            this.b_Duplicate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Duplicate.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Duplicate.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Duplicate.Image = global::EvveRo.Properties.Resources.target_duplicatetable;
            this.b_Duplicate.Location = new System.Drawing.Point(142, 11);
            this.b_Duplicate.Name = "b_Duplicate";
            this.b_Duplicate.Size = new System.Drawing.Size(20, 21);
            this.b_Duplicate.TabIndex = 116;
            this.b_Duplicate.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Duplicate.UseVisualStyleBackColor = true;
            this.b_Duplicate.Click += new System.EventHandler(this.Duplicate_Click);
            // 
            // b_Rename
            // 
            this.b_Rename.Enabled = false;
            this.b_Rename.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Rename.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Rename.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Rename.Image = global::EvveRo.Properties.Resources.target_rename;
            this.b_Rename.Location = new System.Drawing.Point(172, 11);
            this.b_Rename.Name = "b_Rename";
            this.b_Rename.Size = new System.Drawing.Size(20, 21);
            this.b_Rename.TabIndex = 117;
            this.b_Rename.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Rename.UseVisualStyleBackColor = true;
            this.b_Rename.Click += new System.EventHandler(this.Rename_Click);
            // 
            // b_Preview
            // 
            this.b_Preview.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Preview.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Preview.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Preview.Image = global::EvveRo.Properties.Resources.target_preview;
            this.b_Preview.Location = new System.Drawing.Point(229, 11);
            this.b_Preview.Name = "b_Preview";
            this.b_Preview.Size = new System.Drawing.Size(20, 21);
            this.b_Preview.TabIndex = 119;
            this.b_Preview.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Preview.UseVisualStyleBackColor = true;
            this.b_Preview.Click += new System.EventHandler(this.Preview_Click);
            // 
            // b_Upload
            // 
            this.b_Upload.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Upload.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Upload.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Upload.Image = global::EvveRo.Properties.Resources.target_load;
            this.b_Upload.Location = new System.Drawing.Point(255, 11);
            this.b_Upload.Name = "b_Upload";
            this.b_Upload.Size = new System.Drawing.Size(20, 21);
            this.b_Upload.TabIndex = 120;
            this.b_Upload.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Upload.UseVisualStyleBackColor = true;
            this.b_Upload.Click += new System.EventHandler(this.b_Upload_Click);
            // 
            // pBtsTable
            // 
            this.pBtsTable.Controls.Add(this.bMoreIcons);
            this.pBtsTable.Controls.Add(this.b_Design);
            this.pBtsTable.Controls.Add(this.b_Add);
            this.pBtsTable.Controls.Add(this.b_Delete);
            this.pBtsTable.Controls.Add(this.b_Duplicate);
            this.pBtsTable.Controls.Add(this.b_Rename);
            this.pBtsTable.Controls.Add(this.b_Preview);
            this.pBtsTable.Controls.Add(this.b_Upload);
            this.pBtsTable.Controls.Add(this.BRefreshNw);
            this.pBtsTable.Controls.Add(this.bOpenDSJob);
            this.pBtsTable.Location = new System.Drawing.Point(252, 51);
            this.pBtsTable.Name = "pBtsTable";
            this.pBtsTable.Size = new System.Drawing.Size(338, 33);
            this.pBtsTable.TabIndex = 121;
            this.pBtsTable.MouseLeave += new System.EventHandler(this.pBtsTable_MouseLeave);
            this.pBtsTable.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel6_MouseMove);
            // 
            // bMoreIcons
            // 
            this.bMoreIcons.Enabled = false;
            this.bMoreIcons.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bMoreIcons.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.bMoreIcons.ForeColor = System.Drawing.SystemColors.Control;
            this.bMoreIcons.Image = global::EvveRo.Properties.Resources.target_otheractions;
            this.bMoreIcons.Location = new System.Drawing.Point(279, 11);
            this.bMoreIcons.Name = "bMoreIcons";
            this.bMoreIcons.Size = new System.Drawing.Size(20, 21);
            this.bMoreIcons.TabIndex = 122;
            this.bMoreIcons.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bMoreIcons.UseVisualStyleBackColor = true;
            this.bMoreIcons.Click += new System.EventHandler(this.bMoreIcons_Click);
            // 
            // b_Design
            // 
            this.b_Design.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Design.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Design.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Design.Image = global::EvveRo.Properties.Resources.target_edit;
            this.b_Design.Location = new System.Drawing.Point(201, 11);
            this.b_Design.Name = "b_Design";
            this.b_Design.Size = new System.Drawing.Size(20, 21);
            this.b_Design.TabIndex = 121;
            this.b_Design.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Design.UseVisualStyleBackColor = true;
            this.b_Design.Click += new System.EventHandler(this.Design_Click);
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.bParse);
            this.panel8.Controls.Add(this.btnConfirm);
            this.panel8.Location = new System.Drawing.Point(375, -1);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(92, 24);
            this.panel8.TabIndex = 72;
            // 
            // bParse
            // 
            this.bParse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bParse.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.bParse.ForeColor = System.Drawing.SystemColors.Control;
            this.bParse.Image = global::EvveRo.Properties.Resources.ParseON_c;
            this.bParse.Location = new System.Drawing.Point(60, 2);
            this.bParse.Name = "bParse";
            this.bParse.Size = new System.Drawing.Size(26, 21);
            this.bParse.TabIndex = 116;
            this.bParse.Tag = "Parse";
            this.bParse.UseVisualStyleBackColor = true;
            this.bParse.Click += new System.EventHandler(this.bParse_Click);
            // 
            // pBtsDSource
            // 
            this.pBtsDSource.Controls.Add(this.bCloneSource);
            this.pBtsDSource.Controls.Add(this.bDsChange);
            this.pBtsDSource.Controls.Add(this.bDsAdd);
            this.pBtsDSource.Controls.Add(this.bDsDelete);
            this.pBtsDSource.Controls.Add(this.bDsRefresh);
            this.pBtsDSource.Controls.Add(this.bDsProperties);
            this.pBtsDSource.Controls.Add(this.bDsAddTable);
            this.pBtsDSource.Location = new System.Drawing.Point(11, 61);
            this.pBtsDSource.Name = "pBtsDSource";
            this.pBtsDSource.Size = new System.Drawing.Size(234, 24);
            this.pBtsDSource.TabIndex = 125;
            this.pBtsDSource.MouseLeave += new System.EventHandler(this.pBtsDSource_MouseLeave);
            this.pBtsDSource.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel9_MouseMove);
            // 
            // bCloneSource
            // 
            this.bCloneSource.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bCloneSource.ForeColor = System.Drawing.SystemColors.Control;
            this.bCloneSource.Image = global::EvveRo.Properties.Resources.target_duplicatetable;
            this.bCloneSource.Location = new System.Drawing.Point(227, 2);
            this.bCloneSource.Name = "bCloneSource";
            this.bCloneSource.Size = new System.Drawing.Size(20, 21);
            this.bCloneSource.TabIndex = 130;
            this.bCloneSource.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bCloneSource.UseVisualStyleBackColor = true;
            this.bCloneSource.Visible = false;
            this.bCloneSource.Click += new System.EventHandler(this.bCloneSource_Click);
            // 
            // bDsChange
            // 
            this.bDsChange.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bDsChange.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.bDsChange.ForeColor = System.Drawing.SystemColors.Control;
            this.bDsChange.Image = global::EvveRo.Properties.Resources.Batch_Run;
            this.bDsChange.Location = new System.Drawing.Point(57, 2);
            this.bDsChange.Name = "bDsChange";
            this.bDsChange.Size = new System.Drawing.Size(20, 21);
            this.bDsChange.TabIndex = 129;
            this.bDsChange.UseVisualStyleBackColor = true;
            this.bDsChange.Visible = false;
            this.bDsChange.Click += new System.EventHandler(this.bDsChange_Click);
            // 
            // bDsAdd
            // 
            this.bDsAdd.ContextMenuStrip = this.MenuDsBtnAdd;
            this.bDsAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bDsAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.bDsAdd.ForeColor = System.Drawing.SystemColors.Control;
            this.bDsAdd.Image = global::EvveRo.Properties.Resources.source_add;
            this.bDsAdd.Location = new System.Drawing.Point(90, 2);
            this.bDsAdd.Name = "bDsAdd";
            this.bDsAdd.Size = new System.Drawing.Size(20, 21);
            this.bDsAdd.TabIndex = 126;
            this.bDsAdd.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bDsAdd.UseVisualStyleBackColor = true;
            this.bDsAdd.Click += new System.EventHandler(this.bDsAdd_Click);
            // 
            // MenuDsBtnAdd
            // 
            this.MenuDsBtnAdd.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.MenuDsBtnAdd.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AGSheet,
            this.AMYSQL,
            this.AMS_Access,
            this.AMS_Excel,
            this.AMS_SQL_Server,
            this.AOData,
            this.AODBC,
            this.AOracle,
            this.APostgres,
            this.AText,
            this.AClickUp,
            this.AMariaDB,
            this.ASQLite,
            this.extractAPIToolStripMenuItem});
            this.MenuDsBtnAdd.Name = "cmsDataSource";
            this.MenuDsBtnAdd.Size = new System.Drawing.Size(163, 368);
            // 
            // AGSheet
            // 
            this.AGSheet.Image = global::EvveRo.Properties.Resources.GoogleSheet_16x16;
            this.AGSheet.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AGSheet.Name = "AGSheet";
            this.AGSheet.Size = new System.Drawing.Size(162, 26);
            this.AGSheet.Text = "Google Sheets";
            this.AGSheet.Click += new System.EventHandler(this.gSheetToolStripMenuItem_Click);
            // 
            // AMYSQL
            // 
            this.AMYSQL.Image = global::EvveRo.Properties.Resources.MySQL16x16;
            this.AMYSQL.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AMYSQL.Name = "AMYSQL";
            this.AMYSQL.Size = new System.Drawing.Size(162, 26);
            this.AMYSQL.Text = "MySQL";
            this.AMYSQL.Click += new System.EventHandler(this.mysqlToolStripMenuItem_Click);
            // 
            // AMS_Access
            // 
            this.AMS_Access.Image = global::EvveRo.Properties.Resources.MsAccess_16x16;
            this.AMS_Access.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AMS_Access.Name = "AMS_Access";
            this.AMS_Access.Size = new System.Drawing.Size(162, 26);
            this.AMS_Access.Text = "MS Access";
            this.AMS_Access.Click += new System.EventHandler(this.accessToolStripMenuItem_Click);
            // 
            // AMS_Excel
            // 
            this.AMS_Excel.Image = global::EvveRo.Properties.Resources.Excel_16x16;
            this.AMS_Excel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AMS_Excel.Name = "AMS_Excel";
            this.AMS_Excel.Size = new System.Drawing.Size(162, 26);
            this.AMS_Excel.Text = "MS Excel";
            this.AMS_Excel.Click += new System.EventHandler(this.msExcelToolStripMenuItem_Click);
            // 
            // AMS_SQL_Server
            // 
            this.AMS_SQL_Server.Image = global::EvveRo.Properties.Resources.SQL_16x16;
            this.AMS_SQL_Server.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AMS_SQL_Server.Name = "AMS_SQL_Server";
            this.AMS_SQL_Server.Size = new System.Drawing.Size(162, 26);
            this.AMS_SQL_Server.Text = "MS SQL Server";
            this.AMS_SQL_Server.Click += new System.EventHandler(this.msSQLServerToolStripMenuItem_Click);
            // 
            // AOData
            // 
            this.AOData.Image = global::EvveRo.Properties.Resources.OData_16x16;
            this.AOData.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AOData.Name = "AOData";
            this.AOData.Size = new System.Drawing.Size(162, 26);
            this.AOData.Text = "OData";
            this.AOData.Click += new System.EventHandler(this.oDataToolStripMenuItem_Click);
            // 
            // AODBC
            // 
            this.AODBC.Image = global::EvveRo.Properties.Resources.ODBC_16x16;
            this.AODBC.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AODBC.Name = "AODBC";
            this.AODBC.Size = new System.Drawing.Size(162, 26);
            this.AODBC.Text = "ODBC";
            this.AODBC.Click += new System.EventHandler(this.oDBCToolStripMenuItem_Click);
            // 
            // AOracle
            // 
            this.AOracle.Image = global::EvveRo.Properties.Resources.Oracle16x16;
            this.AOracle.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AOracle.Name = "AOracle";
            this.AOracle.Size = new System.Drawing.Size(162, 26);
            this.AOracle.Text = "Oracle";
            this.AOracle.Click += new System.EventHandler(this.oracleToolStripMenuItem_Click);
            // 
            // APostgres
            // 
            this.APostgres.Image = global::EvveRo.Properties.Resources.Postgres16x16;
            this.APostgres.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.APostgres.Name = "APostgres";
            this.APostgres.Size = new System.Drawing.Size(162, 26);
            this.APostgres.Text = "PostgreSQL ";
            this.APostgres.Click += new System.EventHandler(this.postgresToolStripMenuItem_Click);
            // 
            // AText
            // 
            this.AText.Image = global::EvveRo.Properties.Resources.CSV_16x16;
            this.AText.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AText.Name = "AText";
            this.AText.Size = new System.Drawing.Size(162, 26);
            this.AText.Text = "Text (*.txt, *.csv)";
            this.AText.Click += new System.EventHandler(this.textToolStripMenuItem_Click);
            // 
            // AClickUp
            // 
            this.AClickUp.Enabled = false;
            this.AClickUp.Image = global::EvveRo.Properties.Resources.Clickup_16x16;
            this.AClickUp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AClickUp.Name = "AClickUp";
            this.AClickUp.Size = new System.Drawing.Size(162, 26);
            this.AClickUp.Text = "Clickup";
            this.AClickUp.Click += new System.EventHandler(this.clickuptoolStripMenuItem_Click);
            // 
            // AMariaDB
            // 
            this.AMariaDB.Image = global::EvveRo.Properties.Resources.MariaDB16x16_transparent;
            this.AMariaDB.Name = "AMariaDB";
            this.AMariaDB.Size = new System.Drawing.Size(162, 26);
            this.AMariaDB.Text = "MariaDB";
            this.AMariaDB.Click += new System.EventHandler(this.mariaDbToolStripMenuItem_Click);
            // 
            // ASQLite
            // 
            this.ASQLite.Image = global::EvveRo.Properties.Resources.SQLite16x16_transparent;
            this.ASQLite.Name = "ASQLite";
            this.ASQLite.Size = new System.Drawing.Size(162, 26);
            this.ASQLite.Text = "SQLite";
            this.ASQLite.Click += new System.EventHandler(this.SQLiteToolStripMenuItem_Click);
            // 
            // extractAPIToolStripMenuItem
            // 
            this.extractAPIToolStripMenuItem.Enabled = false;
            this.extractAPIToolStripMenuItem.Image = global::EvveRo.Properties.Resources.help21;
            this.extractAPIToolStripMenuItem.Name = "extractAPIToolStripMenuItem";
            this.extractAPIToolStripMenuItem.Size = new System.Drawing.Size(162, 26);
            this.extractAPIToolStripMenuItem.Text = "Extract API";
            // 
            // bDsDelete
            // 
            this.bDsDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bDsDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.bDsDelete.ForeColor = System.Drawing.SystemColors.Control;
            this.bDsDelete.Image = global::EvveRo.Properties.Resources.source_delete;
            this.bDsDelete.Location = new System.Drawing.Point(116, 2);
            this.bDsDelete.Name = "bDsDelete";
            this.bDsDelete.Size = new System.Drawing.Size(20, 21);
            this.bDsDelete.TabIndex = 124;
            this.bDsDelete.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bDsDelete.UseVisualStyleBackColor = true;
            this.bDsDelete.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // bDsRefresh
            // 
            this.bDsRefresh.Enabled = false;
            this.bDsRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bDsRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.bDsRefresh.ForeColor = System.Drawing.SystemColors.Control;
            this.bDsRefresh.Image = global::EvveRo.Properties.Resources.source_refresh;
            this.bDsRefresh.Location = new System.Drawing.Point(142, 2);
            this.bDsRefresh.Name = "bDsRefresh";
            this.bDsRefresh.Size = new System.Drawing.Size(20, 21);
            this.bDsRefresh.TabIndex = 127;
            this.bDsRefresh.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bDsRefresh.UseVisualStyleBackColor = true;
            this.bDsRefresh.Click += new System.EventHandler(this.bDsRefresh_Click);
            // 
            // bDsProperties
            // 
            this.bDsProperties.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bDsProperties.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.bDsProperties.ForeColor = System.Drawing.SystemColors.Control;
            this.bDsProperties.Image = global::EvveRo.Properties.Resources.source_properties;
            this.bDsProperties.Location = new System.Drawing.Point(168, 2);
            this.bDsProperties.Name = "bDsProperties";
            this.bDsProperties.Size = new System.Drawing.Size(20, 21);
            this.bDsProperties.TabIndex = 128;
            this.bDsProperties.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bDsProperties.UseVisualStyleBackColor = true;
            this.bDsProperties.Click += new System.EventHandler(this.bDsProperties_Click);
            // 
            // bDsAddTable
            // 
            this.bDsAddTable.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bDsAddTable.ForeColor = System.Drawing.SystemColors.Control;
            this.bDsAddTable.Image = global::EvveRo.Properties.Resources.source_addtable;
            this.bDsAddTable.Location = new System.Drawing.Point(209, 2);
            this.bDsAddTable.Name = "bDsAddTable";
            this.bDsAddTable.Size = new System.Drawing.Size(20, 21);
            this.bDsAddTable.TabIndex = 125;
            this.bDsAddTable.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.bDsAddTable.UseVisualStyleBackColor = true;
            this.bDsAddTable.Click += new System.EventHandler(this.bDsAddTable_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox1.Location = new System.Drawing.Point(2, 59);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(972, 4);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 40;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.WaitOnLoad = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Checked = true;
            this.checkBox2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox2.Location = new System.Drawing.Point(31, 19);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(131, 17);
            this.checkBox2.TabIndex = 126;
            this.checkBox2.Text = "View definition module";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.Visible = false;
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.QlStatementType_View);
            this.panel10.Controls.Add(this.QlStatementType_Table);
            this.panel10.Location = new System.Drawing.Point(867, 66);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(98, 23);
            this.panel10.TabIndex = 127;
            this.panel10.Visible = false;
            // 
            // QlStatementType_View
            // 
            this.QlStatementType_View.AutoSize = true;
            this.QlStatementType_View.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.QlStatementType_View.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.QlStatementType_View.Location = new System.Drawing.Point(56, 3);
            this.QlStatementType_View.Name = "QlStatementType_View";
            this.QlStatementType_View.Size = new System.Drawing.Size(54, 18);
            this.QlStatementType_View.TabIndex = 7;
            this.QlStatementType_View.Text = "View";
            this.QlStatementType_View.UseVisualStyleBackColor = true;
            this.QlStatementType_View.CheckedChanged += new System.EventHandler(this.QlStatementType_View_CheckedChanged);
            // 
            // QlStatementType_Table
            // 
            this.QlStatementType_Table.AutoSize = true;
            this.QlStatementType_Table.Checked = true;
            this.QlStatementType_Table.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.QlStatementType_Table.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.QlStatementType_Table.Location = new System.Drawing.Point(3, 3);
            this.QlStatementType_Table.Name = "QlStatementType_Table";
            this.QlStatementType_Table.Size = new System.Drawing.Size(56, 18);
            this.QlStatementType_Table.TabIndex = 6;
            this.QlStatementType_Table.TabStop = true;
            this.QlStatementType_Table.Text = "Table";
            this.QlStatementType_Table.UseVisualStyleBackColor = true;
            this.QlStatementType_Table.CheckedChanged += new System.EventHandler(this.QlStatementType_Table_CheckedChanged);
            // 
            // lVersion
            // 
            this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lVersion.Location = new System.Drawing.Point(779, 38);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(128, 12);
            this.lVersion.TabIndex = 128;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pLtype
            // 
            this.pLtype.Controls.Add(this.lLTDesc);
            this.pLtype.Controls.Add(this.panel8);
            this.pLtype.Controls.Add(this.panel7);
            this.pLtype.Controls.Add(this.rLTAPP);
            this.pLtype.Controls.Add(this.pExpBtn);
            this.pLtype.Controls.Add(this.rLTUPD);
            this.pLtype.Controls.Add(this.rLTRWC);
            this.pLtype.Controls.Add(this.rLTRPC);
            this.pLtype.Controls.Add(this.pLoadtypeM);
            this.pLtype.Location = new System.Drawing.Point(458, 586);
            this.pLtype.Name = "pLtype";
            this.pLtype.Size = new System.Drawing.Size(466, 117);
            this.pLtype.TabIndex = 129;
            // 
            // pExpBtn
            // 
            this.pExpBtn.Controls.Add(this.bCancel);
            this.pExpBtn.Controls.Add(this.bExport);
            this.pExpBtn.Location = new System.Drawing.Point(208, 97);
            this.pExpBtn.Name = "pExpBtn";
            this.pExpBtn.Size = new System.Drawing.Size(183, 30);
            this.pExpBtn.TabIndex = 215;
            this.pExpBtn.Visible = false;
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(2, 0);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 215;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.CancelExport_Click);
            // 
            // bExport
            // 
            this.bExport.Location = new System.Drawing.Point(88, 0);
            this.bExport.Name = "bExport";
            this.bExport.Size = new System.Drawing.Size(75, 23);
            this.bExport.TabIndex = 189;
            this.bExport.Text = "Export";
            this.bExport.UseVisualStyleBackColor = true;
            this.bExport.Click += new System.EventHandler(this.ExportStructure_Click);
            // 
            // pback
            // 
            this.pback.BackColor = System.Drawing.Color.Transparent;
            this.pback.Controls.Add(this.Form_Close);
            this.pback.Controls.Add(this.bSaveall);
            this.pback.Controls.Add(this.lResale);
            this.pback.Controls.Add(this.FootPanel);
            this.pback.Controls.Add(this.bBack);
            this.pback.Controls.Add(this.bPath);
            this.pback.Controls.Add(this.lTargetObjects);
            this.pback.Controls.Add(this.bhelp);
            this.pback.Controls.Add(this.lVersion);
            this.pback.Controls.Add(this.bSearch);
            this.pback.Controls.Add(this.bLog);
            this.pback.Controls.Add(this.bInfo);
            this.pback.Controls.Add(this.tSearch);
            this.pback.Controls.Add(this.bSettings);
            this.pback.Controls.Add(this.lCentral);
            this.pback.Controls.Add(this.panel1);
            this.pback.Controls.Add(this.teditname);
            this.pback.Controls.Add(this.Ptblprev);
            this.pback.Controls.Add(this.lSchemaname);
            this.pback.Controls.Add(this.pLtype);
            this.pback.Controls.Add(this.checkBox2);
            this.pback.Controls.Add(this.PLoadType);
            this.pback.Controls.Add(this.checkBox1);
            this.pback.Controls.Add(this.lSourceObjects);
            this.pback.Controls.Add(this.pictureBox1);
            this.pback.Controls.Add(this.pBtsDSource);
            this.pback.Controls.Add(this.panel10);
            this.pback.Controls.Add(this.tQname);
            this.pback.Controls.Add(this.bAbout);
            this.pback.Controls.Add(this.tvwDWTables);
            this.pback.Controls.Add(this.tvwSourceTables);
            this.pback.Controls.Add(this.TQuery);
            this.pback.Controls.Add(this.lDWDisplay);
            this.pback.Controls.Add(this.pBtsTable);
            this.pback.Controls.Add(this.label1);
            this.pback.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pback.Location = new System.Drawing.Point(0, 0);
            this.pback.Name = "pback";
            this.pback.Size = new System.Drawing.Size(967, 769);
            this.pback.TabIndex = 83;
            // 
            // FootPanel
            // 
            this.FootPanel.ColumnCount = 3;
            this.FootPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 336F));
            this.FootPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.FootPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 168F));
            this.FootPanel.Controls.Add(this.lNotification, 1, 0);
            this.FootPanel.Location = new System.Drawing.Point(2, 733);
            this.FootPanel.Name = "FootPanel";
            this.FootPanel.RowCount = 1;
            this.FootPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.FootPanel.Size = new System.Drawing.Size(963, 33);
            this.FootPanel.TabIndex = 213;
            // 
            // lNotification
            // 
            this.lNotification.ForeColor = System.Drawing.Color.DarkRed;
            this.lNotification.Location = new System.Drawing.Point(339, 0);
            this.lNotification.Name = "lNotification";
            this.lNotification.Size = new System.Drawing.Size(453, 31);
            this.lNotification.TabIndex = 188;
            this.lNotification.Text = "Notification";
            this.lNotification.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bPath
            // 
            this.bPath.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bPath.ForeColor = System.Drawing.SystemColors.Control;
            this.bPath.Image = global::EvveRo.Properties.Resources.misc_workfolder;
            this.bPath.Location = new System.Drawing.Point(862, 10);
            this.bPath.Name = "bPath";
            this.bPath.Size = new System.Drawing.Size(27, 25);
            this.bPath.TabIndex = 185;
            this.bPath.UseVisualStyleBackColor = true;
            this.bPath.Click += new System.EventHandler(this.button2_Click);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(897, 10);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 180;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // bSearch
            // 
            this.bSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bSearch.ForeColor = System.Drawing.SystemColors.Control;
            this.bSearch.Image = global::EvveRo.Properties.Resources.misc_search;
            this.bSearch.Location = new System.Drawing.Point(772, 13);
            this.bSearch.Name = "bSearch";
            this.bSearch.Size = new System.Drawing.Size(27, 25);
            this.bSearch.TabIndex = 182;
            this.bSearch.UseVisualStyleBackColor = true;
            this.bSearch.Click += new System.EventHandler(this.bSearch_Click);
            // 
            // bLog
            // 
            this.bLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bLog.ForeColor = System.Drawing.SystemColors.Control;
            this.bLog.Image = global::EvveRo.Properties.Resources.misc_log;
            this.bLog.Location = new System.Drawing.Point(842, 10);
            this.bLog.Name = "bLog";
            this.bLog.Size = new System.Drawing.Size(27, 25);
            this.bLog.TabIndex = 181;
            this.bLog.UseVisualStyleBackColor = true;
            this.bLog.Click += new System.EventHandler(this.bLog_Click);
            // 
            // tSearch
            // 
            this.tSearch.Location = new System.Drawing.Point(649, 12);
            this.tSearch.Name = "tSearch";
            this.tSearch.Size = new System.Drawing.Size(121, 20);
            this.tSearch.TabIndex = 183;
            this.tSearch.WordWrap = false;
            this.tSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tSearch_KeyDown);
            this.tSearch.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.tSearch_PreviewKeyDown);
            // 
            // bSettings
            // 
            this.bSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bSettings.ForeColor = System.Drawing.SystemColors.Control;
            this.bSettings.Image = global::EvveRo.Properties.Resources.misc_settings;
            this.bSettings.Location = new System.Drawing.Point(916, 10);
            this.bSettings.Name = "bSettings";
            this.bSettings.Size = new System.Drawing.Size(27, 25);
            this.bSettings.TabIndex = 178;
            this.bSettings.UseVisualStyleBackColor = true;
            this.bSettings.Click += new System.EventHandler(this.bSettings_Click);
            // 
            // lSchemaname
            // 
            this.lSchemaname.AutoSize = true;
            this.lSchemaname.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lSchemaname.Location = new System.Drawing.Point(646, 69);
            this.lSchemaname.Name = "lSchemaname";
            this.lSchemaname.Size = new System.Drawing.Size(74, 13);
            this.lSchemaname.TabIndex = 179;
            this.lSchemaname.Text = "lSchemaname";
            // 
            // tvwDWTables
            // 
            this.tvwDWTables.ContextMenuStrip = this.MenuTargetTable;
            this.tvwDWTables.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tvwDWTables.HideSelection = false;
            this.tvwDWTables.HotTracking = true;
            this.tvwDWTables.ImageIndex = 0;
            this.tvwDWTables.ImageList = this.TreeViewFastImageList;
            this.tvwDWTables.Indent = 10;
            this.tvwDWTables.Location = new System.Drawing.Point(252, 86);
            this.tvwDWTables.Name = "tvwDWTables";
            this.tvwDWTables.SelectedImageIndex = 0;
            this.tvwDWTables.ShowNodeToolTips = true;
            this.tvwDWTables.Size = new System.Drawing.Size(243, 259);
            this.tvwDWTables.TabIndex = 132;
            this.tvwDWTables.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvwDWTables_AfterLabelEdit);
            this.tvwDWTables.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwDWTables_BeforeExpand);
            this.tvwDWTables.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwDWTables_AfterExpand);
            this.tvwDWTables.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwDWTables_BeforeSelect);
            this.tvwDWTables.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwDWTables_AfterSelect);
            this.tvwDWTables.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvwDWTables_NodeMouseClick);
            this.tvwDWTables.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvwDWTables_NodeMouseDoubleClick);
            // 
            // TreeViewFastImageList
            // 
            this.TreeViewFastImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("TreeViewFastImageList.ImageStream")));
            this.TreeViewFastImageList.TransparentColor = System.Drawing.Color.Transparent;
            for (int i = this.TreeViewFastImageList.Images.Count; i < 60; i++) this.TreeViewFastImageList.Images.Add(new System.Drawing.Bitmap(16, 16)); // the icon set does not ship: blank placeholders
            this.TreeViewFastImageList.Images.SetKeyName(0, "db icon1.png");
            this.TreeViewFastImageList.Images.SetKeyName(1, "table icon1.png");
            this.TreeViewFastImageList.Images.SetKeyName(2, "Column_b.png");
            this.TreeViewFastImageList.Images.SetKeyName(3, "schema.ico");
            this.TreeViewFastImageList.Images.SetKeyName(4, "data.ico");
            this.TreeViewFastImageList.Images.SetKeyName(5, "table.ico");
            this.TreeViewFastImageList.Images.SetKeyName(6, "Column_g.png");
            this.TreeViewFastImageList.Images.SetKeyName(7, "PK1_b.png");
            this.TreeViewFastImageList.Images.SetKeyName(8, "PK1_g.png");
            this.TreeViewFastImageList.Images.SetKeyName(9, "Index_b.png");
            this.TreeViewFastImageList.Images.SetKeyName(10, "Index_g.png");
            this.TreeViewFastImageList.Images.SetKeyName(11, "dw_icon.png");
            this.TreeViewFastImageList.Images.SetKeyName(12, "Edit.png");
            this.TreeViewFastImageList.Images.SetKeyName(13, "nav_plain_red.png");
            this.TreeViewFastImageList.Images.SetKeyName(14, "SchemaG.png");
            this.TreeViewFastImageList.Images.SetKeyName(15, "CSV_16x16.jpg");
            this.TreeViewFastImageList.Images.SetKeyName(16, "Excel_16x16.jpg");
            this.TreeViewFastImageList.Images.SetKeyName(17, "GoogleSheet_16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(18, "MsAccess_16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(19, "MySQL16x16a.png");
            this.TreeViewFastImageList.Images.SetKeyName(20, "OData_16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(21, "ODBC_16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(22, "Oracle16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(23, "Postgres16x16.jpg");
            this.TreeViewFastImageList.Images.SetKeyName(24, "zDW_16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(25, "Postgres16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(26, "Oracle16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(27, "OData_16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(28, "ODBC_16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(29, "MySQL16x16a_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(30, "MsAccess_16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(31, "MS_SQL16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(32, "GoogleSheet_16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(33, "Excel_16x16a_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(34, "CSV_16x16_small.png");
            this.TreeViewFastImageList.Images.SetKeyName(35, "Freeze.png");
            this.TreeViewFastImageList.Images.SetKeyName(36, "TableFrozen.png");
            this.TreeViewFastImageList.Images.SetKeyName(37, "TableReplace.png");
            this.TreeViewFastImageList.Images.SetKeyName(38, "TableUpsert.png");
            this.TreeViewFastImageList.Images.SetKeyName(39, "TableAppend.png");
            this.TreeViewFastImageList.Images.SetKeyName(40, "TableAll_Edited.png");
            this.TreeViewFastImageList.Images.SetKeyName(41, "TableAppend_Edited.png");
            this.TreeViewFastImageList.Images.SetKeyName(42, "TableReplace_Edited.png");
            this.TreeViewFastImageList.Images.SetKeyName(43, "TableUpsert_Edited.png");
            this.TreeViewFastImageList.Images.SetKeyName(44, "SourceRemoteRefresh16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(45, "MariaDB16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(46, "MariaDB16x16_smaller.png");
            this.TreeViewFastImageList.Images.SetKeyName(47, "SQLite16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(48, "SQLite16x16_smaller.png");
            this.TreeViewFastImageList.Images.SetKeyName(49, "Clickup_16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(50, "change_to_view_16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(51, "TableAll_Progress.png");
            this.TreeViewFastImageList.Images.SetKeyName(52, "TableAppend_Progress.png");
            this.TreeViewFastImageList.Images.SetKeyName(53, "TableReplace_Progress.png");
            this.TreeViewFastImageList.Images.SetKeyName(54, "TableUpsert_Progress.png");
            this.TreeViewFastImageList.Images.SetKeyName(55, "pelvotor_objects_16x16b.png");
            this.TreeViewFastImageList.Images.SetKeyName(56, "t_sql_script_16x16b.png");
            this.TreeViewFastImageList.Images.SetKeyName(57, "help2.png");
            this.TreeViewFastImageList.Images.SetKeyName(58, "freeze_t-sql_script_16x16.png");
            this.TreeViewFastImageList.Images.SetKeyName(59, "ExcelOnline_16x16.png");
            // 
            // tvwSourceTables
            // 
            this.tvwSourceTables.ContextMenuStrip = this.MenuDataSource;
            this.tvwSourceTables.HotTracking = true;
            this.tvwSourceTables.Indent = 10;
            this.tvwSourceTables.Location = new System.Drawing.Point(11, 87);
            this.tvwSourceTables.Name = "tvwSourceTables";
            this.tvwSourceTables.ShowNodeToolTips = true;
            this.tvwSourceTables.Size = new System.Drawing.Size(234, 259);
            this.tvwSourceTables.TabIndex = 131;
            this.tvwSourceTables.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwSourceTables_BeforeExpand);
            this.tvwSourceTables.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwSourceTables_BeforeSelect);
            this.tvwSourceTables.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwSourceTables_AfterSelect);
            this.tvwSourceTables.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvwDWTables_NodeMouseClick);
            this.tvwSourceTables.DoubleClick += new System.EventHandler(this.tvwSourceTables_DoubleClick);
            this.tvwSourceTables.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvwSourceTables_KeyDown);
            this.tvwSourceTables.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ltable_KeyPress);
            // 
            // MenuDataSource
            // 
            this.MenuDataSource.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.MenuDataSource.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.refreshToolStripMenuItem,
            this.propertiesToolStripMenuItem,
            this.addTableToolStripMenuItem,
            this.synchronizeToolStripMenuItem});
            this.MenuDataSource.Name = "cmsDataSource";
            this.MenuDataSource.Size = new System.Drawing.Size(270, 136);
            this.MenuDataSource.Opening += new System.ComponentModel.CancelEventHandler(this.MenuDataSource_Opening);
            this.MenuDataSource.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmsDataSource_ItemClicked);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BGSheet,
            this.BMYSQL,
            this.BMS_Access,
            this.BMSExcel,
            this.BMSSQLServer,
            this.BOData,
            this.BODBC,
            this.BOracle,
            this.BPostgres,
            this.Btext});
            this.addToolStripMenuItem.Image = global::EvveRo.Properties.Resources.source_add;
            this.addToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.addToolStripMenuItem.Text = "Add Source";
            // 
            // BGSheet
            // 
            this.BGSheet.Image = global::EvveRo.Properties.Resources.GoogleSheet_16x16;
            this.BGSheet.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BGSheet.Name = "BGSheet";
            this.BGSheet.Size = new System.Drawing.Size(158, 24);
            this.BGSheet.Text = "Google Sheet";
            this.BGSheet.Click += new System.EventHandler(this.gSheetToolStripMenuItem_Click);
            // 
            // BMYSQL
            // 
            this.BMYSQL.Image = global::EvveRo.Properties.Resources.MySQL16x16;
            this.BMYSQL.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BMYSQL.Name = "BMYSQL";
            this.BMYSQL.Size = new System.Drawing.Size(158, 24);
            this.BMYSQL.Text = "MySql";
            this.BMYSQL.Click += new System.EventHandler(this.mysqlToolStripMenuItem_Click);
            // 
            // BMS_Access
            // 
            this.BMS_Access.Image = global::EvveRo.Properties.Resources.MsAccess_16x16;
            this.BMS_Access.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BMS_Access.Name = "BMS_Access";
            this.BMS_Access.Size = new System.Drawing.Size(158, 24);
            this.BMS_Access.Text = "MS Access";
            this.BMS_Access.Click += new System.EventHandler(this.accessToolStripMenuItem_Click);
            // 
            // BMSExcel
            // 
            this.BMSExcel.Image = global::EvveRo.Properties.Resources.Excel_16x16;
            this.BMSExcel.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BMSExcel.Name = "BMSExcel";
            this.BMSExcel.Size = new System.Drawing.Size(158, 24);
            this.BMSExcel.Text = "MS Excel";
            this.BMSExcel.Click += new System.EventHandler(this.msExcelToolStripMenuItem_Click);
            // 
            // BMSSQLServer
            // 
            this.BMSSQLServer.Image = global::EvveRo.Properties.Resources.SQL_16x16;
            this.BMSSQLServer.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BMSSQLServer.Name = "BMSSQLServer";
            this.BMSSQLServer.Size = new System.Drawing.Size(158, 24);
            this.BMSSQLServer.Text = "MS SQL Server";
            this.BMSSQLServer.Click += new System.EventHandler(this.msSQLServerToolStripMenuItem_Click);
            // 
            // BOData
            // 
            this.BOData.Image = global::EvveRo.Properties.Resources.OData_16x16;
            this.BOData.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BOData.Name = "BOData";
            this.BOData.Size = new System.Drawing.Size(158, 24);
            this.BOData.Text = "OData";
            this.BOData.Click += new System.EventHandler(this.oDataToolStripMenuItem_Click);
            // 
            // BODBC
            // 
            this.BODBC.Image = global::EvveRo.Properties.Resources.ODBC_16x16;
            this.BODBC.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BODBC.Name = "BODBC";
            this.BODBC.Size = new System.Drawing.Size(158, 24);
            this.BODBC.Text = "ODBC";
            this.BODBC.Click += new System.EventHandler(this.oDBCToolStripMenuItem_Click);
            // 
            // BOracle
            // 
            this.BOracle.Image = global::EvveRo.Properties.Resources.Oracle16x16;
            this.BOracle.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BOracle.Name = "BOracle";
            this.BOracle.Size = new System.Drawing.Size(158, 24);
            this.BOracle.Text = "Oracle";
            this.BOracle.Click += new System.EventHandler(this.oracleToolStripMenuItem_Click);
            // 
            // BPostgres
            // 
            this.BPostgres.Image = global::EvveRo.Properties.Resources.Postgres16x16;
            this.BPostgres.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.BPostgres.Name = "BPostgres";
            this.BPostgres.Size = new System.Drawing.Size(158, 24);
            this.BPostgres.Text = "Postgres";
            this.BPostgres.Click += new System.EventHandler(this.postgresToolStripMenuItem_Click);
            // 
            // Btext
            // 
            this.Btext.Image = global::EvveRo.Properties.Resources.CSV_16x16;
            this.Btext.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Btext.Name = "Btext";
            this.Btext.Size = new System.Drawing.Size(158, 24);
            this.Btext.Text = "Text (*.txt, *.csv)";
            this.Btext.Click += new System.EventHandler(this.textToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = global::EvveRo.Properties.Resources.source_delete;
            this.deleteToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.deleteToolStripMenuItem.Text = "Delete Source";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Image = global::EvveRo.Properties.Resources.source_refresh;
            this.refreshToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.refreshToolStripMenuItem.Text = "Refresh                          (F5)";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Image = global::EvveRo.Properties.Resources.source_properties;
            this.propertiesToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.propertiesToolStripMenuItem.Text = "Properties                     (Ctrl + I)";
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.bDsProperties_Click);
            // 
            // addTableToolStripMenuItem
            // 
            this.addTableToolStripMenuItem.Image = global::EvveRo.Properties.Resources.source_addtable;
            this.addTableToolStripMenuItem.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.addTableToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addTableToolStripMenuItem.Name = "addTableToolStripMenuItem";
            this.addTableToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.addTableToolStripMenuItem.Text = "Add Table to Target     (Double-Click)";
            this.addTableToolStripMenuItem.Click += new System.EventHandler(this.addTableToolStripMenuItem_Click);
            // 
            // synchronizeToolStripMenuItem
            // 
            this.synchronizeToolStripMenuItem.Image = global::EvveRo.Properties.Resources.source_remoterefresh;
            this.synchronizeToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.synchronizeToolStripMenuItem.Name = "synchronizeToolStripMenuItem";
            this.synchronizeToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.synchronizeToolStripMenuItem.Text = "Synchronize Views";
            this.synchronizeToolStripMenuItem.Click += new System.EventHandler(this.synchronizeToolStripMenuItem_Click);
            // 
            // lDWDisplay
            // 
            this.lDWDisplay.Location = new System.Drawing.Point(4, 38);
            this.lDWDisplay.Name = "lDWDisplay";
            this.lDWDisplay.Size = new System.Drawing.Size(959, 13);
            this.lDWDisplay.TabIndex = 184;
            this.lDWDisplay.Text = "Data Warehouse :  XXXXXXXXXXXXXXX";
            this.lDWDisplay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // toolTipBtn
            // 
            this.toolTipBtn.AutoPopDelay = 5000;
            this.toolTipBtn.InitialDelay = 500;
            this.toolTipBtn.ReshowDelay = 100;
            this.toolTipBtn.UseAnimation = false;
            // 
            // MenuPath
            // 
            this.MenuPath.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.MenuPath.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PathApp,
            this.PathWork});
            this.MenuPath.Name = "MenuPath";
            this.MenuPath.Size = new System.Drawing.Size(176, 48);
            // 
            // PathApp
            // 
            this.PathApp.Name = "PathApp";
            this.PathApp.Size = new System.Drawing.Size(175, 22);
            this.PathApp.Text = "ETL+ App Folder";
            this.PathApp.Click += new System.EventHandler(this.PathApp_Click);
            // 
            // PathWork
            // 
            this.PathWork.Name = "PathWork";
            this.PathWork.Size = new System.Drawing.Size(175, 22);
            this.PathWork.Text = "ETL+ Working Files";
            this.PathWork.Click += new System.EventHandler(this.PathWork_Click);
            // 
            // bwMain
            // 
            this.bwMain.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwMain_DoWork);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Visible = true;
            // 
            // DSMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.Form_Close;
            this.ClientSize = new System.Drawing.Size(967, 769);
            this.Controls.Add(this.pback);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "DSMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Extract, Transform, and Load (ETL)";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DSMainFormClosing);
            this.Load += new System.EventHandler(this.DSMain_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form2_KeyDown);
            this.MouseLeave += new System.EventHandler(this.DSMain_MouseLeave);
            this.Resize += new System.EventHandler(this.DSMain_Resize);
            this.pLoadtypeM.ResumeLayout(false);
            this.pLTControls.ResumeLayout(false);
            this.pLTControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            this.MenuTargetTable.ResumeLayout(false);
            this.PLoadType.ResumeLayout(false);
            this.PLoadType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.Ptblprev.ResumeLayout(false);
            this.Ptblprev.PerformLayout();
            this.fLogType.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ReportLines)).EndInit();
            this.pBtsTable.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.pBtsDSource.ResumeLayout(false);
            this.MenuDsBtnAdd.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.pLtype.ResumeLayout(false);
            this.pExpBtn.ResumeLayout(false);
            this.pback.ResumeLayout(false);
            this.pback.PerformLayout();
            this.FootPanel.ResumeLayout(false);
            this.MenuDataSource.ResumeLayout(false);
            this.MenuPath.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Dispose
        /// <summary>
        /// components holds the menus, image list, tooltip and notify icon, which were built with
        /// it as their container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // False means the call came from the finalizer, so only the base class is
                // released.
                if (disposing)
                {
                    // dispose managed resources
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                // Exceptions raised while disposing are swallowed so closing the form never fails.
                base.Dispose(disposing);
            }
            catch (System.Exception)
            {
                // ignored
            }
        }
        #endregion
    }
}
