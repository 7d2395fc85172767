/*
 * Handles replies recorded in the DealingProtocol table and keeps the data source tree, the DW
 * tree and the in-memory table metadata in step with them. Protocol rows are read into
 * DSDealingProtocol objects. The reply handlers then repaint tree nodes and replace icons that
 * still show the refresh image. Table metadata for a data source comes from Default.metadataObj
 * when it is already loaded, or is built from the JSON dictionary kept on its
 * Default.dicDataSource entry, with a database read when no entry holds one. State is shared
 * through static dictionaries on Default and through flags such as
 * DSVariableArea.HasDataSourceChange and Default.ConfirmReturn, and most methods log failures
 * through Default.DSUtilLog instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Formatting = Newtonsoft.Json.Formatting;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using Newtonsoft.Json;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.Text.Json;
namespace EvveRo
{
    public partial class DSMain : Form
    {
        #region ***************************  Form isuing and Form Closing ***********************************

        /// <summary>
        /// Copies four columns of the current reader row into a new DSDealingProtocol, each through
        /// ToString and int.Parse, so a DBNull or non-numeric value throws. The exception is logged
        /// and the object is still returned, with the fields parsed before the failure set and the
        /// rest at their defaults; for example a null RequestCode leaves DealingProtocol_Key,
        /// ObjectID and ObjectType filled. The result is typed as object, so callers must cast it.
        /// </summary>
        private static object FillDealingProtocolResume(IDataReader Load_DealingProtocol)
        {
            var rt = new DSDealingProtocol();
            try
            {
                rt.DealingProtocol_Key = int.Parse(Load_DealingProtocol["DealingProtocol_Key"].ToString());
                rt.ObjectID = int.Parse(Load_DealingProtocol["ObjectID"].ToString());
                rt.ObjectType = int.Parse(Load_DealingProtocol["ObjectType"].ToString());
                rt.RequestCode = int.Parse(Load_DealingProtocol["RequestCode"].ToString());
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(String.Format(" [DS ERROR : {0} ] FillDealingProtocolResume - Critical Error.", DSToolkitBase.LineNumber()),
                    Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName,
                    1,
                    false,
                    DSLog.bDebug_on,
                    DSConstantArea.ComandLineAtive,
                    true, 0, 0);
            }
            return rt;
        }
        /// <summary>
        /// Applies one protocol reply to the trees, then separately checks the table for a failed
        /// data source request made by this process. RequestCode 7 remaps the data source and
        /// restores its icon in tvwSourceTables. RequestCode 8 repaints the DW node and clears
        /// loading icons.
        /// </summary>
        private void GetReturnDataSource(DSDealingProtocol dealingprotocol)
        {
            try
            {
                // A zero or negative ObjectID skips every tree and icon update and goes straight
                // to the failure check below.
                if (dealingprotocol.ObjectID > 0)
                {
                    if (dealingprotocol.RequestCode == 7)
                    {
                        DSTimers.SetDataSourceMapping(dealingprotocol.ObjectID);
                    }
                    // The flag is set further down by the failure check and is not cleared here,
                    // so a failure found in one call causes the display reload on a later call
                    // with a positive ObjectID.
                    if (DSVariableArea.HasDataSourceChange)
                    {
                        ReloadMetadataTablesDisplay(0);
                        Editmode = EditSaved;
                    }
                    switch (dealingprotocol.RequestCode)
                    {
                        case 7:
                            // Tree nodes are keyed by the ObjectID text. Key 1 is the DW itself
                            // and gets the DW icon; any other key takes the icon for its type from
                            // dicDataSource. A missing node or entry throws, and the catch below
                            // logs it.
                            tvwSourceTables.Nodes[dealingprotocol.ObjectID.ToString()].SelectedImageIndex =
                              tvwSourceTables.Nodes[dealingprotocol.ObjectID.ToString()].ImageIndex =
                                  dealingprotocol.ObjectID == 1 ? IconCode_DSDW :
                                        ChooseDataSourceIconCode(Default.dicDataSource[dealingprotocol.ObjectID].vDataSource_TypeID);

                            break;
                        case 8:
                            ReprintDWNode(dealingprotocol.ObjectType, dealingprotocol.ObjectID);
                            fixLoadingIconDW();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DisplayNotification - " + ex.Message, ex.StackTrace, DSConstantArea.ETLExecutableName,
                   IconCode_append, false, DSLog.bDebug_on,
                    false, false, 0, 0);
            }

            // Runs on every call, whatever the first block did. It looks for a row of this entity
            // and process with RequestCode 7, ReturnCode -1 and Status 2, and treats its Return
            // text as a JSON error reply.
            try
            {
                string jSonMessageReturn = MetaDataSystem.ExecuteScalar_String($@"
                                    SELECT [Return] FROM [DealingProtocol] WITH (NOLOCK)
                                            Where [Entity_Key] = {Default.vEntity_Key} and 
                                            [Demandant_PID] = {DSConstantArea.EnvrmProcessID} and 
                                            [RequestCode] = {7} and 
                                            [ReturnCode] = {-1} and 
                                            [Status] = {2} ;", true, null);
                if (!string.IsNullOrEmpty(jSonMessageReturn))
                {
                    ReturnErrorObject errorObject = JsonConvert.DeserializeObject<ReturnErrorObject>(jSonMessageReturn);
                    // One batch finds the key of the matching row and moves that row to Status 3,
                    // so the query above will not pick up the same reply again. It then returns
                    // the row's DataSource_Key. @Protocol_Key starts at 0, so with no match the
                    // update touches no row.
                    int dsKey = MetaDataSystem.ExecuteScalar(
                        $@" 
                                    Declare @Protocol_Key int = 0;
                                    SELECT @Protocol_Key = DealingProtocol_Key  
                                            FROM [DealingProtocol] WITH (NOLOCK) 
                                            Where [Entity_Key] = {Default.vEntity_Key} and 
                                            [Demandant_PID] = {DSConstantArea.EnvrmProcessID} and 
                                            [RequestCode] = {7} and 
                                            [ReturnCode] = {-1} and 
                                            [Status] = {2}; 
                    
                                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) SET [Status] = {3} 
                                            From [DealingProtocol]  Where 
                                            DealingProtocol_Key = @Protocol_Key; 
                                    
                                    SELECT  [DataSource_Key]  FROM [DealingProtocol] WITH (NOLOCK)
                                            Where DealingProtocol_Key = @Protocol_Key;", null);
                    // An empty JsonReturn keeps any earlier error message on the data source; the
                    // status becomes Recharged either way.
                    if (errorObject.JsonReturn != "")
                    {
                        Default.dicDataSource[dsKey].ErrorDictionaryMessage = errorObject.JsonReturn;
                    }
                    DSVariableArea.HasDataSourceChange = true;
                    Default.dicDataSource[dsKey].vDataSource_Status = DSC.DataSourceStatus.Recharged;
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DisplayNotification - " + ex.Message, ex.StackTrace, DSConstantArea.ETLExecutableName,
                   IconCode_append, false, DSLog.bDebug_on,
                    false, false, 0, 0);
            }
        }

        /// <summary>
        /// Repaints the DW node named in the reply, marks the edit state saved and clears loading
        /// icons. Any failure, including one from the icon pass, is logged.
        /// </summary>
        private void GetReturnTables(DSDealingProtocol dealingProtocol)
        {
            try
            {
                ReprintDWNode(dealingProtocol.ObjectType, dealingProtocol.ObjectID);
                Editmode = EditSaved;
                fixLoadingIconDW();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DisplayNotification - " + ex.Message, ex.StackTrace, DSConstantArea.ETLExecutableName,
                   IconCode_append, false, DSLog.bDebug_on,
                    false, false, 0, 0);
            }
        }

        /// <summary>
        /// Replaces the refresh icon wherever it still shows in tvwDWTables, walking the root nodes
        /// and one level of children. A root with children and a normal icon gives each child that
        /// shows the refresh icon its table icon, found in dicStatement by the child's name parsed
        /// as an int. A root that shows the refresh icon is repainted itself, but its children are
        /// not. Nothing is caught here, so an unparsable name or a missing key throws to the
        /// caller.
        /// </summary>
        private void fixLoadingIconDW()
        {
            foreach (var tn in tvwDWTables.Nodes)
            {
                if (((TreeNode)tn).Level == 0 && ((TreeNode)tn).Nodes.Count > 0 && ((TreeNode)tn).ImageIndex != DSMain.IconCode_Refresh)
                {
                    foreach (var ctn in ((TreeNode)tn).Nodes)
                    {
                        if (((TreeNode)ctn).ImageIndex == DSMain.IconCode_Refresh)
                        {
                            ((TreeNode)ctn).SelectedImageIndex =
                            ((TreeNode)ctn).ImageIndex =
                                DSMain.ChooseDWIconTableCode(Default.dicStatement[int.Parse(((TreeNode)ctn).Name)], false);
                        }
                    }
                }
                else
                {
                    if (((TreeNode)tn).ImageIndex == DSMain.IconCode_Refresh)
                    {
                        // Root nodes have no Parent, so the test comes down to the name "1", the
                        // DW entry; other roots use the icon for their data source type.
                        int refr = ((TreeNode)tn).Parent == null && ((TreeNode)tn).Name == "1" ? DSMain.IconCode_DSDW : ChooseDSDWIconCode(Default.dicDataSource[int.Parse(((TreeNode)tn).Name)].vDataSource_TypeID);
                        ((TreeNode)tn).SelectedImageIndex =
                        ((TreeNode)tn).ImageIndex =
                             refr;
                    }
                }
            }
        }
        /// <summary>
        /// Loads table metadata for one data source. ConfirmReturn (cleared here) chooses between an async refresh
        /// and rebuilding the nodes from the stored dictionaries followed by a save. Editmode is
        /// reset to 0 in both cases.
        /// </summary>
        private void DisplayDataSource(int dsKey)
        {
            lTurnOffBuildColumnsList();
            if (DSLog.bDebug_Mapping)
            {
                Default.DSDebugMode("               Load Table List");
            }
            DSControlMetaData.LoadMetadataObject(true, "", new int[] { dsKey });
            // ConfirmReturn is cleared before the refresh call, so a later DisplayDataSource does
            // not refresh again on the same confirmation.
            if (Default.ConfirmReturn)
            {
                Default.ConfirmReturn = false;
                ExecuteDataSourceRefreshMain(dsKey);
            }
            else
            {
                AddDataSourceNodesUsingDicDatasource();
                DSMetaData.Save();
            }
            Editmode = unedited;
            Edit_display();
        }
        /// <summary>
        /// Returns the metadata object of the chosen DataSource, building it from the stored dictionary when it is not loaded yet.
        /// </summary>
        /// <param name="dataSourceKey"></param>
        public static GenericRoot ExpandTablesInDataSourceWithDicDatasource(int dataSourceKey)
        {

            // Returned unchanged, and still empty, only when an exception reaches the outer catch.
            // Every other path returns the loaded metadataObj entry or null.
            GenericRoot gr = new GenericRoot();
            try
            {
                string vDicMetadataDada = string.Empty;
                // A missing entry and a blank dictionary are treated alike: the text stays empty
                // and only an already loaded metadataObj entry can be returned.
                if (Default.dicDataSource.ContainsKey(dataSourceKey)
                    && !string.IsNullOrEmpty(Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada))
                {
                    vDicMetadataDada = Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Trim();
                }
                //OK exist metadata?
                if (!string.IsNullOrEmpty(vDicMetadataDada))
                {
                    //OK we have alread have data in meta data 
                    if (Default.metadataObj.ContainsKey(dataSourceKey)
                        && Default.metadataObj[dataSourceKey].tables != null
                        && Default.metadataObj[dataSourceKey].tables.Count > 0)
                    {
                        gr = Default.metadataObj[dataSourceKey];
                    }

                    //No metadata in the array ok "metadataObj"
                    else
                    {
                        if (!Default.metadataObj.ContainsKey(dataSourceKey)
                            || Default.metadataObj[dataSourceKey].tables == null
                            || Default.metadataObj[dataSourceKey].tables.Count == 0)
                        {
                            try // hava date in dictionary ? transform in metadata
                            {
                                // The conversion result is not taken from this call; metadataObj
                                // is checked again below. A conversion error is only logged, so
                                // the method falls through to the null return.
                                DSDatasource.JsonToDSRoot(dataSourceKey, vDicMetadataDada);
                            }
                            catch (System.Exception ex)
                            {
                                Default.DSUtilLog(String.Format($"[DS ERROR: ExpandTablesInDataSource ERL {DSToolkitBase.LineNumber()}] - {ex.Message}"), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                                            IconCode_append, false, DSLog.bDebug_on,
                                            false, false, 0, 0);
                            }
                        }
                        if (Default.metadataObj.ContainsKey(dataSourceKey)
                       && Default.metadataObj[dataSourceKey].tables != null
                       && Default.metadataObj[dataSourceKey].tables.Count > 0)
                        {
                            gr = Default.metadataObj[dataSourceKey];
                        }
                        else
                        {
                            // A dictionary that yields no tables gives null here, not an empty
                            // root.
                            return null;
                        }
                    }
                }
                else if (Default.metadataObj.ContainsKey(dataSourceKey)
                       && Default.metadataObj[dataSourceKey].tables != null
                       && Default.metadataObj[dataSourceKey].tables.Count > 0) // yes ok
                {
                    gr = Default.metadataObj[dataSourceKey];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(String.Format($"[DS ERROR: Mn 1460,{DSToolkitBase.LineNumber()}] Generic failure in filling DataSources!"), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                                      1, true, false,
                                        false, false, 0, 0);
            }
            return gr;
        }

        /// <summary>
        /// Clears the table nodes of the chosen DataSource and loads its metadata object from the stored dictionary when it is not loaded yet.
        /// </summary>
        /// <param name="dataSourceKey"></param>
        public void ExpandTablesInDataSource(int dataSourceKey, bool expandRoot = true)
        {

            try
            {
                // Returns at once when an abort is pending; the finally block still renews the
                // cancellation token.
                if (RefreshControl.IsAbortProcess())
                {
                    return;
                }

                DataSourceIconcode = 0;
                RefreshUIDisplay.DSTskTitleSup = string.Empty;
                // Removes the existing table nodes under the data source node, when that node
                // exists, before the metadata is reloaded.
                if (tvwSourceTables.Nodes.ContainsKey(dataSourceKey.ToString())
                    && tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes != null)
                {
                    tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.Clear();
                }




                // Indexing throws for an unknown key, and Trim throws on a null dictionary. Both
                // end in the outer catch after the nodes were already cleared.
                DSDatasource dsMeta = Default.dicDataSource[dataSourceKey];
                string vDicMetadataDada = dsMeta.vDataSource_DictionaryMetadada.Trim();
                // The stored JSON is converted only when no tables are loaded yet, so loaded
                // metadata is kept. An empty dictionary leaves metadataObj without tables for this
                // key.
                if (!Default.metadataObj.ContainsKey(dataSourceKey)
                         || Default.metadataObj[dataSourceKey].tables == null
                         || Default.metadataObj[dataSourceKey].tables.Count == 0)
                {
                    try // madada nos objetos(lista de table e colunas)?
                    {                        
                        if (!string.IsNullOrEmpty(vDicMetadataDada))
                        { // os metadado do dicionario estão nas tabelas 
                            DSDatasource.JsonToDSRoot(dataSourceKey, vDicMetadataDada);
                        }
                        
                    }
                    catch (System.Exception ex)
                    {
                        Default.DSUtilLog(String.Format($"[DS ERROR: ExpandTablesInDataSource ERL {DSToolkitBase.LineNumber()}] - {ex.Message}"), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                                IconCode_append, false, DSLog.bDebug_on,
                                false, false, 0, 0);
                    }
                }

                //reload metadata obj use meta objects in graph display
                if (Default.metadataObj.ContainsKey(dataSourceKey)
                    && Default.metadataObj[dataSourceKey].tables != null
                    && Default.metadataObj[dataSourceKey].tables.Count > 0)
                {
                    // The alias follows the current data source name on every call, trimmed.
                    Default.metadataObj[dataSourceKey].alias = dsMeta.vDataSource_Name.Trim();
                }
                else
                {
                    var gr = new GenericRoot();
                    gr.tables = new Dictionary<string, DsTable>();
                    gr.alias = Default.dicDataSource[dataSourceKey].vDataSource_Name.Trim();
                    gr.PK = Default.dicDataSource[dataSourceKey].vDataSource_Key;
                    gr.Entity_Key = int.Parse(Default.vEntity_Key);
                    gr.database = DSToolkit.GetDbNameValue(Default.dicDataSource[dataSourceKey]);
                    gr.isDW = Default.dicDataSource[dataSourceKey].vDataSource_isDW;
                }

                return;

            }  
            catch (Exception ex)
            {
                Default.DSUtilLog(String.Format($"[DS ERROR: Mn 1460,{DSToolkitBase.LineNumber()}] Generic failure in filling DataSources!"), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                                1, true, false,
                                 false, false, 0, 0);
            }
            finally
            {
                // Runs on every exit, including the abort return and a logged failure. The old
                // source is disposed and replaced, so the next operation starts with a token that
                // is not cancelled.
                if (Default.cancelToken != null)
                {
                    Default.cancelToken.Dispose();
                    Default.cancelToken = new CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Shows the table conversion notice and waits until the column lists are built.
        /// </summary>
        private void ConvertVersion()
        {
            // With no line text, the label keeps whatever text it already had while waiting.
            if (!string.IsNullOrEmpty(RefreshUIDisplay.DSTskEvCpLine))
            {
                lNotification.Text = "Converting tables " + RefreshUIDisplay.DSTskEvCpLine + " now ...";
            }

            // The notice and the missing-column flag are cleared only after this wait returns.
            WaittoFinishBuildColumnsList();
            lNotification.Text = string.Empty;
            DSInstanceControl.MissingStatementColumn = false;


        }
        /// <summary>
        /// Builds the metadata objects of the DataSources that have a stored dictionary, keyed by DataSource.
        /// </summary>
        private static Dictionary<int, GenericRoot> AddTableNodesUsingDicDatasource(int dsKey = 0)
        {
            // Holds one entry per data source. On an exception, the entries added so far are still
            // returned.
            Dictionary<int, GenericRoot> resultDataTables = new Dictionary<int, GenericRoot>();
            try
            {

                // A dsKey of 0 selects every data source with a stored dictionary; a positive
                // dsKey selects only that one. Example: with entry 3 holding a dictionary and
                // entry 5 empty, dsKey 0 gives [3] and dsKey 5 gives an empty list.
                var dataSources = Default.dicDataSource
                        .Where(c => !string.IsNullOrEmpty(c.Value.vDataSource_DictionaryMetadada)
                                    && (dsKey == 0 || (dsKey > 0 && c.Key == dsKey)))
                        .ToList();

                // ToList never returns null, so this is the empty case, and the dictionary of
                // dsKey is then read from the DataSource table.
                if (dataSources == null || dataSources.Count() == 0)
                {


                    // COALESCE turns a null column into an empty string, so GetString below never
                    // meets DBNull.
                    string SQLqueryOrderBy = @"SELECT 
                                COALESCE(MetadataDictionary,'') as MetadataDictionary
                             FROM 
                                [DataSource] WITH (NOLOCK)
                             WHERE 
                                   Entity_Key = @Entity_Key  AND DataSource_Key = @DataSource_Key
                             Order by Name";

                    using (SqlConnection SQLconn = new SqlConnection(MetaDataSystem.ConnectionStrings))
                    {
                        SQLconn.Open();
                        // CommandTimeout 0 lets the query run with no time limit.
                        using (SqlCommand cmd = new SqlCommand(SQLqueryOrderBy, SQLconn)
                        {
                            CommandTimeout = 0
                        })
                        {
                            cmd.Parameters.AddWithValue("@Entity_Key", (object)Default.vEntity_Key ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@DataSource_Key", dsKey);
                            // SequentialAccess requires the columns to be read in order; only
                            // column 0 is read.
                            using (var reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                            {
                                while (reader.Read())
                                {
                                    // Each row overwrites the cached dictionary on the
                                    // dicDataSource entry and adds that entry to the list, even
                                    // when the text read is empty. A dsKey missing from
                                    // dicDataSource throws here.
                                    Default.dicDataSource[dsKey].vDataSource_DictionaryMetadada = reader.GetString(0);
                                    dataSources.Add(new KeyValuePair<int, DSDatasource>(dsKey, Default.dicDataSource[dsKey]));
                                }
                            }
                        }
                    }
                }
                foreach (KeyValuePair<int, DSDatasource> kvp in dataSources)
                {
                    dsKey = kvp.Key;
                    // Busy data sources are left out. A source whose metadata yields no tables is
                    // still added, with a null value.
                    if (kvp.Value.vDataSource_Status != DSC.DataSourceStatus.Busy)
                    {
                        resultDataTables.Add(dsKey, ExpandTablesInDataSourceWithDicDatasource(kvp.Key));
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(String.Format($"[DS ERROR: Mn 1444,{DSToolkitBase.LineNumber()}] Generic failure in Expand All DataSources!"), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                                          1, true, false,
                                            false, false, 0, 0);
            }
            return resultDataTables;
        }




        #endregion
    }
}
