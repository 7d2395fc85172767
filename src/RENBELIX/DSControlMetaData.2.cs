/*
 * Builds and caches table-and-field metadata for each configured data source in the shared
 * Default.metadataObj dictionary, keyed by data source key. LoadMetadataObject and
 * LoadGSheetMetadataObject walk the requested keys found in Default.dicDataSource and hand each
 * one to MountGenericRoot or MountGenericRoot4GSheet. Those methods start from InstantiateGenRoot,
 * read metadata from the source only when the wanted table is missing or has no fields, merge the
 * result back into metadataObj and dicDataSource, and serialize it through DSRootToJson.
 * MountGenericRoot also opens a mapping instance, writes one zLog_ObjectStats row per table in
 * batches, and reports status through DSSocket. Statement-driven remapping runs through
 * InvokeMappingFromStm and SetloadStart. The instance methods CancelToken and AsyncRefreshProcess
 * share Default.cancelToken, which AsyncRefreshProcess replaces after every run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Mostly static helpers that share state through Default, RefreshControl and DataWarehouse
    /// statics. Callers get results from the shared dictionaries as well as from return values, so
    /// call order across data sources matters.
    /// </summary>
    public class DSControlMetaData
    {
        public static string ExceptionMessage { get; set; } = string.Empty;

        internal delegate void BuildRootMetadata();

        #region Metadata

        /// <summary>
        /// Mounts the metadata root for each key in pkCurrent. Keys missing from
        /// Default.dicDataSource are skipped without any message, and an empty key list does
        /// nothing. The roots returned by MountGenericRoot are discarded, so callers read the
        /// results from Default.metadataObj. A key that appears twice is mounted twice, and the
        /// second pass usually finds the cached root already complete.
        /// </summary>
        public static void LoadMetadataObject(bool justTables, string tableName, params int[] pkCurrent)
        {
            // One buffer is passed by ref to every MountGenericRoot call in the loop. It is local,
            // so its final text is not returned to the caller.
            var lProcessing = string.Empty;
            foreach (var current in pkCurrent)
            {
                if (Default.dicDataSource.ContainsKey(current))
                {
                    var dsd = Default.dicDataSource[current];
                    // Argument order differs from MountGenericRoot4GSheet: here lProcessing comes
                    // first and justTables second.
                    MountGenericRoot(ref lProcessing, dsd, justTables, tableName);
                }
            }
        }

        /// <summary>
        /// Google Sheets counterpart of LoadMetadataObject, with the same key filtering. The roots
        /// returned are likewise dropped in favour of the shared caches.
        /// </summary>
        public static void LoadGSheetMetadataObject(bool justTables, string tableName, params int[] pkCurrent)
        {
            var lProcessing = string.Empty;
            foreach (var current in pkCurrent)
            {
                if (Default.dicDataSource.ContainsKey(current))
                {
                    var dsd = (Default.dicDataSource[current]);
                    // justTables is passed through but MountGenericRoot4GSheet does not read it.
                    // The table name and the cache state decide whether the sheet is read.
                    MountGenericRoot4GSheet(justTables, ref lProcessing, dsd, tableName);
                }
            }
        }

        /// <summary>
        /// Resolves the metadata root of a Google Sheets source. It starts from the cached or new
        /// root and reloads stored JSON when a table is already present. It reads the sheet only
        /// when the wanted table is absent or empty, then merges the result into
        /// Default.metadataObj. Read errors are logged and do not stop the merge. With tableName ""
        /// and nothing cached, the whole sheet is read and stored under the data source key.
        /// </summary>
        public static GenericRoot MountGenericRoot4GSheet(bool justTables, ref string lProcessing, DSDatasource dsd, string tableName, bool forceSendRoot = false)
        {
            GenericRoot root = InstantiateGenRoot(dsd);
            // FirstOrDefault over a dictionary yields a default KeyValuePair when no key matches,
            // so tbl is null for an unknown table name, including "".
            var tbl = root.tables.FirstOrDefault(t => t.Key == tableName).Value;

            // Stored JSON is applied only when the requested table already exists in the root, to
            // refresh it from the serialized copy.
            if (!string.IsNullOrEmpty(dsd.vDataSource_DictionaryMetadada) && tbl != null)
            {
                dsd.JsonToDSRoot();
                // After JsonToDSRoot the cache entry for this key becomes the working root,
                // replacing the instance from InstantiateGenRoot.
                root = Default.metadataObj[dsd.vDataSource_Key];
            }

            // && binds tighter than ||, so this reads tbl == null || (tableName != "" &&
            // tbl.fields.Count == 0). For example, a cached "Sheet1" with 0 fields and tableName
            // "Sheet1" enters the branch, while the same table with 5 fields skips all work and
            // returns the cached root.
            if (tbl == null || tableName != "" && tbl.fields.Count == 0)
            {
                //Mounting connection string
                dsd.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(dsd);
                //Mapping source Schema, Tables e Fields 
                if (!string.IsNullOrEmpty(dsd.vDataSource_ConnectionStrings))
                {
                    // A fully mapped source (every cached table has fields) is read again only
                    // when a specific table is requested.
                    if (!CheckIfDataSourceIsMapped(dsd.vDataSource_Key) || tableName != "")
                    {
                        try
                        {
                            // The reader gets its connection details from root.ConnString, so this
                            // must be set before GetGSheetMetaData.
                            root.ConnString = dsd.vDataSource_ConnectionStrings;
                            lProcessing += "/n Starting Google Sheets datasource connection...";
                            // The reader returns the root to use from here on, narrowed by
                            // tableName when one is given.
                            root = DSCGSheetMetaData.GetGSheetMetaData(root , tableName);
                            // Serializes the new root onto dsd before the cache merge below;
                            // forceSendRoot is passed through unchanged.
                            dsd.DSRootToJson(root, forceSendRoot);
                        }
                        catch (Exception ex)
                        {
                            // Logged only; execution continues, so the root that existed before
                            // the failed read is still merged into the cache below.
                            Default.DSUtilLog($"[DS ERROR: 7770]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        }

                        // Merges into an existing cache entry; a source never seen before gets the
                        // whole root added instead.
                        if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
                        {
                            try
                            {
                                // Only the key equal to tableName is copied, so at most one table
                                // changes. With tableName "" no key matches and an existing cache
                                // entry is left as it was.
                                foreach (var tab in root.tables.Keys)
                                {
                                    if (tab == tableName)
                                    {
                                        if (Default.metadataObj[dsd.vDataSource_Key].tables.ContainsKey(tab))
                                        {
                                            // Replaces the cached table object with the one just
                                            // read, keeping the other cached tables intact.
                                            Default.metadataObj[dsd.vDataSource_Key].tables[tab] = root.tables[tab];
                                        }
                                        else
                                        {
                                            Default.metadataObj[dsd.vDataSource_Key].tables.Add(tab, root.tables[tab]);
                                        }
                                    }
                                }
                            }
                            catch (Exception) { Default.metadataObj[dsd.vDataSource_Key] = root; }
                        }
                        else
                        {
                            Default.metadataObj.Add(dsd.vDataSource_Key, root);
                        }
                    }
                    // Writes dsd back so the freshly mounted connection string and serialized root
                    // are kept in the shared data source dictionary.
                    Default.dicDataSource[dsd.vDataSource_Key] = dsd;
                }
            }
            // Returns the cached root untouched when the requested table already had fields or the
            // connection string came back empty.
            return root;
        }

        /// <summary>
        /// Resolves the metadata root for any supported source type. It returns early for key 0 or
        /// an aborted process. Real work happens only when the interface is inactive or execution
        /// is local; otherwise the root from InstantiateGenRoot comes back unchanged. When the
        /// table is missing, empty or lacks a statement, it reads metadata by source type, marks
        /// the source Connected or Unavailable, merges into Default.metadataObj, logs per-table
        /// stats, serializes and reports. Reader exceptions are logged per case and do not
        /// propagate.
        /// </summary>
        public static GenericRoot MountGenericRoot(ref string lProcessing, DSDatasource dsd, bool justTables, string tableName , bool forceSendRoot= false)
        {
            // Stays empty unless a table name is given and justTables is false. In that case the
            // statement lookup below searches for a statement named "".
            string tableWithoutSchema = string.Empty;
            // Initialize variables
            GenericRoot root = InstantiateGenRoot(dsd);
            // Non-null only when a statement for the requested table exists. That switches the
            // readers to the statement-based path for tables cached with no fields.
            DSStatement stmCurr = null;
            string auxSchema = "";

            // Key 0 returns at once, before the abort check, device selection or any database
            // work.
            if (dsd.vDataSource_Key == 0)
                return root;

            //Before start, check if Abort Process
            DateTime dStart = DateTime.Now;
            // dEnd is start plus one second; the finish time later also gets one second added, so
            // the two offsets cancel and the logged duration equals the elapsed time.
            DateTime dEnd = dStart.AddSeconds(1);
            // On abort the current root is stored (the indexer adds or overwrites) and returned
            // before the writing device or any log row is touched.
            if (RefreshControl.IsAbortProcess())
            {
                if (root != null)
                {
                    // Indexer assignment, so this works whether or not the key is already cached.
                    Default.metadataObj[dsd.vDataSource_Key] = root;
                }

                return root;
            }

            // Define the Writing device at the file root (DataWarehouse)
            DataWarehouse.WritingDevicePK = dsd.vDataSource_AgentDevice_Key;
            // -1 means the data source has no agent device, so rows are written under the master
            // device instead.
            if (DataWarehouse.WritingDevicePK == -1)
                DataWarehouse.WritingDevicePK = DSUtil.MasterDevicePK;

            // The device name is resolved from the chosen key. It is used in the socket message
            // and the @DeviceID_ parameter of the stats inserts.
            DataWarehouse.WritingDeviceName = DSUtil.DSWSFullName(DataWarehouse.WritingDevicePK);
            
            //executing only using engine, or when interface is not active
            if ((!DSConstantArea.IsActiveInterface) || Default.vEntity_LocalExecution)
            {
                //Datasource CreateMappingRootInstance
                CreateMappingRootInstance(dsd);

                // An empty device name after resolution hands over to DataWarehouse.ThisDeviceWork
                // before the socket message that carries the device key.
                if (string.IsNullOrEmpty(DataWarehouse.WritingDeviceName))
                {
                    DataWarehouse.ThisDeviceWork();
                }

                // 14 is the same object-type value this method passes for the data source in the
                // zLog_ObjectStats inserts and both DSSocket.Update calls.
                DSSocket.MergeObjectControl(DSInstanceControl.RunIDInstance_Old, 4, 1, dsd.vDataSource_Key.ToString(), 14.ToString(),
                                                                  string.Format("Connecting to data source {0}({1})", dsd.vDataSource_Name.Trim(), dsd.vDataSource_Key),
                                                                  DSInstanceControl.DSProcessRunID, DataWarehouse.WritingDevicePK);

                var tbl = root.tables.FirstOrDefault(t => t.Key == tableName).Value;
                // Refetches when the table is missing, when a named table has no fields, or when
                // the cached table has no statement. The last case differs from the Google Sheets
                // path. For example, a table with 12 fields but a null statement is still read
                // again.
                if (tbl == null || ((tableName != "" && tbl.fields.Count == 0) || tbl.statement == null))
                {
                    Default.DSUtilLog($"              Trying to recover Root from source {dsd.vDataSource_Name.Trim()}({dsd.vDataSource_Key}) - MountGenericRoot", "", DSConstantArea.ETLExecutableName, 40, false, DSLog.bDebug_on);
                    //Mounting connection string
                    dsd.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(dsd);

                    //Mapping source Schema, Tables e Fields 
                    if (!(RefreshControl.IsAbortProcess()))
                    {
                        // Sources already marked Unavailable skip the reader switch. They still
                        // reach the stats logging, serialization and success report below, using
                        // whatever root they have.
                        if (dsd.vDataSource_Status != DataSourceStatus.Unavailable)
                        {
                            // Google Sheets sources can proceed with only a spreadsheet ID and no
                            // connection string.
                            if (!string.IsNullOrEmpty(dsd.vDataSource_ConnectionStrings) || !string.IsNullOrEmpty(dsd.vDataSource_GSpredsheetID))
                            {

                                // forceSendRoot bypasses the "already mapped" check. A named table
                                // also forces the read even when every cached table has fields.
                                if (forceSendRoot || !CheckIfDataSourceIsMapped(dsd.vDataSource_Key) || tableName != "")
                                {
                                    // With justTables the statement lookup is skipped, stmCurr
                                    // stays null and every case uses its full reader.
                                    if (!justTables)
                                    {
                                        // The output schema is resolved once and kept on dsd, so
                                        // later calls reuse it.
                                        if (string.IsNullOrEmpty(dsd.vDataSource_Out_Schema))
                                            dsd.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(dsd.vDataSource_Schema) ? dsd.vDataSource_Schema.ToString().Trim() : "");
                                        auxSchema = dsd.vDataSource_Out_Schema;

                                        if (tableName != "")
                                            tableWithoutSchema = tableName.Replace(auxSchema + ".", "");

                                        // Matches on both statement name and data source key; if
                                        // several statements match, the first in dictionary order
                                        // is used.
                                        stmCurr = Default.dicStatement.FirstOrDefault(t => t.Value.vStatement_Name_Statement == tableWithoutSchema && t.Value.vStatement_DataSource_Key == dsd.vDataSource_Key).Value;
                                    }

                                    // Each reader below takes its connection details from
                                    // root.ConnString.
                                    root.ConnString = dsd.vDataSource_ConnectionStrings;

                                    Default.DSUtilLog($"             Connecting to data source {dsd.vDataSource_Name.Trim()}({dsd.vDataSource_Key})", "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);

                                    // ---------------------------------------------
                                    // Mapping source, Schema, Tables, Fields
                                    // ---------------------------------------------
                                    switch ((DataSource_Type)dsd.vDataSource_TypeID)
                                    {
                                        // Every case follows the same shape. The statement path is
                                        // used only when a statement exists and the requested
                                        // table is cached with zero fields. Otherwise the type's
                                        // reader runs. Cancellation and errors are caught and
                                        // recorded, not rethrown. Types not listed in the switch
                                        // leave root unchanged.
                                        case DataSource_Type.MSSQL:
                                            {
                                                try
                                                {
                                                    // Local function so the reader call is written once
                                                    // but reached from both fallback branches.
                                                    void act()
                                                    {
                                                        root = DSCSqlServerMetaData.GetSQLServerMetaDataLight(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        // tbl is the lookup made before the switch. A table
                                                        // that was missing (tbl null) goes to the reader,
                                                        // not the statement path.
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            // May replace dsd (passed by ref) with the entry in
                                                            // Default.dicDataSource when dsd has no connection
                                                            // string. It also remaps the statement's columns
                                                            // before the table is built from it.
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            // Builds the table entry from the statement's mapped
                                                            // columns instead of querying the source catalogue.
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                                        }
                                                        else
                                                        {
                                                            act();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        act();
                                                    }
                                                }
                                                catch(OperationCanceledException)
                                                {
                                                    // Cancellation only adds a message; execution
                                                    // continues to the status checks after the switch.
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!", false,"");
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Error 7770 is logged and then written with
                                                    // SetMessageResult. That replaces the command
                                                    // result, whereas MergeMessageResult used in later
                                                    // cases merges into it.
                                                    Default.DSUtilLog($"[DS ERROR: 7770]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.SetMessageResult($"||DS Error Datasource[7770,{DSToolkitBase.LineNumber(201)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}", false, Default.GetExceptionInformation(ex));
                                                }
                                                break;
                                            }
                                        // Same statement-or-reader choice as MSSQL, using the ODBC
                                        // metadata reader.
                                        case DataSource_Type.ODBC:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        // Reads the ODBC catalogue, narrowed by tableName.
                                                        root = RENBELIXOdbcMetaData.GetOdbcMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                                        }
                                                        else
                                                        {
                                                            act();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        act();
                                                    }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false ,"");
                                                }
                                                catch (Exception ex)
                                                {
                                                    // The error is logged and the command result is
                                                    // replaced with the 7771 message, which the
                                                    // post-switch check scans.
                                                    Default.DSUtilLog($"[DS ERROR: 7771]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.SetMessageResult($"||DS Error Datasource[7771,{DSToolkitBase.LineNumber(218)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}", false, Default.GetExceptionInformation(ex));
                                                }
                                                break;
                                            }
                                        // The auth header is computed before the try. Token
                                        // failures are already caught inside GetAuthInfoOData, and
                                        // in that case a null header reaches the reader.
                                        case DataSource_Type.ODATA:
                                            {
                                                var authHeader = GetAuthHeaderOData(dsd);

                                                try
                                                {
                                                    // Appends the metadata path to the service address
                                                    // held in root.ConnString. The modified value stays
                                                    // on the root afterwards, including on the statement
                                                    // path.
                                                    root.ConnString = $"{root.ConnString}/$metadata";

                                                    if (stmCurr != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            // Builds the table from the statement with the OData
                                                            // type constant instead of dsd.vDataSource_TypeID.
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, (int)DataSource_Type.ODATA);
                                                        }
                                                        else
                                                        {
                                                            // Passes "" instead of tableName, so the whole
                                                            // service metadata document is read even when one
                                                            // table was requested.
                                                            root = DSCODataMetaData.GetODataMetaData(authHeader, root, dsd.vDataSource_AllowUnsafeDownload, "");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Same full-metadata read when no statement matched.
                                                        root = DSCODataMetaData.GetODataMetaData(authHeader, root, dsd.vDataSource_AllowUnsafeDownload, "");
                                                    }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false,"");
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Error 7772 is logged and set as the command
                                                    // result.
                                                    Default.DSUtilLog($"[DS ERROR: 7772]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.SetMessageResult($"||DS Error Datasource[7772,{DSToolkitBase.LineNumber(248)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}",false, Default.GetExceptionInformation(ex));
                                                }
                                                break;
                                            }
                                        // Same statement-or-reader choice, using the spreadsheet
                                        // reader for Excel workbooks.
                                        case DataSource_Type.EXCEL:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        root = DSCSpreadsheetMetadata.GetExcelMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true); 
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, (int)DataSource_Type.EXCEL);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }

                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false,"");
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7773]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    // Unlike the MSSQL, ODBC and OData cases, the
                                                    // failure message is merged into the command result
                                                    // rather than replacing it.
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7773,{DSToolkitBase.LineNumber(265)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}",false);
                                                }
                                                break;
                                            }
                                        // Same statement-or-reader choice, using the CSV/text
                                        // reader.
                                        case DataSource_Type.CSV:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        root = DSCCsvTextMetadata.GetCsvTextMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, (int)DataSource_Type.CSV);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }
                                                }
                                                catch(OperationCanceledException)
                                                {
                                                    // Cancellation text is appended straight to
                                                    // ComandResult instead of going through
                                                    // MergeMessageResult.
                                                    RefreshControl.ComandResult+= "|| Process cancelled!";
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7774]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    // Error 7774 is merged into the command result,
                                                    // where the post-switch check can see it.
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7774,{DSToolkitBase.LineNumber(281)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");

                                                }
                                                break;
                                            }
                                        // Access sources are read through the same spreadsheet
                                        // reader as Excel.
                                        case DataSource_Type.ACCESS:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        root = DSCSpreadsheetMetadata.GetExcelMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, (int)DataSource_Type.ACCESS);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }

                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    // Cancellation text is appended directly to
                                                    // ComandResult, as in the CSV case.
                                                    RefreshControl.ComandResult += "|| Process cancelled!";
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7775]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7775,{DSToolkitBase.LineNumber(297)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }

                                        // Same statement-or-reader choice, using the PostgreSQL
                                        // reader.
                                        case DataSource_Type.POSTGRES:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        // Reads the PostgreSQL catalogue, narrowed by
                                                        // tableName when one is given.
                                                        root = DSCPostgresMetaData.GetPostgresMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, (int)DataSource_Type.POSTGRES);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.ComandResult += "|| Process cancelled!";
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7776]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7776,{DSToolkitBase.LineNumber(313)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }

                                        // Google Sheets reached through the general path.
                                        // MountGenericRoot4GSheet covers the same sources with its
                                        // own merge rules.
                                        case DataSource_Type.GSHEET:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        root = DSCGSheetMetaData.GetGSheetMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, (int)DataSource_Type.GSHEET);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7777]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7777,{DSToolkitBase.LineNumber(329)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }

                                        // MySQL and MariaDB share one reader and one error code.
                                        case DataSource_Type.MYSQL:
                                        case DataSource_Type.MARIADB:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        root = DSCMySqlMetaData.GetMySqlMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            // Passes dsd.vDataSource_TypeID, so the built table
                                                            // keeps the actual type, MySQL or MariaDB.
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7778]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7778,{DSToolkitBase.LineNumber(346)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }
                                        // Same statement-or-reader choice, using the Oracle
                                        // reader.
                                        case DataSource_Type.ORACLE:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        root = DSCOracleMetaData.GetOracleMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7779]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7779,{DSToolkitBase.LineNumber(362)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }
                                        // Same statement-or-reader choice, using the Excel Online
                                        // reader.
                                        case DataSource_Type.EXCEL_ONLINE:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        // The asynchronous reader is waited on
                                                        // synchronously. GetAwaiter().GetResult() rethrows
                                                        // the original exception rather than an
                                                        // AggregateException, so the catch blocks below see
                                                        // the real type.
                                                        root = DSCExcelOnlineMetadata.GetExcelOnlineMetaData(root, tableName).GetAwaiter().GetResult();
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }

                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false,"");
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7780]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7780,{DSToolkitBase.LineNumber(378)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }

                                        // Same statement-or-reader choice, using the SQLite
                                        // reader.
                                        case DataSource_Type.SQLITE:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        root = DSCSQLiteMetadata.GetSQLiteMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false,"");
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7781]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7781,{DSToolkitBase.LineNumber(394)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }
                                        // Same statement-or-reader choice, using the API
                                        // extraction reader.
                                        case DataSource_Type.Extract_API:
                                            {
                                                try
                                                {
                                                    void act()
                                                    {
                                                        // Reads the metadata the extraction API exposes,
                                                        // narrowed by tableName.
                                                        root = RENBELIXExtractAPILoad.GetAPIMetaData(root, tableName);
                                                    }

                                                    if (stmCurr != null)
                                                    {
                                                        if (tableName != "" && tbl != null && tbl.fields.Count == 0)
                                                        {
                                                            InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                            root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, (int)DataSource_Type.Extract_API);
                                                        }
                                                        else
                                                        { act(); }
                                                    }
                                                    else
                                                    { act(); }
                                                }
                                                catch (OperationCanceledException)
                                                {
                                                    RefreshControl.MergeMessageResult("|| Process cancelled!",false,"");
                                                }
                                                catch (Exception ex)
                                                {
                                                    Default.DSUtilLog($"[DS ERROR: 7781]- {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                    RefreshControl.MergeMessageResult($"||DS Error Datasource[7781,{DSToolkitBase.LineNumber(411)}] The connection attempt to source {dsd.vDataSource_Name.Trim()} failed, check its availability.\\n{ex.Message}");
                                                }
                                                break;
                                            }
                                    }

                                    // Reader messages may carry an <Alias> placeholder, which is
                                    // swapped for the data source name before the result is
                                    // checked.
                                    if (RefreshControl.ComandResult.Contains("<Alias>"))
                                    {
                                        RefreshControl.SetMessageResult($"{RefreshControl.ComandResult.Replace("<Alias>", dsd.vDataSource_Name.Trim())}");
                                    }

                                    // Abort, or a command result containing the markers 0303 or
                                    // 0404, marks the source Unavailable and ends the method. The
                                    // cache is not updated on this path.
                                    if (RefreshControl.IsAbortProcess() || 
                                        (
                                            dsd.vDataSource_Status != DataSourceStatus.Unavailable &&
                                            (RefreshControl.ComandResult.ToString().Contains("0303") || RefreshControl.ComandResult.ToString().Contains("0404"))
                                        ))
                                    {
                                        dsd.vDataSource_Status = DataSourceStatus.Unavailable;
                                        // Keeps the failing command result on the data source so
                                        // it can be shown later with the source.
                                        dsd.ErrorDictionaryMessage = RefreshControl.ComandResult;
                                        RefreshControl.ClearObjectStatsRef();
                                        // Reports the failure with status argument -1; the success
                                        // report at the end passes 2 in the same position.
                                        DSSocket.Update(10,
                                                        -1,
                                                        dsd.vDataSource_Key.ToString(),
                                                        14.ToString(),
                                                        dsd.vDataSource_Name.Trim(),
                                                        0, DSConstantArea.EnvrmDeviceKey,
                                                        RefreshControl.ComandResult);

                                        // Returns before the cache merge, stats logging, JSON
                                        // serialization and the dicDataSource write-back.
                                        // Default.metadataObj keeps its previous entry for this
                                        // key.
                                        return root;
                                    }

                                    dsd.vDataSource_Status = DataSourceStatus.Connected;

                                    // With a table name only that table is replaced in an existing
                                    // entry. Without one, the whole entry is replaced.
                                    if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
                                    {
                                        if (tableName != "")
                                        {
                                            try
                                            {
                                                // root.tables[tableName] throws when the reader did
                                                // not return that table. The catch then replaces the
                                                // whole cached root with the new one.
                                                Default.metadataObj[dsd.vDataSource_Key].tables[tableName] = root.tables[tableName];
                                            }
                                            catch (Exception)
                                            { Default.metadataObj[dsd.vDataSource_Key] = root; }
                                        }
                                        else
                                        { Default.metadataObj[dsd.vDataSource_Key] = root; }
                                    }
                                    else
                                    { Default.metadataObj.Add(dsd.vDataSource_Key, root); }
                                }

                            }  // Mounting connection string
                        } //Is Available
                    } // Is Abort

                    // The stats logging runs whenever the refetch branch was entered, even if the
                    // reader switch was skipped. It then logs the tables of the cached root.
                    List<SqlParameter> parms = new List<SqlParameter>();
                    // Counts tables across all batches. It numbers the @ObjectName_n_ parameters
                    // and fills the [index] column.
                    int i = 0;
                    string createLogSTM = "";

                    foreach (var table in root.tables)
                    {
                        // An empty statement text starts a new batch: the four shared parameters
                        // and the DECLARE header are created again.
                        if (string.IsNullOrEmpty(createLogSTM))
                        {
                            parms = new List<SqlParameter>()
                            {
                                new SqlParameter("@RunID_", SqlDbType.NVarChar , 200) { Value =  DSInstanceControl.RunIDInstance_Old},
                                new SqlParameter("@EntityID_", SqlDbType.NVarChar , 200) { Value =  DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID) } ,
                                new SqlParameter("@EntityKey_", SqlDbType.NVarChar , 200) { Value =  (object)Default.vEntity_Key ?? DBNull.Value } ,
                                new SqlParameter("@DeviceID_", SqlDbType.VarChar , 200) { Value =  DataWarehouse.WritingDeviceName }
                            };

                            // The header declares the shared variables. Only the first batch (i ==
                            // 0) also deletes this process run's earlier rows that have ObjectID
                            // and ObjectType at or below zero. DSProcessRunID is formatted into
                            // the SQL text, not passed as a parameter.
                            createLogSTM =
                                @"
							Declare @RefreshRunID NVarChar(200) = @RunID_ , 
									@EntityID NVarChar(200) = @EntityID_, 
									@DeviceID NVarChar(200) = @DeviceID_;
                        " +
                                (i == 0 ?
                                           string.Format(@"
							Delete [zLog_ObjectStats] 
								From [zLog_ObjectStats] 
									WHERE [ProcessRunID] = {0} and 
											[ObjectID] <= 0 and  
											[ObjectType] <= 0;", DSInstanceControl.DSProcessRunID)
                                : ""
                                );
                        }

                        // Incremented before use, so the first table is 1. Example: three tables
                        // produce @ObjectName_1_ to @ObjectName_3_ with index values 1, 2 and 3.
                        i++;

                        // Parameter names stay unique across batches because i is not reset when a
                        // batch is flushed.
                        parms.Add(new SqlParameter(string.Format("@ObjectName_{0}_", i), SqlDbType.NChar) { Value = table.Value.showName });
                        // One insert per table, with step 5, the data source key as ObjectID,
                        // object type 14, status 1 and the current server time.
                        createLogSTM += string.Format(@"
							INSERT INTO [zLog_ObjectStats]  
									([ObjectName], 
									[Step],
                                    [index], 
									[ObjectID], 
									[ObjectType], 
									[RefreshRunID], 
									[ProcessRunID], 
									[EntityID], 
									[Entity_Key], 
									[DeviceID], 
									[AgentDevice_Key], 
									[CreatedAt],
									[Status])
                               VALUES 
								   (@ObjectName_{0}_, 
									5, 
									{1},
									{2}, 
									{3},
									@RefreshRunID,
									{4},
									@EntityID,
									@EntityKey_,
									@DeviceID,
									{5},
									GETDATE(),
									1);"
                                    , i, i, dsd.vDataSource_Key, 14, DSInstanceControl.DSProcessRunID, DataWarehouse.WritingDevicePK);

                        // Flushes once the list exceeds 150 parameters. The first batch starts
                        // with 4 shared ones, so it is sent after 147 tables (4 + 147 = 151).
                        // Later batches also restart at 4 and flush every 147 tables, without the
                        // delete.
                        if (parms.Count > 150)
                        {
                            MetaDataSystem.ExecuteNonQuery(createLogSTM, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms.ToArray());
                            // Clearing the text makes the next table start a fresh batch with a
                            // new parameter list.
                            createLogSTM = "";
                        }
                    }
                    // Sends the last, partial batch. When root has no tables, or the last table
                    // completed a flush, createLogSTM is empty at this point.
                    MetaDataSystem.ExecuteNonQuery(createLogSTM, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parms.ToArray());

                    int vTableCount = 0;
                    // Counted inside a try so a failure here leaves the count at 0 and only
                    // changes the log wording.
                    try
                    {
                        vTableCount = root.tables.Count;
                    }
                    catch { }
                    // The stored JSON is cleared first, so the forced serialization writes this
                    // root rather than merging with an older copy.
                    dsd.vDataSource_DictionaryMetadada = "";
                    dsd.DSRootToJson(root, true);

                    // Writes dsd back so the new status, connection string and serialized metadata
                    // are kept in the shared dictionary.
                    Default.dicDataSource[dsd.vDataSource_Key] = dsd;

                    dStart = DateTime.Now;
                    DateTime dFinish = dStart.AddSeconds(1);
                    TimeSpan duration = dFinish.Subtract(dEnd);

                    // Example: 0 hours, 2 minutes, 5 seconds formats as "[0000:02:05]", and
                    // replacing "[00" gives "[00:02:05]". With 3 hours, "[0003:..." becomes
                    // "[03:...".
                    string x = $"[{duration.Hours:0000}:{duration.Minutes:00}:{duration.Seconds:00}]".Replace("[00", "[").Replace("000]", "]");

                    // Logs the table count, or "No items available" for zero, together with the
                    // elapsed time.
                    Default.DSUtilLog($"             Data Source ({dsd.vDataSource_Name.Trim()}) Mapping " + (vTableCount > 0 ? $" with {vTableCount} items," : " No items available,") + " Total Time: " + x, "_", DSConstantArea.ETLExecutableName, 5, true, DSLog.bDebug_on);

                    parms.Clear();
                    // Success report, sent even when the source was skipped as Unavailable, with
                    // the current command result attached.
                    DSSocket.Update(10, 2, dsd.vDataSource_Key.ToString(),
                        14.ToString(),
                        dsd.vDataSource_Name.Trim(), 0,
                        DSConstantArea.EnvrmDeviceKey,
                        RefreshControl.ComandResult);
                }
            }
            // When the interface is active and execution is not local, this is the root from
            // InstantiateGenRoot with no source access.
            return root;
        }

        /// <summary>
        /// Returns the credential part used in an OData auth header. By default this is
        /// "user:password" trimmed, or "" when there is no username. For the "oauth 2.0" schema it
        /// is a bearer token fetched synchronously. A token failure is logged with its full
        /// exception chain and gives "". It also fills the shared OData user agent the first time
        /// it is empty.
        /// </summary>
        public static string GetAuthInfoOData(DSDatasource dsd)
        {
            string strAuth = string.IsNullOrEmpty(dsd.vDataSource_Username) ? "" : dsd.vDataSource_Username.Trim() + ":" + (dsd.vDataSource_Password ?? "").Trim();

            try
            {
                // Compared case- and space-insensitively, so " OAuth 2.0 " also selects the token
                // request.
                if (dsd.vDataSource_OSchema.ToLower().Trim() == "oauth 2.0")
                {
                    // The token request uses the stored connection string as its address, together
                    // with the client and secret IDs. It is waited on synchronously.
                    strAuth = ODataControlUtils
                        .GetBearerTokenAsync(
                            dsd.vDataSource_ConnectionStrings,
                            dsd.vDataSource_Username,
                            dsd.vDataSource_Password,
                            dsd.vDataSource_ClientID,
                            dsd.vDataSource_SecretID
                        )
                        .GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                string flat = ex.Message;
                // Flattens the inner exception chain. For example, messages "A", "B", "C" from
                // outer to inner become "A -> B -> C".
                for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                    flat += " -> " + e.Message;

                Default.DSUtilLog(
                    $"[DS ERROR: OData OAuth 0024] {dsd.vDataSource_Name}: failed to obtain the token - {flat}",
                    Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName,
                    1,
                    true,
                    DSLog.bDebug_on
                );

                // On failure the method returns "" instead of the username and password, so
                // GetAuthHeaderOData yields no header.
                strAuth = string.Empty;
            }

            // Built once and then reused by every later call. Substring(1) drops the first
            // character of gAppCnstETLVersion.
            if (string.IsNullOrEmpty(RefreshControl.Odata_UserAgent))
            {
                RefreshControl.Odata_UserAgent =
                    $"{DSConstantArea.ETLExecutableName}/{Default.gAppCnstETLVersion.Substring(1)} " +
                    $"({DSInfo.OSGetProductInfo(Environment.OSVersion.Version)}, {DSConstantArea.EnvrmPltfmBits}-bit)";
            }


            return strAuth;
        }

        /// <summary>
        /// Builds the OData Authorization header value from the source's auth schema, compared
        /// trimmed and lower-case, with null treated as "". It returns "Bearer &lt;token&gt;" or
        /// "Basic &lt;base64&gt;", and null whenever no usable credential exists or the schema is
        /// neither value.
        /// </summary>
        public static string GetAuthHeaderOData(DSDatasource dsd)
        {
            switch ((dsd.vDataSource_OSchema ?? "").ToLower().Trim())
            {
                case "oauth 2.0":
                    // In this branch GetAuthInfoOData returns the bearer token, or "" when the
                    // request failed.
                    var bearer = GetAuthInfoOData(dsd);
                    return string.IsNullOrEmpty(bearer) ? null : $"Bearer {bearer}";

                case "basic":
                    var user = (dsd.vDataSource_Username ?? "").Trim();
                    // An empty or missing username gives no header even when a password is set.
                    if (user == string.Empty) return null;

                    var combo = $"{user}:{(dsd.vDataSource_Password ?? "").Trim()}";
                    // UTF-8 bytes of "user:password" in Base64. For example, "user:pw" becomes
                    // "Basic dXNlcjpwdw==".
                    return $"Basic {Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(combo))}";

                default:
                    return null;
            }
        }



        /// <summary>
        /// Opens a new mapping instance and marks the matching protocol and request rows with the
        /// new run ID and this process ID. The instance is created before the key-0 check, so key 0
        /// still creates one but sends no SQL.
        /// </summary>
        private static void CreateMappingRootInstance(DSDatasource dsd)
        {

            // Creates a new instance
            string wNewInstanceMapping_RootI = DSInstanceControl.NewInstance(false);

            wNewInstanceMapping_RootI.Trim();
            // Creates the process-level instance; its ID goes into the @ProcessRunID parameter.
            long processRunID = DSInstanceControl.CreateInstance(false);

            if (dsd.vDataSource_Key == 0)
                return;

            SqlParameter[] p;
            // The format values turn the CASE into COALESCE(ReturnCode,0) > -1. A NULL or
            // non-negative ReturnCode becomes 1, while a negative one such as -3 is kept. The
            // request update also writes '-rd <key>' as RequestCommand and filters on RequestCode
            // 20 taken from the format arguments.
            string createLogSTM = string.Format(@" -- DealingRequest -rd {0}
								UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                    SET ReturnCode = CASE WHEN COALESCE(ReturnCode,{1}) > {2} 
													      THEN {3} 
														  ELSE ReturnCode 
														  END,
										[RefreshRunID] = @RefreshRunID,PID = COALESCE(PID,@Executor_PID)
									From [DealingProtocol] 
										WHERE DataSource_Key = @DataSource_Key AND 
												TRIM([RefreshRunID]) = TRIM(@RefreshRunID);

								UPDATE [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                    SET ReturnCode = CASE WHEN COALESCE(ReturnCode,{4}) > {5} 
														THEN {6} 
														ELSE COALESCE(ReturnCode,{7}) 
													 END ,
										Executor_PID = @Executor_PID,
										[RequestCommand] = '-rd {8}',
										[ReturnCommand] = NULL,
										[Status] = @Status,
										[UpdatedAt]=Getdate() 
									 From [DealingRequest] 
										WHERE TRIM([RequestRunID])=TRIM(@RefreshRunID) AND	
											  RequestCode = {9};",
                dsd.vDataSource_Key, 0, -1, 1, 0, -1, 1,
                1, dsd.vDataSource_Key,
                20
            );
            // int.Parse throws FormatException when the entity key or the process ID string is not
            // numeric, so such values stop the method before the update runs.
            p = new SqlParameter[]
            {
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value= int.Parse(Default.vEntity_Key)},
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID},
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam},
                new SqlParameter("@Executor_PID", SqlDbType.Int) { Value = int.Parse(DSConstantArea.EnvrmProcessID)},
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = wNewInstanceMapping_RootI},
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = processRunID},
                new SqlParameter("@RequestCode", SqlDbType.Int) { Value = 7},
                new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = dsd.vDataSource_Key},
                new SqlParameter("@Enabled", SqlDbType.Int)  { Value = 1},
                new SqlParameter("@Status", SqlDbType.Int)  { Value = 1},
            };

            // Runs both updates in one call, with the shared timeout, logging and retry settings
            // of MetaDataSystem.
            MetaDataSystem.ExecuteNonQuery(createLogSTM, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, p);
        }

        /// <summary>
        /// Returns the cached root when it exists and has at least one table. Otherwise it returns
        /// a new empty root built from the data source settings, which is not stored here. The
        /// cached instance is returned as is, so changes made through it also change the cache.
        /// </summary>
        private static GenericRoot InstantiateGenRoot(DSDatasource dsd)
        {
            GenericRoot root;
            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key) &&
                Default.metadataObj[dsd.vDataSource_Key] != null &&
                Default.metadataObj[dsd.vDataSource_Key].tables != null &&
                Default.metadataObj[dsd.vDataSource_Key].tables.Count > 0)
            {
                root = Default.metadataObj[dsd.vDataSource_Key];
                // Fills a missing user on the shared cached root from the data source, changing
                // the cache entry in place.
                root.user = string.IsNullOrEmpty(root.user) ? dsd.vDataSource_Username : root.user;
            }
            else
            {
                // A new root has no tables, so callers treat every table as missing and read the
                // source. int.Parse throws when Default.vEntity_Key is not numeric.
                root = new GenericRoot
                {
                    tables = new Dictionary<string, DsTable>(),
                    alias = dsd.vDataSource_Name.Trim(),
                    PK = dsd.vDataSource_Key,
                    Entity_Key = int.Parse(Default.vEntity_Key),
                    database = DSToolkit.GetDbNameValue(dsd),
                    isDW = dsd.vDataSource_isDW,
                    user = dsd.vDataSource_Username
                };
            }

            return root;
        }

        /// <summary>
        /// Prepares the statement's working text only once: nothing happens when Work_StatementTemp
        /// is already set. It prefers the stored light statement, derives one from the full SQL
        /// otherwise, and falls back to Work_Statement. It then normalizes spacing around brackets
        /// and rebuilds the control column list from the cleaned text.
        /// </summary>
        public static void SetloadStart(ref DSStatement stmCurr)
        {
            if (string.IsNullOrEmpty(stmCurr.Work_StatementTemp))
            {
                // vStatement_SQLStatement_Light.Trim() == "" => when exist <script_code= "> in the statement
                stmCurr.Work_StatementTemp = string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light;

                // When both the stored and derived light statements are empty,
                // DSCMapping.Work_Statement is expected to fill the working text.
                if (string.IsNullOrEmpty(stmCurr.Work_StatementTemp))
                {
                    DSCMapping.Work_Statement(stmCurr);
                }

                //Clean if statment have double mount blank space 
                while (stmCurr.Work_StatementTemp.Contains("]  ") || stmCurr.Work_StatementTemp.Contains("  ["))
                {
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("]  ", "] ").Replace("  [", " [");
                }

                while (stmCurr.Work_StatementTemp.Contains("] ,") || stmCurr.Work_StatementTemp.Contains(", ["))
                {
                    // Removes the space on either side of commas next to brackets, so column
                    // splitting sees "],[" boundaries.
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("] ,", "],").Replace(", [", ",[");
                }

                // Control columns are cleared before the list is rebuilt from the cleaned text, so
                // stale entries do not survive.
                DSCMapping.ClearCtrlColumn(stmCurr);
                DSCMapping.BuildColumnList(stmCurr.Work_StatementTemp, stmCurr, true); // clean all SQL Statement select columns 
            }
        }
        /// <summary>
        /// Remaps a statement's columns against its source. It sets the load text, works out the
        /// source table name in the shared RefreshControl.TableNameSource, and ensures a connection
        /// string, possibly replacing dsd with the dicDataSource entry. It then prepares the
        /// working statement and retries MappingNativeTable when no columns come back. Every call
        /// in this file passes Remapping true, so the remapping block runs on each of them.
        /// </summary>
        public static void InvokeMappingFromStm(ref DSDatasource dsd, ref DSStatement stmCurr, bool Remapping = true)
        {
            // The load text prefers the stored light statement and otherwise derives one from the
            // full SQL, as SetloadStart does.
            stmCurr.Work_LoadStatement = string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light;

            RefreshControl.TableNameSource = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName, false));
            stmCurr.Work_Ctrl_Remapping = Remapping;
            // Compares bracketed, upper-cased forms. When the load text does not mention the
            // table, SetTableName adjusts the statement and the raw table name is stored
            // unstripped.
            if (!DSToolkitBase.DSBracket(stmCurr.Work_LoadStatement.ToUpper()).Contains(DSToolkitBase.DSBracket(RefreshControl.TableNameSource.ToUpper())))
            {
                DSCMapping.SetTableName(stmCurr);
                RefreshControl.TableNameSource = stmCurr.vStatement_DsTableName;
            }

            // An empty connection string swaps dsd for the shared entry of the statement's data
            // source and mounts its connection string. Because dsd is by ref, the caller sees the
            // replacement.
            if (string.IsNullOrEmpty(dsd.vDataSource_ConnectionStrings))
            {
                dsd = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
                dsd.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(dsd);
            }
            // Copies the connection string to a static shared field before SetloadStart and the
            // mapping calls run.
            DSDatasource.sDataSource_ConnectionStrings = dsd.vDataSource_ConnectionStrings;
            SetloadStart(ref stmCurr);

            // Runs on every remapping request, or when the statement has SQL but no mapped
            // columns.
            if (Remapping || (stmCurr.vStamentColumnsList.Count == 0 &&
                !string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement)))
            {
                Default.DSUtilLog("              *7  Dictionary statement Column (ColumnsList)is null.", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                // A new remapping request to find the field names for this source, this returns the fields for the statement as informed
                bool err = DSCMapping.MappingNativeTable(stmCurr);

                // The work column list is built from whatever the first mapping produced, before
                // any retry.
                DSCMapping.BuildWorkColumnListbyStamentColumnsList(stmCurr);
                if (!err || stmCurr.vStamentColumnsList.Count == 0)
                {
                    // Either branch leaves Work_Ctrl_RemapReset true before the retry.
                    if (!stmCurr.Work_Ctrl_RemapReset)
                    {
                        stmCurr.Work_Ctrl_RemapReset = true;
                    }
                    else
                    {
                        stmCurr.Work_Ctrl_RemapReset = stmCurr.Work_Ctrl_RemapReset = true;
                    }

                    Default.DSUtilLog("              *5  Dictionary statement Column (ColumnsList)is null.", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

                    DSCMapping.MappingNativeTable(stmCurr);
                }
                // err is not reassigned by the retry above. When the first call returned false,
                // this block runs as well, giving a third MappingNativeTable call with both remap
                // flags set.
                if (!err || stmCurr.vStamentColumnsList.Count == 0)
                {
                    stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                    Default.DSUtilLog("              *6  Dictionary statement Column (ColumnsList)is null.", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                    DSCMapping.MappingNativeTable(stmCurr);
                }
            }
        }

        /// <summary>
        /// True only when the source is cached with at least one table and every table has at least
        /// one field. Example: three cached tables where one has 0 fields gives false, which makes
        /// the mount methods read the source again.
        /// </summary>
        public static bool CheckIfDataSourceIsMapped(int vDataSource_Key)
        {
            if (Default.metadataObj.ContainsKey(vDataSource_Key) &&
                Default.metadataObj[vDataSource_Key] != null &&
                Default.metadataObj[vDataSource_Key].tables.Count > 0)
            {
                return Default.metadataObj[vDataSource_Key].tables.All(t => t.Value.fields.Count > 0);
            }

            return false;
        }

        /// <summary>
        /// Cancels the shared token used by AsyncRefreshProcess. Exceptions are logged, not
        /// rethrown; for example, ObjectDisposedException if the token source was already disposed.
        /// </summary>
        public void CancelToken()
        {
            try
            {
                Default.cancelToken?.Cancel();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"[DS ERROR: ERL 267] - {ex.Message}",Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
            }      
        }

        /// <summary>
        /// Runs Default.RefreshProcess on the thread pool. The token only prevents the start when
        /// it is already cancelled; after that, RefreshProcess must observe it itself. Failures,
        /// including TaskCanceledException, are logged. The finally block releases access and
        /// disposes the token source. It then replaces it with a new one so the next run starts
        /// uncancelled.
        /// </summary>
        public async Task AsyncRefreshProcess()
        {
            try
            {
                await Task.Run(() =>
                {
                    Default.RefreshProcess();
                }, Default.cancelToken.Token);
            } catch (Exception ex)
            {
                Default.DSUtilLog($"[DS ERROR: ERL 280] - {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
            } finally
            {
                // Access is released whether the run succeeded, failed or was cancelled.
                RefreshControl.ReleaseAccess_Allowed(0, 0);
                // Dispose comes before the replacement. A CancelToken call in between hits the
                // disposed source and is caught and logged there.
                Default.cancelToken.Dispose();
                Default.cancelToken = new CancellationTokenSource();
            }
        }
        #endregion
        // carried over from DSControlMetaData.cs
        internal delegate void BuildRootTablesMetadata();
    }
}
