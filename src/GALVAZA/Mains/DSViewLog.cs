/*
 * Shows the ETL log of the currently selected entity in a read-only grid, reading from the
 * metadata database named by MainConnector and Default settings. The Load event and a click on
 * either radio button run LoadLogGrid, which calls GetLogData, rebinds the grid from scratch and
 * sets column widths by how many columns came back. The refresh button and the timer tick call
 * FastLogPreview, which only swaps in fresh data. GetLogData builds one SQL batch whose shape
 * depends on the rLogSummary radio and on Default.DSADMMODE, capped by the ReportLines value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.Data;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX;



namespace EvveRo.GALVAZA.Mains
{
   public class DSViewLog : Form
   {
      #region "Form Methods"
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
      /// <summary>
      /// Read-only grid that LoadLogGrid rebuilds and FastLogPreview rebinds; its column layout
      /// depends on which query produced the current table.
      /// </summary>
      private System.Windows.Forms.DataGridView PreviewShow;
      private System.Windows.Forms.Label LogTitle;
      private System.Windows.Forms.Label lResale;
      private System.Windows.Forms.Label Ptblprev;
      private System.Windows.Forms.RadioButton rLogStats;
      private System.Windows.Forms.RadioButton rLogSummary;
      /// <summary>
      /// Row cap for the query, between 100 and 10000 in steps of 500, starting at 1000; GetLogData
      /// turns it into a "Top N" clause.
      /// </summary>
      private System.Windows.Forms.NumericUpDown ReportLines;
      private System.Windows.Forms.Label lRowsRetrieved;
      private System.Windows.Forms.Button bRefresh;
      private System.Windows.Forms.Label lVersion;
      /// <summary>
      /// Fires every 2000 ms while enabled and runs FastLogPreview on each tick.
      /// </summary>
      private System.Windows.Forms.Timer timerRefresh;
      private TableLayoutPanel tableLayoutPanel2;

      /// <summary>
      /// Differs from the parameterless constructor only by calling RedrawMain, which replaces the
      /// designer's CenterParent start position with CenterScreen.
      /// </summary>
      public DSViewLog(int x, int y)
      {
         InitializeComponent();
         SetSize();
         RedrawMain();
      }

      public DSViewLog()
      {
         InitializeComponent();
         SetSize();
      }

      #endregion"Form Methods"

      #region "Set Parameters"
      private void RedrawMain()
      {
         StartPosition = FormStartPosition.CenterScreen;
      }

      /// <summary>
      /// Starts at 1124x600 and shrinks each side independently to the working area minus 100; on a
      /// 1024x768 working area the height 600 fits under 668 but the width becomes 924, giving
      /// 924x600.
      /// </summary>
      private void SetSize()
      {
         Size = new Size(1124, 600);

         if ((Screen.PrimaryScreen.WorkingArea.Height - 100) < this.Size.Height)
         {
            this.Size = new Size(this.Size.Width, Screen.PrimaryScreen.WorkingArea.Height - 100);
         }

         if ((Screen.PrimaryScreen.WorkingArea.Width - 100) < this.Size.Width)
         {
            this.Size = new Size(Screen.PrimaryScreen.WorkingArea.Width - 100, this.Size.Height);
         }
      }

      #endregion "Set Parameters"


      private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
      {
         // Stops the grid from throwing when a cell value cannot be formatted, so one bad value
         // does not interrupt display of the log.
         e.ThrowException = false;
      }

      #region "Form Events"
      /// <summary>
      /// Also wired to both radio buttons' Click events, so switching between ETL Log and Table
      /// Stats reruns the full load.
      /// </summary>
      private void DSViewLog_Load(object sender, EventArgs e)
      {
         LoadLogGrid();
      }

      private void LoadLogGrid()
      {
         // With no entity key selected there is nothing to query, so the form is closed.
         if (string.IsNullOrEmpty(Default.vEntity_Key))
         {
            Close();
         }

         LogTitle.Text = Default.vEntity_EntityID;
         Text = "ETL+ Log " + Default.vEntity_EntityID;

         lVersion.Text = Default.gAppCnstETLTopVrsn;
         try
         {
            System.Data.DataTable vData = GetLogData();

            // Clears the old binding, rows and columns first, because the two queries return
            // different column sets and the index-based sizing below must see only the new table's
            // columns.
            PreviewShow.DataSource = null;
            PreviewShow.Rows.Clear();
            PreviewShow.Columns.Clear();
            PreviewShow.Refresh();
            PreviewShow.BackgroundColor = Color.White;
            PreviewShow.RowHeadersVisible = false;
            PreviewShow.Visible = true;

            // Attach DataError handler
            PreviewShow.DataError += new DataGridViewDataErrorEventHandler(DataGridView_DataError);
            PreviewShow.DataSource = vData;

            // Column 0 is GSort, the raw timestamp both queries select first for sorting; it is
            // hidden.
            PreviewShow.Columns[0].Visible = false;
            if (PreviewShow.Columns.Count > 0)
            {
               // Ten columns is the ETL log query in admin mode: GSort, Index, DateTime, Steps,
               // Source Error, Job ID, Result Type, Process ID, Entity Key, Device/User Name.
               if (PreviewShow.Columns.Count == 10)
               {
                  PreviewShow.Columns[1].Width = 50;
                  PreviewShow.Columns[2].Width = 170;
                  PreviewShow.Columns[3].Width = 700;
                  PreviewShow.Columns[4].Width = 700;
                  PreviewShow.Columns[5].Width = 70;
                  PreviewShow.Columns[6].Width = 70;
                  PreviewShow.Columns[7].Width = 80;
                  PreviewShow.Columns[8].Width = 70;
                  PreviewShow.Columns[9].Width = 300;
                  PreviewShow.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[6].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[8].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
               }
               else if (PreviewShow.Columns.Count == 7)
               {
                  // Seven columns is the ETL log query outside admin mode: GSort, Index, DateTime,
                  // Steps, Job ID, Result Type, Process ID.
                  PreviewShow.Columns[1].Width = 50;
                  PreviewShow.Columns[2].Width = 170;
                  PreviewShow.Columns[3].Width = 700;
                  PreviewShow.Columns[4].Width = 100;
                  PreviewShow.Columns[5].Width = 100;
                  PreviewShow.Columns[6].Width = 170;
                  PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  if (Default.DSADMMODE)
                  {
                     PreviewShow.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  }
                  PreviewShow.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
               }
               else if (PreviewShow.Columns.Count == 13)
               {
                  // Thirteen columns is the Table Stats query, whose numeric row counts from
                  // Seconds onward are right-aligned.
                  PreviewShow.Columns[1].Width = 50;
                  PreviewShow.Columns[2].Width = 170;
                  PreviewShow.Columns[3].Width = 320;
                  PreviewShow.Columns[4].Width = 65;
                  PreviewShow.Columns[5].Width = 100;
                  PreviewShow.Columns[6].Width = 170;
                  PreviewShow.Columns[7].Width = 100;
                  PreviewShow.Columns[8].Width = 100;
                  PreviewShow.Columns[9].Width = 100;
                  PreviewShow.Columns[10].Width = 100;
                  PreviewShow.Columns[4].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[11].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[8].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[9].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[10].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[12].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                  PreviewShow.Columns[11].Width = 100;
                  PreviewShow.Columns[12].Width = 100;
                  PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
               }
               // The title labels are shown only when the query returned at least one column.
               LogTitle.Visible = true;
               Ptblprev.Visible = true;
            }

         }
         catch (Exception ex)
         {
            // Any failure in the query or the column setup is shown as a warning box instead of
            // being raised.
            MessageBox.Show("Log generation failed[" + DSToolkitBase.LineNumber(160)
               + "]: " + DSConstantArea.gAppCstLineSkip + ex.Message, Text.ToString(),
               MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
         }

         Cursor = Cursors.Default;

      }

      /// <summary>
      /// Opens a new connection on each call, runs the whole batch and returns the first result
      /// set; the connection is disposed when the using block ends.
      /// </summary>
      private DataTable GetLogData()
      {
         DataTable dtResultTable = new DataTable();


         using (var conn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
         {
            string vSQL = string.Empty;
            conn.Open();
            // The footnote label is refreshed on every data fetch, whichever caller triggered it.
            lResale.Text = Default.sInterface_footnote.ToString().Trim();

            string vFilter = string.Empty;
            // With the default ReportLines value this yields "Top 1000", which is spliced into the
            // final SELECT of either query.
            string vRowsModifier = "Top " + this.ReportLines.Value.ToString();
            string kqd = string.Empty;



            // @MarkKey1 and @MarkKey2 receive the lowest and highest log key for the entity, and
            // later statements limit rows to that key range.
            vSQL = "\r\n                            " +
               "Declare @MarkKey1 int = 0, @MarkKey2 int = 0, @Entity_Key int = @pEntityKey ;";
            // Table Stats: numbers the distinct ProcessRunIDs newest first, and the join keeps
            // only runs numbered below 50, i.e. the 49 newest, before the Top cap is applied.
            if (this.rLogSummary.Checked)
            {
               vSQL +=
                     "\r\n" +
                     "\t\t\t\t\t\t\tSELECT @MarkKey1 = min(zLog_TableStats_Key), @MarkKey2 = max(zLog_TableStats_Key) \r\n" +
                     "\t\t\t\t\t\t\t\tFROM [zLog_TableStats] WITH (NOLOCK) \r\n" +
                     "\t\t\t\t\t\t\t\t\tWhere Entity_Key = @Entity_Key " + vFilter + ";\r\n" +
                     "                            \r\n" +
                     "\t\t\t\t\t\t\tWith ProcessRunIDG as \r\n" +
                     "\t\t\t\t\t\t\t\t\t(Select distinct ProcessRunID \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tFROM [zLog_TableStats] WITH (NOLOCK) \r\n" +
                     "\t\t\t\t\t\t\t\t\t\t\tWhere Entity_Key = @Entity_Key and (zLog_TableStats_Key BETWEEN @MarkKey1 AND @MarkKey2)), \r\n" +
                     "                                 ProcessRunID as \r\n" +
                     "\t\t\t\t\t\t\t\t\t(Select ProcessRunID, ROW_NUMBER() OVER(ORDER BY ProcessRunID desc) AS [Index] \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tFrom ProcessRunIDG)\r\n" +
                     "                           \r\n" +
                     "\t\t\t\t\t\t\tSELECT " + vRowsModifier + " [DTBegin] AS GSort ,ROW_NUMBER() OVER(ORDER BY A.ProcessRunID desc, zLog_TableStats_Key desc) AS [Index], \r\n" +
                     "\t\t\t\t\t\t\t\t\tformat([DTBegin], 'yyyy-MM-dd   hh:mm:ss tt ') + @pTimeZoneLabel  as [DTBegin], [TableName],\r\n" +
                     "\t\t\t\t\t\t\t\t\tdatediff(second,[DTBegin],[DTEnd]) [Seconds],[RowsInserted] as [Rows Loaded],[RefreshCriteria] as [Load Type],\r\n" +
                     "\t\t\t\t\t\t\t\t\tcoalesce([RowsBefore],0) as [Rows Before],coalesce([RowsDeleted],0) as [Rows Deleted],\r\n" +
                     "\t\t\t\t\t\t\t\t\tcoalesce([RowsKept],0) as [Rows Kept],coalesce([RowsUpdated],0)  as [Rows Updated],\r\n" +
                     "\t\t\t\t\t\t\t\t\tcoalesce([RowsAfter],0) as [Rows After],ltrim(A.[ProcessRunID]) as [Process ID]\r\n" +
                     "                                  FROM [zLog_TableStats] A WITH (NOLOCK) \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tINNER JOIN ProcessRunID AS B\r\n" +
                     "\t\t\t\t\t\t\t\t\t\t\t ON A.ProcessRunID = B.ProcessRunID and B.[Index] < 50 \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tWhere Entity_Key = @Entity_Key and \r\n" +
                     "\t\t\t\t\t\t\t\t\t\t\t(zLog_TableStats_Key BETWEEN @MarkKey1 AND @MarkKey2) \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tOrder by [Index];";
            }
            else
            {
               // ETL log: same key-range step, against the log table whose name comes from
               // Default.vMetaDataSystem_zLog_ETLName.
               vSQL +=
                     string.Format("\r\n                            " +
                     "SELECT @MarkKey1 = min(zLog_ETL_Key), @MarkKey2 = max(zLog_ETL_Key) \r\n" +
                     "\t\t\t\t\t\t\t\t\tFROM{0} WITH (NOLOCK) \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tWhere Entity_Key = @Entity_Key \r\n" +
                     "\t\t\t\t\t\t\t\t\t\t  {1};",
                Default.vMetaDataSystem_zLog_ETLName, vFilter);
               // Numbers the entity's distinct runs newest first as SB for the join below.
               vSQL +=
                     $"\r\n                                " +
                     "With ProcessRunIDG as \r\n" +
                     "\t\t\t\t\t\t\t\t\t(Select distinct ProcessRunID \r\n" +
                     $"\t\t\t\t\t\t\t\t\t\tFROM {Default.vMetaDataSystem_zLog_ETLName} WITH (NOLOCK) \r\n" +
                     "\t\t\t\t\t\t\t\t\t\t\tWhere Entity_Key = @Entity_Key and (zLog_ETL_Key BETWEEN @MarkKey1 AND @MarkKey2)), \r\n" +
                     "                                     ProcessRunID as \r\n" +
                     "\t\t\t\t\t\t\t\t\t(Select ProcessRunID, ROW_NUMBER() OVER(ORDER BY ProcessRunID desc) AS SB \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tFrom ProcessRunIDG) ";
               // Placeholders {3} and {4} take the row cap and the time zone parameter name; the
               // CASE indents Steps by ResultType, ten spaces for 1, three for 2, six otherwise.
               // Index orders newest run first and, within a run, by log key and time.
               vSQL +=
                     string.Format("\r\n                            SELECT {3} [DateTime] AS GSort, ROW_NUMBER() OVER(ORDER BY A.ProcessRunID desc, zLog_ETL_Key, DateTime) AS [Index],\r\n" +
                     "\t\t\t\t\t\t\t\t\t format([DateTime_UI], 'yyyy-MM-dd   hh:mm:ss tt ') + {4}  as DateTime,\r\n" +
                     "\t\t\t\t\t\t\t\t\t CASE ResultType \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tWHEN  {5} THEN '          ' \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tWHEN  {6} THEN '   ' \r\n" +
                     "\t\t\t\t\t\t\t\t\t\tELSE '      ' END + ltrim([Desc])  as [Steps] ,", Default.vMetaDataSystem_zLog_ETLName, vFilter, Default.vMetaDataSystem_zLog_ETLName, vRowsModifier, "@pTimeZoneLabel",
                    1, 2);
               // Admin mode adds Source Error, Entity Key and Device/User Name, giving ten columns
               // instead of seven; LoadLogGrid's width setup relies on those counts, so changing
               // this list means changing it too.
               if (Default.DSADMMODE)
                  vSQL +=
                         "\r\n\t\t\t\t\t\t\t\t\t[SourceError] as [Source Error] ,CASE WHEN [Job_Key] > 0 THEN str([Job_Key])  ELSE '' END AS [Job ID] ,\r\n" +
                         "\t\t\t\t\t\t\t\t\t[ResultType] as [Result Type] ,A.[ProcessRunID] as [Process ID],[Entity_Key] as  [Entity Key] ,\r\n" +
                         "\t\t\t\t\t\t\t\t\t[DeviceUserName] as  [Device/User Name] ";
               else
                  vSQL +=
                         "\r\n\t\t\t\t\t\t\t\t\tCASE WHEN [Job_Key] > 0 THEN str([Job_Key])  ELSE '' END AS [Job ID] ,\r\n" +
                         "\t\t\t\t\t\t\t\t\t[ResultType] as [Result Type] ,\r\n" +
                         "\t\t\t\t\t\t\t\t\tA.[ProcessRunID] as [Process ID] ";
               // Only rows with ResultType up to 6 are returned, ordered by the Index computed
               // above.
               vSQL +=
                     string.Format("\r\n\t\t\t\t\t\t\t\t\tFROM {0} A WITH (NOLOCK)\r\n" +
                     "\t\t\t\t\t\t\t\t\t\t INNER JOIN ProcessRunID AS B \r\n" +
                     "\t\t\t\t\t\t\t\t\t\t\tON A.ProcessRunID = B.ProcessRunID  {1} \r\n" +
                     "\t\t\t\t\t\t\t\t\t\t\t\t Where Entity_Key = @Entity_Key and ResultType <=  {2} order by [Index]", Default.vMetaDataSystem_zLog_ETLName, kqd, 6);
            }

            // Before either query runs, rows of this entity with no DateTime_UI get DateTime
            // shifted by vEntity_TimeZone minutes; with -300, 14:00 becomes 09:00. The update must
            // precede the ETL SELECT, which formats DateTime_UI.
            vSQL = string.Format("\r\n" +
               "\t\t\t\t{0}\r\n" +
               "                UPDATE {1}\r\n" +
               "\t\t\t\t\t  SET [DateTime_UI] = DATEADD(MINUTE,{2},[DateTime]) \r\n" +
               "\t\t\t\t\t\t  WHERE [DateTime_UI] is null and Entity_Key = {3} ;\r\n" +
               "\t\t\t\t{4};",
               DSConstantArea.SQLDATEFORMAT, Default.vMetaDataSystem_zLog_ETLName, Default.vEntity_TimeZone, "@pEntityKey",
               vSQL);

            SqlCommand GetLogGrid = new SqlCommand(vSQL, conn);
            // A null entity key is sent as DBNull, and a null time zone label as an empty string
            // that is appended to each formatted time.
            GetLogGrid.Parameters.AddWithValue("@pEntityKey", (object)Default.vEntity_Key ?? DBNull.Value);
            GetLogGrid.Parameters.AddWithValue("@pTimeZoneLabel", (object)Default.vEntity_TimeZoneLabel?.ToString() ?? string.Empty);
            // Zero removes the command timeout, so a slow log query waits rather than failing.
            GetLogGrid.CommandTimeout = 0;
            using (SqlDataAdapter sqldata = new SqlDataAdapter(GetLogGrid))
            {
               // The UPDATE and the variable-assigning SELECTs return no result sets, so the final
               // SELECT is the table Fill loads.
               sqldata.Fill(dtResultTable);
            }
         }
         return dtResultTable;
      }



      private void DSViewLog_Resize(object sender, EventArgs e)
      {
         // Keeps the version label near the right edge: at width 1124, n is 1112 and the label's X
         // is 975.
         int n = Size.Width - 12;
         lVersion.Location = new Point(n - 137, lVersion.Location.Y);
      }

      private void DSViewLog_Shown(object sender, EventArgs e)
      {
         // Runs after the start position has been applied, offsetting the window 50 pixels right
         // and down.
         Location = new Point(Location.X + 50, Location.Y + 50);
      }
      private void timerRefresh_Tick(object sender, EventArgs e)
      {
         FastLogPreview();
      }

      /// <summary>
      /// Swaps in fresh data only, without the clearing and column sizing LoadLogGrid does, and
      /// reports failures in its own warning box.
      /// </summary>
      private void FastLogPreview()
      {
         try
         {
            System.Data.DataTable vData = GetLogData();

            PreviewShow.DataSource = vData;
         }
         catch (Exception ex)
         {
            MessageBox.Show("Log generation failed: " + DSConstantArea.gAppCstLineSkip + ex.Message, Text.ToString(),
               MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
         }

      }

      private void bRefresh_Click(object sender, EventArgs e)
      {
         FastLogPreview();
      }
      #endregion

      private void rLogSummary_CheckedChanged(object sender, EventArgs e)
      {

      }

      protected override void Dispose(bool disposing)
      {
         // Disposes the designer components container, which holds the refresh timer.
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Designer layout: a three-row outer table with a 55-pixel header, the grid filling the
      /// middle and a 40-pixel footer. The header's right panel holds the row cap, refresh button,
      /// both view radios and the version label.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
         DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSViewLog));
         this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
         this.lVersion = new System.Windows.Forms.Label();
         this.rLogStats = new System.Windows.Forms.RadioButton();
         this.rLogSummary = new System.Windows.Forms.RadioButton();
         this.ReportLines = new System.Windows.Forms.NumericUpDown();
         this.lRowsRetrieved = new System.Windows.Forms.Label();
         this.bRefresh = new System.Windows.Forms.Button();
         this.PreviewShow = new System.Windows.Forms.DataGridView();
         this.LogTitle = new System.Windows.Forms.Label();
         this.lResale = new System.Windows.Forms.Label();
         this.Ptblprev = new System.Windows.Forms.Label();
         this.timerRefresh = new System.Windows.Forms.Timer(this.components);
         this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
         this.tableLayoutPanel1.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.ReportLines)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).BeginInit();
         this.tableLayoutPanel2.SuspendLayout();
         this.SuspendLayout();
         // 
         // tableLayoutPanel1
         // 
         this.tableLayoutPanel1.ColumnCount = 3;
         this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
         this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
         this.tableLayoutPanel1.Controls.Add(this.PreviewShow, 0, 1);
         this.tableLayoutPanel1.Controls.Add(this.LogTitle, 0, 0);
         this.tableLayoutPanel1.Controls.Add(this.lResale, 0, 2);
         this.tableLayoutPanel1.Controls.Add(this.Ptblprev, 1, 0);
         this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 2, 0);
         this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
         this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
         this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
         this.tableLayoutPanel1.Name = "tableLayoutPanel1";
         this.tableLayoutPanel1.RowCount = 3;
         this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
         this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
         this.tableLayoutPanel1.Size = new System.Drawing.Size(800, 450);
         this.tableLayoutPanel1.TabIndex = 1;
         // 
         // lVersion
         // 
         this.tableLayoutPanel2.SetColumnSpan(this.lVersion, 2);
         this.lVersion.Dock = System.Windows.Forms.DockStyle.Right;
         this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.lVersion.Location = new System.Drawing.Point(203, 27);
         this.lVersion.Name = "lVersion";
         this.lVersion.Size = new System.Drawing.Size(114, 28);
         this.lVersion.TabIndex = 189;
         this.lVersion.Text = "Version";
         this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         // 
         // rLogStats
         // 
         this.rLogStats.BackColor = System.Drawing.SystemColors.Control;
         this.rLogStats.CheckAlign = System.Drawing.ContentAlignment.TopCenter;
         this.rLogStats.Checked = true;
         this.tableLayoutPanel2.SetColumnSpan(this.rLogStats, 2);
         this.rLogStats.Dock = System.Windows.Forms.DockStyle.Left;
         this.rLogStats.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.rLogStats.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.rLogStats.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.rLogStats.Location = new System.Drawing.Point(40, 27);
         this.rLogStats.Margin = new System.Windows.Forms.Padding(0);
         this.rLogStats.Name = "rLogStats";
         this.rLogStats.Size = new System.Drawing.Size(80, 28);
         this.rLogStats.TabIndex = 148;
         this.rLogStats.TabStop = true;
         this.rLogStats.Text = "ETL Log";
         this.rLogStats.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
         this.rLogStats.UseVisualStyleBackColor = false;
         this.rLogStats.Click += new System.EventHandler(this.DSViewLog_Load);
         // 
         // rLogSummary
         // 
         this.rLogSummary.BackColor = System.Drawing.SystemColors.Control;
         this.rLogSummary.CheckAlign = System.Drawing.ContentAlignment.TopCenter;
         this.tableLayoutPanel2.SetColumnSpan(this.rLogSummary, 2);
         this.rLogSummary.Dock = System.Windows.Forms.DockStyle.Left;
         this.rLogSummary.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.rLogSummary.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.rLogSummary.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.rLogSummary.Location = new System.Drawing.Point(120, 27);
         this.rLogSummary.Margin = new System.Windows.Forms.Padding(0);
         this.rLogSummary.Name = "rLogSummary";
         this.rLogSummary.Size = new System.Drawing.Size(80, 28);
         this.rLogSummary.TabIndex = 147;
         this.rLogSummary.Text = "Table Stats";
         this.rLogSummary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
         this.rLogSummary.UseVisualStyleBackColor = false;
         this.rLogSummary.CheckedChanged += new System.EventHandler(this.rLogSummary_CheckedChanged);
         this.rLogSummary.Click += new System.EventHandler(this.DSViewLog_Load);
         // 
         // ReportLines
         // 
         this.tableLayoutPanel2.SetColumnSpan(this.ReportLines, 2);
         this.ReportLines.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
         this.ReportLines.Location = new System.Drawing.Point(3, 3);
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
         this.ReportLines.Size = new System.Drawing.Size(74, 20);
         this.ReportLines.TabIndex = 188;
         this.ReportLines.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
         // 
         // lRowsRetrieved
         // 
         this.tableLayoutPanel2.SetColumnSpan(this.lRowsRetrieved, 3);
         this.lRowsRetrieved.Dock = System.Windows.Forms.DockStyle.Left;
         this.lRowsRetrieved.Location = new System.Drawing.Point(80, 0);
         this.lRowsRetrieved.Margin = new System.Windows.Forms.Padding(0);
         this.lRowsRetrieved.Name = "lRowsRetrieved";
         this.lRowsRetrieved.Size = new System.Drawing.Size(87, 27);
         this.lRowsRetrieved.TabIndex = 187;
         this.lRowsRetrieved.Text = "Rows Retrieved";
         this.lRowsRetrieved.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // bRefresh
         // 
         this.bRefresh.Dock = System.Windows.Forms.DockStyle.Fill;
         this.bRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
         this.bRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
         this.bRefresh.ForeColor = System.Drawing.SystemColors.Control;
         this.bRefresh.Image = global::EvveRo.Properties.Resources.source_refresh;
         this.bRefresh.Location = new System.Drawing.Point(0, 27);
         this.bRefresh.Margin = new System.Windows.Forms.Padding(0);
         this.bRefresh.Name = "bRefresh";
         this.bRefresh.Size = new System.Drawing.Size(40, 28);
         this.bRefresh.TabIndex = 149;
         this.bRefresh.TextAlign = System.Drawing.ContentAlignment.TopCenter;
         this.bRefresh.UseVisualStyleBackColor = true;
         this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);
         // 
         // PreviewShow
         // 
         this.PreviewShow.AllowUserToAddRows = false;
         this.PreviewShow.AllowUserToDeleteRows = false;
         dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightGray;
         this.PreviewShow.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
         this.PreviewShow.BackgroundColor = System.Drawing.SystemColors.ScrollBar;
         dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
         dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
         dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
         dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
         dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
         this.PreviewShow.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
         this.PreviewShow.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.tableLayoutPanel1.SetColumnSpan(this.PreviewShow, 3);
         this.PreviewShow.Dock = System.Windows.Forms.DockStyle.Fill;
         this.PreviewShow.GridColor = System.Drawing.SystemColors.ControlLight;
         this.PreviewShow.Location = new System.Drawing.Point(2, 57);
         this.PreviewShow.Margin = new System.Windows.Forms.Padding(2);
         this.PreviewShow.Name = "PreviewShow";
         this.PreviewShow.ReadOnly = true;
         this.PreviewShow.RowHeadersWidth = 51;
         this.PreviewShow.RowTemplate.Height = 24;
         this.PreviewShow.Size = new System.Drawing.Size(796, 351);
         this.PreviewShow.TabIndex = 0;
         // 
         // LogTitle
         // 
         this.LogTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this.LogTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.LogTitle.Location = new System.Drawing.Point(2, 33);
         this.LogTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
         this.LogTitle.Name = "LogTitle";
         this.LogTitle.Size = new System.Drawing.Size(314, 22);
         this.LogTitle.TabIndex = 1;
         this.LogTitle.Text = "Title";
         // 
         // lResale
         // 
         this.lResale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this.tableLayoutPanel1.SetColumnSpan(this.lResale, 2);
         this.lResale.Location = new System.Drawing.Point(2, 413);
         this.lResale.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
         this.lResale.Name = "lResale";
         this.lResale.Size = new System.Drawing.Size(476, 37);
         this.lResale.TabIndex = 0;
         this.lResale.Text = "lResale";
         // 
         // Ptblprev
         // 
         this.Ptblprev.AutoSize = true;
         this.Ptblprev.Dock = System.Windows.Forms.DockStyle.Fill;
         this.Ptblprev.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.Ptblprev.Location = new System.Drawing.Point(322, 0);
         this.Ptblprev.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
         this.Ptblprev.Name = "Ptblprev";
         this.Ptblprev.Size = new System.Drawing.Size(156, 55);
         this.Ptblprev.TabIndex = 2;
         this.Ptblprev.Text = "ETL+ Log";
         this.Ptblprev.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
         // 
         // timerRefresh
         // 
         this.timerRefresh.Interval = 2000;
         this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
         // 
         // tableLayoutPanel2
         // 
         this.tableLayoutPanel2.ColumnCount = 7;
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
         this.tableLayoutPanel2.Controls.Add(this.rLogSummary, 3, 1);
         this.tableLayoutPanel2.Controls.Add(this.rLogStats, 1, 1);
         this.tableLayoutPanel2.Controls.Add(this.lVersion, 5, 1);
         this.tableLayoutPanel2.Controls.Add(this.bRefresh, 0, 1);
         this.tableLayoutPanel2.Controls.Add(this.ReportLines, 0, 0);
         this.tableLayoutPanel2.Controls.Add(this.lRowsRetrieved, 2, 0);
         this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Right;
         this.tableLayoutPanel2.Location = new System.Drawing.Point(480, 0);
         this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
         this.tableLayoutPanel2.Name = "tableLayoutPanel2";
         this.tableLayoutPanel2.RowCount = 2;
         this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
         this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
         this.tableLayoutPanel2.Size = new System.Drawing.Size(320, 55);
         this.tableLayoutPanel2.TabIndex = 53;
         // 
         // DSViewLog
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(800, 450);
         this.Controls.Add(this.tableLayoutPanel1);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.Name = "DSViewLog";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "PelvoTor ETL Plus - Log";
         this.Load += new System.EventHandler(this.DSViewLog_Load);
         this.Shown += new System.EventHandler(this.DSViewLog_Shown);
         this.Resize += new System.EventHandler(this.DSViewLog_Resize);
         this.tableLayoutPanel1.ResumeLayout(false);
         this.tableLayoutPanel1.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.ReportLines)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.PreviewShow)).EndInit();
         this.tableLayoutPanel2.ResumeLayout(false);
         this.ResumeLayout(false);

      }
   }

}
