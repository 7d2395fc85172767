/*
 * Reads Google Sheets spreadsheets through the Sheets API v4, signed in with a service-account
 * credential, and turns their tabs into table metadata and DataTables for the load. A data-source
 * string of the form "spreadsheetId|range" is split by AssembleSpredsheetIdAndRange. Each fetch
 * method then builds its own SheetsService through GetGServiceWithGCredentials, picks a range and
 * whether cell data comes back, and runs the request through GetRequest, which yields null instead
 * of throwing. GetGSheetMetaData infers column types from the first rows and writes DsTable and
 * DsField entries into a GenericRoot. FillDataTableFromGoogleSheets reads those entries back from
 * Default.metadataObj to type its DataTable, while GetGSheetLoad and GetGSRequest infer types from
 * the cell values themselves. Most failures are caught, reported through RefreshControl only while
 * it holds no result message, and turned into null or empty results.
 */
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Holds only static members; its own shared state is limited to the three static fields
    /// further down, so every fetch builds its service and request afresh.
    /// </summary>
    class DSCGSheetMetaData : BaseMetaData
    {
        /// <summary>
        /// Recupera o conteúdo da planilha a partir o GSpredsheetID + range, (posteriormente usado para montar a tela de escolha da tabela no DB (Tables))
        /// </summary>
        /// <param name="GSpredsheetID"></param>
        /// <returns></returns>
        public static Spreadsheet GetConnectionGSheetTables(string GSpredsheetID)
        {
            Spreadsheet gsheet;
            try
            {
                // Any range after the "|" narrows the request; with none, rangesId is empty and
                // the whole spreadsheet is described.
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string spredsheetId, out string rangesId);
                // A new service, and with it a new HTTP client, is built for this one request, so
                // the timeout set next affects no other call.
                SpreadsheetsResource.GetRequest request = GetGServiceWithGCredentials().Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = false; //não Retorna os dados, e sim as informações da estrutura da planilha...
                // An empty Ranges list asks for every tab, and with IncludeGridData false the
                // result holds tab properties without cell data.
                request.Ranges = (!string.IsNullOrEmpty(rangesId) ? new List<string>() { rangesId } : new List<string>());
                gsheet = GetRequest(request);
            }
            catch (Exception ex)
            {
                // Callers get null on any exception here; a failed request inside GetRequest is
                // already turned into null without reaching this catch.
                gsheet = null;
                // Only the first error of a run is stored as the result message: once ComandResult
                // holds text, later failures are neither stored nor logged from here.
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetTables " + DSToolkitBase.LineNumber(55) + "] - " + ex.Message, false, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }
            // Null means the service setup or the request failed.
            return gsheet;
        }

        /// <summary>
        /// Recupera o conteúdo da planilha a partir o GSpredsheetID + range (posteriormente usado no Load)
        /// </summary>
        /// <param name="GSpredsheetID"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static Spreadsheet GetConnectionGSheetLoad(string GSpredsheetID, string tableName)
        {
            // Starts null and takes the first page whole; later pages only add rows to it, so null
            // at the end means no page with rows arrived or an error occurred.
            Spreadsheet gsheet = null;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string spredsheetId, out string rangesId);
                // The configured range only decides the mode: any range with ":" is replaced by
                // pages of spread rows from A1 of the tab named tableName, and anything else reads
                // that whole tab at once.
                if (rangesId.Contains(":"))
                {
                    // With spread at 250 and a tab named "Tab", the first page is "Tab!A1:250".
                    rangesId = tableName + String.Format("!A1:{0}", spread);
                }
                else
                {
                    // A bare tab name has no "!", so GetIncrementedRangeByValue returns it
                    // unchanged and the loop below ends after its first request.
                    rangesId = tableName;
                }
                SheetsService gservice = GetGServiceWithGCredentials();
                SpreadsheetsResource.GetRequest request = null;
                request = gservice.Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                // Grid data is needed because rows are read from Sheets[0].Data[0].RowData rather
                // than from a values response.
                request.IncludeGridData = true;
                request.PrettyPrint = false;
                var ranges = new List<string>() { rangesId };
                while (true)
                {
                    // The same request object is re-run each time with the next page range written
                    // into the shared list.
                    request.Ranges = ranges;
                    var resul = GetRequest(request);
                    // A missing or empty page ends paging; only the first sheet's first grid is
                    // checked, since each request names a single range.
                    if (resul == null || resul.Sheets == null || resul.Sheets[0].Data == null || resul.Sheets[0].Data[0].RowData == null || resul.Sheets[0].Data[0].RowData.Count <= 0)
                    {
                        // A response without sheets returns at once with the pages gathered so
                        // far; the break leads to the same return further down.
                        if (resul != null && resul.Sheets == null)
                        {
                            return gsheet;
                        }
                        break;
                    }

                    //adiciono as linhas
                    if (gsheet == null)
                    {
                        // The first non-empty page becomes the result, keeping its spreadsheet and
                        // sheet properties.
                        gsheet = resul;
                    }
                    else
                    {
                        // Rows of later pages are appended to the first page's grid, so the result
                        // holds one continuous RowData list in page order.
                        foreach (var rowD in resul.Sheets[0].Data[0].RowData)
                        {
                            gsheet.Sheets[0].Data[0].RowData.Add(rowD);
                        }
                    }

                    // A page shorter than spread rows is the last one; a full page of exactly 250
                    // rows leads to one more request for the following range.
                    if (resul.Sheets[0].Data[0].RowData.Count < spread)
                    {
                        break;

                    }
                    // From "Tab!A1:250" this yields "Tab!A251:500", then "Tab!A501:750", each
                    // covering the next spread rows.
                    string nextRange = GetIncrementedRangeByValue(spread, ranges[0]);
                    // An unchanged range means it had no "!" and cannot be paged, so repeating it
                    // would only fetch the same rows again.
                    if (nextRange == ranges[0])
                    {
                        break;
                    }
                    ranges[0] = nextRange;
                }
            }
            catch (Exception ex)
            {
                // Any exception discards the pages already gathered and returns null.
                gsheet = null;
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetLoad " + DSToolkitBase.LineNumber(122) + "] - " + ex.Message, false, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }
            return gsheet;
        }

        /// <summary>
        /// Reads the tab's cells as plain values instead of grid data and hands them to
        /// GetGSRequest, which builds a DataTable limited to the statement's column list; on
        /// failure the result is an empty DataTable, never null.
        /// </summary>
        public static DataTable GetGSheetLoad(string GSpredsheetID, string tableName, DSStatement stmCurr)
        {
            DataTable gsheetDataTable;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string spredsheetId, out string rangesId);
                // A configured range with ":" is kept and placed on the tab named tableName, so
                // "A1:D50" becomes "Tab!A1:D50"; without one the whole tab is read.
                if (rangesId.Contains(":"))
                {
                    rangesId = tableName + "!" + rangesId;
                }
                else
                {
                    rangesId = tableName;
                }
                SheetsService gservice = GetGServiceWithGCredentials();
                SpreadsheetsResource.ValuesResource.GetRequest request = gservice.Spreadsheets.Values.Get(spredsheetId, rangesId);
                // Work_CtrlColumnSList supplies the comma-separated names that become the
                // DataTable columns.
                gsheetDataTable = GetGSRequest(request, stmCurr.Work_CtrlColumnSList);

            }
            catch (Exception ex)
            {
                gsheetDataTable = new DataTable();
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL GetGSheetLoad " + DSToolkitBase.LineNumber(155) + "] - " + ex.Message, false, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }
            return gsheetDataTable;
        }

        /// <summary>
        /// Recupera o conteúdo da planilha a partir o GSpredsheetID + range
        /// </summary>
        /// <param name="GSpredsheetID"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static Spreadsheet GetConnectionGSheetPreview(string GSpredsheetID, string tableName)
        {
            Spreadsheet gsheet;
            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string spredsheetId, out string rangesId);
                // Without a range containing ":", the preview covers the first 100 rows of the
                // tab. A configured range without a tab name is applied to the named tab.
                if (!rangesId.Contains(":"))
                {
                    rangesId = tableName + "!A1:100";

                }
                else if (!rangesId.Contains("!"))
                {
                    rangesId = tableName + "!" + rangesId;
                }
                // Grid data is requested so each cell's formatted value comes back with the
                // structure, limited to the chosen range.
                SheetsService service = GetGServiceWithGCredentials();
                SpreadsheetsResource.GetRequest request = null;
                request = service.Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = true;
                request.Ranges = (!string.IsNullOrEmpty(rangesId) ? new List<string>() { rangesId } : new List<string>());
                // Null from GetRequest passes straight through to the caller.
                gsheet = GetRequest(request);
            }
            catch (Exception ex)
            {
                gsheet = null;
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetPreview " + DSToolkitBase.LineNumber(191) + "] - " + ex.Message, false, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }
            return gsheet;
        }

        /// <summary>
        /// Fetches one tab's grid data for column discovery: by default only rows 1 to 10, so
        /// GetGSheetMetaData sees the header plus at most nine data rows when a single table is
        /// named.
        /// </summary>
        public static Spreadsheet GetConnectionGSheetMetadata(string GSpredsheetID, string tablename)
        {
            Spreadsheet gsheet;
            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string spredsheetId, out string rangesId);
                if (!rangesId.Contains(":"))
                {
                    rangesId = tablename + "!A1:10";
                }
                else if (!rangesId.Contains("!"))
                {
                    // A range that already names a tab is used as given.
                    rangesId = tablename + "!" + rangesId;
                }
                SpreadsheetsResource.GetRequest request = GetGServiceWithGCredentials().Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = true;
                request.Ranges = (!string.IsNullOrEmpty(rangesId) ? new List<string>() { rangesId } : new List<string>());
                gsheet = GetRequest(request);
            }
            catch (Exception ex)
            {
                gsheet = null;
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetMetadata " + DSToolkitBase.LineNumber(228) + "] - " + ex.Message, false, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }
            return gsheet;
        }

        /// <summary>
        /// Fetches every tab in two steps: first the structure alone, then rows 1 to 20 of each tab
        /// with cell data, so the header plus up to nineteen data rows reach the type inference in
        /// GetGSheetMetaData.
        /// </summary>
        public static Spreadsheet GetConnectionGSheetMetadata(string GSpredsheetID)
        {
            Spreadsheet gsheet;
            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string spredsheetId, out string rangesId);
                
                SheetsService gservice = GetGServiceWithGCredentials();
                SpreadsheetsResource.GetRequest request = null;
                request = gservice.Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = false; //não Retorna os dados, e sim as informações da estrutura da planilha...
                // A range from the data-source string only narrows this first, structure-only
                // call; the per-tab requests below replace it.
                request.Ranges = (!string.IsNullOrEmpty(rangesId) ? new List<string>() { rangesId } : new List<string>());
                gsheet = GetRequest(request);

                // The per-tab fetches run only when the structure call returned tabs.
                if (gsheet != null && gsheet.Sheets != null)
                {
                    int index = 0;
                    // Iterating a snapshot lets the loop overwrite entries of gsheet.Sheets by
                    // index without disturbing the enumeration.
                    foreach (var sheet in gsheet.Sheets.ToList()) // Tabs
                    {
                        
                        // The lowered tab title is the range prefix: for a tab titled "Sales" the
                        // range is "sales!A1:20".
                        rangesId = sheet.Properties.Title.ToLower() + "!A1:20";
                        // The first request object is reused, so from here on it asks for grid
                        // data with the new range.
                        request.Ranges = new List<string>() { rangesId };
                        request.IncludeGridData = true;

                        var gSheetRange = GetRequest(request);

                        // When a tab's fetch fails, its structure-only entry from the first call
                        // stays in place.
                        if (gSheetRange != null)
                        {
                            var sh = gSheetRange.Sheets[0];
                            // Writing at the same index keeps the tabs in their original order.
                            gsheet.Sheets[index] = sh;
                        }
                               
                        index++;
                    }
                    
                }

            }
            catch (Exception ex)
            {
                gsheet = null;
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetMetadata " + DSToolkitBase.LineNumber(277) + "] - " + ex.Message, false, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }
            return gsheet;
        }

        static readonly string[] _scopes = new string[] { SheetsService.Scope.SpreadsheetsReadonly };
        /// <summary>
        /// Sent as the application name on every SheetsService built by
        /// GetGServiceWithGCredentials.
        /// </summary>
        static string _applicationName = "ETL+ Google Sheets DS Analytics";
        /// <summary>
        /// Page size in rows for GetConnectionGSheetLoad: it sets the end row of the first page,
        /// the rows added per step and the short-page test that ends paging.
        /// </summary>
        static int spread = 250;


        /// <summary>
        /// Moves a range of the form "Tab!&lt;col&gt;&lt;row&gt;:&lt;col&gt;&lt;row&gt;" to the
        /// next block of incrementValue rows, starting one row after the old end row; a range
        /// without "!" comes back unchanged, which GetConnectionGSheetLoad takes as the sign that
        /// it cannot be paged.
        /// </summary>
        private static string GetIncrementedRangeByValue(int incrementValue, string _range)
        {
            string[] rangeAndSheetArray = _range.Split('!');
            string FirstRow = "";
            string SecondRow = string.Empty;
            string FirstColumn = "";
            string SecondColumn = string.Empty;

            if (rangeAndSheetArray.Length > 1)
            {
                // Letters and digits of each corner are separated; only the start column and the
                // end row and column go into the new range, so with a start column such as "A" the
                // next page starts in the same column.
                var ranges = rangeAndSheetArray[1].Split(':');
                for (int i = 0; i < ranges[0].Length; i++)
                {
                    if (Char.IsDigit(ranges[0][i]))
                    {
                        FirstRow = ranges[0][i] + FirstRow;
                    }
                    else
                    {
                        FirstColumn = ranges[0][i] + FirstColumn;
                    }
                }
                for (int i = 0; i < ranges[1].Length; i++)
                {
                    if (Char.IsDigit(ranges[1][i]))
                    {
                        SecondRow = SecondRow + ranges[1][i];
                    }
                    else
                    {
                        SecondColumn = SecondColumn + ranges[1][i];
                    }
                }
                // For "Tab!A1:250" and incrementValue 250: start column "A", end row 250, no end
                // column, giving "Tab!A251:500". The end row must parse as an integer, so an end
                // corner with no digits throws FormatException to the caller.
                _range = rangeAndSheetArray[0] + String.Format("!{0}{1}:{2}{3}", FirstColumn, int.Parse(SecondRow) + 1, SecondColumn, int.Parse(SecondRow) + incrementValue);
            }
            return _range;

        }

        /// <summary>
        /// Builds a new SheetsService per call; with no argument the credential JSON is read
        /// through RENBELIXCrypto.ReadSection.
        /// </summary>
        private static SheetsService GetGServiceWithGCredentials(string credJsonFile = "")
        {
            if (credJsonFile == "")
            {
                credJsonFile = RENBELIXCrypto.ReadSection("ds-etlplus-api-6fe985c1a9a8");
            }
            // A credential that fails to parse comes back as null from
            // getGoogleCredentialFromString and is passed on as it is.
            GoogleCredential gcred = getGoogleCredentialFromString(credJsonFile);

            return new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = gcred,
                ApplicationName = _applicationName,
            });

        }

        /// <summary>
        /// Splits a data-source string on "|": the first part is the spreadsheet id and the second,
        /// if it has any non-blank text, the range; parts after a second "|" are ignored.
        /// </summary>
        public static void AssembleSpredsheetIdAndRange(string _spredsheetId, out string spredsheetId, out string rangesId)
        {
            string[] spredORrangeArray = _spredsheetId.Split('|');

            rangesId = string.Empty;
            if (spredORrangeArray.Length > 1)
            {
                // The blank test trims, but the stored range keeps its own spacing, so "abc|
                // Tab!A1:B5" yields " Tab!A1:B5".
                if(spredORrangeArray[1].Trim()!= string.Empty)
                    rangesId = spredORrangeArray[1];
            }
            
            // With no "|" the whole string is the id and rangesId stays empty.
            spredsheetId = spredORrangeArray[0];
        }

        // this function is used to get the column name from the integer.
        public static string GetExcelColumnName(int columnNumber)
        {
            string columnName = string.Empty;
            while (columnNumber > 0)
            {
                // Bijective base 26, where subtracting 1 maps 1 to 26 onto A to Z. For 28: modulo
                // 1 gives "B", then (28 - 1) / 26 = 1 gives "A", so the result is "AB".
                int modulo = (columnNumber - 1) % 26;
                columnName = Convert.ToChar(((int)'A') + modulo).ToString() + columnName;
                columnNumber = (columnNumber - modulo) / 26;
            }

            // Zero or a negative number gives an empty string.
            return columnName;
        }

       /// <summary>
       /// Reads service-account JSON into a GoogleCredential; on any parse failure it records the
       /// error and returns null instead of throwing.
       /// </summary>
       public static GoogleCredential getGoogleCredentialFromString(String Json)
        {
            GoogleCredential gc = null;
            try
            {
                // Only service-account keys are accepted, as the JSON is read as a
                // ServiceAccountCredential.
                gc = Google.Apis.Auth.OAuth2.CredentialFactory.FromJson<ServiceAccountCredential>(Json).ToGoogleCredential();

            }
            catch (Exception ex)
            {
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL getGoogleCredential " + DSToolkitBase.LineNumber(381) + "] - " + ex.Message, true, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }
            return gc;
        }


        //Esta função pega os resultados do request do Google Sheets e retorna um DataTable com os dados...
        public static DataTable GetGSRequest(SpreadsheetsResource.ValuesResource.GetRequest requestValues, string columnList)
        {
            // Inicaliza um DataTable
            DataTable dataTable = new DataTable();

            // Positions, in the sheet's header row, of blank or repeated header cells; cells at
            // these positions are left out of both passes below.
            List<int> removeColumnIndex = new List<int>();

            try
            {

                // Pega os dados pela requisição
                var response = requestValues.Execute();

                // Check if data exists (response.Values is the key property)
                var values = response.Values;

                // The DataTable columns come from columnList, not from the sheet header. In both
                // passes, a header with no matching column is skipped by the null check.
                string[] originalColumns = columnList.Split(',');

                // Every DataTable column starts as string; the typing pass below may change the
                // type while the table still has no rows.
                foreach (var header in originalColumns)
                {
                    // A name with a space is kept as written, any other goes through DSUnBracket.
                    // RetrieveColName applies DSBracket to spaced header names, so a spaced name
                    // here has to be given in the form DSBracket produces for its cells to land in
                    // it.
                    string value = header.Contains(" ") ? header : DSToolkitBase.DSUnBracket(header);
                    dataTable.Columns.Add(value);
                }

                // The first row of values is taken as the header.
                IList<object> headerRow = values[0];
                List<string> HeaderRow = new List<string>();
                int idxC = 0;
                foreach (string col in headerRow)
                {
                    // Newlines are removed; a spaced name is also trimmed and given DSBracket, any
                    // other name DSUnBracket.
                    string Col = col.Contains(" ") ? DSToolkitBase.DSBracket(col.Trim().Replace("\n", "")) : DSToolkitBase.DSUnBracket(col.Replace("\n", ""));

                    // A repeated or empty header marks its position for removal, so in ["Id", "",
                    // "Name", "Id"] positions 1 and 3 are dropped and HeaderRow becomes ["Id",
                    // "Name"].
                    if (HeaderRow.Contains(Col) || string.IsNullOrEmpty(Col))
                    {
                        removeColumnIndex.Add(idxC);
                    }
                    else
                    {
                        HeaderRow.Add(Col);
                    }
                    idxC++;
                }


                if (values != null && values.Count > 0)
                {
                    // Argumentos de Idioma (CultureInfo.CurrentCulture) atuais podem não converter os dados corretamente, por isto a configuração abaixo
                    CultureInfo enCulture = new CultureInfo("en-US"); 

                    // First pass: infers each kept column's type from data rows 1 to 21, widening
                    // it where a later row needs a broader type.
                    for (int row = 0; row < values.Count; row++)
                    {
                        if (row > 0) //A primeira linha é cabeçalho, por isto inicia com o segundo registro
                        {
                            var rowData = values[row];


                            // Target List
                            int idx = 0, colPos = 0;
                            // Runs over the row's cells until every kept header column is reached;
                            // colPos is the cell's column among them, as removed header cells do
                            // not count towards it.
                            while (colPos < HeaderRow.Count)
                            {
                                if (removeColumnIndex.Contains(idx) == false && rowData.Count> idx) //skip the columns that should not be included
                                {
                                    var value = rowData[idx]?.ToString();

                                    string type;
                                    int Intvalue;
                                    DateTime dateTimeValue;
                                    decimal decimalvalue = 0;
                                    // Each cell is classed in order: null, integer with thousands
                                    // separators in en-US, en-US decimal, then any date the
                                    // current culture accepts, which counts as text; everything
                                    // else is text too.
                                    if (value == null)
                                    {
                                        type = "varchar(max)";
                                    }
                                    else if (int.TryParse(value, NumberStyles.AllowThousands, enCulture, out Intvalue))
                                    {
                                        type = "int";
                                    }
                                    else if (decimal.TryParse(value, NumberStyles.Number, enCulture, out decimalvalue))
                                    {
                                        type = "numeric(30,4)";
                                    }
                                    else if (DateTime.TryParse(value, out dateTimeValue))
                                    {
                                        type = "varchar(30)";
                                    }
                                    else
                                    {
                                        if (value.Length >= 255)
                                        {
                                            type = "varchar(max)";
                                        }
                                        else
                                        {
                                            type = "varchar(max)";
                                        }
                                    }
                                    // Only int and numeric lead to a non-string column; dates were
                                    // classed as varchar(30) above, so they stay strings.
                                    var propertyType = typeof(string);
                                    switch (type.Split('(')[0])
                                    {
                                        case "int":
                                            propertyType = typeof(int);
                                            break;
                                        case "datetime":
                                            propertyType = typeof(string);
                                            break;
                                        case "numeric":
                                            propertyType = typeof(decimal);
                                            break;
                                        default:
                                            propertyType = typeof(string);
                                            break;
                                    }
                                    var colName = RetrieveColName(HeaderRow, colPos);
                                    try
                                    {
                                        if (dataTable.Columns[colName] != null)
                                        {
                                            // The first data row sets the type; later rows only
                                            // widen it, to string for text or from int to decimal.
                                            // For "1", "2.5", "abc" the column goes int, then
                                            // decimal, then string, while "2.5" followed by "1"
                                            // stays decimal.
                                            if ((row == 1 || ((dataTable.Columns[colName].DataType != typeof(string) && type.Contains(@"varchar")) || (dataTable.Columns[colName].DataType == typeof(int) && type.Contains(@"numeric")))))
                                            {
                                                try
                                                {
                                                    // DataColumn refuses a type change once the table
                                                    // holds data; no rows are added before the second
                                                    // pass, and any failure leaves the column type as it
                                                    // was.
                                                    dataTable.Columns[colName].DataType = propertyType;
                                                }
                                                catch (Exception ex)
                                                {
                                                }

                                            }
                                        }
                                    }
                                    catch { }
                                }
                                idx++;
                                // For header ["Id", "", "Name"] position 1 is removed: idx 0 gives
                                // colPos 0, idx 2 gives colPos 1 for "Name", and idx 3 gives
                                // colPos 2, which ends the loop.
                                colPos = idx - removeColumnIndex.Count(r => r < idx);
                            }
                        }
                        // After row 21 the pass stops, so types rest on at most 21 data rows;
                        // later rows are still loaded but converted to these types.
                        if (row > 20)
                        {
                            break;
                        }
                    }





                    // Second pass: converts every data row, not only the sampled ones, into a
                    // DataRow using the column types settled above.
                    for (int row = 0; row < values.Count; row++)
                    {
                        if (row > 0) //A primeira linha é cabeçalho, por isto inicia com o segundo registro
                        {
                            IList<object> rowData = values[row];
                            // Cells not filled below, such as missing trailing cells, keep the
                            // column default, DBNull.
                            DataRow newRow = dataTable.NewRow();

                            for (int colIndex = 0; colIndex < rowData.Count; colIndex++)
                            {
                                // Cells beyond the kept header columns are dropped; removed
                                // header cells do not count towards them.
                                int colPos = colIndex - removeColumnIndex.Count(r => r < colIndex);
                                if (colPos >= HeaderRow.Count)
                                {
                                    break;
                                }
                                if (removeColumnIndex.Contains(colIndex) == false && rowData.Count > colIndex) //skip the columns that should not be included
                                {
                                    var value = rowData[colIndex]?.ToString();
                                    var colName = RetrieveColName(HeaderRow, colPos);
                                    try
                                    {
                                        // A header that is not in columnList has no DataColumn,
                                        // so its cell is skipped, as in the typing pass.
                                        if (dataTable.Columns[colName] == null)
                                            continue;
                                        switch (dataTable.Columns[colName].DataType.Name)
                                        {
                                            case "Int32":
                                                // Text that does not parse as an integer, such as a
                                                // decimal appearing after the sampled rows, is
                                                // stored as 0.
                                                if (int.TryParse(value, NumberStyles.AllowThousands, enCulture, out int num))
                                                {
                                                    newRow[colName] = num;
                                                }
                                                else
                                                {
                                                    newRow[colName] = 0;
                                                }
                                                break;
                                            case "Decimal":
                                                // Text that does not parse as an en-US decimal is
                                                // stored as 0.
                                                if (decimal.TryParse(value, NumberStyles.Number, enCulture, out decimal dValue))
                                                {
                                                    newRow[colName] = dValue;
                                                }
                                                else
                                                {
                                                    newRow[colName] = (decimal)0.0;
                                                }
                                                break;
                                            case "DateTime":
                                                if (DateTime.TryParse(value, out DateTime dateValue))
                                                {
                                                    newRow[colName] = dateValue;
                                                }
                                                else
                                                {
                                                    newRow[colName] = DBNull.Value;
                                                }
                                                break;
                                            default:
                                                newRow[colName] = value;
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        throw ex;
                                    }
                                }
                            }
                            if (row != 0)
                            {
                                // Every data row is added, including rows whose cells were all
                                // blank.
                                dataTable.Rows.Add(newRow);
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Não foram encontrados dados na planilha.");
                }
            }
            catch (Exception ex)
            {
                // Any failure yields an empty DataTable with no columns and is only logged,
                // without setting the RefreshControl result.
                dataTable = new DataTable();
                Default.DSUtilLog("[DS ERROR: ERL GetRequest " + DSToolkitBase.LineNumber(566).ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, false, false, 0, 0);
            }
            return dataTable;
        }
        /// <summary>
        /// Produces the DataTable column name for a kept header after removing newlines: a name
        /// with a space gets DSBracket, any other DSUnBracket. idx is the position among kept
        /// headers, not the sheet column.
        /// </summary>
        private static string RetrieveColName(List<string> HeaderRow, int idx)
        {
            if(HeaderRow[idx].ToString().Contains(" "))
            {
                return DSToolkitBase.DSBracket(HeaderRow[idx].ToString().Replace("\n",""));
            }
            else
            {
                return DSToolkitBase.DSUnBracket(HeaderRow[idx].ToString().Replace("\n", ""));
            }


        }

        /// <summary>
        /// Runs a spreadsheets.get request and turns any exception into null after logging it;
        /// every Spreadsheet fetch above goes through here, so callers test for null rather than
        /// catch.
        /// </summary>
        public static Spreadsheet GetRequest(SpreadsheetsResource.GetRequest request)
        {
            Spreadsheet resp;
            try
            {
                resp = request.Execute();
            }
            catch (Exception ex)
            {
                resp = null;
                Default.DSUtilLog("[DS ERROR: ERL GetRequest " + DSToolkitBase.LineNumber(586).ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
            }
            return resp;
        }

        /// <summary>
        /// Builds a DataTable for one tab from grid data already fetched, typing columns from the
        /// cached metadata in Default.metadataObj rather than from the cells; only header columns
        /// named in the statement's column list are kept.
        /// </summary>
        public static DataTable FillDataTableFromGoogleSheets(string tablename, ref Spreadsheet gsheet, DSStatement stmCurr)
        {

            DataTable data = new DataTable();
            try
            {
                // The cache must hold this data source, this table and at least one field;
                // otherwise metadata for the table is loaded into it first.
                if (Default.metadataObj.Count == 0 || !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) || ((Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.Count() == 0) || !Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(tablename)) || Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[tablename].fields.Count == 0)
                {
                    DSControlMetaData.LoadGSheetMetadataObject(false, tablename, new int[] { stmCurr.vStatement_DataSource_Key });
                }

                // If loading still left no fields, an empty DataTable with no columns is returned.
                if (Default.metadataObj.Count == 0 || !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) || ((Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.Count() == 0) || !Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(tablename)) || Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[tablename].fields.Count == 0)
                {
                    return data;
                }


                DsTable meta = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.Where(t => t.Key == tablename).FirstOrDefault().Value;


                // The tab is matched by exact, case-sensitive title and only its first grid is
                // read; when no tab matches, the outer catch reports the error and the empty table
                // is returned.
                var datafromsheet = gsheet.Sheets.FirstOrDefault(p => p.Properties.Title == tablename).Data[0];

                int row_out = datafromsheet.RowData.Count;

                List<int> removeColumnIndex = new List<int>();


                // Column names as the statement lists them; header cells are compared to these in
                // their DSBracket form.
                List<string> columnsOrderedByStatement = EvveRo.RENBELIX.DatabaseObjects.DSCMapping.GetColumnList(stmCurr.vStatement_SQLStatement, stmCurr).Split(',').ToList();

                // Row 0 of the grid is the header; its cell positions map each data cell to a
                // column name below.
                RowData currentheader = datafromsheet.RowData[0];


                //ordena todos os cabecalhos na ordem do statement evitando que haja erro no mapping
                List<CellData> headerOrdered = currentheader.Values.ToList().FindAll(f => f.FormattedValue != null && columnsOrderedByStatement.Contains(DSToolkitBase.DSBracket(f.FormattedValue.Trim().Replace("\n", "")))).OrderBy(o => columnsOrderedByStatement.IndexOf(DSToolkitBase.DSBracket(o.FormattedValue.Trim().Replace("\n", "")))).ToList();
                try
                {
                    foreach (var headerCol in headerOrdered)
                    {
                        if (!data.Columns.Contains(DSToolkitBase.DSBracket(headerCol.FormattedValue.Replace("\n", ""))))
                        {
                            int idxC = 0;
                            if (headerCol.FormattedValue == null || String.IsNullOrEmpty(headerCol.FormattedValue.Trim()))
                            {
                                removeColumnIndex.Add(idxC);
                                idxC++;
                                continue;
                            }
                            idxC++;

                            // The field is found by comparing the DSBracket forms of its name and
                            // of the trimmed header; the column is then named after the field, not
                            // after the header cell.
                            DsField meta_value = meta.fields.Find(f => DSToolkitBase.DSBracket(f.name) == DSToolkitBase.DSBracket(headerCol.FormattedValue.Trim().Replace("\n", "")));

                            Type propertyType;
                            // Field types map to int for int, decimal for numeric, and string for
                            // datetime and every other type, so date values arrive as text.
                            switch (meta_value.type.Split('(')[0])
                            {
                                case "int":
                                    propertyType = typeof(int);
                                    break;
                                case "datetime":
                                    propertyType = typeof(string);
                                    break;
                                case "numeric":
                                    propertyType = typeof(decimal);
                                    break;
                                default:
                                    propertyType = typeof(string);
                                    break;
                            }


                            data.Columns.Add(DSToolkitBase.DSBracket(meta_value.name), propertyType);
                        }
                    }


                    // Every row after the header is read; rows with no Values list are skipped
                    // rather than added as blank rows.
                    for (int row = 1; row < row_out; row++)
                    {
                        if (datafromsheet.RowData[row].Values != null)
                        {
                            DataRow r = data.NewRow();

                            int idx = 0;
                            foreach (var value in datafromsheet.RowData[row].Values)
                            {

                                // idx is the sheet column of the cell, so each cell takes its name
                                // from the header cell in the same column; cells past the header's
                                // length or under a header with no text are passed over.
                                if (removeColumnIndex.Contains(idx) == false && idx < currentheader.Values.Count && currentheader.Values[idx].FormattedValue != null) //skip the columns that should not be included
                                {
                                    var columnname = DSToolkitBase.DSBracket(currentheader.Values[idx].FormattedValue.Trim().Replace("\n", ""));
                                    if (value.FormattedValue != null)
                                    {
                                        try
                                        {
                                            // Cells under headers that got no DataTable column are
                                            // skipped here.
                                            if (data.Columns[columnname] != null)
                                            {
                                                if (data.Columns[columnname].DataType.Name == "DateTime")
                                                {
                                                    CultureInfo culture = CultureInfo.CreateSpecificCulture(gsheet.Properties.Locale);
                                                    r[columnname] = DateTime.Parse(value.FormattedValue.Trim(), culture);
                                                }
                                                else if (data.Columns[columnname].DataType == typeof(int))
                                                {
                                                    // Whole numbers are read in en-US with grouping, a
                                                    // decimal point and currency symbols allowed, so
                                                    // "$1,234" becomes 1234 and "12.00" becomes 12,
                                                    // while "12.5" fails and the catch below stores
                                                    // DBNull.
                                                    r[columnname] = int.Parse(value.FormattedValue.Trim(), NumberStyles.Number | NumberStyles.AllowCurrencySymbol, new CultureInfo("en-US"));
                                                }
                                                else if (data.Columns[columnname].DataType == typeof(decimal))
                                                {
                                                    // Decimals follow the same en-US rules, so
                                                    // "1,234.50" becomes 1234.50.
                                                    r[columnname] = decimal.Parse(value.FormattedValue.Trim(), NumberStyles.Number | NumberStyles.AllowCurrencySymbol, new CultureInfo("en-US"));
                                                }
                                                else
                                                {
                                                    r[columnname] = value.FormattedValue.Trim();
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // A value that fails to parse is stored as DBNull
                                            // rather than ending the load.
                                            r[columnname] = DBNull.Value;
                                        }
                                    }
                                    else if (value.FormattedValue == null && !String.IsNullOrEmpty(DBNull.Value.ToString()))
                                    {
                                        r[columnname] = DBNull.Value;
                                    }
                                }
                                idx++;
                            }
                            data.Rows.Add(r);
                        }
                    }
                }
                catch (Exception exw)
                {
                    // An error while building columns or rows is logged here, and the columns and
                    // rows built so far are still returned.
                    Default.DSUtilLog("[DS ERROR: 0400A] - " + EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + exw.Message, Default.GetExceptionInformation(exw), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                }



            }
            catch (Exception ex)
            {
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL FillDataTableFromGoogleSheets " + DSToolkitBase.LineNumber(722) + "] - " + ex.Message, false, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                }
            }

            return data;
        }


        /// <summary>
        /// Fills root.tables with one DsTable per tab, or only the tab named _tableName when one is
        /// given, infers each field's SQL type from the first rows, and then runs
        /// BuildSelectCommandLine for each table.
        /// </summary>
        internal static GenericRoot GetGSheetMetaData(GenericRoot root, string _tableName)
        {
            try
            {

                Spreadsheet gsheet = null;
                // The spreadsheet id and any range come from the data source registered under
                // root.PK.
                DSDatasource meta = Default.dicDataSource[root.PK];

                // A named table fetches only that tab, rows 1 to 10 by default; a blank name
                // fetches every tab, rows 1 to 20.
                if (_tableName.Trim() != "")
                {
                    gsheet = GetConnectionGSheetMetadata(meta.vDataSource_GSpredsheetID, _tableName);
                }
                else
                {
                    gsheet = GetConnectionGSheetMetadata(meta.vDataSource_GSpredsheetID);
                }

                int i = 0;
                if (gsheet != null && gsheet.Sheets != null)
                {
                    foreach (var sheet in gsheet.Sheets)
                    {
                        // i counts rows with values for the current tab: 1 means the header is
                        // next, and 2 to 20 are data rows whose types are examined.
                        i = 1; // reinicio

                        // Titles are compared without regard to case.
                        if (_tableName == "" || sheet.Properties.Title.ToLower().Equals(_tableName.ToLower()))
                        {
                            DsTable table = new DsTable()
                            {
                                name = sheet.Properties.Title,
                                schema = "", //Não tem schema em excel
                                fields = new List<DsField>()
                            };
                            // With no schema the display name is the title in brackets, for
                            // "Sales" that is "[Sales]"; the key in root.tables is that name after
                            // DSUnBracket.
                            table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";
                            var tableWithoutBrackets = DSToolkitBase.DSUnBracket(table.showName);
                            //GSheet não tem schema.. assim sendo, quando mostrar o resultado da transformação (campos de/para) o schema "DBO." aparece
                            if (tableWithoutBrackets.StartsWith("dbo.")) { tableWithoutBrackets = tableWithoutBrackets.Replace("dbo.", ""); }

                            // An existing entry for the tab is replaced, dropping any fields it
                            // held.
                            if (root.tables.ContainsKey(tableWithoutBrackets))
                            {
                                root.tables[tableWithoutBrackets] = table;

                            }
                            else
                            {
                                root.tables.Add(tableWithoutBrackets, table);
                            }

                            #region "Loop inicial para pegar os cabeçalhos"
                            try
                            {
                                // On cancellation the root is returned at once; the current tab is
                                // then already in root.tables but has no fields and no select
                                // command.
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (Exception)
                            {
                                return root;
                            }

                            // Sheet columns whose header cell is blank or repeats an earlier name;
                            // type inference skips them so the remaining cells line up with the
                            // fields list.
                            List<int> removeColumnsIndex = new List<int>();
                            int idx = 0;
                            if (gsheet != null && sheet.Data != null && sheet.Data.Count > 0 && sheet.Data[0].RowData != null)
                            {
                                foreach (var row in sheet.Data[0].RowData) // Rows
                                {
                                    // Only the first row is taken as the header; when it has no
                                    // values the scan stops at the final else below and the tab
                                    // ends up with no fields.
                                    if (row.Values != null && i == 1)
                                    {
                                        foreach (var value in row.Values) // Columns
                                        {
                                            if (value.FormattedValue != null) 
                                            {
                                                // Header text has newlines removed and is trimmed
                                                // before Default.DSValidColumn gives the field name.
                                                string nameAux = Default.DSValidColumn(value.FormattedValue.Replace("\n", "").Trim());
                                                // Names are compared in DSBracket form, so a
                                                // repeated header keeps only its first column.
                                                if (!table.fields.Exists(f => DSToolkitBase.DSBracket(f.name) == DSToolkitBase.DSBracket(nameAux)))
                                                {
                                                    // Each field starts as varchar(max) with size -1,
                                                    // the type kept when no data row changes it.
                                                    DsField fld = new DsField()
                                                    {
                                                        name = nameAux.Trim(),
                                                        type = "varchar(max)",
                                                        size = "-1",
                                                        precision = "0",
                                                        scale = "0",
                                                        isPk = false
                                                    };
                                                    fld.sourceType = fld.type;
                                                    table.fields.Add(fld);
                                                }
                                                else
                                                {
                                                    // A repeated name is marked like a blank header, so
                                                    // its cells are skipped during type inference.
                                                    removeColumnsIndex.Add(idx);//blank colum
                                                }
                                            }
                                            else
                                            {
                                                removeColumnsIndex.Add(idx);//blank colum
                                            }
                                            idx++;
                                        }
                                        i++;
                                    }
                                    else if (i >= 2 && i <= 20)//only analyze the first 20 rows, because it may contain headers for the tables
                                    {
                                        #region "Loop para definição dos tipos de cada coluna"

                                        // idx indexes the fields list and iCol the sheet column;
                                        // they differ once a removed column has been passed.
                                        idx = 0;
                                        CultureInfo enCulture = new CultureInfo("en-US"); //Configura o idioma (&corrige a vírgula para ponto nos campos do tipo decimal)

                                        // strings para receber os "types" que serão gravados nas colunas
                                        string type;
                                        // These start at "0" for each row; only a numeric cell
                                        // sets precision 30 and scale 4.
                                        string precision = "0", scale = "0", size = "0";

                                        //para receber conversão caso for null/float/decimal/datetime, etc
                                        int num;
                                        decimal decnum;
                                        DateTime dtnum;

                                        //indice da coluna
                                        int iCol = 0;

                                        // A row without values is skipped and does not advance i,
                                        // so empty rows do not use up the 20-row limit.
                                        if (row.Values != null)
                                        {
                                            foreach (var value in row.Values)
                                            {
                                                // Cells beyond the last field are not examined.
                                                if (idx >= table.fields.Count)
                                                {
                                                    break;
                                                }
                                                if (removeColumnsIndex.Contains(iCol) == false) //skip the columns that are removed
                                                {
                                                    // Classes in order: empty, en-US integer with
                                                    // thousands separators, en-US decimal, a date the
                                                    // current culture accepts (kept as varchar(30)),
                                                    // then text by length, where 255 characters or more
                                                    // is varchar(max) and anything shorter is
                                                    // varchar(255).
                                                    if (String.IsNullOrEmpty(value.FormattedValue)) { type = "varchar(max)"; size = "-1"; }
                                                    else if (int.TryParse(value.FormattedValue, NumberStyles.AllowThousands, enCulture, out num)) { type = "int"; size = "0"; }
                                                    else if (decimal.TryParse(value.FormattedValue, NumberStyles.Number, enCulture, out decnum)) { type = "numeric(30,4)"; size = "0"; precision = "30"; scale = "4"; }
                                                    else if (DateTime.TryParse(value.FormattedValue, out dtnum)) { type = "varchar(30)"; size = "30"; }
                                                    else
                                                    {
                                                        if (value.FormattedValue.Length >= 255) { type = "varchar(max)"; size = "-1"; }
                                                        else { type = "varchar(255)"; size = "-1"; }
                                                    }
                                                    // The first data row (i == 2) sets the type; later
                                                    // rows only widen a non-varchar type to varchar or
                                                    // an int to numeric, so "5", "7.25", "n/a" ends as
                                                    // varchar(255), and a varchar type from the first
                                                    // data row stays for all later rows.
                                                    var field = table.fields[idx];
                                                    //identify if should override the type obtained
                                                    if (i == 2 || ((!field.type.Contains(@"varchar") && type.Contains(@"varchar")) || (field.type.Contains(@"int") && type.Contains(@"numeric"))))
                                                    {
                                                        field.type = type;
                                                        field.size = size;
                                                        field.precision = precision;
                                                        field.scale = scale;
                                                        field.sourceType = field.type;
                                                        table.fields[idx] = field;
                                                    }
                                                    idx++;
                                                }
                                                iCol++;
                                            }
                                            i++;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        // Once i passes 20, that is after nineteen data rows with
                                        // values, the scan of this tab stops.
                                        break; //so analisa os 20 primeiros registros.
                                    }
                                }
                            }
                            #endregion
                            // The select command is built for each table after its fields are
                            // complete.
                            root = BaseMetaData.BuildSelectCommandLine(root, tableWithoutBrackets);
                        }



                    }



                }
            }
            catch (Exception ex)
            {

                // Errors are reported through RefreshControl only while it holds no result
                // message, and the root is returned with the tables processed so far.
                if (String.IsNullOrEmpty(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult))
                {
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: ERL GetGSheetMetaData  " + DSToolkitBase.LineNumber(900) + "] - " + ex.Message, true, Default.GetExceptionInformation(ex));
                    Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, false, false, 0, 0);
                }

            }
            return root;
        }
    }
}
