/*
 * Runs a window that follows one ETL run, identified by DSInstanceControl.DSProcessRunID, by
 * polling the metadata database and DSSocket. DSRunning_Load waits until the socket reports no
 * pending request and has objects, or calls ETLExit after DefaultWaitingTimeMinutes. It then
 * stamps DateTime_UI on the run's log rows, reads a title and fills the grid once through Loading
 * with Start set. From then on the RefreshDisplay timer reloads the grid and recomputes step and
 * percentage whenever the latest UpdatedAt in zLog_ObjectStats changes. Once no step is left below
 * RUN_NOTATION_END, it reports any Status -1 errors and exits. Closing the window by hand marks
 * the DealingProtocol row as concluded, ends the socket and queues one AgentProtocol row per agent
 * device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX;

namespace EvveRo.GALVAZA.Mains
{

    /// <summary>
    /// The fields below are shared state between the load handler, the timer tick and Loading, all
    /// of which run on the UI thread.
    /// </summary>
    public class DSMonitor : Form
    {
        /// <summary>
        /// RowNum of the last loaded row whose Status is at least RUNNING, used as the scroll
        /// target; -1 means no such row has been seen, and only Loading assigns it afterwards.
        /// </summary>
        private Int32 editedRowIndex = -1;

        /// <summary>
        /// Holds the DeviceID column visibility chosen by the last b_Duplicate_Click toggle.
        /// </summary>
        private bool bCDisp3;
        /// <summary>
        /// Last max(UpdatedAt) text seen by the tick; a different value triggers a full reload, and
        /// Loading blanks it on the first load so the next tick always counts as a change.
        /// </summary>
        private string sControl1 = "";

        /// <summary>
        /// Set true just before the first Loading call so that call makes the grid visible and
        /// styled; Loading clears it again.
        /// </summary>
        private bool Start = false;
        /// <summary>
        /// Row count of the last grid load, the denominator of the step/percentage display.
        /// </summary>
        private Int32 Tsteps = 0;
        /// <summary>
        /// Sum of Step over this run's zLog_ObjectStats rows, with a null Step counting as 1.
        /// </summary>
        private Int32 Csteps = 0;

        /// <summary>
        /// Reference time for both inactivity timeouts; reset on load and on every tick that sees
        /// new activity.
        /// </summary>
        DateTime LocalTimeStart = DateTime.Now;

        /// <summary>
        /// Wires Resize to re-proportion the grid columns on every window size change.
        /// </summary>
        public DSMonitor()
        {
            InitializeComponent();

            // 2. PARA O REDIMENSIONAMENTO DO CONTEÚDO INTERNO:
            this.Resize += new System.EventHandler(this.Form_Resize);

            // Configurações correctas para DataGridView
            StepsShow.ColumnHeadersVisible = false;    // <- Cabeçalhos
            // With auto-generation off, only the designer columns bound by DataPropertyName show
            // data, so helper columns such as ObjectIconName in the loaded DataTable stay
            // invisible.
            StepsShow.AutoGenerateColumns = false;     // <- AutoGeneration

        }

        /// <summary>
        /// Blocks the UI thread in a polling loop until the run is ready, then fills the header
        /// labels and the grid; any exception only re-enables the timer so monitoring still starts.
        /// </summary>
        private void DSRunning_Load(object sender, EventArgs e)
        {
            // Sizes the columns once before the form is shown, since no Resize has fired yet.
            Form_Resize(sender, e);

            // Title starts empty so the emptiness check after the log read can tell whether a
            // description was found.
            lTitle.Text = string.Empty;
            lVersion.Text = Default.gAppCnstETLTopVrsn;

            Default.DSGetInterface_footnote();
            // Restarts the timeout clock here so the wait loop measures from form load, not from
            // construction.
            LocalTimeStart = DateTime.Now;

            // The timer is kept off through the wait loop and turned on once the socket is
            // ready, or when load fails.
            RefreshDisplay.Enabled = false;

            // Flags the interface as active, then pauses one sleep interval before the first
            // socket poll.
            DSConstantArea.IsActiveInterface = true;
            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

            try
            {
                // wait so that everything is ready ,to refresh
                while (true)
                {
                    // The loop only exits when both hold: no request is waiting for this run id
                    // pair, and the socket reports objects; otherwise it sleeps and polls again.
                    if (!DSSocket.IsRequestWaiting(
                          DSInstanceControl.RunIDInstance_Old,
                          DSInstanceControl.DSProcessRunID))
                        if (DSSocket.IsHaveObjects())
                            break;

                    // Wait limit, e.g. with a 10-minute limit and load at 10:00, the first poll
                    // after 10:10 calls ETLExit with code 14.
                    if (DateTime.Now.Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                        Default.ETLExit(1, 14);  // quantia de minutos que aguarda

                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                }

                // The timer starts only after the socket is ready, so ticks never query a run that
                // has not begun.
                RefreshDisplay.Enabled = true;

                lStep.Text = "";
                lPercnt.Text = "";

                lResale.Text = Default.sInterface_footnote.ToString().Trim();
                // Fallback start text; overwritten below when a log description is found.
                lStarted.Text = "Begin Job execution with metadata as of " +
                                DateTime.Now.ToString("MM-dd-yy HH:mm:ss");

                //format  das datas em formato de data e hora no fuso horário histórico 
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                     string.Format(@"
				{0}
                   UPDATE {1} WITH (ROWLOCK, READPAST, UPDLOCK)
					  SET [DateTime_UI] = DATEADD(MINUTE,{2},[DateTime]) 
						   WHERE [DateTime_UI] is null and 
								ProcessRunID = {3};"

                   , DSConstantArea.SQLDATEFORMAT

                   , Default.vMetaDataSystem_zLog_ETLName,
                   Default.vEntity_TimeZone,
                   DSInstanceControl.DSProcessRunID),
                   DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                   DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                   DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On);

                // Busca pela descrição no momento em que ocorre um refresh somente, não se mantem um label de refresh!                 
                SqlParameter[] parameters =
                {
					new SqlParameter("@RefreshRunID", SqlDbType.NVarChar) { Value = DSInstanceControl.RunIDInstance_Old.Trim() },
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Int32.Parse( Default.vEntity_Key) }
                  };

                // Reads this run's Execution and CheckPoint log rows ordered by User_Key; only the
                // first row is used, as the loop below breaks after one read.
                string queryString = string.Format(@"
					SELECT [User_Key],[DateTime_UI],[Desc] FROM {0}  WITH (NOLOCK) 
                            WHERE  ProcessRunID = {1} 
                            AND (ResultType = {2} OR 
								 ResultType = {3})  
							Order by 1", Default.vMetaDataSystem_zLog_ETLName,
                                         DSInstanceControl.DSProcessRunID,
                                         (Int16)DSEnum.LogFormat.Execution,
                                         (Int16)DSEnum.LogFormat.CheckPoint);

                // Uses its own short-lived connection, closed by the using block before the scalar
                // query below.
                using (SqlConnection conn = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {

                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(queryString, conn)
                    {
                        CommandTimeout = DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                    })
                    {
                        cmd.Parameters.AddRange(parameters);

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            string usrKey = string.Empty;

                            // Takes the first row's Desc as the title and repeats it in the start
                            // line with the current time.
                            while (rdr.Read())
                            {
                                usrKey = rdr["User_Key"].ToString();

                                this.lTitle.Text = rdr["Desc"].ToString().Trim();
                                this.lStarted.Text = string.Format("Begin {0} execution with metadata as of {1:MM-dd-yy HH:mm:ss}",
                                                                    lTitle.Text, DateTime.Now);

                                break;
                            }
                        }
                    }

                    // An empty title here means no row, or a blank Desc; the code pauses one
                    // interval and continues without retrying.
                    if (lTitle.Text == string.Empty)
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                }

                SqlParameter[] scalarParameters =
                {
                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar) { Value = DSInstanceControl.RunIDInstance_Old.Trim() },
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Int32.Parse( Default.vEntity_Key ) }
                };

                // The WorkToken title, when present, replaces the log description as the window
                // title.
                string retScalar = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                           string.Format("SELECT TOP(1) [WorkTitle] FROM [WorkToken] WHERE ProcessRunID = {0}",
                                         DSInstanceControl.DSProcessRunID),
                           false,
                           scalarParameters).ToString().Trim();

                if (!string.IsNullOrEmpty(retScalar)) //então pegou título
                    lTitle.Text = retScalar;

                // Drops the first six characters when the title starts with "Begin", e.g. "Begin
                // Refresh" becomes "Refresh".
                if (lTitle.Text.StartsWith("Begin"))
                    lTitle.Text = lTitle.Text.Substring(6);

                // Start must be true before this Loading call so the grid is shown and sControl1
                // is reset.
                Start = true;
                Loading(1);

                // 900 ms marks the first cycle; the tick's finally block moves it to 1900 ms after
                // the first tick unless cancellation was requested.
                this.RefreshDisplay.Interval = 900;
            }
            catch
            {
                /* all things is fine. I let it run, time may be needed to get part of the results !  */
                RefreshDisplay.Enabled = true;
            }
        }

        /// <summary>
        /// Maps a row's Status and Step to a five-cell progress strip; the order of tests decides
        /// overlaps, e.g. status -1 with step 1 shows the green circle, not the error icon.
        /// </summary>
        private Image GetProgressIcon(int status, int step)
        {
            // CASO: Ainda não começou (status=0, pode ir 0..6)
            // CASO: Iniciado mas esperando (status=1 e step=0)
            if (status == 0 || (status == 1 && step == 0))
            {
                // Status 0 at any step, or status 1 still at step 0, draws five gray circles.
                return this.CreateProgressImage("RunningGrayCircle");
            }
            // CASO: Em execução (step=1)
            else if (step == 1)
            {
                // Step 1 draws five green circles regardless of status, except the two gray cases
                // above.
                return CreateProgressImage("RunningGreenCircle");
            }
            // CASO: Erro (status=-1)
            else if (status == -1)
            {
                // Reached only with step not 1, so status -1 with step 0 draws five error icons.
                return CreateProgressImage("RunningError");
            }
            // CASO: Em andamento com progresso (step >= 2 e status=1)
            else if (step > 1)
            {
                // Limita contador para máximo 5 checks
                int numChecks = Math.Min(step - 1, 5);
                // One check per step past the first, capped at five, e.g. step 3 gives 2 checks
                // and 3 circles, step 9 gives 5 checks.
                return CreateProgressImage("RunningGreenCheck", numChecks);
            }

            // Any other combination, e.g. status 2 with step 0, yields no image for that cell.
            return null;
        }

        /// <summary>
        /// Cria uma imagem de barra de progresso com checks ✓
        /// </summary>
        private Image CreateProgressImage(string iconToDraw, int numberOfChecks = 5)
        {
            // Every strip is five 16x16 cells, giving an 80x16 bitmap whatever icon is drawn.
            const int cellWidth = 16;  // Largura da célula

            const int cellHeight = 16; // Altura da célula

            // A new bitmap is created on every call and stored in the DataTable row by Loading.
            var bitmap = new Bitmap(cellWidth * 5, cellHeight); // 5 células

            using (var g = Graphics.FromImage(bitmap))
            {
                // Transparent background so the grid's row colour shows around the icons.
                g.Clear(Color.Transparent);

                // Only "RunningGreenCheck" varies per cell: the first numberOfChecks cells get
                // checks and the rest circles, e.g. 2 gives check, check, circle, circle, circle.
                for (int i = 0; i < 5; i++)
                {
                    Image iconImage = null;

                    // Matched by exact, case-sensitive string; the names come only from
                    // GetProgressIcon.
                    switch (iconToDraw)
                    {
                        case "RunningGreenCheck":
                            if (i < numberOfChecks)
                                iconImage = EvveRo.Properties.Resources.RunningGreenCheck; // Icone de check green
                            else
                                iconImage = EvveRo.Properties.Resources.RunningGreenCircle;// Círculo vazio
                            break;

                        case "RunningGreenCircle":
                            iconImage = EvveRo.Properties.Resources.RunningGreenCircle; // Em execução
                            break;

                        case "RunningGrayCircle":
                            iconImage = EvveRo.Properties.Resources.RunningGrayCircle; // Esperando execução
                            break;

                        case "RunningError":
                            iconImage = EvveRo.Properties.Resources.RunningError; // Erro
                            break;

                    }
                    // Each resource image is scaled into its 16x16 cell at x = i * 16.
                    g.DrawImage(iconImage, i * cellWidth, 0, cellWidth, cellHeight);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Grid binding errors, such as a cell value the column cannot show, are swallowed so the
        /// grid keeps refreshing instead of raising an error dialog.
        /// </summary>
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Isso evitatá a exceção e permitriá o continuamento da execução
            e.ThrowException = false;
        }

        /// <summary>
        /// The button is hidden in the layout; when clicked it calls ETLExit with code 15.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Default.ETLExit(1, 15);  // O usuário cancelou o processo.
        }


        /// <summary>
        /// Each tick reloads the display only when activity changed, then checks whether every step
        /// has finished and, if so, reports errors and exits.
        /// </summary>
        private void RefreshDisplay_Tick(object sender, EventArgs e)
        {

            // Turned off for the whole tick so another tick cannot arrive while these queries run;
            // finally turns it back on.
            RefreshDisplay.Enabled = false;

            Boolean bProcessErrorExecution = false;

            // Used twice: first as "activity changed" (1) or not (0), then overwritten by the
            // unfinished-step check; in finally, 0 means the run has ended.
            int control1 = 0;

            try
            {

                // Latest UpdatedAt for the run as text (style 126 with the T replaced by a space);
                // any new update therefore gives a different string.
                string lastActivity = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj(
                    string.Format(@"
                    {0}                    
                    SELECT Replace(convert(char(23), max(UpdatedAt), 126), 'T', ' ') FROM [zLog_ObjectStats] WITH (NOLOCK) 
                            Where  ProcessRunID = {1}",
                   DSConstantArea.SQLDATEFORMAT,
                   DSInstanceControl.DSProcessRunID),
                    DSConstantArea.DefaultCommandTimeoutMinutes).ToString();

                // Verifica se ficou tempo a mais esperando ...
                if (StepsShow.Visible && lastActivity == "")
                {
                    // Inactivity exit: the grid is shown, no activity row exists, the limit since
                    // LocalTimeStart has passed and the socket reports the request not running;
                    // then ETLExit code 16.
                    if (DateTime.Now.Subtract(LocalTimeStart).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes) //quantia de minutos que não teve registro de atividade no banco nem informação do socket ...
                        if (!DSSocket.IsRequestRunning(DSInstanceControl.DSProcessRunID))
                            Default.ETLExit(1, 16);  // quantia de minutos aguardando
                }

                // An unchanged timestamp skips the reload and the percentage work.
                if (lastActivity == sControl1)
                    control1 = 0; // Se não mudou as informações não há necessidade de atualização
                else
                {
                    sControl1 = lastActivity;
                    control1 = 1;
                }

                // New activity restarts the timeout clock and reloads the grid, which also
                // refreshes Tsteps before the percentage uses it.
                if (control1 > 0)
                {
                    // reinicia timer para depois poder fornecer nomes nas excessões ...
                    LocalTimeStart = DateTime.Now;

                    Loading(1);

                    #region "calculo do percentual de processamento step by Activity"

                    try
                    {
                        // Sums Step per run, counting a null Step as 1.
                        string sQuery = string.Format(@"
                            SELECT sum(Isnull(Step,1)) as control FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                    Where ProcessRunID = {0}", DSInstanceControl.DSProcessRunID);


                        // A zero sum returns from the tick; the finally block still runs with
                        // control1 at 1, so the run is not treated as finished.
                        Csteps = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(sQuery, null);

                        // àmpulheta parada...
                        if (Csteps == 0)
                            return;

                        #region "controle de acesso falho"
                        // Returns early the same way when the run has no zLog_ObjectStats rows at
                        // all.
                        int control2 = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                                    string.Format(@" SELECT top(1) 1 as control FROM [zLog_ObjectStats]  WITH (NOLOCK) 
										Where ProcessRunID = {0} ",
                                                     DSInstanceControl.DSProcessRunID), null);

                        if (control2 == 0)
                            return;
                        #endregion

                        float fPerctComplete = 1;

                        // Percentage is Csteps / 10 / Tsteps * 100, e.g. 4 rows with a Step sum of
                        // 20 gives 20 / 10 / 4 * 100 = 50; with Tsteps 0 the float division gives
                        // infinity, which the clamp below turns into 100.
                        if (Csteps > 0)
                            fPerctComplete = ((float)Csteps / 10 / Tsteps) * 100;

                        //inicio: ajuste para perto do fim do processamento não apresente mais ..10/00 nem 20/00 ..
                        if (fPerctComplete > 100)
                            fPerctComplete = 100;

                        // Steps shown as ceiling(Tsteps * pct / 100) over Tsteps, e.g. 4 rows at
                        // 62.5% gives ceiling(2.5) = 3, shown as "3/4".
                        lStep.Text = ((Math.Ceiling(Convert.ToDecimal((Tsteps * fPerctComplete) / 100)))) + "/" + Tsteps;
                        // The "#" format prints the value with no decimals, e.g. 50 shows as
                        // "50%".
                        lPercnt.Text = string.Format("{0:#}%", (fPerctComplete));

                    }
                    catch (Exception ex1)
                    {
                        // A failure in the percentage block is logged and the tick continues to
                        // the name list and end checks.
                        Default.DSUtilLog("[DS ERROR: OM0272] General failure Display_Tick",
                                   Default.GetExceptionInformation(ex1),
                                   DSConstantArea.ETLExecutableName, (int)DSEnum.MsgBoxDS.MESSAGEBOX_EXCLAMATION,
                                                                            true, false, false, false, 0, 0);
                    }

                    // Joins, with CHAR(13), the names of rows at Step 1 or 7, counting a null Step
                    // as 1, into one text for the side label.
                    string isMacro = string.Format(@"
                            DECLARE @Names VARCHAR(8000); 
                                    SELECT @Names = COALESCE(@Names + char(13), '') + ObjectName FROM [zLog_ObjectStats] WITH (NOLOCK) 
                                            Where (COALESCE([Step], 1) IN (1,7)) and ProcessRunID = {0}
                                    Select  @Names", DSInstanceControl.DSProcessRunID);

                    Entity_Name.Text = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_Obj(isMacro, DSConstantArea.DefaultCommandTimeoutMinutes).ToString();

                    #endregion
                }

                #region "Consultas de status para controle de finalização " 

                // Always runs, changed or not: returns 1 while any step, with null read as
                // RUN_DONE, is still below RUN_NOTATION_END; 0 means every step has finished.
                control1 = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                                    string.Format(@" -- DSMonitor
                            SELECT top(1) 1 as control FROM [zLog_ObjectStats]  WITH (NOLOCK) 
										Where ProcessRunID = {0} AND 
										      ISNULL([Step],{1}) < {2}",
                                                     DSInstanceControl.DSProcessRunID, (Int16)DSEnum.ETLStepStatus.RUN_DONE, (Int16)DSEnum.ETLStepStatus.RUN_NOTATION_END), null);


                // Only when all steps have finished does it look for a row with Status -1 to
                // decide whether to show the failure message.
                if (control1 == 0)
                    bProcessErrorExecution = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                        string.Format(@" -- DSMonitor
                        SELECT top(1) 1 as control FROM[zLog_ObjectStats]  WITH(NOLOCK) 
                                    Where [Status] = {0} And 
                                        ProcessRunID = {1}", (Int16)(-1), DSInstanceControl.DSProcessRunID), null) == 1;
                #endregion

                // Lets the socket layer check for the run's end on every tick.
                DSSocket.CheckSocketProcessEnd(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old,
                                                            DSInstanceControl.DSProcessRunID);
            }
            catch (Exception exAll)
            {
                // A failed tick is not the end of the job; keep monitoring.
                control1 = 1;
                // A failed tick sets control1 to 1 so finally does not take the finish path; the
                // error is logged and polling goes on.
                Default.DSUtilLog("[DS ERROR: OM0333] General failure Display_Tick",
                                   Default.GetExceptionInformation(exAll),
                                   DSConstantArea.ETLExecutableName, (int)DSEnum.MsgBoxDS.MESSAGEBOX_EXCLAMATION,
                                                                            true, false, false, false, 0, 0);
            }
            finally
            {
                // Lengthens only the first 900 ms interval; later ticks keep 1900 ms.
                if (!Default.cancelToken.IsCancellationRequested) // ETL IN run !
                    if (RefreshDisplay.Interval == 900)
                        RefreshDisplay.Interval = 1900;

                // Finish path, reached when the unfinished-step query returned 0.
                if (control1 == 0)
                {
                    #region * Job_Concept in Job/Operational_Mode ... 
                    //sejá finalizado ! 

                    string tmpErrorMsg = "";
                    lPercnt.Text = "100%";

                    // On a failed run, gathers the error log text before exiting so the user sees
                    // it.
                    if (bProcessErrorExecution)
                    {
                        try
                        {
                            // Joins the run's Error_Exception descriptions with CHAR(13);
                            // descriptions containing ERROR are indented and cut to 80 characters
                            // plus "...".
                            String query = string.Format(@"
                            SELECT top 10 STRING_AGG(CASE 
                                    WHEN [Desc] LIKE '%ERROR%'    
                                        THEN '       ' + Substring(trim([Desc]),1,80) + '...'
                                    ELSE trim([Desc]) 
                                    END , CHAR(13)) AS [Description] 
                            FROM [zLog_ETL]  WITH(NOLOCK) 
								 Where  ProcessRunID = {0} and 
										ResultType =  {1}
                                --order by  zLog_ETL_Key",
                              DSInstanceControl.DSProcessRunID,
                              (Int16)DSEnum.LogFormat.Error_Exception);

                            // If this query fails, tmpErrorMsg stays empty and the failure message
                            // below is still shown.
                            tmpErrorMsg = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(query, false);
                        }
                        catch (Exception ex1)
                        {
                            Default.DSUtilLog("[DS ERROR: OM0366] General failure Display_Tick",
                                       Default.GetExceptionInformation(ex1),
                                       DSConstantArea.ETLExecutableName, (int)DSEnum.MsgBoxDS.MESSAGEBOX_EXCLAMATION,
                                                                                true, false, false, false, 0, 0);
                        }

                        // The failure message wraps the gathered errors between a fixed header and
                        // footer.
                        Default.DSUtilLog(
                            "This process failed to execute, check the steps above and see more details in the log!" +
                            "\r\n\r\n" +
                            tmpErrorMsg +
                            "\r\n\r\nSee more details in the log...", "", DSConstantArea.ETLExecutableName, 1, false, false, false, true, 80000, 0);
                    }

                    // Hides the window and pauses one interval before calling ETLExit with code
                    // 17.
                    this.Visible = false;

                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    Default.ETLExit(1, 17); // Fim do grid ...
                    #endregion
                }

                // Re-enables the timer on every path that reaches finally, including the early
                // returns above.
                RefreshDisplay.Enabled = true;
            }
        }

        /// Configura a largura das colunas, para ocupar o máximo de 
        /// espaço possível no StepsShow 
        private void ResizeDataGridViewColumns()
        {
            // Largura disponível para redimensionar 
            int availableWidth = StepsShow.ClientSize.Width - 145;

            // Redistribui Width proporcionalmente entre colunas visíveis
            // Define proporção para cada coluna (deve somar 1)
            float proporciaoNomeColuna = 0.8f;
            // Width left after subtracting 145 is split 80/20, e.g. a 1085-pixel client area
            // leaves 940: Nome 752, DeviceID 188.
            float proporciaoDeviceIDColuna = 0.2f;

            // Columns are looked up by name, which returns null when no column has that name, so
            // each assignment is guarded.
            if (StepsShow.Columns["Nome"] != null)
                StepsShow.Columns["Nome"].Width = (int)(availableWidth * proporciaoNomeColuna);

            if (StepsShow.Columns["DeviceID"] != null)
                StepsShow.Columns["DeviceID"].Width = (int)(availableWidth * proporciaoDeviceIDColuna);
        }

        /// <summary>
        /// Turns the ObjectIconName text produced by Loading's SQL CASE into a 16x16 resource
        /// image; several names share one image.
        /// </summary>
        private Image GetImageFromResource(string resourceName)
        {
            Bitmap imageResource = null;

            // Mapeia os nomes para os resources, em Englich
            switch (resourceName)
            {
                case "table":
                    imageResource = EvveRo.Properties.Resources.table_icon1;
                    break;
                case "tableau":
                    imageResource = EvveRo.Properties.Resources.Tableau;
                    break;
                case "script":
                    imageResource = EvveRo.Properties.Resources.Script;
                    break;
                case "export2csv":
                    imageResource = EvveRo.Properties.Resources.CSV_16x16;
                    break;
                case "powerbi":
                    imageResource = EvveRo.Properties.Resources.PowerBI_a_16x16;
                    break;
                case "view":
                    imageResource = EvveRo.Properties.Resources.view;
                    break;
                case "python":
                    imageResource = EvveRo.Properties.Resources.python_16x16;
                    break;
                case "tsqlscript":
                    imageResource = EvveRo.Properties.Resources.t_sql_script_16x16;
                    break;
                case "statement":
                    imageResource = EvveRo.Properties.Resources.table_icon1;
                    break;
                case "specialexport2csv":
                    imageResource = EvveRo.Properties.Resources.CSV_16x16;
                    break;
                case "job":
                    imageResource = EvveRo.Properties.Resources.Job;
                    break;
                case "datasource":
                    imageResource = EvveRo.Properties.Resources.SQL_16x16;
                    break;

                // Unknown names fall back to the table icon, matching the SQL CASE's own ELSE
                // 'table'.
                default:
                    imageResource = EvveRo.Properties.Resources.table_icon1; // Imagem padrão
                    break;
            }
            return imageResource;
        }

        // 3. EVENTO DE REDIMENSIONAMENTO DO FORMULÁRIO:
        private void Form_Resize(object sender, EventArgs e)
        {
            // Only re-proportions the grid columns; the layout's anchors move and size everything
            // else.
            ResizeDataGridViewColumns();
        }


        /// <summary>
        /// Only a close started by the user shows the prompt; on "Yes" the run is marked concluded
        /// in the database and the socket is shut down, and e.Cancel is never set, so the form
        /// closes after either answer.
        /// </summary>
        private void DSRunning_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                DialogResult result = MessageBox.Show(
                    "Do you wish to complete the execution of this task and its respective steps?",
                    "Confirm",
                    MessageBoxButtons.YesNo);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // Sets ReturnCode to RUN_CONCLUDE when it is RUN_IN_PROCESS or RUN_ENQUEUE; a
                    // null is treated as RUN_CONCLUDE and other codes are kept.
                    string sqlCommands =
                                string.Format(
                                   @"----- Close Form!
                                    Declare @ProcessRunID BigInt = {0}, 
                                        @RequestCode Int = {1},@Executor_PID Int = {2},
                                        @RCodeError Int = {3}, @RCodeCompleted Int = {4},
                                        @RCodeWait Int = {5},@RCodeProcessing Int = {6};
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                                            SET ReturnCode = CASE COALESCE(ReturnCode,@RCodeCompleted)  
                                                                    WHEN  @RCodeProcessing  THEN @RCodeCompleted
                                                                    WHEN  @RCodeWait  THEN @RCodeCompleted
                                                                    Else COALESCE(ReturnCode,@RCodeCompleted)  
                                                             End 
                                            From [DealingProtocol] WHERE {7};",

                                            DSInstanceControl.DSProcessRunID,
                                            (Int16)DSEnum.RequestCode.ETLRefresh,
                                            DSConstantArea.EnvrmProcessID,
                                            (Int16)DSEnum.RequestStatus.RUN_ERROR,
                                            (Int16)DSEnum.RequestStatus.RUN_CONCLUDE,
                                            (Int16)DSEnum.RequestStatus.RUN_ENQUEUE,
                                            (Int16)DSEnum.RequestStatus.RUN_IN_PROCESS,

                                            // se estiver vinculado a uma ação orquestral como refresh
                                            // registra pelo DealingProtocol_Key
                                            DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey > 0 ?

                                            string.Format(@"
													DealingProtocol_Key = {0}",
                                                                      DatabaseObjects.LoadControl.RefreshControl.DealingProtocolKey
                              ) : string.Format(@"
													ProcessRunID = {0}",
                                                DSInstanceControl.DSProcessRunID)
                                    );

                    // Passed with the batch to ExecuteNonQuery alongside the formatted values.
                    SqlParameter[] parameters =
                    {
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                    };

                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                                                            sqlCommands,
                                                            DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                                            DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                                            DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                                                            parameters);

                    // The socket is ended and its object control closed only after the database
                    // update.
                    DSSocket.SocketProcessEnd(DSInstanceControl.DSProcessRunID);
                    DSSocket.CloseObjectControl();

                    #region "Inclui o process hunter"
                    // Builds one AgentProtocol insert per entry in DSUtil.dicAgentDeviceList and
                    // runs them as a single batch; any exception in this block is ignored and
                    // closing continues.
                    try
                    {
                        string sqlStr = "";

                        foreach (KeyValuePair<int, DSWindowsDevice> kvp in DSUtil.dicAgentDeviceList)
                        {
                            // Keys of 0 or below are kept as the device, and positive keys are
                            // replaced by MasterDevicePK, e.g. keys {0, 5, 9} give devices 0,
                            // master, master.
                            int device = kvp.Key;

                            if (kvp.Key > 0)
                                device = DSUtil.MasterDevicePK;

                            // Each insert uses RequestCode ETLHunt, the run id in the command text
                            // and comment, Status AllEnabled.DISABLED and Enabled LineOnOff.YES.
                            sqlStr += string.Format(
                                                @"
							Insert into [AgentProtocol]
							  ([Entity_Key],[User_Key],[EntityID]
								  ,[RequestCode] ,[RequestCommand]
								  ,[ReceivedAt_DT],[UpdatedAt],[CreatedAt],[LastRun_DT],[NextRun_DT],[ProcessRunID],[Comment]
								  ,[AgentDevice_Key],[Status],[Enabled],[LineOwnerID])
							  VALUES (@Entity_Key,@User_Key,@EntityID
								  ,{0},'-e ' + @EntityID + ' -k {1} -mkz 103'
								  ,Getdate(),Getdate(),Getdate(),Getdate(),Getdate(),{2},'Process hunter, capture #{3}'
								  ,{4},{5}, {6},@LineOwnerID);",
                                    (Int16)DSEnum.RequestCode.ETLHunt,
                                    DSInstanceControl.DSProcessRunID,
                                    DSInstanceControl.DSProcessRunID,

                                    DSInstanceControl.DSProcessRunID,
                                    device,
                                    (Int32)DSEnum.AllEnabled.DISABLED,
                                    (Int32)DSEnum.LineOnOff.YES);
                        }

                        // One parameter set serves every statement in the batch; a null or empty
                        // user key becomes "0".
                        SqlParameter[] hunterParameters =
                        {
                            new SqlParameter("@Entity_Key", SqlDbType.NVarChar) { Value = Convert.ToString((object)Default.vEntity_Key) },
                            new SqlParameter("@User_Key", SqlDbType.NVarChar) { Value = (!string.IsNullOrEmpty(Default.vUser_Key) ? Default.vUser_Key : "0") },
                            new SqlParameter("@EntityID", SqlDbType.NVarChar) { Value = Convert.ToString((object)Default.vEntity_EntityID) },
                            new SqlParameter("@LineOwnerID", SqlDbType.NVarChar) { Value = Convert.ToString((object)DSConstantArea.OwnerId) }
                        };

                        DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery( sqlStr, 
                                                           DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, 
                                                           DatabaseObjects.MainConnector.MetaDataSystem.LogOn, 
                                                           DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                                                           hunterParameters);
                    }

                    catch (Exception) { }
                    #endregion
                }
            }
        }

        private void pBatch_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Flips DeviceID column visibility; the button is hidden in the layout.
        /// </summary>
        private void b_Duplicate_Click(object sender, EventArgs e)
        {
            bCDisp3 = !StepsShow.Columns["DeviceID"].Visible;
            StepsShow.Columns["DeviceID"].Visible = bCDisp3;
        }

        /// <summary>
        /// Reloads every zLog_ObjectStats row for the run into a fresh DataTable with icon bitmaps,
        /// binds it to the grid, sets Tsteps and scrolls toward the last running row; any failure
        /// is logged and the old grid stays.
        /// </summary>
        private void Loading(int disp_on)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    string queryString = string.Empty;
                    conn.Open();

                    string outSuffix = string.Empty;
                    string aux = string.Empty;

                    // Fixed caption set on every load.
                    llPreviewMode.Text = "Remote Execution Monitoring";

                    // Builds the display name from Step and RecCount; BETWEEN is inclusive, so
                    // Step 3 takes the first branch, e.g. Step 3 with RecCount 120 gives "Obj (120
                    // lines loading)"; a null Step becomes StandBY and a null Status becomes
                    // WAIT_ENQUEUE.
                    queryString = string.Format(@"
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
                                            WHEN 1 THEN 'table'
                                            WHEN 2 THEN 'tableau'
											WHEN 3 THEN 'script'
											WHEN 5 THEN 'export2csv'
											WHEN 6 THEN 'powerbi'
											WHEN 7 THEN 'view'
											WHEN 9 THEN 'python'
											WHEN 10 THEN 'tsqlscript'
											WHEN 11 THEN 'statement'
											WHEN 12 THEN 'specialexport2csv'
											WHEN 13 THEN 'job'
											WHEN 14 THEN 'datasource'
                                            ELSE 'table'
                                        END AS ObjectIconName,
                                        ROW_NUMBER() OVER(
                                            ORDER BY[ProcessRunID] DESC, zLog_ObjectStats_Key, [DTBegin]
                                        ) AS RowNum
                                    FROM(
                                        SELECT
                                            [ObjectName],
                                            DeviceID,
                                            ISNULL([Step],{0}) AS Step,
                                            ISNULL([Status],{1}) AS Status,
                                            [ObjectType],
                                            RecCount,
                                            [ProcessRunID],
                                            zLog_ObjectStats_Key,
                                            [DTBegin],
                                            [index]
                                        FROM [zLog_ObjectStats] WITH (NOLOCK)
                                        WHERE ProcessRunID = {2}
                                    ) AS S
                                    ORDER BY S.[ProcessRunID] DESC, S.[index], S.zLog_ObjectStats_Key, S.[DTBegin];"

                                    , (Int16)DSEnum.ETLStepStatus.StandBY,
                                      (Int16)DSEnum.ETLStepStatus.WAIT_ENQUEUE,
                                       DSInstanceControl.DSProcessRunID);

                    // These parameters are added to the command; the query values themselves are
                    // formatted into the text.
                    SqlParameter[] parameters =
                   {
                       new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Int32.Parse(Default.vEntity_Key) },
                       new SqlParameter("@RefreshRunID", SqlDbType.NVarChar) { Value = DSInstanceControl.RunIDInstance_Old.Trim() }
                   };


                    // instancia comando cone recurso try/using 
                    using (SqlCommand cmd = new SqlCommand(queryString, conn)
                    {
                        CommandTimeout = DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                    })
                    {
                        cmd.Parameters.AddRange(parameters);

                        #region <<  controle de run e liberação de código pro datagridview  >>
                        // DataTable para funcionamento das barras de progresso
                        // Criar uma DataTable para armazenar os dados
                        DataTable dt = new DataTable();
                        // RowNum is typed int and the two icon columns Bitmap before Load, so Load
                        // fills them with those types and adds the remaining reader columns
                        // itself.
                        dt.Columns.Add("RowNum");
                        dt.Columns["RowNum"].DataType = typeof(int);

                        dt.Columns.Add("ObjectIcon");
                        dt.Columns["ObjectIcon"].DataType = typeof(Bitmap);

                        dt.Columns.Add("ProgressIcon");
                        dt.Columns["ProgressIcon"].DataType = typeof(Bitmap);


                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // Carregar os dados na DataTable
                            dt.Load(rdr);

                            // Preencher as imagens e o progresso
                            foreach (DataRow row in dt.Rows)
                            {
                                // Icons are built after Load because the image columns come from
                                // names and numbers, not from the database.
                                row["ObjectIcon"] = GetImageFromResource(row["ObjectIconName"].ToString());
                                row["ProgressIcon"] = GetProgressIcon(Convert.ToInt32(row["Status"]), Convert.ToInt32(row["Progress"]));

                                row["RowNum"] = Convert.ToInt32(row["RowNum"]);
                                // Determinar linha sendo editada com base no status
                                if (Convert.ToInt32(row["Status"]) >= (int)DSEnum.ETLStepStatus.RUNNING)
                                {
                                    // The loop does not stop at a match, so the last row at or
                                    // above RUNNING wins.
                                    editedRowIndex = Convert.ToInt32(row["RowNum"]);
                                }
                            }

                            // Configurar DataGridView para usar DataTable
                            StepsShow.DataSource = dt;
                            // Updated on every load, so the next percentage uses the current row
                            // count.
                            Tsteps = dt.Rows.Count;

                            // Usar o valor da coluna RowNum para determinar o scroll
                            if (editedRowIndex != -1 && editedRowIndex < StepsShow.Rows.Count)
                            {
                                // editedRowIndex é o RowNum, não o índice no grid!
                                int targetRowIndex = editedRowIndex;
                                // Centres the target in the visible area, e.g. target 30 with 10
                                // visible rows makes row 25 first; Math.Max keeps it at 0 or above
                                // for targets near the top.
                                int visibleRows = StepsShow.DisplayedRowCount(true);
                                int firstVisible = Math.Max(0, targetRowIndex - (visibleRows / 2));

                                StepsShow.FirstDisplayedScrollingRowIndex = firstVisible;
                            }
                        }
                        #endregion

                        // First-load setup only: clears the side label, shows and locks the grid,
                        // and blanks sControl1 so the next tick treats any timestamp as new.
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
            }
            catch (Exception exAll)
            {
                // Load failures are logged and not rethrown, so the caller's tick continues.
                Default.DSUtilLog("[DS ERROR: OM0444] General failure while loading data from table, check data sources!",
                                    Default.GetExceptionInformation(exAll),
                                    DSConstantArea.ETLExecutableName, (int)DSEnum.MsgBoxDS.MESSAGEBOX_EXCLAMATION,
                                                                             true, false, false, true);
            }
        }

        /// <summary>
        /// Disposes the component container, which holds the RefreshDisplay timer, before the base
        /// form cleanup.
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
        /// Builds the layout: the grid starts hidden until the first Loading, grid columns bind by
        /// DataPropertyName, and the timer is created enabled at 15000 ms, which the load handler
        /// turns off and later replaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSMonitor));
            this.lTitle = new System.Windows.Forms.Label();
            this.lVersion = new System.Windows.Forms.Label();
            this.lStarted = new System.Windows.Forms.Label();
            this.lResale = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.llPreviewMode = new System.Windows.Forms.Label();
            this.lPercnt = new System.Windows.Forms.Label();
            this.lStep = new System.Windows.Forms.Label();
            this.pBatch = new System.Windows.Forms.Label();
            this.Entity_Name = new System.Windows.Forms.Label();
            this.lblProcessing = new System.Windows.Forms.Label();
            this.ImgTimer = new System.Windows.Forms.PictureBox();
            this.StepsShow = new System.Windows.Forms.DataGridView();
            this.ObjectIcon = new System.Windows.Forms.DataGridViewImageColumn();
            this.RowNum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Nome = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeviceID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ProgressIcon = new System.Windows.Forms.DataGridViewImageColumn();
            this.Progress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.b_Add = new System.Windows.Forms.Button();
            this.b_Delete = new System.Windows.Forms.Button();
            this.b_Duplicate = new System.Windows.Forms.Button();
            this.b_Rename = new System.Windows.Forms.Button();
            this.RefreshDisplay = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.ImgTimer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StepsShow)).BeginInit();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lTitle
            // 
            this.lTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lTitle.Location = new System.Drawing.Point(3, 0);
            this.lTitle.Name = "lTitle";
            this.lTitle.Size = new System.Drawing.Size(466, 23);
            this.lTitle.TabIndex = 205;
            this.lTitle.Text = "Job 00 Running";
            // 
            // lVersion
            // 
            this.lVersion.Dock = System.Windows.Forms.DockStyle.Right;
            this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lVersion.Location = new System.Drawing.Point(814, 0);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(128, 33);
            this.lVersion.TabIndex = 204;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lStarted
            // 
            this.lStarted.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lStarted.AutoSize = true;
            this.lStarted.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.lStarted.Location = new System.Drawing.Point(3, 52);
            this.lStarted.Name = "lStarted";
            this.lStarted.Size = new System.Drawing.Size(236, 15);
            this.lStarted.TabIndex = 203;
            this.lStarted.Text = "Begin Job execution with metadata as of ";
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lResale.Location = new System.Drawing.Point(6, 91);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 202;
            this.lResale.Text = "Resales";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(1091, 711);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 29);
            this.btnCancel.TabIndex = 194;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // llPreviewMode
            // 
            this.llPreviewMode.AutoEllipsis = true;
            this.llPreviewMode.BackColor = System.Drawing.Color.Transparent;
            this.llPreviewMode.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.llPreviewMode.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.llPreviewMode.Location = new System.Drawing.Point(6, 8);
            this.llPreviewMode.Name = "llPreviewMode";
            this.llPreviewMode.Size = new System.Drawing.Size(221, 80);
            this.llPreviewMode.TabIndex = 200;
            this.llPreviewMode.Text = "Upload Now ...";
            this.llPreviewMode.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // lPercnt
            // 
            this.lPercnt.BackColor = System.Drawing.Color.Transparent;
            this.lPercnt.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lPercnt.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lPercnt.Location = new System.Drawing.Point(27, 184);
            this.lPercnt.Name = "lPercnt";
            this.lPercnt.Size = new System.Drawing.Size(179, 47);
            this.lPercnt.TabIndex = 199;
            this.lPercnt.Text = "100%";
            this.lPercnt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lStep
            // 
            this.lStep.BackColor = System.Drawing.Color.Transparent;
            this.lStep.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lStep.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lStep.Location = new System.Drawing.Point(51, 140);
            this.lStep.Name = "lStep";
            this.lStep.Size = new System.Drawing.Size(130, 29);
            this.lStep.TabIndex = 198;
            this.lStep.Text = "10/10";
            this.lStep.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pBatch
            // 
            this.pBatch.BackColor = System.Drawing.Color.Transparent;
            this.pBatch.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pBatch.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pBatch.Location = new System.Drawing.Point(2, 66);
            this.pBatch.Name = "pBatch";
            this.pBatch.Size = new System.Drawing.Size(105, 21);
            this.pBatch.TabIndex = 197;
            this.pBatch.Text = "Upload Now ...";
            this.pBatch.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.pBatch.Visible = false;
            this.pBatch.Click += new System.EventHandler(this.pBatch_Click);
            // 
            // Entity_Name
            // 
            this.Entity_Name.AutoEllipsis = true;
            this.Entity_Name.BackColor = System.Drawing.Color.Transparent;
            this.Entity_Name.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Entity_Name.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Entity_Name.Location = new System.Drawing.Point(6, 319);
            this.Entity_Name.Name = "Entity_Name";
            this.Entity_Name.Size = new System.Drawing.Size(245, 315);
            this.Entity_Name.TabIndex = 196;
            this.Entity_Name.Text = "Upload Now ...";
            // 
            // lblProcessing
            // 
            this.lblProcessing.AutoSize = true;
            this.lblProcessing.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProcessing.Location = new System.Drawing.Point(3, 45);
            this.lblProcessing.Name = "lblProcessing";
            this.lblProcessing.Size = new System.Drawing.Size(198, 21);
            this.lblProcessing.TabIndex = 195;
            this.lblProcessing.Text = "Processing, please wait...";
            this.lblProcessing.UseWaitCursor = true;
            // 
            // ImgTimer
            // 
            this.ImgTimer.BackColor = System.Drawing.Color.Transparent;
            this.ImgTimer.Image = EvveRo.Properties.Resources.load;
            this.ImgTimer.Location = new System.Drawing.Point(6, 91);
            this.ImgTimer.Name = "ImgTimer";
            this.ImgTimer.Size = new System.Drawing.Size(221, 221);
            this.ImgTimer.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ImgTimer.TabIndex = 193;
            this.ImgTimer.TabStop = false;
            // 
            // StepsShow
            // 
            this.StepsShow.AllowUserToAddRows = false;
            this.StepsShow.AllowUserToDeleteRows = false;
            this.StepsShow.AllowUserToResizeColumns = false;
            this.StepsShow.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.StepsShow.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.StepsShow.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.StepsShow.BackgroundColor = System.Drawing.SystemColors.ActiveBorder;
            this.StepsShow.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.ActiveCaption;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlLight;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.StepsShow.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.StepsShow.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.StepsShow.ColumnHeadersVisible = false;
            this.StepsShow.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ObjectIcon,
            this.RowNum,
            this.Nome,
            this.DeviceID,
            this.ProgressIcon,
            this.Progress,
            this.Status});
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.Transparent;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.StepsShow.DefaultCellStyle = dataGridViewCellStyle3;
            this.StepsShow.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.StepsShow.GridColor = System.Drawing.SystemColors.ControlLight;
            this.StepsShow.Location = new System.Drawing.Point(276, 67);
            this.StepsShow.MultiSelect = false;
            this.StepsShow.Name = "StepsShow";
            this.StepsShow.ReadOnly = true;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.Color.Transparent;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.StepsShow.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.StepsShow.RowHeadersVisible = false;
            this.StepsShow.RowHeadersWidth = 51;
            this.StepsShow.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.StepsShow.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.StepsShow.RowTemplate.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.Transparent;
            this.StepsShow.RowTemplate.DefaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.StepsShow.Size = new System.Drawing.Size(940, 634);
            this.StepsShow.TabIndex = 206;
            this.StepsShow.Visible = false;
            this.StepsShow.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.DataGridView_DataError);
            // 
            // ObjectIcon
            // 
            this.ObjectIcon.DataPropertyName = "ObjectIcon";
            this.ObjectIcon.HeaderText = "";
            this.ObjectIcon.Image = EvveRo.Properties.Resources.table_icon1;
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
            this.ProgressIcon.Image = EvveRo.Properties.Resources.RunningGrayCircle;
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
            this.b_Add.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Add.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Add.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Add.Image = EvveRo.Properties.Resources.source_properties;
            this.b_Add.Location = new System.Drawing.Point(15, 3);
            this.b_Add.Name = "b_Add";
            this.b_Add.Size = new System.Drawing.Size(20, 21);
            this.b_Add.TabIndex = 208;
            this.b_Add.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Add.UseVisualStyleBackColor = true;
            this.b_Add.Visible = false;
            // 
            // b_Delete
            // 
            this.b_Delete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Delete.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25F);
            this.b_Delete.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Delete.Image = EvveRo.Properties.Resources.source_refresh;
            this.b_Delete.Location = new System.Drawing.Point(41, 3);
            this.b_Delete.Name = "b_Delete";
            this.b_Delete.Size = new System.Drawing.Size(20, 21);
            this.b_Delete.TabIndex = 207;
            this.b_Delete.Tag = "Delete";
            this.b_Delete.UseVisualStyleBackColor = true;
            this.b_Delete.Visible = false;
            // 
            // b_Duplicate
            // 
            this.b_Duplicate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Duplicate.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Duplicate.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Duplicate.Image = EvveRo.Properties.Resources.target_edit;
            this.b_Duplicate.Location = new System.Drawing.Point(67, 3);
            this.b_Duplicate.Name = "b_Duplicate";
            this.b_Duplicate.Size = new System.Drawing.Size(20, 21);
            this.b_Duplicate.TabIndex = 209;
            this.b_Duplicate.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.b_Duplicate.UseVisualStyleBackColor = true;
            this.b_Duplicate.Visible = false;
            this.b_Duplicate.Click += new System.EventHandler(this.b_Duplicate_Click);
            // 
            // b_Rename
            // 
            this.b_Rename.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.b_Rename.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.b_Rename.ForeColor = System.Drawing.SystemColors.Control;
            this.b_Rename.Image = EvveRo.Properties.Resources.source_remoterefresh;
            this.b_Rename.Location = new System.Drawing.Point(93, 3);
            this.b_Rename.Name = "b_Rename";
            this.b_Rename.Size = new System.Drawing.Size(20, 21);
            this.b_Rename.TabIndex = 210;
            this.b_Rename.TextAlign = System.Drawing.ContentAlignment.TopCenter;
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
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(816, 36);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(126, 28);
            this.panel1.TabIndex = 211;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.lVersion, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lStarted, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(276, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(945, 67);
            this.tableLayoutPanel1.TabIndex = 212;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.panel2.Controls.Add(this.lResale);
            this.panel2.Controls.Add(this.lblProcessing);
            this.panel2.Controls.Add(this.pBatch);
            this.panel2.Location = new System.Drawing.Point(6, 628);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(509, 125);
            this.panel2.TabIndex = 213;
            // 
            // DSMonitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1221, 752);
            this.Controls.Add(this.StepsShow);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.llPreviewMode);
            this.Controls.Add(this.lPercnt);
            this.Controls.Add(this.lStep);
            this.Controls.Add(this.Entity_Name);
            this.Controls.Add(this.ImgTimer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSMonitor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Running";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DSRunning_FormClosing);
            this.Load += new System.EventHandler(this.DSRunning_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ImgTimer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.StepsShow)).EndInit();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Owns the timer so Dispose stops it with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lTitle;
        private System.Windows.Forms.Label lVersion;
        private System.Windows.Forms.Label lStarted;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label llPreviewMode;
        private System.Windows.Forms.Label lPercnt;
        private System.Windows.Forms.Label lStep;
        private System.Windows.Forms.Label pBatch;
        private System.Windows.Forms.Label Entity_Name;
        private System.Windows.Forms.Label lblProcessing;
        private System.Windows.Forms.PictureBox ImgTimer;
        /// <summary>
        /// Bound to the DataTable built by Loading; read-only and hidden until the first load.
        /// </summary>
        private System.Windows.Forms.DataGridView StepsShow;
        private System.Windows.Forms.Button b_Add;
        private System.Windows.Forms.Button b_Delete;
        private System.Windows.Forms.Button b_Duplicate;
        private System.Windows.Forms.Button b_Rename;
        /// <summary>
        /// Drives RefreshDisplay_Tick; enabled and interval are changed by the load handler and the
        /// tick itself.
        /// </summary>
        private System.Windows.Forms.Timer RefreshDisplay;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.DataGridViewImageColumn ObjectIcon;
        private System.Windows.Forms.DataGridViewTextBoxColumn RowNum;
        private System.Windows.Forms.DataGridViewTextBoxColumn Nome;
        private System.Windows.Forms.DataGridViewTextBoxColumn DeviceID;
        private System.Windows.Forms.DataGridViewImageColumn ProgressIcon;
        private System.Windows.Forms.DataGridViewTextBoxColumn Progress;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
    }

}
