/*
 * Runs the job step picked in the tree view as a single step and sends it out as one job-refresh
 * instruction. The click handler reads the step's comma-separated parameters and its timeout from
 * per-row arrays, using the current batch grid row and the selected node. From these it fills one
 * DSRefeshsteps record and the static RefreshControl parallel lists. It then picks the agent
 * device, stores the record in RefreshControl.DicRefreshSteps and calls DSSocket.StartProtocol.
 * Shared static state (RFSH121 lists, DicRefreshSteps, Default mode flags,
 * DSInstanceControl.RunIDInstance_Old) is set up before the work and reset in the finally block,
 * whether the dispatch succeeds or throws.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using System.Collections;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.ServiceProcess;
using File = System.IO.File;

namespace EvveRo
{
    public partial class DSJobs : Form
    {



        /// <summary>
        /// Both early returns below happen before any instance or RefreshControl state is changed,
        /// so they need no cleanup; every later path ends in the finally block.
        /// </summary>
        private void CtrlBtRun_Click(object sender, EventArgs e)
        {
            if (CtrlTVNodes.SelectedNode == null) return;
            // On a failed metadata connection the handler only logs the connection message and
            // returns, without starting an instance.
            if (MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect, "", DSConstantArea.ETLExecutableName, 39, false, false, false, true);
                return;
            }
            // The previous run id is kept here and written back at the end of the finally block,
            // so the value in RunIDInstance_Old before the click is in place again after this step
            // has been sent or has failed.
            string _RunIDInstance_Back = DSInstanceControl.RunIDInstance_Old;
            DSInstanceControl.RunIDInstance_Old = DSInstanceControl.NewInstance(false);
            RefreshUIDisplay.DSTskTitleSup = "";
            DSInstanceControl.StartInstance();
            // ThisDeviceWork is called only when WritingDeviceName is null or empty; the cases
            // below copy WritingDeviceName into SetSteps.Device.
            if (string.IsNullOrEmpty(MainConnector.DataWarehouse.WritingDeviceName))
                MainConnector.DataWarehouse.ThisDeviceWork();

            try
            {
                RefreshUIDisplay.DSTskTitleSup = string.Empty;
                RefreshControl.Job_Key_Active = string.Empty;
                // Taskbar mode 1 is held for the whole run; the finally block sets it back to -1.
                Default.DSTskbrLGMode = 1;
                if (DSLog.bDebug_on)
                {
                    Default.DSDebugMode(RefreshUIDisplay.DSTskTitleSup);
                }
                // ConfigNavgate and the command-line flag are set for the run; ComandLineAtive is
                // passed as the last argument of each step log call below, and ConfigNavgate is
                // set to 0 again in finally.
                Default.ConfigNavgate = 0;
                DSConstantArea.ComandLineAtive = true;
                // The four RFSH121 lists are parallel: each case appends exactly one entry to
                // each, so index 0 across all four describes the same step. They are emptied here
                // and in finally, so nothing from an earlier click is left in them.
                RefreshControl.RFSH121Name.Clear();
                RefreshControl.RFSH121Type.Clear();
                RefreshControl.RFSH121ObjId.Clear();
                RefreshControl.RFSH121Parameter.Clear();
                RefreshControl.DicRefreshSteps.Clear();
                // lJobStep_Parameters holds one string array per batch grid row, and
                // lreferencetems maps the tree node index to a position in that array. Example:
                // node index 2, lreferencetems[2] = "5", element 5 = "Sales,NULL,x" gives
                // "Sales,,x" and then {"Sales", "", "x"}. Replace removes every occurrence of the
                // text NULL, not only whole fields. A non-numeric mapping makes int.Parse throw,
                // and the catch below reports it. The initial one-element array is always
                // overwritten.
                string[] _Parameters = new string[] { "" };
                _Parameters = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])
                    [int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())]
                    .ToString()
                    .Replace("NULL", "")
                    .Split(',');

                // Each case fills this record field by field; a type with no case leaves it with
                // whatever its constructor sets.
                DSRefeshsteps SetSteps = new DSRefeshsteps();
                // The node's Tag string gives the object type that selects the case, and
                // TagObjectKeytoID on the same tag gives the object id used in every case.
                int ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                RefreshControl.DicRefreshSteps.Clear();
                // These master-device defaults are always replaced after the switch: every branch
                // of the device resolution below assigns both values.
                int _AgentKey = DSUtil.MasterDevicePK;
                string _DeviceName = DSUtil.MasterDeviceName;
                switch ((DSObjectType)ObjectType)
                {
                    // Tableau takes its name from parameter field 0 and keeps the whole parameter
                    // string, with NULL removed, as the step parameter.
                    case DSObjectType.Tableau:
                        RefreshUIDisplay.DSTskTitleSup = "Tableau Running ...";
                        RefreshControl.RFSH121Name.Add(_Parameters[0].ToString());
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add(((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", ""));

                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _Parameters[0].ToString();
                        SetSteps.Obj_Parameter = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "");
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        // The timeout comes from the same row and position in lJobStep_TimeOut,
                        // with NULL turned into "0": "NULL" parses to 0, "30" to 30. Any other
                        // non-numeric text makes int.Parse throw into the catch below.
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        // Device and DeviceKey set in each case are overwritten after the switch
                        // by the resolved device, so only the resolution below decides where the
                        // step runs.
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        // Like the other step logs, this line is written with the user name, the
                        // step kind and the step name.
                        Default.DSUtilLog("" + DSSecurity.User_UserName + ", Tableau Running: " + _Parameters[0], "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                    // A label step has an empty parameter, an empty title suffix and no user log
                    // line; it only registers the node.
                    case DSObjectType.Label:
                        RefreshUIDisplay.DSTskTitleSup = "";
                        RefreshControl.RFSH121Name.Add(_Parameters[0].ToString());
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add("");

                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _Parameters[0].ToString();
                        SetSteps.Obj_Parameter = "";
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        break;
                    // Power BI is handled like Tableau, with field 0 as the name and the full
                    // parameter string, but writes no user log line.
                    case DSObjectType.PowerBI:
                        RefreshUIDisplay.DSTskTitleSup = "Power BI Running ...";
                        RefreshControl.RFSH121Name.Add(_Parameters[0].ToString());
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add(((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", ""));

                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _Parameters[0].ToString();
                        SetSteps.Obj_Parameter = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "");
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        break;
                    // Cloud scripts take their name from field 1, so the parameter string needs at
                    // least two comma fields or indexing throws into the catch below; the step
                    // parameter is left empty.
                    case DSObjectType.Script:
                        RefreshUIDisplay.DSTskTitleSup = "Cloud Script Running ...";
                        RefreshControl.RFSH121Name.Add(_Parameters[1].ToString());
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add("");
                        Default.DSUtilLog("" + DSSecurity.User_UserName + ", Cloud Script Running: " + _Parameters[1], "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _Parameters[1].ToString();
                        SetSteps.Obj_Parameter = "";
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        break;
                    // Command lines use field 0 as the name and pass the full parameter string, as
                    // Tableau does.
                    case DSObjectType.CommandLine:
                        RefreshUIDisplay.DSTskTitleSup = "Command Line Running ...";
                        RefreshControl.RFSH121Name.Add(_Parameters[0].ToString());
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add(((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", ""));
                        Default.DSUtilLog("" + DSSecurity.User_UserName + ", Command Line Running: " + _Parameters[0], "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        
                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _Parameters[0].ToString();
                        SetSteps.Obj_Parameter = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "");
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        break;
                    // CSV export uses field 1 as the name, so it also needs at least two parameter
                    // fields.
                    case DSObjectType.Export2CSV:
                        RefreshUIDisplay.DSTskTitleSup = "Export CSV Running ...";
                        RefreshControl.RFSH121Name.Add(_Parameters[1].ToString());
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add(((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", ""));
                        Default.DSUtilLog("" + DSSecurity.User_UserName + ", Downloaded to CSV: " + _Parameters[1], "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        
                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _Parameters[1].ToString();
                        SetSteps.Obj_Parameter = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "");
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        break;

                    // Python scripts use field 1 as the name and pass the full parameter string.
                    case DSObjectType.Python:
                        RefreshUIDisplay.DSTskTitleSup = "Script Python Running ...";
                        RefreshControl.RFSH121Name.Add(_Parameters[1].ToString());
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add(((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", ""));
                        Default.DSUtilLog(DSSecurity.User_UserName + ", Script Python Running: " + _Parameters[1], "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);


                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _Parameters[1].ToString();
                        SetSteps.Obj_Parameter = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "");
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));

                        break;
                    // TSQL scripts take their name from the tree node's text instead of the
                    // parameter fields.
                    case DSObjectType.TSQLScript:
                        RefreshUIDisplay.DSTskTitleSup = "Script TSQL Running ...";
                        RefreshControl.RFSH121Name.Add(CtrlTVNodes.SelectedNode.Text);
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add(((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", ""));
                        Default.DSUtilLog("" + DSSecurity.User_UserName + ", Script TSQL Running: " + CtrlTVNodes.SelectedNode.Text, "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = CtrlTVNodes.SelectedNode.Text;
                        SetSteps.Obj_Parameter = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "");
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.DeviceKey = DSUtil.DSGetAgentKeybyName(SetSteps.Device);
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        break;
                    // The table name comes from Default.dicStatement keyed by the object id; a
                    // missing id throws KeyNotFoundException, which the catch below shows. This
                    // case does not set DeviceKey; it is assigned after the switch like every
                    // other case.
                    case DSObjectType.Table:
                        RefreshUIDisplay.DSTskTitleSup = "Refresh table Running ...";
                        string _NodeTitle = Default.dicStatement[int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()))].vStatement_Name_Statement;
                        RefreshControl.RFSH121ObjId.Add(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        RefreshControl.RFSH121Type.Add(ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()).ToString());
                        RefreshControl.RFSH121Parameter.Add("");
                        RefreshControl.RFSH121Name.Add(_NodeTitle.ToString());
                        Default.DSUtilLog("" + DSSecurity.User_UserName + ", Refresh table: " + _NodeTitle, "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                        SetSteps.ObjectID = int.Parse(TagObjectKeytoID(CtrlTVNodes.SelectedNode.Tag.ToString()));
                        SetSteps.ObjectType = ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());
                        SetSteps.ObjectName = _NodeTitle.ToString();
                        SetSteps.Obj_Parameter = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "");
                        SetSteps.Obj_Checkd = true;
                        SetSteps.Obj_LoadType = "0";
                        SetSteps.Device = MainConnector.DataWarehouse.WritingDeviceName;
                        SetSteps.Ret_MSNError = "";
                        SetSteps.Return = 0;
                        SetSteps.timeout = int.Parse(((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "0"));
                        break;
                }

                RefreshControl.ClearResult();
                // The name joined with the title suffix is written with category "_", next to the
                // device lines logged below.
                Default.DSUtilLog(SetSteps.ObjectName + RefreshUIDisplay.DSTskTitleSup, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
                // When FunctionObjTypeUnF returns 1, the device comes from the statement's data
                // source; for any other result the step runs on the master device.
                if (FunctionObjTypeUnF(SetSteps.ObjectType) == 1)
                {
                    try
                    {
                        // Lookup chain: statement by object id, then its data source key, then
                        // that data source's agent device key. A missing key at any step throws,
                        // and the catch falls back to the master device. The trailing 1 to 4 in
                        // each log line shows which branch chose the device.
                        _AgentKey = Default.dicDataSource[Default.dicStatement[SetSteps.ObjectID].vStatement_DataSource_Key].vDataSource_AgentDevice_Key;
                        _DeviceName = DSUtil.DSWSFullName(_AgentKey);
                        // Agent key -1 selects the master device; 0 selects the warehouse writing
                        // device and looks its key up by name; any other key is turned into a full
                        // name and then looked up again by that name.
                        if (_AgentKey == -1)
                        {
                            _DeviceName = DSUtil.MasterDeviceName;
                            _AgentKey = DSUtil.MasterDevicePK;
                            Default.DSUtilLog("            " + SetSteps.ObjectName + ",Set Device to " + _DeviceName + ",1", "_", DSConstantArea.ETLExecutableName, 39, true, false, false, false);
                        }
                        else if (_AgentKey == 0)
                        {
                            _DeviceName = MainConnector.DataWarehouse.WritingDeviceName;
                            _AgentKey = DSUtil.DSGetAgentKeybyName(_DeviceName);
                            Default.DSUtilLog("            " + SetSteps.ObjectName + ",Set Device to " + _DeviceName + ",2", "_", DSConstantArea.ETLExecutableName, 39, true, false, false, false);
                        }
                        else
                        {
                            _DeviceName = DSUtil.DSWSFullName(_AgentKey);
                            _AgentKey = DSUtil.DSGetAgentKeybyName(_DeviceName);
                            Default.DSUtilLog("            " + SetSteps.ObjectName + ",Set Device to " + _DeviceName + ",3", "_", DSConstantArea.ETLExecutableName, 39, true, false, false, false);
                        }
                    }
                    catch
                    {
                        _DeviceName = DSUtil.MasterDeviceName;
                        _AgentKey = DSUtil.MasterDevicePK;
                        // Unlike the other three device log lines, this fallback log passes true
                        // for all four flags.
                        Default.DSUtilLog("            " + SetSteps.ObjectName + ",*Set Device to " + _DeviceName + ",4", "_", DSConstantArea.ETLExecutableName, 39, true, true, true,true);                  
                    }
                }
                else
                {
                    _DeviceName = DSUtil.MasterDeviceName;
                    _AgentKey = DSUtil.MasterDevicePK;
                }
                // For statement group types the stored type is replaced by the statement's own
                // object type. This happens after the device was chosen from the original type,
                // and before the dictionary key, log option and instruction below are built from
                // it.
                if (Default.IsStatementGroupType(SetSteps.ObjectType))
                    SetSteps.ObjectType = Default.dicStatement[SetSteps.ObjectID].vStatement_ObjectType;
                SetSteps.Device = _DeviceName;
                SetSteps.DeviceKey = _AgentKey;
                try
                {
                    // The key joins type and id as decimal text and parses the result: type 3 with
                    // id 42 gives "342", i.e. 342. Any failure here, such as a joined number
                    // beyond int range, is swallowed, and the dispatch below still runs without
                    // the entry.
                    RefreshControl.DicRefreshSteps.Add(int.Parse(SetSteps.ObjectType.ToString() + SetSteps.ObjectID.ToString()), SetSteps);
                }
                catch
                {
                }
                // ObjectMaxTitle keeps the longest step name seen; it is only raised here, never
                // lowered.
                RefreshControl.ObjectMaxTitle = Math.Max(RefreshControl.ObjectMaxTitle, SetSteps.ObjectName.Length);
                DSInstanceControl.NewInstance(true);
                // The instruction carries type, id and the resolved device key. The "-lo" option
                // joins type and id with a dot, e.g. "-lo 3.42", and "-e" adds the current entity
                // id.
                DSSocket.StartProtocol(DSInstanceControl.CreateInstance(true), true, 1, 1, (int)InstructionType.JobRefreshStep, 0, SetSteps.ObjectType, SetSteps.ObjectID, SetSteps.DeviceKey, string.Empty, "-lo " + SetSteps.ObjectType + "." + SetSteps.ObjectID.ToString(), "-e " + Default.vEntity_EntityID, string.Empty);
            }
            catch (Exception ex)
            {
                // The message names the step from the first list entry, or is blank if the failure
                // came before any case added a name.
                string _StepName = RefreshControl.RFSH121Name.Count > 0 ? RefreshControl.RFSH121Name[0].ToString() : string.Empty;
                // The caption is the form's own text; the message ends with the exception text
                // after the line-skip constant.
                MessageBox.Show(_StepName + " [DS ERROR : 8801." + DSToolkitBase.LineNumber(3389).ToString() + "] " + DSConstantArea.gAppCstLineSkip + ex.Message, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // The lists and step dictionary are emptied on every exit from the try, so
                // RefreshControl never holds this step after the handler returns.
                RefreshControl.RFSH121Name.Clear();
                RefreshControl.RFSH121Type.Clear();
                RefreshControl.RFSH121ObjId.Clear();
                RefreshControl.RFSH121Parameter.Clear();
                RefreshControl.DicRefreshSteps.Clear();
                // A non-empty command result is shown to the user in a second message box before
                // the result is cleared.
                if (!string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    MessageBox.Show(RefreshControl.ComandResult, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                // The form is activated again so it regains focus after the message boxes, and the
                // navigation and taskbar modes go back to their idle values.
                Activate();
                Default.ConfigNavgate = 0;
                Default.DSTskbrLGMode = -1;
                RefreshControl.ClearResult();
                // The run id saved at the start is restored last, after ClearResult, so
                // RunIDInstance_Old again holds the value it had before the click.
                DSInstanceControl.RunIDInstance_Old = _RunIDInstance_Back;
                Activate();
            }
        }
    }
}
