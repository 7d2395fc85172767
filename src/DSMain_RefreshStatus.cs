/*
 * Refreshes the data behind the node selected in the warehouse tree and keeps the two tree views
 * in step with data source settings. RefreshNow checks the selection, saves pending edits and
 * fills the shared RefreshControl lists with one step per object. It then picks an execution
 * device, opens a new instance and starts a REFRESH protocol over DSSocket. Its finally blocks
 * clear those lists and restart the paused timers. ConfigUISource reapplies a data source's
 * configuration to both trees; when a type change is pending, it calls
 * PrepareDataSourceToChangeOrigin, which blanks the source's connection fields and opens the
 * dialog for the new type. The remaining methods trim the task event text, match a warehouse
 * statement to its source table node, and set button states by node level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EvveRo;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        //  Refresh Context
        void RefreshNow()
        {
            //  Dispatch Control
            if (tvwDWTables.SelectedNode == null)
            {
                // With nothing selected, only the eighth of the twelve flags is true. The method
                // returns before anything is paused, so no cleanup is needed.
                SetDWTButtonsState(false, false, false, false, false, false, false, true, false, false, false, false);
                return;
            }

            // Tooltips and the notification timer stay paused for the run. The outer finally block
            // turns them back on, including after the early returns below.
            toolTipBtn.Active = false;

            tNotificationandAccessControl.Stop();

            // A run id of zero means no instance exists yet, so CreateInstance(false) supplies
            // one. Before the protocol starts, the run id is set to zero again and a fresh
            // instance is created.
            if (DSC.DSInstanceControl.DSProcessRunID == 0) DSC.DSInstanceControl.DSProcessRunID = DSC.DSInstanceControl.CreateInstance(false);

            string vDeviceName = DSUtil.MasterDeviceName;
            int vDeviceKey = DSUtil.MasterDevicePK;

            // A cancelled CancellationTokenSource cannot be reset, so it is disposed and replaced
            // here. The await checks below cancel the new one again when they abandon the refresh.
            if (Default.cancelToken.Token.IsCancellationRequested)
            {
                Default.cancelToken.Dispose();
                Default.cancelToken = new System.Threading.CancellationTokenSource();
            }

            if (string.IsNullOrEmpty(DSC.DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName))
            {
                DSC.DatabaseObjects.MainConnector.DataWarehouse.ThisDeviceWork();
            }

            // When the warehouse has no writing device name, ThisDeviceWork is called before the
            // name is read. The agent key looked up from that name is the default device until a
            // refresh step resolves its own.
            vDeviceName = DSC.DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName;
            vDeviceKey = DSUtil.DSGetAgentKeybyName(vDeviceName);

            try
            {
                b_Upload.Enabled = false;

                TreeNode selectedNode = null;
                var dsKey = "0";

                try
                {
                    // This check sits inside a try, so any exception from reading the selection
                    // lands in the catch. The catch re-enables the form and leaves.
                    if (tvwDWTables.SelectedNode == null) return;
                }
                catch (Exception)
                {
                    this.Enabled = true;
                    return;
                }

                // Level 0 nodes are data sources, and their Name holds the data source key. Level
                // 1 nodes are statements under a data source, and deeper nodes hang under a
                // statement.
                if (tvwDWTables.SelectedNode.Level == 0)
                {
                    selectedNode = tvwDWTables.SelectedNode;
                    dsKey = selectedNode.Name;

                    // If this data source already has a process waiting, the user is told to wait
                    // and the shared token is cancelled. The refresh is then abandoned; only the
                    // outer finally runs.
                    if (Default.VerifyIfDataSourceIsInAwait(int.Parse(selectedNode.Name)))
                    {
                        Default.DSUtilLog("There is a process in progress that must be completed before it starts up, wait and try in a few moments.", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, DSConstantArea.IsActiveInterface, 0, 0);
                        Default.cancelToken.Cancel();
                        return;
                    }
                }
                else
                {
                    // selectedNode is brought to the statement node. Example: selecting a level 2
                    // node under statement "42" of data source "3" gives selectedNode "42" and
                    // dsKey "3".
                    selectedNode = tvwDWTables.SelectedNode.Level == 1 ? tvwDWTables.SelectedNode : tvwDWTables.SelectedNode.Parent;
                    dsKey = selectedNode.Level == 1 ? selectedNode.Parent.Name : selectedNode.Parent.Parent.Name;

                    // The await check uses the statement node's parent Name, which is the data
                    // source key.
                    if (Default.VerifyIfDataSourceIsInAwait(int.Parse(selectedNode.Parent.Name)))
                    {
                        Default.DSUtilLog("There is a process in progress that must be completed before it starts up, wait and try in a few moments.", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, DSConstantArea.IsActiveInterface, 0, 0);
                        Default.cancelToken.Cancel();
                        return;
                    }
                }

                ProcessExecutionNotificationDisplay();

                DSTimers.AsyncUICntrlUserWatchDog_Off();

                lTurnOffBuildColumnsList();

                // && binds tighter than ||. The test reads: StatementStatus > 0, or Editmode is
                // neither EditCommited nor unedited.
                if (StatementStatus > 0 || Editmode != EditCommited && Editmode != unedited) bSaveAllAsync();

                try
                {
                    DSInstanceControl.StartInstance();
                    // The refresh body below runs only if Editmode equals EditCommited once this
                    // point has passed.
                    if (Editmode != EditCommited) PSaveAll();

                    // Shared refresh state is reset so results and scheduled job keys from an
                    // earlier run do not carry into this one.
                    RefreshControl.Job_Key_Active = string.Empty;
                    Default.vRefreshSchedule_Job_Key.Clear();
                    Default.DSLocation = this.Location;
                    Default.DSFormSize = this.Size;
                    RefreshControl.ClearResult();
                    Default.RefreshBat = false;
                    DSSecurity.iRefresh_Type = 2;

                    if (Editmode == EditCommited)
                    {
                        // The four RFSH121 lists are parallel. Each step appends one entry to
                        // every list, so the entries at index i describe one object. The lists and
                        // DicRefreshSteps start empty here and are emptied again in the finally
                        // block.
                        RefreshControl.RFSH121Name.Clear();
                        RefreshControl.RFSH121Type.Clear();
                        RefreshControl.RFSH121ObjId.Clear();
                        RefreshControl.RFSH121Parameter.Clear();
                        RefreshControl.DicRefreshSteps.Clear();

                        var dbTable = string.Empty;
                        var dbTableAux = string.Empty;
                        int skey = -1;

                        // skey stays -1 when dicDataSource is empty or when any lookup or parse in
                        // this block throws. In that case no step is built and no protocol is
                        // started.
                        if (Default.dicDataSource.Count > 0)
                        {
                            try
                            {
                                SelectedStatementID = -1;
                                if (tvwDWTables.SelectedNode.Level == 0)
                                {
                                    // dbTable is the data source alias plus a dot. Example: alias
                                    // "Sales " gives "Sales.".
                                    dbTable = Default.dicDataSource[int.Parse(dsKey)].vDataSource_Alias.ToString().Trim() + ".";
                                    skey = int.Parse(dsKey);
                                }
                                else
                                {
                                    if (tvwDWTables.SelectedNode.Level == 1)
                                        SelectedStatementID = int.Parse(tvwDWTables.SelectedNode.Name);
                                    else
                                        SelectedStatementID = int.Parse(tvwDWTables.SelectedNode.Parent.Name);

                                    // For a statement node, the alias comes from the statement's
                                    // own data source key, looked up in dicStatement.
                                    dbTable = Default.dicDataSource[Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key].vDataSource_Alias.ToString().Trim() + ".";
                                    skey = int.Parse(dsKey);

                                    // A statement of object type 10 sets skey to 1. Data source 1
                                    // then supplies the status and device used below, while
                                    // dbTable still comes from the statement's own source.
                                    if (Default.dicStatement[SelectedStatementID].vStatement_ObjectType == 10) skey = 1;
                                }
                            }
                            catch (Exception)
                            {
                                dbTable = string.Empty;
                            }
                        }

                        if (skey != -1)
                        {
                            // Status is reset to None and IsDeviceHere is recomputed from the
                            // source's agent device before a device is chosen.
                            DSDatasource currDt = Default.dicDataSource[skey];
                            currDt.vDataSource_Status = DataSourceStatus.None;
                            currDt.IsDeviceHere = Default.IsDeviceHere(currDt.vDataSource_AgentDevice_Key, true);

                            // A non-null parent means a single statement is refreshed. Otherwise
                            // the whole data source is refreshed, one step per eligible statement.
                            if (selectedNode.Parent != null)
                            {
                                // The prefix tested is dbTable followed by another dot. Example:
                                // with dbTable "Sales.", the text "Orders" becomes "Sales.Orders".
                                if (!selectedNode.Text.ToString().StartsWith(dbTable + "."))
                                    dbTableAux = dbTable + selectedNode.Text;
                                else
                                    dbTableAux = selectedNode.Text.ToString();

                                RefreshControl.RFSH121Name.Add(dbTableAux);
                                RefreshControl.RFSH121ObjId.Add(selectedNode.Name);
                                RefreshControl.RFSH121Type.Add("1");
                                RefreshControl.RFSH121Parameter.Add("");

                                DSRefeshsteps newStep = new DSRefeshsteps();
                                // ObjectType comes from dicStatement for the node's id. If that id
                                // is missing, the exception is caught by the catch that logs error
                                // 8802, and no protocol starts.
                                newStep.ObjectID = int.Parse(selectedNode.Name);
                                newStep.ObjectType = Default.dicStatement[newStep.ObjectID].vStatement_ObjectType;
                                newStep.ObjectName = dbTableAux;
                                newStep.Obj_Parameter = "";
                                newStep.Obj_Checkd = true;
                                newStep.Obj_LoadType = "0";
                                newStep.Ret_MSNError = "";
                                newStep.Return = 0;
                                newStep.timeout = 0;

                                // SetDeviceStep fills Device and DeviceKey through the ref
                                // argument. A DeviceKey of -1 falls back to the master device.
                                RefreshControl.SetDeviceStep(ref newStep);
                                vDeviceName = newStep.Device;
                                vDeviceKey = newStep.DeviceKey;

                                if (vDeviceKey == -1)
                                {
                                    vDeviceKey = DSUtil.MasterDevicePK;
                                    vDeviceName = DSUtil.MasterDeviceName;
                                }

                                try
                                {
                                    // The dictionary key is the type and the id joined as decimal
                                    // text. Example: type 1 and id 57 give "157", so the key is
                                    // 157. A duplicate key throws, and the empty catch drops that
                                    // step.
                                    RefreshControl.DicRefreshSteps.Add(int.Parse(newStep.ObjectType.ToString() + newStep.ObjectID.ToString()), newStep);
                                }
                                catch
                                {
                                }

                                // ObjectMaxTitle keeps the length of the longest step name seen so
                                // far. Example: names of 12 and 20 characters leave it at 20 or
                                // more.
                                RefreshControl.ObjectMaxTitle = Math.Max(RefreshControl.ObjectMaxTitle, newStep.ObjectName.Length);
                                // DSTskTitleSup is empty for a single statement. For a whole data
                                // source it holds the source node's text.
                                RefreshUIDisplay.DSTskTitleSup = string.Empty;
                            }
                            else
                            {
                                RefreshUIDisplay.DSTskTitleSup = selectedNode.Text.ToString();

                                // SelectMany with a one-element or empty array works as a filter.
                                // It keeps the statements of object type 1 whose data source key
                                // equals dsKey.
                                var _objects = Default.dicStatement.SelectMany(r => r.Value.vStatement_ObjectType == 1 && r.Value.vStatement_DataSource_Key == int.Parse(dsKey) ? new KeyValuePair<int, DSStatement>[] { r } : new KeyValuePair<int, DSStatement>[0]).ToList();

                                int pCount = 0;
                                // Steps are added in order of statement name.
                                var pObj = _objects.OrderBy(v => v.Value.vStatement_Name_Statement);

                                foreach (var item in pObj)
                                {
                                    try
                                    {
                                        // Statements with Work_Ctrl_isFreeze equal to 1 are
                                        // skipped. If the lookup throws, the error is ignored and
                                        // the statement is kept.
                                        if (Default.dicStatement[item.Key].Work_Ctrl_isFreeze == 1) continue;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        if (Default.dicStatement[item.Key].vStatement_ObjectType == 7) continue;
                                    }
                                    catch
                                    {
                                    }

                                    if (!item.Value.vStatement_Name_Statement.StartsWith(dbTable + "."))
                                        dbTableAux = dbTable + item.Value.vStatement_Name_Statement;
                                    else
                                        dbTableAux = item.Value.vStatement_Name_Statement;

                                    RefreshControl.RFSH121Name.Add(dbTableAux);
                                    // Here the object id list takes vStatement_ID. In the
                                    // single-statement branch it takes the node Name.
                                    RefreshControl.RFSH121ObjId.Add(item.Value.vStatement_ID);
                                    RefreshControl.RFSH121Type.Add("1");
                                    RefreshControl.RFSH121Parameter.Add("");

                                    DSRefeshsteps _newSInstance = new DSRefeshsteps
                                    {
                                        ObjectID = item.Value.vStatement_ID,
                                        ObjectType = item.Value.vStatement_ObjectType,
                                        ObjectName = dbTableAux,
                                        Obj_Parameter = "",
                                        Obj_Checkd = true,
                                        Obj_LoadType = "0",
                                        Ret_MSNError = "",
                                        Return = 0,
                                        timeout = 0
                                    };

                                    // The device is resolved only for the first statement, or when
                                    // the current name is empty or the key is not positive.
                                    // Example: the first step resolves to key 5 on "NodeA", so
                                    // later steps get 5 and "NodeA" without calling SetDeviceStep.
                                    if (pCount == 0 || string.IsNullOrEmpty(vDeviceName) || vDeviceKey <= 0)
                                    {
                                        RefreshControl.SetDeviceStep(ref _newSInstance);
                                        vDeviceName = _newSInstance.Device;
                                        vDeviceKey = _newSInstance.DeviceKey;
                                    }
                                    else
                                    {
                                        _newSInstance.Device = vDeviceName;
                                        _newSInstance.DeviceKey = vDeviceKey;
                                    }

                                    // A -1 key is replaced by the master device right after each
                                    // step, so the next step reuses the master device.
                                    if (vDeviceKey == -1)
                                    {
                                        vDeviceKey = DSUtil.MasterDevicePK;
                                        vDeviceName = DSUtil.MasterDeviceName;
                                    }

                                    try
                                    {
                                        RefreshControl.DicRefreshSteps.Add(int.Parse(_newSInstance.ObjectType.ToString() + _newSInstance.ObjectID.ToString()), _newSInstance);
                                    }
                                    catch
                                    {
                                    }

                                    RefreshControl.ObjectMaxTitle = Math.Max(RefreshControl.ObjectMaxTitle, _newSInstance.ObjectName.Length);
                                    pCount++;
                                }
                            }

                            // This fallback also covers a run that added no steps. There the key
                            // is still the one DSGetAgentKeybyName returned for the writing
                            // device.
                            if (vDeviceKey == -1)
                            {
                                vDeviceKey = DSUtil.MasterDevicePK;
                                vDeviceName = DSUtil.MasterDeviceName;
                            }

                            // The selected node shows the refresh icon in both its normal and its
                            // selected state.
                            tvwDWTables.SelectedNode.SelectedImageIndex = IconCode_Refresh;
                            tvwDWTables.SelectedNode.ImageIndex = IconCode_Refresh;

                            DSInstanceControl.RunIDInstance_Force = string.Empty;

                            long _iid = 0;
                            // Both run ids are set to zero before the new instance is opened. The
                            // value CreateInstance(true) returns is the first argument to
                            // StartProtocol.
                            DSInstanceControl.DSProcessRunID = _iid;
                            DSInstanceControl.DSProcessRunID_Force = _iid;

                            DSInstanceControl.NewInstance(true).Trim();
                            var vParameters = DSInstanceControl.CreateInstance(true);
                            var vPkid = "";
                            string vPkidto = "";

                            string strObjCalled = "";
                            var objType = 0;
                            var objCount = 0;

                            if (currDt.vDataSource_Status == DataSourceStatus.Unavailable) currDt.vDataSource_Status = DataSourceStatus.None;

                            // In the single-statement path there is at most one step, so the
                            // joined list holds one id. Example: id 57 gives vPkidto " -ls 57" and
                            // objCount 57. int.Parse would throw if more than one id were joined.
                            if (RefreshControl.DicRefreshSteps.Count > 0 && selectedNode.Parent != null)
                            {
                                foreach (var item in RefreshControl.DicRefreshSteps)
                                {
                                    vPkidto = vPkidto + item.Value.ObjectID.ToString() + ";";
                                }

                                strObjCalled = (vPkidto.Trim(';')) ?? "";
                                vPkidto = vPkid + " -ls " + strObjCalled;
                                objType = IconCode_DSDW;
                                objCount = int.Parse(strObjCalled);
                            }
                            else
                            {
                                // The data source path passes the key. Example: skey 3 gives " -ld
                                // 3", objType 14 and objCount 3.
                                strObjCalled = string.Format("{0}", skey);
                                vPkidto = string.Format("{0} -ld {1}", vPkid, skey);
                                objType = 14;
                                objCount = skey;
                            }

                            DSInstanceControl.RunIDInstance_Force = string.Empty;

                            // The socket index is DSService when the chosen device is this
                            // machine, as checked with the local execution flag. Otherwise it is
                            // DSClient.
                            int _iLocalExecution = Default.IsDeviceHere(vDeviceKey, Default.vEntity_LocalExecution) ? (int)DSWSocketIndex.DSService : (int)DSWSocketIndex.DSClient;

                            // Starts the REFRESH operation in SERVICE scope. It passes the object
                            // type and count, the device key, the -ls or -ld argument, and "-e"
                            // followed by the entity id.
                            DSSocket.StartProtocol(vParameters, true, _iLocalExecution, (int)DSOperationType.REFRESH, (int)DSScope.SERVICE, 0, objType, objCount, vDeviceKey, "", vPkidto, "-e " + Default.vEntity_EntityID, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with code 8802, the helper's line number and the upload
                    // button's text as a prefix.
                    Default.DSUtilLog(string.Format("{0} [DS ERROR : 8802.{1}] {2}", b_Upload.Text.ToString(), DSToolkitBase.LineNumber(), ex.Message), "", DSConstantArea.ETLExecutableName, 1, true, false, false, true, 0, 0);
                }
                finally
                {
                    // Any exception in this cleanup is swallowed, and the steps after the line
                    // that threw are skipped.
                    try
                    {
                        tNotificationandAccessControl.Start();
                        tProcessExecutionNotification.Start();

                        // The shared step lists are emptied even after a failed run, so the next
                        // refresh starts from nothing.
                        RefreshControl.RFSH121Name.Clear();
                        RefreshControl.RFSH121Type.Clear();
                        RefreshControl.RFSH121ObjId.Clear();
                        RefreshControl.RFSH121Parameter.Clear();
                        RefreshControl.DicRefreshSteps.Clear();

                        // A non-empty command result is logged with the tag [RefreshNow], then
                        // cleared.
                        if (!string.IsNullOrEmpty(RefreshControl.ComandResult))
                        {
                            Default.DSUtilLog(RefreshControl.ComandResult + " [RefreshNow]", "", DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, false, true, 0, 0);
                        }

                        RefreshControl.ClearResult();

                        if (selectedNode.Parent != null)
                        {
                            // For a statement node, a DSDesign form is built only to read its tPK.
                            // PKRequired is shown when LlControl is 3 and that key is empty.
                            var designForm = new DSDesign();

                            designForm.CurrentTreeNode = tvwDWTables.SelectedNode.Level == 1 ? tvwDWTables.SelectedNode : tvwDWTables.SelectedNode.Parent;
                            designForm.tPK = tPK.Text;

                            // tQueryProp and SourceTableForDW are static, so every DSDesign
                            // instance sees these values.
                            DSDesign.tQueryProp = TQuery.Text;
                            DSDesign.SourceTableForDW = tvwSourceTables;

                            PKRequired.Visible = (LlControl == 3) && string.IsNullOrEmpty(designForm.tPK);
                        }

                        b_Upload.Enabled = true;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // The outer catch only re-enables the upload button; the error is not logged here.
                b_Upload.Enabled = true;
            }
            finally
            {
                // This finally block runs on every exit from the try, including the early returns.
                // It restores the form, tooltips, notification timer and watchdog.
                this.Enabled = true;
                toolTipBtn.Active = true;
                tNotificationandAccessControl.Start();
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }

            // This call is reached only when the try block completes. A return inside the try runs
            // the finally block and then leaves the method without it.
            ControlUIBlockUse();
        }

        /// <summary>
        /// Applies the configuration of data source selectedDSkey, optionally runs the type-change
        /// flow, then updates the labels and tooltips of both tree nodes for that key.
        /// </summary>
        void ConfigUISource(int selectedDSkey)
        {
            try
            {
                lTurnOffBuildColumnsList();

                // The column list is already switched off when this returns because no source node
                // is selected.
                if (tvwSourceTables.SelectedNode == null) return;

                Default.ConfigDTSource((DataSource_Type)Default.dicDataSource[selectedDSkey].vDataSource_TypeID, selectedDSkey);

                DSVariableArea.HasDataSourceChange = true;

                var dt = Default.dicDataSource[selectedDSkey];

                // A changeDataSource of zero or more is taken as the new type id for this source.
                // The tables are expanded only when the prepare step returns a data source.
                if (Default.changeDataSource >= 0)
                {
                    if (PrepareDataSourceToChangeOrigin(Default.changeDataSource, selectedDSkey) != null)
                    {
                        ExpandTablesInDataSource(selectedDSkey, true);
                    }

                    DSVariableArea.HasDataSourceChange = true;
                }
                else if (Default.ConfirmReturn)
                {
                    // On ConfirmReturn, the cached metadata for this key is removed and loaded
                    // again.
                    Default.metadataObj.Remove(selectedDSkey);
                    DSC.DSControlMetaData.LoadMetadataObject(true, "", selectedDSkey);
                    DSVariableArea.HasDataSourceChange = true;
                }
                else if (!Default.ConfirmReturn && tvwSourceTables.SelectedNode != null)
                {
                    tvwSourceTables.SelectedNode.Text = dt.vDataSource_Name;
                    DSVariableArea.HasDataSourceChange = true;
                }

                // The node is looked up by its key. If no node has that key, the indexer returns
                // null, the next line throws, and the error is logged as 1888.
                tvwSourceTables.SelectedNode = tvwSourceTables.Nodes[selectedDSkey.ToString()];

                if (tvwSourceTables.SelectedNode.Text != dt.vDataSource_Alias)
                {
                    // A displayed text that differs from the alias marks the statement status as 1
                    // when it was 0, and the edit display is redrawn.
                    if (StatementStatus == 0) StatementStatus = 1;
                    Edit_display();
                }

                // With no cached metadata for the key, the table count shown on the card is 0.
                var tableCount = Default.metadataObj != null && Default.metadataObj.ContainsKey(selectedDSkey) ? Default.metadataObj[selectedDSkey].tables.Count : 0;
                var dsCard = DSToolkit.GetDsCard(dt, tableCount);

                tvwSourceTables.SelectedNode.ToolTipText = dsCard;
                tvwSourceTables.SelectedNode.Text = dt.vDataSource_Alias;

                if (tvwDWTables.Nodes.ContainsKey(selectedDSkey.ToString()))
                {
                    var vDataSourceName = DSDataWarehouse.DSWhatIsMySchemaName(dt.vDataSource_Out_Schema);

                    // ContainsKey has just found a match, so index 0 exists.
                    var tn = tvwDWTables.Nodes.Find(selectedDSkey.ToString(), false)[0];
                    tn.ToolTipText = dsCard;

                    if (DSDataWarehouse.MultiTenant)
                    {
                        // Data source 1 gets the suffix " (Reimport)". In multi-tenant mode other
                        // sources show their alias only.
                        tn.Text = dt.vDataSource_Key == 1 ? dt.vDataSource_Alias + " (Reimport)" : dt.vDataSource_Alias;
                    }
                    else
                    {
                        // Outside multi-tenant mode the label is alias, " - ", then the name
                        // DSWhatIsMySchemaName returns. Example: "Sales - stg".
                        tn.Text = dt.vDataSource_Key == 1 ? dt.vDataSource_Alias + " (Reimport)" : dt.vDataSource_Alias + " - " + vDataSourceName;
                    }
                }

                AssignSchemasDropDown();

            }
            catch (Exception ex)
            {
                // Any failure in this method is logged with code 1888 and not rethrown.
                Default.DSUtilLog("[DS ERROR: 1888] - " + ex.Message, "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true, 0, 0);
            }
        }

        /// <summary>
        /// Keeps a snapshot of the source in Default.dataSourceToChange and resets its connection
        /// settings to the new type typeId. It then opens that type's configuration dialog and
        /// returns the snapshot, even after an error.
        /// </summary>
        DSDatasource PrepareDataSourceToChangeOrigin(int typeId, int dsKey)
        {
            try
            {
                Default.dataSourceToChange = new DSDatasource();
                Default.dicDataSource[dsKey].Copy(Default.dataSourceToChange);

                // Server, database, file, credential, CSV and schema fields are cleared and the
                // type is set to typeId. Name delimiters default to "[" and "]", with both
                // delimiter flags set to 1.
                DSToolkit.DSDatasourceEdit(dsKey, dtsAux =>
                {
                    dtsAux.vDataSource_ServerName = string.Empty;
                    dtsAux.vDataSource_DBName = string.Empty;
                    dtsAux.vDataSource_ODBC_DNS = string.Empty;
                    dtsAux.vDataSource_ExcelFilePath = string.Empty;
                    dtsAux.vDataSource_OURL = string.Empty;
                    dtsAux.vDataSource_OSchema = string.Empty;
                    dtsAux.vDataSource_Username = string.Empty;
                    dtsAux.vDataSource_Password = string.Empty;
                    dtsAux.vDataSource_AutenticationType = 0;
                    dtsAux.vDataSource_PwdLocked = true;
                    dtsAux.vDataSource_CsvFilePath = string.Empty;
                    dtsAux.vDataSource_CsvFileDelimiter = string.Empty;
                    dtsAux.vDataSource_ExcelFileVersion = 0;
                    dtsAux.vDataSource_FileHeader = 0;
                    dtsAux.vDataSource_ORead = 0;
                    dtsAux.vDataSource_OPause = 0;
                    dtsAux.vDataSource_TypeID = typeId;
                    dtsAux.vDataSource_CsvFileHeader = 0;
                    dtsAux.vDataSource_CsvFileType = 0;
                    dtsAux.sDataSource_Description = string.Empty;
                    dtsAux.vDataSource_ConnectionStrings = string.Empty;
                    dtsAux.vDataSource_AccessFilePath = string.Empty;
                    dtsAux.vDataSource_AccessFileVersion = 0;

                    dtsAux.vDataSource_DelimiterLeftChar = "[";
                    dtsAux.vDataSource_DelimiterRightChar = "]";
                    dtsAux.vDataSource_DelimiterTableName = 1;
                    dtsAux.vDataSource_DelimiterColumnName = 1;
                    dtsAux.vDataSource_DictionaryMetadada = string.Empty;
                    dtsAux.vDataSource_Out_Schema = string.Empty;
                });

                // The user watchdog is turned off while the modal dialog is open and back on once
                // the source is updated.
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                // Each listed type opens its own dialog for dsKey. Any other type opens no dialog,
                // but the reset above still applies.
                switch ((DataSource_Type)typeId)
                {
                    case DataSource_Type.MSSQL:
                        var dsMSSQL = new CTDataSSQL(dsKey);
                        dsMSSQL.ShowDialog();
                        break;

                    case DataSource_Type.ODBC:
                        var dsODBC = new CTDataSODBC_DNSs(dsKey);
                        dsODBC.ShowDialog();
                        break;

                    case DataSource_Type.ODATA:
                        var dsOData = new CTDataSOdata(dsKey);
                        dsOData.ShowDialog();
                        break;

                    case DataSource_Type.EXCEL:
                        var dsExcel = new CTDataSExcel(dsKey);
                        dsExcel.ShowDialog();
                        break;

                    case DataSource_Type.CSV:
                        var dsCSV = new CTDataSTextCSV(dsKey);
                        dsCSV.ShowDialog();
                        break;

                    case DataSource_Type.ACCESS:
                        var dsAccess = new CTDataAccess(dsKey);
                        dsAccess.ShowDialog();
                        break;

                    case DataSource_Type.POSTGRES:
                        var dsPostgres = new CTDataSPostgres(dsKey);
                        dsPostgres.ShowDialog();
                        break;

                    case DataSource_Type.MYSQL:
                        var dsMySql = new CTDataSMySql(dsKey);
                        dsMySql.ShowDialog();
                        break;

                    case DataSource_Type.ORACLE:
                        var dsOracle = new CTDataSOracle(dsKey);
                        dsOracle.ShowDialog();
                        break;

                    case DataSource_Type.CLICKUP:
                        var dsClickUp = new CTDataClickup(dsKey);
                        dsClickUp.ShowDialog();
                        break;

                    case DataSource_Type.SQLITE:
                        var dsSQLite = new CTDataSQLite(dsKey);
                        dsSQLite.ShowDialog();
                        break;
                    
                    case DataSource_Type.MARIADB:
                        var dsMariaDb = new CTDataSMariaDb(dsKey);
                        dsMariaDb.ShowDialog();
                        break;

                    case DataSource_Type.GSHEET:
                        var dsGSheet = new CTDataSGSheet(dsKey);
                        dsGSheet.ShowDialog();
                        break;
                }

                // After the dialog, a null alias or one that differs from the name is set to the
                // name, and the output schema is cleared.
                if (Default.dicDataSource[dsKey].vDataSource_Alias == null ||
                    Default.dicDataSource[dsKey].vDataSource_Alias.ToString() != Default.dicDataSource[dsKey].vDataSource_Name.ToString())
                {
                    DSToolkit.DSDatasourceEdit(dsKey, dtsAux =>
                    {
                        dtsAux.vDataSource_Alias = Default.dicDataSource[dsKey].vDataSource_Name;
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                    });
                }

                // The output schema is worked out from the trimmed vDataSource_Schema, or from an
                // empty string when that is null or empty.
                Default.dicDataSource[dsKey].vDataSource_Out_Schema =
                    DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicDataSource[dsKey].vDataSource_Schema) ? Default.dicDataSource[dsKey].vDataSource_Schema.ToString().Trim() : "");

                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception ex)
            {
                // Failures are logged with code 7790, and the snapshot is still returned.
                Default.DSUtilLog("[DS ERROR: 7790] - " + ex.Message, "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true, 0, 0);
            }

            return Default.dataSourceToChange;
        }

        /// <summary>
        /// Runs only while the form is visible. It scans the task event text when that text has the
        /// line-skip marker and more than 30 carriage returns.
        /// </summary>
        void ProcessExecutionNotificationDisplay()
        {
            try
            {
                if (!this.Visible) return;

                var xCLines = DSToolkitBase.DSCharOccur(RefreshUIDisplay.DSTskEvTbLine, '\r');

                if (RefreshUIDisplay.DSTskEvTbLine.Contains(DSConstantArea.gAppCstLineSkip) && xCLines > 30)
                {
                    var lastPos = 0;

                    var pos = RefreshUIDisplay.DSTskEvTbLine.Length - 1;
                    var xCount = 0;

                    // Walks backwards: each LastIndexOf finds the marker at or before pos, and pos
                    // then moves 4 characters before that match. Example: markers at 100 and 50
                    // give pos 96 with count 1, then pos 46 with count 2, and the next search
                    // returns -1 and stops the loop.
                    while (pos > -1 && lastPos > -1)
                    {
                        lastPos = RefreshUIDisplay.DSTskEvTbLine.LastIndexOf(DSConstantArea.gAppCstLineSkip, pos);

                        if (lastPos > -1)
                        {
                            pos = lastPos - 4;
                            xCount++;
                        }

                        // The scan also stops once the count passes IconCode_OdatAs.
                        if (xCount > IconCode_OdatAs || lastPos == -1)
                        {
                            break;
                        }
                    }
                }

                if (!this.Visible) this.Visible = true;
            }
            catch (Exception ex)
            {
                // Error 7782 goes to debug output when debug is on. It goes to the local log in
                // command-line mode and to the utility log otherwise.
                if (DSLog.bDebug_on) Default.DSDebugMode("[DS ERROR: 7782] - " + ex.Message);

                if (DSConstantArea.ComandLineAtive)
                {
                    Default.DSlogNow("[DS ERROR: 7782] - " + ex.Message, DSLog.bForceWriteLocalFile);
                }
                else
                {
                    Default.DSUtilLog("[DS ERROR: 7782] - " + ex.Message, "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true, 0, 0);
                }
            }
        }

        /// <summary>
        /// Selects the source tree node for a warehouse statement. A level 1 node supplies its own
        /// id, and a deeper node supplies its parent's.
        /// </summary>
        void FindOriginalTableAndSchemaName(TreeViewEventArgs e)
        {
            int sId = int.Parse(e.Node.Level == 1 ? e.Node.Name : e.Node.Parent.Name);

            string tableName = Default.dicStatement[sId].vStatement_DsTableName;
            string schemaName = Default.dicStatement[sId].vStatement_DsSchemaName;
            // An empty schema or "dbo" is left out of the name. Example: schema "sales" and table
            // "Orders" give "sales.Orders", while "dbo" gives "Orders".
            string fullTableName = string.IsNullOrEmpty(schemaName) || schemaName == "dbo" ? tableName : schemaName + "." + tableName;

            // The source node is found by Default._currentDataSourceKey, not by the statement's
            // own data source. With no match, [0] throws and this method does not catch it.
            string dsKeyC = Default._currentDataSourceKey.ToString();
            TreeNode tn = tvwSourceTables.Nodes.Find(dsKeyC, false)[0];
            tn.Expand();

            if (tn.Nodes.Count > 0)
            {
                bool vSelOk = false;
                try
                {
                    // The table node is selected when a child has that key. Otherwise, or when the
                    // lookup throws, the data source node is selected.
                    if (tn.Nodes.Find(fullTableName, false).Length > 0)
                    {
                        tvwSourceTables.SelectedNode = tn.Nodes.Find(fullTableName, false)[0];
                        vSelOk = true;
                    }
                    else
                    {
                        tvwSourceTables.SelectedNode = tn;
                        vSelOk = true;
                    }
                }
                catch (Exception)
                {
                    vSelOk = false;
                }

                if (!vSelOk)
                {
                    tvwSourceTables.SelectedNode = tn;
                    return;
                }
            }
            else
            {
                tvwSourceTables.SelectedNode = tn;
            }
        }

        /// <summary>
        /// A level 1 node enables only the fifth button. A level 0 node enables the first four,
        /// except data source 1, which gets only the second and fourth. Other levels leave the
        /// buttons unchanged.
        /// </summary>
        void RefreshToolButtonsAndCurrDS(TreeNode dsNode)
        {
            if (dsNode.Level == 1)
            {
                SetDSButtonsState(false, false, false, false, true);
                return;
            }
            else if (dsNode.Level == 0)
            {
                if (int.Parse(dsNode.Name) == 1)
                {
                    SetDSButtonsState(false, true, false, true, false);
                }
                else
                {
                    SetDSButtonsState(true, true, true, true, false);
                }

                return;
            }

        }

    }
}
