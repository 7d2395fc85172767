/*
 * Handles the main form's menu, button, tree and combo-box events for adding and deleting data
 * sources, exporting a warehouse table, searching the trees, opening help, logs and settings, and
 * tracking the update-date option of a statement. The add-datasource handlers share one pattern:
 * clear slot 0 of Default.dicDataSource, pause the UI watchdog, put a template in slot 0, open the
 * dialog for that type and pass the saved key to AcceptNewDatasource. Deletion updates the
 * metadata database in a background task. It then removes the datasource from the in-memory
 * dictionaries and from both trees. The option combo-box handlers share the
 * cOptionSelectedIndexChangedRun flag and the Editmode check before calling EditStatementChecked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using CsvHelper.Configuration;
using System.Net.Sockets;
using static System.Net.Mime.MediaTypeNames;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System.Drawing.Drawing2D;
using EvveRo;
using Microsoft.Identity.Client;
using EvveRo.CustomControls;

namespace EvveRo
{
    /// <summary>
    /// Clase principal DsMain
    /// Esta clase es derivada de Microsoft Windows Form class y responsable por administrar las funciones de orquestación del programa, de las operaciones CRUD, conexiones y fuentes de datos.
    /// </summary>
    public partial class DSMain : Form
    {
        #region "DataSource Menu Click Events"

        /// <summary>
        /// Responsable por la lógica del menú "Oracle" del "Add Datasource" dentro del "DsMain" class.
        /// </summary>
        private void oracleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Key 0 of Default.dicDataSource holds the datasource being created. It is removed
                // first because Dictionary.Add below throws on a key that is already present,
                // while Remove on a missing key only returns false.
                Default.dicDataSource.Remove(0);
                // The watchdog area is set and the watchdog switched off while the modal dialog is
                // open. It is switched on again only after the dialog returns.
                DSTimers.AsyncUICntrlUserWatchDog_SetArea(15);
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                // Template for the dialog: the server is prefilled with localhost and a port, and
                // the other connection fields are empty. Name and alias get the type suffix, so a
                // new-name prefix of "New" gives "New(Oracle)".
                DSDatasource currDataSources = new DSDatasource()
                {
                    vDataSource_TypeID = 9
                    ,vDataSource_ServerName = "localhost:1521"
                    ,vDataSource_DBName = ""
                    ,vDataSource_Username = ""
                    ,vDataSource_Password = ""
                    ,vDataSource_AutenticationType = 0
                    ,vDataSource_PwdLocked = true
                    ,vDataSource_ConnectionStrings = ""
                    ,vDataSource_Name = Default.SDataSource_NewName + "(Oracle)"
                    ,vDataSource_Alias = Default.SDataSource_NewName + "(Oracle)"
                    , vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, currDataSources);
                CTDataSOracle form = new CTDataSOracle();
                // Only a DialogResult.OK result registers anything; on any other result this
                // handler leaves slot 0 as it is.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The key comes from the dialog's own currDataSource, not from the template
                    // object built above.
                    AcceptNewDatasource(form.currDataSource.vDataSource_Key);
                }

                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception ex)
            {
                // Failures anywhere above, including inside the dialog, are logged with a fixed
                // error code and the exception details instead of being raised to the form.
                Default.DSUtilLog("DS Error [ 4600,"
                    + DSToolkitBase.LineNumber(4008).ToString() + "]" + ex.Message
                    , Default.GetExceptionInformation(ex)
                    , DSConstantArea.ETLExecutableName
                    , 1, false, DSLog.bDebug_on, false, true, 0, 0
                    );
            }
        }

        /// <summary>
        /// Responsable por la lógica del menú "SQLite" del "Add Datasource" dentro del "DsMain" class.
        /// </summary>
        private void SQLiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Same slot-0 reset as the other add handlers, so Add(0, ...) below cannot hit a
                // duplicate key.
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea(16);
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                // This template fills file path, file version and file header fields instead of
                // server, database and user fields; name and alias carry the "(SQLite)" suffix.
                DSDatasource currDataSources = new DSDatasource()
                {
                    vDataSource_TypeID = 11
                    ,vDataSource_AccessFilePath = ""
                    ,vDataSource_AccessFileVersion = 0
                    ,vDataSource_Password = ""
                    ,vDataSource_FileHeader = 0
                    ,vDataSource_ConnectionStrings = ""
                    ,vDataSource_Name = Default.SDataSource_NewName + "(SQLite)"
                    ,vDataSource_Alias = Default.SDataSource_NewName + "(SQLite)"
                    , vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, currDataSources);
                CTDataSQLite form = new CTDataSQLite();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // On OK the new datasource is registered by the key the dialog holds.
                    AcceptNewDatasource(form.currDataSource.vDataSource_Key);
                }

                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception ex)
            {
                // Logged, not rethrown, like the other add handlers.
                Default.DSUtilLog("DS Error [ 3312,"
                    + DSToolkitBase.LineNumber(4042).ToString() + "]" + ex.Message
                    , Default.GetExceptionInformation(ex)
                    , DSConstantArea.ETLExecutableName
                    , 1, false, DSLog.bDebug_on, false, true, 0, 0
                    );
            }
        }

        /// <summary>
        /// Responsable por la lógica del menú "MariaDB" del "Add Datasource" dentro del "DsMain" class.
        /// </summary>
        private void mariaDbToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                DSTimers.AsyncUICntrlUserWatchDog_SetArea(17);
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                // The server defaults to localhost:3306; the rest mirrors the Oracle template
                // apart from the type ID and the "(MariaDB)" suffix.
                DSDatasource currDataSources = new DSDatasource()
                {
                    vDataSource_TypeID = 12
                    ,vDataSource_ServerName = "localhost:3306"
                    ,vDataSource_DBName = ""
                    ,vDataSource_Username = ""
                    ,vDataSource_Password = ""
                    ,vDataSource_AutenticationType = 0
                    ,vDataSource_PwdLocked = true
                    ,vDataSource_ConnectionStrings = ""
                    ,vDataSource_Name = Default.SDataSource_NewName + "(MariaDB)"
                    ,vDataSource_Alias = Default.SDataSource_NewName + "(MariaDB)"
                    ,vDataSource_AgentDevice_Key = -1
                };
                Default.dicDataSource.Add(0, currDataSources);
                CTDataSMariaDb form = new CTDataSMariaDb();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(form.currDataSource.vDataSource_Key);
                }

                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3312,"
                    + DSToolkitBase.LineNumber(4077).ToString() + "]" + ex.Message
                    , Default.GetExceptionInformation(ex)
                    , DSConstantArea.ETLExecutableName
                    ,1, false, DSLog.bDebug_on, false, true, 0, 0
                    );
            }
        }

        /// <summary>
        /// Responsable por la lógica del menú "Clickup" del "Add Datasource" dentro del "DsMain" class.
        /// </summary>
        private void clickuptoolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Default.dicDataSource.Remove(0);
                // The watchdog area here is the IconCode_Access constant, where the other add
                // handlers pass a literal.
                DSTimers.AsyncUICntrlUserWatchDog_SetArea(IconCode_Access);
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                // The database name is prefilled as "clickup" and the authentication type is 1,
                // where the server-based templates use 0.
                DSDatasource currDataSources = new DSDatasource()
                {
                    vDataSource_TypeID = 10
                    ,vDataSource_ServerName = ""
                    ,vDataSource_DBName = "clickup"
                    ,vDataSource_Username = ""
                    ,vDataSource_Password = ""
                    ,vDataSource_AutenticationType = 1
                    ,vDataSource_PwdLocked = true
                    ,vDataSource_ConnectionStrings = ""
                    ,vDataSource_Name = Default.SDataSource_NewName + "(Clickup)"
                    ,vDataSource_Alias = Default.SDataSource_NewName + "(Clickup)"
                    ,vDataSource_AgentDevice_Key = -1
                };

                // The connection string, still empty at this point, is passed through
                // MetadataSystemBase.InsertTrustedConnection. The result is stored back before the
                // template goes into slot 0.
                currDataSources.vDataSource_ConnectionStrings = MetadataSystemBase.InsertTrustedConnection(currDataSources.vDataSource_ConnectionStrings);

                Default.dicDataSource.Add(0, currDataSources);
                CTDataClickup form = new CTDataClickup();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    AcceptNewDatasource(form.currDataSource.vDataSource_Key);
                }

                // The watchdog is resumed after the dialog closes, whatever the dialog returned.
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DS Error [ 3267,"
                    + DSToolkitBase.LineNumber(4113).ToString() + "]" + ex.Message
                    , Default.GetExceptionInformation(ex)
                    , DSConstantArea.ETLExecutableName
                    , 1, false, DSLog.bDebug_on, false, true, 0, 0
                    );
            }
        }
        #endregion
        

        #region "Delete Table and Datasource"
        /// <summary>
        /// Elimina el datasource seleccionado en el TreeView de origen, junto con sus tablas vinculadas.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int DSkey;
            StringBuilder sb;

            // Deleting needs the metadata database, so a known connection failure stops the
            // handler with the standard unable-to-connect message before anything is touched.
            if (DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(DSC.DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect,"", DSConstantArea.ETLExecutableName, 39 , false, false, false, true);
                return;
            }
            else if (bDsDelete.Enabled == false)
            {
                // The menu item follows the delete button: when bDsDelete is disabled the click
                // does nothing.
                return;
            }

            // Called before the selection checks and confirmations below, so it runs even when the
            // user then cancels.
            lTurnOffBuildColumnsList();

            try
            {
                if (tvwSourceTables.SelectedNode == null)
                {
                    return;
                }
                else if ((tvwSourceTables.SelectedNode != null && tvwSourceTables.SelectedNode.Parent == null)
                    && MessageBox.Show("Do you want delete this datasource (" + tvwSourceTables.SelectedNode.Text + ")?"
                        ,"Delete confirmed?"
                        ,MessageBoxButtons.YesNo
                        ,MessageBoxIcon.Question) == DialogResult.No)
                {
                    // Confirmation is asked only when a root node is selected. For a deeper node
                    // the handler goes on without this prompt and uses that node's Name as the
                    // key.
                    return;
                }
                // Node names hold the numeric key. A non-numeric Name makes Convert.ToInt32 throw
                // FormatException, which the catch at the end logs.
                DSkey = Convert.ToInt32(tvwSourceTables.SelectedNode.Name);

                // A root node in the warehouse tree with the same key marks the datasource as
                // having linked objects, which triggers the second warning.
                bool nameExisted = tvwDWTables.Nodes.ContainsKey(DSkey.ToString());
                if (nameExisted && MessageBox.Show("This datasource has linked objects, do you want to delete it anyway?"
                        ,"Linked objects found"
                        ,MessageBoxButtons.YesNo
                        ,MessageBoxIcon.Warning) == DialogResult.No)
                {
                    return;
                }

                // The datasource's statements are dropped from Default.dicStatement in name order,
                // and each removal is logged with the user, the datasource and the table. Removing
                // entries inside this loop works because OrderBy buffers the whole filtered set
                // before it yields the first item. The dictionary is therefore not being
                // enumerated while the removals happen.
                if (nameExisted)
                {
                    //Dados carregados de umDSource deletado não deve aparecer para o usuário, apagar os dados deste DSource da memória
                    foreach (var itW in Default.dicStatement.Where(kv => kv.Value.vStatement_DataSource_Key == DSkey).OrderBy(kv => kv.Value.vStatement_Name_Statement))
                    {
                        Default.DSUtilLog(DSSecurity.User_UserName + ", " + "Table" + " deleted: " 
                            + Default.DSBracket(Default.dicDataSource[itW.Value.vStatement_DataSource_Key].vDataSource_Name.ToString())
                            + "." 
                            + Default.DSBracket(itW.Value.vStatement_Name_Statement.ToString())
                            , "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                        Default.dicStatement.Remove(itW.Key);
                        // StatementStatus is set to 1 for each removed statement; if none match,
                        // it keeps its previous value.
                        this.StatementStatus = 1;
                    }
                }

                // The batch below marks rows as disabled instead of deleting them. The DataSource
                // row gets Enabled = 0, its Statement rows get Enabled = 0 and Status = 2, and the
                // current Entity row records the save time and the editing user. The three
                // statements are joined with semicolons and sent as one command.
                sb = new System.Text.StringBuilder();
                // Muda o status do DataSource para apagado.
                sb.Append("UPDATE [DataSource] WITH (ROWLOCK, UPDLOCK) SET [Enabled] = 0, [UpdatedAt] = GETDATE() WHERE DataSource_Key = ");
                // DSkey is an int, so the text appended here is only digits, with a possible minus
                // sign.
                sb.Append(DSkey.ToString());

                // Muda o status das Statement do DataSource apagado.
                sb.Append(";UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) SET [Enabled] = 0, [UpdatedAt] = GETDATE()" 
                    + string.Format(", [Status] = {0}", 2) + " From [Statement] WHERE DataSource_Key = ");
                sb.Append(DSkey.ToString()); 

                // The Entity update appends Default.vUser_Key, trimmed, and Default.vEntity_Key as
                // text.
                sb.Append(";UPDATE [Entity] WITH (ROWLOCK, UPDLOCK) SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = " + Default.vUser_Key.Trim() + ", UpdatedAt = getdate() WHERE Entity_Key =");
                sb.Append(Default.vEntity_Key);

                // This log line reads Default.dicDataSource[DSkey], so it must come before
                // Remove(DSkey) further down, or the indexer would throw KeyNotFoundException.
                Default.DSUtilLog(DSSecurity.User_UserName + ", " + "Source" + " deleted: "
                    + Default.dicDataSource[DSkey].vDataSource_Name.ToString().Trim()
                    ,"", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                if (nameExisted)
                {
                    foreach (var itW in Default.dicStatement.Where(kv => kv.Value.vStatement_DataSource_Key == DSkey).OrderBy(kv => kv.Value.vStatement_Name_Statement))
                    {
                        Default.DSUtilLog(DSSecurity.User_UserName + ", " + "Table" + " deleted: " 
                            + Default.DSBracket(Default.dicDataSource[itW.Value.vStatement_DataSource_Key].vDataSource_Name.ToString())
                            + "." 
                            + Default.DSBracket(itW.Value.vStatement_Name_Statement.ToString())
                            , "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                        Default.dicStatement.Remove(itW.Key);
                        this.StatementStatus = 1;
                    }
                }

                // The batch runs on a thread-pool task that is not awaited. The in-memory and tree
                // removals below therefore go ahead without waiting for the database, and the
                // catch at the end covers only the scheduling of the task, not the SQL itself. The
                // lambda captures sb and reads it when the task runs.
                Task.Run(
                    () =>
                    {
                        DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sb.ToString(),
                                    DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                    DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                    DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null, false);
                    }
                );

                // Called right after the batch is scheduled and before the datasource leaves the
                // in-memory dictionary.
                CTBase.SetUpdatedAt_byDSource();

                Default.dicDataSource.Remove(DSkey);

                if (Default.metadataObj.ContainsKey(DSkey))
                    Default.metadataObj.Remove(DSkey);

                //Visual
                tvwDWTables.Nodes.RemoveByKey(DSkey.ToString());
                // Both trees key their root nodes by the datasource key, so RemoveByKey drops the
                // datasource and all its children from each view.
                tvwSourceTables.Nodes.RemoveByKey(DSkey.ToString());

                // Both selections are cleared before a new default is chosen, so neither tree
                // keeps a removed node selected.
                tvwSourceTables.SelectedNode = null;
                tvwDWTables.SelectedNode = null;

                // The next selection is the first key in the enumeration order of
                // Default.dicDataSource. With keys 5 and 8 left, whichever the dictionary yields
                // first becomes DSkey. An empty dictionary gives 0, and nothing is selected.
                DSkey = Default.dicDataSource.Count > 0 ? Default.dicDataSource[Default.dicDataSource.Keys.First()].vDataSource_Key : 0;

                if (DSkey > 0 && Default.dicDataSource.Count > 0)
                {
                    // TreeNodeCollection.Find returns an empty array, not null, when no node
                    // matches. Indexing [0] then throws IndexOutOfRangeException, and the catch
                    // logs it.
                    tvwSourceTables.SelectedNode = tvwSourceTables.Nodes.Find(DSkey.ToString(), false)?[0];
                    tvwDWTables.SelectedNode = tvwSourceTables.Nodes.Find(DSkey.ToString(), false)?[0];
                }
            }

            catch (Exception oEx)
            {
                // Errors are logged with a fixed code and the exception details; steps completed
                // before the failure stay completed.
                Default.DSUtilLog("DS Error [ 9760," 
                    + DSToolkitBase.LineNumber(4205).ToString() + "]"
                    , Default.GetExceptionInformation(oEx)
                    , DSConstantArea.ETLExecutableName
                    , 1, false, DSLog.bDebug_on, false, true, 0, 0);
            }

        }

        /// <summary>
        /// Ajusta los botones del menú del TreeView de destino (Data Warehouse) según el nivel del nodo seleccionado.
        /// </summary>
        private void MenuTargetTable_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The item states are worked out again from the warehouse tree's current selection
            // each time the menu opens.
            TreeNode oCurrentNode = tvwDWTables.SelectedNode;

            // With nothing selected, Add, Delete and Rename are off, while MinWait and the next
            // four flags are on; the last three are off.
            if (oCurrentNode == null)
            {
                //Menos restritivo, assim evita restrição inneficiente que capaz de causar mehleresfalhas
                SetDWTButtonsState(false, false, false, true,   //Add Delete Rename MinWait
                                   true, true, true, true,
                                   false,
                                   false, false, false);
                return;
            }
            // The node depth is cast to TreeLevel to choose which set of flags applies.
            switch ((TreeLevel)oCurrentNode.Level)
            {
                // On a datasource root, the last two flags depend on the node's own image: one is
                // set when it shows IconCode_DSDW, the other when it shows IconCode_Objects.
                case TreeLevel.DataSourceLevel:
                    //Add Delete Rename MinWait
                    SetDWTButtonsState(false, false, false, false,
                                       true, true, true, true,
                                       false,
                                       false, oCurrentNode.ImageIndex == IconCode_DSDW, oCurrentNode.ImageIndex == IconCode_Objects);
                    break;
                // On a table node all item flags are on. The tenth flag follows whether the node's
                // image is Iconcode_DS_View, and the last two check the parent datasource's image
                // instead of the node's own.
                case TreeLevel.TableLevel:
                    SetDWTButtonsState(true, true, true, true,
                                       true, true, true, true,
                                       true,
                                       oCurrentNode.ImageIndex == Iconcode_DS_View, oCurrentNode.Parent.ImageIndex == IconCode_DSDW, oCurrentNode.Parent.ImageIndex == IconCode_Objects);

                    break;
                // Column nodes keep only the ninth flag, the same one that is set on table nodes.
                case TreeLevel.ColumnLevel:
                    SetDWTButtonsState(false, false, false, false,
                                       false, false, false, false,
                                       true,
                                       false, false, false);
                    break;
                // Any other depth turns every flag off.
                default:
                    SetDWTButtonsState(false, false, false, false,
                                       false, false, false, false,
                                       false,
                                       false, false, false);
                    break;
            }


            // Runs after the flags are set, with the same selected node, which is never null at
            // this point.
            FreezeTableShow(oCurrentNode);

            this.MenuMoreIcons = true;

        }



        ///Metodo - Mouse sai do contorno do botao, esconde a dica do tooltip
        private void pBtsTable_MouseLeave(object sender, EventArgs e)
        {
            // Hides the toolTipBtn tip, which is shown against the form itself.
            this.toolTipBtn.Hide(this);
        }

        ///Metodo - Mouse sai do contorno do botao, esconde a dica do tooltip no "Data Source"
        private void pBtsDSource_MouseLeave(object sender, EventArgs e)
        {
            this.toolTipBtn.Hide(this);
        }

        #endregion

        private void tSearch_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            SetFocusAndTextToSearchBox(e);
        }


        private void panel6_MouseMove(object sender, MouseEventArgs e)
        {
            // Disabled controls in Windows Forms raise no mouse events, so the containing panel's
            // MouseMove is used to show tooltips for its disabled buttons.
            ShowTootTipInDisabledButton(sender, e);
        }

        private void panel9_MouseMove(object sender, MouseEventArgs e)
        {
            // Same forwarding for the other button panel.
            ShowTootTipInDisabledButton(sender, e);
        }
        /// metodo(Help) - onde o coteudo da ajuda ira mudar automaticamente assim que for mudado as pagias entre o Datamatters e o Logs.
        private void bhelp_Click(object sender, EventArgs e)
        {
            Process oProcess = new Process();

            // A visible Ptblprev is taken as the sign that the log page is showing, which selects
            // the logging help page; otherwise the main-page help opens.
            if (Ptblprev.Visible)
            {
                //ajuda on-line do Logs.
                oProcess.StartInfo = new ProcessStartInfo(@"https://kb.vendor.example/ds/etl-logging"); // getting started - logging
            }
            else
            {
                //ajuda on-line main page
                oProcess.StartInfo = new ProcessStartInfo(@"https://kb.vendor.example/ds/etl-main-page-extract-transform-and-load");
            }
            // The page is opened by starting the Process with the chosen ProcessStartInfo.
            oProcess.Start();
        }

        /// <summary>
        /// metodo click no botão de Log's (Logging) para chamar / abrir a janela de logs.
        /// </summary>
        private void bLog_Click(object sender, EventArgs e)
        {
            DSLogControl.ShowLogPreview();
        }

        private void cOptionValue_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While this flag is cleared, changes to cOptionValue made in code do not reach
            // EditStatementChecked through this handler.
            if (!cOptionSelectedIndexChangedRun)
            {
                return;
            }

            // EditStatementChecked is called only for a real selection (index 0 or more) and only
            // when the form is not already in Edition mode.
            if (cOptionValue.SelectedIndex >= 0 && this.Editmode != Edition)
            {
                this.EditStatementChecked(); 
            }
        }

        private void cOptionValue_Leave(object sender, EventArgs e)
        {
            // Unlike the SelectedIndexChanged handler, this one does not check
            // cOptionSelectedIndexChangedRun, so leaving the box can mark the statement edited at
            // any time.
            if (cOptionValue.SelectedIndex >= 0 && this.Editmode != Edition)
            {
                this.EditStatementChecked(); 
            }
        }

        private void cUpdatedate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!cOptionSelectedIndexChangedRun)
            {
                return;
            }

            // sUICTReplace and sUICTUpsert keep the update-date column for the replace mode
            // (rLTRWC) and the upsert mode (rLTUPD). A stored value that is not empty is
            // overwritten only when its DSToolkitBase.DSLowerUnBracket form differs from the new
            // text's.
            if (!string.IsNullOrEmpty(cUpdatedate.Text))
            {
                if (rLTRWC.Checked && !string.IsNullOrEmpty(sUICTReplace) && DSToolkitBase.DSLowerUnBracket(sUICTReplace) != DSToolkitBase.DSLowerUnBracket(cUpdatedate.Text))
                {
                    sUICTReplace = cUpdatedate.Text;
                }
                if (rLTUPD.Checked && !string.IsNullOrEmpty(sUICTUpsert) && DSToolkitBase.DSLowerUnBracket(sUICTUpsert) != DSToolkitBase.DSLowerUnBracket(cUpdatedate.Text))
                {
                    sUICTUpsert = cUpdatedate.Text;
                }
            }

            // Only the replace mode rebuilds the option value from the chosen column.
            if (rLTRWC.Checked)
            {
                string sComboBoxValue = MaxFunctionUpdatedate();

                // Paired with EnableCOptionSelectedIndexChangedRun at the end of this block, so
                // every change to cOptionValue in between happens under the disabled setting
                // checked at the top of these handlers.
                DisableCOptionSelectedIndexChangedRun();

                //Trata erro SQL e na hora de carregar pela primeira vez o Statement
                if ((string.IsNullOrEmpty(cOptionValue.Text.Trim()) || cOptionValue.SelectedIndex == -1)
                    && cOptionValue.Text.Trim() != sComboBoxValue
                )
                {
                    // An empty box, or typed text that matches no item, is replaced by the
                    // computed value.
                    cOptionValue.Text = sComboBoxValue;
                }

                //Trata erro SQL visando atualizar a Caixa de Texto caso seja necessario
                if (cOptionValue.Text.Trim() == DSConstantArea.MaxCommandSQL.Trim() && cOptionValue.Text.Trim() != sComboBoxValue)
                {
                    // If the box still shows the DSConstantArea.MaxCommandSQL text, it is also
                    // replaced by the computed value.
                    cOptionValue.Text = sComboBoxValue;
                }

                //Ajusta cOptionValue com base na cUpdatedateC
                if (!string.IsNullOrEmpty(cOptionValue.Text) && cOptionValue.Text.Contains(sComboBoxValue)
                    && cOptionValue.SelectedIndex != -1)
                {
                    // The box already holds a listed item that contains the computed value, so
                    // nothing changes.
                    ;
                }
                else
                {
                    //Normaliza o Value do ComboBoxValue
                    if (!string.IsNullOrEmpty(Default.DSBracket(cUpdatedate.Text)) && cOptionValue.Items.IndexOf(sComboBoxValue) < 0)
                    {
                        // The computed value is added only when it is missing. Sorted is set
                        // afterwards, which reorders the list, so the index is looked up again
                        // with IndexOf rather than taken from Add.
                        cOptionValue.Items.Add(sComboBoxValue);
                        cOptionValue.Sorted = true;
                        cOptionValue.Refresh();
                        if (string.IsNullOrEmpty(cUpdatedate.Text)
                            || cOptionValue.Text.Contains(Default.DSBracket(cUpdatedate.Text))
                            || cOptionValue.Text.StartsWith("Max(")
                            )
                        {
                            // Clearing the index first lets Text be set freely. Text that starts
                            // with "Max(" or contains the bracketed column is replaced with the
                            // computed value.
                            cOptionValue.SelectedIndex = -1;
                            cOptionValue.Text = sComboBoxValue;
                        }
                        if (string.IsNullOrEmpty(cOptionValue.Text) || cOptionValue.Text.StartsWith("Max(") || cOptionValue.SelectedIndex == -1)
                        {
                            // IndexOf returns -1 if the value is missing, which leaves nothing
                            // selected.
                            cOptionValue.SelectedIndex = cOptionValue.Items.IndexOf(sComboBoxValue);
                        }
                    }
                    if (!string.IsNullOrEmpty(cOptionValue.Text) && cOptionValue.SelectedIndex == -1)
                    {
                        // Typed text that matches an item exactly becomes a selection; otherwise
                        // IndexOf gives -1.
                        cOptionValue.SelectedIndex = cOptionValue.Items.IndexOf(cOptionValue.Text);
                    }
                }

                EnableCOptionSelectedIndexChangedRun();
            }

            // After the rebuild, the active mode stores the current column.
            if (rLTRWC.Checked && !string.IsNullOrEmpty(cUpdatedate.Text))
            {
                sUICTReplace = cUpdatedate.Text;
            }

            if (rLTUPD.Checked && !string.IsNullOrEmpty(cUpdatedate.Text))
            {
                sUICTUpsert = cUpdatedate.Text;
            }

            // Whichever stored value is still empty also gets the current column. For example,
            // with replace mode on, column "UpdatedAt" and sUICTUpsert empty, both end up as
            // "UpdatedAt".
            if (!string.IsNullOrEmpty(cUpdatedate.Text) && string.IsNullOrEmpty(sUICTReplace))
            {
                sUICTReplace = cUpdatedate.Text;
            }

            if (!string.IsNullOrEmpty(cUpdatedate.Text) && string.IsNullOrEmpty(sUICTUpsert))
            {
                sUICTUpsert = cUpdatedate.Text;
            }

            if (cOptionValue.SelectedIndex >= 0 && this.Editmode != Edition)
            {
                this.EditStatementChecked(); 
            }
            // The option box is enabled on every path through this handler.
            cOptionValue.Enabled = true;
        }

        private void cOptionValue_ValueMemberChanged(object sender, EventArgs e)
        {
            // Same selection and mode check as the other cOptionValue handlers.
            if (cOptionValue.SelectedIndex >= 0 && this.Editmode != Edition)
            {
                this.EditStatementChecked();
            }
        }

        private void cOptionValue_Validated(object sender, EventArgs e)
        {
            if (cOptionValue.SelectedIndex >= 0 && this.Editmode != Edition)
            {
                this.EditStatementChecked();
            }
        }

        private void cOptionValue_KeyPress(object sender, KeyPressEventArgs e)
        {

            // KeyPress fires before the typed character reaches the box, so SelectedIndex reflects
            // the state before the key.
            if (cOptionValue.SelectedIndex >= 0 && this.Editmode != Edition)
            {                
                this.EditStatementChecked();
            }
        }

        ///Metodo - Exporta para arquivo a tabela selecionada do datawarehouse
        private void Download2CSV_Click(object sender, EventArgs e)
        {
            // Tooltips are switched off during the export. The finally block switches them back on
            // for every exit, including the early returns.
            toolTipBtn.Active = false;
            try
            {
                b_Upload.Enabled = false;

                try
                {
                    if (tvwDWTables.SelectedNode != null)
                    {
                        // tvwDWTables.Parent is the tree's container control, not the node's
                        // parent. The export goes ahead only when the tree has a container and the
                        // selected node has text.
                        if (tvwDWTables.Parent != null && !string.IsNullOrEmpty(tvwDWTables.SelectedNode.Text))
                        {
                            //Continua
                        }
                        else
                        {
                            // Each failed check sets the form enabled and leaves.
                            this.Enabled = true;
                            return;
                        }
                    }
                    else
                    {
                        this.Enabled = true;
                        return;
                    }
                }
                catch (Exception)
                {
                    // Any error while checking the selection is handled like a missing selection.
                    this.Enabled = true;
                    return;
                }

                // Datasource roots (level 0) are not exported; only deeper nodes are.
                if (tvwDWTables.SelectedNode == null || tvwDWTables.SelectedNode.Level <= 0)
                {
                    return;
                }

                // The statement exported is the one with key LastSelectedStatementID, not a key
                // read from the selected node; its datasource key gives the output schema.
                int oStatement_Parentkey = Default.dicStatement[LastSelectedStatementID].vStatement_DataSource_Key;

                // The target name is the datasource's output schema passed through
                // Default.DSBracket, then a dot, then the statement name passed through
                // DSToolkitBase.DSUnBracket with false.
                DSC.DatabaseObjects.LoadControl.RefreshControl.Exportfile(
                      Default.DSBracket(Default.dicDataSource[oStatement_Parentkey].vDataSource_Out_Schema.ToString())
                    + "." + DSToolkitBase.DSUnBracket(Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement, false)
                    );

                return;
            }
            catch 
            {
                // Errors from the lookup or the export are not shown; b_Upload is set enabled and
                // the handler returns.
                b_Upload.Enabled = true;
                return;
            }

            finally
            {
                this.toolTipBtn.Active = true;
            }
        }

        //Metodo - buscar tipo de conteúdo
        private void bSearch_Click(object sender, EventArgs e)
        {
            // Each click toggles the search box. While the box is shown the button shows the
            // source_delete image; otherwise it shows the search image.
            tSearch.Visible = !tSearch.Visible;
            bSearch.Image = tSearch.Visible ? Resources.source_delete : Resources.misc_search;
            tSearch.Text = string.Empty;

            if (tSearch.Text.Trim().Equals(""))
            {
                this.searchedResultIndex = 0;
            }
            HighlightText(string.Empty);
            currIndex = 0;
            searchedResultIndex = 0;
            // nodesFound is a pair of strings: the search text and a count that tSearch_KeyDown
            // reads with int.Parse, so the second item must stay numeric. It restarts as "0".
            nodesFound = new string[] { string.Empty, "0" };

            tSearch.Focus();

            // Searches with the cleared state, after the highlight and both indexes are reset.
            FindNodesInTrees();
        }

        /// <summary>
        /// metodo - para adicionar um novo datasource na pagina preview do datamattes
        /// </summary>
        private void bDsAdd_Click(object sender, EventArgs e)
        {
            // Same connection check as the delete handler, made before any UI work.
            if (DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(DSC.DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect,"", DSConstantArea.ETLExecutableName, 39, false, false, false, true);
                return;
            }

            // Runs before ControlUIBlockUse and before the menu opens.
            lTurnOffBuildColumnsList();            
            ControlUIBlockUse();
            Button oButton = (Button)sender;
            // The point is in button coordinates: x is 15 and y is the button height minus 130,
            // then it is converted to screen coordinates. For a button 30 pixels high, y is -100,
            // so the menu opens 100 pixels above the button's top edge.
            Point oPoint = new Point(15, oButton.Height - 130);
            oPoint = oButton.PointToScreen(oPoint);

            MenuDsBtnAdd.Show(oPoint);
        }

        /// <summary>
        /// metodo - para abrir a DSSettings (configuração) quando a aba do settings é inicializado.
        /// </summary>
        private void bSettings_Click(object sender, EventArgs e)
        {

            try
            {
                // Pending edits are saved through PSaveAll before leaving the main form, unless
                // the edit state is already EditCommited.
                if (this.Editmode != EditCommited)
                {
                    PSaveAll();
                }

                // The main form is hidden while the modal settings dialog runs. After it closes,
                // the footnote label, the warehouse label and the datasource nodes are refreshed
                // before the form is shown again.
                this.Hide();
                DSSettings form = new DSSettings();
                form.ShowDialog();
                lResale.Text = Default.sInterface_footnote.ToString().Trim();
                SetLabelDWMain();
                AddDataSourceNodesUsingDicDatasource(0);
                this.Show();
                DSTimers.AsyncUICntrlUserWatchDog_SetArea(1);
            }
            catch (Exception oEx)
            {
                MessageBox.Show("Error when openning Settings Form: " + oEx.Message);
                // Makes the form visible again, so an error after Hide does not leave it hidden.
                this.Visible = true;
            }
        }
        
        public void SetLabelDWMain()
        {
            // With server SRV1 and database DW, the label reads "Data Warehouse: [SRV1].[DW]";
            // both values are trimmed first.
            lDWDisplay.Text = "Data Warehouse: [" + DSDataWarehouse.ServerName.Trim() + "].[" + DSDataWarehouse.DBName.Trim() + "]";
            // The tooltip lists the instance, database, default schema, tenancy mode and key, one
            // per line. The spaces after the database name are part of the text.
            toolTipBtn.SetToolTip(this.lDWDisplay
                                  ,"SQL Instance: " + DSDataWarehouse.ServerName.Trim() + "\r\n"
                                  + "DB Name: " + DSDataWarehouse.DBName.Trim() +  "             \r\n"
                                  + "Default schema: " + DSConstantArea.EnvrmDSDWShm + "\r\n" 
                                  + (DSDataWarehouse.MultiTenant ? "Multi-Tenant" : "Single-Tenant") + "\r\n"
                                  + "PK: " + DSDataWarehouse.Key);

        }

        private void bDsChange_Click(object sender, EventArgs e)
        {

            Button oButton = (Button)sender;
            Point oPoint = new Point(15, oButton.Height - 130);
            oPoint = oButton.PointToScreen(oPoint);
        }

        private void bDsAddTable_Click(object sender, EventArgs e)
        {
            // Same connection check as the other datasource actions.
            if (DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(DSC.DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect,"", DSConstantArea.ETLExecutableName, 39, false, false, false, true);
                return;
            }


            // Unsaved edits are settled first: Yes saves them through SaveInMemory, No cancels the
            // add.
            if (this.Editmode == Edition || this.StatementModify)
            {
                if (MessageBox.Show("Confirm changes and Add Table?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                {
                    // int.Parse reads the Name of the selected warehouse node, so that node must
                    // be set and numeric here.
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));

                    // If the form is still in Edition after the save, the add stops here.
                    if (this.Editmode == Edition)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            
            // Opens the add-table flow for the selected source datasource node.
            ActDataSourceTree(tvwSourceTables.SelectedNode, true, false, "");
        }
        private void addTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The context-menu item goes straight to the same call as bDsAddTable_Click, without
            // its connection and unsaved-edit checks.
            ActDataSourceTree(tvwSourceTables.SelectedNode, true, false, "");
        }

        private void tvwDWTables_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            int nLevel;
            try
            {
                // A right click does not change a TreeView's selection by itself, so the handler
                // selects a node for the context menu to act on. Nodes deeper than level 1 select
                // their parent instead; for example, right-clicking a column under "Orders"
                // selects "Orders".
                if (e.Button == MouseButtons.Right)
                {
                    nLevel = e.Node.Level;

                    if (nLevel > 1) 
                        tvwDWTables.SelectedNode = e.Node.Parent;
                    else
                        tvwDWTables.SelectedNode = e.Node;

                    // DropDownItems[1] needs MoreAction to have at least two items; otherwise the
                    // index throws and the catch logs it.
                    this.MoreAction.DropDownItems[1].Enabled = (true);
                }
            }
            catch (Exception oE)
            {
                Default.DSUtilLog("DS Error [ 5185," + DSToolkitBase.LineNumber(4514).ToString() + "]"
                    , Default.GetExceptionInformation(oE)
                    , DSConstantArea.ETLExecutableName
                    , 1, false, DSLog.bDebug_on, false, true, 0, 0
                    );
            }

        }

        private void SetFocusAndTextToSearchBox(PreviewKeyDownEventArgs e)
        {
        }

        private void tSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is handled here so the text box neither beeps nor takes the key; each press
            // moves to the next search result.
            if (e.KeyData == Keys.Return)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;

                // The index wraps around: with nodesFound[1] equal to "3" it goes 1, 2, 3 and then
                // back to 1.
                searchedResultIndex++;
                if (searchedResultIndex > int.Parse(this.nodesFound[1]))
                {
                    searchedResultIndex = 1;
                }
                FindNodesInTrees();
            }

            // Stores the current text and currIndex as the new pair whenever the box is not empty,
            // or when its text differs from the stored text ignoring case.
            if (tSearch.Text.Trim() != string.Empty || this.nodesFound[0].ToLower() != tSearch.Text.Trim().ToLower())
            {
                this.nodesFound = new string[] { tSearch.Text, currIndex.ToString() };
            }
        }

        private void tvwSourceTables_KeyDown(object sender, KeyEventArgs e)
        {
            // Only keys pressed with Ctrl are passed on to Form2_KeyDown.
            if (e.Control)
            {
                Form2_KeyDown(sender, e);
            }
        }

        private void TQuery_KeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts work only in Edition mode. Only the exact combination Ctrl+O confirms the
            // edit and returns focus to the form, so Ctrl+Shift+O does not match.
            if (e.Control && this.Editmode == Edition)
            {
                if ( e.KeyData == (Keys.O | Keys.Control))
                {
                    Confirm();
                    this.Focus();
                }
                return;
            }
        }
    }

}
