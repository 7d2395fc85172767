/*
 * Shows the progress of one ETL run, read from a metadata database and keyed by
 * DSInstanceControl.DSProcessRunID. On load it blocks while DSSocket reports the process as
 * waiting, takes a title from the start log row and from WorkToken, then calls Loading to fill the
 * grid from zLog_ObjectStats. After that the RefreshDisplay timer polls the latest UpdatedAt. Each
 * change reloads the grid, recomputes the step and percent labels and lists the objects still in
 * progress. Once no object is below step 9, it may log an error summary and calls Default.ETLExit.
 * The fields Start, sControl1, LocalTimeStart and Tsteps carry state between Load, the timer tick
 * and Loading, and closing the form marks the run's DealingProtocol rows and ends the socket
 * process.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.DataClassification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;
using DataTable = System.Data.DataTable;
using Image = System.Drawing.Image;
using static Microsoft.Data.SqlClient.DataClassification.SensitivityClassification;
using Button = System.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;
using TableLayoutPanel = System.Windows.Forms.TableLayoutPanel;
using Timer = System.Windows.Forms.Timer;
using System.Security.Cryptography;

namespace EvveRo.GALVAZA.Mains
{
    public class DSMonitor : Form
    {
        /// <summary>
        /// Holds the DeviceID column visibility last chosen by b_Duplicate_Click.
        /// </summary>
        bool bCDisp3 = false;
        /// <summary>
        /// Set true at the end of Load so that the next Loading call makes the grid visible;
        /// Loading sets it back to false.
        /// </summary>
        private bool Start;

        /// <summary>
        /// Row count from the last Loading call, used by the timer as the denominator for the
        /// percent and step labels.
        /// </summary>
        int Tsteps;

        /// <summary>
        /// Sum of the Step values from the last tick, with null steps counted as 1.
        /// </summary>
        int Csteps = 0;

        /// <summary>
        /// Last max(UpdatedAt) text the timer has seen. A different value on a later tick triggers
        /// a grid reload.
        /// </summary>
        private string sControl1 = "";

        /// <summary>
        /// RowNum of the last loaded row whose status is at least Running. It is kept across loads
        /// and used to scroll the grid toward that row.
        /// </summary>
        private int editedRowIndex = -1;

        /// <summary>
        /// Baseline for both timeouts. It is reset when Load starts and again whenever the timer
        /// sees new stats.
        /// </summary>
        private DateTime LocalTimeStart = DateTime.Now;

        private const int WM_SETREDRAW = 0x000B;

        private System.ComponentModel.IContainer components;
        private Label lTitle;
        private Label lVersion;
        private Label lStarted;
        private Label lResale;
        private Button btnCancel;
        private Label llPreviewMode;
        private Label lPercnt;
        private Label lStep;
        private Label pBatch;
        private Label Entity_Name;
        private Label lblProcessing;
        private PictureBox ImgTimer;
        private DataGridView StepsShow;
        private Button b_Add;
        private Button b_Delete;
        private Button b_Duplicate;
        private Button b_Rename;
        private Timer RefreshDisplay;
        private Panel panel1;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel2;
        private DataGridViewImageColumn ObjectIcon;
        private DataGridViewTextBoxColumn RowNum;
        private DataGridViewTextBoxColumn Nome;
        private DataGridViewTextBoxColumn DeviceID;
        private DataGridViewImageColumn ProgressIcon;
        private DataGridViewTextBoxColumn Progress;
        private DataGridViewTextBoxColumn Status;

        /// <summary>
        /// Resize is hooked so the two text column widths follow the form. Because
        /// AutoGenerateColumns is off, only the designer columns appear, and they bind through
        /// DataPropertyName.
        /// </summary>
        public DSMonitor()
        {
            InitializeComponent();

			this.Resize += new System.EventHandler(Form_Resize);
            StepsShow.ColumnHeadersVisible = false;
            StepsShow.AutoGenerateColumns = false;
        }

        /// <summary>
        /// Runs on the UI thread, so the wait loop and the sleeps below freeze the window until
        /// they finish. The timer stays off until the process stops waiting, so no tick can start
        /// during that wait.
        /// </summary>
        private void DSRunning_Load(object sender, EventArgs e)
        {
            Form_Resize(sender, e);
            lTitle.Text = String.Empty;
            lVersion.Text = Default.gAppCnstETLTopVrsn;

            Default.DSGetInterface_footnote();
            LocalTimeStart = DateTime.Now;
            RefreshDisplay.Enabled = false;
            DSConstantArea.UIAtive = true;
            try
            {
                SqlParameter[] parameters = {
                                        new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old.Trim()},
                                        new SqlParameter("@ProcessRunID", System.Data.SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID},
                                        new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int){Value = int.Parse(Default.vEntity_Key)}};
                // Polls once per DefaultTimeThreadSleep until DSSocket no longer reports the
                // process as waiting. After DefaultWaitingTimeMinutes from LocalTimeStart, it
                // calls Default.ETLExit.
                while (true)
                {
                    if (!DSSocket.IsProcessWaiting(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID))
                    { break; }

                    if (DateTime.Now.Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                    {
                        Default.ETLExit();
                    }
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                }

                // Enabled before any further database work, so the monitor keeps polling even if
                // the steps below return early or throw.
                RefreshDisplay.Enabled = true;

                lStep.Text = "";
                lPercnt.Text = "";
                lResale.Text = Default.sInterface_footnote.ToString().Trim();
                lStarted.Text = "Begin Job execution with metadata as of " + DateTime.Now.ToString("MM-dd-yy HH:mm:ss");

                // Two statements in one batch. The first stamps DateTime_UI on unstamped rows by
                // shifting DateTime by vEntity_TimeZone minutes, so an offset of -180 turns 10:00
                // into 07:00. The second reads this run's Start rows ordered by User_Key.
                string sQuery = $"\r\n\r\nUPDATE {Default.vMetaDataSystem_zLog_ETLName}\r\n   SET [DateTime_UI] = DATEADD(MINUTE,{Default.vEntity_TimeZone}, [DateTime]) WHERE [DateTime_UI] is null and ProcessRunID = {DSInstanceControl.DSProcessRunID};\r\n\r\nSELECT [User_Key],[DateTime_UI],[Desc] FROM {Default.vMetaDataSystem_zLog_ETLName}  WITH (NOLOCK) \r\n                            WHERE  ProcessRunID = {DSInstanceControl.DSProcessRunID} \r\n                            AND ResultType = {(int)yn.Start} Order by 1";

                using (SqlConnection sqlMainConnet = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    // If the connection fails, Load returns before Loading runs. Start then stays
                    // false and the grid stays hidden, although the timer is already on.
                    try { sqlMainConnet.Open(); } catch { return; }

                    SqlCommand sqlCommand = new SqlCommand(sQuery, sqlMainConnet) { CommandTimeout = 0 };
                    sqlCommand.Parameters.AddRange(parameters);
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    string vXT_User_Key;

                    // Only the first Start row is used; its Desc becomes the title shown in the
                    // started line.
                    while (reader.Read())
                    {
                        vXT_User_Key = reader["User_Key"].ToString();
                        lTitle.Text = reader["Desc"].ToString().Trim();
                        lStarted.Text = string.Format("Begin {0} execution with metadata as of {1:MM-dd-yy HH:mm:ss}", lTitle.Text, DateTime.Now);
                        break;
                    }
                    reader.Close();

                    // When no Start row exists, it pauses briefly. The title is overwritten from
                    // WorkToken right after in either case.
                    if (lTitle.Text == string.Empty)
                    {
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    }

                }

                SqlParameter[] pFilter = {
                                        new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old.Trim()},
                                        new SqlParameter("@ProcessRunID", System.Data.SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID},
                                        new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int){Value = int.Parse(Default.vEntity_Key)}};
                // The WorkToken title replaces whatever the log query put into lTitle.
                string sQPriori = $"SELECT TOP(1) [WorkTitle] FROM [WorkToken] WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID}";
                lTitle.Text = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(sQPriori, false, pFilter).ToString();
                Thread.Sleep(2 * DSConstantArea.DefaultTimeThreadSleep);

                // Start must be set before this Loading call, so this first load shows the grid
                // and resets sControl1.
                Start = true;
                Loading(1);
                // A short first interval makes the first tick come soon; the tick's finally block
                // then moves to 1900 ms.
                RefreshDisplay.Interval = 900; //first monitor fast if not closed next monitor slow
            }
            catch
            {
                // A failed load still leaves the monitor refreshing.
                RefreshDisplay.Enabled = true;
            }
        }

        /// <summary>
        /// Picks a five-slot strip by precedence. Waiting, or Running at step 0, gives gray
        /// circles. Step 1 gives green circles even when the status is Error. Otherwise Error gives
        /// the error strip. Steps above 1 give min(step-1, 5) checks, so step 4 gives 3 checks plus
        /// 2 circles and step 9 gives 5 checks. Any other combination, such as a negative step,
        /// returns null.
        /// </summary>
        private Image GetProgressIcon(int status, int step)
        {
            if (status == (int)ObjectStatsStatus.Waiting || (status == (int)ObjectStatsStatus.Running && step == 0))
            {
                return CreateProgressImage("RunningGrayCircle");
            }

            if (step == 1) { return CreateProgressImage("RunningGreenCircle"); }

            if (status == (int)ObjectStatsStatus.Error) { return CreateProgressImage("RunningError"); }

            if (step > 1)
            {
                int numberOfChecks = Math.Min(step - 1, 5);
                return CreateProgressImage("RunningGreenCheck", numberOfChecks);
            }

            return null;
        }

        /// <summary>
        /// Draws the same or mixed 16-pixel icons into five side-by-side slots on an 80×16 bitmap.
        /// numberOfChecks only affects the RunningGreenCheck case.
        /// </summary>
        private Image CreateProgressImage(string iconToDraw, int numberOfChecks = 5)
        {
            int iconSize = 16;
            var width = iconSize * 5;
            var height = iconSize;

            var bmp = new System.Drawing.Bitmap(width, height);

            using (var g = Graphics.FromImage(bmp))
            {
                // A transparent background lets the grid's row color show through around the
                // icons.
                g.Clear(Color.Transparent);

                for (int i = 0; i < 5; i++)
                {
                    Image icon = null;
                    switch (iconToDraw)
                    {
                        case "RunningGreenCheck":
                            // The first numberOfChecks slots get a check and the rest get a green
                            // circle.
                            icon = i < numberOfChecks ? Resources.RunningGreenCheck : Resources.RunningGreenCircle;
                            break;
                        case "RunningGreenCircle":
                            icon = Resources.RunningGreenCircle;
                            break;
                        case "RunningGrayCircle":
                            icon = Resources.RunningGrayCircle;
                            break;
                        case "RunningError":
                            icon = Resources.RunningError;
                            break;
                        default:
                            break;
                    }
                    g.DrawImage(icon, i * iconSize, 0, iconSize, iconSize);
                }
            }
            return bmp;
        }

        /// <summary>
        /// Keeps cell binding or formatting errors inside the grid instead of letting them surface
        /// as exceptions.
        /// </summary>
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Default.ETLExit();
        }

        /// <summary>
        /// The timer is disabled at the start and re-enabled in finally, so a slow database round
        /// trip cannot overlap the next tick. Here i is -1 for no change and 1 when new stats
        /// appeared. It is then reused for the open-object check, where 0 means the run is
        /// finished.
        /// </summary>
        private void RefreshDisplay_Tick(object sender, EventArgs e)
        {
            RefreshDisplay.Enabled = false;
            bool bIsClosed = false;
            int i = -1;

            SqlParameter[] parameters = {
                            new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int){Value = int.Parse(Default.vEntity_Key)},
                            new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old.Trim()},
                            new SqlParameter("@ProcessRunID", System.Data.SqlDbType.BigInt){Value = DSInstanceControl.DSProcessRunID}};
            try
            {
                // Style 126 with the T replaced yields text such as '2020-01-31 12:00:00.000',
                // compared as a string with sControl1. The check below treats an empty result as
                // no stats rows yet.
                string sQLastUpdate = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj($@"
                    {DSConstantArea.SQLDATEFORMAT}                    
                    SELECT Replace(convert(char(23), max(UpdatedAt), 126), 'T', ' ') FROM [zLog_ObjectStats] WITH (NOLOCK) 
                            Where  ProcessRunID = {DSInstanceControl.DSProcessRunID}",
                            DSConstantArea.DefaultCommandTimeout,
                            parameters).ToString();

                // Only checked after the grid is shown and while no stats exist. After 30% of
                // DefaultWaitingTimeMinutes without change (18 of 60 minutes, for example), it
                // exits if DSSocket reports the process as not running.
                if (StepsShow.Visible && sQLastUpdate == "")
                {
                    if (DateTime.Now.Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes * 0.3 && !DSSocket.IsProcessRunning(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID))
                    {
                        Default.ETLExit();
                    }
                }

                // A new max(UpdatedAt) is the only trigger for reloading the grid and the labels.
                if (sQLastUpdate != sControl1)  //show the record
                {
                    sControl1 = sQLastUpdate;
                    i = 1;
                }

                if (i > 0)
                {
                    // Any visible progress restarts the idle timeout measured at the top of the
                    // tick.
                    LocalTimeStart = DateTime.Now;
                    Loading(1);
                    try
                    {
                        string sQCount = $@"
                            SELECT sum(Isnull(Step,1)) as control FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                    Where ProcessRunID = {DSInstanceControl.DSProcessRunID}";
                        
                        Csteps =  DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(sQCount, parameters);

                        float percCalc = 1;

                        if (Csteps > 0) 
                        {
                            // Divides by 10, scaled to percent: with Tsteps 4 and Csteps 20, it
                            // gives 20/10/4*100 = 50, so lStep shows ceil(4*50/100) = 2, written
                            // as "2/4". With Csteps 0 the value stays 1, so it shows "1%". Tsteps
                            // 0 yields infinity, which the cap turns into 100.
                            percCalc = Csteps / 10f / Tsteps * 100;
                        }

                        if (percCalc > 100)
                        {
                            percCalc = 100;
                        }

                        lStep.Text = $"{Math.Ceiling(Convert.ToDecimal(Tsteps * percCalc / 100))}/{Tsteps}";
                        lPercnt.Text = $"{percCalc:#}%";
                    }
                    catch (Exception ex) {
                        Default.DSUtilLog("[DS ERROR: OM0272] General failure Display_Tick", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
                    }

                    // Joins, one per line, the names of objects whose step (null counted as 1)
                    // lies between 1 and 7, into one string for the Entity_Name label. The
                    // variable is limited to 8000 characters.
                    string sQName = $@"
                            DECLARE @Names VARCHAR(8000); 
                                    SELECT @Names = COALESCE(@Names + char(13), '') + ObjectName FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                            Where (COALESCE([Step], 1) BETWEEN 1 and 7) and ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                    Select  @Names";

                    Entity_Name.Text = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj(sQName, DSConstantArea.DefaultCommandTimeout, parameters).ToString();
                }

                // i becomes 1 while any object's step (null counted as 0) is below 9. The code
                // treats 0 as no such row, which means the run has ended.
                i = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@" -- DSMonitor
                            SELECT top(1) 1 as control FROM [zLog_ObjectStats]  WITH (NOLOCK) 
                                    Where COALESCE([Step], 0)  < 9 and  ProcessRunID = {DSInstanceControl.DSProcessRunID}",parameters);
                     
                if (i == 0)
                {
                    // Only asked once the run has ended: true if any object row has Status -1,
                    // which selects the failure message below.
                    bIsClosed = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar($@" -- DSMonitor
                        SELECT top(1) 1 as control FROM[zLog_ObjectStats]  WITH(NOLOCK) 
                                    Where [Status] = {-1} And 
                                        ProcessRunID = {DSInstanceControl.DSProcessRunID}", parameters) == 1;
                }

                // Called on every tick, whether or not anything changed.
                DSSocket.CheckSocketProcessEnd(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: OM0333] General failure Display_Tick", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
            finally
            {
                // Moves from the fast first interval to 1900 ms once, unless cancellation has been
                // requested.
                if (!Default.cancelToken.IsCancellationRequested && RefreshDisplay.Interval == 900) //first monitor fast if not closed next monitor slow
                {
                    RefreshDisplay.Interval = 1900;
                }

                // Reached only when the open-object query returned 0. An exception thrown before
                // that query leaves i at -1 or 1, so the form stays open.
                if (i == 0) // close form and log
                {
                    string message = "";
                    lPercnt.Text = "100%";
                    if (bIsClosed)
                    {
                        try
                        {
                            // Builds one line per Error row of this run from zLog_ETL.
                            // Descriptions containing ERROR are indented and cut to their first 50
                            // characters plus an ellipsis.
                            message = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String($@"
                            SELECT top 10 STRING_AGG(CASE 
                                    WHEN [Desc] LIKE '%ERROR%'    
                                        THEN '       ' + Substring(trim([Desc]),1,50) + '...'
                                    ELSE trim([Desc]) 
                                    END , CHAR(13)) AS [Description] 
                            FROM [zLog_ETL]  WITH(NOLOCK) 
                            Where  ProcessRunID = {DSInstanceControl.DSProcessRunID} and ResultType =  {(int)yn.Error}
                                --order by  zLog_ETL_Key",false, parameters);
                        }
                        catch (Exception ex)
                        {
                            Default.DSUtilLog("[DS ERROR: OM0366] General failure Display_Tick", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
                        }

                        Default.DSUtilLog("This process failed to execute, check the steps above and see more details in the log!\r\n\r\n" + message + "\r\n\r\nSee more details in the log...", "", Default.gAppCnstETLProdNam, (int)yn.Error, false, false, false, true, 80000);
                    }

                    // Hides the window and pauses before calling Default.ETLExit. If that call
                    // returns, the finally block still re-enables the timer.
                    this.Visible = false;
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                    Default.ETLExit();
                }
                RefreshDisplay.Enabled = true;
            }
        }

        /// <summary>
        /// Takes the fixed widths of the other columns (30+25+35+3+27+25 = 145) from the client
        /// width and splits the rest 80/20. A width of 940 leaves 795, so Nome gets 636 and
        /// DeviceID 159. DeviceID is sized even while hidden.
        /// </summary>
        private void ResizeDataGridViewColumns()
        {
            int totalWidth = StepsShow.ClientSize.Width - (30 + 25 + 35 + 3 + 27 + 25); // Use ClientSize for accuracy
            float width1Percentage = 0.8f; // 80%
            float width2Percentage = 0.2f; // 20%

            if (StepsShow.Columns["Nome"] != null)
            {
                StepsShow.Columns["Nome"].Width = (int)(totalWidth * width1Percentage);
            }
            if (StepsShow.Columns["DeviceID"] != null)
            {
                StepsShow.Columns["DeviceID"].Width = (int)(totalWidth * width2Percentage);
            }
        }

        /// <summary>
        /// Maps the ObjectIconName text produced by the Loading query to a bitmap. Any other name
        /// gives null.
        /// </summary>
        private Image GetImageFromResource(string resourceName)
        {
            Bitmap img;
            switch (resourceName)
            {
                case "table_icon1":
                    img = Resources.table_icon1;
                    break;
                case "Tableau":
                    img = Resources.Tableau;
                    break;
                default:
                    img = null;
                    break;
            }

            return img;
        }

        private void Form_Resize(object sender, EventArgs e)
        {
            ResizeDataGridViewColumns();
        }

        /// <summary>
        /// Before the socket process ends, sets ReturnCode on this run's DealingProtocol rows.
        /// Processing, Wait or null become Completed, and every other code is kept.
        /// </summary>
        private void DSRunning_FormClosing(object sender, FormClosingEventArgs e)
        {
            string sQuery = $@"----- Close Form!
                                    Declare @ProcessRunID BigInt = {DSInstanceControl.DSProcessRunID}, 
                                        @RequestCode Int = {(int)DealingProtocolRequestCode.Close},@Executor_PID Int = {DSConstantArea.EnvrmProcessID},
                                        @RCodeError Int = {(int)DealingProtocolReturnCode.Error}, @RCodeCompleted Int = {(int)DealingProtocolReturnCode.Completed},
                                        @RCodeWait Int = {(int)DealingProtocolReturnCode.Wait},@RCodeProcessing Int = {(int)DealingProtocolReturnCode.Processing};
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                            SET ReturnCode = CASE COALESCE(ReturnCode,@RCodeCompleted)  
                                                                    WHEN  @RCodeProcessing  THEN @RCodeCompleted
                                                                    WHEN  @RCodeWait  THEN @RCodeCompleted
                                                                    Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                             End 
                                            From [DealingProtocol] WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID};";

            SqlParameter[] pFilter = {
                                            new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar, 200) {Value = DSInstanceControl.RunIDInstance_Old}
                                    };

            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sQuery, DSConstantArea.DefaultCommandTimeout, true, true, pFilter);

            DSSocket.SocketProcessEnd(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);
        }

        private void pBatch_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Toggles the hidden DeviceID column on and off.
        /// </summary>
        private void b_Duplicate_Click(object sender, EventArgs e)  // Show IDs
        {
            bCDisp3 = !StepsShow.Columns["DeviceID"].Visible;
            StepsShow.Columns["DeviceID"].Visible = bCDisp3;
        }

        /// <summary>
        /// Rebuilds the whole grid from zLog_ObjectStats on each call, replacing the DataSource.
        /// Any error is logged, and the previous grid stays in place.
        /// </summary>
        private void Loading(int disp_on)
        {
            try
            {
                using (SqlConnection sqlMainConnet = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    string Query = string.Empty;
                    sqlMainConnet.Open();

                    string vXT_Schema_Key = string.Empty;
                    string vXT_Table_Name = string.Empty;

                    llPreviewMode.Text = "Remote Execution Monitoring";

                    // Appends RecCount with a phase word by step. Step 3 matches the first branch,
                    // so 0–3 read loading, 4–5 transform and 6–7 update; an object at step 5 with
                    // 1200 rows reads "(1200 transform lines)". RowNum follows key and DTBegin
                    // order, while the rows themselves are sorted by [index] first.
                    Query = $@"
                                    SELECT
                                        CASE
                                            WHEN RecCount IS NULL OR RecCount = 0
                                                THEN[ObjectName]
                                            WHEN S.Step BETWEEN 0 AND 3
                                                THEN[ObjectName] + ' (' + CONVERT(varchar(20), RecCount) + ' lines loading)'
                                            WHEN S.Step BETWEEN 3 AND 5
                                                THEN[ObjectName] + ' (' + CONVERT(varchar(20), RecCount) + ' transform lines)'
                                            WHEN S.Step BETWEEN 5 AND 7
                                                THEN[ObjectName] + ' (' + CONVERT(varchar(20), RecCount) + ' update lines)'
                                            ELSE[ObjectName]
                                        END AS Nome,
                                        DeviceID,
                                        S.Step AS Progress,
                                        COALESCE([Status], 0) AS Status,
                                        CASE[ObjectType]
                                            WHEN 1 THEN 'table_icon1'
                                            WHEN 2 THEN 'Tableau'
                                            ELSE 'table_icon1'
                                        END AS ObjectIconName,
                                        ROW_NUMBER() OVER(
                                            ORDER BY[ProcessRunID] DESC, zLog_ObjectStats_Key, [DTBegin]
                                        ) AS RowNum
                                    FROM(
                                        SELECT
                                            [ObjectName],
                                            DeviceID,
                                            COALESCE([Step], 0) AS Step,
                                            [Status],
                                            [ObjectType],
                                            RecCount,
                                            [ProcessRunID],
                                            zLog_ObjectStats_Key,
                                            [DTBegin],
                                            [index]
                                        FROM [zLog_ObjectStats] WITH (NOLOCK)
                                        WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                    ) AS S
                                    ORDER BY S.[ProcessRunID] DESC, S.[index], S.zLog_ObjectStats_Key, S.[DTBegin];";

                    SqlParameter[] parameters = {
                                                    new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int){Value = int.Parse(Default.vEntity_Key)},
                                                    new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar){Value = DSInstanceControl.RunIDInstance_Old.Trim()}};
                    SqlCommand command = new SqlCommand(Query, sqlMainConnet) { CommandTimeout = 0 };

                    command.Parameters.AddRange(parameters);

                    // The RowNum, ObjectIcon and ProgressIcon columns are typed before Load, so
                    // the reader's columns merge into them and the two Bitmap columns exist for
                    // the loop to fill.
                    DataTable dataTableXTLine = new DataTable();

                    dataTableXTLine.Columns.Add("RowNum");
                    dataTableXTLine.Columns["RowNum"].DataType = typeof(int);

                    dataTableXTLine.Columns.Add("ObjectIcon");
                    dataTableXTLine.Columns["ObjectIcon"].DataType = typeof(Bitmap);

                    dataTableXTLine.Columns.Add("ProgressIcon");
                    dataTableXTLine.Columns["ProgressIcon"].DataType = typeof(Bitmap);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataTableXTLine.Load(reader);
                        foreach (DataRow row in dataTableXTLine.Rows)
                        {
                            row["ObjectIcon"] = GetImageFromResource(row["ObjectIconName"].ToString());
                            row["ProgressIcon"] = GetProgressIcon(Convert.ToInt32(row["Status"]), Convert.ToInt32(row["Progress"]));
                            row["RowNum"] = Convert.ToInt32(row["RowNum"]);

                            // Rows are visited in display order, so the last row at or past
                            // Running wins.
                            if (Convert.ToInt32(row["Status"]) >= (int)ObjectStatsStatus.Running)
                            {
                                editedRowIndex = Convert.ToInt32(row["RowNum"]);
                            }
                        }

                        StepsShow.DataSource = dataTableXTLine;

                        // Tsteps is the number of objects, used by the timer as the 100% base.
                        Tsteps = dataTableXTLine.Rows.Count;

                        // Scroll back to the specific row
                        if (editedRowIndex != -1 && editedRowIndex < StepsShow.Rows.Count)
                        {

                            int targetRowIndex = editedRowIndex; // Set this to the desired row index
                            int visibleRowCount = StepsShow.DisplayedRowCount(true);

                            // Calculate the first displayed row index
                            int firstDisplayedRowIndex = Math.Max(0, targetRowIndex - visibleRowCount / 2);

                            // Scroll to the desired row
                            StepsShow.FirstDisplayedScrollingRowIndex = firstDisplayedRowIndex;
                        }
                    }

                    // Runs only for the load started by DSRunning_Load. Resetting sControl1 makes
                    // the next tick reload as soon as any stats exist.
                    if (Start)
                    {
                        Entity_Name.Text = "";
                        StepsShow.BackgroundColor = Color.White;
                        StepsShow.RowHeadersVisible = false;
                        StepsShow.Visible = true;
                        StepsShow.ReadOnly = true;
                        Start = false;
                        sControl1 = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: OM0444] General failure while loading data from table, check data sources!", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)yn.Error, true, false, false, true);
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the RefreshDisplay timer, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The grid starts hidden until the first Loading call. The timer is
        /// created enabled at 15000 ms, but DSRunning_Load switches it off before its wait loop.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle alternatingRowsCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle columnHeadersCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeadersCellStyle = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSMonitor));
            this.lTitle = new Label();
            this.lVersion = new Label();
            this.lStarted = new Label();
            this.lResale = new Label();
            this.btnCancel = new Button();
            this.llPreviewMode = new Label();
            this.lPercnt = new Label();
            this.lStep = new Label();
            this.pBatch = new Label();
            this.Entity_Name = new Label();
            this.lblProcessing = new Label();
            this.ImgTimer = new PictureBox();
            this.StepsShow = new DataGridView();
            this.ObjectIcon = new DataGridViewImageColumn();
            this.RowNum = new DataGridViewTextBoxColumn();
            this.Nome = new DataGridViewTextBoxColumn();
            this.DeviceID = new DataGridViewTextBoxColumn();
            this.ProgressIcon = new DataGridViewImageColumn();
            this.Progress = new DataGridViewTextBoxColumn();
            this.Status = new DataGridViewTextBoxColumn();
            this.b_Add = new Button();
            this.b_Delete = new Button();
            this.b_Duplicate = new Button();
            this.b_Rename = new Button();
            this.RefreshDisplay = new Timer(this.components);
            this.panel1 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel2 = new Panel();
            ((System.ComponentModel.ISupportInitialize)(this.ImgTimer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StepsShow)).BeginInit();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lTitle
            // 
            this.lTitle.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lTitle.Location = new Point(3, 0);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new Size(466, 23);
            this.lTitle.TabIndex = 205;
            this.lTitle.Text = "Job 00 Running";
            // 
            // lVersion
            // 
            this.lVersion.Dock = DockStyle.Right;
            this.lVersion.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = ContentAlignment.MiddleRight;
            this.lVersion.Location = new Point(814, 0);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new Size(128, 33);
            this.lVersion.TabIndex = 204;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lStarted
            // 
            this.lStarted.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.lStarted.AutoSize = true;
            this.lStarted.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.lStarted.Location = new Point(3, 52);
            this.lStarted.Name = "lStarted";
            this.lStarted.Size = new Size(236, 15);
            this.lStarted.TabIndex = 203;
            this.lStarted.Text = "Begin Job execution with metadata as of ";
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lResale.Location = new Point(15, 722);
            this.lResale.Name = "lResale";
            this.lResale.Size = new Size(45, 13);
            this.lResale.TabIndex = 202;
            this.lResale.Text = "Resales";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(1091, 711);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(109, 29);
            this.btnCancel.TabIndex = 194;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // llPreviewMode
            // 
            this.llPreviewMode.AutoEllipsis = true;
            this.llPreviewMode.BackColor = Color.Transparent;
            this.llPreviewMode.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.llPreviewMode.ImeMode = ImeMode.NoControl;
            this.llPreviewMode.Location = new Point(6, 8);
            this.llPreviewMode.Name = "llPreviewMode";
            this.llPreviewMode.Size = new Size(221, 80);
            this.llPreviewMode.TabIndex = 200;
            this.llPreviewMode.Text = "Upload Now ...";
            this.llPreviewMode.TextAlign = ContentAlignment.BottomCenter;
            // 
            // lPercnt
            // 
            this.lPercnt.BackColor = Color.Transparent;
            this.lPercnt.Font = new Font("Segoe UI", 18F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lPercnt.ImeMode = ImeMode.NoControl;
            this.lPercnt.Location = new Point(27, 184);
            this.lPercnt.Name = "lPercnt";
            this.lPercnt.Size = new Size(179, 47);
            this.lPercnt.TabIndex = 199;
            this.lPercnt.Text = "100%";
            this.lPercnt.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lStep
            // 
            this.lStep.BackColor = Color.Transparent;
            this.lStep.Font = new Font("Segoe UI", 18F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lStep.ImeMode = ImeMode.NoControl;
            this.lStep.Location = new Point(51, 140);
            this.lStep.Name = "lStep";
            this.lStep.Size = new Size(130, 29);
            this.lStep.TabIndex = 198;
            this.lStep.Text = "10/10";
            this.lStep.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pBatch
            // 
            this.pBatch.BackColor = Color.Transparent;
            this.pBatch.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.pBatch.ImeMode = ImeMode.NoControl;
            this.pBatch.Location = new Point(2, 66);
            this.pBatch.Name = "pBatch";
            this.pBatch.Size = new Size(105, 21);
            this.pBatch.TabIndex = 197;
            this.pBatch.Text = "Upload Now ...";
            this.pBatch.TextAlign = ContentAlignment.MiddleCenter;
            this.pBatch.Visible = false;
            this.pBatch.Click += new System.EventHandler(this.pBatch_Click);
            // 
            // Entity_Name
            // 
            this.Entity_Name.AutoEllipsis = true;
            this.Entity_Name.BackColor = Color.Transparent;
            this.Entity_Name.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.Entity_Name.ImeMode = ImeMode.NoControl;
            this.Entity_Name.Location = new Point(6, 319);
            this.Entity_Name.Name = "Entity_Name";
            this.Entity_Name.Size = new Size(245, 315);
            this.Entity_Name.TabIndex = 196;
            this.Entity_Name.Text = "Upload Now ...";
            // 
            // lblProcessing
            // 
            this.lblProcessing.AutoSize = true;
            this.lblProcessing.Font = new Font("Segoe UI", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblProcessing.Location = new Point(3, 45);
            this.lblProcessing.Name = "lblProcessing";
            this.lblProcessing.Size = new Size(198, 21);
            this.lblProcessing.TabIndex = 195;
            this.lblProcessing.Text = "Processing, please wait...";
            this.lblProcessing.UseWaitCursor = true;
            // 
            // ImgTimer
            // 
            this.ImgTimer.BackColor = Color.Transparent;
            this.ImgTimer.Image = Resources.load;
            this.ImgTimer.Location = new Point(6, 91);
            this.ImgTimer.Name = "ImgTimer";
            this.ImgTimer.Size = new Size(221, 221);
            this.ImgTimer.SizeMode = PictureBoxSizeMode.StretchImage;
            this.ImgTimer.TabIndex = 193;
            this.ImgTimer.TabStop = false;
            // 
            // StepsShow
            // 
            this.StepsShow.AllowUserToAddRows = false;
            this.StepsShow.AllowUserToDeleteRows = false;
            this.StepsShow.AllowUserToResizeColumns = false;
            this.StepsShow.AllowUserToResizeRows = false;
            alternatingRowsCellStyle.BackColor = Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            alternatingRowsCellStyle.ForeColor = SystemColors.ControlText;
            alternatingRowsCellStyle.SelectionBackColor = Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            alternatingRowsCellStyle.SelectionForeColor = SystemColors.ControlText;
            this.StepsShow.AlternatingRowsDefaultCellStyle = alternatingRowsCellStyle;
            this.StepsShow.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.StepsShow.BackgroundColor = SystemColors.ActiveBorder;
            this.StepsShow.BorderStyle = BorderStyle.None;
            columnHeadersCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeadersCellStyle.BackColor = SystemColors.ActiveCaption;
            columnHeadersCellStyle.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            columnHeadersCellStyle.ForeColor = SystemColors.ActiveCaptionText;
            columnHeadersCellStyle.SelectionBackColor = SystemColors.Highlight;
            columnHeadersCellStyle.SelectionForeColor = SystemColors.ControlLight;
            columnHeadersCellStyle.WrapMode = DataGridViewTriState.True;
            this.StepsShow.ColumnHeadersDefaultCellStyle = columnHeadersCellStyle;
            this.StepsShow.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.StepsShow.ColumnHeadersVisible = false;
            this.StepsShow.Columns.AddRange(new DataGridViewColumn[] {
            this.ObjectIcon,
            this.RowNum,
            this.Nome,
            this.DeviceID,
            this.ProgressIcon,
            this.Progress,
            this.Status});
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = SystemColors.Window;
            defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            defaultCellStyle.ForeColor = SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = Color.Transparent;
            defaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.StepsShow.DefaultCellStyle = defaultCellStyle;
            this.StepsShow.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.StepsShow.GridColor = SystemColors.ControlLight;
            this.StepsShow.Location = new Point(276, 67);
            this.StepsShow.MultiSelect = false;
            this.StepsShow.Name = "StepsShow";
            this.StepsShow.ReadOnly = true;
            rowHeadersCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeadersCellStyle.BackColor = SystemColors.Control;
            rowHeadersCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            rowHeadersCellStyle.ForeColor = SystemColors.WindowText;
            rowHeadersCellStyle.SelectionBackColor = Color.Transparent;
            rowHeadersCellStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeadersCellStyle.WrapMode = DataGridViewTriState.True;
            this.StepsShow.RowHeadersDefaultCellStyle = rowHeadersCellStyle;
            this.StepsShow.RowHeadersVisible = false;
            this.StepsShow.RowHeadersWidth = 51;
            this.StepsShow.RowTemplate.DefaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.StepsShow.RowTemplate.DefaultCellStyle.ForeColor = SystemColors.ControlText;
            this.StepsShow.RowTemplate.DefaultCellStyle.SelectionBackColor = Color.Transparent;
            this.StepsShow.RowTemplate.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            this.StepsShow.Size = new Size(940, 634);
            this.StepsShow.TabIndex = 206;
            this.StepsShow.Visible = false;
            this.StepsShow.DataError += new DataGridViewDataErrorEventHandler(this.DataGridView_DataError);
            // 
            // ObjectIcon
            // 
            this.ObjectIcon.DataPropertyName = "ObjectIcon";
            this.ObjectIcon.HeaderText = "";
            this.ObjectIcon.Image = Resources.table_icon1;
            this.ObjectIcon.Name = "ObjectIcon";
            this.ObjectIcon.ReadOnly = true;
            this.ObjectIcon.Width = 30;
            // 
            // RowNum
            // 
            this.RowNum.HeaderText = "RowNum";
            this.RowNum.Name = "RowNum";
            this.RowNum.ReadOnly = true;
            this.RowNum.Visible = false;
            // 
            // Nome
            // 
            this.Nome.DataPropertyName = "Nome";
            this.Nome.HeaderText = "Nome";
            this.Nome.Name = "Nome";
            this.Nome.ReadOnly = true;
            this.Nome.Width = 540;
            // 
            // DeviceID
            // 
            this.DeviceID.DataPropertyName = "DeviceID";
            this.DeviceID.HeaderText = "DeviceID";
            this.DeviceID.Name = "DeviceID";
            this.DeviceID.ReadOnly = true;
            this.DeviceID.Width = 250;
            // 
            // ProgressIcon
            // 
            this.ProgressIcon.DataPropertyName = "ProgressIcon";
            this.ProgressIcon.HeaderText = "";
            this.ProgressIcon.Image = Resources.RunningGrayCircle;
            this.ProgressIcon.Name = "ProgressIcon";
            this.ProgressIcon.ReadOnly = true;
            // 
            // Progress
            // 
            this.Progress.DataPropertyName = "Progress";
            this.Progress.HeaderText = "Progress";
            this.Progress.Name = "Progress";
            this.Progress.ReadOnly = true;
            this.Progress.Visible = false;
            // 
            // Status
            // 
            this.Status.DataPropertyName = "Status";
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            this.Status.Visible = false;
            // 
            // b_Add
            // 
            this.b_Add.FlatStyle = FlatStyle.Flat;
            this.b_Add.Font = new Font("Microsoft Sans Serif", 7F);
            this.b_Add.ForeColor = SystemColors.Control;
            this.b_Add.Image = Resources.source_properties;
            this.b_Add.Location = new Point(15, 3);
            this.b_Add.Name = "b_Add";
            this.b_Add.Size = new Size(20, 21);
            this.b_Add.TabIndex = 208;
            this.b_Add.TextAlign = ContentAlignment.TopCenter;
            this.b_Add.UseVisualStyleBackColor = true;
            this.b_Add.Visible = false;
            // 
            // b_Delete
            // 
            this.b_Delete.FlatStyle = FlatStyle.Flat;
            this.b_Delete.Font = new Font("Microsoft Sans Serif", 7.25F);
            this.b_Delete.ForeColor = SystemColors.Control;
            this.b_Delete.Image = Resources.source_refresh;
            this.b_Delete.Location = new Point(41, 3);
            this.b_Delete.Name = "b_Delete";
            this.b_Delete.Size = new Size(20, 21);
            this.b_Delete.TabIndex = 207;
            this.b_Delete.Tag = "Delete";
            this.b_Delete.UseVisualStyleBackColor = true;
            this.b_Delete.Visible = false;
            // 
            // b_Duplicate
            // 
            this.b_Duplicate.FlatStyle = FlatStyle.Flat;
            this.b_Duplicate.Font = new Font("Microsoft Sans Serif", 7F);
            this.b_Duplicate.ForeColor = SystemColors.Control;
            this.b_Duplicate.Image = Resources.target_edit;
            this.b_Duplicate.Location = new Point(67, 3);
            this.b_Duplicate.Name = "b_Duplicate";
            this.b_Duplicate.Size = new Size(20, 21);
            this.b_Duplicate.TabIndex = 209;
            this.b_Duplicate.TextAlign = ContentAlignment.TopCenter;
            this.b_Duplicate.UseVisualStyleBackColor = true;
            this.b_Duplicate.Visible = false;
            this.b_Duplicate.Click += new System.EventHandler(this.b_Duplicate_Click);
            // 
            // b_Rename
            // 
            this.b_Rename.FlatStyle = FlatStyle.Flat;
            this.b_Rename.Font = new Font("Microsoft Sans Serif", 7F);
            this.b_Rename.ForeColor = SystemColors.Control;
            this.b_Rename.Image = Resources.source_remoterefresh;
            this.b_Rename.Location = new Point(93, 3);
            this.b_Rename.Name = "b_Rename";
            this.b_Rename.Size = new Size(20, 21);
            this.b_Rename.TabIndex = 210;
            this.b_Rename.TextAlign = ContentAlignment.TopCenter;
            this.b_Rename.UseVisualStyleBackColor = true;
            this.b_Rename.Visible = false;
            // 
            // RefreshDisplay
            // 
            this.RefreshDisplay.Enabled = true;
            this.RefreshDisplay.Interval = 15000;
            this.RefreshDisplay.Tick += new System.EventHandler(this.RefreshDisplay_Tick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.b_Add);
            this.panel1.Controls.Add(this.b_Delete);
            this.panel1.Controls.Add(this.b_Rename);
            this.panel1.Controls.Add(this.b_Duplicate);
            this.panel1.Dock = DockStyle.Right;
            this.panel1.Location = new Point(816, 36);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(126, 28);
            this.panel1.TabIndex = 211;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.lVersion, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lStarted, 0, 1);
            this.tableLayoutPanel1.Location = new Point(276, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new Size(945, 67);
            this.tableLayoutPanel1.TabIndex = 212;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.panel2.Controls.Add(this.lblProcessing);
            this.panel2.Controls.Add(this.pBatch);
            this.panel2.Location = new Point(6, 628);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(258, 112);
            this.panel2.TabIndex = 213;
            // 
            // DSMonitor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1221, 752);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.StepsShow);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.llPreviewMode);
            this.Controls.Add(this.lPercnt);
            this.Controls.Add(this.lStep);
            this.Controls.Add(this.Entity_Name);
            this.Controls.Add(this.ImgTimer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSMonitor";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Running";
            this.FormClosing += new FormClosingEventHandler(this.DSRunning_FormClosing);
            this.Load += new System.EventHandler(this.DSRunning_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ImgTimer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.StepsShow)).EndInit();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
