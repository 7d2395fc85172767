/*
 * Shows the ETL log or the per-table load statistics for the current entity in a read-only grid.
 * Form load and clicks on either radio button run LoadLogGrid, which gets a table from GetLogData
 * and then sets column widths and alignment based on how many columns came back. GetLogData builds
 * one SQL batch from the selected radio button, the row limit, admin mode and an optional extra
 * filter, and fills a DataTable from it. The refresh button and the timer rebind fresh data
 * without redoing the layout. The search box either runs the query again with a J#, P# or T#
 * filter or steps through the grid rows, keeping its place in a static index.
 */
#region USING - directives

using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;

#endregion USING - directives

namespace EvveRo.GALVAZA.Mains
{
    public partial class DSViewLog : Form
    {
        /// <summary>
        /// SetSize runs after InitializeComponent so that its size replaces the designer's 800x450
        /// client size.
        /// </summary>
        public DSViewLog()
        {
            InitializeComponent();
            SetSize();
        }

        // set initial dimensions for the Log screen
        private void SetSize()
        {
            // start with default width & height
            Size = new Size(1124, 600);
            // shrink to fit in screen if resolution is lower (e.g. 1024x600)
            if (Screen.PrimaryScreen.WorkingArea.Height - 100 < Size.Height)
            {
                Size = new Size(Size.Width, Screen.PrimaryScreen.WorkingArea.Height - 100); // 100 allows for the window border and title bar, plus some space at the bottom
            }
            // Width is checked on its own, after height. For example, a working area 1024 wide
            // gives 924 < 1124, so the width becomes 924 and the height set above is kept.
            if (Screen.PrimaryScreen.WorkingArea.Width - 100 < Size.Width)
            {
                Size = new Size(Screen.PrimaryScreen.WorkingArea.Width - 100, Size.Height);
            }
        }

        /// <summary>
        /// LoadLogGrid attaches this handler to the grid. Setting ThrowException to false stops the
        /// grid from raising the exception for a cell value it cannot format or parse.
        /// </summary>
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Just skip the Message no need to show it to the user
            e.ThrowException = false;
        }

        /// <summary>
        /// Load ETL Log, that has info regarding to each step of the processes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DSViewLog_Load(object sender, EventArgs e)
        {
            // The designer also wires both radio buttons' Click events to this handler, so
            // switching between ETL Log and Table Stats rebuilds the grid from scratch.
            LoadLogGrid();
        }

        // load the DSLog grid with data
        private void LoadLogGrid()
        {
            // GetLogData puts vEntity_Key straight into the SQL text, so with no key there is
            // nothing to query and the form closes itself.
            if (string.IsNullOrEmpty(Default.vEntity_Key))
            {
                Close();
                return;
            }

            LogTitle.Text = Default.vEntity_EntityID;
            Text = "ETL+ Log " + Default.vEntity_EntityID;
            lVersion.Text = Default.gAppCnstETLTopVrsn;
            try
            {
                // The data is fetched before the grid is cleared. If the fetch fails, GetLogData
                // has already shown its own message and returns an empty table.
                DataTable dataTable = GetLogData();
                // Unbinding first lets Rows.Clear and Columns.Clear run, because a bound grid's
                // rows cannot be cleared directly. Clearing also drops the widths set for the
                // previous log type.
                PreviewShow.DataSource = null;
                PreviewShow.Rows.Clear();
                PreviewShow.Columns.Clear();
                PreviewShow.Refresh();
                PreviewShow.BackgroundColor = Color.White;
                PreviewShow.RowHeadersVisible = false;
                PreviewShow.Visible = true;
                PreviewShow.DataError += DataGridView_DataError;
                PreviewShow.DataSource = dataTable;
                PreviewShow.Columns[0].Visible = false;  // do not need to see all the fields returned (hide GlobalSort column)
                if (PreviewShow.Columns.Count > 0)
                {
                    // set widths depending upon the type of log
                    if (PreviewShow.Columns.Count == 10)            // ETL Log with 10 fields selected
                    {
                        // Ten columns come from the ETL log in admin mode: GSort, Index, DateTime,
                        // Steps, Source Error, Job ID, Result Type, Process ID, Entity Key and
                        // Device/User Name.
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
                    else if (PreviewShow.Columns.Count == 7)       // ETL Log with 7 fields selected
                    {
                        // Seven columns come from the ETL log outside admin mode: GSort, Index,
                        // DateTime, Steps, Job ID, Result Type and Process ID.
                        PreviewShow.Columns[1].Width = 50;   // showing six fields
                        PreviewShow.Columns[2].Width = 170;
                        PreviewShow.Columns[3].Width = 700;
                        PreviewShow.Columns[4].Width = 100;
                        PreviewShow.Columns[5].Width = 100;     // convert to right justified text
                        PreviewShow.Columns[6].Width = 170;
                        PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        if (Default.DSADMMODE)
                        {
                            PreviewShow.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        }
                        PreviewShow.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        PreviewShow.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                    }
                    else if (PreviewShow.Columns.Count == 13)        // table statistics with 13 fields selected
                    {
                        // Thirteen columns come from the Table Stats query: GSort, Index, DTBegin,
                        // TableName, Seconds, Rows Loaded, Load Type, the five row counts and
                        // Process ID.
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

                    // The title labels are shown only once a grid with columns has been laid out.
                    LogTitle.Visible = true;
                    Ptblprev.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure while laying out the grid becomes a warning box. The cursor is still
                // reset afterwards.
                MessageBox.Show(
                    "Log generation failed" + "[" + DSToolkitBase.LineNumber(148) + "]: " +
                    DSConstantArea.gAppCstLineSkip + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor = Cursors.Default;
        }


        /// <summary>
        /// Retrieve the Log according to the options selected
        /// </summary>
        /// <param name="parameterToSearch">When T#, J# or P# need to add parameters to restricted the search</param>
        /// <param name="searchText">Value for the @SearchText parameter used by the text search</param>
        /// <returns></returns>
        private DataTable GetLogData(string parameterToSearch = "", string searchText = null)
        {
            // Callers always get a table back. It is empty if the connection or query fails, and
            // they bind it as it is.
            var dataTable = new DataTable();
            try
            {
                using (var sqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    var query = string.Empty;
                    sqlConnection.Open();
                    // The footnote label is refreshed on every fetch, including timer and search
                    // fetches.
                    lResale.Text = Default.sInterface_footnote.ToString().Trim();
                    var filterString = string.Empty;
                    // This becomes the SELECT row limit. With the designer default of 1000 it
                    // reads "Top 1000"; the control allows 100 to 10000 in steps of 500.
                    var ReportLinesChecked = "Top " + ReportLines.Value.ToString();
                    var joinSQL = string.Empty;
                    // Both queries start with this prefix and declare @Entity_Key from the current
                    // entity, so later statements filter on the variable.
                    query = DSConstantArea.SQLDATEFORMAT + @"
                            Declare @MarkKey1 int = 0, @MarkKey2 int = 0, @Entity_Key int = " + Default.vEntity_Key + " ;";
                    // rLogSummary is the radio button labelled "Table Stats", so this branch reads
                    // zLog_ObjectStats.
                    if (rLogSummary.Checked)
                    {
                        // MarkKey1 and MarkKey2 bound the entity's key range. ProcessRunIDG lists
                        // the distinct runs in that range, and ProcessRunID numbers them newest
                        // first. The join keeps runs numbered below 50, which is the 49 most
                        // recent, and rows are ordered by the row number: newest run first, newest
                        // row first within each run.
                        query += @"
							SELECT @MarkKey1 = min(zLog_ObjectStats_Key), @MarkKey2 = max(zLog_ObjectStats_Key) 
								FROM [zLog_ObjectStats] WITH (NOLOCK) 
									Where Entity_Key = @Entity_Key ;
							With ProcessRunIDG as 
									(Select distinct ProcessRunID 
										FROM [zLog_ObjectStats] WITH (NOLOCK) 
											Where Entity_Key = @Entity_Key and (zLog_ObjectStats_Key BETWEEN @MarkKey1 AND @MarkKey2)), 
								 ProcessRunID as 
											(Select ProcessRunID, ROW_NUMBER() OVER(ORDER BY ProcessRunID desc) AS [Index] From ProcessRunIDG) 

							SELECT " +
                              ReportLinesChecked +
                              @" [DTBegin] AS GSort ,ROW_NUMBER() OVER(ORDER BY A.ProcessRunID desc, zLog_ObjectStats_Key desc) AS [Index], 
									format([DTBegin], 'yyyy-MM-dd   hh:mm:ss tt ') + '" + Default.vEntity_TimeZoneLabel + @"'  as [DTBegin], " +
                              "ObjectName as [TableName],                                                              " +
                              "datediff(second,[DTBegin],[DTEnd]) [Seconds]," +
                              "[RowsInserted] as [Rows Loaded], isnull([RefreshCriteria],'Unprocessed!') as [Load Type], " +
                              "coalesce([RowsBefore],0) as [Rows Before],coalesce([RowsDeleted],0) as [Rows Deleted]," +
                              "coalesce([RowsKept],0) as [Rows Kept],coalesce([RowsUpdated],0)  as [Rows Updated]," +
                              "coalesce([RowsAfter],0) as [Rows After],ltrim(A.[ProcessRunID]) as [Process ID]" +
                              "  FROM [zLog_ObjectStats] A WITH (NOLOCK) " +
                              @"
										INNER JOIN ProcessRunID AS B
											 ON A.ProcessRunID = B.ProcessRunID and B.[Index] < 50 
										Where 
											(zLog_ObjectStats_Key BETWEEN @MarkKey1 AND @MarkKey2) 
										Order by [Index];";
                    }
                    else
                    {
                        // The ETL branch uses the same range-and-run pattern on the table named by
                        // vMetaDataSystem_zLog_ETLName. Steps are ordered with runs newest first
                        // but steps oldest first within a run. Steps is indented by ResultType: 1
                        // gets ten spaces, 2 gets three, anything else six.
                        query += string.Format(@"
                            SELECT @MarkKey1 = min(zLog_ETL_Key), @MarkKey2 = max(zLog_ETL_Key) 
									FROM{0} WITH (NOLOCK) 
										Where Entity_Key = @Entity_Key 
										  {1};
                                With ProcessRunIDG as 
									(Select distinct ProcessRunID 
										FROM {2} WITH (NOLOCK) 
											Where Entity_Key = @Entity_Key and (zLog_ETL_Key BETWEEN @MarkKey1 AND @MarkKey2)), 
                                     ProcessRunID as 
									(Select ProcessRunID, ROW_NUMBER() OVER(ORDER BY ProcessRunID desc) AS SB 
										From ProcessRunIDG) 
                            SELECT {3} [DateTime] AS GSort, ROW_NUMBER() OVER(ORDER BY A.ProcessRunID desc, zLog_ETL_Key) AS [Index],
									 format([DateTime_UI], 'yyyy-MM-dd   hh:mm:ss tt ') + '{4}'  as DateTime,
									 CASE ResultType 
										WHEN  {5} THEN '          ' 
										WHEN  {6} THEN '   ' 
										ELSE '      ' END + ltrim([Desc])  as [Steps] ,", Default.vMetaDataSystem_zLog_ETLName, filterString, Default.vMetaDataSystem_zLog_ETLName, ReportLinesChecked, Default.vEntity_TimeZoneLabel,
                            1, 2);
                        // Admin mode adds Source Error, Entity Key and Device/User Name, which
                        // gives the 10-column layout instead of 7. LoadLogGrid picks its widths
                        // from this count.
                        if (Default.DSADMMODE)
                        {
                            query += "\r\n" + "[SourceError] as [Source Error] ,CASE WHEN [Job_Key] > 0 THEN str([Job_Key])  ELSE '' END AS [Job ID] ," +
                            "[ResultType] as [Result Type] ,A.[ProcessRunID] as [Process ID],[Entity_Key] as  [Entity Key] ," +
                            "[DeviceUserName] as  [Device/User Name] ";
                        }
                        else
                        {
                            query += "\r\n" + "CASE WHEN [Job_Key] > 0 THEN str([Job_Key])  ELSE '' END AS [Job ID] ," +
                            "[ResultType] as [Result Type] ," + "A.[ProcessRunID] as [Process ID]";
                        }

                        // Only rows with ResultType up to 19 are kept. Any parameterToSearch is
                        // appended with AND; for example " [Job_Key] = 42" adds "AND [Job_Key] =
                        // 42".
                        query += string.Format(@"
									FROM {0} A WITH (NOLOCK)
										 INNER JOIN ProcessRunID AS B 
											ON A.ProcessRunID = B.ProcessRunID  {1} 
												 Where Entity_Key = @Entity_Key and ResultType <=  {2} 
											{3}
										ORDER BY [Index]"
                                                                                                       , Default.vMetaDataSystem_zLog_ETLName, joinSQL
                                                                                                       , 19
                                                                                                       , parameterToSearch != string.Empty ? " AND " + parameterToSearch : "");
                    }

                    var sqlCommand = new SqlCommand(query, sqlConnection)
                    {
                        CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                    };
                    // The parameter is added only when text is given. The T# search filter refers
                    // to @SearchText, so the two must be supplied together.
                    if (searchText != null)
                    {
                        sqlCommand.Parameters.AddWithValue("@SearchText", searchText);
                    }
                    // Disposing the command and adapter here, inside the connection's using block,
                    // releases them before the connection closes.
                    using (SqlCommand selectCommand = sqlCommand)
                    {
                        using (var dataAdapter = new SqlDataAdapter(selectCommand))
                        {
                            dataAdapter.Fill(dataTable);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On error the message box is shown and the empty or partly filled table is still
                // returned.
                MessageBox.Show(
                    "Log generation failed " + "[" + DSToolkitBase.LineNumber(281) + "]: " +
                    DSConstantArea.gAppCstLineSkip + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return dataTable;
        }

        /// <summary>
        /// When the screen is resized, then also reposition the version label
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DSViewLog_Resize(object sender, EventArgs e)
        {
            // Keeps the version label 137 pixels left of the form width less 12. For example, a
            // width of 1124 gives 1112, so the label's X becomes 975.
            var dSLogWidth = Size.Width - 12;
            lVersion.Location = new Point(dSLogWidth - 137, lVersion.Location.Y);
        }

        /// <summary>
        /// When the screen its opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DSViewLog_Shown(object sender, EventArgs e)
        {
            // Moves the form 50 pixels right and down from its CenterParent position once it is
            // first shown.
            Location = new Point(Location.X + 50, Location.Y + 50);
        }

        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the query runs so ticks cannot pile up during a slow
            // fetch, then restarted afterwards.
            timerRefresh.Stop();
            FastLogPreview();
            timerRefresh.Start();
        }

        /// <summary>
        /// Refresh only the info of the log
        /// </summary>
        private void FastLogPreview()
        {
            // Only the data source is replaced, so column widths and alignment are not reapplied.
            // Because no filter is passed, any search filter is dropped.
            var dataTable = GetLogData();
            PreviewShow.DataSource = dataTable;
        }

        /// <summary>
        /// Refresh button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bRefresh_Click(object sender, EventArgs e)
        {
            FastLogPreview();
        }

        private void rLogSummary_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Used the search button by tool user interface or, At the options of
        /// J# - for job id Search
        /// T# - for text search in the Step Nnarative or Text
        /// P# - for the process run id
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bSearch_Click(object sender, EventArgs e)
        {
            // The checks run in order J#, P#, T#. For example, "j# 42" becomes "42", the log is
            // queried with [Job_Key] = 42, and because J# does not return, the grid is then also
            // searched for "42".
            var textSearch = tSearchLog.Text.Trim();

            if (textSearch.Length == 0)
            {
                return;
            }

            if (textSearch.ToUpper().Contains("J#"))
            {
                textSearch = textSearch.ToUpper().Replace("J#", string.Empty).Trim();
                if (int.TryParse(textSearch, out var jobId))
                {
                    PreviewShow.DataSource = GetLogData(" [Job_Key] = " + jobId.ToString());
                }
            }
            if (textSearch.ToUpper().Contains("P#"))
            {
                textSearch = textSearch.ToUpper().Replace("P#", string.Empty).Trim();
                if (int.TryParse(textSearch, out int processRunId))
                {
                    PreviewShow.DataSource = GetLogData(" A.ProcessRunID = " + processRunId.ToString());
                }
            }
            if (textSearch.ToUpper().Contains("T#"))
            {
                var newText = textSearch.ToUpper().Replace("T#", string.Empty).Trim();
                // The text is uppercased and passed as @SearchText, and the LIKE pattern is built
                // in SQL around it.
                PreviewShow.DataSource = GetLogData(" [Desc] like '%' + @SearchText + '%'", newText.ToUpper());
                return;
            }
            SearchTextInGrid(textSearch, 3);
        }

        /// <summary>
        /// Static, so it is shared by every open log form. It holds the row where the next grid
        /// search starts; -1 means search from the top.
        /// </summary>
        static int selectedIndex = -1;


        /// <summary>
        /// Only Search in the Steps Description that is on the Grid
        /// </summary>
        /// <param name="textSearch">Text that will be search</param>
        /// <param name="indexGrid">Grid Column Index</param>
        private void SearchTextInGrid(string textSearch, int indexGrid)
        {
            // Matches against cell 3, which is Steps in the ETL log and TableName in Table Stats,
            // using case-sensitive Contains. A hit selects and scrolls to the row, and the next
            // search starts just after it.
            foreach (DataGridViewRow row in PreviewShow.Rows)   // loop trough all the rows in grid
            {
                if (row.Index >= selectedIndex &&
                    row.Cells[3].Value != null &&
                    row.Cells[3].Value.ToString().Contains(textSearch))
                {
                    row.Selected = true;
                    selectedIndex = row.Index + 1;
                    PreviewShow.FirstDisplayedScrollingRowIndex = row.Index;
                    return;
                }
            }
            // This wraps around to the top once. For example, with matches at rows 5 and 20,
            // repeated searches hit 5, then 20, then find nothing from 21, reset, and hit 5 again.
            // If the search already started at the top, it stops, which ends the recursion.
            if (selectedIndex > 0)
            {
                selectedIndex = -1;
                SearchTextInGrid(textSearch, indexGrid);
            }
        }
    }
}
