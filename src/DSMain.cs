/*
 * Part of the DSMain form: polls the DealingProtocol table for replies to this process's
 * data-source and DW return requests, marks each reply it handles Completed, and then either
 * reloads the affected tree nodes or swaps lingering refresh icons back to type icons. It also
 * fills the shared Default.metadataObj cache from each data source's stored dictionary JSON, and
 * collects those cached roots for one or all data sources. State travels through the static
 * Default dictionaries (dicDataSource, metadataObj, dicStatement), the
 * DSVariableArea.HasDataSourceChange flag and the form's Editmode. Failures are logged through
 * Default.DSUtilLog and are not rethrown.
 */
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Puts the entity key into SQL text only as a parsed integer, so unparsable text is never
        /// spliced into a query; for example "42" yields 42, while an empty or non-numeric
        /// vEntity_Key yields the literal NULL.
        /// </summary>
        private static string EntityKeyForSql()
        {
            return int.TryParse(Default.vEntity_Key, out int entityKey) ? entityKey.ToString() : "NULL";
        }

        #region[DrillDown TreeView]
        /// <summary>
        /// Runs two independent try blocks: the first handles replies whose ReturnCode is anything
        /// but Available, the second handles replies carrying ReturnCode Return with a JSON error
        /// payload. A failure in the first block is logged and does not stop the second.
        /// </summary>
        private void GetReturnDataSource()
        {
            try
            {
                // The batch finds a pending DS_RequestDSReturn reply for this process, matched by
                // device key when no entity key is set and by entity key otherwise. It marks that
                // reply Completed and returns its DataSource_Key. Because the key comes from a
                // variable assignment, only one row is consumed per call and other matches stay
                // Pending for later polls; with no match the variable stays 0 and the update
                // touches nothing.
                int dataSourceKey = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                        $@"
                Declare @DealingProtocol_Key int = 0;
                SELECT @DealingProtocol_Key = DealingProtocol_Key
                        FROM[DealingProtocol] WITH(NOLOCK)
                        Where {(string.IsNullOrEmpty(Default.vEntity_Key) ?
                                     $"[AgentDevice_Key] ={DSC.DSConstantArea.EnvrmDeviceKey} and " : "[Entity_Key] = " + EntityKeyForSql() + " and ")}
                                        [Demandant_PID] = {DSC.DSConstantArea.EnvrmProcessID} and
                                        [RequestCode] = {DSC.Requests.DS_RequestDSReturn} and 
                                        [ReturnCode] <> {(int)DSC.DataSourceStatus.Available} and 
                                        [Status] = {(int)DSC.DStatus.Pending}; 

                Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) SET [Status] = {(int)DSC.DStatus.Completed}
                        From [DealingProtocol] Where DealingProtocol_Key = @DealingProtocol_Key;

                SELECT [DataSource_Key] FROM [DealingProtocol] WITH(NOLOCK)
                        Where DealingProtocol_Key = @DealingProtocol_Key");

                // A positive key means a reply was consumed in this poll.
                if (dataSourceKey > 0)
                {
                    DSTimers.SetDataSourceMapping(dataSourceKey);

                    // The metadata display is reloaded only when HasDataSourceChange is set at
                    // this point, after the mapping call.
                    if (DSVariableArea.HasDataSourceChange)
                    {
                        ReloadMetadataTablesDisplay();
                        Editmode = 2;
                    }
                }
                else
                {
                    // No reply this poll: top-level source nodes still showing the refresh icon
                    // get their type icon back once their data source is Available or Recharged.
                    // Node names are data source keys as text, so a non-numeric name or a key
                    // missing from dicDataSource throws, and the catch below ends the loop at that
                    // node.
                    foreach (TreeNode dsNode in tvwSourceTables.Nodes)
                    {
                        if (dsNode.Level == 0 &&
                            dsNode.ImageIndex == DSMain.IconCode_Refresh)
                        {
                            if (((DataSourceStatus)Default.dicDataSource[int.Parse(dsNode.Name)].vDataSource_Status ==
                                                            DataSourceStatus.Available) ||
                                ((DataSourceStatus)Default.dicDataSource[int.Parse(dsNode.Name)].vDataSource_Status ==
                                                            DataSourceStatus.Recharged))
                            {
                                dsNode.SelectedImageIndex = dsNode.ImageIndex = DSMain.ChooseIconCode(
                                    Default.dicDataSource[int.Parse(dsNode.Name)].vDataSource_TypeID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DisplayNotification - " + ex.Message,
                   ex.StackTrace,
                   Default.gAppCnstETLProdNam,
                   DSMain.IconCode_append,
                   debug_on: ds.tools.lib.DSLog.bDebug_on);
            }

            try
            {
                // Reads the Return JSON of a pending reply with ReturnCode Return. Unlike the
                // first query, this filter always uses Entity_Key and never falls back to the
                // device key.
                string jsonReturned = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                                    $@"
                                    SELECT [Return] FROM [DealingProtocol] WITH (NOLOCK)
                                            Where [Entity_Key] = {EntityKeyForSql()} and 
                                            [Demandant_PID] = {DSC.DSConstantArea.EnvrmProcessID} and 
                                            [RequestCode] = {DSC.Requests.DS_RequestDSReturn} and 
                                            [ReturnCode] = {(int)DSC.DataSourceStatus.Return} and 
                                            [Status] = {(int)DSC.DStatus.Pending} ;");

                if (!string.IsNullOrEmpty(jsonReturned))
                {
                    ds.tools.lib.ReturnErrorObject returnErrorObject = JsonConvert.DeserializeObject<ds.tools.lib.ReturnErrorObject>(jsonReturned);

                    // Repeats the same filter to mark that reply Completed and fetch its
                    // DataSource_Key, so the JSON read above and the row closed here are matched
                    // only by identical criteria.
                    int dataSourceKey = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                                    $@" 
                                    Declare @Protocol_Key int = 0;
                                    SELECT @Protocol_Key = DealingProtocol_Key  
                                            FROM [DealingProtocol] WITH (NOLOCK) 
                                            Where [Entity_Key] = {EntityKeyForSql()} and 
                                            [Demandant_PID] = {DSC.DSConstantArea.EnvrmProcessID} and 
                                            [RequestCode] = {DSC.Requests.DS_RequestDSReturn} and 
                                            [ReturnCode] = {(int)DSC.DataSourceStatus.Return} and 
                                            [Status] = {(int)DSC.DStatus.Pending}; 
                    
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) SET [Status] = {(int)DSC.DStatus.Completed} 
                                            From [DealingProtocol]  Where DealingProtocol_Key = @Protocol_Key; 
                                    
                                    SELECT  [DataSource_Key]  FROM [DealingProtocol] WITH (NOLOCK)
                                            Where DealingProtocol_Key = @Protocol_Key;");

                    // An empty JsonReturn leaves any earlier error message on the data source
                    // untouched.
                    if (returnErrorObject.JsonReturn != "")
                    {
                        Default.dicDataSource[dataSourceKey].ErrorDictionaryMessage = returnErrorObject.JsonReturn;
                    }
                    // Setting the status to Recharged puts this source into the first block's
                    // accepted set, so a later poll with no reply restores its type icon.
                    DSVariableArea.HasDataSourceChange = true;
                    Default.dicDataSource[dataSourceKey].vDataSource_Status = DataSourceStatus.Recharged;
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DisplayNotification - " + ex.Message,
                   ex.StackTrace,
                   Default.gAppCnstETLProdNam,
                   DSMain.IconCode_append,
                   debug_on: ds.tools.lib.DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Consumes one DS_RequestDWReturn reply in Received status, not Pending, for this process,
        /// using the same device-or-entity choice as GetReturnDataSource. It then either redraws
        /// the matching DW node or clears leftover refresh icons in the DW tree.
        /// </summary>
        private void GetReturnTables()
        {
            try
            {
                // Despite its name, the string holds the completed reply's DataSource_Key as text,
                // or is empty when nothing matched.
                string returnDictionary = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                $@"
                Declare @Protocol_Key int = 0;
                SELECT @Protocol_Key = DealingProtocol_Key
                        FROM [DealingProtocol] WITH(NOLOCK)
                        Where {(string.IsNullOrEmpty(Default.vEntity_Key) ? $"[AgentDevice_Key] ={DSC.DSConstantArea.EnvrmDeviceKey} and " : "[Entity_Key] = " + EntityKeyForSql() + " and ")}
                            [Demandant_PID] = {DSC.DSConstantArea.EnvrmProcessID} and
                            [RequestCode] = {DSC.Requests.DS_RequestDWReturn} and 
                            [Status] = {(int)DSC.DStatus.Received};  

                UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK) SET [Status] = {(int)DSC.DStatus.Completed}
                        From [DealingProtocol] Where DealingProtocol_Key = @Protocol_Key;

                SELECT [DataSource_Key]  FROM [DealingProtocol] WITH(NOLOCK)
                        Where DealingProtocol_Key = @Protocol_Key;");

                if (!string.IsNullOrEmpty(returnDictionary))
                {
                    ReprintDWNode("D", returnDictionary);
                    Editmode = 2;
                }
                else
                {
                    // No reply: restore icons in the DW tree. Child nodes keep their refresh icon
                    // until their parent has finished, meaning the parent has children and no
                    // longer shows the refresh icon. Each child is then keyed into dicStatement by
                    // its name.
                    foreach (TreeNode dwNode in tvwDWTables.Nodes)
                    {
                        if (dwNode.Level == 0 &&
                                dwNode.Nodes.Count > 0 &&
                                dwNode.ImageIndex != IconCode_Refresh)
                        {
                            foreach (TreeNode dwSchemaNode in dwNode.Nodes)
                            {
                                if (dwSchemaNode.ImageIndex == IconCode_Refresh)
                                {
                                    dwSchemaNode.SelectedImageIndex = dwSchemaNode.ImageIndex =
                                        DSMain.ChooseDWIconTableCode(Default.dicStatement[int.Parse(dwSchemaNode.Name)], false);
                                }
                            }
                        }

                        if (dwNode.ImageIndex == IconCode_Refresh)
                        {
                            // The top node named "1" is given ChooseDWIconCode(-1) instead of a
                            // data source lookup; every other top node is looked up in
                            // dicDataSource by its name.
                            dwNode.SelectedImageIndex = dwNode.ImageIndex = (dwNode.Parent == null && dwNode.Name == "1") ?
                                                                                    DSMain.ChooseDWIconCode(-1) :
                                                                                    DSMain.ChooseDWIconCode(Default.dicDataSource[int.Parse(dwNode.Name)].vDataSource_TypeID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DisplayNotification - " + ex.Message,
                   ex.StackTrace,
                   Default.gAppCnstETLProdNam,
                   DSMain.IconCode_append,
                   debug_on: ds.tools.lib.DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Reloads one data source: clears the column-build state, reloads its metadata with a JSON
        /// flush, and then either starts an asynchronous refresh (when ConfirmReturn is set) or
        /// rebuilds the source nodes and saves metadata at once. In both cases it ends by resetting
        /// Editmode to 0, redrawing the edit display and saving parameters.
        /// </summary>
        private void DisplayDataSource(int dsKey)
        {
            lTurnOffBuildColumnsList();

            if (ds.tools.lib.DSLog.bDebug_Mapping)
            {
                Default.DSDebugMode($"               Load Table List");
            }

            DSControlMetaData.LoadMetadataObject(jsonFlush: true, "", new int[] { dsKey });

            if (Default.ConfirmReturn)
            {
                RefreshDataSourceAsync(dsKey);
            }
            else
            {
                AddDataSourceNodesUsingDicDatasource();

                DSC.DatabaseObjects.MetaData.DSMetaData.Save(0);
            }

            Editmode = 0;
            Edit_display();

            DSCParameters.SaveParameters();
        }

        /// <summary>
        /// Returns the cached GenericRoot for a data source when it has tables. Otherwise it parses
        /// the stored dictionary JSON and checks the cache again. Returns null when neither yields
        /// tables, and an empty new GenericRoot when an unexpected exception is caught, so callers
        /// can receive either.
        /// </summary>
        public static GenericRoot ExpandTablesInDataSourceWithDicDatasource(int dataSourceKey)
        {
            GenericRoot metadataObj = new GenericRoot();

            try
            {
                string formattedJson = string.Empty;
                // Load metadata if not already loaded
                if (Default.dicDataSource.ContainsKey(dataSourceKey) && !string.IsNullOrEmpty(Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada))
                {
                    formattedJson = Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Trim();
                }

                // With JSON present, the cache still wins when it already has tables, so the
                // stored JSON is not parsed again on every call.
                if (!string.IsNullOrEmpty(formattedJson))
                {
                    if (Default.metadataObj.ContainsKey(dataSourceKey) && Default.metadataObj[dataSourceKey].tables != null && Default.metadataObj[dataSourceKey].tables.Count > 0)
                    {
                        metadataObj = Default.metadataObj[dataSourceKey];
                    }
                    else
                    {
                        if (!Default.metadataObj.ContainsKey(dataSourceKey) || Default.metadataObj[dataSourceKey].tables == null || Default.metadataObj[dataSourceKey].tables.Count == 0)
                        {
                            try
                            {
                                // The result is not used directly; the code rechecks
                                // Default.metadataObj afterwards to decide what to return.
                                DSDatasource.JsonToDSRoot(dataSourceKey, formattedJson);
                            }
                            catch (Exception exMetadata)
                            {
                                // A parse failure is only logged, so the recheck below then finds
                                // no tables and the method returns null.
                                Default.DSUtilLog($"[DS ERROR: ExpandTablesInDataSource ERL {DSToolkitBase.LineNumber()}]" + " - " + exMetadata.Message,
                                  Default.GetExceptionInformation(exMetadata).ToString(),
                                  Default.gAppCnstETLProdNam,
                                  IconCode_append,
                                  debug_on: ds.tools.lib.DSLog.bDebug_on);
                            }
                        }

                        // Check again after trying to load the dictionary
                        if (Default.metadataObj.ContainsKey(dataSourceKey) && Default.metadataObj[dataSourceKey].tables != null && Default.metadataObj[dataSourceKey].tables.Count > 0)
                        {
                            metadataObj = Default.metadataObj[dataSourceKey];
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                else if (Default.metadataObj.ContainsKey(dataSourceKey) && Default.metadataObj[dataSourceKey].tables != null && Default.metadataObj[dataSourceKey].tables.Count > 0)
                {
                    metadataObj = Default.metadataObj[dataSourceKey];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exc)
            {
                Default.DSUtilLog($"[DS ERROR: Mn 1460,{DSToolkitBase.LineNumber()}] Generic failure in filling DataSources!",
                      Default.GetExceptionInformation(exc).ToString(),
                      Default.gAppCnstETLProdNam,
                      1,
                      true);
            }

            return metadataObj;
        }

        /// <summary>
        /// Clears the child nodes of the data source's tree node, fills the metadata cache from
        /// stored JSON when the cache has no tables, and sets the cached root's alias to the data
        /// source name. It exits early when an abort is pending. The finally block still runs on
        /// that early exit.
        /// </summary>
        public void ExpandTablesInDataSource(int dataSourceKey, bool expandRoot = true)
        {
            try
            {
                if (RefreshControl.IsAbortProcess())
                {
                    return;
                }
                Iconcode = 0;
                RefreshUIDisplay.DSTskTitleSup = string.Empty;
                if (tvwSourceTables.Nodes.ContainsKey(dataSourceKey.ToString()) && tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes != null)
                {
                    tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.Clear();
                }

                // A key missing from dicDataSource, or a null dictionary string at Trim, throws
                // here and is handled by the outer catch below.
                DSDatasource modelSource = Default.dicDataSource[dataSourceKey];
                string formattedJson = modelSource.vDataSource_DictionaryMetadada.Trim();
                // Load metadata if not already loaded
                if (!Default.metadataObj.ContainsKey(dataSourceKey) || Default.metadataObj[dataSourceKey].tables == null || Default.metadataObj[dataSourceKey].tables.Count == 0)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(formattedJson))
                        {
                            DSDatasource.JsonToDSRoot(dataSourceKey, formattedJson);
                        }
                    }
                    catch (Exception exMetadata)
                    {
                        Default.DSUtilLog($"[DS ERROR: ExpandTablesInDataSource ERL {DSToolkitBase.LineNumber()}]" + " - " + exMetadata.Message,
                          Default.GetExceptionInformation(exMetadata).ToString(),
                          Default.gAppCnstETLProdNam,
                          IconCode_append,
                          debug_on: ds.tools.lib.DSLog.bDebug_on);
                    }
                }

                if (Default.metadataObj.ContainsKey(dataSourceKey) && Default.metadataObj[dataSourceKey].tables != null && Default.metadataObj[dataSourceKey].tables.Count > 0)
                {
                    // The alias is refreshed on every call, so renaming a data source shows on the
                    // next expand.
                    Default.metadataObj[dataSourceKey].alias = modelSource.vDataSource_Name;
                }
                else
                {
                    GenericRoot metadataObj = new GenericRoot
                    {
                        tables = new Dictionary<string, DsTable>(),
                        alias = Default.dicDataSource[dataSourceKey].vDataSource_Name,
                        PK = Default.dicDataSource[dataSourceKey].vDataSource_Key,
                        Entity_Key = int.Parse(Default.vEntity_Key),
                        database = Default.dicDataSource[dataSourceKey].GetDbNameValue(),
                        isDW = Default.dicDataSource[dataSourceKey].vDataSource_isDW
                    };
                }
                return;
            }
            catch (Exception exc)
            {
                Default.DSUtilLog($"[DS ERROR: Mn 1460,{DSToolkitBase.LineNumber()}] Generic failure in filling DataSources!",
                      Default.GetExceptionInformation(exc).ToString(),
                      Default.gAppCnstETLProdNam,
                      1,
                      true);
                return;
            }

            finally
            {
                // This runs on every exit, including the abort return and the catch. It disposes
                // the shared cancellation source and replaces it, so later work starts with a
                // token that has not been cancelled.
                if (Default.cancelToken != null)
                {
                    Default.cancelToken.Dispose();
                    Default.cancelToken = new System.Threading.CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Shows progress text only when a table list is available, blocks until
        /// WaittoFinishBuildColumnsList returns, then clears the text and resets the
        /// DSCNTCONVETVERS flag.
        /// </summary>
        private void ConvertVersion()
        {
            if (!string.IsNullOrEmpty(RefreshUIDisplay.DSTskEvCpLine))
            {
                lNotification.Text = $@"Converting tables {RefreshUIDisplay.DSTskEvCpLine} now ...";
            }
            WaittoFinishBuildColumnsList();
            lNotification.Text = $@"";
            Default.DSCNTCONVETVERS = false;
        }
        #endregion[DrillDown TreeView]   

        #region[Metadata Treeview]
        /// <summary>
        /// Builds a map from data source key to its cached metadata root: dsKey 0 selects every
        /// data source, and any other value selects only that key. Data sources whose status is
        /// Busy are skipped. Values can be null, or empty roots, as returned by
        /// ExpandTablesInDataSourceWithDicDatasource. An exception partway through is logged and
        /// the entries gathered so far are returned.
        /// </summary>
        private static Dictionary<int, GenericRoot> AddTableNodesUsingDicDatasource(int dsKey = 0)
        {
            Dictionary<int, GenericRoot> allDitionaryTables = new Dictionary<int, GenericRoot>();

            try
            {
                foreach (KeyValuePair<int, DSDatasource> dataSource in (Default.dicDataSource.Where(x => x.Key.Equals(dsKey) || dsKey == 0)))
                {
                    if (dataSource.Value.vDataSource_Status != DataSourceStatus.Busy)
                    {
                        // Keys come from dicDataSource, so each is unique and Add cannot meet a
                        // duplicate here.
                        allDitionaryTables.Add(dataSource.Key, DSMain.ExpandTablesInDataSourceWithDicDatasource(dataSource.Key));
                    }
                }
            }
            catch (Exception exc)
            {
                Default.DSUtilLog($"[DS ERROR: Mn 1444,{DSToolkitBase.LineNumber()}] Generic failure in Expand All DataSources!",
                      Default.GetExceptionInformation(exc).ToString(),
                      Default.gAppCnstETLProdNam,
                      1,
                      true);
            }
            return allDitionaryTables;
        }
        #endregion[Metadata Treeview] 
    }
}
