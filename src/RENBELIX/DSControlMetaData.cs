using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.Data.SqlClient;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Every member works on the shared static dictionaries and flags in Default, RefreshControl
    /// and DSInstanceControl, so results persist between calls. Only CancelToken and
    /// AsyncRefreshProcess are instance members.
    /// </summary>
    public class DSControlMetaData
    {

        /// <summary>
        /// Has no state to set up; an instance is needed only to call CancelToken and
        /// AsyncRefreshProcess.
        /// </summary>
        public DSControlMetaData() { }

        /// <summary>
        /// Mounting DSRoot from source dataset metadata with condition must be tables
        /// </summary>
        /// <param name="justTables">flag to validate if is only tables or full metadata</param>
        /// <param name="tableName">Table Name</param>

        public static void LoadMetadataObject(bool justTables, string tableName, params int[] pkCurrent)
        {
            // One buffer is shared by every datasource in the loop and passed by ref to each
            // MountGenericRoot call. It is dropped when the method returns.
            string lProcessing = string.Empty;

            // Keys with no entry in Default.dicDataSource are skipped silently, so an empty or
            // unknown key list does nothing. A repeated key mounts the same datasource again.
            foreach (int Cur in pkCurrent)
            {
                if (Default.dicDataSource.ContainsKey(Cur))
                {
                    var dsd = Default.dicDataSource[Cur];

                    // The returned root is ignored; what matters is the cache update in
                    // Default.metadataObj and the datasource written back to Default.dicDataSource
                    // inside MountGenericRoot.
                    DSControlMetaData.MountGenericRoot(ref lProcessing, dsd, justTables, tableName);
                }
            }
        }

        /// <summary>
        /// Same loop as LoadMetadataObject, but each datasource goes through
        /// MountGenericRoot4GSheet. That path has none of MountGenericRoot's run bookkeeping, abort
        /// checks or zLog_ObjectStats progress rows.
        /// </summary>
        public static void LoadGSheetMetadataObject(bool justTables, string tableName, params int[] pkCurrent)
        {
            string lProcessing = string.Empty;
            foreach (int Cur in pkCurrent)
            {
                if (Default.dicDataSource.ContainsKey(Cur))
                {
                    var dsd = Default.dicDataSource[Cur];
                    DSControlMetaData.MountGenericRoot4GSheet(justTables, ref lProcessing, dsd, tableName);
                }
            }
        }

        /// <summary>
        /// Returns the cached root unchanged when the named table already exists with fields.
        /// Otherwise it reads the sheet metadata, serializes it onto dsd and merges it into
        /// Default.metadataObj. forceSendRoot is only forwarded to DSRootToJson.
        /// </summary>
        public static GenericRoot MountGenericRoot4GSheet(bool justTables, ref string lProcessing, DSDatasource dsd, string tableName, bool forceSendRoot = false)
        {
            // Starts from the cached root when it already holds tables, so a table that is already
            // known is found below without contacting the source.
            GenericRoot genRoot = InstantiateGenRoot(dsd);


            // FirstOrDefault over the dictionary yields a default pair when no key matches, so tbl
            // is null for an unknown tableName. An empty tableName gives null too, unless a table
            // is keyed by the empty string.
            var tbl = genRoot.tables.FirstOrDefault(t => t.Key == tableName).Value;

            // When dsd carries stored dictionary metadata and the table is known, the root is
            // rebuilt from dsd's JSON. Right after JsonToDSRoot, genRoot is then taken from
            // Default.metadataObj by key.
            if (!string.IsNullOrEmpty(dsd.vDataSource_DictionaryMetadada) && tbl != null)
            {
                dsd.JsonToDSRoot();
                genRoot = Default.metadataObj[dsd.vDataSource_Key];
            }

            // Fetches when the table is absent, or when a specific table was named and still has
            // no fields. An empty tableName with no match also lands here because tbl is null.
            if (tbl == null || (tableName != "" && tbl.fields.Count == 0))
            {

                // The connection string is rebuilt on every fetch and kept on dsd, which is stored
                // back in Default.dicDataSource below.
                dsd.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(dsd);

                if (!string.IsNullOrEmpty(dsd.vDataSource_ConnectionStrings))
                {
                    // A whole-source read is skipped when every cached table already has fields. A
                    // non-empty tableName always forces the read.
                    if (!CheckIfDataSourceIsMapped(dsd.vDataSource_Key) || tableName != "")
                    {
                        try
                        {

                            // The connection string travels to the sheet reader on the root
                            // object.
                            genRoot.ConnString = dsd.vDataSource_ConnectionStrings;
                            lProcessing += "/n Starting Google Sheets datasource connection...";
                            genRoot = DSCGSheetMetaData.GetGSheetMetaData(genRoot, tableName);
                            // Serialization happens before the cache merge, so dsd holds the
                            // freshly read root even if the merge below falls back to replacing
                            // the whole entry.
                            dsd.DSRootToJson(genRoot, forceSendRoot);

                        }
                        catch (Exception bigE1)
                        {
                            // A failed read is only logged. Execution continues to the cache merge
                            // with the pre-fetch genRoot, because the assignment above never
                            // completed.
                            Default.DSUtilLog(@"[DS ERROR: 7770]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        }

                        // When the key is already cached, only the entry matching tableName is
                        // copied in and other cached tables keep their values. With an empty
                        // tableName the loop finds no match and leaves the cached entry as it was.
                        if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
                        {
                            try
                            {
                                foreach (var tb_key in genRoot.tables.Keys)
                                {
                                    if (tb_key == tableName)
                                    {
                                        // Checking first avoids the ArgumentException that
                                        // Dictionary.Add throws on a key that already exists.
                                        if (Default.metadataObj[dsd.vDataSource_Key].tables.ContainsKey(tb_key))
                                        {
                                            Default.metadataObj[dsd.vDataSource_Key].tables[tb_key] = genRoot.tables[tb_key];
                                        }
                                        else
                                        {
                                            Default.metadataObj[dsd.vDataSource_Key].tables.Add(tb_key, genRoot.tables[tb_key]);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception during the merge, for example a null tables
                                // dictionary on the cached entry, makes the new root replace the
                                // whole cached entry.
                                Default.metadataObj[dsd.vDataSource_Key] = genRoot;

                            }
                        }
                        else
                        {
                            // On the first load for this key, the whole root is stored.
                            Default.metadataObj.Add(dsd.vDataSource_Key, genRoot);
                        }

                        
                    }
                    // dsd is written back whenever a connection string was built, even when the
                    // read was skipped because the source was already fully mapped.
                    Default.dicDataSource[dsd.vDataSource_Key] = dsd;
                }
            }

            // Gives back the cached root, the JSON-restored root or the freshly read one,
            // depending on which branches ran.
            return genRoot;
        }

        /// <summary>
        ///  Mounting DSRoot from source dataset metadata 
        /// </summary>
        /// <param name="justTables">flag to validate if is only tables or full metadata</param>
        /// <param name="tableName">Table Name</param>


        public static GenericRoot MountGenericRoot(ref string lProcessing, DSDatasource dsd, bool justTables, string tableName, bool forceSendRoot = false)
        {
            // Starts from the cached root through InstantiateGenRoot. The rest of the method
            // contacts the source only when the requested table is missing, has no fields, or has
            // no statement.
            var root = InstantiateGenRoot(dsd);
            DateTime _inicio;
            DateTime _fim = DateTime.Now;
            // _inicio is set one second ahead of the start. _fim1 below is also one second ahead
            // of the end, so the two offsets cancel out in the elapsed time.
            _inicio = _fim.AddSeconds(1); ;
            // An abort that was already requested stores the current root in the cache and
            // returns. This happens before any run bookkeeping, progress message or connection
            // attempt.
            if (RefreshControl.IsAbortProcess())
            {
                if (root != null)
                    Default.metadataObj[dsd.vDataSource_Key] = root;
                return root;
            }

            // Registers this mapping run in DealingProtocol and DealingRequest before the cache
            // check, so this database write happens even when the cached root turns out to be
            // complete.
            CreateMappingRootInstance(dsd);

            // The writing device is resolved once. Its name and PK are used by the progress
            // message below and by the zLog_ObjectStats rows.
            if (string.IsNullOrEmpty(DataWarehouse.WritingDeviceName))
                DataWarehouse.ThisDeviceWork();

            DSSocket.MergeObjectControl(DSInstanceControl.RunIDInstance_Old, 4, 1, "-1", "-1",
    $"Connecting to data source {dsd.vDataSource_Name}({dsd.vDataSource_Key})", DSInstanceControl.DSProcessRunID, DataWarehouse.WritingDevicePK);

            // Same lookup as in MountGenericRoot4GSheet: an unmatched or empty name leaves tbl
            // null.
            var tbl = root.tables.FirstOrDefault(t => t.Key == tableName).Value;

            // Because && binds tighter than ||, this reads: table missing, or a named table with
            // no fields, or a table with no statement. tbl.statement is only reached when tbl is
            // non-null. Everything down to the final zLog_ObjectStats delete runs only inside this
            // branch.
            if (tbl == null || (tableName != "" && tbl.fields.Count == 0 || tbl.statement == null))
            {
                Default.DSUtilLog($"              Trying to recover Root from source {dsd.vDataSource_Name}({dsd.vDataSource_Key}) - MountGenericRoot", "",
                    Default.gAppCnstETLProdNam, 40);

                // Stored on dsd here. InvokeMappingFromStm swaps dsd for the dictionary copy only
                // when this string is empty.
                dsd.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(dsd);

                // Sources already flagged Unavailable, or an abort, skip the connection. The
                // progress rows, serialization and write-back further down still run in that case.
                if (!RefreshControl.IsAbortProcess() && dsd.vDataSource_Status != DataSourceStatus.Unavailable)
                {
                    // A Google Sheets source can proceed with only a spreadsheet id and no
                    // connection string.
                    if (!string.IsNullOrEmpty(dsd.vDataSource_ConnectionStrings) || !string.IsNullOrEmpty(dsd.vDataSource_GSpredsheetID))
                    {
                        // forceSendRoot, a source with any table lacking fields, or a named table
                        // each trigger a fresh read. A fully mapped source asked for everything is
                        // left as cached.
                        if (forceSendRoot || !CheckIfDataSourceIsMapped(dsd.vDataSource_Key) || tableName != "")
                        {
                            string ownerOfOject = "";

                            DSStatement stmCurr = null;
                            string tableWithoutSchema = string.Empty;


                            // Schema resolution and the statement lookup happen only for full
                            // metadata loads. With justTables set, stmCurr stays null and every
                            // case below uses the provider's catalog reader.
                            if (!justTables)
                            {
                                // The output schema is resolved once and then kept on dsd. The
                                // lookup uses the trimmed configured schema, or an empty string
                                // when none is set.
                                if (string.IsNullOrEmpty(dsd.vDataSource_Out_Schema))
                                    dsd.vDataSource_Out_Schema =
                                        DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(dsd.vDataSource_Schema)
                                            ? dsd.vDataSource_Schema.ToString().Trim()
                                            : "");

                                ownerOfOject = dsd.vDataSource_Out_Schema;

                                // Strips the schema prefix so the name can match a statement name:
                                // with schema dbo, tableName dbo.Orders gives Orders. Replace
                                // removes every occurrence of "dbo.", not only a leading one.
                                if (tableName != "")
                                    tableWithoutSchema = tableName.Replace(ownerOfOject + ".", "");

                                // Takes the first statement whose name and datasource key both
                                // match. With no match stmCurr is null and the catalog reader is
                                // used.
                                stmCurr = Default.dicStatement.FirstOrDefault(t =>
                                    t.Value.vStatement_Name_Statement == tableWithoutSchema && t.Value.vStatement_DataSource_Key == dsd.vDataSource_Key).Value;
                            }


                            // Readers get the connection through the root, so this is set before
                            // the switch. The ODATA case then appends to it.
                            root.ConnString = dsd.vDataSource_ConnectionStrings;

                            Default.DSUtilLog($"             Connecting to data source {dsd.vDataSource_Name}({dsd.vDataSource_Key})", "_",
                                Default.gAppCnstETLProdNam, 40, true);

                            // Every case has the same shape. When a statement exists, a table was
                            // named, and that table is cached with no fields, columns come from
                            // the statement through InvokeMappingFromStm and
                            // GetTablesFromStatement. Otherwise the provider's catalog reader
                            // replaces root. A type with no case leaves root unchanged and still
                            // reaches the status check below.
                            switch ((DataSource_Type)dsd.vDataSource_TypeID)
                            {
                                case DataSource_Type.MSSQL:
                                    try
                                    {

                                        // A local function lets both branches below share one
                                        // call. It replaces root with whatever the reader returns.
                                        void BuildRootMetadata()
                                        {
                                            root = DSCSqlServerMetaData.GetSQLServerMetaDataLight(root, tableName);
                                        }

                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                // dsd is passed by ref. If it still has no
                                                // connection string, it is replaced by the
                                                // Default.dicDataSource entry for the statement's
                                                // datasource key, and the rest of this method works
                                                // on that object.
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                // Builds the table entry from the mapped statement's
                                                // columns instead of reading the source catalog.
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadata();
                                        }
                                        else
                                            BuildRootMetadata();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // Cancellation is reported as a message and not rethrown,
                                        // so execution continues to the status check after the
                                        // switch.
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        // Errors are logged and turned into a user message without
                                        // rethrowing. Whether the source is then marked
                                        // Unavailable depends only on the ComandResult check after
                                        // the switch.
                                        Default.DSUtilLog(@"[DS ERROR: 7770]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        // MSSQL, ODBC and ODATA report this error with
                                        // SetMessageResult; the other cases use
                                        // MergeMessageResult.
                                        RefreshControl.SetMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);
                                    }

                                    break;
                                case DataSource_Type.ODBC:
                                    try
                                    {

                                        void BuildRootMetadata()
                                        {
                                            root = DSCOdbcMetaData.GetOdbcMetaData(root, tableName);
                                        }


                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadata();
                                        }
                                        else
                                            BuildRootMetadata();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7771]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.SetMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);
                                    }

                                    break;
                                case DataSource_Type.ODATA:
                                    // Builds "user:password" from trimmed values, with a null
                                    // password treated as empty. For example, "sa " and " pw" give
                                    // "sa:pw"; a null or empty username gives an empty string.
                                    string _userNamePassword =
                                        string.IsNullOrEmpty(dsd.vDataSource_Username) ? "" :
                                        dsd.vDataSource_Username.Trim() + ":" + (dsd.vDataSource_Password ?? "").Trim();

                                    // ODATA takes its owner from vDataSource_OSchema, not from the
                                    // output schema resolved above.
                                    string _ownerOfOject = dsd.vDataSource_OSchema;

                                    void BuildRootMetadataODATA()
                                    {
                                        // The OData reader gets credentials, owner and the
                                        // unsafe-download flag, but no table name.
                                        root = DSCODataMetaData.GetODataMetaData(_userNamePassword, _ownerOfOject, root, dsd.vDataSource_AllowUnsafeDownload);
                                    }


                                    try
                                    {

                                        // Points the connection at the service's $metadata
                                        // document before either branch runs. The suffix stays on
                                        // root.ConnString afterwards.
                                        root.ConnString += "/$metadata";
                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);


                                                // Uses the fixed type id 2 here, where the other
                                                // cases pass dsd.vDataSource_TypeID.
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, 2);
                                            }
                                            else
                                                BuildRootMetadataODATA();
                                        }
                                        else
                                            BuildRootMetadataODATA();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7772]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.SetMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);
                                    }

                                    break;
                                case DataSource_Type.EXCEL:
                                    try
                                    {
                                        void BuildRootMetadataExcel()
                                        {
                                            root = DSCSpreadsheetMetadata.GetExcelMetaData(root, tableName);
                                        }


                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadataExcel();
                                        }
                                        else
                                            BuildRootMetadataExcel();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7773]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);
                                    }

                                    break;
                                case DataSource_Type.CSV:
                                    try
                                    {
                                        void BuildRootMetadataCsv()
                                        {
                                            root = DSCCsvTextMetadata.GetCsvTextMetaData(root, tableName);
                                        }

                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadataCsv();
                                        }
                                        else
                                            BuildRootMetadataCsv();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // CSV, ACCESS and POSTGRES append the cancellation text
                                        // directly to ComandResult; the other cases call
                                        // MergeMessageResult.
                                        RefreshControl.ComandResult +=
                                        "|| Process cancelled!";
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7774]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);

                                    }

                                    break;
                                case DataSource_Type.ACCESS:
                                    try
                                    {

                                        // ACCESS sources are read through the same spreadsheet
                                        // reader as EXCEL.
                                        void BuildRootMetadataExcel()
                                        {
                                            root = DSCSpreadsheetMetadata.GetExcelMetaData(root, tableName);
                                        }


                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadataExcel();
                                        }
                                        else
                                            BuildRootMetadataExcel();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.ComandResult +=
                                        "|| Process cancelled!";
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7775]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);
                                    }

                                    break;
                                case DataSource_Type.POSTGRES:
                                    try
                                    {
                                        void BuildRootMetadataPostgres()
                                        {
                                            root = DSCPostgresMetaData.GetPostgresMetaData(root, tableName);
                                        }

                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadataPostgres();
                                        }
                                        else
                                            BuildRootMetadataPostgres();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.ComandResult +=
                                        "|| Process cancelled!";
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7776]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);
                                    }

                                    break;
                                // A GSHEET source reaching this method uses the same sheet reader
                                // as MountGenericRoot4GSheet, but with this path's bookkeeping,
                                // status handling and progress rows.
                                case DataSource_Type.GSHEET:
                                    try
                                    {
                                        void BuildRootMetadataGSHEET()
                                        {
                                            root = DSCGSheetMetaData.GetGSheetMetaData(root, tableName);
                                        }

                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadataGSHEET();
                                        }
                                        else
                                            BuildRootMetadataGSHEET();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7777]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);

                                    }

                                    break;
                                // MYSQL and MARIADB share one case and one reader.
                                case DataSource_Type.MYSQL:
                                case DataSource_Type.MARIADB:
                                    try
                                    {

                                        void BuildRootMetadata()
                                        {
                                            root = DSCMySqlMetaData.GetMySqlMetaData(root, tableName);
                                        }


                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadata();
                                        }
                                        else
                                            BuildRootMetadata();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7778]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);

                                    }

                                    break;
                                case DataSource_Type.ORACLE:
                                    try
                                    {
                                        void BuildRootMetadataOracle()
                                        {
                                            root = DSCOracleMetaData.GetOracleMetaData(root, tableName);
                                        }

                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadataOracle();
                                        }
                                        else
                                            BuildRootMetadataOracle();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7779]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);
                                    }

                                    break;
                                case DataSource_Type.SQLITE:
                                    try
                                    {
                                        void BuildRootMetadataSQLite()
                                        {
                                            root = DSCSQLiteMetadata.GetSQLiteMetaData(root, tableName);
                                        }

                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr);
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                                            }
                                            else
                                                BuildRootMetadataSQLite();
                                        }
                                        else
                                            BuildRootMetadataSQLite();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        RefreshControl.MergeMessageResult("|| Process cancelled!", false);
                                    }
                                    catch (Exception bigE1)
                                    {
                                        Default.DSUtilLog(@"[DS ERROR: 7781]- " + bigE1.Message, Default.GetExceptionInformation(bigE1).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                        RefreshControl.MergeMessageResult(
                                                @$"||DS Error Datasource[7775,{DSToolkitBase.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\n{bigE1.Message}",
                                                false);

                                    }

                                    break;
                            }

                            // Reader messages may contain an <Alias> placeholder, which is
                            // replaced with the datasource name before the status check.
                            if (RefreshControl.ComandResult.Contains("<Alias>"))
                                RefreshControl.SetMessageResult(RefreshControl.ComandResult.Replace("<Alias>", dsd.vDataSource_Name),
                                    false);

                            // Because && binds tighter than ||, an abort alone is enough to take
                            // this branch. Otherwise the branch needs a source not yet flagged
                            // Unavailable whose result text contains either 0303 or 0404.
                            if (RefreshControl.IsAbortProcess() ||
                                dsd.vDataSource_Status != DataSourceStatus.Unavailable &&
                                (RefreshControl.ComandResult.ToString().Contains("0303") ||
                                 RefreshControl.ComandResult.ToString().Contains("0404")))
                            {
                                // This path returns before the cache merge, progress rows,
                                // serialization and write-back to Default.dicDataSource. The
                                // Unavailable flag on this dsd then makes later calls skip the
                                // connection step at the status check above.
                                dsd.vDataSource_Status = DataSourceStatus.Unavailable;
                                dsd.ErrorDictionaryMessage = RefreshControl.ComandResult;
                                ;
                                // Clears the current object markers before sending the failure
                                // through DSSocket.Update with the full result text.
                                RefreshControl.ObjectType = null;
                                RefreshControl.ObjectId = null;

                                DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 10, -1, "0", "0", "", 0, DSConstantArea.EnvrmDeviceKey,
                                    RefreshControl.ComandResult);
                                return root;
                            }
                            else
                                dsd.vDataSource_Status = DataSourceStatus.Connected;



                            // A named table replaces only that entry in the cached root. If root
                            // has no such table, root.tables[tableName] throws
                            // KeyNotFoundException and the catch stores the whole root instead. An
                            // empty tableName replaces the cached entry outright.
                            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
                            {
                                if (tableName != "")
                                {
                                    try
                                    {
                                        Default.metadataObj[dsd.vDataSource_Key].tables[tableName] = root.tables[tableName];
                                    }
                                    catch (Exception)
                                    {
                                        Default.metadataObj[dsd.vDataSource_Key] = root;
                                    }
                                }
                                else
                                    Default.metadataObj[dsd.vDataSource_Key] = root;
                            }
                            else
                                Default.metadataObj.Add(dsd.vDataSource_Key, root);
                        }
                    }
                }

                //Layers Controls To Progress Bar
                List<SqlParameter> db3Params = new List<SqlParameter>();

                // q3 numbers the rows across all batches. This keeps parameter names unique and
                // makes the index column run 1, 2, 3 and so on over every table.
                int q3 = 0;
                // An empty sqlLog marks the start of a batch; the header and the four shared
                // parameters are added at that point.
                string sqlLog = "";
                foreach (var kv in root.tables)
                {

                    if (string.IsNullOrEmpty(sqlLog))
                    {
                        // The parameter list is cleared only when a new batch starts, so the
                        // previous batch's parameters stay in it until the next table arrives.
                        db3Params.Clear();
                        db3Params.Add(new SqlParameter("@RunID_", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old });
                        db3Params.Add(new SqlParameter("@EntityID_", SqlDbType.NVarChar, 200) { Value = DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID) });
                        db3Params.Add(new SqlParameter("@DeviceID_", SqlDbType.VarChar, 200) { Value = DataWarehouse.WritingDeviceName });
                        db3Params.Add(new SqlParameter("@EntityKey_", SqlDbType.NVarChar, 200) { Value = Default.vEntity_Key });

                        // The header declares variables shared by the inserts. The delete of this
                        // process run's earlier progress rows (ObjectID and ObjectType at or below
                        // 0) is emitted only in the first batch, while q3 is still 0.
                        sqlLog = $@"
						Declare @RefreshRunID NVarChar(200) = @RunID_ , 
									@EntityID NVarChar(200) = @EntityID_, 
									@DeviceID NVarChar(200) = @DeviceID_;
                        {(q3 == 0 ? $@"
						Delete [zLog_ObjectStats] 
							From [zLog_ObjectStats] 
								WHERE [ProcessRunID] = {DSInstanceControl.DSProcessRunID} and 
										[ObjectID] <= 0 and  
										[ObjectType] <= 0;" : "")}
						";
                    }

                    q3++;

                    // Each table adds one parameter named after q3; the third table, for example,
                    // binds @ObjectName_3_.
                    db3Params.Add(new SqlParameter($"@ObjectName_{q3}_", SqlDbType.NChar) { Value = kv.Value.name });

                    // Rows are written with step 5, ObjectID and ObjectType 0 and status 1. The
                    // delete at the end of this method removes rows with both ids at or below 0
                    // for this process run, so these rows are cleared again.
                    sqlLog += $@"
						INSERT INTO [zLog_ObjectStats]  
									([ObjectName], 
									[Step],[index], 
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
								   (@ObjectName_{q3}_, 
									5, 
									{q3},
									0,
									0,
									@RefreshRunID,
									{DSInstanceControl.DSProcessRunID},
									@EntityID,
									@EntityKey_,
									@DeviceID,
									{DataWarehouse.WritingDevicePK},
									GETDATE(),
									1);";
                    // A batch is sent once the list exceeds 150 parameters. With 4 shared
                    // parameters plus one per table, that happens at 151, so each full batch
                    // carries 147 tables.
                    if (db3Params.Count > 150)
                    {
                        //Chama Log de processamento
                        MetaDataSystem.ExecuteNonQuery(sqlLog, DSConstantArea.DefaultCommandTimeout, true, true,
                            db3Params.ToArray());

                        // Emptying sqlLog makes the next table start a new header and parameter
                        // list. The batch still open after the loop is sent by the call after it,
                        // with whatever text and parameters remain.
                        sqlLog = "";
                    }
                }


                //Chama Log de processamento
                MetaDataSystem.ExecuteNonQuery(sqlLog, DSConstantArea.DefaultCommandTimeout, true, true, db3Params.ToArray());

                // countItens stays 0 if reading root.tables.Count throws, for example on a null
                // dictionary, because the catch swallows it. The log line then says "No items
                // available".
                int countItens = 0;

                try
                {
                    countItens = root.tables.Count;
                }
                catch
                {
                }

                // Serializes the root onto dsd, forwarding forceSendRoot. dsd is then stored back,
                // so the dictionary keeps its rebuilt connection string, status and JSON.
                dsd.DSRootToJson(root, forceSendRoot);

                Default.dicDataSource[dsd.vDataSource_Key] = dsd;

                //Final do processo
                _fim = DateTime.Now;
                // Both ends carry the same one-second offset, so ts equals the real elapsed time.
                DateTime _fim1 = _fim.AddSeconds(1);
                TimeSpan ts = _fim1.Subtract(_inicio);

                // Hours are padded to four digits and the leading "00" is then dropped. 0 h 2 min
                // 5 s gives [0000:02:05], then [00:02:05]; 12 h gives [0012:...], then [12:...].
                string tempoProcessamento = $"[{ts.Hours:0000}:{ts.Minutes:00}:{ts.Seconds:00}]".Replace("[00", "[");

                Default.DSUtilLog(
                    $"             Data Source ({dsd.vDataSource_Name}) Mapping {(countItens > 0 ? $" with {countItens} items," : " No items available,")}" +
                    $" Total Time: {tempoProcessamento}", "_", Default.gAppCnstETLProdNam, 5, true);

                // The list is cleared because the closing delete takes no parameters. It removes
                // the progress rows this process run inserted above.
                db3Params.Clear();
                //Chama Log de processamento
                MetaDataSystem.ExecuteNonQuery($@"
                        Delete [zLog_ObjectStats] 
                          From [zLog_ObjectStats] 
							WHERE [ProcessRunID] = {DSInstanceControl.DSProcessRunID} and 
									[ObjectID] <= 0 and  
									[ObjectType] <= 0;", DSConstantArea.DefaultCommandTimeout, true, true);
            }

            return root;
        }

        /// <summary>
        /// Opens a new refresh run and a new process instance. It then updates this datasource's
        /// DealingProtocol rows and its DealingRequest row with RequestCode 20 for that run,
        /// stamping this process id and setting ReturnCode and Status.
        /// </summary>
        private static void CreateMappingRootInstance(DSDatasource dsd)
        {

            // The run id is trimmed, and the SQL also trims both sides when matching RefreshRunID
            // and RequestRunID, so padded values still match.
            var refreshRunID = DSInstanceControl.NewInstance();

            refreshRunID = refreshRunID.Trim();

            //Create Instance of this process 2_0 
            long processRunId = DSInstanceControl.CreateInstance();


            // Null or non-negative ReturnCode values become 1 while negative ones are kept: null
            // gives 1, 5 gives 1, -3 stays -3. PID is filled only when it is null, and
            // RequestCommand is set to "-rd" followed by the datasource key. ROWLOCK and UPDLOCK
            // hold update locks on the affected rows for the statement.
            string db3 = $@" -- DealingRequest -rd {dsd.vDataSource_Key}
								UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                    SET ReturnCode = CASE WHEN COALESCE(ReturnCode,0) > -1 THEN 1 else ReturnCode end,
										[RefreshRunID] = @RefreshRunID,PID = COALESCE(PID,@Executor_PID)
									From [DealingProtocol] WHERE DataSource_Key = @DataSource_Key AND TRIM([RefreshRunID]) = TRIM(@RefreshRunID);
								UPDATE [DealingRequest] WITH (ROWLOCK, UPDLOCK)
                                    SET ReturnCode = CASE WHEN COALESCE(ReturnCode,0) > -1 THEN 1 else COALESCE(ReturnCode,1) end ,
										Executor_PID = @Executor_PID,
										[RequestCommand] = '-rd {dsd.vDataSource_Key}',
										[ReturnCommand]=NULL,
										[Status]=@Status,
										[UpdatedAt]=Getdate() 
									 From [DealingRequest] WHERE TRIM([RequestRunID])=TRIM(@RefreshRunID) AND RequestCode = 20;";

            // int.Parse on the entity key and on the process id throws FormatException when either
            // setting is not numeric, before any SQL is sent.
            SqlParameter[] db1Params =
            {
                new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(Default.vEntity_Key)},
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value = Default.vEntity_EntityID},
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) {Value = DSConstantArea.EnvrmFullNam},
                new SqlParameter("@Executor_PID", SqlDbType.Int) {Value = int.Parse(DSConstantArea.EnvrmProcessID)},
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) {Value = refreshRunID},
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = processRunId},
                new SqlParameter("@RequestCode", SqlDbType.Int) {Value = 7},
                new SqlParameter("@DataSource_Key", SqlDbType.Int) {Value = dsd.vDataSource_Key},
                new SqlParameter("@Enabled", SqlDbType.Int) {Value = 1},
                new SqlParameter("@Status", SqlDbType.Int) {Value = 1}
            };
            MetaDataSystem.ExecuteNonQuery(db3, DSConstantArea.DefaultCommandTimeout, true, true, db1Params);
        }

        /// <summary>
        /// Reuses the cached root only when it is non-null and holds at least one table; otherwise
        /// a fresh root with an empty tables dictionary is built. The reused root is the cached
        /// object itself, so later changes made through it also change the cache.
        /// </summary>
        private static GenericRoot InstantiateGenRoot(DSDatasource dsd)
        {
            GenericRoot genRoot;

            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key) && Default.metadataObj[dsd.vDataSource_Key] != null && Default.metadataObj[dsd.vDataSource_Key].tables != null && Default.metadataObj[dsd.vDataSource_Key].tables.Count > 0)
            {
                genRoot = Default.metadataObj[dsd.vDataSource_Key];
                // Fills an empty user from the datasource username without overwriting one that is
                // already set.
                genRoot.user = string.IsNullOrEmpty(genRoot.user) ? dsd.vDataSource_Username : genRoot.user;
            }
            else
            {
                // Entity_Key comes from int.Parse, which throws FormatException when
                // Default.vEntity_Key is not numeric.
                genRoot = new GenericRoot()
                {
                    tables = new Dictionary<string, DsTable>(),
                    alias = dsd.vDataSource_Name,
                    PK = dsd.vDataSource_Key,
                    Entity_Key = int.Parse(Default.vEntity_Key),
                    database = DSToolkit.GetDbNameValue(dsd),
                    isDW = dsd.vDataSource_isDW,
                    user = dsd.vDataSource_Username
                };
            }


            return genRoot;
        }


        /// <summary>
        /// Prepares the working SQL once per statement and does nothing if Work_StatementTemp is
        /// already set. Otherwise it takes the light statement, deriving it when missing, tidies
        /// the spacing around brackets and commas, and rebuilds the control columns and column list
        /// from that text.
        /// </summary>
        public static void SetloadStart(ref DSStatement stmCurr)
        {
            if (string.IsNullOrEmpty(stmCurr.Work_StatementTemp))
            {

                stmCurr.Work_StatementTemp = string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light)
                        ? DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement)
                        : stmCurr.vStatement_SQLStatement_Light;
                // If the first attempt left it empty, the light statement is assigned to
                // Work_StatementTemp, Work_LoadStatement and vStatement_SQLStatement_Light in one
                // chained assignment.
                if (string.IsNullOrEmpty(stmCurr.Work_StatementTemp))
                    stmCurr.Work_StatementTemp = stmCurr.Work_LoadStatement =
                        stmCurr.vStatement_SQLStatement_Light = string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light)
                            ? DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement)
                            : stmCurr.vStatement_SQLStatement_Light;

                // Repeats until no double space touches a bracket. For example, "]" followed by
                // four spaces and "[" becomes "]  [" after one pass and "] [" after the second.
                while (stmCurr.Work_StatementTemp.Contains("]  ") || stmCurr.Work_StatementTemp.Contains("  ["))
                {
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("]  ", "] ").Replace("  [", " [");
                }

                // Then removes the spaces beside commas between bracketed names, so "[a] , [b]"
                // becomes "[a],[b]" in one pass.
                while (stmCurr.Work_StatementTemp.Contains("] ,") || stmCurr.Work_StatementTemp.Contains(", ["))
                {
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("] ,", "],").Replace(", [", ",[");
                }

                // Control columns are cleared first so the column list below is rebuilt only from
                // the normalized text.
                DSCMapping.ClearCtrlColumn(stmCurr);

                DSCMapping.BuildColumnList(stmCurr.Work_StatementTemp, stmCurr, true);
            }
        }

        /// <summary>
        /// Maps a statement's columns. It sets the load statement and table name, makes sure dsd
        /// has a connection string, and prepares the working SQL. It then runs NMappingTable when
        /// Remapping is set (the default) or no columns are known, with up to two further attempts.
        /// </summary>
        public static void InvokeMappingFromStm(ref DSDatasource dsd, ref DSStatement stmCurr, bool Remapping = true)
        {
            stmCurr.Work_LoadStatement = string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light; ;
            // Default.InsTablename is shared state; it holds the unbracketed table name for the
            // mapping calls that follow.
            Default.InsTablename = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName, false));
            stmCurr.Work_Ctrl_Remapping = Remapping;

            // A case-insensitive, bracket-normalized containment test. When the load SQL does not
            // mention the table, SetTableName updates the statement and InsTablename takes the
            // statement's table name.
            if (!DSToolkitBase.DSBracket(stmCurr.Work_LoadStatement.ToUpper()).Contains(DSToolkitBase.DSBracket(Default.InsTablename.ToUpper())))
            {
                DSCMapping.SetTableName(stmCurr);
                Default.InsTablename = stmCurr.vStatement_DsTableName;
            }

            // With no connection string, dsd is replaced by the Default.dicDataSource entry for
            // the statement's key, and the caller's variable changes too because dsd is a ref
            // parameter. A key missing from the dictionary throws KeyNotFoundException.
            if (string.IsNullOrEmpty(dsd.vDataSource_ConnectionStrings))
            {
                dsd = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];

                dsd.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(dsd);
            }

            DSDatasource.sDataSource_ConnectionStrings = dsd.vDataSource_ConnectionStrings;


            // SetloadStart fills Work_StatementTemp only when it is empty, so a statement prepared
            // earlier keeps its working text.
            SetloadStart(ref stmCurr);
            // With Remapping false, mapping is skipped whenever the statement already has columns.
            if (Remapping || stmCurr.vStamentColumnsList.Count == 0)
            {

                Default.DSUtilLog(
                    "              *7  Dictionary statement Column (ColumnsList)is null.", "_",
                    Default.gAppCnstETLProdNam, 39);


                // _success keeps only this first result; the retries below never update it. A
                // first failure therefore runs both retries, whatever their outcome.
                var _success = DSCMapping.NMappingTable(ref stmCurr);

                // The column list is rebuilt from the mapped ColumnsList before the count checks
                // below read it.
                DSCMapping.BuildColumnListbyColumnsList(stmCurr);



                if (!_success || stmCurr.vStamentColumnsList.Count == 0)
                {
                    // Either branch leaves Work_Ctrl_RemapReset true before the second attempt.
                    if (!stmCurr.Work_Ctrl_RemapReset)
                        stmCurr.Work_Ctrl_RemapReset = true;
                    else
                        stmCurr.Work_Ctrl_RemapReset = stmCurr.Work_Ctrl_RemapReset = true;

                    Default.DSUtilLog(
                        "              *5  Dictionary statement Column (ColumnsList)is null.", "_",
                        Default.gAppCnstETLProdNam, 39);


                    DSCMapping.NMappingTable(ref stmCurr);
                }

                if (!_success || stmCurr.vStamentColumnsList.Count == 0)
                {
                    // The third attempt runs with both Work_Ctrl_Remapping and
                    // Work_Ctrl_RemapReset set.
                    stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                    Default.DSUtilLog(
                        "              *6  Dictionary statement Column (ColumnsList)is null.", "_",
                        Default.gAppCnstETLProdNam, 39);


                    DSCMapping.NMappingTable(ref stmCurr);
                }
            }
        }
        /// <summary>
        /// Returns true only when the cached root has at least one table and every table has at
        /// least one field. An unknown key, a null root or an empty tables dictionary returns
        /// false.
        /// </summary>
        public static bool CheckIfDataSourceIsMapped(int vDataSource_Key)
        {
            if (Default.metadataObj.ContainsKey(vDataSource_Key) && Default.metadataObj[vDataSource_Key] != null &&
                Default.metadataObj[vDataSource_Key].tables.Count > 0)
            {
                return Default.metadataObj[vDataSource_Key].tables.All(t => t.Value.fields.Count > 0);
            }

            return false;
        }


        #region asyncFunctions
        public static string ExceptionMessage { get; set; } = string.Empty;

        /// <summary>
        /// Works on the shared Default.cancelToken even though it is an instance method, and a null
        /// source is skipped. Exceptions from Cancel, such as ObjectDisposedException for a
        /// disposed source, are logged and not thrown.
        /// </summary>
        public void CancelToken()
        {
            try
            {
                Default.cancelToken?.Cancel();
            }
            catch (Exception ex1)
            {
                Default.DSUtilLog(@"[DS ERROR: ERL 267] - " + ex1.Message, Default.GetExceptionInformation(ex1).ToString(), Default.gAppCnstETLProdNam, 39);
            }
        }

        /// <summary>
        /// Runs Default.RefreshProcess on the thread pool. The token can only stop the task from
        /// starting, because RefreshProcess itself is not given the token. A cancellation before
        /// start surfaces as TaskCanceledException and is logged with any other error.
        /// </summary>
        public async Task AsyncRefreshProcess()
        {
            try
            {
                //Inicia Thread para processar carga de metadados do DSControl
                await Task.Run(() => { Default.RefreshProcess(); }, Default.cancelToken.Token);

            }
            catch (Exception ex1)
            {
                Default.DSUtilLog(@"[DS ERROR: ERL 280] - " + ex1.Message, Default.GetExceptionInformation(ex1).ToString(), Default.gAppCnstETLProdNam, 39);
            }
            finally
            {
                // The finally block always calls ReleaseAccess_Allowed and replaces the token
                // source. Disposing the old source and creating a new one gives the next run a
                // token that has not been cancelled.
                Default.ReleaseAccess_Allowed(0, DSInstanceControl.RunIDInstance_Old, "");
                Default.cancelToken.Dispose();
                Default.cancelToken = new System.Threading.CancellationTokenSource();
            }


        }
        #endregion

        internal delegate void BuildRootMetadata();

        internal delegate void BuildRootTablesMetadata();
    }
}
