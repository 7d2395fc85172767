/*
 * Form that waits for a background preview run to finish, then reads its JSON result from
 * DealingProtocol and shows it in a read-only grid. All the work happens in the constructor.
 * dsStart polls for the run's ReturnCode, and loadData then fetches the result text. An empty text
 * or a 204 code is handed to Default.ETLExit instead of being shown. Otherwise the caption label
 * comes from WorkToken, the window is sized to fit the screen, and dtShow binds the converted
 * table. Every query is keyed by the current process run ID.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace EvveRo.GALVAZA.Mains
{
    public partial class DSPreview : Form
    {
        public DSPreview()
        {
            DSConstantArea.IsActiveInterface = true;

            try
            {
                // The wait runs before InitializeComponent, so no control exists yet if it hands
                // off to ETLExit.
                dsStart();

                InitializeComponent();

                string r = loadData();
                // An empty result, including one left by a swallowed query error in loadData, is
                // passed to ETLExit with 1 and 18.
                if (string.IsNullOrEmpty(r))
                {
                    Default.ETLExit(1, 18);
                }

                ReturnPreviewObject returnPreviewObject = JsonConvert.DeserializeObject<ReturnPreviewObject>(r);
                // A Code of "204" is treated as no data: the warning is logged and, through
                // DisplayMessage's default, handed to ETLExit.
                if (returnPreviewObject.Code == "204")
                {
                    DisplayMessage("Preview " + DatabaseObjects.LoadControl.RefreshControl.Load_TitleControl + " generation Warning: No data found!", " Return 204");
                }
                else
                {
                    ltblprev.Text = loadTbName();

                    // Starts at 1124×600 and shrinks each dimension to the working area less 100
                    // pixels; for example, a working area 650 pixels high gives 550 < 600, so the
                    // height becomes 550 and the width stays.
                    Size = new Size(1124, 600);
                    if (Screen.PrimaryScreen.WorkingArea.Height - 100 < Size.Height)
                    {
                        Size = new Size(Size.Width, Screen.PrimaryScreen.WorkingArea.Height - 100);
                    }
                    if (Screen.PrimaryScreen.WorkingArea.Width - 100 < Size.Width)
                    {
                        Size = new Size(Screen.PrimaryScreen.WorkingArea.Width - 100, Size.Height);
                    }

                    dtShow(r);
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including a malformed JSON result, is logged and handed to
                // ETLExit through DisplayMessage.
                this.DisplayMessage("[DS ERROR: PVW001] Preview " + DatabaseObjects.LoadControl.RefreshControl.Load_TitleControl + " generation failed!", Default.GetExceptionInformation(ex));
            }
        }

        /// <summary>
        /// Logs both texts; Exit defaults to true, so callers must pass false to carry on after the
        /// message.
        /// </summary>
        void DisplayMessage(string msn1, string msn2, bool Exit = true)
        {
            Default.DSUtilLog(msn1, msn2, DSConstantArea.ETLExecutableName, 1, true, false, false, true);
            if (Exit)
            {
                Default.ETLExit(1, 19);
            }
        }

        public void dtShow(string json)
        {

            var dataTable = DSCPreviewShow.ConvertJsonToDataTable(json);

            PreviewShow.BackgroundColor = Color.White;
            PreviewShow.RowHeadersVisible = false;
            PreviewShow.Visible = true;
            // Attached before the data is bound, so grid data errors raised during binding are
            // already swallowed by DataGridView_DataError.
            PreviewShow.DataError += new DataGridViewDataErrorEventHandler(DataGridView_DataError);

            PreviewShow.DataSource = dataTable;
        }

        public void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        private void DSPreview_Load(object sender, EventArgs e)
        {
            // Shifts the window 50 pixels right and 50 pixels down from its opening position.
            this.Location = new Point(this.Location.X + 50, this.Location.Y + 50);
            this.lResale.Text = Default.sInterface_footnote.ToString().Trim();
            this.lVersion.Text = Default.gAppCnstETLTopVrsn;
        }

        private void dsStart()
        {
            #region wait process

            DateTime FInicio = System.DateTime.Now;
            bool bListen = true;

            while (bListen)
            {
                int ReturnCode = -1;
                try
                {
                    // Polls ReturnCode for this run; a query failure is mapped to -1.
                    ReturnCode = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                               string.Format(@"SELECT ReturnCode 
							FROM [DealingProtocol] WITH (NOLOCK) Where ProcessRunID = {0}", DSInstanceControl.DSProcessRunID), null);
                }
                catch (Exception)
                {
                    ReturnCode = -1;
                }

                // A value of -1 logs the no-data warning through DisplayMessage and stops the
                // loop; 2 also stops it, and any other code keeps polling.
                if (ReturnCode == -1)
                {
                    DisplayMessage("Preview " + DatabaseObjects.LoadControl.RefreshControl.Load_TitleControl + " generation Warning: No data found!", " Return -1");

                    bListen = false;
                }
                else
                {
                    if (ReturnCode == 2)
                    {
                        bListen = false;
                    }
                }

                // Checked on every pass regardless of the code: once the time since FInicio
                // exceeds DefaultWaitingTimeMinutes, ETLExit is called with 1 and 20.
                if (System.DateTime.Now.Subtract(FInicio).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                {
                    Default.ETLExit(1, 20);
                }

                // The sleep also runs on the final pass, after bListen is cleared.
                Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
            }

            #endregion
        }

        private string loadData()
        {
            string result = "";
            try
            {
                // Errors are swallowed, leaving the empty string that the constructor treats as no
                // result.
                result = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                              string.Format(@"SELECT [Return] FROM [DealingProtocol] WITH (NOLOCK) 
                 WHERE ProcessRunID = {0}", DSInstanceControl.DSProcessRunID), true);
            }
            catch
            {
            }
            return (result);
        }

        private string loadTbName()
        {
            // Load_TitleControl is the fallback kept if the lookup throws; that failure is logged
            // without exiting.
            string Result = DatabaseObjects.LoadControl.RefreshControl.Load_TitleControl;
            try
            {
                Result = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                            string.Format(@"SELECT WorkTitle FROM [WorkToken] WITH (NOLOCK) 
                                    Where  ProcessRunID = {0}", DSInstanceControl.DSProcessRunID), true);
            }
            catch (Exception ex)
            {
                DisplayMessage("Failed when loading Table Name (" + DatabaseObjects.LoadControl.RefreshControl.Load_TitleControl + ")from worktoken"
                    + string.Format("\r\n{0}", ex.Message), Default.GetExceptionInformation(ex), false);
            }

            // Turns the HTML apostrophe entity back into an apostrophe.
            return Result.Replace("&#39;", "'");
        }

        private void DSPreview_Resize(object sender, EventArgs e)
        {
            // Keeps the version label 137 pixels left of the form width less 12; for example, a
            // width of 1124 gives x = 1112 - 137 = 975.
            int largura = this.Size.Width - 12;
            this.lVersion.Location = new Point(largura - 137, this.lVersion.Location.Y);
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
