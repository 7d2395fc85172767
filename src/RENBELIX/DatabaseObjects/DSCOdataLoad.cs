/*
 * Reads rows from an OData service page by page and writes them into a staging table in the data
 * warehouse, named after the output table with a "_Temp" suffix. ExecuteBulkCopy builds one
 * request path from the data source base URL, the table name and the query options held in
 * LoadControl.RefreshControl.Odata_Query_Option, which AjustControls assembles and MountControls
 * triggers with a delta filter. It then loops: send a request, parse Atom XML entries or a JSON
 * "value" array into INSERT statements, run them as one transaction, and advance a $skip counter.
 * When the service rejects a request, it retries with sort columns, $select or filters removed.
 * State is shared through LoadControl.RefreshControl (skip counter, page and block limits, EOF
 * flags, row count) and the single DSDataWarehouse.Master_SqlCommand that every batch overwrites,
 * while CountTemps and DS_RowCount recount the staging tables to decide whether block reading
 * should widen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using ds.tools.lib;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Static helpers only; every method reads or writes the shared LoadControl.RefreshControl and
    /// DSDataWarehouse state, so calls from two loads at once would share the same skip counters,
    /// limits and SQL command text.
    /// </summary>
    public class DSCOdataLoad
    {
        /// <summary>
        /// Ten minutes in milliseconds; used by GetEndCharsDate and ConnectOdata, while page
        /// requests inside ExecuteBulkCopy set their own timeout of five times
        /// DSConstantArea.MinutestoMilliseconds.
        /// </summary>
        private const int OdataRequestTimeoutMs = 600_000;
        /// <summary>
        /// Loads one statement's source table. DSBulkCopyConfirm is expected to be 0 on entry: the
        /// parsing blocks only run while it is 0, cancellation or a fatal error sets it to -1, and
        /// a run that ends with no error text sets it to 1. LocalComandResult is a by-value string
        /// used as the error accumulator; it is never returned but is merged into RefreshControl
        /// messages before the method ends. The three *_ColumnCID strings supply extra constant
        /// columns that job type 1 prefixes to every row.
        /// </summary>
        public static void ExecuteBulkCopy(ref RENBELIX.Model.DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            // Counts XML nodes whose processing threw; the rows are dropped, only the first five
            // are logged, and the total is reported in a message after the load.
            int _DiscardedRecords = 0;
            // Set when the prepared path has no $orderby; at the end, a last page that is exactly
            // full with no order in place produces the "missing unique key" message, because
            // unordered $skip paging cannot be trusted to cover every row.
            bool _WithoutOrder = false;
            try
            {
                // Stopped again by every UpdateCommit, so the counter stays off while batches are
                // written.
                DSTimers.RefreshUpdatedLineCounter.Stop();
                DSTimers.LoadPingTableON();
                // The agent string is built once and cached on the shared control, so
                // GetEndCharsDate and ConnectOdata send the same value. It reads as
                // "<executable>/<version without its first character> (<OS product info>,
                // <bits>-bit)".
                if (string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_UserAgent))
                {
                    LoadControl.RefreshControl.Odata_UserAgent = string.Format("{0}/{1} ({2}, {3}-bit)",
                                                    new object[] { DSConstantArea.ETLExecutableName, Default.gAppCnstETLVersion.Substring(1),
                            DSInfo.OSGetProductInfo(Environment.OSVersion.Version), DSConstantArea.EnvrmPltfmBits });
                }
                // True when paging with $skip is in use, which requires a unique key or a prepared
                // query option. Most exit decisions test it: once it is false, the loop stops
                // after the current page instead of asking for the next one.
                bool _Additions_In_Filter = false;
                // Set at the end of a page when one to four page failures have been counted, which
                // makes the loop re-read the same page rather than advance.
                bool _Loading_Page_Failure = false;
                RENBELIX.Model.DSDatasource _DS = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
                // Three separate failure counters: _PageFailures counts failures while reading or
                // writing a page, _CountFalhas counts consecutive failed requests and drives the
                // fallback cascade, and _Retrys counts reconnect attempts after server errors. All
                // three reset to 0 after a successful response or a written page.
                int _PageFailures = 0;
                int _CountFalhas = 0;
                int _Retrys = 0;
                // Minimum time in milliseconds between two page requests; the loop sleeps only for
                // the part of it not already spent.
                int _Pause = _DS.vDataSource_OPause;
                // DV_Rows counts rows parsed from the current response and is compared with the
                // page size to detect the last page; _DV_Rows_i and _Rows_i count entries within
                // the XML stream for flushing.
                long _DV_Rows_i = 0;
                long DV_Rows = 0;
                long _Rows_i = 0;
                // Number of XML entries buffered before an intermediate flush; it starts at 5120
                // and is replaced by _Rows_Page for unpaged reads.
                long _InicBlock = 5120;
                long _Rows_Page = 5120;
                // Page size sent as $top; with paging the skip counter advances by this amount per
                // full page.
                long _LimitRows = LoadControl.RefreshControl.Odata_RowPageLimit;
                // A sentinel text: whenever LocalComandResult equals it exactly it is cleared, so
                // it never counts as a real error in the checks that stop the loop.
                string _Marca_Excecao = "[DS ERROR : 3710] Attention! Failure load this table, check the availability of the data.";
                // "?" marks where the query string starts; many branches test for it to decide
                // whether the next option needs "?" or "&".
                string _Temporary_Query = "?";
                string _Value = string.Empty;
                // Atom feeds wrap each record in an "entry" element and each property in an
                // element whose name starts with "d:", which is how the XML parser tells records
                // and columns apart.
                string _Keyword_Parent = "entry";
                string _Keyword_ColuName = "d:";
                string _Comma = ",";
                string _ColsNs = string.Empty;
                DateTime _CommandTime = DateTime.Now;
                DateTime _ReqClosedTime = DateTime.Now;
                TimeSpan ts1;
                string _Auth = null;
                // Collects the INSERT statements of the current XML page; it is cleared after
                // every flush and whenever a page is restarted.
                StringBuilder _Text_Insert = new StringBuilder(1048576);
                string tempStr = string.Empty;
                // Tracks where the XML reader is: empty before the first entry, "entry" right
                // after an entry starts, or the name of the last "d:" property element, so text
                // nodes know which column they belong to.
                string _Keyword_Parent_num = string.Empty;
                string _CompleteUrl = string.Empty;
                // The path and query string appended to the base URL. Every fallback in the loop
                // rewrites this string, so its content at any iteration reflects all options
                // removed so far.
                string _TableNameInUrl = LoadControl.RefreshControl.TableNameSource;
                string _TempResource = string.Empty;
                string _RequestUrl = string.Empty;
                try
                {
                    // A table name from the loaded metadata replaces the source name in the URL;
                    // the empty catch keeps TableNameSource when the data source or table key is
                    // absent from the metadata.
                    if (Default.metadataObj.Count > 0 && Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key))
                    {
                        _TableNameInUrl = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[LoadControl.RefreshControl.TableNameSource].name;
                    }
                }
                catch { }
                string _FirstLine = string.Empty;
                // Access check called with stage "9" before the first request; the page loop calls
                // it again with "10" for every successful response.
                LoadControl.RefreshControl.CheckAllowed_access(stmCurr.vStatement_Key, stmCurr.vStatement_Name_Statement, stmCurr.TablesAssociates, "9");
                // May be null or empty; every request below only adds the Authorization header
                // when it has a value.
                _Auth = DSControlMetaData.GetAuthHeaderOData(_DS);
                // With no name from metadata or RefreshControl, SetTableName fills the statement's
                // table name, and the result is also written back to TableNameSource so later
                // messages and probes use the same name.
                if (string.IsNullOrEmpty(_TableNameInUrl))
                {
                    DSCMapping.SetTableName(stmCurr);
                    _TableNameInUrl = LoadControl.RefreshControl.TableNameSource = stmCurr.vStatement_DsTableName;
                }
                // The base URL is made to end in "/" so the resource path can be appended
                // directly, for example "…/svc" becomes "…/svc/" and then "…/svc/Orders?$top=5000
                // ".
                _TempResource = _DS.vDataSource_OURL.Trim();
                if (!_TempResource.EndsWith("/"))
                {
                    _TempResource = _TempResource.Trim() + "/";
                }

                // The unique key list is passed through DSUnBracket and trimmed, the form later
                // placed into $orderby and compared with column names.
                stmCurr.Work_LoadUKColumns = DSToolkitBase.DSUnBracket(stmCurr.Work_LoadUKColumns, false).Trim();
                // Starts true; CountTemps sets it false and back to true when the current block
                // has to be widened, and the block check near the end of each page only calls
                // CountTemps while it is true.
                LoadControl.RefreshControl.Odata_atExt = true;
                string _DComando_Filtro = "";
                string _DComando_Filtro_Olny = "";
                // A filter is taken from the statement text, either an OData "$filter=" clause or
                // a SQL WHERE clause, and turned into a "$filter=" option.
                if (LoadControl.RefreshControl.Data_Source_Statement.ToLower().Contains("where") || LoadControl.RefreshControl.Data_Source_Statement.ToLower().Contains("$filter"))
                {
                    if (LoadControl.RefreshControl.Data_Source_Statement.ToLower().Contains("$filter="))
                    {
                        // When the text after "$filter=" equals the whole statement, the first
                        // search found nothing to cut, so a second search uses "&$filter=". Any
                        // "=" left at the start is stripped.
                        _DComando_Filtro = DSCMapping.TruncateAfterWord(LoadControl.RefreshControl.Data_Source_Statement, "$filter=", true).TrimStart('=');
                        if (_DComando_Filtro.ToLower().Trim() == LoadControl.RefreshControl.Data_Source_Statement.ToLower().Trim())
                        {
                            _DComando_Filtro = DSCMapping.TruncateAfterWord(LoadControl.RefreshControl.Data_Source_Statement, "&$filter=", true).TrimStart('=');
                        }
                        if (_DComando_Filtro.Trim().StartsWith("=")) {
                            _DComando_Filtro = _DComando_Filtro.TrimStart('=');
                        }
                    }
                    else {
                        _DComando_Filtro = DSCMapping.TruncateAfterWord(LoadControl.RefreshControl.Data_Source_Statement, "WHERE", true).TrimStart();
                    }
                    // Trailing SQL clauses are cut off so only the condition itself remains, for
                    // example "a = 1 ORDER BY b" keeps "a = 1".
                    _DComando_Filtro = DSCMapping.TruncateBeforeWord(_DComando_Filtro, "UNION");
                    _DComando_Filtro = DSCMapping.TruncateBeforeWord(_DComando_Filtro, "HAVING");
                    _DComando_Filtro = DSCMapping.TruncateBeforeWord(_DComando_Filtro, "GROUP BY");
                    _DComando_Filtro = DSCMapping.TruncateBeforeWord(_DComando_Filtro, "ORDER BY");
                    _DComando_Filtro = DSCMapping.TruncateBeforeWord(_DComando_Filtro, " JOIN");

                    if (!string.IsNullOrEmpty(_DComando_Filtro))
                    {
                        // A bare "=" becomes OData " eq " unless the filter already has ">=", "<="
                        // or "!=". Example: "Status='A'" has "=" but no " =", so it becomes
                        // "Status eq 'A'"; "Qty>=5" is left as it is.
                        if (_DComando_Filtro.Contains("=") && !_DComando_Filtro.Contains(" ="))
                        {
                            _DComando_Filtro = _DComando_Filtro.Replace("==", " = ").Replace("==", " = ").Replace("=  ", "= ");
                            if (!_DComando_Filtro.Contains(">=") & !_DComando_Filtro.Contains("<=") & !_DComando_Filtro.Contains("!="))
                            {
                                _DComando_Filtro = _DComando_Filtro.Replace("=", " eq ");
                            }
                        }
                        // A table name that itself carries " where " is cut at WHERE, since the
                        // filter part now travels as $filter.
                        if (_TableNameInUrl.ToLower().Contains(" where "))
                        {
                            _TableNameInUrl = DSCMapping.TruncateBeforeWord(_TableNameInUrl, "WHERE");
                        }
                        _DComando_Filtro = "$filter=" + _DComando_Filtro;
                    }
                }
                else if (LoadControl.RefreshControl.Data_Source_Statement.ToLower().Contains("$top") && !_TableNameInUrl.Contains("$top"))
                {
                    _DComando_Filtro_Olny = LoadControl.RefreshControl.Data_Source_Statement.Substring(LoadControl.RefreshControl.Data_Source_Statement.LastIndexOf("$top="));
                    if (!_TableNameInUrl.Contains(_Temporary_Query))
                    {
                        _TableNameInUrl = _TableNameInUrl + _Temporary_Query + _DComando_Filtro_Olny + " ";
                    }
                    else {
                        _TableNameInUrl = _TableNameInUrl + "&" + _DComando_Filtro_Olny + " ";
                    }
                }
                // Default page size. Example with _LimitRows 5000: "Orders" becomes
                // "Orders?$top=5000 ". The trailing space is relied on later, when the page size
                // is swapped by replacing "$top=<old> " with "$top=<new> ".
                if (!_TableNameInUrl.Contains("$top"))
                {
                    if (!_TableNameInUrl.Contains(_Temporary_Query))
                    {
                        _TableNameInUrl += string.Format("{0}$top={1} ", _Temporary_Query, _LimitRows);
                    }
                    else
                    {
                        _TableNameInUrl += string.Format("&$top={0} ", _LimitRows);
                    }
                }
                // Records that no sort order was present in the path at this point, which is what
                // the final "missing unique key" warning checks.
                if (!_TableNameInUrl.Contains("$orderby"))
                {
                    if (string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option) || !_TableNameInUrl.Contains("$orderby")) {
                        _WithoutOrder = true;
                    }
                }
                // Paging with $skip is switched on only when there is a unique key to order by or
                // a prepared query option.
                if (!string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns) || !string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option))
                {
                    _Additions_In_Filter = true;
                }
                // The statement filter is appended only when no query option exists, since
                // AjustControls already puts the filter inside Odata_Query_Option. Example:
                // "Orders?$top=5000 " plus "&$filter=Status eq 'A'".
                if (string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option) && !string.IsNullOrEmpty(_DComando_Filtro))
                {
                    if (_TableNameInUrl.Contains("$top"))
                    {
                        _TableNameInUrl = _TableNameInUrl + "&" + _DComando_Filtro;
                    }
                    else
                    {
                        _TableNameInUrl = _TableNameInUrl + _DComando_Filtro;
                    }
                }

                // The query option is joined to the path in one of three ways: after a new "?"
                // when there is none yet, directly when it already starts with "&", or after an
                // added "&" otherwise.
                if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option))
                {
                    if (!_TableNameInUrl.Contains(_Temporary_Query))
                    {
                        _TableNameInUrl = _TableNameInUrl + _Temporary_Query + LoadControl.RefreshControl.Odata_Query_Option;
                    }
                    else if (LoadControl.RefreshControl.Odata_Query_Option.TrimStart().StartsWith("&"))
                    {
                        if (_TableNameInUrl.Contains(_Temporary_Query))
                        {
                            _TableNameInUrl = _TableNameInUrl + LoadControl.RefreshControl.Odata_Query_Option;
                        }
                        else
                        {
                            _TableNameInUrl = _TableNameInUrl + _Temporary_Query + LoadControl.RefreshControl.Odata_Query_Option;
                        }
                    }
                    else
                    {
                        _TableNameInUrl = _TableNameInUrl + "&" + LoadControl.RefreshControl.Odata_Query_Option.Trim();
                    }
                }
                // The complete path goes through DSFilterSQLtoOdata and DSUnBracket once more, so
                // SQL-style syntax that came in with the options is converted before any request.
                _TableNameInUrl = DSToolkitBase.DSUnBracket(DSToolkitBase.DSFilterSQLtoOdata(_TableNameInUrl), false);
                string _ContentType = string.Empty;
                string _ColsV = string.Empty;
                string _Header_Insert = string.Empty;
                string _FullCmand = string.Empty;
                string _ColunmName = string.Empty;
                bool _FirtOutput = false;
                // Job type 1 with extra column definitions: _Header_Insert holds the extra column
                // names and _FullCmand their values. Each name and every " as " is removed from
                // the content, so "1 as [A],2 as [B]" with names "[A],[B]" becomes "1,2". Every
                // XML row then starts from these values.
                if (LoadControl.RefreshControl.Work_JobType == 1 && !string.IsNullOrEmpty(Load_Definition_ColumnCID))
                {
                    _Header_Insert = Load_Name_ColumnCID.TrimEnd(',');
                    _FullCmand = Load_Content_ColumnCID.TrimEnd(',');
                    foreach (string itemColun in _Header_Insert.Split(','))
                    {
                        _FullCmand = _FullCmand.Replace(itemColun, "").Replace(" as ", "");
                    }
                    _FirstLine = _FullCmand;
                    _ColsNs = _Header_Insert;
                    _FirtOutput = true;
                    // Drops and recreates the _Temp staging table with the extra columns followed
                    // by the statement's temp structure; the batch separator splits the drop and
                    // the create into separate batches.
                    DSDataWarehouse.Master_SqlCommand.CommandText = DSDataWarehouse.Master_SqlCommand.CommandText + @"
                            "+ LoadControl.RefreshControl.IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out.ToString()), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                 DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp];" + DSConstantArea.MarksEndBatchBlocks + @"
                            " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out.ToString()), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                 CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp]
                                        (" + Load_Definition_ColumnCID + stmCurr.Work_LoadTempStructure + ");";
                    // If creating the staging table fails, _FirtOutput stays false and JSON rows
                    // are written without the extra column prefix.
                    if (!MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(344), 1600))
                    {
                        _FirtOutput = false;
                    }
                }
                bool _Option1 = true;
                bool _Option2 = true;
                bool _XmlFormat = true;
                bool _VincularUpsert = false;
                string _UpsertConditional = string.Empty;
                // Job type 3 merges each batch through MergeDataCommand; the merge condition is
                // built from the unique key columns when they exist.
                if (LoadControl.RefreshControl.Work_JobType == 3)
                {
                    _VincularUpsert = true;
                    if (!string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns))
                    {
                        _UpsertConditional = LoadControl.RefreshControl.GetUpsert_Conditional(stmCurr);
                    }
                }
                string Result_TimeZone = string.Empty;
                // Result_TimeZone is the suffix added to DateTime literals. With no remembered
                // delta value, it is learned once per data source by probing the service and
                // cached on the data source. Otherwise it comes from the last delta value seen in
                // an earlier page, which the value conversion stores in Default.DSOdt_DTCNT.
                if (string.IsNullOrEmpty(Default.DSOdt_DTCNT))
                {
                    if (_TableNameInUrl.Contains("DateTime'") && string.IsNullOrEmpty(_DS.vDataSource_OdataLoadDSCharOffset))
                    {
                        // First probe: the newest delta value, one row ordered descending, read
                        // with Gettimezonex so the real offset suffix is kept. The ", " to "],["
                        // replacement followed by DSUnBracket turns a multi-column delta list into
                        // a plain comma list.
                        Result_TimeZone = GetEndCharsDate(_TempResource.Trim() + LoadControl.RefreshControl.TableNameSource + "?$top=1&$select=" + DSToolkitBase.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false) + "&$orderby=" + DSToolkitBase.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false) + " desc", _Auth, true, _DS.vDataSource_AllowUnsafeDownload);
                        if (string.IsNullOrEmpty(Result_TimeZone))
                        {
                            // Second probe without ordering, read with Gettimezone, for services
                            // that reject the $orderby on the delta column.
                            Result_TimeZone = GetEndCharsDate(_TempResource.Trim() + LoadControl.RefreshControl.TableNameSource + "?$top=1&$select=" + DSToolkitBase.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false), _Auth, false, _DS.vDataSource_AllowUnsafeDownload);
                        }
                        if (string.IsNullOrEmpty(Result_TimeZone))
                        {
                            // Last probe against a "Currency" entity's LastModifiedDateTime, read
                            // with Gettimezone. If every probe fails, an empty offset is cached.
                            Result_TimeZone = GetEndCharsDate(_TempResource + "Currency?$top=1&$select=LastModifiedDateTime", _Auth, false, _DS.vDataSource_AllowUnsafeDownload);
                        }
                        _DS.vDataSource_OdataLoadDSCharOffset = Result_TimeZone;
                    }
                    Result_TimeZone = _DS.vDataSource_OdataLoadDSCharOffset;
                }
                else {
                    Result_TimeZone = _DS.vDataSource_OdataLoadDSCharOffset = Gettimezonex(Default.DSOdt_DTCNT);
                }
                // Rewrites every DateTime'…' literal into a bare value with the offset appended.
                // Example with offset "Z": "ModDate ge DateTime'2024-01-01T00:00:00'" becomes
                // "ModDate ge 2024-01-01T00:00:00Z". The prefix "DateTime'" is 9 characters, which
                // is why the value starts at l + 9.
                if (_TableNameInUrl.Contains("DateTime'") && !string.IsNullOrEmpty(Result_TimeZone))
                {
                    while (_TableNameInUrl.Contains("DateTime'"))
                    {
                        // Each pass removes one literal's prefix and its closing quote, so the
                        // loop ends once no "DateTime'" remains.
                        int l = _TableNameInUrl.IndexOf("DateTime'");
                        string p4 = _TableNameInUrl.Substring(0, l);
                        string p2 = _TableNameInUrl.Substring(l + 9);
                        l = p2.IndexOf("'");
                        p2 = p2.Substring(0, l) + Result_TimeZone + p2.Substring(l + 1);
                        _TableNameInUrl = p4 + p2;
                    }
                }

                if (LoadControl.RefreshControl.Work_JobType == 2 || LoadControl.RefreshControl.Work_JobType == 3)
                {
                    decimal _CountRows;
                    _CountRows = (decimal)MainConnector.DataWarehouse.ExecuteScalar(@"
                                                    DECLARE @count int = 0;
                                                    Select @count;", DSConstantArea.DefaultCommandTimeoutMinutes);

                    if (_CountRows > 0 && LoadControl.RefreshControl.Odata_ActiveBlockReading)
                    {
                        if (!LoadControl.RefreshControl.Odata_ActiveBlockReading)
                        {
                            _CountRows = (decimal)MainConnector.DataWarehouse.ExecuteScalar(@"
                                            DECLARE @count int = 0;
                                            Select @count;", DSConstantArea.DefaultCommandTimeoutMinutes);

                            if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
                            {
                                int lastLimit = LoadControl.RefreshControl.Odata_RowPageLimit;
                                if (_CountRows >= LoadControl.RefreshControl.Odata_BlockPageLimit)
                                {
                                    _LimitRows = (long)(((double)Math.Ceiling(_CountRows / LoadControl.RefreshControl.Odata_BlockPageLimit) + 1) * _LimitRows);
                                    LoadControl.RefreshControl.Odata_RowPageLimit = (int)_LimitRows;
                                    if (LoadControl.RefreshControl.Odata_RowPageLimit >= LoadControl.RefreshControl.Odata_BlockPageLimit)
                                    {
                                        LoadControl.RefreshControl.Odata_BlockPageLimit = (int)(LoadControl.RefreshControl.Odata_RowPageLimit * 1.1);
                                    }
                                    if (LoadControl.RefreshControl.Delta_ColumnControlValue != "")
                                    {
                                        Default.DSUtilLog(string.Format("{0}: There are more than {1:#,##0} rows where ({2}{3}). Expanding the extraction page to {4:#,##0} rows, block ({5:#,##0} rows).", new object[]{
                                            DSDataWarehouse.TableName_Out, _CountRows, stmCurr.Work_DeltaColumnCntrl,
                                            LoadControl.RefreshControl.Delta_Conditional_Target_Value,
                                            LoadControl.RefreshControl.Odata_RowPageLimit, LoadControl.RefreshControl.Odata_BlockPageLimit}), "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                    }
                                    else
                                    {
                                        LoadControl.RefreshControl.SetMessageResult(Load_Name_ + " - The delta extraction filter requires an Extraction Block expansion from "
                                            + LoadControl.RefreshControl.Odata_RowPageLimit.ToString("#,##0") + " to " + _LimitRows.ToString("#,##0") + " rows.", false);
                                    }
                                    _TableNameInUrl = _TableNameInUrl.Replace("$top=" + lastLimit.ToString().Trim() + " ", "$top=" + _LimitRows.ToString().Trim() + " ");
                                    _TableNameInUrl = _TableNameInUrl.Replace("$top=" + lastLimit.ToString().Trim() + "&", "$top=" + _LimitRows.ToString().Trim() + "&");
                                }
                            }
                            else
                            {
                                LoadControl.RefreshControl.Odata_BlockLimit = LoadControl.RefreshControl.Odata_DefaultBlockLimit;
                            }
                        }
                        else if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
                        {
                            LoadControl.RefreshControl.Odata_BlockLimit = LoadControl.RefreshControl.Odata_DefaultBlockLimit;
                        }
                    }
                }

                // Makes the "OData V3 - XML Load" or "V4 - JSON Load" notice appear only for the
                // first response, and only on loads without a delta value.
                bool bFirstLoad = true;
                _Retrys = 0;
                LoadControl.RefreshControl.Clear_Garbage_Collector();
                // One iteration per HTTP request. The loop only ends through break: on
                // cancellation, a fatal error, a short last page, a finished block, or a load
                // without paging after its single page.
                while (true)
                {
                    // After a failure, the UI task line shows which retry is running.
                    if (_CountFalhas > 0)
                    {
                        LoadControl.RefreshUIDisplay.DSTskEvCpLine = string.Format("         Retry #{0} - {1}", _CountFalhas, Load_Name_);
                    }
                    try {
                        // Cancellation is checked before each request; a cancelled load leaves the
                        // loop with DSBulkCopyConfirm -1.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    } catch { DSBulkCopyConfirm = -1; break; }

                    try
                    {
                        _CompleteUrl = _TableNameInUrl;
                        // With neither a unique key nor a delta column, the request uses the
                        // prepared path as it is, or the metadata or source name when that path is
                        // empty. Paging and the skip probe are switched off, so only one page is
                        // read.
                        if (string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns) && string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl))
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(_CompleteUrl) && Default.metadataObj.Count > 0 && Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key))
                                {
                                    _CompleteUrl = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[LoadControl.RefreshControl.TableNameSource].name;
                                }
                            }
                            catch (Exception)
                            {
                                _CompleteUrl = LoadControl.RefreshControl.TableNameSource;
                            }
                            _Option1 = false;
                            _Additions_In_Filter = false;
                        }
                        else if (_Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter > 0)
                        {
                            if (_XmlFormat)
                            {
                                _CompleteUrl = _CompleteUrl.Replace(_Temporary_Query + "$top", _Temporary_Query + "$skip=" + LoadControl.RefreshControl.Odata_SkipCounter.ToString().Trim() + "&$top");
                            }
                            else if (_CompleteUrl.Contains(_Temporary_Query + "$top"))
                            {
                                _CompleteUrl = _CompleteUrl.Replace(_Temporary_Query + "$top", _Temporary_Query + "$skip=" + LoadControl.RefreshControl.Odata_SkipCounter.ToString().Trim() + "&$top");
                            }
                            else
                            {
                                _CompleteUrl = _CompleteUrl.Replace("&$top", "&$skip=" + LoadControl.RefreshControl.Odata_SkipCounter.ToString().Trim() + " &$top");
                            }
                        }
                        // Full request URL; kept so error messages and logs can show the exact
                        // request that failed.
                        _RequestUrl = _TempResource + _CompleteUrl;
                        HttpWebRequest _Url = null;
                        WebResponse response = null;
                        try
                        {
                            try {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            } catch { DSBulkCopyConfirm = -1; break; }

                            bool _SortAllowed = false;
                            // A probe sent once, the first time paging is active. It asks for a
                            // single row with "$skip=1&$top=1", keeping only the $orderby part of
                            // the real path, to see whether the service accepts $skip and which
                            // format it answers in.
                            if (_Option1 & _Additions_In_Filter)
                            {
                                _Option1 = false;
                                // The query string is cut off first, so only the resource path
                                // remains before the probe options are added.
                                string tmpUri = _RequestUrl;
                                try {
                                    if (tmpUri.Contains(_Temporary_Query)) {
                                        tmpUri = tmpUri.Substring(0, tmpUri.IndexOf(_Temporary_Query));
                                    }
                                    if (tmpUri.Contains("$top=" + _LimitRows.ToString()))
                                    {
                                        tmpUri = tmpUri.Replace("$top=" + _LimitRows.ToString(), "$skip=1&$top=1");
                                    }
                                    else
                                    {
                                        if (tmpUri.Contains("$top=")) {
                                            tmpUri = tmpUri.Substring(0, tmpUri.IndexOf("$top="));
                                        }
                                        if (tmpUri.Contains(_Temporary_Query)) {
                                            tmpUri = tmpUri + "&$skip=1&$top=1";
                                        }
                                        else {
                                            tmpUri = tmpUri + _Temporary_Query + "$skip=1&$top=1";
                                        }
                                    }
                                    // The probe keeps the same sort as the real request, so a
                                    // rejected $orderby fails here before any data is read.
                                    if (_TableNameInUrl.Contains("&$orderby=") && !tmpUri.Contains("&$orderby=")) {
                                        tmpUri = tmpUri + _TableNameInUrl.Substring(_TableNameInUrl.IndexOf("&$orderby="));
                                    }
                                    // KeepAlive is off for every request in this file, so each
                                    // page opens a new connection.
                                    _Url = (HttpWebRequest)WebRequest.Create(tmpUri);
                                    _Url.KeepAlive = false;
                                    if (!string.IsNullOrEmpty(_Auth)) {
                                        _Url.Headers["Authorization"] = _Auth;
                                    }
                                    _Url.UserAgent = LoadControl.RefreshControl.Odata_UserAgent;
                                    DateTime _CommandTimeX = DateTime.Now;
                                    // A successful probe is only logged with its duration; its
                                    // body is never read.
                                    response = GetResponseSafely(_Url, _DS.vDataSource_AllowUnsafeDownload);
                                    DSSocket.LineTracker(string.Format("       Skip Test {0}  \r\n"
                                        + @"                                                                        {1:#,##0}ms"
                                        , _Url.Address, DateTime.Now.Subtract(_CommandTimeX).TotalMilliseconds), DSToolkitBase.LineNumber(553));
                                    _ContentType = response.Headers["Content-Type"].ToString().ToUpper();
                                    // An XML answer to the probe when the path has no explicit
                                    // $orderby switches to skip mode. The query part is cut off
                                    // the path from "?$top" on and paging stops, so the next
                                    // iteration reads the plain resource.
                                    if (_Additions_In_Filter && _ContentType.Contains("XML") && !_TableNameInUrl.Contains("&$orderby="))
                                    {
                                        LoadControl.RefreshControl.Odata_ActiveSkipMode = true;
                                        _ColsV = string.Empty;
                                        _Additions_In_Filter = false;
                                        _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.IndexOf("?$top"));
                                    }
                                    // The probe's response is closed, and continue sends the real
                                    // request in the next iteration.
                                    response.Close();
                                    continue;
                                }
                                catch (WebException exc) when (_Retrys > 2)
                                {
                                    // Builds the error text from the OData error body: the
                                    // "message" element and the nested "innererror" message, both
                                    // in the data-services metadata namespace, are appended to the
                                    // WebException message.
                                    string errorMessage = string.Format("Odata[0099.{0}]|| {1}", DSToolkitBase.LineNumber(591), exc.Message);
                                    if (exc.Response != null)
                                    {
                                        using (HttpWebResponse httpResponse = (HttpWebResponse)exc.Response)
                                        using (StreamReader errReader = new StreamReader(httpResponse.GetResponseStream()))
                                        {
                                            // The error body is parsed as XML; a JSON or empty
                                            // body makes XDocument.Parse throw inside this catch,
                                            // so that exception leaves this catch and is handled
                                            // by the catch that encloses the loop.
                                            XDocument errorDoc = XDocument.Parse(errReader.ReadToEnd());
                                            XNamespace ns = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
                                            string message = errorDoc.Root.Element(ns + "message")?.Value;
                                            string innerMessage = errorDoc.Root.Element(ns + "innererror")?.Element(ns + "message")?.Value;
                                            errorMessage = string.Format("Odata[0099.{0}]|| {1}{2}{3}{4}{5}", DSToolkitBase.LineNumber(585), exc.Message, DSConstantArea.gAppCstLineBreak, message, DSConstantArea.gAppCstLineBreak, innerMessage);
                                        }
                                    }
                                    LocalComandResult = LocalComandResult + errorMessage + "\r\n                                                    " + _RequestUrl;
                                    DSBulkCopyConfirm = -1;
                                    break;
                                }
                                catch (System.Security.SecurityException) { _SortAllowed = true; }
                                catch (InvalidCastException) { _SortAllowed = true; }
                                catch (ArgumentNullException) { _SortAllowed = true; }
                                catch (Exception exc)
                                {
                                    // Failures whose message mentions a remote server, 401 or 500
                                    // and also "serv" get up to two reconnects. The wait is (5 −
                                    // _CountFalhas) × DefaultTimeThreadSleep, so with no earlier
                                    // failures it is five units. After two attempts the load stops
                                    // with an Odata[0100] message.
                                    if (exc.Message.Contains("remot") || exc.Message.Contains("401") || exc.Message.Contains("500"))
                                    {
                                        if (exc.Message.Contains("serv"))
                                        {
                                            if (_Retrys < 2)
                                            {
                                                _Retrys++;
                                                string _DsOldTskLive = LoadControl.RefreshUIDisplay.DSTskEvCpLine;
                                                LoadControl.RefreshUIDisplay.DSTskEvCpLine = string.Format("{0}, Reestablishing the connection #{1}", LoadControl.RefreshUIDisplay.DSTskEvCpLine, _Retrys);
                                                // The UI line is changed for the wait and restored
                                                // afterwards, so the reconnect notice does not stay
                                                // on screen.
                                                System.Threading.Thread.Sleep(5 * DSConstantArea.DefaultTimeThreadSleep - _CountFalhas * DSConstantArea.DefaultTimeThreadSleep);
                                                LoadControl.RefreshUIDisplay.DSTskEvCpLine = _DsOldTskLive;
                                                continue;
                                            }
                                            LocalComandResult += string.Format("Odata[0100.{0}]|| - {1}{2}", DSToolkitBase.LineNumber(639), DSConstantArea.gAppCstLineBreak, exc.Message);
                                            DSBulkCopyConfirm = -1;
                                            break;
                                        }
                                    }
                                    // While nothing has been read yet, the last comma-separated
                                    // part of the path is dropped and the request retried.
                                    // Example: "…&$orderby=A,B,C" becomes "…&$orderby=A,B". This
                                    // narrows the sort one column at a time.
                                    if (_CountFalhas < 2 && _TableNameInUrl.Contains("$orderby") && _TableNameInUrl.Contains(",") && Default.DSStringOccur(_TableNameInUrl, ",") >= 1 && DV_Rows == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0)
                                    {
                                        _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(","));
                                        _CountFalhas = 0;
                                        continue;
                                    }
                                    Default.DSUtilLog("            *==> " + tmpUri + ", " + DSDataWarehouse.TableName_Out + " failed command." + exc.Message, "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                    // When the path still carries "?$top", the probe failure
                                    // changes the strategy: with a query option the load switches
                                    // to skip mode, otherwise the whole query is dropped and
                                    // paging stops.
                                    if (_TableNameInUrl.Contains("?$top"))
                                    {
                                        if (LoadControl.RefreshControl.Odata_Query_Option != "")
                                        {
                                            // For a delta load still on its first page, the block
                                            // is limited to a single block and the path is rebuilt
                                            // as "<path>?$top=<BlockPageLimit> " followed by the
                                            // part of the path from the query option's first five
                                            // characters on.
                                            if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value) && LoadControl.RefreshControl.Odata_SkipCounter == 0)
                                            {
                                                LoadControl.RefreshControl.Odata_BlockLimit = 1;
                                                _TableNameInUrl = string.Format("{0}{1}$top={2} {3}", _TableNameInUrl.Substring(0, _TableNameInUrl.IndexOf("?$top")), _Temporary_Query,
                                                    LoadControl.RefreshControl.Odata_BlockPageLimit, _TableNameInUrl.Substring(_TableNameInUrl.IndexOf(LoadControl.RefreshControl.Odata_Query_Option.Substring(0, 5))));
                                            }
                                            LoadControl.RefreshControl.Odata_ActiveSkipMode = true;
                                            _ColsV = string.Empty;
                                        }
                                        else
                                        {
                                            _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.IndexOf("?$top"));
                                            _Additions_In_Filter = false;
                                        }
                                    }
                                    // Every other probe failure retries the loop with whatever the
                                    // branches above changed.
                                    continue;
                                }
                            }
                            // _SortAllowed is set only by the probe's SecurityException,
                            // InvalidCastException and ArgumentNullException handlers; when it is
                            // set, this iteration does not send the main request.
                            if (!_SortAllowed)
                            {
                                try {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                } catch { DSBulkCopyConfirm = -1; break; }
                                _Url = (HttpWebRequest)WebRequest.Create(_RequestUrl);
                                // The main request uses five times
                                // DSConstantArea.MinutestoMilliseconds as its timeout.
                                _Url.Timeout = 5 * DSConstantArea.MinutestoMilliseconds;
                                _Url.KeepAlive = false;
                                if (!string.IsNullOrEmpty(_Auth)) {
                                    _Url.Headers["Authorization"] = _Auth;
                                }
                                _Url.UserAgent = LoadControl.RefreshControl.Odata_UserAgent;
                                try {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                } catch { DSBulkCopyConfirm = -1; break; }
                                DateTime _Timer = DateTime.Now;
                                // Every request in this file goes through GetResponseSafely, which
                                // applies the data source's download setting before sending.
                                response = GetResponseSafely(_Url, _DS.vDataSource_AllowUnsafeDownload);

                                DSSocket.LineTracker(string.Format("      {0}  \r\n                                                                   Response: {1:#,##0}ms"
                                    , _Url.Address, DateTime.Now.Subtract(_Timer).TotalMilliseconds), DSToolkitBase.LineNumber(700));
                                // The response's Content-Type decides the parser: anything not
                                // containing XML or HTML is read as JSON.
                                _ContentType = response.Headers["Content-Type"].ToString().ToUpper();
                                if (_XmlFormat && !_ContentType.Contains("XML") && !_ContentType.Contains("HTML"))
                                {
                                    _XmlFormat = false;
                                }
                                // A JSON answer for a load without paging or ordering, outside job
                                // types 2 and 3, ends the loop when an earlier request in this
                                // load already failed.
                                if (!_XmlFormat && !_Additions_In_Filter && !_TableNameInUrl.Contains("$orderby")
                                    && LoadControl.RefreshControl.Work_JobType != 2 && LoadControl.RefreshControl.Work_JobType != 3 && _CountFalhas > 0)
                                {
                                    break;
                                }
                            }
                            // First-page check that the requested sort still stands: the text
                            // after the last "=" of the query option must still appear in the URL.
                            // Example: option "&$orderby=Id,Line" gives "Id,Line"; if fallbacks
                            // cut the URL to "$orderby=Id", a warning is logged and the load stops
                            // instead of reading with an altered order.
                            if (LoadControl.RefreshControl.DSBulkCopy_RowCount == 0 && !string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option) && _TableNameInUrl.Contains("$orderby") && !DSToolkitBase.DSUnBracket(_RequestUrl, false).Replace(" ", "")
                                .Contains(DSToolkitBase.DSUnBracket(LoadControl.RefreshControl.Odata_Query_Option.Substring(LoadControl.RefreshControl.Odata_Query_Option.LastIndexOf("=") + 1), false).Replace(" ", "")))
                            {
                                Default.DSUtilLog("            *==> " + _RequestUrl + ", " + DSDataWarehouse.TableName_Out + " failed command.\r\nPlease check the (" + LoadControl.RefreshControl.Odata_Query_Option.Substring(LoadControl.RefreshControl.Odata_Query_Option.LastIndexOf("=") + 1) + ") sorting, as the mechanism at the source is reporting indexing problems. Verify the physical existence of the fields or their sequence.", "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                Default.DSUtilLog(string.Format("[Warning :  {0}] [{1}].[{2}] The requested sorting method could not be used.\r\n[DS ERROR: DW404,{3} Odata] || Please check the ({4}) sorting, as the mechanism at the source is reporting indexing problems. Verify the physical existence of the fields or their sequence."
                                    , DSToolkitBase.LineNumber(739), DSDataWarehouse.TableSchemaName_Out, DSDataWarehouse.TableName_Out, DSToolkitBase.LineNumber(740), LoadControl.RefreshControl.Odata_Query_Option.Substring(LoadControl.RefreshControl.Odata_Query_Option.LastIndexOf("=") + 1)), "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                                break;
                            }
                            // Switching from XML to JSON: DateTime literals are rewritten to bare
                            // values with the offset, a $select of the control columns is added
                            // before $top, and the request is repeated. Example: columns Id and
                            // Name give "$select=Id,Name".
                            if (_XmlFormat && !_ContentType.Contains("XML") && !_ContentType.Contains("HTML"))
                            {
                                _XmlFormat = false;
                                while (_TableNameInUrl.Contains("DateTime'"))
                                {
                                    int l = _TableNameInUrl.IndexOf("DateTime'");
                                    string p4 = _TableNameInUrl.Substring(0, l);
                                    string p2 = _TableNameInUrl.Substring(l + 9);
                                    l = p2.IndexOf("'");
                                    p2 = p2.Substring(0, l) + Result_TimeZone + p2.Substring(l + 1);
                                    _TableNameInUrl = p4 + p2;
                                }
                                if (_TableNameInUrl.Contains("?$top"))
                                {
                                    foreach (string item in stmCurr.Work_CtrlColumnName)
                                    {
                                        _ColsV = _ColsV + "," + item;
                                    }
                                    // Substring(1) drops the leading comma, since every column was
                                    // added as ",<name>".
                                    _ColsV = "$select=" + _ColsV.Substring(1);
                                    _TableNameInUrl = _TableNameInUrl.Replace(_Temporary_Query + "$top", _Temporary_Query + _ColsV + "&$top");
                                }
                                if (!_XmlFormat)
                                {
                                    response.Close();
                                    continue;
                                }
                            }

                            // Paged loads wait out the rest of the pause. Example: _Pause 1000 ms
                            // and 300 ms elapsed means a 700 ms sleep; 50 ms or less elapsed means
                            // no sleep.
                            if (_Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter > 0)
                            {
                                _ReqClosedTime = DateTime.Now;
                                ts1 = _ReqClosedTime.Subtract(_CommandTime);
                                if (ts1.TotalMilliseconds < _Pause && ts1.TotalMilliseconds > 50)
                                {
                                    System.Threading.Thread.Sleep(_Pause - (int)ts1.TotalMilliseconds);

                                    DSSocket.LineTracker(string.Format(" Pause between extracted blocks in millisecs {0}ms", _Pause - (int)ts1.TotalMilliseconds), DSToolkitBase.LineNumber(791));
                                }
                            }
                        }
                        catch (WebException exc) when (_Retrys > 2)
                        {
                            // Same OData error-body handling as for the probe, for failures of the
                            // main request.
                            string errorMessage = string.Format("Odata[0099.{0}]|| {1}", DSToolkitBase.LineNumber(820), exc.Message);
                            if (exc.Response != null)
                            {
                                using (HttpWebResponse httpResponse = (HttpWebResponse)exc.Response)
                                using (StreamReader errReader = new StreamReader(httpResponse.GetResponseStream()))
                                {
                                    XDocument errorDoc = XDocument.Parse(errReader.ReadToEnd());
                                    XNamespace ns = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
                                    string message = errorDoc.Root.Element(ns + "message")?.Value;
                                    string innerMessage = errorDoc.Root.Element(ns + "innererror")?.Element(ns + "message")?.Value;
                                    errorMessage = string.Format("Odata[0099.{0}]|| {1}{2}{3}{4}{5}", DSToolkitBase.LineNumber(814), exc.Message, DSConstantArea.gAppCstLineBreak, message, DSConstantArea.gAppCstLineBreak, innerMessage);
                                }
                            }
                            LocalComandResult = LocalComandResult + errorMessage + "\r\n                                                    " + _RequestUrl;
                            DSBulkCopyConfirm = -1;
                            break;
                        }
                        catch (Exception exc)
                        {
                            // A failed main request goes through a cascade of fallbacks, each
                            // ending in continue or break: server reconnects, dropping $select,
                            // stopping on TLS errors, narrowing or removing $orderby, rewriting
                            // DateTime literals, forcing EOF, and finally giving up.
                            if (exc.Message.Contains("remot") || exc.Message.Contains("500") || exc.Message.Contains("401"))
                            {
                                if (exc.Message.Contains("serv"))
                                {
                                    if (_Retrys < 2)
                                    {
                                        _Retrys++;
                                        string _DsOldTskLive = LoadControl.RefreshUIDisplay.DSTskEvCpLine;
                                        LoadControl.RefreshUIDisplay.DSTskEvCpLine = string.Format("{0}, Reestablishing the connection #{1}", LoadControl.RefreshUIDisplay.DSTskEvCpLine, _Retrys);
                                        // Same reconnect wait as the probe, at most two attempts
                                        // before stopping with an Odata[0100] message.
                                        System.Threading.Thread.Sleep(5 * DSConstantArea.DefaultTimeThreadSleep - _CountFalhas * DSConstantArea.DefaultTimeThreadSleep);
                                        LoadControl.RefreshUIDisplay.DSTskEvCpLine = _DsOldTskLive;
                                        continue;
                                    }
                                    LocalComandResult += string.Format("Odata[0100.{0}]|| - The contents of table {1} is not available at the moment.{2}{3}", DSToolkitBase.LineNumber(848), LoadControl.RefreshControl.TableNameSource, DSConstantArea.gAppCstLineBreak, exc.Message);
                                    DSBulkCopyConfirm = -1;
                                    break;
                                }
                            }
                            Default.DSUtilLog("            *==> " + _RequestUrl + ", " + DSDataWarehouse.TableName_Out + " failed command." + exc.Message + "\r\n                                    ", "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                            // Counts consecutive failed requests; several rules below only apply
                            // on the first failure or after two or three.
                            _CountFalhas++;
                            // A JSON request that carried the added $select is retried without it,
                            // and the $select text is forgotten so it is not added again.
                            if (!_XmlFormat && !string.IsNullOrEmpty(_ColsV))
                            {
                                if (_TableNameInUrl.Contains(_Temporary_Query + _ColsV))
                                {
                                    _TableNameInUrl = _TableNameInUrl.Replace(_Temporary_Query + _ColsV + "&$top", _Temporary_Query + "$top");
                                    _ColsV = string.Empty;
                                }
                                continue;
                            }
                            // TLS handshake failures cannot be helped by changing the query, so
                            // the load stops with an Odata[0498] message. Single quotes in the
                            // exception text are turned into double quotes.
                            if (exc.Message.Contains("SSL/TLS"))
                            {
                                LocalComandResult = "||Odata[0498] - table '" + LoadControl.RefreshControl.TableNameSource + "' : " + exc.Message.Replace("'", "\"");
                                DSBulkCopyConfirm = -1;
                                break;
                            }
                            // On the first failure, a 500 or a timeout with a multi-column order
                            // drops the last sort column, as long as nothing has been read yet.
                            if (_CountFalhas == 1 && _TableNameInUrl.Contains("$orderby") && _TableNameInUrl.Contains(","))
                            {
                                if (exc.Message.Contains("500") || exc.Message.ToLower().Contains("timed out"))
                                {
                                    if (DV_Rows == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0)
                                    {
                                        _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(","));
                                        _CountFalhas = 0;
                                        continue;
                                    }
                                }
                            }
                            // A 400 answer means the service rejected the query. For job types 1
                            // and 4 the whole $orderby is removed, trying the "&$orderby", then
                            // "?$orderby", then bare "$orderby" forms.
                            if (exc.Message.Contains("400"))
                            {
                                if (LoadControl.RefreshControl.Work_JobType == 1 || LoadControl.RefreshControl.Work_JobType == 4)
                                {
                                    if (_TableNameInUrl.Contains("$orderby"))
                                    {
                                        _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf("&$orderby"));
                                        if (_TableNameInUrl.Contains("$orderby"))
                                        {
                                            _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf("?$orderby"));
                                        }
                                        if (_TableNameInUrl.Contains("$orderby"))
                                        {
                                            _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf("$orderby"));
                                        }
                                        continue;
                                    }
                                }
                                // Otherwise, on the first 400 failure the last comma-separated
                                // part is dropped while nothing has been loaded yet.
                                if (_CountFalhas == 1 && _TableNameInUrl.Contains("$orderby") && _TableNameInUrl.Contains(",") && Default.DSStringOccur(_TableNameInUrl, ",") >= 1 && DV_Rows == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0)
                                {
                                    _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(","));
                                    _CountFalhas = 0;
                                    continue;
                                }
                                // A first 400 failure with DateTime literals still in the path
                                // rewrites them to bare values with the offset and retries.
                                if (_CountFalhas == 1 && _TableNameInUrl.Contains("DateTime'"))
                                {
                                    while (_TableNameInUrl.Contains("DateTime'"))
                                    {
                                        int l = _TableNameInUrl.IndexOf("DateTime'");
                                        string p4 = _TableNameInUrl.Substring(0, l);
                                        string p2 = _TableNameInUrl.Substring(l + 9);
                                        l = p2.IndexOf("'");
                                        p2 = p2.Substring(0, l) + Result_TimeZone + p2.Substring(l + 1);
                                        _TableNameInUrl = p4 + p2;
                                    }
                                    continue;
                                }
                                // Any further 400 failure before the first row drops one more
                                // trailing comma-separated part.
                                if (DV_Rows == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0 && _TableNameInUrl.Contains("$orderby") && _TableNameInUrl.Contains(","))
                                {
                                    _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(","));
                                    continue;
                                }
                            }
                            // In skip mode, a repeated 500 with ordering when _Temp2 already holds
                            // rows ends reading with a logical EOF, so the load continues with the
                            // rows it has instead of failing.
                            if (_CountFalhas > 2 && LoadControl.RefreshControl.Odata_ActiveSkipMode && exc.Message.Contains("500") && _TableNameInUrl.Contains("$orderby"))
                            {
                                string _SchemaName = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out.ToString(), false);
                                if (MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", _SchemaName, true) > 0)
                                {
                                    Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", Inability to read more rows in this table, forcing a logical EOF, to continue with controlled load.", exc.Message, DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                    LoadControl.RefreshControl.Odata_ActiveBlockReading = false;
                                    LoadControl.RefreshControl.Odata_IsEOF = true;
                                    System.Threading.Thread.Sleep(2 * DSConstantArea.DefaultTimeThreadSleepShort);
                                    break;
                                }
                            }
                            // After more than three 500 answers on a delta load without ordering,
                            // the load stops and the message names the field to check. The unique
                            // key is shown without the delta column, for example "Id,ModDate" with
                            // delta "ModDate" gives "Id".
                            if (_CountFalhas > 3 && exc.Message.Contains("500") && !_TableNameInUrl.Contains("$orderby") && !string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl))
                            {
                                string _UKWithoutDelta = stmCurr.Work_LoadUKColumns.Replace("," + stmCurr.Work_DeltaColumnCntrl, "").Replace(stmCurr.Work_DeltaColumnCntrl + ",", "").Replace(stmCurr.Work_DeltaColumnCntrl, "");
                                string _CheckMessage = "Check if the table '" + LoadControl.RefreshControl.TableNameSource + "' or the column selected in the filed "
                                    + (LoadControl.RefreshControl.Work_JobType == 2 ? "'Field' " + stmCurr.Work_DeltaColumnCntrl
                                    : LoadControl.RefreshControl.Work_JobType == 3 ? "'Column with Last Modified Value' " + stmCurr.Work_DeltaColumnCntrl + " or the columns selected in the field 'Unique Key' " + _UKWithoutDelta : "")
                                    + " are available for data extraction. " + exc.Message;
                                _CheckMessage = _CheckMessage.Replace("'", "\"");
                                Default.DSUtilLog(_CheckMessage, exc.Message, DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                LocalComandResult = LocalComandResult + "||Odata[0101] - " + _CheckMessage;
                                DSBulkCopyConfirm = -1;
                                break;
                            }
                            // Any other failure except 404 and 403 is retried up to three times
                            // after a short pause.
                            if (_CountFalhas < 4 && !exc.Message.Contains("404") && !exc.Message.Contains("403"))
                            {
                                System.Threading.Thread.Sleep(2 * DSConstantArea.DefaultTimeThreadSleepShort);
                                continue;
                            }
                            // Later fallbacks only apply while nothing has been read: first the
                            // last column after "&$orderby" is dropped.
                            if (DV_Rows == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0 && _TableNameInUrl.Contains("$orderby") && _TableNameInUrl.Substring(_TableNameInUrl.LastIndexOf("&$orderby")).Contains(","))
                            {
                                _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(","));
                                continue;
                            }
                            // With a single sort column left, the delta column in the $orderby is
                            // replaced by the unique key columns, or the $orderby is removed
                            // entirely when the delta column is not there.
                            if (DV_Rows == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0 && _TableNameInUrl.Contains("$orderby"))
                            {
                                if (_TableNameInUrl.Substring(_TableNameInUrl.LastIndexOf("&$orderby")).Contains(stmCurr.Work_DeltaColumnCntrl) && stmCurr.Work_DeltaColumnCntrl != "")
                                {
                                    _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf("&$orderby")) + _TableNameInUrl.Substring(_TableNameInUrl.LastIndexOf("&$orderby")).Replace(stmCurr.Work_DeltaColumnCntrl, stmCurr.Work_LoadUKColumns);
                                }
                                else
                                {
                                    _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf("&$orderby"));
                                }
                                continue;
                            }
                            // Final failure: unless " large" appears in the error text or in the
                            // result so far, and except for a timeout without ordering, the table
                            // is reported as not available for this user and the load is marked
                            // failed. The loop ends in every case.
                            if (!LocalComandResult.ToLower().Contains(" large") && !exc.Message.ToLower().Contains(" large"))
                            {
                                if (!exc.Message.ToLower().Contains(" timed out") || _TableNameInUrl.Contains("$orderby"))
                                {
                                    LocalComandResult += string.Format("Odata[0100.{0}]|| - The contents of table {1} are not available for this user. {2}{3}", DSToolkitBase.LineNumber(1015), LoadControl.RefreshControl.TableNameSource, DSConstantArea.gAppCstLineBreak, exc.Message);
                                    DSBulkCopyConfirm = -1;
                                }
                            }
                            break;
                        }
                        // A response was received: failure counters and the row buffers are reset,
                        // and every row starts again from the job type 1 prefix values in
                        // _FullCmand and column names in _Header_Insert.
                        _CountFalhas = 0;
                        DV_Rows = 0;
                        _Retrys = 0;
                        _FirstLine = _FullCmand;
                        _ColsNs = _Header_Insert;
                        _Text_Insert.Clear();
                        tempStr = string.Empty;
                        DSSocket.LineTracker("Load Page Begin", DSToolkitBase.LineNumber(1037));
                        // A cancellation here sets -1, and the check that follows then skips
                        // parsing without leaving the loop.
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch { DSBulkCopyConfirm = -1; }

                        if (DSBulkCopyConfirm == 0)
                        {
                            if (_XmlFormat && !_ContentType.Contains("XML") && !_ContentType.Contains("HTML"))
                            {
                                _XmlFormat = false;
                            }
                            // Once rows exist, the pause timers restart, so the next pause is
                            // measured from this response.
                            if (LoadControl.RefreshControl.DSBulkCopy_RowCount > 0)
                            {
                                _CommandTime = DateTime.Now;
                                _ReqClosedTime = DateTime.Now;
                            }
                            // Per-page access check, the counterpart of the stage "9" call before
                            // the first request.
                            LoadControl.RefreshControl.CheckAllowed_access(stmCurr.vStatement_Key, stmCurr.vStatement_Name_Statement, stmCurr.TablesAssociates, "10");
                            DSTimers.LoadPingTableON();
                            if (_XmlFormat)
                            {
                                if (bFirstLoad)
                                {
                                    bFirstLoad = false;
                                    if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
                                    {
                                        Default.DSUtilLog("OData V3 - XML Load", "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bForceWriteLocalFile);
                                    }
                                }
                                // Every page URL is written to the log, which gives the position
                                // to resume from when a page fails.
                                Default.DSUtilLog("            " + _Url.RequestUri.ToString(), "_", DSConstantArea.ETLExecutableName, 80, DSLog.gAppFlagDebugO_on, DSLog.bForceWriteLocalFile);
                                // XmlResolver null stops the reader from fetching external
                                // resources, and CheckCharacters false keeps invalid characters in
                                // values from aborting the read.
                                XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, CheckCharacters = false };
                                XmlReader reader = XmlReader.Create(response.GetResponseStream(), settings);
                                try
                                {
                                    try
                                    {
                                        // Streaming state machine: a row is emitted when the next
                                        // "entry" starts, and the last row after the stream ends.
                                        // Property elements set the current column, and text nodes
                                        // append that column's converted value to _FirstLine and
                                        // its name to _ColsNs.
                                        while (reader.Read())
                                        {
                                            try
                                            {
                                                switch (reader.NodeType)
                                                {
                                                    case XmlNodeType.Element:
                                                        // Entries are matched by element name only; any
                                                        // element named "entry" at any depth starts a new
                                                        // record.
                                                        if (reader.Name == _Keyword_Parent)
                                                        {
                                                            // A previous record exists only when the tracker is
                                                            // empty or holds a property name, and when
                                                            // _FirstLine holds more than the job type 1 prefix.
                                                            if (_Keyword_Parent_num == string.Empty || _Keyword_Parent_num.Contains(_Keyword_ColuName))
                                                            {
                                                                if (_FirstLine != string.Empty && _FirstLine != _FullCmand)
                                                                {
                                                                    _ReqClosedTime = DateTime.Now;
                                                                    ts1 = _ReqClosedTime.Subtract(_CommandTime);
                                                                    foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                                                    {
                                                                        if (!_ColsNs.Contains(DSToolkitBase.DSBracket(ColunmName)) && stmCurr.Work_LoadUKColumns.Contains(DSToolkitBase.DSBracket(ColunmName)))
                                                                        {
                                                                            _ColsNs = _ColsNs + _Comma + DSToolkitBase.DSBracket(ColunmName);
                                                                            int idx = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase));
                                                                            if (idx >= 0)
                                                                            {
                                                                                _ColunmName = stmCurr.Work_CtrlColumnType[idx];
                                                                                if (_ColunmName == "N" || _ColunmName == "I" || _ColunmName == "L")
                                                                                {
                                                                                    _Value = "0";
                                                                                }
                                                                                else
                                                                                {
                                                                                    _Value = "''";
                                                                                }
                                                                                _FirstLine = _FirstLine + _Comma + _Value;
                                                                            }
                                                                        }
                                                                    }
                                                                    // Buffers one statement of the form "INSERT INTO
                                                                    // <output> (<columns>) VALUES (<values>);". The
                                                                    // column list is built per record, so records with
                                                                    // different properties still line up.
                                                                    _Text_Insert.Append(DSConstantArea.gAppCstLineBreak + "INSERT INTO " + LoadControl.RefreshControl.Output_TableName + " (" + _ColsNs + ") VALUES (" + _FirstLine + ");");
                                                                    _FirstLine = _FullCmand;
                                                                    _ColsNs = _Header_Insert;
                                                                    // DSBulkCopy_RowCount is only a running estimate
                                                                    // here; UpdateCommit replaces it with real counts of
                                                                    // the staging tables after each written batch.
                                                                    DV_Rows++;
                                                                    LoadControl.RefreshControl.DSBulkCopy_RowCount++;
                                                                    // Intermediate flush once _Rows_i reaches
                                                                    // _InicBlock, 5120 entries at first. The buffer is
                                                                    // wrapped in a transaction, turned into a merge for
                                                                    // upserts, and prefixed with statements that create
                                                                    // the staging table and add the union or entity ID
                                                                    // columns when they are missing.
                                                                    if (_InicBlock <= _Rows_i)
                                                                    {
                                                                        tempStr = DSToolkitBase.DSDualBracket(_Text_Insert.ToString(), false);
                                                                        DSDataWarehouse.Master_SqlCommand.CommandText = WrapInsertBlock(tempStr);
                                                                        if (_VincularUpsert)
                                                                        {
                                                                            // MergeDataCommand redirects the INSERTs to a
                                                                            // separate merging table and merges that table into
                                                                            // the output afterwards.
                                                                            DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, _UpsertConditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                                                        }
                                                                        // Without these prefixed statements, a batch would
                                                                        // fail when the staging table or an added ID column
                                                                        // has been dropped since the last batch.
                                                                        DSDataWarehouse.Master_SqlCommand.CommandText = @"
                                                                   " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out.ToString()), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                                                        CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp]
                                                                          (" + Load_Definition_ColumnCID + " " + stmCurr.Work_LoadTempStructure + ");" + DSConstantArea.MarksEndBatchBlocks + @"
                                                                    " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_UnionID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                                        WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                                             SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                                             c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_UnionID), false) + @"')  
                                                                            ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                                    ADD " + LoadControl.RefreshControl.Load_Definition_Column_UnionID + ";" + DSConstantArea.MarksEndBatchBlocks) + @"
                                                                    " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_EntityID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                                        WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                                             SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                                             c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_EntityID), false) + @"')  
                                                                            ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                                    ADD " + LoadControl.RefreshControl.Load_Definition_Column_EntityID + ";" + DSConstantArea.MarksEndBatchBlocks) + @"


                                                                   " + DSDataWarehouse.Master_SqlCommand.CommandText;
                                                                        // UpdateCommit clears the shared command text after
                                                                        // success, so the same SQL is not executed again by
                                                                        // a later flush.
                                                                        if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1142), 1600))
                                                                        {
                                                                            UpdateCommit();
                                                                        }
                                                                        else
                                                                        {
                                                                            // When the batch fails without a DW404 result and
                                                                            // the existence query on the output table returns 0,
                                                                            // the staging table is recreated and the batch
                                                                            // executed once more; a second failure adds the
                                                                            // DW404 message to the result.
                                                                            if (!LoadControl.RefreshControl.ComandResult.Contains("DW404") && MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + LoadControl.RefreshControl.Output_TableName + "') AND type in (N'U')", 1500) == 0)
                                                                            {
                                                                                RECREATETABLE(_FirtOutput, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                                                if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1156), 1600))
                                                                                {
                                                                                    UpdateCommit();
                                                                                }
                                                                                else
                                                                                {
                                                                                    LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + LoadControl.RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                                                }
                                                                            }
                                                                            // Errors reported by the executor are moved into the
                                                                            // local result and cleared at the source; paging is
                                                                            // switched off, so the loop stops after this page.
                                                                            if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Execute_Return_Error))
                                                                            {
                                                                                LocalComandResult += LoadControl.RefreshControl.Execute_Return_Error;
                                                                                LoadControl.RefreshControl.Execute_Return_Error = string.Empty;
                                                                                _Loading_Page_Failure = _Additions_In_Filter = false;
                                                                            }
                                                                        }
                                                                        // Counts written blocks while block reading is
                                                                        // active; the block ends when this counter reaches
                                                                        // Odata_BlockLimit.
                                                                        if (LoadControl.RefreshControl.Odata_ActiveBlockReading)
                                                                        {
                                                                            LoadControl.RefreshControl.Parcial_BlockCounter++;
                                                                        }
                                                                        // With paging and a second skip counter, the
                                                                        // rows-loaded figure is that counter plus the skip
                                                                        // counter plus the rows of this page; otherwise it
                                                                        // is the running row count.
                                                                        LoadControl.RefreshUIDisplay.DSTskTitleInf = Load_Name_.ToString() +
                                                                            DSConstantArea.gAppCstLineSkip + (_Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount).ToString("#,##0") + " rows loaded";
                                                                        tempStr = string.Empty;
                                                                        _PageFailures = 0;
                                                                        _Text_Insert.Clear();
                                                                        _FirstLine = _FullCmand;
                                                                        _ColsNs = _Header_Insert;
                                                                        _ReqClosedTime = DateTime.Now;
                                                                        ts1 = _ReqClosedTime.Subtract(_CommandTime);
                                                                        // After a flush the in-page counters restart, so the
                                                                        // next flush happens after another _InicBlock
                                                                        // entries.
                                                                        _Rows_i = 0;
                                                                        _DV_Rows_i = 0;
                                                                        _CommandTime = DateTime.Now;
                                                                    }
                                                                    else if (!_Additions_In_Filter)
                                                                    {
                                                                        // Without paging, every _Rows_Page entries set the
                                                                        // flush size to _Rows_Page and sleep for _Pause,
                                                                        // which spaces out the writes of long
                                                                        // single-response reads.
                                                                        if (_Rows_Page <= _DV_Rows_i) {
                                                                            _InicBlock = _Rows_Page;
                                                                            _DV_Rows_i = 0;
                                                                            System.Threading.Thread.Sleep(_Pause);
                                                                        }
                                                                    }
                                                                    // Any emitted record means the data has not ended,
                                                                    // clearing an EOF flag left from an earlier block.
                                                                    LoadControl.RefreshControl.Odata_IsEOF = false;
                                                                    try
                                                                    {
                                                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                                    }
                                                                    catch { break; }
                                                                }
                                                                // Counted for every entry start, including the first
                                                                // one, which has no previous record to emit.
                                                                _DV_Rows_i++;
                                                                _Rows_i++;
                                                            }
                                                        }
                                                        // Toggles the tracker: the first "entry" sets it to
                                                        // "entry", and an "entry" reached after a property
                                                        // resets it to empty. A start element whose name
                                                        // contains "d:" makes that element the current
                                                        // column.
                                                        if (reader.Name == _Keyword_Parent)
                                                        {
                                                            if (_Keyword_Parent_num == reader.Name || _Keyword_Parent_num.Contains(_Keyword_ColuName))
                                                            {
                                                                _Keyword_Parent_num = string.Empty;
                                                            }
                                                            else
                                                            {
                                                                _Keyword_Parent_num = reader.Name;
                                                            }
                                                        }
                                                        else if (reader.Name.Contains(_Keyword_ColuName))
                                                        {
                                                            _Keyword_Parent_num = reader.Name;
                                                        }
                                                        break;
                                                    // Text is used only while the tracker holds a "d:"
                                                    // property. The prefix is removed and the name
                                                    // matched case-insensitively against the control
                                                    // columns; unknown columns are skipped with
                                                    // continue, which goes straight to the next reader
                                                    // node.
                                                    case XmlNodeType.Text:
                                                        if (_Keyword_Parent_num != string.Empty && _Keyword_Parent_num.Contains(_Keyword_ColuName))
                                                        {
                                                            string GetColunmValue = _Keyword_Parent_num.Replace(_Keyword_ColuName, "").ToUpper();
                                                            int idx2 = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(GetColunmValue, StringComparison.CurrentCultureIgnoreCase));
                                                            if (idx2 < 0)
                                                                continue;
                                                            string tmpColV = reader.Value.ToString().TrimEnd();
                                                            // Only values over 250 characters are checked
                                                            // against the target type. For a "char" type the
                                                            // length in parentheses is parsed, so
                                                            // "nvarchar(100)" allows 100 characters. Types
                                                            // containing "max" or "text" are left whole, and a
                                                            // type whose length cannot be parsed makes the value
                                                            // 250 characters long.
                                                            if (tmpColV.Length > 250)
                                                            {
                                                                try
                                                                {
                                                                    int iMaxLength;
                                                                    switch (stmCurr.vStamentColumnsList[idx2].TargetType.ToLower())
                                                                    {
                                                                        case string t when (t != null && !t.Contains("max") && !t.Contains("text")):
                                                                            string _TargetType = stmCurr.vStamentColumnsList[idx2].TargetType.ToLower();
                                                                            if (_TargetType.Contains("char"))
                                                                            {
                                                                                iMaxLength = int.Parse(_TargetType.Substring(_TargetType.LastIndexOf("(") + 1).Replace(")", ""));
                                                                                if (tmpColV.Length > iMaxLength)
                                                                                {
                                                                                    tmpColV = tmpColV.Substring(0, iMaxLength);
                                                                                }
                                                                            }
                                                                            break;
                                                                    }
                                                                }
                                                                catch
                                                                {
                                                                    tmpColV = tmpColV.Substring(0, 250);
                                                                }
                                                            }
                                                            _Value = tmpColV;
                                                            _ColunmName = stmCurr.Work_CtrlColumnType[idx2];
                                                            switch (_ColunmName)
                                                            {
                                                                case "C":
                                                                    _Value = "'" + DSToolkitBase.DSQuotMarks(_Value.TrimEnd()) + "'";
                                                                    break;
                                                                case "N":
                                                                case "I":
                                                                    // Booleans stored in numeric columns become 1 or 0.
                                                                    // Any value that does not parse as a float in
                                                                    // invariant culture is quoted instead, so SQL
                                                                    // receives it as text rather than as a broken
                                                                    // literal.
                                                                    if (_Value.ToLower() == "true")
                                                                    {
                                                                        _Value = "1";
                                                                        break;
                                                                    }
                                                                    if (_Value.ToLower() == "false")
                                                                    {
                                                                        _Value = "0";
                                                                    }
                                                                    if (!double.TryParse(_Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double _))
                                                                    {
                                                                        _Value = "'" + DSToolkitBase.DSQuotMarks(_Value) + "'";
                                                                    }
                                                                    break;
                                                                case "L":
                                                                    // Anything other than "true", in any case, becomes
                                                                    // 0.
                                                                    if (_Value.ToLower() == "true")
                                                                    {
                                                                        _Value = "1";
                                                                        break;
                                                                    }
                                                                    _Value = "0";
                                                                    break;
                                                                case "T":
                                                                case "D":
                                                                    _Value = _Value.Trim();
                                                                    // The first date seen fills in a missing offset for
                                                                    // later DateTime literals and caches it on the data
                                                                    // source; Gettimezone makes any offset "Z".
                                                                    if (string.IsNullOrEmpty(Result_TimeZone))
                                                                    {
                                                                        _DS.vDataSource_OdataLoadDSCharOffset = Result_TimeZone = Gettimezone(_Value);
                                                                    }
                                                                    // The value of the delta column is kept in
                                                                    // Default.DSOdt_DTCNT, which the next load uses to
                                                                    // derive the offset without probing the service.
                                                                    if (DSToolkitBase.DSLowerUnBracket(stmCurr.Work_CtrlColumnName[idx2]) == DSToolkitBase.DSLowerUnBracket(stmCurr.Work_DeltaColumnCntrl))
                                                                    {
                                                                        Default.DSOdt_DTCNT = _Value;
                                                                    }
                                                                    // Dates keep at most 23 characters and "T" becomes a
                                                                    // space. Example: "2024-03-05T10:20:30.1234567Z"
                                                                    // gives '2024-03-05 10:20:30.123'.
                                                                    if (_Value.Length > 23)
                                                                    {
                                                                        _Value = _Value.Substring(0, 23);
                                                                    }
                                                                    _Value = "'" + DSToolkitBase.DSQuotMarks(_Value.TrimEnd().Replace("T", " ")) + "'";
                                                                    break;
                                                                default:
                                                                    _Value = "'" + DSToolkitBase.DSQuotMarks(_Value.TrimEnd()) + " '";
                                                                    break;
                                                            }
                                                            // _FirstLine is empty only when there is no job type
                                                            // 1 prefix; otherwise values are appended after the
                                                            // prefix values with a comma.
                                                            if (_FirstLine == string.Empty)
                                                            {
                                                                _ColsNs = DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[idx2]);
                                                                _FirstLine = _Value;
                                                            }
                                                            else
                                                            {
                                                                _ColsNs = _ColsNs + _Comma + DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[idx2]);
                                                                _FirstLine = _FirstLine + _Comma + _Value;
                                                            }
                                                        }
                                                        break;
                                                }
                                                try
                                                {
                                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                }
                                                catch { break; }
                                            }
                                            catch (Exception excRead)
                                            {
                                                // A node that throws drops only what that node would
                                                // have added; reading continues with the next node,
                                                // and the first five failures are logged with the
                                                // record position, the skip counter plus the rows
                                                // read.
                                                _DiscardedRecords++;
                                                if (_DiscardedRecords <= 5)
                                                {
                                                    string tempNodeName = string.Empty;
                                                    try
                                                    {
                                                        tempNodeName = reader.Name;
                                                    }
                                                    catch { }
                                                    Default.DSUtilLog(string.Format("            OData [DS WARN: 0023] - {0}: record discarded on number.: {1} ({2})", DSDataWarehouse.TableName_Out, LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows
                                                    , tempNodeName), Default.GetExceptionInformation(excRead), DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                                }
                                            }
                                        }
                                        // The last record of the stream is never followed by
                                        // another "entry", so it is emitted here after the reader
                                        // ends.
                                        if (_FirstLine != string.Empty && _FirstLine != _FullCmand)
                                        {
                                            foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                            {
                                                if (!_ColsNs.Contains(DSToolkitBase.DSBracket(ColunmName)) && stmCurr.Work_LoadUKColumns.Contains(DSToolkitBase.DSBracket(ColunmName)))
                                                {
                                                    _ColsNs = _ColsNs + _Comma + DSToolkitBase.DSBracket(ColunmName);
                                                    int idx = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase));
                                                    if (idx < 0)
                                                        break;
                                                    _ColunmName = stmCurr.Work_CtrlColumnType[idx];
                                                    if (_ColunmName == "N" || _ColunmName == "I" || _ColunmName == "L")
                                                    {
                                                        _Value = "0";
                                                    }
                                                    else
                                                    {
                                                        _Value = "''";
                                                    }
                                                    _FirstLine = _FirstLine + _Comma + _Value;
                                                }
                                            }
                                            try
                                            {
                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch {
                                                DSBulkCopyConfirm = -1;
                                                _Loading_Page_Failure = _Additions_In_Filter = false;
                                                _Text_Insert.Clear();
                                                break;
                                            }
                                            // Unlike the mid-stream path, _FirstLine is set to
                                            // empty after the last record, which keeps the prefix
                                            // from being counted as another pending record.
                                            _Text_Insert.Append(DSConstantArea.gAppCstLineBreak + "INSERT INTO " + LoadControl.RefreshControl.Output_TableName + " (" + _ColsNs + ") VALUES (" + _FirstLine + ");");
                                            _FirstLine = string.Empty;
                                            DV_Rows++;
                                            LoadControl.RefreshControl.DSBulkCopy_RowCount++;
                                        }
                                        // Writes what is left of the page, with the same wrapping,
                                        // merge and staging-table statements as the intermediate
                                        // flush.
                                        if (_Text_Insert.Length > 0)
                                        {
                                            DSDataWarehouse.Master_SqlCommand.CommandText = WrapInsertBlock( DSToolkitBase.DSDualBracket(_Text_Insert.ToString(), false));
                                            if (_VincularUpsert) {
                                                DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, _UpsertConditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                            }
                                            DSDataWarehouse.Master_SqlCommand.CommandText = @"
                                               " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out.ToString()), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                                    CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp]
                                                      (" + Load_Definition_ColumnCID + " " + stmCurr.Work_LoadTempStructure + ");" + DSConstantArea.MarksEndBatchBlocks + @"

                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_UnionID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_UnionID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_UnionID + ";" + DSConstantArea.MarksEndBatchBlocks) + @"
                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_EntityID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_EntityID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_EntityID + ";" + DSConstantArea.MarksEndBatchBlocks) + @"


                                               " + DSDataWarehouse.Master_SqlCommand.CommandText;
                                            if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1371), 1600))
                                            {
                                                if (LocalComandResult == _Marca_Excecao) LocalComandResult = string.Empty;
                                                if (_PageFailures > 0) _PageFailures = 0;
                                                UpdateCommit();
                                            }
                                            else
                                            {
                                                // Unless the result already reports DW404,
                                                // RECREATETABLE creates the staging table and ID
                                                // columns where missing, and the batch is executed
                                                // once more.
                                                if (!LoadControl.RefreshControl.ComandResult.Contains("DW404"))
                                                {
                                                    MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + LoadControl.RefreshControl.Output_TableName + "') AND type in (N'U')", 1500);
                                                    RECREATETABLE(_FirtOutput, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                    if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1389), 1600))
                                                    {
                                                        UpdateCommit();
                                                    }
                                                    else
                                                    {
                                                        LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + LoadControl.RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                    }
                                                }
                                                if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Execute_Return_Error))
                                                {
                                                    LocalComandResult += LoadControl.RefreshControl.Execute_Return_Error;
                                                    LoadControl.RefreshControl.Execute_Return_Error = string.Empty;
                                                    _Loading_Page_Failure = _Additions_In_Filter = false;
                                                }
                                            }
                                            if (LoadControl.RefreshControl.Odata_ActiveBlockReading)
                                            {
                                                LoadControl.RefreshControl.Parcial_BlockCounter++;
                                            }
                                            LoadControl.RefreshUIDisplay.DSTskTitleInf = Load_Name_.ToString() + DSConstantArea.gAppCstLineSkip +
                                                (_Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount).ToString("#,##0") + " rows loaded";
                                            // In skip mode, a page holding at least a whole block
                                            // of rows sets the block counter to the block limit,
                                            // which ends the block below.
                                            if (LoadControl.RefreshControl.Odata_ActiveSkipMode && DV_Rows >= LoadControl.RefreshControl.Odata_BlockPageLimit)
                                            {
                                                LoadControl.RefreshControl.Parcial_BlockCounter = LoadControl.RefreshControl.Odata_BlockLimit;
                                            }
                                            // A page shorter than Odata_RowPageLimit is the last
                                            // one, so block reading stops and EOF is set.
                                            if (DV_Rows < LoadControl.RefreshControl.Odata_RowPageLimit)
                                            {
                                                LoadControl.RefreshControl.Odata_ActiveBlockReading = false;
                                                LoadControl.RefreshControl.Odata_IsEOF = true;
                                            }
                                            _Text_Insert.Clear();
                                            _FirstLine = _FullCmand;
                                            _ColsNs = _Header_Insert;
                                            try {
                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch { break; }
                                        }
                                        // The sentinel message is cleared, so only real errors
                                        // stop the loop in the next check.
                                        if (LocalComandResult == _Marca_Excecao)
                                        {
                                            LocalComandResult = string.Empty;
                                        }
                                        // Any recorded error leaves the main loop; this break is
                                        // outside the reader loop.
                                        if (LocalComandResult != "")
                                        {
                                            break;
                                        }
                                        // A completed block moves the skip counter forward by one
                                        // page size and ends the load for this block.
                                        if (LoadControl.RefreshControl.Odata_BlockLimit <= LoadControl.RefreshControl.Parcial_BlockCounter)
                                        {
                                            LoadControl.RefreshControl.Odata_SkipCounter += _LimitRows;
                                            _Loading_Page_Failure = _Additions_In_Filter = false;
                                            break;
                                        }
                                    }
                                    catch (Exception excPage)
                                    {
                                        // The logged record position is the second skip counter
                                        // plus the rows read; exception text from "at System" on
                                        // is cut off to keep the line short.
                                        Default.DSUtilLog("           Handling failure to communicate with server,located on record number.:" + (LoadControl.RefreshControl.Odata_SkipCounter_T2 + DV_Rows).ToString()
                                            + " - error(" + (excPage.Message.Contains("at System") ? excPage.Message.Substring(0, excPage.Message.IndexOf("at System")) : excPage.Message) + ")",
                                            Default.GetExceptionInformation(excPage), DSConstantArea.ETLExecutableName, 80, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                        // The path may carry options with or without a leading
                                        // "&", so the key to cut at is chosen from what is
                                        // present.
                                        string _OrderbyKey = _TableNameInUrl.Contains("&$orderby") ? "&$orderby" : "$orderby";
                                        string _FilterKey = _TableNameInUrl.Contains("&$filter") ? "&$filter" : "$filter";
                                        // A forcibly closed connection is recognised by the words
                                        // "connection", "forcibly" and "closed" in the message.
                                        bool _ConnectionClosed = excPage.Message.Contains("connection") && excPage.Message.Contains("forcibly") && excPage.Message.Contains("closed");
                                        // A 400 during reading on the first failure, with nothing
                                        // loaded yet, drops the last sort column and retries the
                                        // request.
                                        if (excPage.Message.Contains("400") && _CountFalhas == 1 && _TableNameInUrl.Contains(_OrderbyKey) && _TableNameInUrl.Contains(",") && Default.DSStringOccur(_TableNameInUrl, ",") >= 1 && DV_Rows == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0)
                                        {
                                            _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(","));
                                            _CountFalhas = 0;
                                            continue;
                                        }
                                        // A connection closed before anything was read resets the
                                        // block limits; job types 2 and 3 also return the page
                                        // size to the data source default. Then options are
                                        // removed one at a time: first $orderby, then $filter,
                                        // then the whole query with paging off, each followed by a
                                        // new request.
                                        if ((_Option2 && _Text_Insert.Length == 0 && LoadControl.RefreshControl.Odata_SkipCounter == 0) & _ConnectionClosed)
                                        {
                                            LoadControl.RefreshControl.Odata_BlockLimit = LoadControl.RefreshControl.Odata_DefaultBlockLimit;
                                            if (LoadControl.RefreshControl.Work_JobType == 2 || LoadControl.RefreshControl.Work_JobType == 3)
                                            {
                                                LoadControl.RefreshControl.Odata_RowPageLimit = _DS.vDataSource_ORead;
                                                LoadControl.RefreshControl.Odata_BlockPageLimit = LoadControl.RefreshControl.Odata_RowPageLimit * LoadControl.RefreshControl.Odata_BlockLimit;
                                            }
                                            if (LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows == 0)
                                            {
                                                _Option2 = false;
                                                _Option1 = false;
                                                _CountFalhas = 0;
                                                if (_TableNameInUrl.Contains(_OrderbyKey))
                                                {
                                                    _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(_OrderbyKey));
                                                    if (!_TableNameInUrl.Contains(_FilterKey))
                                                    {
                                                        continue;
                                                    }
                                                }
                                                if (_TableNameInUrl.Contains(_FilterKey))
                                                {
                                                    _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf(_FilterKey));
                                                    continue;
                                                }
                                                if (_TableNameInUrl.Contains("?$top"))
                                                {
                                                    _TableNameInUrl = _TableNameInUrl.Substring(0, _TableNameInUrl.LastIndexOf("?$top"));
                                                    LoadControl.RefreshControl.Odata_ActiveSkipMode = false;
                                                    _Additions_In_Filter = false;
                                                    continue;
                                                }
                                            }
                                        }
                                        // The remaining page-failure handling runs unless the page
                                        // is still empty on the first page with a multi-column
                                        // $orderby in the path.
                                        if (_Text_Insert.Length != 0 || LoadControl.RefreshControl.Odata_SkipCounter != 0 || !_TableNameInUrl.Contains(_OrderbyKey) || !_TableNameInUrl.Contains(","))
                                        {
                                            // The first empty failure after the first page only
                                            // counts a page failure; the end of the iteration then
                                            // re-reads the page.
                                            if (_Text_Insert.Length == 0 && LoadControl.RefreshControl.Odata_SkipCounter > 0 && _PageFailures == 0)
                                            {
                                                _PageFailures++;
                                            }
                                            else
                                            {
                                                // A closed connection after rows were loaded counts
                                                // a request failure and waits before the page is
                                                // written and the loop goes on.
                                                if (_ConnectionClosed && LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows > 0)
                                                {
                                                    _CountFalhas++;
                                                    _RequestUrl = string.Empty;
                                                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                                }
                                                else
                                                {
                                                    // Any other failure records an Odata 0022 error with
                                                    // the record position and appends the INSERT for the
                                                    // record that could not be finished, so it can be
                                                    // traced.
                                                    LocalComandResult = LocalComandResult + excPage.Message + "\r" + " OData [DS ERROR : 0022]- Fault located on record number.: " + (LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows).ToString();
                                                    _RequestUrl = string.Empty;
                                                    // The unfinished record gets the same unique key
                                                    // padding as the rows that were written.
                                                    if (_FirstLine != string.Empty && _FirstLine != _FullCmand)
                                                    {
                                                        LocalComandResult = LocalComandResult + DSConstantArea.gAppCstLineBreak + "Failed to read this line, not included in base, see contents:" + DSConstantArea.gAppCstLineBreak + " INSERT INTO " + LoadControl.RefreshControl.Output_TableName + " " + DSConstantArea.gAppCstLineBreak + " (" + _ColsNs + ") VALUES " + DSConstantArea.gAppCstLineBreak + " (" + _FirstLine + ")";
                                                        foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                                        {
                                                            if (!_ColsNs.Contains(DSToolkitBase.DSBracket(ColunmName)) && stmCurr.Work_LoadUKColumns.Contains(DSToolkitBase.DSBracket(ColunmName)))
                                                            {
                                                                _ColsNs = _ColsNs + _Comma + DSToolkitBase.DSBracket(ColunmName);
                                                                int idx = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase));
                                                                if (idx < 0)
                                                                    break;
                                                                _ColunmName = stmCurr.Work_CtrlColumnType[idx];
                                                                if (_ColunmName == "N" || _ColunmName == "I" || _ColunmName == "L")
                                                                {
                                                                    _Value = "0";
                                                                }
                                                                else
                                                                {
                                                                    _Value = "''";
                                                                }
                                                                _FirstLine = _FirstLine + _Comma + _Value;
                                                            }
                                                        }
                                                        try
                                                        {
                                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                        }
                                                        catch {
                                                            DSBulkCopyConfirm = -1;
                                                            _Loading_Page_Failure = _Additions_In_Filter = false;
                                                            _Text_Insert.Clear();
                                                            break;
                                                        }
                                                        LocalComandResult = LocalComandResult + DSConstantArea.gAppCstLineBreak + "INSERT INTO " + LoadControl.RefreshControl.Output_TableName + " (" + _ColsNs + ") VALUES (" + _FirstLine + ");";
                                                        _FirstLine = string.Empty;
                                                        LoadControl.RefreshControl.DSBulkCopy_RowCount++;
                                                    }
                                                }
                                                if (_Text_Insert.Length > 0)
                                                {
                                                    // MarksEndBatchBlocks is a shared static, so its
                                                    // value is saved here and restored after the batch;
                                                    // DSCharMarksBlocks may pick a different separator
                                                    // for this command.
                                                    string tempSeparator = DSConstantArea.MarksEndBatchBlocks;
                                                    DSDataWarehouse.Master_SqlCommand.CommandText = WrapInsertBlock(DSToolkitBase.DSDualBracket(_Text_Insert.ToString(), false));
                                                    DSConstantArea.MarksEndBatchBlocks = DSToolkitBase.DSCharMarksBlocks(DSDataWarehouse.Master_SqlCommand.CommandText, DSConstantArea.MarksEndBatchBlocks);
                                                    if (_VincularUpsert)
                                                    {
                                                        DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, _UpsertConditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                                    }
                                                    DSDataWarehouse.Master_SqlCommand.CommandText = @"
                                               " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out.ToString()), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                                    CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp]
                                                      (" + Load_Definition_ColumnCID + " " + stmCurr.Work_LoadTempStructure + ");" + DSConstantArea.MarksEndBatchBlocks + @"

                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_UnionID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_UnionID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_UnionID + ";" + DSConstantArea.MarksEndBatchBlocks) + @"
                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_EntityID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_EntityID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_EntityID + ";" + DSConstantArea.MarksEndBatchBlocks) + @"

                                               " + DSDataWarehouse.Master_SqlCommand.CommandText;
                                                    if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1543), 1600))
                                                    {
                                                        if (LocalComandResult == _Marca_Excecao) LocalComandResult = string.Empty;
                                                        if (_PageFailures > 0) _PageFailures = 0;
                                                        UpdateCommit();
                                                        // With paging still active after a successful write,
                                                        // the load stops on a finished stream with an error
                                                        // or a short page; otherwise it adds the rows read
                                                        // to the skip counter and requests the next page
                                                        // from that position.
                                                        if (!_Loading_Page_Failure && _Additions_In_Filter)
                                                        {
                                                            if (reader.EOF)
                                                            {
                                                                if (LocalComandResult != "")
                                                                {
                                                                    break;
                                                                }
                                                                if (DV_Rows < _LimitRows)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                            LoadControl.RefreshControl.Odata_SkipCounter += DV_Rows;
                                                            LocalComandResult = string.Empty;
                                                            _Keyword_Parent_num = string.Empty;
                                                            DV_Rows = 0;
                                                            _Text_Insert.Clear();
                                                            tempStr = string.Empty;
                                                            _FirstLine = _FullCmand;
                                                            _ColsNs = _Header_Insert;
                                                            _Rows_i = 0;
                                                            _DV_Rows_i = 0;
                                                            _CommandTime = DateTime.Now;
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!LoadControl.RefreshControl.ComandResult.Contains("DW404") && MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + LoadControl.RefreshControl.Output_TableName + "') AND type in (N'U')", 1500) == 0)
                                                        {
                                                            RECREATETABLE(_FirtOutput, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                            if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1575), 1600))
                                                            {
                                                                UpdateCommit();
                                                            }
                                                            else
                                                            {
                                                                LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + LoadControl.RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                            }
                                                        }
                                                        if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Execute_Return_Error))
                                                        {
                                                            LocalComandResult += LoadControl.RefreshControl.Execute_Return_Error;
                                                            LoadControl.RefreshControl.Execute_Return_Error = string.Empty;
                                                            _Loading_Page_Failure = _Additions_In_Filter = false;
                                                        }
                                                    }
                                                    if (LoadControl.RefreshControl.Odata_ActiveBlockReading)
                                                    {
                                                        LoadControl.RefreshControl.Parcial_BlockCounter++;
                                                    }
                                                    LoadControl.RefreshUIDisplay.DSTskTitleInf = Load_Name_.ToString() + DSConstantArea.gAppCstLineSkip +
                                                        (_Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount).ToString("#,##0") + " rows loaded";
                                                    if (LoadControl.RefreshControl.Odata_ActiveSkipMode && DV_Rows >= LoadControl.RefreshControl.Odata_BlockPageLimit)
                                                    {
                                                        LoadControl.RefreshControl.Parcial_BlockCounter = LoadControl.RefreshControl.Odata_BlockLimit;
                                                    }
                                                    if (DV_Rows < LoadControl.RefreshControl.Odata_RowPageLimit)
                                                    {
                                                        LoadControl.RefreshControl.Odata_ActiveBlockReading = false;
                                                        LoadControl.RefreshControl.Odata_IsEOF = true;
                                                    }
                                                    // Restores the shared batch separator changed for
                                                    // this command.
                                                    DSConstantArea.MarksEndBatchBlocks = tempSeparator;
                                                    _Text_Insert.Clear();
                                                    _FirstLine = _FullCmand;
                                                    _ColsNs = _Header_Insert;
                                                    try
                                                    {
                                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                    }
                                                    catch { break; }
                                                }
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    // The reader and response are closed even on errors; failures
                                    // while closing are ignored so they cannot hide the original
                                    // problem.
                                    try { reader.Close(); } catch { }
                                    try { response.Close(); } catch { }
                                }
                            }
                            else
                            {
                                // JSON path: the whole body is read into memory and deserialised,
                                // and only the "value" array is turned into rows.
                                if (bFirstLoad)
                                {
                                    bFirstLoad = false;
                                    if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
                                    {
                                        Default.DSUtilLog("OData V4 - JSON Load", "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bForceWriteLocalFile);
                                    }
                                }
                                Default.DSUtilLog("            " + _Url.RequestUri.ToString(), "_", DSConstantArea.ETLExecutableName, 80, DSLog.gAppFlagDebugO_on, DSLog.bForceWriteLocalFile);
                                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                                {
                                    string json = reader.ReadToEnd();
                                    StringBuilder sbColNames = new StringBuilder();
                                    StringBuilder sbColValues = new StringBuilder();
                                    StringBuilder sbLine = new StringBuilder();
                                    StringBuilder sbPageLines = new StringBuilder();
                                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                                    // Raises the serializer's length limit to int.MaxValue, since
                                    // one page can be many megabytes.
                                    serializer.MaxJsonLength = int.MaxValue;
                                    var data = serializer.Deserialize<Dictionary<string, object>>(json);
                                    foreach (var entry in data)
                                    {
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch {
                                            DSBulkCopyConfirm = -1;
                                            _Loading_Page_Failure = _Additions_In_Filter = false;
                                            _Text_Insert.Clear();
                                            break;
                                        }

                                        // Other top-level keys, such as context or next-link
                                        // entries, are ignored.
                                        if (DSBulkCopyConfirm == 0 && entry.Key == "value" && entry.Value != null)
                                        {
                                            // Each item is a property dictionary; a "value" that
                                            // is not an array of objects makes the cast throw,
                                            // which the loop-level catch handles.
                                            foreach (Dictionary<string, object> item in (ArrayList)entry.Value)
                                            {
                                                try
                                                {
                                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                }
                                                catch (Exception) {
                                                    DSBulkCopyConfirm = -1;
                                                    _Loading_Page_Failure = _Additions_In_Filter = false;
                                                    _Text_Insert.Clear();
                                                    break;
                                                }

                                                if (DSBulkCopyConfirm == 0)
                                                {
                                                    sbLine.Append("INSERT INTO ");
                                                    sbLine.Append(LoadControl.RefreshControl.Output_TableName);
                                                    // The job type 1 names come first only when the
                                                    // staging table was created with the extra columns,
                                                    // matching the prefix values added to the VALUES
                                                    // list.
                                                    sbLine.Append(" (" + (_FirtOutput ? _Header_Insert + "," : ("")));
                                                    foreach (KeyValuePair<string, object> field in item)
                                                    {
                                                        try
                                                        {
                                                            // Property names are matched case-insensitively. A
                                                            // null value or unknown property is left out of this
                                                            // row's column list entirely.
                                                            int intTemp = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(field.Key, StringComparison.CurrentCultureIgnoreCase));
                                                            if (intTemp >= 0 && field.Value != null)
                                                            {
                                                                string tmpColV = field.Value.ToString().TrimEnd();
                                                                if (tmpColV.Length > 250)
                                                                {
                                                                    try {
                                                                        int iMaxLength;
                                                                        switch (stmCurr.vStamentColumnsList[intTemp].TargetType.ToLower())
                                                                        {
                                                                            case string t when (t != null && !t.Contains("max") && !t.Contains("text")):
                                                                                string _TargetType = stmCurr.vStamentColumnsList[intTemp].TargetType.ToLower();
                                                                                if (_TargetType.Contains("char"))
                                                                                {
                                                                                    iMaxLength = int.Parse(_TargetType.Substring(_TargetType.LastIndexOf("(") + 1).Replace(")", ""));
                                                                                    if (tmpColV.Length > iMaxLength)
                                                                                    {
                                                                                        tmpColV = tmpColV.Substring(0, iMaxLength);
                                                                                    }
                                                                                }
                                                                                break;
                                                                        }
                                                                    } catch {
                                                                        tmpColV = tmpColV.Substring(0, 250);
                                                                    }
                                                                }
                                                                _Value = tmpColV;
                                                                _ColunmName = stmCurr.Work_CtrlColumnType[intTemp];
                                                                switch (_ColunmName)
                                                                {
                                                                    case "C":
                                                                        _Value = "'" + DSToolkitBase.DSQuotMarks(_Value.TrimEnd()) + "'";
                                                                        break;
                                                                    case "N":
                                                                    case "I":
                                                                        if (_Value.ToLower() == "true")
                                                                        {
                                                                            _Value = "1";
                                                                        }
                                                                        else if (_Value.ToLower() == "false")
                                                                        {
                                                                            _Value = "0";
                                                                        }
                                                                        // Decimal commas become dots before the numeric
                                                                        // check, so "1,5" is written as 1.5 instead of being
                                                                        // quoted.
                                                                        _Value = _Value.Replace(",", ".");
                                                                        if (!double.TryParse(_Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double _))
                                                                        {
                                                                            _Value = "'" + DSToolkitBase.DSQuotMarks(_Value) + "'";
                                                                        }
                                                                        break;
                                                                    case "L":
                                                                        if (_Value.ToLower() == "true")
                                                                        {
                                                                            _Value = "1";
                                                                            break;
                                                                        }
                                                                        _Value = "0";
                                                                        break;
                                                                    case "T":
                                                                    case "D":
                                                                        _Value = _Value.Trim();
                                                                        if (string.IsNullOrEmpty(Result_TimeZone))
                                                                        {
                                                                            _DS.vDataSource_OdataLoadDSCharOffset = Result_TimeZone = Gettimezone(_Value);
                                                                        }
                                                                        // As in the XML path, the delta column's value is
                                                                        // kept for the next load's offset.
                                                                        if (DSToolkitBase.DSLowerUnBracket(field.Key) == DSToolkitBase.DSLowerUnBracket(stmCurr.Work_DeltaColumnCntrl))
                                                                        {
                                                                            Default.DSOdt_DTCNT = _Value;
                                                                        }
                                                                        // Long date text is cut to 23 characters and any
                                                                        // offset sign after the date part becomes "0".
                                                                        // Example: "2024-03-05T10:20:30+02:00" is cut to
                                                                        // "2024-03-05T10:20:30+02:", changed to "2024-03-05
                                                                        // 10:20:30002:", and cut to 19 characters because
                                                                        // there is no fraction: "2024-03-05 10:20:30".
                                                                        if (_Value.Length > 23)
                                                                        {
                                                                            _Value = _Value.Substring(0, 23);
                                                                            if (_Value.Substring(10).Contains("-"))
                                                                            {
                                                                                _Value = _Value.Substring(0, 10) + _Value.Substring(10).Replace("-", "0").Replace("T", " ");
                                                                            }
                                                                            if (_Value.Substring(10).Contains("+"))
                                                                            {
                                                                                _Value = _Value.Substring(0, 10) + _Value.Substring(10).Replace("+", "0").Replace("T", " ");
                                                                            }
                                                                            if (!_Value.Substring(10).Contains(".")) {
                                                                                _Value = _Value.Substring(0, 19);
                                                                            }
                                                                        }
                                                                        // A UTC marker is removed, so the stored text holds
                                                                        // no offset.
                                                                        if (_Value.Contains("Z"))
                                                                        {
                                                                            _Value = _Value.Replace("Z", "");
                                                                        }
                                                                        _Value = "'" + DSToolkitBase.DSQuotMarks(_Value.TrimEnd().Replace("T", " ")) + "'";
                                                                        break;
                                                                    default:
                                                                        _Value = "'" + DSToolkitBase.DSQuotMarks(_Value.TrimEnd()) + "'";
                                                                        break;
                                                                }
                                                                sbColNames.Append(DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[intTemp]) + ",");
                                                                sbColValues.Append(_Value);
                                                                sbColValues.Append(",");
                                                            }
                                                        }
                                                        catch (Exception exc)
                                                        {
                                                            Default.DSUtilLog("[DS ERROR: ERL 31," + DSToolkitBase.LineNumber(1756) + "] - " + exc.Message, Default.GetExceptionInformation(exc), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                                                        }
                                                    }
                                                    // A row counts for page-size decisions only when at
                                                    // least one column matched; items with no matched
                                                    // column add nothing to the SQL.
                                                    if(!string.IsNullOrEmpty(sbColNames.ToString()))
                                                    {
                                                        DV_Rows++;
                                                        sbLine.Append(sbColNames.ToString().TrimEnd(','));
                                                        sbLine.Append(") VALUES (" + (_FirtOutput ? _FullCmand + "," : ("")));
                                                        sbLine.Append(sbColValues.ToString().TrimEnd(','));
                                                        sbLine.Append(")");
                                                        sbPageLines.Append(sbLine.ToString());
                                                        sbPageLines.Append(";\r\n");
                                                    }
                                                    // Incremented for every item, matched or not;
                                                    // UpdateCommit recounts the tables after a
                                                    // successful write.
                                                    LoadControl.RefreshControl.DSBulkCopy_RowCount++;
                                                }
                                                sbColNames.Clear();
                                                sbColValues.Clear();
                                                sbLine.Clear();
                                            }
                                        }
                                    }
                                    // Saves the shared batch separator before it is changed for
                                    // this page.
                                    string tempSeparator = DSConstantArea.MarksEndBatchBlocks;
                                    DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                    try {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch {
                                        DSBulkCopyConfirm = -1;
                                        _Loading_Page_Failure = _Additions_In_Filter = false;
                                        _Text_Insert.Clear();
                                        break;
                                    }

                                    // WrapInsertBlock returns blank input unchanged, so a page
                                    // without matched rows sends only the table-ensuring
                                    // statements.
                                    DSDataWarehouse.Master_SqlCommand.CommandText = WrapInsertBlock(DSToolkitBase.DSDualBracket(sbPageLines.ToString(), false));
                                    DSConstantArea.MarksEndBatchBlocks = DSToolkitBase.DSCharMarksBlocks(DSDataWarehouse.Master_SqlCommand.CommandText, DSConstantArea.MarksEndBatchBlocks);
                                    if (_VincularUpsert)
                                    {
                                        DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, _UpsertConditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                    }
                                    DSDataWarehouse.Master_SqlCommand.CommandText = @"
                                               " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out.ToString()), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                                    CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp]
                                                      (" + Load_Definition_ColumnCID + stmCurr.Work_LoadTempStructure + ");" + DSConstantArea.MarksEndBatchBlocks + @"
                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_UnionID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_UnionID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_UnionID + "; " + DSConstantArea.MarksEndBatchBlocks) + @"
                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_EntityID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_EntityID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_EntityID + "; " + DSConstantArea.MarksEndBatchBlocks) + @"
                                               " + DSDataWarehouse.Master_SqlCommand.CommandText;

                                    // A load cancelled while building the page writes nothing.
                                    if (DSBulkCopyConfirm == 0)
                                    {
                                        if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1824), 1600))
                                        {
                                            UpdateCommit();
                                        }
                                        else
                                        {
                                            if (!LoadControl.RefreshControl.ComandResult.Contains("DW404") && MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + LoadControl.RefreshControl.Output_TableName + "') AND type in (N'U')", 1500) == 0)
                                            {
                                                RECREATETABLE(_FirtOutput, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1836), 1600))
                                                {
                                                    UpdateCommit();
                                                }
                                                else
                                                {
                                                    LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + LoadControl.RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Execute_Return_Error))
                                            {
                                                LocalComandResult += LoadControl.RefreshControl.Execute_Return_Error;
                                                LoadControl.RefreshControl.Execute_Return_Error = string.Empty;
                                                _Loading_Page_Failure = _Additions_In_Filter = false;
                                            }
                                        }
                                        // Block and EOF bookkeeping, as in the XML path: count the
                                        // block, end it in skip mode after a whole block of rows,
                                        // and set EOF on a short page.
                                        if (LoadControl.RefreshControl.Odata_ActiveBlockReading)
                                        {
                                            LoadControl.RefreshControl.Parcial_BlockCounter++;
                                        }
                                        LoadControl.RefreshUIDisplay.DSTskTitleInf = Load_Name_.ToString() + DSConstantArea.gAppCstLineSkip +
                                            (_Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount).ToString("#,##0") + " rows loaded";
                                        if (LoadControl.RefreshControl.Odata_ActiveSkipMode && DV_Rows >= LoadControl.RefreshControl.Odata_BlockPageLimit)
                                        {
                                            LoadControl.RefreshControl.Parcial_BlockCounter = LoadControl.RefreshControl.Odata_BlockLimit;
                                        }
                                        if (DV_Rows < LoadControl.RefreshControl.Odata_RowPageLimit)
                                        {
                                            LoadControl.RefreshControl.Odata_ActiveBlockReading = false;
                                            LoadControl.RefreshControl.Odata_IsEOF = true;
                                        }
                                        tempStr = string.Empty;
                                        _PageFailures = 0;
                                    }
                                    _Text_Insert.Clear();
                                    _FirstLine = _FullCmand;
                                    _ColsNs = _Header_Insert;

                                    _ReqClosedTime = DateTime.Now;
                                    ts1 = _ReqClosedTime.Subtract(_CommandTime);
                                    _Rows_i = _DV_Rows_i = 0;
                                    _CommandTime = DateTime.Now;
                                    try {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch {
                                        break;
                                    }

                                    // Restores the separator for the statements that follow.
                                    DSConstantArea.MarksEndBatchBlocks = tempSeparator;

                                    if (LocalComandResult != "")
                                    {
                                        break;
                                    }
                                    // When the block is complete, the skip counter moves on by one
                                    // page size and this load ends.
                                    if (LoadControl.RefreshControl.Odata_BlockLimit <= LoadControl.RefreshControl.Parcial_BlockCounter)
                                    {
                                        _Loading_Page_Failure = _Additions_In_Filter = false;
                                        LoadControl.RefreshControl.Odata_SkipCounter += _LimitRows;
                                        break;
                                    }
                                }
                            }
                        }
                        // The page number is the integer quotient of the row count and the page
                        // size, so 12,000 rows with 5,000 per page log page 2.
                        Default.DSUtilLog(string.Format("            Page # {0} - {1} {2:#,##0} rows loaded."
                            , LoadControl.RefreshControl.DSBulkCopy_RowCount / _LimitRows, LoadControl.RefreshControl.TableNameSource, _Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount), "_",
                            DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                        DSSocket.LineTracker("Load Page End", DSToolkitBase.LineNumber(1895));

                        // One to four page failures re-read the same page; from five on the page
                        // is treated as done, and the normal rules decide whether to go on.
                        _Loading_Page_Failure = false;
                        if (_PageFailures > 0 && _PageFailures < 5)
                        {
                            _Loading_Page_Failure = true;
                        }
                        // A load without paging ends after its first page; a paged one ends on an
                        // error or when fewer rows than the page size came back.
                        if (!_Loading_Page_Failure)
                        {
                            if (!_Additions_In_Filter)
                            {
                                break;
                            }
                            if (LocalComandResult != "")
                            {
                                break;
                            }
                            if (DV_Rows < _LimitRows)
                            {
                                break;
                            }
                            // Example: page size 5000 and a full page move the skip counter from
                            // 10000 to 15000; a later page of 3200 rows ends the loop.
                            LoadControl.RefreshControl.Odata_SkipCounter += _LimitRows;
                            _Rows_Page = _LimitRows;
                            tempStr = _Keyword_Parent_num = string.Empty;
                            _Text_Insert.Clear();
                            _FirstLine = _FullCmand;
                            _ColsNs = _Header_Insert;
                            _DV_Rows_i = _Rows_i = DV_Rows = 0;
                            _CommandTime = DateTime.Now;
                        }
                        else
                        {
                            // A failed page is re-read from the same skip position with empty
                            // buffers.
                            _PageFailures++;
                            _Keyword_Parent_num = tempStr = string.Empty;
                            _Text_Insert.Clear();
                            _FirstLine = _FullCmand;
                            _ColsNs = _Header_Insert;
                            DV_Rows = _DV_Rows_i = _Rows_i = 0;
                            _CommandTime = DateTime.Now;
                        }
                        // Extra checks and the pause only run while the load is neither failed nor
                        // marked with "||" in its result text.
                        if (DSBulkCopyConfirm != -1 && !LocalComandResult.Contains("||"))
                        {
                            if (_Additions_In_Filter)
                            {
                                if (LoadControl.RefreshControl.Work_JobType == 2 || LoadControl.RefreshControl.Work_JobType == 3)
                                {
                                    // For delta and upsert loads, CountTemps only runs when the
                                    // skip counter is strictly between BlockPageLimit − 4 × page
                                    // size and BlockPageLimit − page size. Example: limit 50,000
                                    // and page size 5,000 give the range 30,000 to 45,000.
                                    if (LoadControl.RefreshControl.Odata_atExt
                                        && LoadControl.RefreshControl.Odata_SkipCounter > LoadControl.RefreshControl.Odata_BlockPageLimit - _LimitRows * 4
                                        && LoadControl.RefreshControl.Odata_SkipCounter < LoadControl.RefreshControl.Odata_BlockPageLimit - _LimitRows)
                                    {
                                        CountTemps(stmCurr);
                                    }
                                }
                            }
                            // The pause is only slept when the page took between 50 ms and _Pause.
                            _ReqClosedTime = DateTime.Now;
                            ts1 = _ReqClosedTime.Subtract(_CommandTime);
                            if (ts1.TotalMilliseconds < _Pause && ts1.TotalMilliseconds > 50)
                            {
                                System.Threading.Thread.Sleep(_Pause - (int)ts1.TotalMilliseconds);
                                DSSocket.LineTracker(string.Format(" Pause between extracted blocks in millisecs {0}ms"
                                    , _Pause - (int)ts1.TotalMilliseconds), DSToolkitBase.LineNumber(1943));
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Catches anything thrown during an iteration that the inner handlers did
                        // not handle.
                        Default.DSUtilLog("            *==> " + _RequestUrl + ", " + DSDataWarehouse.TableName_Out + " failed command." + exc.Message, "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                        // A paged load with a page failure pending re-reads the page without
                        // limit, counting each failure.
                        if (LoadControl.RefreshControl.Odata_SkipCounter > 0 & _Loading_Page_Failure)
                        {
                            _PageFailures++;
                            continue;
                        }
                        // An empty page is retried until ten page failures have been counted.
                        if (DV_Rows == 0 && _PageFailures < 10)
                        {
                            _PageFailures++;
                            continue;
                        }
                        // More than five page failures add "||" to the result, which blocks the
                        // end-of-page checks of any later iteration.
                        if (_PageFailures > 5)
                        {
                            LocalComandResult = LocalComandResult + "||";
                        }
                        if (exc.Message.Contains("OData"))
                        {
                            LocalComandResult += exc.Message;
                        }
                        else
                        {
                            LocalComandResult = LocalComandResult + exc.Message + " " + DSConstantArea.gAppCstLineBreak + " OData [DS ERROR : 0021] - Connection fail. " + DSConstantArea.gAppCstLineBreak + " " + _RequestUrl;
                        }
                        _RequestUrl = string.Empty;
                        break;
                    }
                }
                // The last page is compared with the page size once more, since several breaks
                // leave the loop before the per-page EOF check.
                if (DV_Rows < LoadControl.RefreshControl.Odata_RowPageLimit)
                {
                    LoadControl.RefreshControl.Odata_ActiveBlockReading = false;
                    LoadControl.RefreshControl.Odata_IsEOF = true;
                }
                // EOF with no sort order and a last page exactly as large as a full page cannot
                // show whether rows were skipped, so the user is asked to configure a unique key.
                if (LoadControl.RefreshControl.Odata_IsEOF & _WithoutOrder && DV_Rows == LoadControl.RefreshControl.Odata_RowPageLimit)
                {
                    LoadControl.RefreshControl.SetMessageResult("Missing unique key. Please go to the Design page and configure the unique key." , false);
                }

                // "EOF" means the source is exhausted; otherwise "EOB" marks the end of a block,
                // with more data to be read by a later block.
                if (LoadControl.RefreshControl.Odata_IsEOF)
                {
                    Default.DSUtilLog(string.Format("            EOF - {0} {1:#,##0} rows loaded.", LoadControl.RefreshControl.TableNameSource
                                , _Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount), "_"
                    , DSConstantArea.ETLExecutableName, 39 , DSLog.gAppFlagDebugO_on, DSLog.bForceWriteLocalFile);
                }
                else
                {
                    Default.DSUtilLog(string.Format("            Page # {0} - {1} {2:#,##0} rows loaded."
                                , LoadControl.RefreshControl.DSBulkCopy_RowCount / _LimitRows, LoadControl.RefreshControl.TableNameSource
                                , _Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount), "_",
                    DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bForceWriteLocalFile);
                    Default.DSUtilLog(string.Format("            EOB - {0} {1:#,##0} rows loaded.", LoadControl.RefreshControl.TableNameSource
                                , _Additions_In_Filter && LoadControl.RefreshControl.Odata_SkipCounter_T2 > 0 ? LoadControl.RefreshControl.Odata_SkipCounter_T2 + LoadControl.RefreshControl.Odata_SkipCounter + DV_Rows : LoadControl.RefreshControl.DSBulkCopy_RowCount), "_",
                    DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bForceWriteLocalFile);
                }
            }
            catch (Exception exc)
            {
                // Any failure outside the loop is reported as a general connection failure along
                // with the collected error text. The table is marked as not mapped, and the method
                // returns before the success handling.
                LoadControl.RefreshControl.MergeMessageResult("Odata [0106] - General connection failure:" + Default.DSinfo_TableName + " - " + exc.Message);
                if (!string.IsNullOrEmpty(LocalComandResult))
                {
                    LoadControl.RefreshControl.MergeMessageResult(LocalComandResult);
                }
                Default.bDSMappedTable = false;
                return;
            }
            finally
            {
                // Runs on every exit, including the early return, so the shared command text is
                // cleared and the row count refreshed.
                UpdateCommit();
            }
            // An empty result means success. A completed read with a _Temp2 table also gets a
            // final CountTemps, which updates the row count and the block-extension decision.
            if (string.IsNullOrEmpty(LocalComandResult))
            {
                DSBulkCopyConfirm = 1;
                if (LoadControl.RefreshControl.Odata_IsEOF && MainConnector.DataWarehouse.ExecuteScalar(@"
        			IF OBJECT_ID(N'[" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp2]', 'U') IS NOT NULL
						SELECT 1
					ELSE
						SELECT 0", 500) == 1)
                {
                    CountTemps(stmCurr);
                }
                if (DSLog.bDebug_on)
                {
                    long _SQLRowCount = 0;
                    // In debug mode, a zero count is recounted from the staging tables before it
                    // is logged.
                    if (LoadControl.RefreshControl.DSBulkCopy_RowCount == 0) DS_RowCount();
                    _SQLRowCount = LoadControl.RefreshControl.DSBulkCopy_RowCount;
                    Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded.", _SQLRowCount), "_",
                        DSConstantArea.ETLExecutableName, 80, DSLog.bDebug_on, DSLog.bDebug_on);
                }
            }
            else
            {
                try
                {
                    LoadControl.RefreshControl.MergeMessageResult(LocalComandResult);
                    DSBulkCopyConfirm = -1;
                    // Errors already formatted as Odata 0100, 0200 or 0099 messages are not logged
                    // again with the statement structures.
                    if (!LocalComandResult.Contains("Odata[0100") && !LocalComandResult.Contains("Odata[0200") && !LocalComandResult.Contains("Odata[0099"))
                    {
                        Default.DSUtilLog("[DS ERROR : 4304,Odata]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                            "Statement : " + LoadControl.RefreshControl.Data_Source_Statement + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")" +
                            "\r\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n" +
                            "               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }
                }
                catch { }
            }
            if (_DiscardedRecords > 0)
            {
                // MergeMessageResult may change ComandAbort, so the flag is saved and restored; a
                // warning about discarded records must not abort the load.
                bool tmpCmdc = LoadControl.RefreshControl.ComandAbort;
                LoadControl.RefreshControl.MergeMessageResult(string.Format("{0}: {1:#,##0} record(s) were discarded while reading the OData response and were not loaded. The first {2} occurrence(s) are detailed in the log." ,
                    Default.DSinfo_TableName, _DiscardedRecords, (_DiscardedRecords < 5 ? _DiscardedRecords : 5)), false);
                LoadControl.RefreshControl.ComandAbort = tmpCmdc;
            }
            // The list of over-long fields is shared state filled outside this method; when it is
            // non-empty, a warning about the 500,000-character limit is added.
            if (DSConstantArea.gAppCstWannelist != "")
            {
                LoadControl.RefreshControl.MergeMessageResult(Default.DSinfo_TableName + ", the field(s): " + DSConstantArea.gAppCstWannelist + @" exceeds 500,000 characters per line, need the need to use the field(s) or reduce the size of the field(s) in the DW for better load performance and searches. In this load, these fields will be truncated to 500,000 characters.");
            }
        }
        /// <summary>
        /// Sets the row count to the sum of the rows in _Temp and _Temp2, replacing the running
        /// estimate kept while parsing.
        /// </summary>
        private static void DS_RowCount()
        {
            LoadControl.RefreshControl.DSBulkCopy_RowCount =
                MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim()) +
                MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim());
        }
        /// <summary>
        /// Called after every successful batch: stops the refresh counter timer, clears the shared
        /// command so a stale batch cannot run again, and recounts the rows.
        /// </summary>
        private static void UpdateCommit()
        {
            DSTimers.RefreshUpdatedLineCounter.Stop();
            DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
            DS_RowCount();
        }
        /// <summary>
        /// Decides whether block reading should widen, recording the answer in Odata_atExt. Full
        /// and constant-accuracy loads only recount rows. Delta loads compare the lowest and
        /// highest delta values in _Temp with the previous source value and count overlapping rows
        /// in _Temp2; when the block covers only one delta value or is mostly rows already held, it
        /// grows by one eighth of the block limit.
        /// </summary>
        private static void CountTemps(RENBELIX.Model.DSStatement stmCurr)
        {
            string _BName = string.Empty;
            string _EName = string.Empty;
            try
            {
                LoadControl.RefreshControl.Odata_atExt = false;
                // Initial and constant-accuracy loads only need the row count, so no widening is
                // tested.
                if (LoadControl.RefreshControl.Load_Initial || LoadControl.RefreshControl.Load_ConstantAccuracy)
                {
                    LoadControl.RefreshControl.DSBulkCopy_RowCount = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true) +
                    MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                }
                else
                {
                    // Lowest delta value in _Temp, converted to text with Delta_Convert; when
                    // _Temp does not exist, Delta_ColumnControlValue is used instead, or NULL when
                    // it is empty.
                    _BName = MainConnector.DataWarehouse.ExecuteScalar_Obj(@"
                                    " + DSConstantArea.SQLDATEFORMAT + @"
                                    DECLARE @DVC_LMDT Char(" + LoadControl.RefreshControl.Delta_Size + ") = NULL,@DV_LMDT " + LoadControl.RefreshControl.Delta_DataType_Target + @" = NULL,@DV_Count int = 0;
                                    IF OBJECT_ID(N'[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false)) + "].[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false)) + @"_Temp]', 'U') IS NOT NULL
                                    BEGIN
                                       Set @DV_LMDT = (Select top 1 (Min(" + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @")) FROM [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK));
                                       IF(@DV_LMDT " + LoadControl.RefreshControl.Delta_Value_NullOrEmpty + @") Set @DV_LMDT = null;
                                    END
                                    ELSE Set @DV_LMDT = (" + (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_ColumnControlValue) ? "NULL" : LoadControl.RefreshControl.Delta_ColumnControlValue) + @")
                                    IF(@DV_LMDT " + LoadControl.RefreshControl.Delta_Value_NullOrEmpty + @" or @DV_LMDT is null)  Set @DVC_LMDT = Null;
                                    Select @DVC_LMDT = (" + LoadControl.RefreshControl.Delta_Convert + @")
                                    Select @DVC_LMDT", 0).ToString();
                    // Same query for the highest delta value.
                    _EName = MainConnector.DataWarehouse.ExecuteScalar_Obj(@"
                                    " + DSConstantArea.SQLDATEFORMAT + @"
                                    DECLARE @DVC_LMDT Char(" + LoadControl.RefreshControl.Delta_Size + ") = NULL,@DV_LMDT " + LoadControl.RefreshControl.Delta_DataType_Target + @" = NULL,@DV_Count int = 0;
                                    IF OBJECT_ID(N'[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false)) + "].[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false)) + @"_Temp]', 'U') IS NOT NULL
                                    BEGIN
                                       Set @DV_LMDT = (Select top 1 (Max(" + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @")) FROM [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK));
                                       IF(@DV_LMDT " + LoadControl.RefreshControl.Delta_Value_NullOrEmpty + @") Set @DV_LMDT = null;
                                    END
                                    ELSE Set @DV_LMDT = (" + (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_ColumnControlValue) ? "NULL" : LoadControl.RefreshControl.Delta_ColumnControlValue) + @")
                                    IF(@DV_LMDT " + LoadControl.RefreshControl.Delta_Value_NullOrEmpty + @" or @DV_LMDT is null)  Set @DVC_LMDT = Null;
                                    Select @DVC_LMDT = (" + LoadControl.RefreshControl.Delta_Convert + @")
                                    Select @DVC_LMDT", 0).ToString();
                    // Empty datetime results become a fixed minimum date, so the comparisons and
                    // DateTime.Parse below never see an empty string.
                    if (LoadControl.RefreshControl.Delta_DataType_Target.ToLower().Contains("datetime"))
                    {
                        if (string.IsNullOrEmpty(_EName)) {
                            _EName = "1754-01-01 00:00:00.000";
                        }
                        if (string.IsNullOrEmpty(_BName)) {
                            _BName = "1754-01-01 00:00:00.000";
                        }
                    }
                    // A block whose lowest and highest delta values match, or whose highest value
                    // equals the previous source value, has not moved forward and must be widened.
                    if (_EName == _BName || LoadControl.RefreshControl.Delta_Conditional_Source_Value == _EName)
                    {
                        LoadControl.RefreshControl.Odata_atExt = true;
                    }
                    // For datetime deltas, a previous source value later than the block's highest
                    // value also widens the block.
                    if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value) && !string.IsNullOrEmpty(_EName))
                    {
                        if (LoadControl.RefreshControl.Delta_DataType_Target.ToLower().Contains("datetime"))
                        {
                            if (DateTime.Parse(LoadControl.RefreshControl.Delta_Conditional_Source_Value) > DateTime.Parse(_EName))
                            {
                                LoadControl.RefreshControl.Odata_atExt = true;
                            }
                        }
                    }
                    // Otherwise the counts decide: EndOldRows counts _Temp2 rows that meet the
                    // load condition against the lowest value, currJ counts all _Temp2 rows, and
                    // currI counts the _Temp rows.
                    if (!LoadControl.RefreshControl.Odata_atExt)
                    {
                        int EndOldRows = 0;
                        // Skipped for initial loads and constant control columns, which have no
                        // overlap with earlier data.
                        if (!LoadControl.RefreshControl.Load_Initial && !LoadControl.RefreshControl.Load_ControlIsConstant)
                        {
                            EndOldRows = MainConnector.DataWarehouse.ExecuteScalar(@"
        						IF OBJECT_ID(N'[" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp2]', 'U') IS NOT NULL
									    SELECT count(*) FROM [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp2] WITH (NOLOCK)
                                            WHERE " + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + " " + DSCMapping.LoadCondition(LoadControl.RefreshControl.Delta_DataType_Target.ToUpper(), _BName) + @"
								ELSE
									SELECT 0", 500);
                        }
                        int currJ = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                        int currI = 0;
                        if (currJ > 0)
                        {
                            currI = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                            if (LoadControl.RefreshControl.Delta_Conditional_Source_Value != _BName && EndOldRows == currJ) currJ = 0;
                            // Row count = _Temp2 rows − overlapping rows + _Temp rows. When the
                            // source value differs from the lowest value and every _Temp2 row
                            // overlaps, _Temp2 counts as empty.
                            LoadControl.RefreshControl.DSBulkCopy_RowCount = currJ - EndOldRows + currI;
                        }
                        // _Temp is counted here when _Temp2 is empty, or when the block page limit
                        // has grown beyond page size × default block limit.
                        if (currI == 0)
                        {
                            if (currJ == 0 || LoadControl.RefreshControl.Odata_RowPageLimit * LoadControl.RefreshControl.Odata_DefaultBlockLimit < LoadControl.RefreshControl.Odata_BlockPageLimit)
                            {
                                currI = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                            }
                        }
                        if (!LoadControl.RefreshControl.Load_Initial && !LoadControl.RefreshControl.Load_ControlIsConstant)
                        {
                            // With no _Temp2 rows, or more _Temp rows than a default block, the
                            // overlap is measured in _Temp instead: first against the lowest
                            // value, then, when nothing or everything matched, against the highest
                            // value.
                            if (currJ == 0 || currI > LoadControl.RefreshControl.Odata_RowPageLimit * LoadControl.RefreshControl.Odata_DefaultBlockLimit)
                            {
                                EndOldRows = 0;
                                EndOldRows = MainConnector.DataWarehouse.ExecuteScalar(@"
                                        SELECT count(*) FROM [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK)
                                                    WHERE" + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + " " + DSCMapping.LoadCondition(LoadControl.RefreshControl.Delta_DataType_Target.ToUpper(), _BName), 500);
                                if (currI == 0 || currI == EndOldRows)
                                {
                                    EndOldRows = 0;
                                    EndOldRows = MainConnector.DataWarehouse.ExecuteScalar(@"
                                            SELECT count(*) FROM [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK)
                                                        WHERE" + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + " " + DSCMapping.LoadCondition(LoadControl.RefreshControl.Delta_DataType_Target.ToUpper(), _EName), 500);
                                    if (currJ == 0){
                                        currJ = currI;
                                    }
                                }
                            }
                        }
                        // Widen when more than 70% of _Temp2 overlaps. Example: 1,000 rows with
                        // 800 overlapping gives 800 > 700, so the block grows.
                        if (EndOldRows > currJ * 0.7)
                        {
                            LoadControl.RefreshControl.Odata_atExt = true;
                        }
                    }
                }
            }
            catch
            {
                // When the counts cannot be read, the block is widened anyway and reading goes on,
                // rather than stopping the load.
                LoadControl.RefreshControl.Odata_atExt = true;
                Default.DSUtilLog("            Failed to determine the block advance control, continues reading on the following pages without moving the block.", "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }
            // Growth adds one eighth of the block limit, for example 16 blocks become 18; with
            // 5,000 rows per page the block page limit becomes 90,000.
            if (LoadControl.RefreshControl.Odata_atExt)
            {
                LoadControl.RefreshControl.Odata_BlockLimit += LoadControl.RefreshControl.Odata_BlockLimit / 8;
                LoadControl.RefreshControl.Odata_BlockPageLimit = LoadControl.RefreshControl.Odata_RowPageLimit * LoadControl.RefreshControl.Odata_BlockLimit;
                Default.DSUtilLog(string.Format("            Extended page block ({0:#,##0} Rows.) control({1}) of kept same values({2}).", LoadControl.RefreshControl.Odata_BlockPageLimit, stmCurr.Work_DeltaColumnCntrl, _BName), "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                LoadControl.RefreshControl.Odata_atExt = true;
            }
        }
        /// <summary>
        /// Builds Odata_Query_Option from the statement text, the extraction sort settings and an
        /// optional supplementary filter. The result holds "&amp;$filter=…" and "&amp;$orderby=…"
        /// parts that ExecuteBulkCopy appends to the request path. bDisplay only controls whether
        /// the chosen options are logged.
        /// </summary>
        public static void AjustControls(ref RENBELIX.Model.DSStatement stmCurr, bool bDisplay = false, string QuerySupplementary = "")
        {
            string _Options_Query = "";
            // The option is always rebuilt from scratch, so options from an earlier statement
            // cannot leak into this one.
            LoadControl.RefreshControl.Odata_Query_Option = string.Empty;
            string _LiF = "";
            int inc = 0;

            string tmpDSLSQL = LoadControl.RefreshControl.Data_Source_Statement;
            if (!string.IsNullOrEmpty(QuerySupplementary))
            {
                // The supplementary filter carries a placeholder for the delta column, which is
                // replaced by the active filter column names before the SQL-to-OData conversion.
                if (QuerySupplementary.Contains(DSConstantArea.DeltaColumnCntrl))
                {
                    QuerySupplementary = QuerySupplementary.Replace(DSConstantArea.DeltaColumnCntrl, stmCurr.ActiveFilterColumnsName);
                }
                QuerySupplementary = DSToolkitBase.DSUnBracket(DSToolkitBase.DSFilterSQLtoOdata(QuerySupplementary), false);
            }
            do
            {
                // Removes spaces between "$orderby" or "$filter" and the following text, so later
                // searches for "$orderby=" and "$filter=" find them.
                tmpDSLSQL = DSToolkitBase.DSReplace(tmpDSLSQL, "$orderby ", "$orderby", StringComparison.CurrentCultureIgnoreCase);
            } while (!(tmpDSLSQL.ToLower().Contains("$orderby=") || !tmpDSLSQL.ToLower().Contains("$orderby ")));
            do
            {
                tmpDSLSQL = DSToolkitBase.DSReplace(tmpDSLSQL, "$filter ", "$filter", StringComparison.CurrentCultureIgnoreCase);
            } while (!(tmpDSLSQL.ToLower().Contains("$filter =") || !tmpDSLSQL.ToLower().Contains("$filter ")));
            // A leading "?" before these options becomes "&", since the option string is always
            // appended after the path's own query.
            tmpDSLSQL = DSToolkitBase.DSReplace(tmpDSLSQL, "?$orderby ", "&$orderby", StringComparison.CurrentCultureIgnoreCase);
            tmpDSLSQL = DSToolkitBase.DSReplace(tmpDSLSQL, "?$filter ", "&$filter", StringComparison.CurrentCultureIgnoreCase);
            tmpDSLSQL = DSToolkitBase.DSUnBracket(DSToolkitBase.DSFilterSQLtoOdata(tmpDSLSQL), false);

            string tempSortingExpression;

            // The statement's $orderby is moved into _Options_Query with a leading "&" and cut
            // from the statement, so the statement keeps only the path and its filter.
            if (tmpDSLSQL.ToLower().Contains("$orderby=") || tmpDSLSQL.ToLower().Contains("$filter="))
            {
                if (tmpDSLSQL.ToLower().Contains("$orderby="))
                {
                    _Options_Query = "&" + tmpDSLSQL.Substring(tmpDSLSQL.ToLower().IndexOf("$orderby="));
                    tmpDSLSQL = tmpDSLSQL.Substring(0, tmpDSLSQL.ToLower().IndexOf("$orderby=")).TrimEnd(new char[] { '&' });
                }
                string _SQLFilter = "";
                if (tmpDSLSQL.ToLower().Contains("$filter="))
                {
                    _LiF = tmpDSLSQL;
                    inc = _LiF.ToLower().IndexOf("$filter=");
                    // A filter at the very start of the text (index 0) is not taken from the
                    // statement.
                    if (inc > 0)
                    {
                        _SQLFilter = _LiF.Substring(inc + 8);
                        // When both filters exist and neither contains the other, they are joined
                        // with "and". Example: "Status eq 'A'" and "ModDate ge 2024-01-01" give
                        // "&$filter=(Status eq 'A') and (ModDate ge 2024-01-01)"; otherwise only
                        // the statement's filter is used.
                        if (!string.IsNullOrEmpty(QuerySupplementary) && !QuerySupplementary.Contains(_SQLFilter.Trim()) && !_SQLFilter.Contains(QuerySupplementary.Trim()))
                        {
                            QuerySupplementary = "&$filter=(" + _SQLFilter + ") and (" + QuerySupplementary.Replace("$filter=", "") + ")";
                        }
                        else
                        {
                            QuerySupplementary = "&$filter=" + _SQLFilter;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(_Options_Query))
            {
                if (stmCurr.ExtractionSortType != 0 && !_Options_Query.Contains("$orderby="))
                {
                    _Options_Query = "";
                }
            }

            // The replace-filter columns serve as the sorting expression for sort types 1 and 2.
            tempSortingExpression = stmCurr.ReplaceFilterColumnsName;

            if (string.IsNullOrEmpty(_Options_Query))
            {
                // Without an explicit $orderby in the statement, the sort type decides the order:
                // -1 none, 0 the unique key, 1 the sorting expression followed by the unique key,
                // 2 the replace-filter columns, 3 the configured sort expression. Example for type
                // 1: "ModDate" and key "Id" give "$orderby=ModDate,Id ".
                switch (stmCurr.ExtractionSortType)
                {

                    case -1:
                        _Options_Query = "";
                        break;
                    case 0:
                        if (!string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns))
                        {
                            _Options_Query = "$orderby=" + stmCurr.Work_LoadUKColumns + " ";
                        }
                        break;
                    case 1:
                        if (!string.IsNullOrEmpty(tempSortingExpression))
                        {
                            if (!string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns))
                            {
                                _Options_Query = "$orderby=" + tempSortingExpression + "," + stmCurr.Work_LoadUKColumns + " ";
                            }
                            else
                            {
                                _Options_Query = "$orderby=" + tempSortingExpression;
                            }
                        }
                        else if (!string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns))
                        {
                            _Options_Query = "$orderby=" + stmCurr.Work_LoadUKColumns;
                        }
                        break;
                    case 2:
                        if (!string.IsNullOrEmpty(stmCurr.ReplaceFilterColumnsName))
                        {
                            _Options_Query = "$orderby=" + stmCurr.ReplaceFilterColumnsName;
                        }
                        else if (!string.IsNullOrEmpty(tempSortingExpression))
                        {
                            _Options_Query = "$orderby=" + tempSortingExpression;
                        }
                        break;

                    case 3:
                        if (!string.IsNullOrEmpty(stmCurr.ExtractionSortExpression))
                        {
                            _Options_Query = "$orderby=" + stmCurr.ExtractionSortExpression + " ";
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (bDisplay)
            {
                bDisplay = false;
                Default.DSUtilLog("           " + stmCurr.vStatement_Name_Statement + @"     
                                                        Query Option subscribed in the Statement", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bForceWriteLocalFile);
            }
            // Delta and upsert loads (job types 2 and 3) always get at least the unique key order,
            // since their paging needs a stable order; other job types only turn on logging here.
            if (stmCurr.ExtractionSortType > -1)
            {
                if (LoadControl.RefreshControl.Work_JobType != 2 && LoadControl.RefreshControl.Work_JobType != 3)
                {
                    bDisplay = true;
                }
                else {
                    if (string.IsNullOrEmpty(_Options_Query))
                    {
                        if (!string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns))
                        {
                            _Options_Query = "&$orderby=" + stmCurr.Work_LoadUKColumns;
                        }
                    }
                }
            }
            // Incremental runs with a delta value are not logged, which keeps repeated block reads
            // quiet.
            if (bDisplay) {
                if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
                {
                    bDisplay = false;
                }
            }
            if (bDisplay)
            {
                if (string.IsNullOrEmpty(_Options_Query))
                {
                    Default.DSUtilLog("           " + stmCurr.vStatement_Name_Statement + @"     
                                                        Without Order", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bForceWriteLocalFile);
                }
                else {
                    Default.DSUtilLog(string.Format(@"           {0}     
                                                        Extraction Sort Type = {1} 
                                                                       Extraction Sort Expression : '{2}'
                                                                       Upsert Filter :'{3}'
                                                                       Replace Filter :'{4}'
                                                                       Unique Key  : '{5}'
                                                          Load type : {6} ", new object[]{
                    stmCurr.vStatement_Name_Statement,
                    stmCurr.ExtractionSortType, stmCurr.ExtractionSortExpression, stmCurr.UpsertFilterColumnsName,
                    stmCurr.ReplaceFilterColumnsName, stmCurr.Work_LoadUKColumns,
                    (int.Parse(stmCurr.vStatement_LoadType) == 2 ? "Replace, Control : " + tempSortingExpression :
                    (int.Parse(stmCurr.vStatement_LoadType) == 3 ? "Upsert, Control : " + tempSortingExpression :
                    (int.Parse(stmCurr.vStatement_LoadType) == 1 ? "Full" : "Append")))}).Replace(DSConstantArea.DeltaColumnCntrl, stmCurr.ActiveFilterColumnsName), "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bForceWriteLocalFile);
                }
            }

            // The chosen order is appended to the local statement text, which is then used to
            // decide whether the table name appears in it.
            if (!string.IsNullOrEmpty(_Options_Query))
            {
                tmpDSLSQL = tmpDSLSQL + " " + _Options_Query.Trim();
            }


            // When the statement names the source table, the supplementary filter and then the
            // order are placed in the shared option.
            if (tmpDSLSQL.Contains(LoadControl.RefreshControl.TableNameSource))
            {
                if (!string.IsNullOrEmpty(QuerySupplementary)) {
                    if (LoadControl.RefreshControl.Odata_Query_Option.Contains("$filter="))
                    {
                        LoadControl.RefreshControl.Odata_Query_Option = LoadControl.RefreshControl.Odata_Query_Option.Substring(0, LoadControl.RefreshControl.Odata_Query_Option.ToLower().IndexOf("$filter=")) + "$filter=(" + QuerySupplementary.Replace("&$filter=", "").Replace("$filter=", "") + ") and (" + stmCurr.Work_CtrlColumnSList.Substring(LoadControl.RefreshControl.Odata_Query_Option.ToLower().IndexOf("$filter=") + 8) + ")";
                    }
                    else
                    {
                        LoadControl.RefreshControl.Odata_Query_Option += "&$filter=" + QuerySupplementary.Replace("&$filter=", "").Replace("$filter=", "");
                    }
                }
                if (!LoadControl.RefreshControl.Odata_Query_Option.Contains(_Options_Query.Trim()))
                {
                    LoadControl.RefreshControl.Odata_Query_Option += ((string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option) ? " " : " &") + _Options_Query.Trim()).Replace("&&$", "&$");
                }
            }

            // " & " is turned into " &" so the separators look the same whichever branch added
            // them.
            LoadControl.RefreshControl.Odata_Query_Option = LoadControl.RefreshControl.Odata_Query_Option.Replace(" & ", " &");
            // The supplementary filter is always present in the result, even when the statement
            // did not name the table.
            if (!string.IsNullOrEmpty(QuerySupplementary))
            {
                if (!LoadControl.RefreshControl.Odata_Query_Option.Contains("filter="))
                {
                    LoadControl.RefreshControl.Odata_Query_Option = "&$filter=" + QuerySupplementary.Replace("$filter=", "");
                }
            }
            // Adds the order when missing. Example: "&$filter=X" plus "&$orderby=Id" gives
            // "&$filter=X &$orderby=Id", since the doubled "&&$" is collapsed.
            if (!LoadControl.RefreshControl.Odata_Query_Option.Contains(_Options_Query.Trim()))
            {
                LoadControl.RefreshControl.Odata_Query_Option += ((string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option) ? " " : " &") + _Options_Query.Trim()).Replace("&&$", "&$");
            }

            // The resulting option is logged with the placeholder replaced by the active filter
            // columns, unless this is a quiet incremental run.
            if (bDisplay || (!string.IsNullOrEmpty(LoadControl.RefreshControl.Odata_Query_Option)
                && string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value)))
            {
                Default.DSUtilLog(@"                    Query Option : " + LoadControl.RefreshControl.Odata_Query_Option.Replace(DSConstantArea.DeltaColumnCntrl, stmCurr.ActiveFilterColumnsName) + " ", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bForceWriteLocalFile);
            }
        }
        /// <summary>
        /// Prepares a load: clears the block review, block reading and EOF flags, builds a "&gt;="
        /// filter on the delta column from the previous source value, lets AjustControls turn it
        /// into query options, and then switches block review and block reading on.
        /// </summary>
        public static void MountControls(ref RENBELIX.Model.DSStatement stmCurr)
        {
            bool _EndOldRows = false;
            // All three flags start false, so nothing is left over from an earlier statement.
            LoadControl.RefreshControl.Odata_ActiveBlock_to_Review = _EndOldRows;
            LoadControl.RefreshControl.Odata_ActiveBlockReading = _EndOldRows;
            LoadControl.RefreshControl.Odata_IsEOF = _EndOldRows;
            string SuplementaryQuery = string.Empty;
            // Only runs with a previous delta value, which makes the load incremental.
            if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
            {
                switch (LoadControl.RefreshControl.Delta_DataType_Source.ToUpper())
                {
                    // Date types produce a DateTime'…' literal, which ExecuteBulkCopy rewrites
                    // with the service's offset. Example: "2024-01-01" gives " <delta placeholder>
                    // >= DateTime'2024-01-01'". "DATE" is checked first, so DATETIME columns take
                    // this branch.
                    case string t when (t != null && t.Contains("DATE")):
                        if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value)){
                            LoadControl.RefreshControl.Delta_Conditional_Source_Value = "1900-01-01";
                        }
                        SuplementaryQuery = " " + DSConstantArea.DeltaColumnCntrl + " >= DateTime'" + LoadControl.RefreshControl.Delta_Conditional_Source_Value + "'"; break;
                    // Numeric and bit types compare without quotes; since this is a substring
                    // check, BIGINT and SMALLINT match "INT" too.
                    case string t when (t != null && (t.Contains("BIT") || t.Contains("FLOAT") || t.Contains("MONEY")
                    || t.Contains("DECIMAL") || t.Contains("INT"))):
                        if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value)){
                            LoadControl.RefreshControl.Delta_Conditional_Source_Value = "0";
                        }
                        SuplementaryQuery = " " + DSConstantArea.DeltaColumnCntrl + " >= " + LoadControl.RefreshControl.Delta_Conditional_Source_Value + " "; break;
                    // Every other type is compared as quoted text.
                    default:
                        SuplementaryQuery = " " + DSConstantArea.DeltaColumnCntrl + " >= '" + LoadControl.RefreshControl.Delta_Conditional_Source_Value + "'"; break;
                }
            }
            // Options are always rebuilt with logging on, with an empty supplementary filter for
            // full loads.
            AjustControls(ref stmCurr, true, SuplementaryQuery);
            _EndOldRows = true;

            // Block review and block reading start active for every load; ExecuteBulkCopy switches
            // block reading off at the last page.
            LoadControl.RefreshControl.Odata_ActiveBlock_to_Review = _EndOldRows;
            LoadControl.RefreshControl.Odata_ActiveBlockReading = _EndOldRows;
        }
        public static string GetFirstValueInJsonArray(string text)
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                object root = serializer.Deserialize<object>(text);
                int count = 0;
                // Relies on the order of the deserialised keys: the second value is expected to be
                // the data array.
                foreach (var col in ((Dictionary<string, object>)root).Values)
                {
                    if (count == 1)
                    {
                        foreach (var value in ((Dictionary<string, object>)((object[])col)[0]).Values)
                        {
                            return value.ToString();
                        }
                    }
                    count++;
                }
            }
            catch (Exception) { }
            // Also returned when the array is empty or there is only one top-level value.
            return "";
        }
        /// <summary>
        /// Fetches one row from the given URL and returns the offset suffix of its first value:
        /// Gettimezonex keeps the real suffix when Laternative is true, and Gettimezone turns any
        /// offset into "Z" otherwise. Any failure returns an empty string, which makes
        /// ExecuteBulkCopy try the next probe.
        /// </summary>
        public static string GetEndCharsDate(string url, string authHeader, bool Laternative, bool allowUnsafeDownload)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Probes use the ten-minute timeout instead of the page timeout.
            request.Timeout = OdataRequestTimeoutMs;
            request.KeepAlive = false;
            if (!string.IsNullOrEmpty(authHeader))
            {
                request.Headers["Authorization"] = authHeader;
            }
            request.UserAgent = LoadControl.RefreshControl.Odata_UserAgent;
            string result = string.Empty;
            try
            {
                DateTime _Timer = DateTime.Now;
                using (var response = (HttpWebResponse)GetResponseSafely(request, allowUnsafeDownload))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var json = reader.ReadToEnd();
                    if (Laternative)
                    {
                        result = Gettimezonex((GetFirstValueInJsonArray(json)));
                    }
                    else
                    {
                        result = Gettimezone((GetFirstValueInJsonArray(json)));
                    }
                }
                DSSocket.LineTracker(string.Format(@"      TimeZone test {0}  
                                                                   Response: {1:#,##0}ms"
                                    , request.Address, DateTime.Now.Subtract(_Timer).TotalMilliseconds), DSToolkitBase.LineNumber(2775));
            }
            catch { result = string.Empty; }
            // Empty when the request failed, the value was shorter than 20 characters, or it had
            // no offset.
            return result;
        }
        /// <summary>
        /// Every request in this file is sent through this method, so the data source's download
        /// setting is applied the same way everywhere.
        /// </summary>
        private static WebResponse GetResponseSafely(HttpWebRequest request, bool allowUnsafeDownload)
        {
            if (allowUnsafeDownload) {
                request.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
            }
            return request.GetResponse();
        }
        /// <summary>
        /// Wraps a batch of INSERTs in one transaction. With XACT_ABORT ON, a runtime error in any
        /// statement rolls back the whole batch, so a page is written completely or not at all.
        /// NOCOUNT suppresses the per-row count messages of large batches.
        /// </summary>
        private static string WrapInsertBlock(string sInserts) {
            if (string.IsNullOrWhiteSpace(sInserts)) {
                return sInserts;
            }
            // Blank input is returned unchanged because an empty transaction would send statements
            // with nothing to do.
            return "SET NOCOUNT ON;\r\n" +
                   "SET XACT_ABORT ON;\r\n" +
                   "BEGIN TRANSACTION;\r\n" + sInserts + "\r\n" +
                   "COMMIT TRANSACTION;\r\n" +
                   "SET XACT_ABORT OFF;\r\n" +
                   "SET NOCOUNT OFF;";
        }
        /// <summary>
        /// Turns an INSERT batch into an upsert. A merging table named "T_&lt;table&gt;_MERGING" is
        /// dropped if it exists and recreated with the temp structure. The INSERTs are redirected
        /// to it, MergeTemporaryData merges it into the output table with the given condition, and
        /// it is dropped again. Batch separators split the steps.
        /// </summary>
        private static string MergeDataCommand(RENBELIX.Model.DSStatement stmCurr, string Command, string oDATA_Upsert_Conditional, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            // Every occurrence of TableName_Out inside the output name is replaced, keeping the
            // schema and any text around it.
            string oTable = LoadControl.RefreshControl.Output_TableName.Replace(DSDataWarehouse.TableName_Out, "T_" + DSDataWarehouse.TableName_Out + "_MERGING");
            // The merge text is generated before the INSERTs are redirected, so it reads from the
            // merging table and writes into the real output table.
            string mCommand = LoadControl.RefreshControl.MergeTemporaryData("", "", oDATA_Upsert_Conditional, oTable, LoadControl.RefreshControl.Output_TableName, true, stmCurr);
            // Redirection is a plain text replacement of the output table name in the INSERT
            // statements.
            Command = @"
                                            IF OBJECT_ID('" + oTable + @"', 'U') IS NOT NULL DROP TABLE " + oTable + @";
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                            CREATE TABLE " + oTable + @" (" + stmCurr.Work_LoadTempStructure + @")
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                            " + Command.Replace(LoadControl.RefreshControl.Output_TableName, oTable) + @"
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                " + mCommand + @"
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                            IF OBJECT_ID('" + oTable + @"', 'U') IS NOT NULL DROP TABLE " + oTable + @";";
            return Command;
        }
        /// <summary>
        /// Extracts an ISO offset from a date text, keeping its real value. The first 19
        /// characters, "yyyy-MM-ddTHH:mm:ss", are skipped. "2024-03-05T10:20:30Z" gives "Z",
        /// "2024-03-05T10:20:30.123-03:00" gives "-03:00", and "2024-03-05T10:20:30+02:00" gives
        /// "+02:00". Text shorter than 20 characters, or with no suffix, gives an empty string.
        /// </summary>
        public static string Gettimezonex(string fiedDateTime)
        {
            string _TimeZone = string.Empty;
            try
            {
                // Null input throws inside the try and also gives an empty string.
                if (fiedDateTime.ToString().Length < 20)
                {
                    _TimeZone = string.Empty;
                }
                else if (fiedDateTime.ToString().Substring(19).Contains("Z"))
                {
                    _TimeZone = "Z";
                }
                else if (fiedDateTime.ToString().Substring(19).Contains("-"))
                {
                    // The suffix starts at the last "-", which for a value with an offset is the
                    // offset sign and not a date separator.
                    _TimeZone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("-"));
                }
                else if (fiedDateTime.ToString().Substring(19).Contains("+"))
                {
                    _TimeZone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("+"));
                }
            }
            catch { }
            return _TimeZone;
        }
        /// <summary>
        /// Same detection as Gettimezonex, but any offset found is returned as "Z", so the value
        /// only shows whether an offset exists.
        /// </summary>
        public static string Gettimezone(string fiedDateTime)
        {
            string _TimeZone = string.Empty;
            try
            {
                if (fiedDateTime.ToString().Length < 20)
                {
                    _TimeZone = string.Empty;
                }
                else if (fiedDateTime.ToString().Substring(19).Contains("Z"))
                {
                    _TimeZone = "Z";
                }
                else if (fiedDateTime.ToString().Substring(19).Contains("-"))
                {
                    _TimeZone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("-"));
                }
                else if (fiedDateTime.ToString().Substring(19).Contains("+"))
                {
                    _TimeZone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("+"));
                }
            }
            catch { }
            // Any detected offset becomes "Z", so DateTime literals rewritten with this value
            // always end in "Z".
            if (!string.IsNullOrEmpty(_TimeZone)) {
                _TimeZone = "Z";
            }
            return _TimeZone;
        }
        public static void ParseTypeODataV4(string _type, ref RENBELIX.Model.DsField field)
        {
            try
            {
                // Defaults for types that do not set their own size and scale.
                field.size = "4";
                field.precision = "0";
                field.scale = "0";
                // Matching is exact and case-sensitive, so "Int32" or "Edm.Int32" fall to the
                // default text type.
                switch (_type)
                {
                    case "string":
                    case "binary":
                        field.alias = "C";field.type = "varchar(max)";field.size = "-1"; break;
                    case "guid":
                        field.alias = "C";field.type = "varchar(40)";field.size = "40"; break;
                    case "boolean":
                        field.alias = "L";field.type = "bit"; break;
                    case "byte":
                        field.alias = "I";field.type = "tinyint"; break;
                    case "time":
                    case "datetime":
                    case "datetimeoffset":
                        // Time and offset types are all stored as datetime, so offsets are not
                        // kept in the column type.
                        field.alias = "T";field.type = "datetime"; break;
                    case "double":
                    case "single":
                    case "decimal":
                        field.alias = "N";field.type = "numeric(30,6)";field.size = "30";field.precision = "30";field.scale = "6"; break;
                    case "int16":
                    case "int32":
                    case "int64":
                    case "sbyte":
                        field.alias = "I";field.type = "int"; break;
                    // Unknown types are stored as unlimited text, so no value is lost.
                    default:
                        field.alias = "C";
                        field.type = "varchar(max)";
                        field.size = "-1";
                        break;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Creates the _Temp staging table when it is missing, then adds the union and entity ID
        /// columns when they are configured and missing. Both statements only create what is
        /// missing, so existing rows stay. Used after a failed batch before the batch is sent
        /// again.
        /// </summary>
        public static void RECREATETABLE(bool OptimaseBulkCopy, string Load_Definition_ColumnCID, string Work_LoadTempStructure)
        {
            // The create statement builds the table from the extra column definitions followed by
            // the statement's temp structure, the same column order the batches assume.
            MainConnector.DataWarehouse.ExecuteNonQuery(@"
                   " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out.ToString()), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                      CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                            ("+Load_Definition_ColumnCID + Work_LoadTempStructure + @");",
                            MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                            MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On,
                            MainConnector.DataWarehouse.ProcessWait_Off, null, true);
            // With no union or entity ID column configured, this sends only whitespace.
            MainConnector.DataWarehouse.ExecuteNonQuery(@" 
                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_UnionID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_UnionID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_UnionID + ";" + DSConstantArea.MarksEndBatchBlocks) + @"
                                                " + (string.IsNullOrEmpty(LoadControl.RefreshControl.Load_Name_Column_EntityID) ? "" : @"IF NOT EXISTS (SELECT 1 FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id
                                                    WHERE t.name = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' AND " + @"
                                                         SCHEMA_NAME(t.schema_id) = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"' AND " + @"
                                                         c.name = '" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(LoadControl.RefreshControl.Load_Name_Column_EntityID), false) + @"')  
                                                        ALTER TABLE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                                ADD " + LoadControl.RefreshControl.Load_Definition_Column_EntityID + ";" + DSConstantArea.MarksEndBatchBlocks),
                                                        MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                        MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On,
                                                        MainConnector.DataWarehouse.ProcessWait_Off, null, true);
        }
        public static HttpWebRequest ConnectOdata(string Url, string authHeader)
        {
            // A plain substring test, so the check also matches those strings anywhere in the URL,
            // including its query.
            if (Url.Contains("127.0.0.1") || Url.Contains("localhost"))
                throw new InvalidOperationException("Localhost URLs are not allowed.");

            // Relative URLs and schemes such as ftp or file end with ArgumentException before any
            // request object exists.
            if (!Uri.TryCreate(Url, UriKind.Absolute, out Uri uriResult) ||
                (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("Invalid URL");
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uriResult);
            if (!string.IsNullOrEmpty(authHeader))
            {
                request.Headers["Authorization"] = authHeader;
            }
            request.UserAgent = LoadControl.RefreshControl.Odata_UserAgent;
            // Uses the same ten-minute timeout as the offset probes.
            request.Timeout = OdataRequestTimeoutMs;
            request.KeepAlive = false;
            return request;
        }
    }
}
