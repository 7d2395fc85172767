/*
 * Pages through an OData entity set and writes each row as an INSERT into warehouse staging
 * tables. ExecuteBulkCopy turns the statement's SQL-like filter and ordering into $filter,
 * $orderby and $top, probes the service once, then loops: fetch a page, parse Atom XML entries or
 * a JSON value array, run the batched INSERTs (wrapped by MergeDataCommand for merge jobs) and
 * advance $skip. Paging position, page and block sizes and end-of-data flags are static
 * RefreshControl fields shared with MountControls, which folds the delta condition into the
 * statement, and CountTemps, which widens the block. Time-zone helpers supply DateTime literal
 * suffixes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public class RENBELIXOdataLoad
    {
        /// <summary>
        /// Returns nothing; the outcome travels through DSBulkCopyConfirm, which ends as 1 when no
        /// error text was gathered and -1 on cancellation or failure, and a page is only parsed
        /// while it is still 0. LocalComandResult is a by-value copy used as a local error buffer:
        /// any text left in it, other than the Check sentinel, stops the loop and is merged into
        /// RefreshControl's message at the end. The three ColumnCID strings describe constant
        /// columns added to every row for job type 1.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            try
            {
                // Stops the line-update clock and switches the table ping on before any network
                // traffic; the finally block and the closing steps recount rows and refresh the
                // update line.
                DSTimers.LoadCntrlUpdLinesClock.Stop();
                DSTimers.LoadPingTableON();

                #region Optimize the process of loading big tables

                // True while the load runs in paged mode, where $top and a growing $skip fetch one
                // page per loop pass; cleared when the service cannot page, when the block limit
                // is reached or after a warehouse error.
                bool BulkCopyControl = false;
                // Set by the page-closing step when the same page must be requested again; the
                // outer catch then retries instead of failing.
                bool OptimaseClosed = false;
                // Counts re-reads of the same page; a value from 1 to 4 makes the closing step
                // request the page again, and the outer catch gives up after 10 tries on a page
                // with no rows.
                int Attempts = 0;
                // Number of failed sends of the current URL; reset to 0 after every successful
                // response and after each query simplification, and the recovery branches compare
                // it with 1 to 4 to choose what to change next.
                int Execute_Resend_ODATA = 0;
                // Caps reconnects after a remote-connection failure with no status code at three
                // between successful responses.
                int Reconnect_Attempts = 0;
                long number = 0;
                // z counts rows finished on the current page; it decides end of data (fewer rows
                // than the page limit), moves $skip forward and guards the query-trimming
                // branches, which only fire while z and the skip counter are both 0.
                long z = 0;
                // y and number count entry start tags since the last flush; y is compared with
                // Batch_Limit and number with Batch_Size.
                long y = 0;
                // 5 * 1024 = 5,120 entries are collected before the XML reader sends the
                // accumulated INSERT text to the warehouse as one command.
                long Batch_Limit = 5*1024;
                long Batch_Size = 5*1024;

                string Check = string.Empty;
                // Query-string separator; '?' is added when the path has no query yet and '&'
                // otherwise, and the pair '?$top' serves as the anchor where $skip is inserted.
                string valor = "?";
                string ColumnValue = string.Empty;
                string ColunmStatement = string.Empty;
                // In an Atom feed each row is an entry element and each property a d:-prefixed
                // element; the reader uses these two names to find row boundaries and column
                // values.
                string key = "entry";
                string DSElement2 = "d:";
                string sep = ",";
                string Collumns_Name = string.Empty;

                // Sentinel message: whenever LocalComandResult equals it exactly after a
                // successful execute it is cleared, so it never stops the load on its own.
                Check = "[DS ERROR : 3710] Attention! Failure load this table, check the availability of the data.";

                // Rows requested per page; a local copy, kept in step with
                // RefreshControl.Odata_RowPageLimit only where the code assigns one from the
                // other.
                long odata_RowPageLimit = RefreshControl.Odata_RowPageLimit;
                // Pause in milliseconds taken from the data source, used to throttle successive
                // page requests and non-paged batches.
                int DSOptime_Microseconds = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OPause;

                // nowTime marks the start of the current page or batch; nowODataTime minus nowTime
                // gives the elapsed time used for throttling.
                DateTime nowTime = System.DateTime.Now;
                DateTime nowODataTime = System.DateTime.Now;
                TimeSpan ts;
                #endregion

                #region build authentication string
                string authInfo = string.Empty;
                // The credential is 'user:password' encoded as Base64 using the system default
                // code page; with a blank user name authInfo stays empty and the Authorization
                // header later carries only the configured scheme value.
                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Username.Trim() != string.Empty)
                {
                    authInfo = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Username + ":" + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Password;
                    authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                }
                #endregion

                #region start a new http web request
                string stringInsert = string.Empty;
                string PK_Key = string.Empty;
                string strUrl = string.Empty;
                string _bodystr = string.Empty;
                // Allows CountTemps to be called while the load sits inside the block window;
                // CountTemps clears it and sets it again only when the block must grow.
                RefreshControl.Odata_atExt = true;
                #endregion

                #region Read data from source datasource
                string XML_Key = string.Empty;
                string instable = Default.InsTablename;
                // Prefers the entity name recorded in the source metadata; if the data source or
                // table key is missing the lookup throws and InsTablename is kept.
                try { instable = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[Default.InsTablename].name; }
                catch { }

                string Temps = string.Empty;

                // With no name at all, the statement mapping derives one and both the local and
                // the shared InsTablename take it.
                if (string.IsNullOrEmpty(instable + ""))
                {
                    DSCMapping.SetTableName(stmCurr);
                    instable = Default.InsTablename = stmCurr.vStatement_DsTableName;
                }
                string URL1 = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OURL.Trim();
                // A trailing slash lets the entity path and its query be appended directly to form
                // each request URL.
                if (!URL1.EndsWith("/")) { URL1 = URL1.Trim() + "/"; }

                // Key columns are stripped of brackets so they can be used as-is in an $orderby
                // list.
                stmCurr.Work_LoadPKColumns = DSToolkitBase.DSUnBracket(stmCurr.Work_LoadPKColumns, false).Trim();

                string odataQueryExpression = "";

                #region mount odata query expression
                // Only full loads lift a WHERE clause out of the load statement; delta and merge
                // jobs get their condition from MountControls. The DSCMapping truncation helpers
                // are applied for WHERE and then for UNION, HAVING, GROUP BY, ORDER BY and JOIN,
                // and a non-empty remainder becomes a $filter option whose SQL operators are
                // rewritten further down.
                if (RefreshControl.Work_JobType != DSConstantArea.DefaultJobTypeValueDelta
                    && RefreshControl.Work_JobType != DSConstantArea.DefaultJobTypeValueMerge
                    && stmCurr.Work_LoadStatement.ToLower().Contains("where"))
                {
                    odataQueryExpression = DSCMapping.TruncateAfterWord(stmCurr.Work_LoadStatement, "WHERE").TrimStart();
                    odataQueryExpression = DSCMapping.TruncateBeforeWord(odataQueryExpression, "UNION");
                    odataQueryExpression = DSCMapping.TruncateBeforeWord(odataQueryExpression, "HAVING");
                    odataQueryExpression = DSCMapping.TruncateBeforeWord(odataQueryExpression, "GROUP BY");
                    odataQueryExpression = DSCMapping.TruncateBeforeWord(odataQueryExpression, "ORDER BY");
                    odataQueryExpression = DSCMapping.TruncateBeforeWord(odataQueryExpression, " JOIN");

                    if (!string.IsNullOrEmpty(odataQueryExpression))
                    {
                        // When the entity name itself still carries a WHERE, it is replaced by
                        // what TruncateBeforeWord keeps of the extracted expression before WHERE.
                        if (instable.ToLower().Contains(" where "))
                        {
                            instable = DSCMapping.TruncateBeforeWord(odataQueryExpression, "WHERE");
                        }
                        odataQueryExpression = "$filter=" + odataQueryExpression;
                    }
                }
                #endregion

                // Keyed branch, taken when key columns or a prepared ComTablename exist. Both
                // branches append $top with the page size and then the filter; this one also adds
                // ordering, either ComTablename or the key columns, so $skip paging follows a
                // fixed order. Example with 1,000 rows, entity Orders and key OrderID:
                // 'Orders?$top=1000 &$orderby=OrderID'. The space after the $top value serves as
                // an anchor: later page-size changes replace '$top=N ' or '$top=N&'.
                if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) || !string.IsNullOrEmpty(RefreshControl.ComTablename))
                {
                    if (!instable.Contains("$top"))
                    {
                        if (!instable.Contains(valor))
                        {
                            instable = instable + string.Format(valor + "$top={0} ", odata_RowPageLimit);
                        }
                        else
                        {
                            instable = instable + string.Format("$top={0} ", odata_RowPageLimit);
                        }
                    }
                    if (!string.IsNullOrEmpty(odataQueryExpression))
                    {
                        if (instable.Contains("$top"))
                        {
                            instable += "&" + odataQueryExpression;
                        }
                        else
                        {
                            instable += odataQueryExpression;
                        }
                    }

                    if (!string.IsNullOrEmpty(RefreshControl.ComTablename))
                    {
                        instable += RefreshControl.ComTablename;
                    }
                    else
                    {
                        instable = instable + "&$orderby=" + stmCurr.Work_LoadPKColumns;
                    }
                    BulkCopyControl = true;
                }
                else
                {
                    // Plain branch: same $top and filter handling with no ordering, so the probe
                    // request further down may switch the load to non-paged reading.
                    if (!instable.Contains("$top"))
                    {
                        if (!instable.Contains(valor))
                        {
                            instable = instable + string.Format(valor + "$top={0} ", odata_RowPageLimit);
                        }
                        else
                        {
                            instable = instable + string.Format("$top={0} ", odata_RowPageLimit);
                        }
                    }
                    if (!string.IsNullOrEmpty(odataQueryExpression))
                    {
                        if (instable.Contains("$top"))
                        {
                            instable += "&" + odataQueryExpression;
                        }
                        else
                        {
                            instable += odataQueryExpression;
                        }
                    }
                    BulkCopyControl = true;
                }


                // Turns the SQL-like condition into OData syntax: And/Or in any case become
                // lowercase, ' ORDER BY ' and ' WHERE ' become '&$orderby=' and '&$filter=', and
                // comparison operators become lt, gt, ge, le, ne and eq. Example: 'Qty >= 5 And
                // Kind <> 2' becomes 'Qty ge 5 and Kind ne 2'. The operator replacements need a
                // space on each side of the symbol, so 'a>=5' is left unchanged.
                instable = Default.DSReplace(instable, ")And ", ")and ", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, " And(", " and(", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, ")And(", ")and(", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, " And ", " and ", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, ")Or ", ")or ", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, " Or(", " or(", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, ")Or(", ")or(", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, " or ", " or ", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, " ORDER BY ", "&$orderby=", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, " WHERE ", "&$filter=", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, "ORDER BY[", "&$orderby=[", StringComparison.CurrentCultureIgnoreCase);
                instable = Default.DSReplace(instable, "WHERE[", "&$filter=[", StringComparison.CurrentCultureIgnoreCase);
                instable = instable.Replace(" < ", " lt ").Replace(" > ", " gt ").Replace(" >= ", " ge ");
                instable = instable.Replace(" <= ", " le ").Replace(" <> ", " ne ").Replace(" = ", " eq ");
                instable = instable.Replace(" != ", " ne ").Replace(" # ", " ne ").Replace(" <> ", " ne ");
                // Brackets around names are removed last, since OData expects bare property names.
                instable = DSToolkitBase.DSUnBracket(instable, false);
                string Str = string.Empty;
                string SelectColumns = string.Empty;
                string SColumns = string.Empty;
                string Temp = string.Empty;
                bool Temp_Delta = false;
                string Odata_Loadtype = string.Empty;

                // Job type 1 with constant-column definitions: SColumns holds the column names and
                // Temp the value expressions left after removing each name and every ' as '.
                // Example: names '[A],[B],' and content '1 as [A],2 as [B],' give SColumns
                // '[A],[B]' and Temp '1,2'. Every row later starts from these two lists, so the
                // constants come first in each INSERT.
                if (RefreshControl.Work_JobType == 1 && !string.IsNullOrEmpty(Load_Definition_ColumnCID))
                {
                    SColumns = Load_Name_ColumnCID.TrimEnd(new char[] {','});
                    Temp = Load_Content_ColumnCID.TrimEnd(new char[] {','});
                    foreach (string item in SColumns.Split(new char[] {','})) Temp = Temp.Replace(item, "").Replace(" as ", "");
                    Temps = Temp;
                    Collumns_Name = SColumns;
                    Temp_Delta = true;

                    // Drops and recreates <table>_Temp in the output schema with the constant
                    // columns followed by the statement's temporary structure; names placed inside
                    // string literals go through DSQuotMarks.
                    DSDataWarehouse.Master_SqlCommand.CommandText = @"
                            IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"') DROP TABLE[" + (DSDataWarehouse.TableSchemaName_Out) + "].[" + (DSDataWarehouse.TableName_Out) + @"_Temp]
                            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"') CREATE TABLE[" + (DSDataWarehouse.TableSchemaName_Out) + "].[" + (DSDataWarehouse.TableName_Out) + @"_Temp] (" + Load_Definition_ColumnCID + stmCurr.Work_LoadTempStructure + ");";

                    // If the staging table cannot be built, Temp_Delta becomes false, so the JSON
                    // reader omits the constant columns and RECREATETABLE builds the table without
                    // them.
                    if (!MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(195), 1600))
                    {
                        Temp_Delta = false;
                    }
                }

                // Optimaser: a one-time probe request is still pending. OptimaseRetry: the
                // one-time fallback after a forcibly closed connection is still available.
                // Second_Load_try: responses are read as Atom XML until one arrives whose content
                // type names neither XML nor HTML, after which the JSON reader is used for the
                // rest of the load.
                bool Optimaser = true;
                bool OptimaseRetry = true;
                bool Second_Load_try = true;
                // Merge jobs route every batch through MergeDataCommand, using the upsert
                // condition built from the key columns when they are set.
                bool OptimaseBulkCopy = false;
                string Conditional = string.Empty;

                if (RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueMerge)
                {
                    OptimaseBulkCopy = true;
                    if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns))
                    {
                        Conditional = RefreshControl.GetUpsert_Conditional(stmCurr);
                    }
                }

                string DSOdt_DTCNTx = string.Empty;
                {

                    // DSOdt_DTCNTx is the time-zone suffix appended to DateTime literals in the
                    // filter. With no remembered delta value, when the filter has such literals
                    // and the data source has no cached suffix, it is read from one sample row:
                    // first the delta column in descending order keeping the full offset, then
                    // without ordering, then LastModifiedDateTime from a Currency entity set, the
                    // last two giving only 'Z' or empty. The result is cached on the data source.
                    if (string.IsNullOrEmpty(Default.DSOdt_DTCNT))
                    {
                        if (instable.Contains("DateTime'") && string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset))
                        {
                            DSOdt_DTCNTx = GetEndCharsDate(URL1.Trim() + Default.InsTablename + @"?$top=1&$select=" + DSToolkitBase.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false) + @"&$orderby=" + DSToolkitBase.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false) + " desc", authInfo, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim(), true, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AllowUnsafeDownload);
                            if (string.IsNullOrEmpty(DSOdt_DTCNTx))
                            {
                                DSOdt_DTCNTx = GetEndCharsDate(URL1.Trim() + Default.InsTablename + @"?$top=1&$select=" + DSToolkitBase.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false), authInfo, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim(), false, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AllowUnsafeDownload);
                            }
                            if (string.IsNullOrEmpty(DSOdt_DTCNTx))
                            {
                                DSOdt_DTCNTx = GetEndCharsDate(URL1 + @"Currency?$top=1&$select=LastModifiedDateTime", authInfo, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim(), false, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AllowUnsafeDownload);
                            }
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = DSOdt_DTCNTx;
                        }
                        DSOdt_DTCNTx = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset;
                    }
                    else
                    {
                        // With a remembered delta value from an earlier read, the suffix is taken
                        // from it, keeping the full offset, and cached on the data source.
                        Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = DSOdt_DTCNTx = Gettimezonex(Default.DSOdt_DTCNT);
                    }

                    // Rewrites each DateTime'value' literal into the value followed by the suffix:
                    // the 9-character prefix and the closing quote are removed. Example with
                    // suffix Z: "Modified ge DateTime'<value>'" becomes 'Modified ge <value>Z'.
                    // Skipped when no suffix is known; the 400-recovery path further down performs
                    // the same rewrite.
                    if ((instable.Contains("DateTime'") && !string.IsNullOrEmpty(DSOdt_DTCNTx)))
                    {
                        while (instable.Contains("DateTime'"))
                        {
                            int pos = instable.IndexOf("DateTime'");
                            string str1 = instable.Substring(0, pos);
                            string str2 = instable.Substring(pos + 9);
                            pos = str2.IndexOf("'");
                            str2 = str2.Substring(0, pos) + DSOdt_DTCNTx + str2.Substring(pos + 1);
                            instable = str1 + str2;
                        }
                    }

                    if (RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueDelta || RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueMerge)
                    {
                        decimal numOData_Rows2;
                        numOData_Rows2 = MainConnector.DataWarehouse.ExecuteScalar(@"
                                                    DECLARE @count int = 0;
                                                    Select @count;", DSConstantArea.DefaultCommandTimeout);

                        if ((numOData_Rows2 > 0m))
                        {
                            if (RefreshControl.Odata_ActiveBlockReading)
                            {
                                if ((RefreshControl.Odata_ActiveBlockReading == false))
                                {
                                    numOData_Rows2 = MainConnector.DataWarehouse.ExecuteScalar(@"
                                            DECLARE @count int = 0;
                                            Select @count;", DSConstantArea.DefaultCommandTimeout);

                                    if (!string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                                    {
                                        int oDATA_PAGING_OLD = RefreshControl.Odata_RowPageLimit;
                                        if ((numOData_Rows2 >= RefreshControl.Odata_BlockPageLimit))
                                        {
                                            // Page growth rule: (ceiling(count / block) + 1) ×
                                            // page size. Example: 25,000 pending rows, block
                                            // 10,000 and page 1,000 give ceiling(2.5) = 3, plus 1,
                                            // times 1,000 = 4,000 rows per page. If the new page
                                            // reaches the block size, the block becomes 1.1 × the
                                            // page, for example 4,400 when both are 4,000.
                                            odata_RowPageLimit = (long)(((double)Math.Ceiling(numOData_Rows2 / RefreshControl.Odata_BlockPageLimit) + 1) * odata_RowPageLimit);
                                            RefreshControl.Odata_RowPageLimit = (int)odata_RowPageLimit;
                                            if (RefreshControl.Odata_RowPageLimit >= RefreshControl.Odata_BlockPageLimit) RefreshControl.Odata_BlockPageLimit = (int)(RefreshControl.Odata_RowPageLimit * 1.1);
                                            if (RefreshControl.Delta_ColumnControlValue != "")
                                            {
                                                Default.DSUtilLog(string.Format("{0}: There are more than {1:#,##0} rows where ({2}{3}). Expanding the extraction page to {4:#,##0} rows, block ({5:#,##0} rows).", DSDataWarehouse.TableName_Out, numOData_Rows2, stmCurr.Work_DeltaColumnCntrl, RefreshControl.Delta_Conditional_Target_Value, RefreshControl.Odata_RowPageLimit, RefreshControl.Odata_BlockPageLimit), "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                            }
                                            else
                                            {
                                                RefreshControl.SetMessageResult(Load_Name_ + " - The delta extraction filter requires an Extraction Block expansion from " + RefreshControl.Odata_RowPageLimit.ToString("#,##0") + " to " + odata_RowPageLimit.ToString("#,##0") + " rows.", false);
                                            }
                                            // The new size replaces the old $top value in both its
                                            // forms, followed by the anchor space or by '&'; a
                                            // $top written any other way keeps its old value.
                                            instable = instable.Replace("$top=" + oDATA_PAGING_OLD.ToString().Trim() + " ", "$top=" + odata_RowPageLimit.ToString().Trim() + " ");
                                            instable = instable.Replace("$top=" + oDATA_PAGING_OLD.ToString().Trim() + "&", "$top=" + odata_RowPageLimit.ToString().Trim() + "&");
                                        }
                                    }
                                    else
                                    {
                                        // Without a source delta value the block limit returns to
                                        // its default.
                                        RefreshControl.Odata_BlockLimit = RefreshControl.Odata_DefaultBlockLimit;
                                    }
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                                    {
                                        RefreshControl.Odata_BlockLimit = RefreshControl.Odata_DefaultBlockLimit;
                                    }
                                }
                            }
                        }
                    }

                    // IniFinal makes the V3 or V4 mode be logged once; the reconnect budget starts
                    // fresh and a garbage collection runs before the loop begins.
                    bool IniFinal = true;
                    Reconnect_Attempts = 0;
                    GC.Collect();

                    // Each pass sends one request. Passes end with continue after the query was
                    // changed or a page was stored, and the loop ends with break on cancellation,
                    // a recorded error, a short page, a full block or an unrecoverable failure.
                    while (true)
                    {
                        // After a failed send the status line shows the retry number.
                        if (Execute_Resend_ODATA > 0) RefreshUIDisplay.DSTskEvCpLine = string.Format("         Retry #{0} - {1}", Execute_Resend_ODATA, Load_Name_);
                        try
                        {
                            // Cancellation is checked by catching the token's exception; here and
                            // at the other checks before a request it sets DSBulkCopyConfirm to -1
                            // and leaves the loop.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        {
                            DSBulkCopyConfirm = -1;
                            break;
                        }
                        try
                        {
                            // The request path is rebuilt from instable on every pass, and
                            // instable itself never receives $skip, so the skip option is inserted
                            // fresh each time and never piles up.
                            _bodystr = instable;
                            // With neither key columns nor a delta column there is no order to
                            // page by, so the bare entity set is requested with no options, and
                            // both the probe and paged mode are switched off.
                            if (string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) && string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl))
                            {
                                try { _bodystr = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[Default.InsTablename].name; }
                                catch (Exception) { _bodystr = Default.InsTablename; }
                                Optimaser = false;
                                BulkCopyControl = false;
                            }
                            else
                            {
                                // From the second page on, $skip is inserted before $top. Example:
                                // 'Orders?$top=1000 &$orderby=ID' with a skip counter of 2,000
                                // becomes 'Orders?$skip=2000&$top=1000 &$orderby=ID'. Once JSON is
                                // in use, a $top that follows '&' instead of '?' is handled too.
                                if (BulkCopyControl && RefreshControl.Odata_SkipCounter > 0)
                                {
                                    if (Second_Load_try)
                                    {
                                        _bodystr = _bodystr.Replace(valor + "$top", valor + "$skip=" + RefreshControl.Odata_SkipCounter.ToString().Trim() + "&$top");
                                    }
                                    else
                                    {
                                        if (_bodystr.Contains(valor + "$top"))
                                        {
                                            _bodystr = _bodystr.Replace(valor + "$top", valor + "$skip=" + RefreshControl.Odata_SkipCounter.ToString().Trim() + "&$top");
                                        }
                                        else
                                        {
                                            _bodystr = _bodystr.Replace("&$top", "&$skip=" + RefreshControl.Odata_SkipCounter.ToString().Trim() + " &$top");
                                        }
                                    }
                                }
                            }
                            // Full URL for this pass; the catch handlers log it.
                            strUrl = URL1 + _bodystr;
                            HttpWebRequest objHttp=null;
                            HttpWebResponse objResponse=null;
                            try
                            {
                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch
                                {
                                    DSBulkCopyConfirm = -1;
                                    break;
                                }

                                // Probe: once per load in paged mode, one row is requested with
                                // '$skip=1&$top=1' to see whether the service accepts the query
                                // and which content type it returns. Example: '…?$top=1000
                                // &$orderby=ID' becomes '…?$skip=1&$top=1 &$orderby=ID'. The pass
                                // then ends with continue, and the real first page follows on the
                                // next pass.
                                if (Optimaser && BulkCopyControl)
                                {
                                    Optimaser = false;
                                    try
                                    {
                                        string Noselect;
                                        Noselect = strUrl;
                                        if (Noselect.Contains("$top=" + odata_RowPageLimit.ToString()))
                                        {
                                            Noselect = Noselect.Replace("$top=" + odata_RowPageLimit.ToString(), "$skip=1&$top=1");
                                        }
                                        else
                                        {
                                            // When $top no longer carries the page size, the URL
                                            // is cut at $top and the probe options are appended
                                            // after '&' or '?'.
                                            if (Noselect.Contains("$top="))
                                            {
                                                Noselect = Noselect.Substring(0, Noselect.IndexOf("$top="));
                                            }
                                            if (Noselect.Contains(valor))
                                            {
                                                Noselect = Noselect + "&" + "$skip=1&$top=1";
                                            }
                                            else
                                            {
                                                Noselect = Noselect + valor + "$skip=1&$top=1";
                                            }
                                        }
                                        // If the cut removed the ordering, it is appended again
                                        // from instable so the probe is sent with the same order.
                                        if (instable.Contains("&$orderby=") && (!Noselect.Contains("&$orderby=")))
                                            objHttp = (HttpWebRequest)HttpWebRequest.Create(Noselect + instable.Substring(instable.IndexOf("&$orderby=")));
                                        else
                                            objHttp = (HttpWebRequest)HttpWebRequest.Create(Noselect);
                                        // Connections are not kept alive between requests.
                                        objHttp.KeepAlive = false;
                                        if (authInfo != string.Empty)
                                        {
                                            // Authorization is '<scheme> <base64 credential>' when
                                            // a user is configured, otherwise the scheme value
                                            // alone.
                                            objHttp.Headers["Authorization"] = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim() + " " + authInfo;
                                        }
                                        else
                                        {
                                            objHttp.Headers["Authorization"] = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim();
                                        }
                                        if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AllowUnsafeDownload)
                                        {
                                            objHttp.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };
                                        }
                                        // The probe only needs the Content-Type header; the body
                                        // is not read.
                                        objResponse = (HttpWebResponse)objHttp.GetResponse();
                                        Str = objResponse.Headers["Content-Type"].ToString().ToUpper();
                                        // An XML service with no ordering is read in skip mode:
                                        // the paging options are cut off at '?$top' and paged mode
                                        // is turned off, so the next pass fetches the entity set
                                        // without $top.
                                        if (BulkCopyControl && Str.Contains("XML") && (!instable.Contains("&$orderby=")))
                                        {
                                            RefreshControl.Odata_ActiveSkipMode = true;
                                            SelectColumns = string.Empty;
                                            BulkCopyControl = false;
                                            instable = instable.Substring(0, instable.IndexOf("?$top"));

                                        }
                                        objResponse.Close();
                                        continue;
                                    }
                                    catch (Exception AA)
                                    {
                                        // A failure whose message mentions a remote connection but
                                        // carries no parenthesised status code is treated as a
                                        // dropped connection: up to three reconnects, each after
                                        // (5 − failed sends) × DefaultTimeThreadSleep. Example:
                                        // with no failed sends the wait is five units, with two it
                                        // is three. The status line is restored afterwards.
                                        if (AA.Message.Contains("remot") && !AA.Message.Contains("(") && Reconnect_Attempts < 3)
                                        {
                                            Reconnect_Attempts = Reconnect_Attempts + 1;
                                            string Back_ = RefreshUIDisplay.DSTskEvCpLine;
                                            RefreshUIDisplay.DSTskEvCpLine = string.Format("{0}, Reestablishing the connection #{1}", RefreshUIDisplay.DSTskEvCpLine, Reconnect_Attempts);
                                            System.Threading.Thread.Sleep((int)(5d * DSConstantArea.DefaultTimeThreadSleep) - (Execute_Resend_ODATA * DSConstantArea.DefaultTimeThreadSleep));
                                            RefreshUIDisplay.DSTskEvCpLine = Back_;
                                            continue;

                                        }
                                        else if (Execute_Resend_ODATA < (2) && instable.Contains("$orderby") && instable.Contains(",") && Default.DSStringOccur(instable, ",") >= 1 && z == 0 && RefreshControl.Odata_SkipCounter == 0)
                                        {
                                            // If the probe is rejected before any row was read and
                                            // the ordering has several columns, the text after the
                                            // last comma in instable is dropped and the probe is
                                            // retried. Example: '&$orderby=A,B,C' becomes
                                            // '&$orderby=A,B'.
                                            instable = instable.Substring(0, instable.LastIndexOf(","));
                                            Execute_Resend_ODATA = 0;
                                            continue;
                                        }
                                        else
                                        {
                                            // Otherwise the failure is logged and paging is
                                            // simplified before the next pass. With a prepared
                                            // ComTablename and a delta value on the first page,
                                            // the block limit becomes 1 and $top takes the block
                                            // page size, keeping the ComTablename part located by
                                            // its first five characters; skip mode is switched on.
                                            // Without ComTablename the paging options are dropped
                                            // and paged mode ends.
                                            Default.DSUtilLog("            *==> " + strUrl + ", " + DSDataWarehouse.TableName_Out + " failed command." + AA.Message, "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                                            if (instable.Contains("?$top"))
                                            {
                                                if (RefreshControl.ComTablename != "")
                                                {
                                                    if (!string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value) && RefreshControl.Odata_SkipCounter == 0)
                                                    {
                                                        RefreshControl.Odata_BlockLimit = 1;
                                                        instable = string.Format("{0}{1}$top={2} {3}", instable.Substring(0, instable.IndexOf("?$top")), valor, RefreshControl.Odata_BlockPageLimit, instable.Substring(instable.IndexOf(RefreshControl.ComTablename.Substring(0, 5))));
                                                    }
                                                    RefreshControl.Odata_ActiveSkipMode = true;
                                                    SelectColumns = string.Empty;
                                                }
                                                else
                                                {
                                                    instable = instable.Substring(0, instable.IndexOf("?$top"));
                                                    BulkCopyControl = false;
                                                }
                                            }
                                            // The probe is not sent again because Optimaser is
                                            // already false, so this continue goes straight to a
                                            // real page request.
                                            continue;
                                        }

                                    }
                                }
                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch
                                {
                                    DSBulkCopyConfirm = -1;
                                    break;
                                }

                                // Page request with a five-minute timeout.
                                objHttp = (HttpWebRequest)HttpWebRequest.Create(strUrl);
                                objHttp.Timeout = 5 * DSConstantArea.MinutestoMilliseconds;
                                objHttp.KeepAlive = false;
                                if (authInfo != string.Empty)
                                {
                                    objHttp.Headers["Authorization"] = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim() + " " + authInfo;
                                }
                                else
                                {
                                    objHttp.Headers["Authorization"] = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim();
                                }
                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AllowUnsafeDownload)
                                {
                                    objHttp.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };
                                }
                                // A failure from GetResponse, such as an HTTP error status, lands
                                // in the catch below, which chooses a recovery by the exception
                                // message.
                                objResponse = (HttpWebResponse)objHttp.GetResponse();
                                Str = objResponse.Headers["Content-Type"].ToString().ToUpper();
                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch
                                {
                                    DSBulkCopyConfirm = -1;
                                    break;
                                }
                                // The first response whose content type names neither XML nor HTML
                                // switches the load to the JSON reader for all remaining passes.
                                if (Second_Load_try && !Str.Contains("XML") && !Str.Contains("HTML"))
                                {
                                    Second_Load_try = false;

                                }

                                // A JSON full load that is not paged and has no ordering ends when
                                // this response follows a failed send, instead of reading the
                                // whole set again.
                                if (!Second_Load_try
                                    && !BulkCopyControl
                                    && !instable.Contains("$orderby")
                                    && RefreshControl.Work_JobType != DSConstantArea.DefaultJobTypeValueDelta
                                    && RefreshControl.Work_JobType != DSConstantArea.DefaultJobTypeValueMerge
                                    && Execute_Resend_ODATA > 0)
                                {
                                    break;
                                }

                                // Throttling between pages: it sleeps the configured pause minus
                                // the millisecond component of the time elapsed since nowTime.
                                // Example: a pause of 300 and 120 ms elapsed give a 180 ms sleep.
                                if ((BulkCopyControl && RefreshControl.Odata_SkipCounter > 0))
                                {
                                    nowODataTime = System.DateTime.Now;
                                    ts = nowODataTime.Subtract(nowTime);
                                    if (ts.Milliseconds < DSOptime_Microseconds)
                                    {
                                        System.Threading.Thread.Sleep(DSOptime_Microseconds - ts.Milliseconds);
                                    }
                                }
                            }
                            catch (Exception AA)
                            {
                                // Same dropped-connection handling as for the probe, sharing the
                                // three-attempt budget.
                                if (AA.Message.Contains("remot") && !AA.Message.Contains("(") && Reconnect_Attempts < 3)
                                {
                                    Reconnect_Attempts = Reconnect_Attempts + 1;
                                    string Back_ = RefreshUIDisplay.DSTskEvCpLine;
                                    RefreshUIDisplay.DSTskEvCpLine = string.Format("{0}, Reestablishing the connection #{1}", RefreshUIDisplay.DSTskEvCpLine, Reconnect_Attempts);
                                    System.Threading.Thread.Sleep((int)(5d * DSConstantArea.DefaultTimeThreadSleep) - (Execute_Resend_ODATA * DSConstantArea.DefaultTimeThreadSleep));
                                    RefreshUIDisplay.DSTskEvCpLine = Back_;
                                    continue;

                                }
                                else
                                {
                                    // Any other failure counts one more failed send, and the
                                    // branches below are tried in order: an SSL/TLS failure ends
                                    // the load; 500, timeout and 400 responses simplify the
                                    // ordering or rewrite DateTime literals; repeated 500s in skip
                                    // mode may force an end of data; then come a short wait and
                                    // retry, and finally an error message.
                                    Default.DSUtilLog("            *==> " + strUrl + ", " + DSDataWarehouse.TableName_Out + " failed command." + AA.Message + "\r\n" + "                                    ", "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                    Execute_Resend_ODATA = Execute_Resend_ODATA + 1;

                                    if (!Second_Load_try && !string.IsNullOrEmpty(SelectColumns))
                                    {
                                        if (instable.Contains(valor + SelectColumns))
                                        {
                                            instable = instable.Replace(valor + SelectColumns + "&$top", valor + "$top");
                                            SelectColumns = string.Empty;
                                        }

                                        continue;
                                    }

                                    else if (AA.Message.Contains("SSL/TLS"))
                                    {
                                        // Changing the query cannot help with a TLS failure: the
                                        // message, with single quotes turned into double quotes,
                                        // is recorded as Odata[0498] and the loop ends.
                                        string erroodata = AA.Message.Replace("'", "\"");
                                        LocalComandResult = "||Odata[0498] - table '" + Default.InsTablename + "' : " + erroodata;
                                        DSBulkCopyConfirm = -1;
                                        break;
                                    }
                                    else if ((Execute_Resend_ODATA == 1 && instable.Contains("$orderby") && instable.Contains(",")))
                                    {
                                        // On the first 500 or timeout with a multi-column
                                        // ordering, and before any row was read, the last ordering
                                        // column is dropped and the failure counter restarts.
                                        if (AA.Message.Contains("500") || AA.Message.ToLower().Contains("timed out"))
                                        {
                                            if (z == 0 && (RefreshControl.Odata_SkipCounter == 0))
                                            {
                                                instable = instable.Substring(0, instable.LastIndexOf(","));
                                                Execute_Resend_ODATA = 0;
                                                continue;
                                            }
                                        }
                                    }
                                    // A 400 on the first failure first tries the ordering trim;
                                    // then, if DateTime literals are still present, rewrites them
                                    // with the current suffix as before the loop and retries;
                                    // otherwise any multi-column ordering loses one more column.
                                    if (AA.Message.Contains("400"))
                                    {
                                        if (Execute_Resend_ODATA == 1 && instable.Contains("$orderby") && instable.Contains(",") && Default.DSStringOccur(instable, ",") >= 1 && z == 0 && RefreshControl.Odata_SkipCounter == 0)
                                        {
                                            instable = instable.Substring(0, instable.LastIndexOf(","));
                                            Execute_Resend_ODATA = 0;
                                            continue;
                                        }
                                        if (Execute_Resend_ODATA == 1 && instable.Contains("DateTime'"))
                                        {
                                            while (instable.Contains("DateTime'"))
                                            {
                                                int pos = instable.IndexOf("DateTime'");
                                                string str1 = instable.Substring(0, pos);
                                                string str2 = instable.Substring(pos + 9);
                                                pos = str2.IndexOf("'");
                                                str2 = str2.Substring(0, pos) + DSOdt_DTCNTx + str2.Substring(pos + 1);
                                                instable = str1 + str2;
                                            }
                                            continue;
                                        }
                                        else if ((z == 0 && ((RefreshControl.Odata_SkipCounter == 0 && (instable.Contains("$orderby") && instable.Contains(","))))))
                                        {
                                            instable = instable.Substring(0, instable.LastIndexOf(","));
                                            continue;
                                        }
                                    }
                                    // After more than two failed sends in skip mode with a 500 and
                                    // an ordering, rows already present in <table>_Temp2 are
                                    // enough to go on: a logical end of data is set, block reading
                                    // stops and the loop ends without an error.
                                    if (Execute_Resend_ODATA > (2) && RefreshControl.Odata_ActiveSkipMode && (AA.Message.Contains("500") && instable.Contains("$orderby")))
                                    {
                                        string ReadStatementwh = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                                        if (MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", ReadStatementwh, true) > 0)
                                        {
                                            Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", Inability to read more rows in this table, forcing a logical EOF, to continue with controlled load.", AA.Message, Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on);
                                            RefreshControl.Odata_ActiveBlockReading = false;
                                            RefreshControl.Odata_IsEOF = true;
                                            System.Threading.Thread.Sleep(2 * DSConstantArea.DefaultTimeThreadSleepShort);
                                            break;
                                        }
                                    }

                                    if (AA.Message.Contains("SSL/TLS"))
                                    {
                                        string erroodata = AA.Message.Replace("'", "\"");
                                        LocalComandResult = "||Odata[0498] - table '" + Default.InsTablename + "' : " + erroodata;
                                        DSBulkCopyConfirm = -1;
                                        break;
                                    }
                                    else if ((Execute_Resend_ODATA > (3) && AA.Message.Contains("500") && !instable.Contains("$orderby") && !string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl)))
                                    {
                                        // After more than three 500s with no ordering but a delta
                                        // column, the load stops with Odata[0101], naming the
                                        // delta column and, for merge jobs, the key columns
                                        // without it. Example: keys 'A,D,B' with delta column 'D'
                                        // are reported as 'A,B'.
                                        string operationtype;
                                        string CorrectColumn = stmCurr.Work_LoadPKColumns.Replace("," + stmCurr.Work_DeltaColumnCntrl, "").Replace(stmCurr.Work_DeltaColumnCntrl + ",", "").Replace(stmCurr.Work_DeltaColumnCntrl, "");
                                        operationtype = "Check if the table '" + Default.InsTablename + @"' or the column selected in the filed " +
                                            (RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueDelta ? "'Field' " + stmCurr.Work_DeltaColumnCntrl
                                                : RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueMerge ? "'Column with Last Modified Value' " + stmCurr.Work_DeltaColumnCntrl + " or the columns selected in the field 'Unique Key' " + CorrectColumn : "") + " are available for data extraction. " + AA.Message;
                                        operationtype = operationtype.Replace("'", "\"");
                                        Default.DSUtilLog(operationtype, AA.Message, Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on);
                                        LocalComandResult = LocalComandResult + "||Odata[0101] - " + operationtype;
                                        DSBulkCopyConfirm = -1;
                                        break;
                                    }
                                    else if (AA.Message.Contains("remot") && !AA.Message.Contains("(") && AA.Message.Contains("serv"))
                                    {
                                        // A remote-server message with no status code, once
                                        // reconnects are used up, ends the load with Odata[0100];
                                        // the text says 'not available at the moment' after more
                                        // than two reconnects and 'not available for this user'
                                        // otherwise.
                                        LocalComandResult += string.Format("Odata[0100.{0}]] - The contents of table {1} {2}{3}{4}", DSToolkitBase.LineNumber(629), Default.InsTablename, (Reconnect_Attempts > 2 ? "is not available at the moment." : "are not available for this user."), DSConstantArea.gAppCstLineBreak, AA.Message);
                                        DSBulkCopyConfirm = -1;
                                        break;
                                    }

                                    else if (Execute_Resend_ODATA < (4) && !AA.Message.Contains("404") && !AA.Message.Contains("403"))
                                    {
                                        // Up to three failed sends without 404 or 403 are retried
                                        // with the same URL after a short wait.
                                        System.Threading.Thread.Sleep(2 * DSConstantArea.DefaultTimeThreadSleepShort);
                                        continue;
                                    }
                                    else if (z == 0 && (RefreshControl.Odata_SkipCounter == 0) && (instable.Contains("$orderby") && instable.Substring(instable.LastIndexOf("&$orderby")).Contains(",")))
                                    {
                                        // With nothing read yet, a multi-column ordering loses its
                                        // last column; a single ordering column is replaced by the
                                        // key columns when it is the delta column, or removed
                                        // entirely otherwise.
                                        instable = instable.Substring(0, instable.LastIndexOf(","));
                                        continue;
                                    }
                                    else if (z == 0 && (RefreshControl.Odata_SkipCounter == 0) && instable.Contains("$orderby"))
                                    {
                                        if (instable.Substring(instable.LastIndexOf("&$orderby")).Contains(stmCurr.Work_DeltaColumnCntrl) && stmCurr.Work_DeltaColumnCntrl != "")
                                        {
                                            instable = instable.Substring(0, instable.LastIndexOf("&$orderby")) + instable.Substring(instable.LastIndexOf("&$orderby")).Replace(stmCurr.Work_DeltaColumnCntrl, stmCurr.Work_LoadPKColumns);
                                        }
                                        else
                                        {
                                            instable = instable.Substring(0, instable.LastIndexOf("&$orderby"));
                                        }
                                        continue;
                                    }

                                    else if (!LocalComandResult.ToLower().Contains(" large") && !AA.Message.ToLower().Contains(" large"))
                                    {
                                        // Last resort: unless either message mentions ' large', an
                                        // Odata[0100] error is recorded, except for a timeout on a
                                        // query without ordering; the loop ends in every case.
                                        if (!AA.Message.ToLower().Contains(" timed out") || (instable.Contains("$orderby")))
                                        {
                                            LocalComandResult += string.Format("Odata[0100.{0}] - The contents of table {1} are not available for this user. {2}{3}", DSToolkitBase.LineNumber(664), Default.InsTablename, DSConstantArea.gAppCstLineBreak, AA.Message);
                                            DSBulkCopyConfirm = -1;
                                        }
                                    }
                                    break;

                                }
                            }

                            // A response arrived: the failure counters and the row buffers start
                            // over for this page, and the constant-column lists seed the first
                            // row.
                            Execute_Resend_ODATA = 0;
                            z = 0;
                            Reconnect_Attempts = 0;
                            Temps = Temp;
                            Collumns_Name = SColumns;
                            stringInsert = string.Empty;
                            PK_Key = string.Empty;
                            // Cancellation here does not leave the loop; it only sets -1, which
                            // skips parsing below and lets the closing steps end the load.
                            try
                            {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                DSBulkCopyConfirm = -1;
                            }
                            if (DSBulkCopyConfirm == 0)
                            {
                                // Atom (OData V3) reader: rows are assembled from the XML stream
                                // one node at a time.
                                if (Second_Load_try)
                                {
                                    // for Version 3
                                    if (IniFinal)
                                    {
                                        IniFinal = false;
                                        Default.DSUtilLog("OData V3 - XML Load", "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                    }
                                    Default.DSUtilLog("            " + objHttp.RequestUri.ToString(), "_", Default.gAppCnstETLProdNam, 80, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                    /// Start of XML code
                                    //-------------------------

                                    XmlReaderSettings sxml = new XmlReaderSettings {XmlResolver = null, CheckCharacters = false};
                                    // The reader does no external resolution and does not reject
                                    // characters that are invalid in XML, so one bad character
                                    // does not stop the page.
                                    XmlReader writer = XmlReader.Create(objResponse.GetResponseStream(), sxml);

                                    try
                                    {
                                        nowTime = System.DateTime.Now;
                                        nowODataTime = System.DateTime.Now;
                                        // Access to the statement is checked again before rows are
                                        // read.
                                        Default.CheckAllowed_access(stmCurr.vStatement_Key, stmCurr.vStatement_Name_Statement, stmCurr.TablesAssociates);
                                        DSTimers.LoadPingTableON();
                                        // XML_Key is the reader's state: empty between rows,
                                        // 'entry' inside an entry before its first property, or
                                        // the name of the d: element whose text comes next. An
                                        // entry start tag closes the row built so far; text under
                                        // a known d: element adds one column and value.
                                        while (writer.Read())
                                        {
                                            // Each node is handled inside its own try; an error on
                                            // a single node is swallowed and reading goes on with
                                            // the next node.
                                            try
                                            {
                                                #region Read xml for pull data from source
                                                if (writer.NodeType == XmlNodeType.Element)
                                                {
                                                    if (writer.Name == key)
                                                    {
                                                        // A new entry while outside any row, or right after
                                                        // a property, means the previous entry is complete;
                                                        // it is written only if values beyond the constant
                                                        // prefix were collected.
                                                        if (XML_Key == string.Empty || XML_Key.Contains(DSElement2))
                                                        {
                                                            if ((Temps != string.Empty && Temps != Temp))
                                                            {
                                                                nowODataTime = System.DateTime.Now;
                                                                ts = nowODataTime.Subtract(nowTime);
                                                                foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                                                {
                                                                    if (!Collumns_Name.Contains(DSToolkitBase.DSBracket(ColunmName)) && (stmCurr.Work_LoadPKColumns.Contains(DSToolkitBase.DSBracket(ColunmName))))
                                                                    {
                                                                        Collumns_Name = Collumns_Name + sep + DSToolkitBase.DSBracket(ColunmName);
                                                                        int RO = stmCurr.Work_CtrlColumnName.FindIndex(delegate(string element)
                                                                        {
                                                                            return element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase);
                                                                        });
                                                                        if (RO >= 0)
                                                                        {
                                                                            ColumnValue = stmCurr.Work_CtrlColumnType[RO];
                                                                            if (ColumnValue == "N" || ColumnValue == "I" || ColumnValue == "L")
                                                                            {
                                                                                ColunmStatement = "0";
                                                                            }
                                                                            else
                                                                            {
                                                                                ColunmStatement = "''";
                                                                            }
                                                                            Temps = Temps + sep + ColunmStatement;
                                                                        }
                                                                    }
                                                                }
                                                                // One INSERT per row, separated by line breaks,
                                                                // accumulates in stringInsert until the batch is
                                                                // sent.
                                                                stringInsert = stringInsert + DSConstantArea.gAppCstLineBreak + "INSERT INTO " + RefreshControl.Output_TableName + " (" + Collumns_Name + ") VALUES (" + Temps + ");";
                                                                Temps = Temp;
                                                                Collumns_Name = SColumns;

                                                                z = z + 1;
                                                                RefreshControl.DSBulkCopy_RowCount++;
                                                                // Once y reaches Batch_Limit (5,120 entries) the
                                                                // batch is sent: double brackets are collapsed,
                                                                // merge jobs are wrapped by MergeDataCommand, and a
                                                                // success recounts the staging rows.
                                                                if (Batch_Limit <= y)
                                                                {
                                                                    while (PK_Key != string.Empty)
                                                                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepShort);
                                                                    stringInsert = DSToolkitBase.DSDualBracket(stringInsert,false);
                                                                    PK_Key = stringInsert;
                                                                    DSDataWarehouse.Master_SqlCommand.CommandText = DSToolkitBase.DSDualBracket(stringInsert, false) ?? "";
                                                                    if (OptimaseBulkCopy)
                                                                    {
                                                                        DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, Conditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                                                    }
                                                                    if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(758), 1600))
                                                                    {
                                                                        DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                                        DS_RowCount();
                                                                        Default.RefreshUpdtline();
                                                                    }
                                                                    else
                                                                    {
                                                                        #region <!-- ErMsg_0001 -->
                                                                        // If the command failed, the error is not DW404 and
                                                                        // the output table no longer exists as a user table,
                                                                        // the staging table is recreated and the same
                                                                        // command text is run again; a second failure adds a
                                                                        // DW404 message.
                                                                        if (!RefreshControl.ComandResult.Contains("DW404") && MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + RefreshControl.Output_TableName + "') AND type in (N'U')", 1500) == 0)
                                                                        {
                                                                            /// Do Re-create table
                                                                            RECREATETABLE(Temp_Delta, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                                            if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(769), 1600))
                                                                            {
                                                                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                                                DS_RowCount();
                                                                                Default.RefreshUpdtline();
                                                                            }
                                                                            else
                                                                            {
                                                                                LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                                            }
                                                                        }
                                                                        #endregion
                                                                        // An execution error reported by the warehouse layer
                                                                        // is moved into the local result and paging stops;
                                                                        // the non-empty result ends the loop after this
                                                                        // page.
                                                                        if (!string.IsNullOrEmpty(RefreshControl.Execute_Return_Error))
                                                                        {
                                                                            LocalComandResult += RefreshControl.Execute_Return_Error;
                                                                            RefreshControl.Execute_Return_Error = string.Empty;
                                                                            OptimaseClosed = BulkCopyControl = false;

                                                                        }
                                                                    }
                                                                    // Each flush counts towards the block. The title
                                                                    // shows skip offsets plus the page position in paged
                                                                    // mode when SkipCounter2 is set, and the staging row
                                                                    // count otherwise.
                                                                    if (RefreshControl.Odata_ActiveBlockReading) RefreshControl.Parcial_BlockCounter++;
                                                                    RefreshUIDisplay.DSTskTitleInf =
                                                                        Load_Name_.ToString()
                                                                        + DSConstantArea.gAppCstLineSkip
                                                                        + (((BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount))).ToString("#,##0") + @" rows loaded";
                                                                    // The batch buffers, counters and elapsed-time base
                                                                    // are reset so the next batch starts clean.
                                                                    PK_Key = string.Empty;
                                                                    Attempts = 0;
                                                                    stringInsert = string.Empty;
                                                                    Temps = Temp;
                                                                    Collumns_Name = SColumns;
                                                                    /// re-define new time start for effect control
                                                                    nowODataTime = System.DateTime.Now;
                                                                    ts = nowODataTime.Subtract(nowTime);
                                                                    y = 0;
                                                                    number = 0;
                                                                    nowTime = System.DateTime.Now;
                                                                }
                                                                else if (!BulkCopyControl && Batch_Size <= number)
                                                                {
                                                                    // In non-paged mode, every Batch_Size entries the
                                                                    // reader pauses for the configured time, and
                                                                    // Batch_Limit takes Batch_Size.
                                                                    Batch_Limit = Batch_Size;
                                                                    number = 0;
                                                                    System.Threading.Thread.Sleep(DSOptime_Microseconds);
                                                                }
                                                                // A row was seen, so end of data is cleared until a
                                                                // short page sets it again.
                                                                RefreshControl.Odata_IsEOF = false;
                                                                try
                                                                {
                                                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                                }
                                                                catch
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                            // Every entry start tag counts towards both batch
                                                            // counters, including the first, which closes no
                                                            // row.
                                                            number = number + 1;
                                                            y = y + 1;
                                                        }
                                                    }

                                                    // Toggles the state on each entry tag: a repeated
                                                    // entry or one after a property clears it, otherwise
                                                    // it becomes 'entry'; a d: element sets it to that
                                                    // element's name.
                                                    if (writer.Name == key)
                                                    {
                                                        if (XML_Key == writer.Name || (XML_Key.Contains(DSElement2)))
                                                        {
                                                            XML_Key = string.Empty;
                                                        }
                                                        else
                                                        {
                                                            XML_Key = writer.Name;
                                                        }

                                                    }
                                                    else if (writer.Name.Contains(DSElement2)) XML_Key = writer.Name;

                                                }
                                                else if (writer.NodeType == XmlNodeType.Text)
                                                {
                                                    if (XML_Key != string.Empty && XML_Key.Contains(DSElement2))
                                                    {
                                                        // The column name is the element name without 'd:'
                                                        // in upper case, matched case-insensitively against
                                                        // the statement's control columns; properties not
                                                        // mapped to a column are skipped.
                                                        string GetColunmValue = XML_Key.Replace(DSElement2, "").ToUpper();

                                                        int position = stmCurr.Work_CtrlColumnName.FindIndex(delegate(string element)
                                                        {
                                                            return element.Equals(GetColunmValue, StringComparison.CurrentCultureIgnoreCase);
                                                        });
                                                        if (position < 0) continue;
                                                        // Values are trimmed at the end and their quotes
                                                        // escaped. Values over 250 characters are cut to the
                                                        // length declared in a char target type that is not
                                                        // max or text, read after the last '('. Example:
                                                        // 'varchar(100)' cuts to 100 characters. Any
                                                        // exception, such as an unparsable length, cuts to
                                                        // 250.
                                                        string tempValue = writer.Value.ToString().TrimEnd();
                                                        tempValue = DSToolkitBase.DSQuotMarks(tempValue.TrimEnd());
                                                        if (tempValue.Length > 250)
                                                        {

                                                            try
                                                            {
                                                                switch (stmCurr.vStamentColumnsList[position].TargetType.ToLower())
                                                                {
                                                                    case null:
                                                                        break;
                                                                    default:
                                                                        if (!stmCurr.vStamentColumnsList[position].TargetType.ToLower().Contains("max") && (!stmCurr.vStamentColumnsList[position].TargetType.ToLower().Contains("text")))
                                                                        {
                                                                            switch (stmCurr.vStamentColumnsList[position].TargetType.ToLower())
                                                                            {
                                                                                case null:
                                                                                    break;
                                                                                default:
                                                                                    if (stmCurr.vStamentColumnsList[position].TargetType.ToLower().Contains("char"))
                                                                                    {
                                                                                        int iMaxLength = int.Parse(stmCurr.vStamentColumnsList[position].TargetType.ToLower().Substring(stmCurr.vStamentColumnsList[position].TargetType.ToLower().LastIndexOf("(") + 1).Replace(")", ""));
                                                                                        if (tempValue.Length > iMaxLength) tempValue = tempValue.Substring(0, iMaxLength);
                                                                                    }
                                                                                    break;
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                                tempValue = tempValue.Substring(0, 250);
                                                            }
                                                        }

                                                        Odata_Loadtype = tempValue;
                                                        ColumnValue = stmCurr.Work_CtrlColumnType[position];
                                                        switch (ColumnValue)
                                                        {
                                                            case "C":
                                                                Odata_Loadtype = "'" + Odata_Loadtype.TrimEnd() + "'";
                                                                break;
                                                            case "N":
                                                            case "I":
                                                                if (Odata_Loadtype.ToLower() == "true") Odata_Loadtype = "1";
                                                                else
                                                                {
                                                                    if (Odata_Loadtype.ToLower() == "false") Odata_Loadtype = "0";
                                                                }
                                                                if (!double.TryParse(Odata_Loadtype, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)) Odata_Loadtype = "'" + Odata_Loadtype + "'";
                                                                break;
                                                            case "L":
                                                                if (Odata_Loadtype.ToLower() == "true") Odata_Loadtype = "1";
                                                                else Odata_Loadtype = "0";
                                                                break;
                                                            case "T":
                                                            case "D":
                                                                Odata_Loadtype = Odata_Loadtype.Trim();
                                                                if (string.IsNullOrEmpty(DSOdt_DTCNTx))
                                                                {
                                                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = DSOdt_DTCNTx = Gettimezone(Odata_Loadtype);
                                                                }
                                                                // The last value read for the delta column is
                                                                // remembered in Default.DSOdt_DTCNT, and the suffix
                                                                // for DateTime literals is taken from it when none
                                                                // is cached.
                                                                if (DSToolkitBase.DSLowerUnBracket(stmCurr.Work_CtrlColumnName[position]) == DSToolkitBase.DSLowerUnBracket(stmCurr.Work_DeltaColumnCntrl))
                                                                {
                                                                    Default.DSOdt_DTCNT = Odata_Loadtype;
                                                                }

                                                                // 23 characters is the length of
                                                                // 'yyyy-MM-ddTHH:mm:ss.fff', so fractions beyond
                                                                // milliseconds and any offset are dropped.
                                                                if (Odata_Loadtype.Length > 23)
                                                                {
                                                                    Odata_Loadtype = Odata_Loadtype.Substring(0, 23);
                                                                }

                                                                Odata_Loadtype = "'" + Odata_Loadtype.TrimEnd().Replace("T", " ") + "'";
                                                                break;
                                                            default:
                                                                Odata_Loadtype = "'" + Odata_Loadtype.TrimEnd() + " '";
                                                                break;
                                                        }

                                                        // With no constant columns the first value starts
                                                        // both lists; otherwise each value is appended after
                                                        // the constants.
                                                        if (Temps == string.Empty)
                                                        {
                                                            Collumns_Name = DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[position]);
                                                            Temps = Odata_Loadtype;
                                                        }
                                                        else
                                                        {
                                                            Collumns_Name = Collumns_Name + sep + DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[position]);
                                                            Temps = Temps + sep + Odata_Loadtype;
                                                        }
                                                    }
                                                }
                                                #endregion

                                                try
                                                {
                                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                }
                                                catch
                                                {
                                                    break;
                                                }
                                            }
                                            catch { }
                                        }
                                        // When the stream ends, the last entry is still pending;
                                        // it gets the same key-column filling and is appended,
                                        // after a cancellation check that discards the buffer.
                                        if (Temps != string.Empty && Temps != Temp)
                                        {
                                            foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                            {
                                                if (!Collumns_Name.Contains(DSToolkitBase.DSBracket(ColunmName)) && (stmCurr.Work_LoadPKColumns.Contains(DSToolkitBase.DSBracket(ColunmName))))
                                                {
                                                    Collumns_Name = Collumns_Name + sep + DSToolkitBase.DSBracket(ColunmName);
                                                    int RO = stmCurr.Work_CtrlColumnName.FindIndex(delegate(string element)
                                                    {
                                                        return element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase);
                                                    });
                                                    if (RO < 0) break;
                                                    ColumnValue = stmCurr.Work_CtrlColumnType[RO];
                                                    if (ColumnValue == "N" || ColumnValue == "I" || ColumnValue == "L")
                                                    {
                                                        ColunmStatement = "0";
                                                    }
                                                    else
                                                    {
                                                        ColunmStatement = "''";
                                                    }
                                                    Temps = Temps + sep + ColunmStatement;

                                                }
                                            }
                                            try
                                            {
                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch
                                            {
                                                DSBulkCopyConfirm = -1;
                                                OptimaseClosed = BulkCopyControl = false;
                                                stringInsert = string.Empty;
                                                break;

                                            }
                                            stringInsert = stringInsert + DSConstantArea.gAppCstLineBreak + "INSERT INTO " + RefreshControl.Output_TableName + " (" + Collumns_Name + ") VALUES (" + Temps + ");";
                                            while (PK_Key != "") System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepShort);
                                            Temps = string.Empty;
                                            // The final row counts towards the page-size check and
                                            // the loaded-row counter.
                                            z = z + 1;
                                            RefreshControl.DSBulkCopy_RowCount++;
                                        }
                                        // Whatever the page left unsent goes to the warehouse in
                                        // one command, wrapped for merge jobs like the periodic
                                        // flushes.
                                        if (stringInsert != string.Empty)
                                        {
                                            stringInsert = DSToolkitBase.DSDualBracket(stringInsert, false);
                                            DSDataWarehouse.Master_SqlCommand.CommandText = DSToolkitBase.DSDualBracket(stringInsert, false) ?? "";
                                            DSDataWarehouse.Master_SqlCommand.CommandText = DSToolkitBase.DSDualBracket(stringInsert, false) ?? "";
                                            if (OptimaseBulkCopy)
                                            {
                                                DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, Conditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                            }
                                            if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(944), 1600))
                                            {
                                                // A success also clears the sentinel and the re-read
                                                // counter.
                                                if (LocalComandResult == Check)
                                                {
                                                    LocalComandResult = string.Empty;
                                                }
                                                if (Attempts > 0) Attempts = 0;
                                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                Default.RefreshUpdtline();
                                            }
                                            else
                                            {
                                                #region <!-- ErMsg_0002 -->
                                                // On failure without DW404, the staging table is
                                                // recreated if missing and the same command is run
                                                // again, as in the periodic flush.
                                                if (!RefreshControl.ComandResult.Contains("DW404"))
                                                {

                                                    MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + RefreshControl.Output_TableName + @"') AND type in (N'U')", 1500);

                                                    RECREATETABLE(Temp_Delta, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                    if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(958), 1600))
                                                    {
                                                        DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                        DS_RowCount();
                                                        Default.RefreshUpdtline();
                                                    }
                                                    else
                                                    {
                                                        LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                    }
                                                }
                                                #endregion
                                                if (!string.IsNullOrEmpty(RefreshControl.Execute_Return_Error))
                                                {
                                                    LocalComandResult += RefreshControl.Execute_Return_Error;
                                                    RefreshControl.Execute_Return_Error = string.Empty;
                                                    OptimaseClosed = BulkCopyControl = false;
                                                }

                                            }
                                            if (RefreshControl.Odata_ActiveBlockReading) RefreshControl.Parcial_BlockCounter++;
                                            RefreshUIDisplay.DSTskTitleInf =
                                             Load_Name_.ToString()
                                             + DSConstantArea.gAppCstLineSkip
                                             + (((BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount))).ToString("#,##0") + @" rows loaded";
                                            // In skip mode, a page with at least the block page
                                            // size marks the block as full.
                                            if (RefreshControl.Odata_ActiveSkipMode && z >= RefreshControl.Odata_BlockPageLimit)
                                            {
                                                RefreshControl.Parcial_BlockCounter = RefreshControl.Odata_BlockLimit;
                                            }
                                            // A page with fewer rows than the page limit is the
                                            // last one: block reading stops and end of data is
                                            // set.
                                            if (z < RefreshControl.Odata_RowPageLimit)
                                            {
                                                RefreshControl.Odata_ActiveBlockReading = false;
                                                RefreshControl.Odata_IsEOF = true;
                                            }
                                            stringInsert = string.Empty;
                                            Temps = Temp;
                                            Collumns_Name = SColumns;
                                            try
                                            {
                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                        if (LocalComandResult == Check)
                                        {
                                            LocalComandResult = string.Empty;
                                        }

                                        // Any recorded error text ends the loop.
                                        if (LocalComandResult != "")
                                        {
                                            break;
                                        }

                                        // Reaching the block limit ends the loop with paging
                                        // switched off.
                                        if (RefreshControl.Odata_BlockLimit <= RefreshControl.Parcial_BlockCounter)
                                        {
                                            OptimaseClosed = BulkCopyControl = false;
                                            break;
                                        }
                                    }
                                    catch (Exception AA)
                                    {
                                        // Failures while reading the stream, such as a connection
                                        // dropped in the middle of a page, are logged with the
                                        // record position (SkipCounter2 plus rows on this page)
                                        // and the message cut before any stack text.
                                        string msg = "           Handling failure to communicate with server,located on record number.:" + (RefreshControl.Odata_SkipCounter2 + z) + @" - error(" + (AA.Message.Contains("at System") ? AA.Message.Substring(0, AA.Message.IndexOf("at System")) : AA.Message) + @")";
                                        Default.DSUtilLog(msg, Default.GetExceptionInformation(AA).ToString(), Default.gAppCnstETLProdNam, 80, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                                        // The option names are looked up with or without a leading
                                        // '&', depending on how instable was built.
                                        string cntrQuery = instable.Contains("&$orderby") ? "&$orderby" : "$orderby";
                                        string cntrWhere = instable.Contains("&$filter") ? "&$filter" : "$filter";
                                        // A connection forcibly closed by the remote side is
                                        // treated like a timeout.
                                        bool bTimeOut = AA.Message.Contains("connection") && AA.Message.Contains("forcibly") && AA.Message.Contains("closed");

                                        // Same 400 recovery as for a rejected request: drop the
                                        // last ordering column while nothing has been read.
                                        if (AA.Message.Contains("400") && Execute_Resend_ODATA == 1 && instable.Contains(cntrQuery) && instable.Contains(",") && Default.DSStringOccur(instable, ",") >= 1 && z == 0 && RefreshControl.Odata_SkipCounter == 0)
                                        {
                                            instable = instable.Substring(0, instable.LastIndexOf(","));
                                            Execute_Resend_ODATA = 0;
                                            continue;
                                        }

                                        // One-time fallback for a connection closed before any row
                                        // of the first page: the block limit returns to its
                                        // default and, for delta and merge jobs, the page size to
                                        // the data source's read size with block = page × block
                                        // limit. Then the ordering is removed; if a filter exists
                                        // it is removed too; otherwise the paging options are cut
                                        // off and paged and skip mode end. Each change is followed
                                        // by a fresh request.
                                        if (OptimaseRetry && stringInsert == string.Empty && RefreshControl.Odata_SkipCounter == 0 && bTimeOut)
                                        {
                                            RefreshControl.Odata_BlockLimit = RefreshControl.Odata_DefaultBlockLimit;

                                            if (RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueDelta
                                                || RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueMerge)
                                            {
                                                RefreshControl.Odata_RowPageLimit = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ORead;
                                                RefreshControl.Odata_BlockPageLimit = RefreshControl.Odata_RowPageLimit * RefreshControl.Odata_BlockLimit;

                                            }

                                            if (RefreshControl.Odata_SkipCounter + z == 0)
                                            {
                                                OptimaseRetry = false;
                                                Optimaser = false;
                                                Execute_Resend_ODATA = 0;
                                                if (instable.Contains(cntrQuery))
                                                {
                                                    instable = instable.Substring(0, instable.LastIndexOf(cntrQuery));
                                                    if (!instable.Contains(cntrWhere))
                                                        continue;
                                                }
                                                if (instable.Contains(cntrWhere))
                                                {
                                                    instable = instable.Substring(0, instable.LastIndexOf(cntrWhere));
                                                    continue;
                                                }
                                                else if (instable.Contains("?$top"))
                                                {
                                                    instable = instable.Substring(0, instable.LastIndexOf("?$top"));
                                                    RefreshControl.Odata_ActiveSkipMode = false;
                                                    BulkCopyControl = false;
                                                    continue;
                                                }
                                            }
                                        }

                                        // Reached when changing the query was not an option: rows
                                        // are buffered, a later page is being read, or the
                                        // ordering has no column to drop.
                                        if (stringInsert != string.Empty || RefreshControl.Odata_SkipCounter != 0 || !instable.Contains(cntrQuery) || !instable.Contains(","))
                                        {
                                            // The first stream failure on a later page with
                                            // nothing buffered only counts an attempt; the
                                            // page-closing step then sees 1 to 4 attempts and
                                            // requests the same page again.
                                            if (stringInsert == string.Empty && RefreshControl.Odata_SkipCounter > 0 && Attempts == 0)
                                            {
                                                Attempts = Attempts + 1;

                                            }
                                            else
                                            {
                                                // A dropped connection after rows were already read
                                                // counts a failed send and waits; the buffered rows
                                                // are still stored below.
                                                if (bTimeOut && (RefreshControl.Odata_SkipCounter + z > 0))
                                                {
                                                    Execute_Resend_ODATA = Execute_Resend_ODATA + 1;
                                                    strUrl = string.Empty;
                                                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                                }
                                                else
                                                {

                                                    // Any other failure records error 0022 with the
                                                    // record position. A partly read row is added to the
                                                    // message as its INSERT text, with missing key
                                                    // columns filled, and counted, but is not sent to
                                                    // the warehouse.
                                                    LocalComandResult = LocalComandResult + AA.Message + System.Convert.ToChar(13) + " OData [DS ERROR : 0022]- Fault located on record number.: " + (RefreshControl.Odata_SkipCounter + z);
                                                    strUrl = string.Empty;

                                                    if (Temps != string.Empty && Temps != Temp)
                                                    {
                                                        LocalComandResult = LocalComandResult + DSConstantArea.gAppCstLineBreak + "Failed to read this line, not included in base, see contents:" + DSConstantArea.gAppCstLineBreak + " INSERT INTO " + RefreshControl.Output_TableName + " " + DSConstantArea.gAppCstLineBreak + " (" + Collumns_Name + ") VALUES " + DSConstantArea.gAppCstLineBreak + " (" + Temps + ")";
                                                        foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                                        {
                                                            if (!Collumns_Name.Contains(DSToolkitBase.DSBracket(ColunmName)) && (stmCurr.Work_LoadPKColumns.Contains(DSToolkitBase.DSBracket(ColunmName))))
                                                            {
                                                                Collumns_Name = Collumns_Name + sep + DSToolkitBase.DSBracket(ColunmName);
                                                                int RO = stmCurr.Work_CtrlColumnName.FindIndex(delegate(string element)
                                                                {
                                                                    return element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase);
                                                                });
                                                                if (RO < 0) break;
                                                                ColumnValue = stmCurr.Work_CtrlColumnType[RO];
                                                                if (ColumnValue == "N" || ColumnValue == "I" || ColumnValue == "L")
                                                                {
                                                                    ColunmStatement = "0";
                                                                }
                                                                else
                                                                {
                                                                    ColunmStatement = "''";
                                                                }
                                                                Temps = Temps + sep + ColunmStatement;

                                                            }
                                                        }
                                                        try
                                                        {
                                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                        }
                                                        catch
                                                        {
                                                            DSBulkCopyConfirm = -1;
                                                            OptimaseClosed = BulkCopyControl = false;
                                                            stringInsert = string.Empty;
                                                            break;

                                                        }

                                                        LocalComandResult = LocalComandResult + DSConstantArea.gAppCstLineBreak + "INSERT INTO " + RefreshControl.Output_TableName + " (" + Collumns_Name + ") VALUES (" + Temps + ");";
                                                        while (PK_Key != "") System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepShort);
                                                        Temps = string.Empty;
                                                        RefreshControl.DSBulkCopy_RowCount++;
                                                    }
                                                }

                                                // Rows buffered before the failure are stored. After
                                                // a success in paged mode the load stops at end of
                                                // stream if there is error text or the page was
                                                // short; otherwise the error text is cleared, the
                                                // skip counter moves by the rows actually read and
                                                // the next page is requested.
                                                if (stringInsert != string.Empty)
                                                {
                                                    stringInsert = DSToolkitBase.DSDualBracket(stringInsert, false);
                                                    DSDataWarehouse.Master_SqlCommand.CommandText = DSToolkitBase.DSDualBracket(stringInsert, false);
                                                    if (OptimaseBulkCopy)
                                                    {
                                                        DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, Conditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                                    }

                                                    if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1083), 1600))
                                                    {
                                                        if (LocalComandResult == Check)
                                                        {
                                                            LocalComandResult = string.Empty;
                                                        }
                                                        if (Attempts > 0) Attempts = 0;
                                                        DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                        DS_RowCount();
                                                        Default.RefreshUpdtline();

                                                        if (!OptimaseClosed && BulkCopyControl)
                                                        {
                                                            if (writer.EOF)
                                                            {
                                                                if (LocalComandResult != "") break;
                                                                if (z < odata_RowPageLimit)
                                                                {
                                                                    break;
                                                                }
                                                            }

                                                            // Moving by z rather than the page size means a page
                                                            // interrupted mid-stream resumes right after its
                                                            // last stored row. Example: 640 rows read at skip
                                                            // 3,000 make the next request start at 3,640.
                                                            RefreshControl.Odata_SkipCounter += z;

                                                            LocalComandResult = string.Empty;
                                                            XML_Key = string.Empty;
                                                            z = 0;
                                                            stringInsert = string.Empty;
                                                            PK_Key = string.Empty;
                                                            Temps = Temp;
                                                            Collumns_Name = SColumns;
                                                            number = 0;
                                                            y = 0;
                                                            nowTime = System.DateTime.Now;
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        #region <!-- ErMsg_0002 -->
                                                        if (!RefreshControl.ComandResult.Contains("DW404") && MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + RefreshControl.Output_TableName + "') AND type in (N'U')", 1500) == 0)
                                                        {
                                                            /// Do Re-create table
                                                            RECREATETABLE(Temp_Delta, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                            if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1111), 1600))
                                                            {
                                                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                                DS_RowCount();
                                                                Default.RefreshUpdtline();
                                                            }
                                                            else
                                                            {
                                                                LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                            }
                                                        }
                                                        #endregion
                                                        if (!string.IsNullOrEmpty(RefreshControl.Execute_Return_Error))
                                                        {
                                                            LocalComandResult += RefreshControl.Execute_Return_Error;
                                                            RefreshControl.Execute_Return_Error = string.Empty;
                                                            OptimaseClosed = BulkCopyControl = false;
                                                        }
                                                    }

                                                    if (RefreshControl.Odata_ActiveBlockReading) RefreshControl.Parcial_BlockCounter++;
                                                    RefreshUIDisplay.DSTskTitleInf =
                                                        Load_Name_.ToString()
                                                        + DSConstantArea.gAppCstLineSkip
                                                        + (((BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount))).ToString("#,##0") + @" rows loaded";
                                                    if (RefreshControl.Odata_ActiveSkipMode && z >= RefreshControl.Odata_BlockPageLimit)
                                                    {
                                                        RefreshControl.Parcial_BlockCounter = RefreshControl.Odata_BlockLimit;
                                                    }
                                                    if (z < RefreshControl.Odata_RowPageLimit)
                                                    {
                                                        RefreshControl.Odata_ActiveBlockReading = false;
                                                        RefreshControl.Odata_IsEOF = true;
                                                    }
                                                    stringInsert = string.Empty;
                                                    Temps = Temp;
                                                    Collumns_Name = SColumns;
                                                    try
                                                    {
                                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                    }
                                                    catch
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // The reader and the response are closed however the page
                                        // ends.
                                        writer.Close();
                                        objResponse.Close();
                                    }
                                }
                                else
                                {
                                    #region With version 4 do read of json
                                    // JSON (OData V4) reader: the whole body is read into memory
                                    // and deserialized; only the top-level 'value' array is used,
                                    // each object becoming one INSERT.
                                    if (IniFinal)
                                    {
                                        IniFinal = false;
                                        Default.DSUtilLog("OData V4 - JSON Load", "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                                    }
                                    Default.DSUtilLog("            " + objHttp.RequestUri.ToString(), "_", Default.gAppCnstETLProdNam, 80, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                                    Default.CheckAllowed_access(stmCurr.vStatement_Key, stmCurr.vStatement_Name_Statement, stmCurr.TablesAssociates);
                                    DSTimers.LoadPingTableON();
                                    using (var stream = new StreamReader(objResponse.GetResponseStream()))
                                    {
                                        string json = stream.ReadToEnd();
                                        List<string> InsertBurstList = new List<string>();
                                        StringBuilder stInsert = new StringBuilder();
                                        StringBuilder colString = new StringBuilder();
                                        StringBuilder valString = new StringBuilder();
                                        StringBuilder sbStInsert = new StringBuilder();
                                        // MaxJsonLength is raised to Int32.MaxValue so large pages
                                        // are not rejected by the serializer's length limit.
                                        JavaScriptSerializer js = new JavaScriptSerializer {MaxJsonLength = Int32.MaxValue};
                                        Dictionary<string, object> dict = js.Deserialize<Dictionary<string, object>>(json);

                                        foreach (KeyValuePair<string, object> entry in dict)
                                        {
                                            #region  Deserialize json object
                                            try
                                            {
                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch
                                            {
                                                DSBulkCopyConfirm = -1;
                                                OptimaseClosed = BulkCopyControl = false;
                                                stringInsert = string.Empty;
                                                break;
                                            }
                                            // Objects are only read while the load is still
                                            // running; a cancellation sets -1 and leaves the loop.
                                            if (DSBulkCopyConfirm == 0)
                                            {
                                                if (entry.Key == "value")
                                                {
                                                    if (entry.Value != null)
                                                    {
                                                        foreach (Dictionary<string, object> diction in (ArrayList) (entry.Value))
                                                        {
                                                            #region  Deserialize json object in value key
                                                            try
                                                            {
                                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                            }
                                                            catch
                                                            {
                                                                DSBulkCopyConfirm = -1;
                                                                OptimaseClosed = BulkCopyControl = false;
                                                                stringInsert = string.Empty;
                                                                break;
                                                            }

                                                            if (DSBulkCopyConfirm == 0)
                                                            {
                                                                sbStInsert.Append(@"INSERT INTO ");
                                                                sbStInsert.Append(RefreshControl.Output_TableName);
                                                                // The column list opens with the constant columns
                                                                // when the staging table was built with them; the
                                                                // values list opens with Temp to match.
                                                                sbStInsert.Append(" (" + (Temp_Delta ? SColumns + "," : ""));
                                                                foreach (KeyValuePair<string, object> item in diction)
                                                                {
                                                                    #region  Deserialize json object key
                                                                    try
                                                                    {
                                                                        // Properties are matched to control columns
                                                                        // case-insensitively; null values and unmapped
                                                                        // properties are left out of the INSERT.
                                                                        int position = stmCurr.Work_CtrlColumnName.FindIndex(delegate(string element)
                                                                        {
                                                                            return element.Equals(item.Key, StringComparison.CurrentCultureIgnoreCase);
                                                                        });

                                                                        if (position >= 0 && item.Value != null)
                                                                        {
                                                                            string tempValue = item.Value.ToString().TrimEnd();
                                                                            tempValue = DSToolkitBase.DSQuotMarks(tempValue.TrimEnd());
                                                                            if (tempValue.Length > 250)
                                                                            {
                                                                                try
                                                                                {
                                                                                    switch (stmCurr.vStamentColumnsList[position].TargetType.ToLower())
                                                                                    {
                                                                                        case null:
                                                                                            break;
                                                                                        default:
                                                                                            if (!stmCurr.vStamentColumnsList[position].TargetType.ToLower().Contains("max") && (!stmCurr.vStamentColumnsList[position].TargetType.ToLower().Contains("text")))
                                                                                            {
                                                                                                switch (stmCurr.vStamentColumnsList[position].TargetType.ToLower())
                                                                                                {
                                                                                                    case null:
                                                                                                        break;
                                                                                                    default:
                                                                                                        if (stmCurr.vStamentColumnsList[position].TargetType.ToLower().Contains("char"))
                                                                                                        {
                                                                                                            int iMaxLength = int.Parse(stmCurr.vStamentColumnsList[position].TargetType.ToLower().Substring(stmCurr.vStamentColumnsList[position].TargetType.ToLower().LastIndexOf("(") + 1).Replace(")", ""));
                                                                                                            if (tempValue.Length > iMaxLength) tempValue = tempValue.Substring(0, iMaxLength);
                                                                                                        }
                                                                                                        break;
                                                                                                }
                                                                                            }
                                                                                            break;
                                                                                    }
                                                                                }
                                                                                catch
                                                                                {
                                                                                    tempValue = tempValue.Substring(0, 250);
                                                                                }
                                                                            }
                                                                            Odata_Loadtype = tempValue;

                                                                            ColumnValue = stmCurr.Work_CtrlColumnType[position];
                                                                            switch (ColumnValue)
                                                                            {
                                                                                case "C":
                                                                                    Odata_Loadtype = "'" + Odata_Loadtype.TrimEnd() + "'";
                                                                                    break;
                                                                                case "N":
                                                                                case "I":
                                                                                    if (Odata_Loadtype.ToLower() == "true") Odata_Loadtype = "1";
                                                                                    else
                                                                                    {
                                                                                        if (Odata_Loadtype.ToLower() == "false") Odata_Loadtype = "0";
                                                                                    }
                                                                                    // Commas become dots before the numeric test, so
                                                                                    // '1,5' is sent as 1.5.
                                                                                    Odata_Loadtype = Odata_Loadtype.Replace(",", ".");
                                                                                    if (!double.TryParse(Odata_Loadtype, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)) Odata_Loadtype = "'" + Odata_Loadtype + "'";
                                                                                    break;
                                                                                case "L":
                                                                                    if (Odata_Loadtype.ToLower() == "true") Odata_Loadtype = "1";
                                                                                    else Odata_Loadtype = "0";
                                                                                    break;
                                                                                case "T":
                                                                                case "D":
                                                                                    Odata_Loadtype = Odata_Loadtype.Trim();
                                                                                    if (string.IsNullOrEmpty(DSOdt_DTCNTx))
                                                                                    {
                                                                                        Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = DSOdt_DTCNTx = Gettimezone(Odata_Loadtype);
                                                                                    }
                                                                                    if (DSToolkitBase.DSLowerUnBracket(item.Key) == DSToolkitBase.DSLowerUnBracket(stmCurr.Work_DeltaColumnCntrl))
                                                                                    {
                                                                                        Default.DSOdt_DTCNT = Odata_Loadtype;
                                                                                    }

                                                                                    //-------------------------------------------------
                                                                                    if (Odata_Loadtype.Length > 23)
                                                                                    {
                                                                                        // Long date values: cut to 23 characters; after the
                                                                                        // date part an offset sign '-' or '+' becomes '0'
                                                                                        // and 'T' a space; without a fraction the value is
                                                                                        // cut to 19 characters. Example:
                                                                                        // 'yyyy-MM-ddTHH:mm:ss+hh:mm' (25 characters) is cut
                                                                                        // to 'yyyy-MM-ddTHH:mm:ss+hh', the '+' becomes '0'
                                                                                        // and, with no '.', the result is 'yyyy-MM-dd
                                                                                        // HH:mm:ss'. A remaining 'Z' is then removed and any
                                                                                        // 'T' becomes a space.
                                                                                        Odata_Loadtype = Odata_Loadtype.Substring(0, 23);

                                                                                        if (Odata_Loadtype.Substring(10).Contains("-"))
                                                                                        {
                                                                                            Odata_Loadtype = Odata_Loadtype.Substring(0, 10) + Odata_Loadtype.Substring(10).Replace("-", "0").Replace("T", " ");
                                                                                        }
                                                                                        if (Odata_Loadtype.Substring(10).Contains("+"))
                                                                                        {
                                                                                            Odata_Loadtype = Odata_Loadtype.Substring(0, 10) + Odata_Loadtype.Substring(10).Replace("+", "0").Replace("T", " ");
                                                                                        }
                                                                                        if (!Odata_Loadtype.Substring(10).Contains("."))
                                                                                        {
                                                                                            Odata_Loadtype = Odata_Loadtype.Substring(0, 19);
                                                                                        }
                                                                                    }
                                                                                    if (Odata_Loadtype.Contains("Z"))
                                                                                    {
                                                                                        Odata_Loadtype = Odata_Loadtype.Replace("Z", "");
                                                                                    }
                                                                                    Odata_Loadtype = "'" + Odata_Loadtype.TrimEnd().Replace("T", " ") + "'";
                                                                                    break;
                                                                                default:
                                                                                    // Other types are quoted after escaping quotes a
                                                                                    // second time.
                                                                                    Odata_Loadtype = "'" + DSToolkitBase.DSQuotMarks(Odata_Loadtype.TrimEnd()) + "'";
                                                                                    break;
                                                                            }

                                                                            colString.Append("[");
                                                                            colString.Append(item.Key);
                                                                            colString.Append("],");
                                                                            valString.Append(Odata_Loadtype);
                                                                            valString.Append(",");

                                                                        }
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                        // A failure on one property is logged and that
                                                                        // property is left out; the row is still built from
                                                                        // the others.
                                                                        Default.DSUtilLog("[DS ERROR: ERL 31," + DSToolkitBase.LineNumber(1287) + "] - " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                                                    }
                                                                    #endregion
                                                                }

                                                                // Only objects with at least one mapped value make
                                                                // an INSERT and count towards z, which drives end of
                                                                // data and paging, while the loaded-row counter
                                                                // grows for every object.
                                                                if (colString.ToString() != "")
                                                                {
                                                                    z++;
                                                                    sbStInsert.Append(colString.ToString().TrimEnd(new char[] {','}));
                                                                    sbStInsert.Append(") VALUES (" + (Temp_Delta ? Temp + "," : ""));
                                                                    sbStInsert.Append(valString.ToString().TrimEnd(new char[] {','}));
                                                                    sbStInsert.Append(")");
                                                                    InsertBurstList.Add(sbStInsert.ToString());
                                                                    stInsert.Append(sbStInsert.ToString());
                                                                    stInsert.Append(";" + "\r\n");
                                                                }

                                                                RefreshControl.DSBulkCopy_RowCount++;
                                                            }

                                                            #endregion
                                                            // The builders are cleared per object so each INSERT
                                                            // starts fresh.
                                                            sbStInsert.Clear();
                                                            valString.Clear();
                                                            colString.Clear();
                                                        }
                                                    }
                                                }
                                            }
                                            #endregion
                                        }

                                        DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch
                                        {
                                            DSBulkCopyConfirm = -1;
                                            OptimaseClosed = BulkCopyControl = false;
                                            stringInsert = string.Empty;
                                            break;
                                        }
                                        // The whole page runs as one command; '[[' and ']]' are
                                        // collapsed to single brackets where names were bracketed
                                        // twice.
                                        DSDataWarehouse.Master_SqlCommand.CommandText = string.Format("{0}", stInsert.Replace("[[","[").Replace("]]", "]"));
                                        if (OptimaseBulkCopy)
                                        {
                                            DSDataWarehouse.Master_SqlCommand.CommandText = MergeDataCommand(stmCurr, DSDataWarehouse.Master_SqlCommand.CommandText, Conditional, Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID);
                                        }
                                        // Nothing is sent after a cancellation inside the object
                                        // loop.
                                        if (DSBulkCopyConfirm == 0)
                                        {

                                            if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1324), 1600))
                                            {
                                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                DS_RowCount();
                                                Default.RefreshUpdtline();
                                            }
                                            else
                                            {
                                                #region <!-- ErMsg_0003 -->
                                                // Same recovery as in the XML reader: recreate a
                                                // missing staging table and run the page again.
                                                if (!RefreshControl.ComandResult.Contains("DW404") && MainConnector.DataWarehouse.ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + RefreshControl.Output_TableName + "') AND type in (N'U')", 1500) == 0)
                                                {
                                                    RECREATETABLE(Temp_Delta, Load_Definition_ColumnCID, stmCurr.Work_LoadTempStructure);
                                                    if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(1335), 1600))
                                                    {
                                                        DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                                                        DS_RowCount();
                                                        Default.RefreshUpdtline();
                                                    }
                                                    else
                                                    {
                                                        LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + RefreshControl.Output_TableName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance." + DSConstantArea.gAppCstLineSkip;
                                                    }
                                                }
                                                #endregion
                                                if (!string.IsNullOrEmpty(RefreshControl.Execute_Return_Error))
                                                {
                                                    LocalComandResult += RefreshControl.Execute_Return_Error;
                                                    RefreshControl.Execute_Return_Error = string.Empty;
                                                    OptimaseClosed = BulkCopyControl = false;
                                                }
                                            }
                                            if (RefreshControl.Odata_ActiveBlockReading) RefreshControl.Parcial_BlockCounter++;
                                            RefreshUIDisplay.DSTskTitleInf =
                                                Load_Name_.ToString()
                                                + DSConstantArea.gAppCstLineSkip
                                                + (((BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount))).ToString("#,##0") + @" rows loaded";
                                            if (RefreshControl.Odata_ActiveSkipMode && z >= RefreshControl.Odata_BlockPageLimit)
                                            {
                                                RefreshControl.Parcial_BlockCounter = RefreshControl.Odata_BlockLimit;
                                            }

                                            if (z < RefreshControl.Odata_RowPageLimit)
                                            {
                                                RefreshControl.Odata_ActiveBlockReading = false;
                                                RefreshControl.Odata_IsEOF = true;
                                            }

                                            // The per-page counters and the timing base are reset
                                            // before the loop's closing steps.
                                            PK_Key = string.Empty;
                                            Attempts = 0;
                                        }

                                        stringInsert = string.Empty;
                                        Temps = Temp;
                                        Collumns_Name = SColumns;
                                        /// re-define new time start for effect control
                                        nowODataTime = System.DateTime.Now;
                                        ts = nowODataTime.Subtract(nowTime);
                                        number = y = 0;
                                        nowTime = System.DateTime.Now;
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch
                                        {
                                            break;
                                        }

                                        if (LocalComandResult != "")
                                        {
                                            break;
                                        }

                                        // At the block limit paging stops and the skip counter
                                        // moves one page ahead, so its next use starts after this
                                        // page.
                                        if (RefreshControl.Odata_BlockLimit <= RefreshControl.Parcial_BlockCounter)
                                        {
                                            OptimaseClosed = BulkCopyControl = false;
                                            RefreshControl.Odata_SkipCounter += odata_RowPageLimit;
                                            break;
                                        }
                                    }
                                    #endregion
                                }
                            }

                            #region check number rows per block
                            // The page number is the loaded row count divided by the page size in
                            // whole numbers: 2,500 rows with pages of 1,000 report page 2.
                            Default.DSUtilLog(string.Format("            Page # {0} - {1} {2:#,##0} rows loaded.", (RefreshControl.DSBulkCopy_RowCount / odata_RowPageLimit), Default.InsTablename, (BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount)), "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                            #endregion

                            #region confirm bulkcopy memory structure
                            // Closing step. 1 to 4 re-read attempts make the same page be
                            // requested again with its counters reset. Otherwise, in paged mode
                            // the loop ends on an error or a short page, and a full page moves the
                            // skip counter forward by the page size. Example: page 1,000 with z =
                            // 1,000 moves skip from 0 to 1,000; a later page with z = 437 ends the
                            // loop. A non-paged load ends here unless a re-read is pending.
                            OptimaseClosed = false;
                            if ((Attempts > 0 && Attempts < 5))
                            {
                                OptimaseClosed = true;
                            }
                            if (!OptimaseClosed)
                            {
                                if (BulkCopyControl)
                                {
                                    if (LocalComandResult != "") break;
                                    if (z < odata_RowPageLimit)
                                    {
                                        break;
                                    }
                                    RefreshControl.Odata_SkipCounter = RefreshControl.Odata_SkipCounter + odata_RowPageLimit;
                                    Batch_Size = odata_RowPageLimit;
                                    stringInsert = Collumns_Name = PK_Key = string.Empty;
                                    XML_Key = string.Empty;
                                    Temps = Temp;
                                    Collumns_Name = SColumns;
                                    y = number = z = 0;
                                    nowTime = System.DateTime.Now;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                Attempts++;
                                stringInsert = PK_Key = string.Empty;
                                XML_Key = string.Empty;
                                Temps = Temp;
                                Collumns_Name = SColumns;
                                z = number = y = 0;
                                nowTime = System.DateTime.Now;
                            }

                            // While no hard error exists, delta and merge loads check the block
                            // window: CountTemps runs when the skip counter lies strictly between
                            // block page size − 4 pages and block page size − 1 page. Example:
                            // block 10,000 and page 1,000 give the window 6,000 to 9,000, so it
                            // runs at 7,000 and 8,000. Every such pass then pauses for the
                            // configured time.
                            if (DSBulkCopyConfirm != -1 && !LocalComandResult.Contains("||"))
                            {
                                if (BulkCopyControl)
                                {
                                    if (RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueDelta || RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueMerge)
                                    {
                                        if (RefreshControl.Odata_atExt
                                            && RefreshControl.Odata_SkipCounter > RefreshControl.Odata_BlockPageLimit - odata_RowPageLimit * 4
                                            && RefreshControl.Odata_SkipCounter < RefreshControl.Odata_BlockPageLimit - odata_RowPageLimit)
                                        {
                                            CountTemps(stmCurr);
                                        }
                                    }
                                }
                                System.Threading.Thread.Sleep(DSOptime_Microseconds);
                            }
                            #endregion

                        }
                        catch (Exception AA)
                        {
                            // Unexpected failures in a pass: a page flagged for re-reading past
                            // the first is retried; a page with no rows is retried up to 10 times;
                            // otherwise error 0021 with the URL ends the loop, preceded by a '||'
                            // separator after more than five attempts.
                            Default.DSUtilLog("            *==> " + strUrl + ", " + DSDataWarehouse.TableName_Out + " failed command." + AA.Message, "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                            if ((RefreshControl.Odata_SkipCounter > 0 && OptimaseClosed))
                            {
                                Attempts = Attempts + 1;
                                continue;
                            }
                            else
                            {
                                if (z == 0 && Attempts < 10)
                                {
                                    Attempts = Attempts + 1;
                                    continue;
                                }
                                else
                                {
                                    if (Attempts > 5)
                                    {
                                        LocalComandResult += "||";
                                    }

                                    LocalComandResult = LocalComandResult + AA.Message + System.Convert.ToChar(13) + " OData [DS ERROR : 0021] - Connection fail" + System.Convert.ToChar(13) + strUrl;
                                    strUrl = string.Empty;
                                    break;
                                }
                            }
                        }
                    }

                    // After the loop a short last page sets end of data, and the log says EOF, or
                    // page and end-of-block when more data remains.
                    if (z < RefreshControl.Odata_RowPageLimit)
                    {
                        RefreshControl.Odata_ActiveBlockReading = false;
                        RefreshControl.Odata_IsEOF = true;
                    }
                    if (RefreshControl.Odata_IsEOF)
                    {
                        Default.DSUtilLog(string.Format("            EOF - {0} {1:#,##0} rows loaded.", Default.InsTablename, (BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount)), "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                    }
                    else
                    {
                        Default.DSUtilLog(string.Format("            Page # {0} - {1} {2:#,##0} rows loaded.", (RefreshControl.DSBulkCopy_RowCount / odata_RowPageLimit), Default.InsTablename, (BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount)), "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                        Default.DSUtilLog(string.Format("            EOB - {0} {1:#,##0} rows loaded.", Default.InsTablename, (BulkCopyControl && (RefreshControl.Odata_SkipCounter2 > 0)) ? (RefreshControl.Odata_SkipCounter2 + RefreshControl.Odata_SkipCounter + z) : (RefreshControl.DSBulkCopy_RowCount)), "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Any failure outside the page loop records a general 0106 connection message,
                // merges the local error text and clears the mapped-table flag; the finally block
                // still recounts rows before returning.
                RefreshControl.MergeMessageResult("Odata [0106] - General connection failure:" + Default.DSinfo_TableName + " - " + ex.Message, false);
                if (!string.IsNullOrEmpty(LocalComandResult))
                {
                    RefreshControl.MergeMessageResult(LocalComandResult, false);
                }

                Default.bDSMappedTable = false;
                return;
            }
            finally
            {
                #region Control load delta defats and clock
                // Runs on every exit, including the early return above, so the row count reflects
                // what reached the staging tables.
                DS_RowCount();
                Default.RefreshUpdtline();
                #endregion
            }

            #region Control load delta defats
            // Success is decided only by the local error text. At end of data, if <table>_Temp2
            // exists, CountTemps adjusts the loaded-row count.
            if (string.IsNullOrEmpty(LocalComandResult))
            {
                DSBulkCopyConfirm = 1;

                if ((RefreshControl.Odata_IsEOF 
                    && MainConnector.DataWarehouse.ExecuteScalar(@"
        			IF OBJECT_ID(N'[" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + @"].[" + DSDataWarehouse.TableName_Out + @"_Temp2]', 'U') IS NOT NULL
						SELECT 1
					ELSE
						SELECT 0", 500) == 1))
                {
                    CountTemps(stmCurr);
                }

                if (DSLog.bDebug_on)
                {
                    long numOData_Rows2 = 0;
                    DS_RowCount();
                    numOData_Rows2 = RefreshControl.DSBulkCopy_RowCount;
                    Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded.", numOData_Rows2), "_", Default.gAppCnstETLProdNam, 80, DSLog.bDebug_on, DSLog.bDebug_on);
                }

            }
            else
            {
                try
                {
                    // Failure: the text is merged into the shared message, the result becomes -1,
                    // and the temporary, warehouse and transformation structures are logged unless
                    // the text carries Odata[0100] or Odata[0200]; errors while logging are
                    // ignored.
                    RefreshControl.MergeMessageResult(LocalComandResult, false);
                    DSBulkCopyConfirm = -1;
                    if (!LocalComandResult.Contains("Odata[0100]") && !LocalComandResult.Contains("Odata[0200]"))
                        Default.DSUtilLog("[DS ERROR : 4304,Odata]  " + LocalComandResult + "\r\n" +
                                      stmCurr.Work_LoadTempStructure + "\r\n" +
                                      stmCurr.Work_LoadFinalStructureinDW,
                                      "Statement : " + RefreshControl.Data_Source_Statement + "\r\n" +
                                      "Sql structure: Temporary Table(" +
                                      stmCurr.Work_LoadTempStructure + ")\r\n" +
                                      "               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW +
                                      ") \r\n" +
                                      "               Transformation (" +
                                      stmCurr.Work_LoadTMP2FinalTransformations + ") ", Default.gAppCnstETLProdNam, 40, true, DSLog.bDebug_on);
                }
                catch
                { }
            }

            DS_RowCount();
            Default.RefreshUpdtline();
            #endregion

            #region Dilimit field lenght - Cloud 
            // A non-empty gAppCstWannelist names fields over 500,000 characters per line; a
            // warning is merged into the result message.
            if (DSConstantArea.gAppCstWannelist != "")
            {
                RefreshControl.MergeMessageResult(Default.DSinfo_TableName + @", the field(s): " + DSConstantArea.gAppCstWannelist + " exceeds 500,000 characters per line, need the need to use the field(s) or reduce the size of the field(s) in the DW for better load performance and searches. In this load, these fields will be truncated to 500,000 characters.", false);
            }
            #endregion
        }

        /// <summary>
        /// Loaded-row count = rows in &lt;table&gt;_Temp + rows in &lt;table&gt;_Temp2 of the
        /// output schema, written into RefreshControl.DSBulkCopy_RowCount.
        /// </summary>
        private static void DS_RowCount()
        {
            RefreshControl.DSBulkCopy_RowCount = 
                MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false) 
              + MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
        }

        /// <summary>
        /// Decides whether the current block must grow, leaving Odata_atExt true when it should.
        /// Initial and constant-accuracy loads only recount. Otherwise the lowest and highest delta
        /// values in &lt;table&gt;_Temp, passed through Delta_Convert, are compared with each other
        /// and with the source delta value, and row counts in both staging tables decide the rest.
        /// </summary>
        private static void CountTemps(DSStatement stmCurr)
        {
            string DLstart = string.Empty;
            string DLend = string.Empty;

            try
            {
                // Starts from no extension; each rule below can set it.
                RefreshControl.Odata_atExt = false;
                if (RefreshControl.Load_Initial || RefreshControl.Load_ConstantAccuracy)
                {
                    // Initial and constant-accuracy loads only refresh the loaded-row count and
                    // never extend the block.
                    RefreshControl.DSBulkCopy_RowCount = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out,false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true)
                                                       + MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out,false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                }
                else
                {
                    // DLstart is the minimum of the delta column in <table>_Temp, or
                    // Delta_ColumnControlValue when that table is missing, converted to text by
                    // Delta_Convert; a value matching Delta_Value_NullOrEmpty becomes null. DLend
                    // below uses the maximum in the same way.
                    DLstart = MainConnector.DataWarehouse.ExecuteScalar_Obj( @"
                                    " + DSConstantArea.SQLDATEFORMAT + @"
                                    DECLARE @DVC_LMDT Char(" + RefreshControl.Delta_Size + ") = NULL,@DV_LMDT " + RefreshControl.Delta_DataType_Target + @" = NULL,@DV_Count int = 0;
                                    IF OBJECT_ID(N'[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false)) + @"].[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false)) + @"_Temp]', 'U') IS NOT NULL
                                    BEGIN
                                       Set @DV_LMDT = (Select top 1 (Min(" + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + ")) FROM [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK));
                                       IF(@DV_LMDT " + RefreshControl.Delta_Value_NullOrEmpty + @") Set @DV_LMDT = null;
                                    END
                                    ELSE Set @DV_LMDT = (" + (string.IsNullOrEmpty(RefreshControl.Delta_ColumnControlValue) ? "NULL" : RefreshControl.Delta_ColumnControlValue) + @")
                                    IF(@DV_LMDT " + RefreshControl.Delta_Value_NullOrEmpty + @" or @DV_LMDT is null)  Set @DVC_LMDT = Null;
                                    Select @DVC_LMDT = (" + RefreshControl.Delta_Convert + @")
                                    Select @DVC_LMDT",0).ToString();
                    DLend = MainConnector.DataWarehouse.ExecuteScalar_Obj(@"
                                    " + DSConstantArea.SQLDATEFORMAT + @"
                                    DECLARE @DVC_LMDT Char(" + RefreshControl.Delta_Size + ") = NULL,@DV_LMDT " + RefreshControl.Delta_DataType_Target + @" = NULL,@DV_Count int = 0;
                                    IF OBJECT_ID(N'[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false)) + @"].[" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false)) + @"_Temp]', 'U') IS NOT NULL
                                    BEGIN
                                       Set @DV_LMDT = (Select top 1 (Max(" + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + ")) FROM [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK));
                                       IF(@DV_LMDT " + RefreshControl.Delta_Value_NullOrEmpty + @") Set @DV_LMDT = null;
                                    END
                                    ELSE Set @DV_LMDT = (" + (string.IsNullOrEmpty(RefreshControl.Delta_ColumnControlValue) ? "NULL" : RefreshControl.Delta_ColumnControlValue) + @")
                                    IF(@DV_LMDT " + RefreshControl.Delta_Value_NullOrEmpty + @" or @DV_LMDT is null)  Set @DVC_LMDT = Null;
                                    Select @DVC_LMDT = (" + RefreshControl.Delta_Convert + @")
                                    Select @DVC_LMDT",0).ToString();
                    // For datetime targets an empty boundary falls back to a fixed minimum date
                    // literal, so the comparisons and parsing below always have a value.
                    if (RefreshControl.Delta_DataType_Target.ToLower().Contains("datetime"))
                    {
                        if (string.IsNullOrEmpty(DLend)) DLend = "1754-01-01 00:00:00.000";
                        if (string.IsNullOrEmpty(DLstart)) DLstart = "1754-01-01 00:00:00.000";
                    }

                    // If the block's lowest and highest values match, or the highest equals the
                    // source delta value, the block holds one control value only and is extended.
                    if (DLend == DLstart || RefreshControl.Delta_Conditional_Source_Value == DLend)
                    {
                        RefreshControl.Odata_atExt = true;
                    }

                    // For datetime targets a source delta value later than the block's highest
                    // value also extends the block.
                    if (!string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value) && !string.IsNullOrEmpty(DLend) && RefreshControl.Delta_DataType_Target.ToLower().Contains("datetime"))
                    {
                        if (DateTime.Parse(RefreshControl.Delta_Conditional_Source_Value) > DateTime.Parse(DLend))
                        {
                            RefreshControl.Odata_atExt = true;
                        }
                    }

                    if (!RefreshControl.Odata_atExt)
                    {
                        // Start_Valores_Temp counts rows in <table>_Temp2 whose delta column meets
                        // LoadCondition against DLstart; it stays 0 for initial loads and
                        // constant-control loads.
                        int Start_Valores_Temp = 0;
                        if (!RefreshControl.Load_Initial && !RefreshControl.Load_ControlIsConstant)
                        {

                            Start_Valores_Temp = MainConnector.DataWarehouse.ExecuteScalar(@"
        									IF OBJECT_ID(N'[" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + @"].[" + DSDataWarehouse.TableName_Out + @"_Temp2]', 'U') IS NOT NULL
					                             SELECT count(*) FROM [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp2] WITH (NOLOCK)
                                                WHERE " + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + @" " + DSCMapping.LoadCondition(RefreshControl.Delta_DataType_Target.ToUpper(), DLstart) + @"
	        										ELSE
		        										SELECT 0", 500);
                        }

                        // File1Count is the row count of <table>_Temp2 and File2Count that of
                        // <table>_Temp. If every _Temp2 row meets the start condition while the
                        // source value differs from DLstart, File1Count is taken as 0. Loaded rows
                        // = File1Count − Start_Valores_Temp + File2Count.
                        int File1Count = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                        int File2Count = 0;
                        if (File1Count > 0)
                        {
                            File2Count = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                            if (RefreshControl.Delta_Conditional_Source_Value != DLstart && Start_Valores_Temp == File1Count)
                            {
                                File1Count = 0;
                            }
                            RefreshControl.DSBulkCopy_RowCount = File1Count - Start_Valores_Temp + File2Count;
                        }

                        // _Temp is counted here when it was not counted yet and _Temp2 is empty or
                        // the block already exceeds the default block size.
                        if (File2Count == 0)
                        {
                            if (File1Count == 0 || (RefreshControl.Odata_RowPageLimit * RefreshControl.Odata_DefaultBlockLimit) < RefreshControl.Odata_BlockPageLimit)
                            {
                                File2Count = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), true);
                            }
                        }

                        // When _Temp2 is empty or _Temp holds more than a default block, the
                        // start-condition count is taken from _Temp instead; if that gives nothing
                        // new, it is taken against DLend, and an empty _Temp2 borrows the _Temp
                        // count.
                        if (!RefreshControl.Load_Initial && !RefreshControl.Load_ControlIsConstant)
                        {
                            if (File1Count == 0 || File2Count > (RefreshControl.Odata_RowPageLimit * RefreshControl.Odata_DefaultBlockLimit))
                            {
                                Start_Valores_Temp = 0;
                                Start_Valores_Temp = MainConnector.DataWarehouse.ExecuteScalar(@"
                                        SELECT count(*) FROM [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK)
                                                    WHERE" + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + @" " + DSCMapping.LoadCondition(RefreshControl.Delta_DataType_Target.ToUpper(), DLstart), 500);


                                if (File2Count == 0 || File2Count == Start_Valores_Temp)
                                {
                                    Start_Valores_Temp = 0;
                                    Start_Valores_Temp = MainConnector.DataWarehouse.ExecuteScalar(@"
                                            SELECT count(*) FROM [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] WITH (NOLOCK)
                                                        WHERE" + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + @" " + DSCMapping.LoadCondition(RefreshControl.Delta_DataType_Target.ToUpper(), DLend), 500);
                                    if (File1Count == 0)
                                    {
                                        File1Count = File2Count;
                                    }
                                }
                            }
                        }

                        // Extension when more than 70% of the rows meet the start condition.
                        // Example: File1Count 10,000 and 7,500 matching rows: 7,500 > 7,000, so
                        // the block grows; with File1Count 0 any matching row is enough.
                        if (Start_Valores_Temp > File1Count * 0.7)
                        {
                            RefreshControl.Odata_atExt = true;
                        }
                    }
                }
            }
            catch
            {
                // If the checks fail, reading goes on with an extended block instead of stopping.
                RefreshControl.Odata_atExt = true;
                Default.DSUtilLog("            Failed to determine the block advance control, continues reading on the following pages without moving the block.", "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            }

            // Growth rule: the block limit grows by one eighth in whole numbers, and the block
            // page size becomes page × block limit. Example: page 1,000 and block limit 16 give 18
            // and 18,000 rows; with a limit below 8 the eighth is 0 and the block does not grow.
            if (RefreshControl.Odata_atExt)
            {
                RefreshControl.Odata_BlockLimit = RefreshControl.Odata_BlockLimit + (RefreshControl.Odata_BlockLimit / 8);
                RefreshControl.Odata_BlockPageLimit = RefreshControl.Odata_RowPageLimit * RefreshControl.Odata_BlockLimit;
                Default.DSUtilLog(string.Format("            Extended page block ({0:#,##0} Rows.) control({1}) of kept same values({2}).", RefreshControl.Odata_BlockPageLimit, stmCurr.Work_DeltaColumnCntrl, DLstart), "_", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                RefreshControl.Odata_atExt = true;
            }
        }
        /// <summary>
        /// Prepares a delta or merge read: clears the block and end-of-data flags, folds a '&gt;=
        /// source value' condition on DSConstantArea.DeltaColumnCntrl into
        /// RefreshControl.Data_Source_Statement and ComTablename, puts the delta column first in
        /// their ordering, and finally switches Odata_ActiveBlockReading and
        /// Odata_ActiveBlock_to_Review on.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {
            bool value2 = false;
            RefreshControl.Odata_ActiveBlock_to_Review = value2;
            RefreshControl.Odata_ActiveBlockReading = value2;
            RefreshControl.Odata_IsEOF = value2;

            string WhereControl = string.Empty;
            bool orderby = false;
            string str = "";
            // The comparison literal follows the source type: dates use the DateTime'…' form that
            // ExecuteBulkCopy later rewrites with a time-zone suffix, bit and numeric types stay
            // unquoted, and anything else is quoted as a string.
            if (!string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
            {
                string sourceType = RefreshControl.Delta_DataType_Source.ToUpper();
                if (sourceType.Contains("DATE"))
                {
                    if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value)) RefreshControl.Delta_Conditional_Source_Value = "1900-01-01";
                    WhereControl = " " + DSConstantArea.DeltaColumnCntrl + " >= DateTime'" + RefreshControl.Delta_Conditional_Source_Value + @"'";
                }
                else if (sourceType.Contains("BIT") || sourceType.Contains("FLOAT") || sourceType.Contains("MONEY") || sourceType.Contains("DECIMAL") || sourceType.Contains("INT"))
                {
                    if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value)) RefreshControl.Delta_Conditional_Source_Value = "0";
                    WhereControl = " " + DSConstantArea.DeltaColumnCntrl + " >= " + RefreshControl.Delta_Conditional_Source_Value + " ";
                }
                else
                {
                    WhereControl = " " + DSConstantArea.DeltaColumnCntrl + " >= '" + RefreshControl.Delta_Conditional_Source_Value + @"'";
                }

            }

            // Only delta and merge jobs get the delta column as the leading ordering key.
            if (RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueDelta || RefreshControl.Work_JobType == DSConstantArea.DefaultJobTypeValueMerge)
            {
                orderby = true;
            }

            // OData-style statement: an existing $orderby is moved into str, led by the delta
            // column for delta and merge jobs, and cut from the statement; the delta condition is
            // joined with any existing filter. Example: condition ' Mod >= 5 ' and
            // 'Orders?$filter=Region eq 1' give 'Orders?$filter=( Mod >= 5 ) and (Region eq 1)'; 8
            // is the length of '$filter='.
            if (RefreshControl.Data_Source_Statement.ToLower().Contains("$orderby=") || RefreshControl.Data_Source_Statement.ToLower().Contains("$filter="))
            {
                if (RefreshControl.Data_Source_Statement.ToLower().Contains("$orderby="))
                {
                    str = RefreshControl.Data_Source_Statement.Substring(RefreshControl.Data_Source_Statement.ToLower().IndexOf("$orderby="));
                    if (orderby)
                    {
                        str = str.Replace("$orderby=", "$orderby=" + DSConstantArea.DeltaColumnCntrl + ",");
                    }
                    RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Substring(0, RefreshControl.Data_Source_Statement.ToLower().IndexOf("$orderby="));
                }
                else if (orderby)
                {
                    str = "&$orderby=" + DSConstantArea.DeltaColumnCntrl;
                }

                if (RefreshControl.Data_Source_Statement.ToLower().Contains("$filter="))
                {
                    RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Substring(0, RefreshControl.Data_Source_Statement.ToLower().IndexOf("$filter=")) + "$filter=(" + WhereControl + ") and (" + RefreshControl.Data_Source_Statement.Substring(RefreshControl.Data_Source_Statement.ToLower().IndexOf("$filter=") + 8) + ")";
                }
                else
                {
                    // Without a filter the condition is appended as '&$filter=', even when
                    // WhereControl is empty because there is no source value.
                    RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement + "&$filter=" + WhereControl;
                }
            }
            else
            {

                // SQL-style statement: ORDER BY is handled the same way, and the condition is
                // combined with WHERE as '(condition) and (existing)'; the offset 6 keeps the
                // space that followed WHERE inside the parentheses.
                if (RefreshControl.Data_Source_Statement.ToUpper().Contains(" ORDER BY "))
                {
                    str = RefreshControl.Data_Source_Statement.Substring(RefreshControl.Data_Source_Statement.ToUpper().IndexOf(" ORDER BY "));
                    if (orderby)
                    {
                        str = str.Replace(" ORDER BY ", " ORDER BY " + DSConstantArea.DeltaColumnCntrl + ",");
                    }
                    RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Substring(0, RefreshControl.Data_Source_Statement.ToUpper().IndexOf(" ORDER BY "));
                }
                else if (orderby)
                {
                    str = " ORDER BY " + DSConstantArea.DeltaColumnCntrl;
                }

                try
                {
                    if (!string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                    {
                        if (RefreshControl.Data_Source_Statement.ToUpper().Contains(" WHERE "))
                        {
                            RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Substring(0, RefreshControl.Data_Source_Statement.ToUpper().IndexOf(" WHERE ")) + " WHERE (" + WhereControl + ") and (" + RefreshControl.Data_Source_Statement.Substring(RefreshControl.Data_Source_Statement.ToUpper().IndexOf(" WHERE ") + 6) + ")";
                        }
                        else
                        {
                            RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement + " WHERE " + WhereControl;
                        }
                    }
                }
                catch { }
            }
            // The ordering taken out earlier goes back at the end, after a space.
            RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement + " " + str.Trim();

            #region ComTablename
            // When the statement names the insert table, the companion ComTablename options get
            // the same ordering and filter treatment.
            if (RefreshControl.Data_Source_Statement.Contains(Default.InsTablename))
            {
                if (RefreshControl.ComTablename.Contains("$orderby="))
                {
                    str = RefreshControl.ComTablename.Substring(RefreshControl.ComTablename.ToLower().IndexOf("$orderby="));
                    if (orderby)
                    {
                        str = str.Replace("$orderby=", "$orderby=" + DSConstantArea.DeltaColumnCntrl + ",");
                    }
                    RefreshControl.ComTablename = RefreshControl.ComTablename.Substring(0, RefreshControl.ComTablename.ToLower().IndexOf("$orderby="));
                }
                else if (orderby)
                {
                    str = "&$orderby=" + DSConstantArea.DeltaColumnCntrl;
                }
                if (!string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                {
                    if (RefreshControl.ComTablename.Contains("$filter="))
                    {
                        RefreshControl.ComTablename = RefreshControl.ComTablename.Substring(0, RefreshControl.ComTablename.ToLower().IndexOf("$filter=")) + "$filter=(" + WhereControl + ") and (" + RefreshControl.ComTablename.Substring(RefreshControl.ComTablename.ToLower().IndexOf("$filter=") + 8) + ")";
                    }
                    else
                    {
                        RefreshControl.ComTablename = RefreshControl.ComTablename + "&$filter=" + WhereControl;
                    }
                }
                RefreshControl.ComTablename = RefreshControl.ComTablename + " " + str.Trim();
            }
            #endregion

            #region EntityNavigation

            // With key columns and an ordering, the keys are appended to ComTablename's ordering.
            // A delta column that is also a key column is logged and removed, and the next step
            // removes the delta column from the front of the ordering wherever it follows '=',
            // leaving the key columns. Example: '&$orderby=Mod,ID' becomes '&$orderby=ID'.
            if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) && !string.IsNullOrEmpty(str))
            {
                RefreshControl.ComTablename = RefreshControl.ComTablename + "," + stmCurr.Work_LoadPKColumns;
                if (Default.DSSplitColumnCommaWithBracket(stmCurr.Work_LoadPKColumns).Contains(DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl)))
                {
                    Default.DSUtilLog("Warning, the use of a control column can compromise the loading process.", "_", Default.gAppCnstETLProdNam, 40, false, DSLog.bDebug_on);
                    RefreshControl.ComTablename = DSToolkitBase.DSUnBracket(RefreshControl.ComTablename.Replace(DSConstantArea.DeltaColumnCntrl + ",", ""),false);
                }
                RefreshControl.ComTablename = DSToolkitBase.DSUnBracket(RefreshControl.ComTablename.Replace("=" + DSConstantArea.DeltaColumnCntrl + ",", "=") ,false);
            }
            #endregion

            // Block reading and block review flags are switched on only after the statement is
            // prepared.
            bool value = true;
            RefreshControl.Odata_ActiveBlock_to_Review = value;
            RefreshControl.Odata_ActiveBlockReading = value;
        }

        public static string GetFirstValueInJsonArray(string text)
        {
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                var obj = js.Deserialize<object>(text);
                int conta = 0;
                foreach (var thing in (Dictionary<string, object>) obj)
                {
                    if (conta == 1)
                    {
                        foreach (var info in (Dictionary<string, object>) ((object[]) (thing.Value))[0])
                        {
                            return info.Value.ToString();
                        }
                    }
                    conta++;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return "";
        }

        public delegate void DoException(string message);

        public delegate void DoPreview();

        /// <summary>
        /// Fetches one sample row and returns the time-zone suffix of its first value: the full
        /// offset through Gettimezonex when Laternative is true, or only 'Z' or empty through
        /// Gettimezone. The request has no timeout and uses the same Authorization rule as the page
        /// requests; any failure returns ''.
        /// </summary>
        public static string GetEndCharsDate(string url, string authInfo, string scheme, bool Laternative, bool allowUnsafeDownload)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.Timeout = -1;
            request.KeepAlive = false;
            if (authInfo != string.Empty)
            {
                request.Headers["Authorization"] = scheme + " " + authInfo;
            }
            else
            {
                request.Headers["Authorization"] = scheme;
            }


            string DSOdt_DTCNTx = string.Empty;
            try
            {
                if (allowUnsafeDownload)
                {
                    request.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };
                }
                // Both the response and its reader are disposed by the using blocks.
                using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
                {
                    using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                    {
                        string json = stream.ReadToEnd();

                        if (Laternative)
                        {
                            DSOdt_DTCNTx = Gettimezonex(RENBELIXOdataLoad.GetFirstValueInJsonArray(json));
                        }
                        else
                        {
                            DSOdt_DTCNTx = Gettimezone(RENBELIXOdataLoad.GetFirstValueInJsonArray(json));
                        }
                    }
                }
            }
            catch
            {
                DSOdt_DTCNTx = string.Empty;
            }
            return DSOdt_DTCNTx;
        }

        /// <summary>
        /// Turns a batch of INSERTs into a merge script: drop and recreate an auxiliary table with
        /// the temporary structure, insert into it by replacing the output table name in the batch,
        /// run the merge built by RefreshControl.MergeTemporaryData with the upsert condition, and
        /// drop the auxiliary table. DSConstantArea.MarksEndBatchBlocks separates the steps.
        /// </summary>
        private static string MergeDataCommand(
            DSStatement stmCurr,
            string Command,
            string oDATA_Upsert_Conditional,
            string Load_Definition_ColumnCID,
            string Load_Name_ColumnCID,
            string Load_Content_ColumnCID)
        {
            // The auxiliary name replaces TableName_Out inside the output name. Example: output
            // [dbo].[Orders] and TableName_Out Orders give [dbo].[T_Orders_AUX].
            string Temp_Table_Aux = RefreshControl.Output_TableName.Replace(DSDataWarehouse.TableName_Out, "T_" + DSDataWarehouse.TableName_Out + "_AUX");
            string MergeCommand =
                RefreshControl.MergeTemporaryData("",
                                                  "",
                                                  oDATA_Upsert_Conditional,
                                                  Temp_Table_Aux,
                                                  RefreshControl.Output_TableName,
                                                  true,
                                                  stmCurr);
            Command = @"
                                            IF OBJECT_ID('" + Temp_Table_Aux + @"', 'U') IS NOT NULL DROP TABLE " + Temp_Table_Aux + @";
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                            CREATE TABLE " + Temp_Table_Aux + @" (" + stmCurr.Work_LoadTempStructure + @")
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                            " + Command.Replace(RefreshControl.Output_TableName, Temp_Table_Aux) + @"
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                " + MergeCommand + @"
                                            " + DSConstantArea.MarksEndBatchBlocks + @"
                                            IF OBJECT_ID('" + Temp_Table_Aux + @"', 'U') IS NOT NULL DROP TABLE " + Temp_Table_Aux + ";";
            return Command;
        }

        /// <summary>
        /// Returns the time-zone part after the first 19 characters, the length of
        /// 'yyyy-MM-ddTHH:mm:ss': 'Z' if present, else the text from the last '-', else from the
        /// last '+'. Example: '…T10:00:00.000+02:00' gives '+02:00'. Values shorter than 20
        /// characters, null input (the exception is swallowed) and values without a marker give ''.
        /// </summary>
        public static string Gettimezonex(string fiedDateTime)
        {
            string timezone = string.Empty;
            try
            {
                if (fiedDateTime.ToString().Length < 20)
                {
                    timezone = string.Empty;
                }
                else
                {
                    if (fiedDateTime.ToString().Substring(19).Contains("Z"))
                    {
                        timezone = "Z";
                    }
                    else if (fiedDateTime.ToString().Substring(19).Contains("-"))
                    {
                        timezone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("-"));
                    }
                    else if (fiedDateTime.ToString().Substring(19).Contains("+"))
                    {
                        timezone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("+"));
                    }
                }
            }
            catch
            {
            }
            return timezone;
        }

        /// <summary>
        /// Checks the given date string for a time-zone designator
        /// </summary>
        /// <returns>"Z" when a designator or offset is found, otherwise an empty string.</returns>
        public static string Gettimezone(string fiedDateTime)
        {
            // Shares the offset search of Gettimezonex, then any non-empty result collapses to
            // 'Z', so '+02:00' and '-03:00' both become 'Z'. Used while converting row values and
            // by GetEndCharsDate when the full offset is not wanted.
            string timezone = string.Empty;
            try
            {
                if (fiedDateTime.ToString().Length < 20)
                {
                    timezone = string.Empty;
                }
                else
                {
                    if (fiedDateTime.ToString().Substring(19).Contains("Z"))
                    {
                        timezone = "Z";
                    }
                    else if (fiedDateTime.ToString().Substring(19).Contains("-"))
                    {
                        timezone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("-"));
                    }
                    else if (fiedDateTime.ToString().Substring(19).Contains("+"))
                    {
                        timezone = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("+"));
                    }
                }
            }
            catch
            {
            }
            if(!string.IsNullOrEmpty(timezone))
            {
                timezone = "Z";
            }
            return timezone;
        }

        /// <summary>
        /// Maps an OData (v4) type to a SQL column definition
        /// </summary>
        public static void ParseTypeODataV4(string _type, ref DsField field)
        {
            try
            {
                // Size, precision and scale start at 4, 0 and 0; only string-like and numeric
                // types override them.
                field.size = "4";
                field.precision = "0";
                field.scale = "0";
                // Matching is exact and case-sensitive on lowercase names without a namespace, so
                // any other spelling falls to varchar(max). The alias letters are the type codes
                // C, L, I, T and N that ExecuteBulkCopy uses when converting values.
                switch (_type)
                {

                    case "string":
                    case "binary":
                        field.alias = "C";
                        field.type = "varchar(max)";
                        field.size = "-1";
                        break;
                    case "guid":
                        field.alias = "C";
                        field.type = "varchar(40)";
                        field.size = "40";
                        break;
                    case "boolean":
                        field.alias = "L";
                        field.type = "bit";
                        break;
                    case "byte":
                        field.alias = "I";
                        field.type = "tinyint";
                        break;
                    // Time, datetime and datetimeoffset all map to datetime, so no offset is kept
                    // in the column.
                    case "time":
                    case "datetime":
                    case "datetimeoffset":
                        field.alias = "T";
                        field.type = "datetime";
                        break;
                    // All floating and decimal types share numeric(30,6), so stored values keep at
                    // most six decimal places.
                    case "double":
                    case "single":
                    case "decimal":
                        field.alias = "N";
                        field.type = "numeric(30,6)";
                        field.size = "30";
                        field.precision = "30";
                        field.scale = "6";
                        break;
                    case "int16":
                    case "int32":
                    case "int64":
                    case "sbyte":
                        field.alias = "I";
                        field.type = "int";
                        break;
                    default:
                        field.alias = "C";
                        field.type = "varchar(max)";
                        field.size = "-1";
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates &lt;table&gt;_Temp in the output schema only if it does not exist; when the flag
        /// is true the constant-column definitions precede the temporary structure. The callers
        /// pass Temp_Delta here and then run again the command still held in Master_SqlCommand.
        /// </summary>
        public static void RECREATETABLE(bool OptimaseBulkCopy, string Load_Definition_ColumnCID, string Work_LoadTempStructure)
        {
            if (OptimaseBulkCopy)
            {
                MainConnector.DataWarehouse.ExecuteNonQuery(@"
                   IF NOT EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"') CREATE TABLE[" + (DSDataWarehouse.TableSchemaName_Out) + "].[" + (DSDataWarehouse.TableName_Out) + "_Temp] (" + Load_Definition_ColumnCID + Work_LoadTempStructure + ");", DSConstantArea.DefaultCommandTimeout);
            }
            else
            {
                MainConnector.DataWarehouse.ExecuteNonQuery(@"
                   IF NOT EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"') CREATE TABLE[" + (DSDataWarehouse.TableSchemaName_Out) + "].[" + (DSDataWarehouse.TableName_Out) + "_Temp] (" + Work_LoadTempStructure + ");", DSConstantArea.DefaultCommandTimeout);
            }
        }

        public static HttpWebRequest ConnectOdata(string Url, string AuthInfo, string Scheme)
        {
            // Validação da URL e prevenção de SSRF
            if (Url.Contains("127.0.0.1") || Url.Contains("localhost"))
            {
                throw new InvalidOperationException("Localhost URLs are not allowed.");
            }

            // Relative URLs and any scheme other than http or https throw ArgumentException.
            if (!Uri.TryCreate(Url, UriKind.Absolute, out Uri uriResult)
                || (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("Invalid URL");
            }

            HttpWebRequest objHttp = (HttpWebRequest)WebRequest.Create(uriResult);
            if (AuthInfo != string.Empty)
            {
                AuthInfo = Convert.ToBase64String(Encoding.Default.GetBytes(AuthInfo));
                objHttp.Headers["Authorization"] = Scheme + " " + AuthInfo;
            }
            else
            {
                objHttp.Headers["Authorization"] = Scheme;
            }
            // A timeout of -1 means no timeout; connections are not kept alive.
            objHttp.Timeout = -1;
            objHttp.KeepAlive = false;
            return objHttp;
        }
    }
}
