using EvveRo.CustomControls;

namespace EvveRo
{
    using ds.tools.lib;
    using Microsoft.ApplicationInsights;
    using Microsoft.ApplicationInsights.Extensibility;
    using Microsoft.Identity.Client;
    using System;
    using System.CodeDom.Compiler;
    using System.Data;
    using System.Resources;
    using System.Windows.Forms;
    using Microsoft.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Runtime.CompilerServices;
    using EvveRo.RENBELIX;
    using EvveRo.RENBELIX.Model;
    using EvveRo.RENBELIX.DatabaseObjects;
    using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

    public partial class DSMain : System.Windows.Forms.Form
    {



        private void tvwDWTables_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            bool vTest = true;
            try
            {
                e.CancelEdit = true;
                if (e.Label != null)
                {
                    SelectedStatementID = GetStatementIDfromTvwDW((int)EvveRoLayer.Work_UI.Design);
                    if (tvwDWTables.SelectedNode == null || e.Label.Trim() == "")
                    {
                        vTest = ShowValidationMessage(e, "Data Warehouse table name cannot be Empty!");
                    }
                    if (vTest && VerifyIsTableNodeIsDuplicated(e, Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key))
                    {
                        vTest = ShowValidationMessage(e, "Duplicated " + e.Label.Trim() + ".Please rename.");
                    }
                    if (vTest && !Default.ValidTextName(e.Label))
                    {
                        vTest = ShowValidationMessage(e, "Invalid characters in " + e.Label.Trim() + ". Please rename.");
                    }
                    if (vTest)
                    {
                        if (SelectedStatementID >= 0)
                        {
                            string vSchemaName = (string.IsNullOrEmpty(Default.dicStatement[SelectedStatementID].TargetSchemaName) ? Default.dicDataSource[Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key].vDataSource_Out_Schema : Default.dicStatement[SelectedStatementID].TargetSchemaName);
                            if (string.IsNullOrEmpty(vSchemaName))
                            {
                                vSchemaName = "dbo";
                            }
                            vSchemaName = DSToolkitBase.DSUnBracket(vSchemaName, false);
                            LastSelectedStatementID = SelectedStatementID;
                            if (Default.dicStatement[SelectedStatementID].vStatement_Name_Statement.Trim() != e.Label.ToString().Trim())
                            {
                                string vOldObjectName = Default.dicStatement[SelectedStatementID].vStatement_Name_Statement.Trim();
                                string vNewObjectName = e.Label.ToString().Trim();
                                if (!_IsCreatingNewDWobject)
                                {
                                    DialogResult vRename_in_the_DW_Now = MessageBox.Show("Rename this table in the data warehouse now?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                                    if (vRename_in_the_DW_Now == DialogResult.Yes)
                                    {
                                        if (StatementStatus > 0 || Editmode != (int)eTaskStatus.New && Editmode != (int)eTaskStatus.Modify)
                                        {
                                            bSaveAllAsync();
                                        }
                                        if (Editmode != (int)eTaskStatus.New)
                                        {
                                            PSaveAll();
                                        }
                                        string vRunIDInstance_Force_Old = DSInstanceControl.RunIDInstance_Force;
                                        DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance(false);
                                        DSInstanceControl.WatchDog_Notify = "Consolidating the structural changes in table " + vSchemaName.ToString().Trim() + "[" + vOldObjectName + "]";
                                        if (MainConnector.DataWarehouse.ExecuteRemoteNonQuery($@"
                                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE 
                                                        name = N'{Default.DSQuotMarks(DSToolkitBase.DSUnBracket(vOldObjectName, false))}' and 
                                                        schema_Name(schema_id) = N'{Default.DSQuotMarks(vSchemaName)}') 
                                              EXEC sp_rename @objname = 
                                                        '{Default.DSBracket(Default.DSQuotMarks(vSchemaName))}.{Default.DSBracket(Default.DSQuotMarks(vOldObjectName))}', 
                                                             @newname = '{Default.DSQuotMarks(vNewObjectName)}', @objtype = 'OBJECT';
                                        {DSConstantArea.MarksEndBatchBlocks}
                                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE 
                                                        name = N'{Default.DSQuotMarks(DSToolkitBase.DSUnBracket(vOldObjectName, false))}_InvalidData' and 
                                                        schema_Name(schema_id) = N'{Default.DSQuotMarks(vSchemaName)}') 
                                              EXEC sp_rename @objname = 
                                                    '{Default.DSBracket(Default.DSQuotMarks(vSchemaName))}.[{Default.DSQuotMarks(DSToolkitBase.DSUnBracket(vOldObjectName, false))}_InvalidData]', 
                                                            @newname = '{Default.DSQuotMarks(vNewObjectName)}_InvalidData', @objtype = 'OBJECT';"
                                            , MainConnector.DataWarehouse.SQLCommandTimeoutSeconds
                                            , MainConnector.DataWarehouse.NewInstance_On
                                            , MainConnector.DataWarehouse.LogOn
                                            , MainConnector.DataWarehouse.RetryCommand_On
                                            , MainConnector.DataWarehouse.ProcessWait_On
                                            , null))
                                        {
                                            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@Name", SqlDbType.VarChar) { Value = vNewObjectName } };
                                            MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                                                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) 
                                                    SET [Name_Statement] = @Name, 
                                                        [TargetTableName] = @Name,
                                                        User_Key = {int.Parse(Default.vUser_Key)},[UpdatedAt] = getdate() 
                                                    From [Statement] 
                                                        WHERE Entity_Key = {int.Parse(Default.vEntity_Key)} AND 
                                                            StatementID = {Default.dicStatement[SelectedStatementID].vStatement_ID} AND 
                                                            [VersionSequential] = 0;"
                                                , MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds
                                                , MainConnector.MetaDataSystem.LogOn
                                                , MainConnector.MetaDataSystem.RetryCommand_On
                                                , parameters
                                                , false);

                                            Default.DSUtilLog(
                                                $"Remote process Completed Success!({DSToolkitBase.LineNumber()})"
                                                , ""
                                                , DSConstantArea.ETLExecutableName
                                                , 300
                                                , DSLog.gAppFlagDebugO_on
                                                , DSLog.gAppFlagDebugO_on);
                                        }
                                        else
                                        {
                                            // ERROR:
                                            Default.DSUtilLog(
                                                $"Remote process General failure!({DSToolkitBase.LineNumber()})"
                                                , RefreshControl.ComandResult
                                                , DSConstantArea.ETLExecutableName
                                                , 300
                                                , DSLog.gAppFlagDebugO_on
                                                , DSLog.gAppFlagDebugO_on);
                                        }
                                        DSInstanceControl.RunIDInstance_Force = vRunIDInstance_Force_Old;
                                    }
                                    SetEditedTableRedDot(true);
                                    _IsCreatingNewDWobject = vRename_in_the_DW_Now == DialogResult.Yes;
                                    string vMessage_Informative_FileLog =
                                        $"{DSSecurity.User_UserName},{((IsCreated == string.Empty) ? "Table" : IsCreated)} renamed: {DSToolkitBase.DSUnBracket(vSchemaName.ToString(), false).Trim()}.{vOldObjectName} -> {DSToolkitBase.DSUnBracket(vSchemaName.ToString(), false).Trim()}.{e.Label.ToString().Trim()} ";
                                    Default.DSUtilLog(
                                        vMessage_Informative_FileLog
                                        , ""
                                        , DSConstantArea.ETLExecutableName
                                        , 100
                                        , true
                                        , DSLog.bDebug_on
                                        , DSConstantArea.ComandLineAtive
                                        , false);
                                    Default.DSUtilLog(
                                        vMessage_Informative_FileLog.Replace(DSSecurity.User_UserName + ",", "")
                                        , ""
                                        , DSConstantArea.ETLExecutableName
                                        , 1
                                        , true
                                        , DSLog.bDebug_on
                                        , DSConstantArea.ComandLineAtive
                                        , false);
                                }
                                if (!_IsCreatingNewDWobject)
                                {
                                    if (!Default.dicStatement[SelectedStatementID].Work_UI_IsEditing)
                                    {
                                        Default.dicStatement[SelectedStatementID].Work_UI_IsEditing = true;
                                    }
                                    if (StatementStatus == 0)
                                    {
                                        StatementStatus = 1;
                                    }
                                }
                                StatementStatus = 1;
                                int vRenamedStatement = Default.dicStatement[SelectedStatementID].vStatement_ID;
                                TransferRename(SelectedStatementID, e.Label.ToString().Trim());
                                if (StatementStatus > 0 || Editmode != (int)eTaskStatus.New)
                                {
                                    bSaveAll();
                                    StatementStatus = (int)eStatus.Stopped;
                                    Default.dicStatement[SelectedStatementID].Work_UI_IsEditing = false;
                                }
                                SetCardToDWnode(e.Label, SelectedStatementID, Default.dicStatement[SelectedStatementID].vStatement_LoadType.ToString(), Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze, (int)eStatus.Stopped);
                                DSToolkit.DSStatementEdit(vRenamedStatement, delegate(DSStatement dtsAux)
                                {
                                    dtsAux.TargetTableName = (dtsAux.vStatement_Name_Statement = e.Label);
                                });
                                if (!string.IsNullOrEmpty(IsCreated))
                                {
                                    Default.DSUtilLog(IsCreated + " Created: " + DSToolkitBase.DSUnBracket(vSchemaName.ToString(), false).Trim() + "." + e.Label.ToString().Trim() + " ", "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                    IsCreated = string.Empty;
                                }
                            }
                            Edit_display();
                            TransferMemo2UI(SelectedStatementID);
                        }
                        TQuery.Focus();
                    }
                }
                else if (TQuery.Text.Trim() == "")
                {
                    TQuery.Focus();
                }
                tvwDWTables.LabelEdit = false;
                tvwDWTables.SelectedNode.EndEdit(false);
                _IsCreatingNewDWobject = false;
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3690," + DSToolkitBase.LineNumber().ToString() + "]", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void Rename_Click(object sender, EventArgs e)
        {
            RenameTable();
        }

        private void RenameTable()
        {
            if (!b_Rename.Enabled)
            {
                return;
            }
            if (tvwDWTables.SelectedNode == null || tvwDWTables.SelectedNode.Level != (int)EvveRoLayer.tvwTree)
            {
                SetDWTButtonsState(false, false, false, false, false, false, false, true, false, false, false, false);
                return;
            }
            try
            {
                if (Editmode == (int)SelectDSEngine.MySQL || StatementModify)
                {
                    if (MessageBox.Show("Confirm changes and Rename Object?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    {
                        return;
                    }
                    Default.dicStatement[int.Parse(tvwDWTables.SelectedNode.Name)].Work_UI_IsEditing = true;
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                    SetEditedTableRedDot(true);
                    if (Editmode == (int)SelectDSEngine.MySQL)
                    {
                        return;
                    }
                }
                BeginRenameSelectedNode();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3706," + DSToolkitBase.LineNumber().ToString() + "]", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void BeginRenameSelectedNode()
        {
            string vNodeTextToVerify = string.Empty;
            if (tvwDWTables.SelectedNode != null && tvwDWTables.SelectedNode.Level == (int)EvveRoLayer.tvwTree)
            {
                lTurnOffBuildColumnsList();
                vNodeTextToVerify = tvwDWTables.SelectedNode.Text;
                tvwDWTables.SelectedNode.Text = vNodeTextToVerify;
                tvwDWTables.LabelEdit = true;
                if (!tvwDWTables.SelectedNode.IsEditing)
                {
                    tvwDWTables.SelectedNode.BeginEdit();
                }
            }
            if (StatementStatus == 2)
            {
                StatementStatus = 0;
            }
            string vSchemaName = string.Empty;
            int vDataSource_Key = Default.dicStatement[int.Parse(tvwDWTables.SelectedNode.Name)].vStatement_DataSource_Key;
            if (!Default.dicStatement[int.Parse(tvwDWTables.SelectedNode.Name)].Work_UI_IsEditing)
            {
                Default.dicStatement[int.Parse(tvwDWTables.SelectedNode.Name)].Work_UI_IsEditing = true;
            }
            if (!DSDataWarehouse.MultiTenant && Default.dicDataSource[vDataSource_Key].vDataSource_Schema != null)
            {
                vSchemaName = DSDataWarehouse.DSWhatIsMySchemaName(Default.dicDataSource[vDataSource_Key].vDataSource_Schema.Trim());
            }
            vSchemaName = ((Default.dicDataSource.Count > 1 && Default.dicDataSource[vDataSource_Key].vDataSource_Schema != null) ? (Default.dicDataSource[vDataSource_Key].vDataSource_Name.Trim() + " - ") : "") + ((!string.IsNullOrEmpty(vSchemaName)) ? (vSchemaName + ".") : "");
            lSchemaname.Text = "(" + vSchemaName + Default.dicStatement[int.Parse(tvwDWTables.SelectedNode.Name)].vStatement_Name_Statement + ")";
        }

        private void msSQLServerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.Load);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.MS_SQL_Server,
                    vDataSource_ServerName = "(Local)",
                    vDataSource_DBName = "",
                    vDataSource_Username = "",
                    vDataSource_Password = "",
                    vDataSource_AutenticationType = (int)eDataSourceAuthenticationType.Windows_Authentication,
                    vDataSource_PwdLocked = true,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(MS SQL Server)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(MS SQL Server)",
                    vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, newDataSource);
                CTDataSSQL oDTDtSQL = new CTDataSSQL();
                if (oDTDtSQL.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(oDTDtSQL.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3267," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void oDBCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.Refresh);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.ODBC,
                    vDataSource_ServerName = "(Local)",
                    vDataSource_DBName = "",
                    vDataSource_Username = "",
                    vDataSource_Password = "",
                    vDataSource_AutenticationType = (int)eDataSourceAuthenticationType.Windows_Authentication,
                    vDataSource_PwdLocked = true,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_ODBC_DNS = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(ODBC)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(ODBC)",
                    vDataSource_AgentDevice_Key = -1
                }; Default.dicDataSource.Add(0, newDataSource);
                CTDataSODBC_DNSs oDTodbc = new CTDataSODBC_DNSs();
                if (oDTodbc.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(oDTodbc.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3300," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void oDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.Remote);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.OData,
                    vDataSource_OURL = "",
                    vDataSource_OSchema = "",
                    vDataSource_ORead = 0,
                    vDataSource_OPause = 0,
                    vDataSource_Username = "",
                    vDataSource_Password = "",
                    vDataSource_AutenticationType = (int)eDataSourceAuthenticationType.Windows_Authentication,
                    vDataSource_PwdLocked = true,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(OData)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(OData)",
                    vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, newDataSource);
                CTDataSOdata oDTodata = new CTDataSOdata();
                if (oDTodata.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(oDTodata.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3336," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void msExcelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.New);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.MS_Excel,
                    vDataSource_ExcelFilePath = "",
                    vDataSource_ExcelFileVersion = (int)eExcelOpenXMLType.Microsoft_Open_XML,
                    vDataSource_FileHeader = (int)eHeaderInformation.Yes,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(MS Excel)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(MS Excel)",
                    vDataSource_AgentDevice_Key = -1,
                    vDataSource_AllowUnsafeDownload = false
                }; Default.dicDataSource.Add(0, newDataSource);
                CTDataSExcel odtExcel = new CTDataSExcel();
                if (odtExcel.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(odtExcel.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3370," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void textToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.Execution);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.CSV,
                    vDataSource_CsvFilePath = "",
                    vDataSource_CsvFileType = (int)eCsvFileType.Standard,
                    vDataSource_CsvFileHeader = (int)eHeaderInformation.Yes,
                    vDataSource_CsvFileDelimiter = "",
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(CSV)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(CSV)",
                    vDataSource_AgentDevice_Key = -1,
                    vDataSource_AllowUnsafeDownload = false
                }; Default.dicDataSource.Add(0, newDataSource);
                CTDataSTextCSV odtText = new CTDataSTextCSV();
                if (odtText.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(odtText.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3405," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void accessToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea(IconCode_DSDW);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.MS_Access,
                    vDataSource_AccessFilePath = "",
                    vDataSource_AccessFileVersion = (int)DSDataSourceAccessVersion.JET4,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Password = "",
                    vDataSource_AutenticationType = (int)eDataSourceAuthenticationType.Windows_Authentication,
                    vDataSource_PwdLocked = true,
                    vDataSource_Name = Default.SDataSource_NewName + "(MS Access)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(MS Access)",
                    vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, newDataSource);
                CTDataAccess oDataAccess = new CTDataAccess();
                if (oDataAccess.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(oDataAccess.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3405," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        private void postgresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.Data_Out);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.Postgres,
                    vDataSource_ServerName = "localhost:5432",
                    vDataSource_DBName = "",
                    vDataSource_Username = "",
                    vDataSource_Password = "",
                    vDataSource_AutenticationType = (int)eDataSourceAuthenticationType.Windows_Authentication,
                    vDataSource_PwdLocked = true,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(Postgres)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(Postgres)",
                    vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, newDataSource);
                CTDataSPostgres CTDtPostgres = new CTDataSPostgres();
                if (CTDtPostgres.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(CTDtPostgres.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3267," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false
                , DSLog.bDebug_on, false, true);
            }
        }

        private void gSheetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.Data_Process);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.GSheet,
                    vDataSource_ServerName = "(Local)",
                    vDataSource_DBName = "",
                    vDataSource_Username = "",
                    vDataSource_Password = "",
                    vDataSource_AutenticationType = (int)eDataSourceAuthenticationType.Windows_Authentication,
                    vDataSource_PwdLocked = true,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(GSheet)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(GSheet)",
                    vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, newDataSource);
                CTDataSGSheet oDTgSheet = new CTDataSGSheet();
                if (oDTgSheet.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(oDTgSheet.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3268," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false
                    , DSLog.bDebug_on, false, true);
            }
        }

        private void mysqlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)eTimer.Data_Process_1);
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                var newDataSource = new DSDatasource
                {
                    vDataSource_TypeID = (int)eDataSource.MySQL,
                    vDataSource_ServerName = "localhost:3306",
                    vDataSource_DBName = "",
                    vDataSource_Username = "",
                    vDataSource_Password = "",
                    vDataSource_AutenticationType = (int)eDataSourceAuthenticationType.Windows_Authentication,
                    vDataSource_PwdLocked = true,
                    vDataSource_ConnectionStrings = "",
                    vDataSource_Name = Default.SDataSource_NewName + "(MySQL)",
                    vDataSource_Alias = Default.SDataSource_NewName + "(MySQL)",
                    vDataSource_AgentDevice_Key = -1
                }; Default.dicDataSource.Add(0, newDataSource);
                CTDataSMySql oDTmysql = new CTDataSMySql();
                if (oDTmysql.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(oDTmysql.currDataSource.vDataSource_Key);
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 4558," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false
                    , DSLog.bDebug_on, false, true);
            }
        }
    }
}
