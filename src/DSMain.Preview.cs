/*
 * Loads a capped preview of a statement's source data into a DataTable, hands preview and
 * data-warehouse-view work to a remote agent device, and handles several main-form events. For
 * OData, a source URL is built from the data source's base URL and the statement's table, the HTTP
 * response is read as JSON or XML, and the values go into string columns named after the
 * statement's control columns. Google Sheet sources are delegated to DSCGSheetLoad. The two remote
 * methods follow the same sequence: pause the UI watchdog, create a new run instance, pick the
 * agent device, log the transfer, start the socket protocol, then resume the watchdog. The
 * load-type radio handlers share state such as LlControl, LastSelectedStatementID, the lock flag
 * and the cUpdatedate and cOptionValue combos, and their guard order decides when the layout
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ds.tools.lib;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace EvveRo
{
    public partial class
         DSMain : Form
    {
        #region Method
        #region GetOData_GsheetDT
        /// <summary>
        /// GetOData_GsheetDT is for Odata and GSheet http fetch data methods
        /// </summary>
        /// <param name="stmId"></param>
        /// <param name="connectionString"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public static DataTable GetOData_GsheetDT(int stmId, string connectionString, DSC.DataSource_Type typeId)
        {
            // The statement lookup below sits outside the try block, so an unknown stmId throws to
            // the caller instead of being logged here.
            string sConnectionstring = connectionString;
            DSC.Model.DSStatement _DSStatement = (DSC.Model.DSStatement)Default.dicStatement[stmId];
            DataTable _Datatable = new DataTable();
            /// <summary>
            /// https://docs.oasis-open.org/odata/odata-json-format/v4.01/os/odata-json-format-v4.01-os.html
            /// Odata
            /// </summary>
            try
            {
                // Each case fills _Datatable in place, and the table is always returned at the
                // end. A source type without a case returns an empty table with no columns.
                switch (typeId)
                {
                    case DSC.DataSource_Type.ODATA:
                        #region odata
                        // With an empty connection string, nothing is fetched and the returned
                        // table has no columns.
                        if (!string.IsNullOrEmpty(sConnectionstring))
                        {
                            int iIndex = 0;
                            try
                            {
                                // The column list is cleared first so BuildColumnList rebuilds it
                                // for this statement and does not append to a previous run's list.
                                _DSStatement.Work_CtrlColumnSList = string.Empty;
                                DSC.DatabaseObjects.DSCMapping.BuildColumnList(_DSStatement.vStatement_SQLStatement, _DSStatement, IsParse);
                                string selectTop = _DSStatement.Work_CtrlColumnSList;
                                string sCTable = DSC.Model.DSStatement.GetOriginalTableFromStatement((DSC.Model.DSStatement)_DSStatement);
                                string _sTableName = string.Empty;
                                _sTableName = sCTable;

                                // The resolved table name is also published to
                                // Default.DSinfo_TableName for other code that reads it.
                                Default.DSinfo_TableName = sCTable;
                                string[] vEntriesValues = { "" };
                                string sList = string.Empty;
                                //
                                foreach (string item in _DSStatement.Work_CtrlColumnName)
                                {
                                    sList += @",C";
                                }
                                sList.Substring(1).Replace(",", ";").Replace("C", "NULL").Split(';');
                                string qOdata = string.Empty;
                                qOdata = _sTableName;
                                string sInputOData = Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_OURL;
                                sInputOData = sInputOData.Trim();
                                // A trailing slash is added so the table name can be appended
                                // directly. For example, a base URL of "base/svc" becomes
                                // "base/svc/".
                                if (!sInputOData.EndsWith(@"/"))
                                    sInputOData = sInputOData.Trim() + @"/";
                                //
                                _sTableName = qOdata;
                                // If the table text has no $top, the preview is capped at 40 rows.
                                // For example, "Customers" becomes "Customers?$top=40", and the
                                // request goes to "base/svc/Customers?$top=40". A table text that
                                // already has $top is used as given.
                                if (!(_sTableName).Contains(@"$top"))
                                {
                                    _sTableName = (_sTableName) + @"" + "?$top=40" + @"";
                                }
                                string urlodata = sInputOData + (_sTableName);
                                WebResponse response = null;
                                string svcCredentials = string.Empty;
                                // Credentials are sent only when a username is set. They take the
                                // form "user:password" with a null password treated as empty, and
                                // are then Base64-encoded. For example, "user:pass" becomes
                                // "dXNlcjpwYXNz".
                                if (Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_Username.Trim() != string.Empty)
                                {
                                    svcCredentials = Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_Username.Trim() + ":" + (Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_Password ?? "").Trim();
                                    svcCredentials = Convert.ToBase64String(ASCIIEncoding.Default.GetBytes(svcCredentials));
                                }
                                var httpRequest = (HttpWebRequest)WebRequest.Create(urlodata);
                                httpRequest.Timeout = -1;  // Infinite timeout
                                httpRequest.KeepAlive = false;
                                // The header value is the data source's scheme text, a space, then
                                // the encoded credentials. With no username, this is the scheme
                                // followed by a trailing space.
                                httpRequest.Headers[@"Authorization"] = Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim() + " " + svcCredentials;
                                httpRequest.UserAgent = RefreshControl.Odata_UserAgent;
                                if (Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_AllowUnsafeDownload)
                                {
                                    httpRequest.ServerCertificateValidationCallback =
                                    delegate (object sender,
                                                System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                                System.Security.Cryptography.X509Certificates.X509Chain chain,
                                                System.Net.Security.SslPolicyErrors sslPolicyErrors)
                                    {
                                        return true; // **** Always accept
                                    };
                                }
                                // The call blocks until the server responds. An HTTP or network
                                // failure leaves the inner catch, is rethrown, and is logged by
                                // the outer catch.
                                response = httpRequest.GetResponse();
                                //
                                foreach (string item in _DSStatement.Work_CtrlColumnName)
                                {
                                    // Every preview column is typed as string whatever the source
                                    // type, so the JSON and XML paths can store raw values without
                                    // conversion.
                                    _Datatable.Columns.Add(DSToolkitBase.DSUnBracket(item, false), typeof(string));
                                }

                                // Any Content-Type that does not contain "XML" (case-insensitive)
                                // is treated as JSON.
                                if (!(response.Headers["Content-Type"].ToString().ToUpper().Contains("XML")))
                                {
                                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                                    {
                                        string result = sr.ReadToEnd();
                                        JavaScriptSerializer js = new JavaScriptSerializer();
                                        var objText = js.DeserializeObject(result);
                                        object[] oData = null;
                                        // In the OData JSON format, rows sit in the top-level
                                        // "value" array. If that key is absent, oData stays null
                                        // and the table keeps its columns but gets no rows.
                                        foreach (KeyValuePair<string, object> item in objText as dynamic)
                                        {
                                            if (item.Key == "value")
                                            {
                                                oData = (object[])item.Value;
                                            }
                                        }
                                        // The array is serialized back to JSON so JsonToDataTable
                                        // can turn it into a table.
                                        var sValue = js.Serialize(oData);
                                        if (oData != null)
                                        {
                                            DataTable dtO = JsonToDataTable(sValue);
                                            foreach (DataRow drO in dtO.Rows)
                                            {
                                                DataRow dr = _Datatable.NewRow();
                                                // Only fields whose names match a preview column are
                                                // copied. Other fields are dropped, and preview
                                                // columns with no matching field stay DBNull.
                                                foreach (DataColumn columnO in dtO.Columns)
                                                {
                                                    if (_Datatable.Columns.Contains(columnO.ColumnName))
                                                    {
                                                        dr[columnO.ColumnName] = drO[columnO.ColumnName];
                                                    }
                                                }
                                                _Datatable.Rows.Add(dr);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                                    {
                                        string result = sr.ReadToEnd();
                                        // The resolver is null, so external references in the
                                        // response are not fetched while the XML loads.
                                        XmlDocument xDoc = new XmlDocument() { XmlResolver = null };
                                        xDoc.LoadXml(@"" + result + "");
                                        // Each "content" element is one entry. Its first child
                                        // holds the property elements for that row.
                                        foreach (XmlNode item in xDoc.GetElementsByTagName(@"content"))
                                        {
                                            DataRow _DataRow = _Datatable.NewRow();
                                            iIndex = 0;
                                            // iIndex walks the property elements by position, one
                                            // for each preview column, and stops reading when the
                                            // entry has fewer properties than there are columns.
                                            // The value is still stored under the property's own
                                            // LocalName, not the current column's name.
                                            foreach (DataColumn _DataColumn in _Datatable.Columns)
                                            {
                                                if (item.ChildNodes[0].ChildNodes.Count > iIndex)
                                                {
                                                    try
                                                    {
                                                        // A property whose LocalName is not a preview column
                                                        // throws here. Only that cell is skipped, and the
                                                        // row is still added.
                                                        _DataRow[item.ChildNodes[0].ChildNodes[iIndex].LocalName] = item.ChildNodes[0].ChildNodes[iIndex].InnerText;
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                                iIndex += 1;
                                            }
                                            _Datatable.Rows.Add(_DataRow);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                throw;
                            }
                        }
                        #endregion
                        break;
                    case DSC.DataSource_Type.GSHEET:
                        #region gsheet
                        try
                        {
                            string sTable = _DSStatement.vStatement_DsTableName;
                            // Nothing is fetched unless a spreadsheet ID is set. GetGSheetDT fills
                            // the table through the ref parameter, and any failure leaves whatever
                            // it had added so far.
                            if (!string.IsNullOrEmpty(Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_GSpredsheetID))
                            {
                                DSC.DatabaseObjects.DSCGSheetLoad.GetGSheetDT(Default.dicDataSource[_DSStatement.vStatement_DataSource_Key].vDataSource_GSpredsheetID, sTable, ref _Datatable, _DSStatement);
                            }
                        }
                        catch
                        {
                        }
                        #endregion
                        break;
                    case DSC.DataSource_Type.Extract_API:
                        #region extract api
                        try
                        {
                            string sTable = _DSStatement.vStatement_DsTableName;
                        }
                        catch
                        {
                        }
                        #endregion
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure from the OData or other branches ends up here. It is logged, and the
                // partially filled table is still returned.
                Default.DSUtilLog("[DS ERROR: PW2810] General failure while loading data from table, check data sources!", Default.GetExceptionInformation(ex), DSC.DSConstantArea.ETLExecutableName, 1, true, false, false, false);
            }
            return _Datatable;
        }
        #endregion

        #region RemoteSelectDwViews
        /// <summary>
        /// Asks an agent device to select the data-warehouse views under a fresh run instance, and
        /// returns the value from DSSocket.StartProtocol. The data source is always key 1.
        /// </summary>
        private long RemoteSelectDwViews()
        {
            // The UI watchdog is off for the whole handoff and turned back on just before
            // returning.
            DSTimers.AsyncUICntrlUserWatchDog_Off();
            DSInstanceControl.RunIDInstance_Force = string.Empty;
            string currentInstance = DSInstanceControl.NewInstance(true);
            currentInstance.Trim();
            int iDataSource_Key = 1;
            var instanceControlId = DSInstanceControl.CreateInstance(true);
            if (DSConstantArea.DebugMapMActive)
                DSInstanceControl.RunIDInstance_Old = currentInstance;
            // The new instance id becomes both the current and the forced process run id, and
            // StartProtocol receives it below.
            DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = instanceControlId;
            // Arguments for the remote process. For example, with instance id 42 and async mode at
            // a limit of 4, this gives "-i 42 -async 4", and without async mode just "-i 42".
            string procCallParamsOra = @"-i " + instanceControlId +
                (DSConstantArea.bAsyncMode ? @" -async " + DSConstantArea.DefaultAsyncThreadLimit : "");
            procCallParamsOra = procCallParamsOra.Trim();
            //
            int iAgentId = Default.dicDataSource[iDataSource_Key].vDataSource_AgentDevice_Key > 0 ? Default.dicDataSource[iDataSource_Key].vDataSource_AgentDevice_Key : DSUtil.MasterDevicePK;
            string deviceName = string.Empty;
            // If the chosen key is still zero or negative, it falls back to the master device key
            // and the master device's name instead of looking up a full name.
            if (iAgentId > 0)
                deviceName = DSUtil.DSWSFullName(iAgentId);
            else
            {
                iAgentId = DSUtil.MasterDevicePK;
                deviceName = DSUtil.MasterDeviceName;
            }
            // The result is stored on the data source so other code can see whether the agent is
            // this device.
            Default.dicDataSource[iDataSource_Key].IsDeviceHere = Default.IsDeviceHere(iAgentId, true);
            // A version mismatch on an active remote agent only logs a warning. The transfer below
            // still goes ahead.
            if (!Default.dicDataSource[iDataSource_Key].IsDeviceHere && DSUtil.isDSWSActive(iAgentId))
            {
                if (!DSUtil.isETLandServiceVersionEqual(iAgentId, DSConstantArea.ETLVersion))
                    Default.DSUtilLog($@"[Warning :  {DSToolkitBase.LineNumber(2557)} ] Remote process skip, Device({deviceName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.",
                          "", DSConstantArea.ETLExecutableName, IconCode_append, true);
            }
            Default.IsDeviceHere(iAgentId, Default.vEntity_LocalExecution);
            // Logs the handoff with the same argument tail that is sent to the agent: the entity
            // key, an optional device key when local file logging is forced, and "-gdwv" plus the
            // instance arguments.
            Default.DSUtilLog(string.Format($@"Transferring execution controlDevice {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {deviceName}({iAgentId})"), @"-ei " + Default.vEntity_Key + (DSLog.bForceWriteLocalFile ? string.Format($" -dk {iAgentId}" + "" + $" R{DSToolkitBase.LineNumber(2564)}") : String.Empty) + @" -gdwv " + procCallParamsOra,
                DSConstantArea.ETLExecutableName, 250, true, DSLog.bDebug_on, false, false);
            var p = DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, false, 1, 0, 9, 0, 10, 0, iAgentId, "", (DSLog.bForceWriteLocalFile ? string.Format($" -dk {iAgentId}") : "") + @" -gdwv " + procCallParamsOra, @"-ei " + Default.vEntity_Key, "Select DW views");
            DSTimers.AsyncUICntrlUserWatchDog_On();
            return p;
        }
        #endregion

        #region RemotePreview
        /// <summary>
        /// Sends the preview of statement stmId to the agent device of that statement's data
        /// source, using the same instance, agent and version steps as RemoteSelectDwViews.
        /// </summary>
        private void RemotePreview(int stmId)
        {
            DSTimers.AsyncUICntrlUserWatchDog_Off();
            DSInstanceControl.RunIDInstance_Force = string.Empty;
            string currentInstance = DSInstanceControl.NewInstance(true);
            currentInstance.Trim();
            // Unlike RemoteSelectDwViews, the data source comes from the statement, so a statement
            // id missing from dicStatement throws here.
            int iDataSource_Key = Default.dicStatement[stmId].vStatement_DataSource_Key;
            var instanceControlId = DSInstanceControl.CreateInstance(true);
            if (DSConstantArea.DebugMapMActive)
                DSInstanceControl.RunIDInstance_Old = currentInstance;
            DSInstanceControl.DSProcessRunID = DSInstanceControl.DSProcessRunID_Force = instanceControlId;
            // The same "-i id [-async limit]" argument string as in RemoteSelectDwViews. Here it
            // is sent after "-ps stmId".
            string procCallParamsOra = @"-i " + instanceControlId +
                (DSConstantArea.bAsyncMode ? @" -async " + DSConstantArea.DefaultAsyncThreadLimit : "");
            procCallParamsOra = procCallParamsOra.Trim();
            //
            int iAgentId = Default.dicDataSource[iDataSource_Key].vDataSource_AgentDevice_Key > 0 ? Default.dicDataSource[iDataSource_Key].vDataSource_AgentDevice_Key : DSUtil.MasterDevicePK;
            string deviceName = string.Empty;
            if (iAgentId > 0)
                deviceName = DSUtil.DSWSFullName(iAgentId);
            else
            {
                iAgentId = DSUtil.MasterDevicePK;
                deviceName = DSUtil.MasterDeviceName;
            }
            Default.dicDataSource[iDataSource_Key].IsDeviceHere = Default.IsDeviceHere(iAgentId, true);
            // As in RemoteSelectDwViews, a version mismatch only produces a warning, and the
            // preview is still started.
            if (!Default.dicDataSource[iDataSource_Key].IsDeviceHere && DSUtil.isDSWSActive(iAgentId))
            {
                if (!DSUtil.isETLandServiceVersionEqual(iAgentId, DSConstantArea.ETLVersion))
                    Default.DSUtilLog($@"[Warning :  {DSToolkitBase.LineNumber(2617)} ] Remote process skip, Device({deviceName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.",
                          "", DSConstantArea.ETLExecutableName, IconCode_append, true);
            }
            Default.IsDeviceHere(iAgentId, Default.vEntity_LocalExecution);
            Default.DSUtilLog(string.Format($@"Transferring execution controlDevice {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {deviceName}({iAgentId})"), $@"-e {Default.vEntity_EntityID}" + (DSLog.bForceWriteLocalFile ? string.Format($" -dk {iAgentId}" + "" + $" R{DSToolkitBase.LineNumber(2624)}") : String.Empty) + $@" -ps {stmId} {procCallParamsOra}",
                DSConstantArea.ETLExecutableName, 250, true, DSLog.bDebug_on, false, false);
            // The remote arguments carry the statement id through "-ps". The entity is identified
            // by its entity ID instead of its key, and the statement's name, or an empty string,
            // labels the run.
            DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, false, 1, 2, 5, 0, DSMain.IconCode_DSDW, stmId, iAgentId, "", (DSLog.bForceWriteLocalFile ? string.Format($" -dk {iAgentId}") : "") + $@" -ps {stmId} {procCallParamsOra}", @"-e " + Default.vEntity_EntityID, (Default.dicStatement[stmId].vStatement_Name_Statement ?? ""));
            DSTimers.AsyncUICntrlUserWatchDog_On();
        }
        #endregion
        #endregion

        #region Event
        #region Form
        /// <summary>
        /// Turns off the grid's default exception for cell values that cannot be displayed or
        /// converted, so bad preview data does not interrupt the user.
        /// </summary>
        private void DataGridView_DataError(object sender,
            DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
        }

        /// <summary>
        /// Shows the information dialog while the main form is hidden and the execution
        /// notification timer is stopped. Afterwards it reloads the footer text into lResale,
        /// restores the form, restarts the timer and refreshes the edit state.
        /// </summary>
        private void bInfo_Click(object sender, EventArgs e)
        {
            this.Visible = false;
            tProcessExecutionNotification.Stop();
            DSInformation x = new DSInformation();
            x.ShowDialog();
            Default.DSGetInterface_footnote(); lResale.Text = Default.sInterface_footnote.ToString().Trim();
            this.Visible = true;
            tProcessExecutionNotification.Start();
            Edit_display();
        }

        /// <summary>
        /// Opens the jobs window, but only when the metadata connection is up. Exceptions anywhere
        /// in the sequence are caught and dropped.
        /// </summary>
        private void bOpenDSJob_Click(object sender, EventArgs e)
        {
            try
            {
                if (MainConnector.MetaDataSystem.ConnectionFailure)
                {
                    Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect, "", DSC.DSConstantArea.ETLExecutableName, IconCode_append, false, false, false, true);
                    return;
                }
                // Pending statement changes or an uncommitted edit are saved before the jobs
                // window opens.
                if (StatementStatus > 0 || Editmode != EditCommited)
                {
                    bSaveAllAsync();
                }
                lTurnOffBuildColumnsList();

                // The agent device list is loaded only when empty, so the jobs window has devices
                // to show.
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count == 0)
                    Default.GetAgentDevice();
                // A missing master device produces only a warning. The jobs window still opens.
                if (ds.tools.lib.DSUtil.NoMasterSelected)
                    Default.DSUtilLog(DSSecurity.User_UserName + @", PelvoTor support's editing of Entity : " + Default.vEntity_EntityID + " metadata. " + "\r\nWarning, No master device has been selected. For proper operation, this mechanism must be configured appropriately.", "", DSConstantArea.ETLExecutableName, 1, true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                InstatiateJobForm();

            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens DSJobs modally while the main form is hidden. The jobs form is centered on the
        /// working area of this form's screen, using this form's Width and Height. For example, a
        /// working area at left 0 and width 1920 with Width 800 gives centerX 560.
        /// </summary>
        private void InstatiateJobForm()
        {
            HideMainForm();
            DSJobs f = new DSJobs();
            f.Location = new Point(this.Location.X, this.Location.Y);
            // Calculate the position to center the form on the screen
            Rectangle screenBounds = Screen.FromControl(this).WorkingArea;
            int centerX = (screenBounds.Left + (screenBounds.Width - Width) / 2);
            int centerY = (screenBounds.Top + (screenBounds.Height - Height) / 2);

            // Set the form's location
            f.Location = new Point(centerX, centerY);
            // On close, the shared refresh-schedule lists and navigation and protocol state are
            // reset, and DSLog's table name is set back to "DSLog", so the main form does not see
            // job-window state.
            f.FormClosed += (s, ev) =>
            {
                Default.vRefreshSchedule_Job_Key.Clear();
                Default.vRefreshSchedule_Name_RefreshSch.Clear();
                Default.vRefreshSchedule_JobType.Clear();
                Default.vRefreshSchedule_Alltables.Clear();
                Default.vRefreshSchedule_DefaultRefresh.Clear();
                Default.vRefreshSchedule_TableauSubset.Clear();
                Default.ConfigNavgate = 0;
                Edit_display();
                Default.iAgentProtocol = 0;
                DSLog.TableName = "DSLog";
            };
            // ShowDialog blocks until the jobs form closes. The FormClosed handler therefore runs
            // before ShowMainForm.
            f.ShowDialog();
            ShowMainForm();
        }

        /// <summary>
        /// Hides the form and stops both timers, so they do not fire while a modal child window is
        /// open.
        /// </summary>
        private void HideMainForm()
        {
            Hide();
            tNotificationandAccessControl.Stop();

            tProcessExecutionNotification.Stop();
        }

        /// <summary>
        /// Shows the form again, starts a new BackgroundService task with the _cts token on every
        /// call, and restarts both timers.
        /// </summary>
        private void ShowMainForm()
        {
            base.Show();
            Task.Run(() => BackgroundService(_cts.Token));
            tNotificationandAccessControl.Start();
            tProcessExecutionNotification.Start();
        }
        #endregion

        #region .
        /// <summary>
        /// Switches the load-type panel to mode 1 (LlControl = 1) and hides the update-date, sort,
        /// key and control widgets. This handler does not require lock mode or a selected
        /// statement.
        /// </summary>
        private void rLTRPC_CheckedChanged(object sender, EventArgs e)
        {
            // The suppress flag lets code set Checked without running this handler.
            if (_suppressRLTRPCCheckedChanged) return;
            // Text typed into cOptionValue is kept as a list item before the mode changes.
            if (!string.IsNullOrEmpty(cOptionValue.Text) && (cOptionValue.Items.IndexOf(cOptionValue.Text) < 0))
                cOptionValue.Items.Add(cOptionValue.Text);

            // When lock mode is on but the user lock cannot be taken, lock mode is dropped, the
            // display is refreshed, and the change is not applied.
            if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
            {
                Default.gAppFlagLockedmode = false;
                Edit_display();
                return;
            }

            // While SortMode is 1, the radio change does not alter the layout.
            if (SortMode == 1)
            {
                return;
            }
            if (rLTRPC.Checked)
            {
                LlControl = 1;
                SetLastSelectedIndex();

                EditStatementChecked();
                Edit_display();
                lLTHeader.Visible = lLTSort.Visible = cUpdatedate.Visible = pLTControls.Visible = PKRequired.Visible = tPK.Visible = tEditPK.Visible = false;
                Loadtypebox_Resize(this.Size.Height - 12);
                DSMain_Resize(sender, e);
            }
        }

        /// <summary>
        /// Switches to mode 2 (LlControl = 2): rows are inserted first, then replaced on later runs
        /// based on a condition. The update-date combo is synced to the stored replace column
        /// sUICTReplace.
        /// </summary>
        private void rLTRWC_CheckedChanged(object sender, EventArgs e)
        {
            if (_suppressRLTRWCCheckedChanged) return;
            // If the stored replace column differs from the combo text (ignoring brackets and
            // case), its unbracketed name is added to the combo when missing and then selected.
            if (rLTRWC.Checked && !string.IsNullOrEmpty(sUICTReplace) && DSToolkitBase.DSLowerUnBracket(sUICTReplace) != DSToolkitBase.DSLowerUnBracket(cUpdatedate.Text))
            {
                if (cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sUICTReplace.Trim(), false)) < 0)
                    cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(sUICTReplace.Trim(), false));
                cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sUICTReplace.Trim(), false));
            }
            if (!string.IsNullOrEmpty(cOptionValue.Text) && (cOptionValue.Items.IndexOf(cOptionValue.Text) < 0))
                cOptionValue.Items.Add(cOptionValue.Text);

            if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
            {
                Default.gAppFlagLockedmode = false;
                Edit_display();
                return;
            }
            // Unlike rLTRPC, this mode also needs lock mode on and a statement selected.
            if (!Default.gAppFlagLockedmode) return;
            if (SortMode == 1)
            {
                return;
            }
            if (LastSelectedStatementID == -1)
            {
                return;
            }
            if (rLTRWC.Checked)
            {
                LoadUpdatedate_SelectedIndex(LastSelectedStatementID);
                if (cUpdatedate.Items.Count > 0 && !string.IsNullOrEmpty(sUICTReplace))
                {
                    // Option change events are paused while the stored column is applied, so that
                    // handler does not react to this programmatic selection.
                    DisableCOptionSelectedIndexChangedRun();
                    UpdatedateSelected(LastSelectedStatementID, sUICTReplace);
                    EnableCOptionSelectedIndexChangedRun();
                }
                PKRequired.Visible = tPK.Visible = false;
                // The other load-type radios are cleared so only this mode stays checked.
                rLTRPC.Checked = rLTUPD.Checked = rLTAPP.Checked = false;
                lLTHeader.Enabled = true;
                lLTHeader.Text = @"1st: Insert rows based on the condition. Ongoing: Replace rows based on the condition.";
                lValue.Text = "Target Value or Constant";
                lField.Text = "Source Field";
                lLTSort.Text = @"Order by:";
                LlControl = 2;
                SetLastSelectedIndex();

                EditStatementChecked();
                // For stored load types 2 and 3, the user is warned and the form goes into edit
                // mode when the key or update column differs from the stored values or the update
                // column is empty. A non-numeric load type makes int.Parse throw here.
                if (int.Parse(Default.dicStatement[LastSelectedStatementID].vStatement_LoadType) == 2 || int.Parse(Default.dicStatement[LastSelectedStatementID].vStatement_LoadType) == 3)
                {
                    if ((Editmode != unedited)
                        && (LastSelectedStatementID > -1)
                        && ((DSToolkitBase.DSLowerUnBracket(Default.dicStatement[LastSelectedStatementID].vStatement_LoadUKColumns.Trim()) != DSToolkitBase.DSLowerUnBracket(tPK.Text.ToString().Trim()))
                        || (DSToolkitBase.DSLowerUnBracket(sUICTReplace.Trim()) != DSToolkitBase.DSLowerUnBracket(cUpdatedate.Text.ToString().Trim()))
                        || (cUpdatedate.Text.ToString().Trim() == "")))
                    {
                        MessageBox.Show("Please enter the control fields, this load format needs this information.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        Editmode = Edition;
                    }
                }

                Edit_display();
                cUpdatedate.Visible = pLTControls.Visible = cOptionValue.Visible = lOperator.Visible = lLTHeader.Visible = true;
                cUpdatedate.Enabled = pLTControls.Enabled = true;
                PKRequired.Visible = tEditPK.Visible = lLTSort.Visible = tPK.Visible = false;
                // Without parsing and with no known columns for the statement, the column combos
                // are disabled because there is nothing to choose from.
                if (!IsParse && Default.dicStatement[LastSelectedStatementID].vStamentColumnsList.Count == 0)
                    cOptionValue.Enabled = cUpdatedate.Enabled = false;
                // Mode 2 moves cUpdatedate to the left of the panel and gives it cOptionValue's
                // size. Mode 3 uses a different position and size.
                cUpdatedate.Location = new Point(21, 67);
                cUpdatedate.Size = cOptionValue.Size;
                Loadtypebox_Resize(this.Size.Height - 12);
                DSMain_Resize(sender, e);
            }
        }

        /// <summary>
        /// Switches to mode 3 (LlControl = 3): insert new rows and update changed ones, using a
        /// unique key and a last-modified column taken from sUICTUpsert.
        /// </summary>
        private void rLTUPD_CheckedChanged(object sender, EventArgs e)
        {
            if (_suppressRLTUPDCheckedChanged) return;
            // The same sync as in rLTRWC, but with the stored upsert column.
            if (rLTUPD.Checked && !string.IsNullOrEmpty(sUICTUpsert) && (DSToolkitBase.DSLowerUnBracket(sUICTUpsert) != DSToolkitBase.DSLowerUnBracket(cUpdatedate.Text)))
            {
                if (cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sUICTUpsert.Trim(), false)) < 0)
                    cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(sUICTUpsert.Trim(), false));
                cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sUICTUpsert.Trim(), false));
            }
            if (!string.IsNullOrEmpty(cOptionValue.Text) && (cOptionValue.Items.IndexOf(cOptionValue.Text) < 0))
                cOptionValue.Items.Add(cOptionValue.Text);

            if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
            {
                Default.gAppFlagLockedmode = false;
                Edit_display();
                return;
            }
            // As in rLTRWC, lock mode and a selected statement are both required.
            if (!Default.gAppFlagLockedmode) return;
            if (SortMode == 1)
            {
                return;
            }
            if (LastSelectedStatementID == -1)
            {
                return;
            }
            if (rLTUPD.Checked)
            {
                LoadUpdatedate_SelectedIndex(LastSelectedStatementID);
                // Option change events stay paused from here until the end of this block, so the
                // layout changes below do not trigger that handler.
                DisableCOptionSelectedIndexChangedRun();
                UpdatedateSelected(LastSelectedStatementID, sUICTUpsert); rLTRPC.Checked = rLTRWC.Checked = rLTAPP.Checked = false;
                lLTHeader.Enabled = true;
                lLTSort.Enabled = true;
                lLTHeader.Text = "Insert new rows, update modified ones. ";
                lLTSort.Text = @"Unique Key:";
                lField.Text = @"Column with Last Modified Value:";
                lValue.Text = string.Empty;
                LlControl = 3;
                SetLastSelectedIndex();

                EditStatementChecked();
                Edit_display();
                cUpdatedate.Enabled = tPK.Enabled = pLTControls.Enabled = true;
                tEditPK.Visible = tPK.Visible = lLTHeader.Visible = lLTSort.Visible = cUpdatedate.Visible = pLTControls.Visible = true;
                cOptionValue.Visible = lOperator.Visible = false;
                // The required-key marker shows only in this mode and only while the key box is
                // empty.
                PKRequired.Visible = LlControl == 3 && string.IsNullOrEmpty(tPK.Text);
                if (!IsParse && Default.dicStatement[LastSelectedStatementID].vStamentColumnsList.Count == 0)
                    cUpdatedate.Enabled = cOptionValue.Enabled = false;
                // Mode 3 places cUpdatedate at a fixed position and size beside the unique key
                // controls.
                cUpdatedate.Size = new Size(289, 21);
                cUpdatedate.Location = new Point(175, 46);
                Loadtypebox_Resize(this.Size.Height - 12);
                DSMain_Resize(sender, e);
                cUpdatedate.Refresh();
                // Option change events are turned back on only after layout and refresh, matching
                // the pause above.
                EnableCOptionSelectedIndexChangedRun();
            }
        }
        #endregion
        #endregion
    }
}
