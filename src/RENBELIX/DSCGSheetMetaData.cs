/*
 * Reads Google Sheets spreadsheets through the Sheets v4 API with a read-only service-account
 * credential and turns them into table metadata and DataTable rows for the load process. The
 * connection methods take a spreadsheet id string that may carry a range after a pipe, split it
 * with AssembleSpredsheetIdAndRange, build a fresh SheetsService, and run their Get requests
 * through GetRequest, which turns API failures into a null result. GetGSheetMetaData infers field
 * names and SQL types from a sheet's header row and up to nineteen sample rows.
 * FillDataTableFromGoogleSheets and GetGSRequest fill typed DataTables from grid data or from the
 * values endpoint. Failures are logged and reported through RefreshControl, where the first
 * recorded message is kept, and callers get null or an empty table instead of an exception.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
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
    /// Holds no instance state; every member is static and they share the three static fields
    /// below.
    /// </summary>
    class DSCGSheetMetaData : BaseMetaData
    {
        /// <summary>
        /// Read-only Sheets scope applied to each credential built by
        /// getGoogleCredentialFromString, so these helpers can read spreadsheets but not change
        /// them.
        /// </summary>
        private static readonly string[] _scopes = { SheetsService.Scope.SpreadsheetsReadonly };
        /// <summary>
        /// Sent as the client application name on each SheetsService built by
        /// GetGServiceWithGCredentials.
        /// </summary>
        private static string _applicationName = "ETL+ Google Sheets DS Analytics";
        /// <summary>
        /// Page size in rows for GetConnectionGSheetLoad: each page request asks for this many
        /// rows, and a page with fewer rows ends the paging. It is also the end of the first page
        /// range, tableName!A1:250.
        /// </summary>
        private static int spread = 250;

        #region GSheet

        /// <summary>
        /// Fetches spreadsheet properties and the list of sheets without cell data. An optional
        /// range after the pipe in GSpredsheetID narrows the request; with none, every sheet is
        /// returned. Returns null when the request or the credential setup fails.
        /// </summary>
        public static Spreadsheet GetConnectionGSheetTables(string GSpredsheetID)
        {
            Spreadsheet _gSheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string _spredsheetId, out string _range);
                var request = GetGServiceWithGCredentials().Spreadsheets.Get(_spredsheetId);
                // Each call builds its own service, so this 30-minute timeout applies only to this
                // request's HTTP client.
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = false;
                // An empty Ranges list sends no range filter, so the API returns all sheets.
                request.Ranges = string.IsNullOrEmpty(_range) ? new List<string>() : new List<string> { _range };
                // GetRequest already catches API errors and yields null, so the catch below only
                // sees failures from id parsing or service construction.
                _gSheet = GetRequest(request);
            }
            catch (Exception ex)
            {
                _gSheet = null;
                // Only the first error is recorded: if RefreshControl already holds a message,
                // this failure is neither reported nor logged again.
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetTables " + DSToolkitBase.LineNumber() + "] - " + ex.Message);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return _gSheet;
        }

        /// <summary>
        /// Loads a whole sheet with grid data, paging through it spread rows at a time when the
        /// source id carries a range. Pages are merged into the RowData of the first response, so
        /// the caller receives one Spreadsheet holding every row. Returns null when the first
        /// response has no sheets or any step throws.
        /// </summary>
        public static Spreadsheet GetConnectionGSheetLoad(string GSpredsheetID, string tableName)
        {
            Spreadsheet _gSheet = null;
            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string _spredsheetId, out string _range);

                // An explicit range only switches paging on; its bounds are replaced by
                // tableName!A1:250. Without one the whole sheet is requested in a single call.
                // Example: id X|A1:Z9 with table Orders gives Orders!A1:250.
                if (_range.Contains(':'))
                    _range = tableName + $"!A1:{spread}";
                else
                    _range = tableName;

                var _googleSheetService = GetGServiceWithGCredentials();
                SpreadsheetsResource.GetRequest request = null;

                request = _googleSheetService.Spreadsheets.Get(_spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                // Grid data is needed because the rows are later read through each cell's
                // FormattedValue.
                request.IncludeGridData = true;
                request.PrettyPrint = false;
                // The list is reused across pages; only its single entry is rewritten and
                // reassigned to the request on each pass.
                List<string> _ranges = new List<string>() { _range };
                while (true)
                {
                    request.Ranges = _ranges;
                    // When GetRequest returns null, reading t.Sheets below throws and the outer
                    // catch sets the result to null.
                    var t = GetRequest(request);

                    // A response with no sheets, or a later page with no rows, stops the paging and
                    // returns the pages gathered so far, which is null on the first page. A first
                    // page whose sheet has no rows falls through to the append and page-size checks.
                    if (!((t.Sheets != null) && (t.Sheets[0].Data != null) && (t.Sheets[0].Data[0].RowData != null) && (t.Sheets[0].Data[0].RowData.Count > 0)))
                    {
                        if ((t != null) && ((t.Sheets == null) || (_gSheet != null)))
                            return _gSheet;
                    }

                    // The first page becomes the result object; later pages only contribute their
                    // rows.
                    if (_gSheet == null)
                    {
                        _gSheet = t;
                    }
                    else
                    {
                        // Appending assumes both responses hold the sheet at index 0, as each
                        // request names just one range.
                        foreach (var rowData in t.Sheets[0].Data[0].RowData)
                            _gSheet.Sheets[0].Data[0].RowData.Add(rowData);
                    }

                    // A page shorter than spread, or a whole-sheet request, is taken as the last one.
                    // A full page means more rows may follow, so the range moves on by spread rows.
                    if ((t.Sheets[0].Data[0].RowData.Count < spread) || !_ranges[0].Contains('!'))
                        break;
                    // Example: Orders!A1:250 becomes Orders!A251:500, then Orders!A501:750, and so
                    // on until a short page arrives.
                    _ranges[0] = GetIncrementedRangeByValue(spread, _ranges[0]);
                }
            }
            catch (Exception ex)
            {
                _gSheet = null;
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetLoad " + DSToolkitBase.LineNumber() + "] - " + ex.Message);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return _gSheet;
        }

        /// <summary>
        /// Reads cell values through the values endpoint instead of grid data and converts them to
        /// a DataTable whose columns come from the statement's control column list. An explicit
        /// range after the pipe is prefixed with the sheet name; otherwise the whole sheet is read.
        /// Returns an empty DataTable on failure, never null.
        /// </summary>
        public static DataTable GetGSheetLoad(string GSpredsheetID, string tableName, DSStatement stmCurr)
        {
            DataTable _gSheet = null;
            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string _spredsheetId, out string _range);
                // Example: X|B2:F50 with table Sales gives Sales!B2:F50, and X alone gives Sales.
                if (_range.Contains(':'))
                    _range = tableName + "!" + _range;
                else
                    _range = tableName;
                // The request is only built here; GetGSRequest executes it and does the type
                // inference and row conversion.
                _gSheet = GetGSRequest(GetGServiceWithGCredentials().Spreadsheets.Values.Get(_spredsheetId, _range), stmCurr.Work_CtrlColumnSList);
            }
            catch (Exception ex)
            {
                _gSheet = new DataTable();
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL GetGSheetLoad " + DSToolkitBase.LineNumber() + "] - " + ex.Message);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return _gSheet;
        }

        /// <summary>
        /// Fetches grid data for a quick look at one sheet: the first 100 rows by default, or the
        /// explicit range from the id. Returns null on failure.
        /// </summary>
        public static Spreadsheet GetConnectionGSheetPreview(string GSpredsheetID, string tableName)
        {
            Spreadsheet _gSheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string _spredsheetId, out string _range);


                // Without an explicit range the preview is the first 100 rows. An explicit range
                // without a sheet name is applied to the named sheet.
                if (!_range.Contains(':'))
                    _range = tableName + "!A1:100";
                else if (!_range.Contains('!'))
                    _range = tableName + "!" + _range;


                // Same request shape as GetConnectionGSheetMetadata with a table name; only the
                // default row count differs.
                var request = GetGServiceWithGCredentials().Spreadsheets.Get(_spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = true;
                // _range is not empty here, since each branch above gives it a value, so one range
                // is sent.
                request.Ranges = string.IsNullOrEmpty(_range) ? new List<string>() : new List<string> { _range };
                _gSheet = GetRequest(request);
            }
            catch (Exception ex)
            {
                _gSheet = null;
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetPreview " + DSToolkitBase.LineNumber() + "] - " + ex.Message);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return _gSheet;
        }

        /// <summary>
        /// Fetches grid data for one sheet, its first 10 rows or the explicit range from the id,
        /// for inferring a single table's metadata. Returns null on failure.
        /// </summary>
        public static Spreadsheet GetConnectionGSheetMetadata(string GSpredsheetID, string tablename)
        {
            Spreadsheet _gSheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string _spredsheetId, out string _range);

                // Example: X with table Orders gives Orders!A1:10; X|C1:H40 gives Orders!C1:H40;
                // X|Other!C1:H40 is used unchanged.
                if (!_range.Contains(':'))
                    _range = tablename + "!A1:10";
                else if (!_range.Contains('!'))
                    _range = tablename + "!" + _range;


                var request = GetGServiceWithGCredentials().Spreadsheets.Get(_spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = true;
                request.Ranges = string.IsNullOrEmpty(_range) ? new List<string>() : new List<string> { _range };
                _gSheet = GetRequest(request);
            }
            catch (Exception ex)
            {
                _gSheet = null;
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetMetadata " + DSToolkitBase.LineNumber() + "] - " + ex.Message);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return _gSheet;
        }
        /// <summary>
        /// Fetches the sheet list first, then re-requests each sheet with grid data limited to
        /// A1:20 and puts it at the same index, so the result holds each sheet with at most 20 rows
        /// of cells. A sheet whose second request fails keeps its property-only entry without Data.
        /// </summary>
        public static Spreadsheet GetConnectionGSheetMetadata(string GSpredsheetID)
        {
            Spreadsheet _gSheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out string _spredsheetId, out string _range);


                var _googleSheetService = GetGServiceWithGCredentials();
                SpreadsheetsResource.GetRequest request = null;

                request = _googleSheetService.Spreadsheets.Get(_spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = false;
                request.Ranges = string.IsNullOrEmpty(_range) ? new List<string>() : new List<string> { _range };
                _gSheet = GetRequest(request);

                if ((_gSheet != null) && (_gSheet.Sheets != null))
                {
                    var qtd = 0;
                    // Iterates over a copy, so replacing entries of _gSheet.Sheets inside the loop
                    // does not disturb the enumeration; qtd tracks the matching index.
                    foreach (var sheet in _gSheet.Sheets.ToList())
                    {
                        // The range uses the lower-cased sheet title; the first sheet of the
                        // response replaces the original entry.
                        _range = sheet.Properties.Title.ToLower() + "!A1:20";
                        request.Ranges = new List<string>() { _range };
                        // The same request object is reused, so from here on every call in the
                        // loop asks for grid data.
                        request.IncludeGridData = true;
                        var t = GetRequest(request);
                        if (t != null)
                        {
                            var u = t.Sheets[0];
                            _gSheet.Sheets[qtd] = u;
                        }
                        qtd++;
                    }
                }

            }
            catch (Exception ex)
            {
                _gSheet = null;
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL GetConnectionGSheetMetadata " + DSToolkitBase.LineNumber() + "] - " + ex.Message);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return _gSheet;
        }

        /// <summary>
        /// Moves an A1 range forward by incrementValue rows, keeping the sheet name. The new start
        /// row is the old end row plus one and the new end row is the old end row plus
        /// incrementValue. Example: Orders!A1:250 with 250 gives Orders!A251:500. A range without
        /// '!' is returned unchanged.
        /// </summary>
        private static string GetIncrementedRangeByValue(int incrementValue, string _range)
        {
            string[] range = _range.Split('!');
            string numbers = "", numbersEnd = "";

            string alpha = string.Empty, alphaEnd = String.Empty;
            if (range.Length > 1)
            {
                string[] position = range[1].Split(':');

                // Collects the start cell's letters, which become the start column of the new
                // range.
                for (int i = 0; i < position[0].Length; i++)
                {
                    if (Char.IsDigit(position[0][i]))
                        numbers = position[0][i] + numbers;
                    else
                        alpha = position[0][i] + alpha;
                }

                // Splits the end cell: its digits are the row the new range is computed from, and
                // its letters, possibly none, become the end column. Example: 250 gives numbersEnd
                // 250 and an empty alphaEnd.
                for (int i = 0; i < position[1].Length; i++)
                {
                    if (Char.IsDigit(position[1][i]))
                        numbersEnd += position[1][i];
                    else
                        alphaEnd += position[1][i];
                }

                // With end row 250 and increment 250 this writes A251:500 after the sheet name.
                _range = range[0] + string.Format("!{0}{1}:{2}{3}", alpha, int.Parse(numbersEnd) + 1, alphaEnd, int.Parse(numbersEnd) + incrementValue);
            }
            return _range;
        }


        /// <summary>
        /// Builds a new SheetsService on each call from a service-account JSON credential. When no
        /// JSON is passed, it is read through DSCCrypto.ReadSection with a fixed section key.
        /// </summary>
        private static SheetsService GetGServiceWithGCredentials(string credJsonFile = "")
        {
            if (credJsonFile == "")
                credJsonFile = DSCCrypto.ReadSection("ds-etlplus-api-6fe985c1a9a8");

            // If the JSON cannot be parsed the credential is null after the error is recorded, and
            // the service is still created with it.
            GoogleCredential cred = getGoogleCredentialFromString(credJsonFile);
            return new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = cred,
                ApplicationName = _applicationName
            });
        }

        /// <summary>
        /// Splits a source id of the form id or id|range at the pipe. The part before is the
        /// spreadsheet id; the part after, if not blank, is the range, kept untrimmed. Example:
        /// abc|Sheet1!A1:D9 gives abc and Sheet1!A1:D9; abc| with a blank range gives an empty
        /// range. Text after a second pipe is dropped.
        /// </summary>
        public static void AssembleSpredsheetIdAndRange(string _spredsheetId, out string spredsheetId, out string rangesId)
        {
            string[] split_gs = _spredsheetId.Split('|');
            rangesId = string.Empty;
            if ((split_gs.Length > 1) && (split_gs[1].Trim() != string.Empty))
                rangesId = split_gs[1];
            spredsheetId = split_gs[0];
        }

        /// <summary>
        /// Converts a 1-based column number to spreadsheet letters in bijective base 26. Example:
        /// 28 gives mod 1, so B, then (28-1)/26 = 1 gives mod 0, so A, making AB. Zero or a
        /// negative number returns an empty string.
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            string columnName = string.Empty;
            while (columnNumber > 0)
            {
                int mod = (columnNumber - 1) % 26;
                columnName = Convert.ToChar(65 + mod) + columnName;
                // Subtracting mod before dividing removes the 1-based offset, so 26 maps to Z
                // instead of carrying into AA.
                columnNumber = (columnNumber - mod) / 26;
            }
            return columnName;
        }

        /// <summary>
        /// Parses the JSON and narrows it to the read-only scope. Returns null on failure,
        /// recording the error as the RefreshControl message when none is set yet.
        /// </summary>
        private static GoogleCredential getGoogleCredentialFromString(string Json)
        {
            GoogleCredential credential = null;
            try
            {
                credential = GoogleCredential.FromJson(Json).CreateScoped(_scopes);
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL getGoogleCredential " + DSToolkitBase.LineNumber() + "] - " + ex.Message, true);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return credential;
        }

        #endregion

        /// <summary>
        /// Runs a values request and builds a DataTable in two passes over the returned rows.
        /// Columns come from columnList and header cells are matched to them; the first data rows
        /// decide each column's .NET type, and a second pass parses every row into that type. Any
        /// failure, including a request error, is logged and yields an empty DataTable.
        /// </summary>
        public static DataTable GetGSRequest(SpreadsheetsResource.ValuesResource.GetRequest requestValues, string columnList)
        {
            DataTable dt = new DataTable();
            try
            {

                var response = requestValues.Execute();
                var ignoreCols = new List<int>();

                IList<IList<Object>> values = response.Values;
                // Each comma-separated name becomes a column; names with a space are kept as
                // given, others are stored unbracketed, to line up with the names RetrieveColName
                // builds from headers.
                string[] cols = columnList.Split(',');

                foreach (var _col in cols)
                {
                    var _colIN = _col.Contains(" ") ? _col : DSToolkitBase.DSUnBracket(_col);
                    dt.Columns.Add(_colIN);
                }

                // Row 0 is the header. Blank or repeated header cells are recorded by position in
                // ignoreCols and left out of HeaderRow, so HeaderRow holds the kept headers in
                // sheet order.
                IList<Object> Header = values[0];
                var HeaderRow = new List<string>();
                int idx = 0;
                foreach (string h in Header)
                {
                    // Headers with a space are trimmed and bracketed, others are unbracketed; line
                    // breaks inside a header are removed either way.
                    var _h = h.Contains(" ") ? DSToolkitBase.DSBracket((h as string).Trim().Replace("\n", "")) : DSToolkitBase.DSUnBracket((h as string).Replace("\n", ""));
                    if (HeaderRow.Contains(_h) || string.IsNullOrEmpty(_h))
                        ignoreCols.Add(idx);
                    else
                        HeaderRow.Add(_h);
                    idx++;
                }

                // First pass: type inference over data rows 1 to 21, as the loop breaks after row
                // 21. No rows are added yet, so column DataType can still be changed.
                if ((values != null) && (values.Count > 0))
                {
                    CultureInfo culture = new CultureInfo("en-US");

                    for (int i = 0; i < values.Count; i++)
                    {
                        if (i > 0)
                        {
                            var rowDefinition = values[i];
                            int j = 0;
                            // Runs until every kept header column is reached; ignored header cells
                            // do not count towards it.
                            while (j - ignoreCols.Count(c => c < j) < HeaderRow.Count)
                            {
                                // A short row leaves its missing columns untouched for this pass.
                                if ((!ignoreCols.Contains(j)) && (rowDefinition.Count > j))
                                {
                                    var val = rowDefinition[j]?.ToString();

                                    var type = "";
                                    var intVal = 0;
                                    var decimalVal = 0m;
                                    var dateTimeValue = new DateTime();
                                    // Each cell is classified in order: empty, int with thousands
                                    // separators, decimal, date, then text. A date string becomes
                                    // varchar(30), and both text branches give varchar(max).
                                    // Example: 1,200 is int and 12.5 is numeric(30,4).
                                    if (val == null)
                                    {
                                        type = "varchar(max)";
                                    }
                                    else if (int.TryParse(val, NumberStyles.AllowThousands, culture, out intVal))
                                    {
                                        type = "int";
                                    }
                                    else if (decimal.TryParse(val, NumberStyles.Number, culture, out decimalVal))
                                    {
                                        type = "numeric(30,4)";
                                    }
                                    else if (DateTime.TryParse(val, out dateTimeValue))
                                    {
                                        type = "varchar(30)";
                                    }
                                    else if (val.Length >= 255)
                                    {
                                        type = "varchar(max)";
                                    }
                                    else
                                    {
                                        type = "varchar(max)";
                                    }

                                    Type coltype;
                                    // Only the type name before the parenthesis matters; datetime
                                    // also maps to string, so columns end up int, decimal or
                                    // string.
                                    switch (type.Split('(')[0])
                                    {
                                        case "int":
                                            coltype = typeof(int);
                                            break;
                                        case "datetime":
                                            coltype = typeof(string);
                                            break;
                                        case "numeric":
                                            coltype = typeof(decimal);
                                            break;
                                        default:
                                            coltype = typeof(string);
                                            break;
                                    }
                                    // Converts sheet position j to a HeaderRow index by
                                    // subtracting the ignored positions before it. Example:
                                    // headers id, blank, id, name give ignoreCols {1,2}; j = 3
                                    // maps to index 1, which is name.
                                    var colname = RetrieveColName(HeaderRow, j - ignoreCols.Count(c => c < j));

                                    try
                                    {
                                        // Headers without a matching column from columnList are
                                        // skipped.
                                        if (dt.Columns[colname] != null)
                                        {
                                            // The first data row sets the type outright; later
                                            // rows only widen it: a text value turns a non-string
                                            // column into string, and a decimal value turns an int
                                            // column into decimal. Example: 5, then 5.5, then abc
                                            // give int, decimal, then string.
                                            if (i == 1 || (dt.Columns[colname].DataType != typeof(string) && type.Contains("varchar")) || (dt.Columns[colname].DataType == typeof(int) && type.Contains("numeric")))
                                            {
                                                try
                                                {
                                                    // A type change the DataColumn rejects is ignored,
                                                    // leaving the previous type.
                                                    dt.Columns[colname].DataType = coltype;
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                j++;
                            }
                        }
                        if (i > 20)
                        {
                            break;
                        }
                    }
                }


                // Second pass: each data row becomes a DataRow, with every kept cell parsed into
                // its column's type using en-US number rules.
                if ((values != null) && (values.Count > 0))
                {
                    CultureInfo culture = new CultureInfo("en-US");

                    for (int i = 0; i < values.Count; i++)
                    {
                        if (i > 0)
                        {
                            IList<object> rowDefinition = values[i];
                            DataRow drNew = dt.NewRow();

                            for (int j = 0; j < rowDefinition.Count; j++)
                            {

                                // Cells past the kept header columns are dropped.
                                if (j - ignoreCols.Count(c => c < j) >= HeaderRow.Count)
                                {
                                    break;
                                }

                                if (!ignoreCols.Contains(j) && (rowDefinition.Count > j))
                                {
                                    var val = rowDefinition[j]?.ToString();
                                    var colname = RetrieveColName(HeaderRow, j - ignoreCols.Count(c => c < j));

                                    try
                                    {
                                        // Headers that are not in columnList have no DataColumn,
                                        // and their cells are skipped, as in the typing pass.
                                        if (dt.Columns[colname] == null)
                                            continue;
                                        // A cell in a numeric column that fails to parse,
                                        // including an empty one, is stored as 0 instead of
                                        // DBNull.
                                        switch (dt.Columns[colname].DataType.Name)
                                        {
                                            case "Int32":
                                                int intVal;
                                                if (int.TryParse(val, NumberStyles.AllowThousands, culture, out intVal))
                                                    drNew[colname] = intVal;
                                                else
                                                    drNew[colname] = (int)0;
                                                break;
                                            case "Decimal":
                                                decimal decVal;
                                                if (!decimal.TryParse(val, NumberStyles.Number, culture, out decVal))
                                                    drNew[colname] = (decimal)(decimal)0.000000000;
                                                else
                                                    drNew[colname] = decVal;
                                                break;
                                            case "DateTime":
                                                DateTime dtVal;
                                                if (!DateTime.TryParse(val, out dtVal))
                                                    drNew[colname] = DBNull.Value;
                                                else
                                                    drNew[colname] = dtVal;
                                                break;
                                            default:
                                                // Cells in string columns are stored as the raw
                                                // text.
                                                drNew[colname] = val;
                                                break;
                                        }
                                    }
                                    catch (Exception e1)
                                    {
                                        throw e1;
                                    }
                                }
                            }

                            // Each row after the header is added, even one whose cells were all
                            // skipped.
                            if (i != 0)
                                dt.Rows.Add(drNew);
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
                // Request errors and conversion errors both end here: the partly built table is
                // discarded and an empty one returned.
                dt = new DataTable();
                DSUtilLog("[DS ERROR: ERL GetRequest " + DSToolkitBase.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, (int)DBRole.Error, true, DSLog.bDebug_on);
            }

            return dt;
        }

        /// <summary>
        /// Builds the DataTable column name for a kept header: bracketed when it contains a space,
        /// unbracketed otherwise, with line breaks removed.
        /// </summary>
        private static string RetrieveColName(List<string> HeaderRow, int idx)
        {
            if (!HeaderRow[idx].ToString().Contains(" "))
                return DSToolkitBase.DSUnBracket(HeaderRow[idx].ToString().Replace("\n", ""));
            else
                return DSToolkitBase.DSBracket(HeaderRow[idx].ToString().Replace("\n", ""));
        }

        /// <summary>
        /// Executes a spreadsheet Get request synchronously. Errors are logged and turned into a
        /// null result, so callers must check for null.
        /// </summary>
        public static Spreadsheet GetRequest(SpreadsheetsResource.GetRequest request)
        {
            Spreadsheet _gSheet;

            try
            {
                _gSheet = request.Execute();
            }
            catch (Exception ex)
            {
                _gSheet = null;
                DSUtilLog("[DS ERROR: ERL GetRequest " + DSToolkitBase.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, (int)DBRole.Error, DSLog.gAppFlagDebugO_on);
            }
            return _gSheet;
        }

        /// <summary>
        /// Fills a DataTable from grid data already fetched, using the stored metadata of the sheet
        /// for column types and the statement's column list to choose and order columns. Metadata
        /// is loaded on demand when missing. If it is still missing the table is empty; if a later
        /// step fails, the table holds what was built before the failure.
        /// </summary>
        public static DataTable FillDataTableFromGoogleSheets(string tablename, ref Spreadsheet gsheet, DSStatement stmCurr)
        {
            DataTable dt = new DataTable();

            try
            {

                // Metadata counts as missing when there is no entry for the data source, none for
                // the table, or no fields; it is then reloaded once for this table.
                if ((metadataObj.Count == 0) || !metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key)
                    || (metadataObj[stmCurr.vStatement_DataSource_Key].tables.Count() == 0) || !metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(tablename)
                    || (metadataObj[stmCurr.vStatement_DataSource_Key].tables[tablename].fields.Count == 0))
                {
                    DSControlMetaData.LoadGSheetMetadataObject(false, tablename, stmCurr.vStatement_DataSource_Key);
                }

                if ((metadataObj.Count == 0) || !metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key)
                    || (metadataObj[stmCurr.vStatement_DataSource_Key].tables.Count() == 0) || !metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(tablename)
                    || (metadataObj[stmCurr.vStatement_DataSource_Key].tables[tablename].fields.Count == 0))
                {
                    // Still no metadata after the reload, so a table without columns is returned.
                    return dt;
                }

                var ds = metadataObj[stmCurr.vStatement_DataSource_Key];
                var ts = ds.tables.FirstOrDefault(t => t.Key == tablename).Value;

                // Sheet titles are matched exactly, case included; only the first grid block of
                // the sheet is read, and its row 0 is the header.
                var gsheetData = gsheet.Sheets.FirstOrDefault(p => p.Properties.Title == tablename).Data[0];
                var rowcount = gsheetData.RowData.Count;
                var ignoreCols = new List<int>();

                // Names from the statement are compared in bracketed form, so header text is
                // bracketed before each lookup.
                var columnsOrderedByStatement = DSCMapping.GetColumnList(stmCurr.vStatement_SQLStatement, stmCurr).Split(',').ToList();
                var _headerList = gsheetData.RowData[0];

                // Keeps only header cells named in the statement, ordered by the statement's
                // column order, so DataTable columns follow the SELECT list and not the sheet.
                // Example: statement [b],[a] over headers a, b, c creates columns [b] then [a].
                List<CellData> header = _headerList.Values.ToList().FindAll(f => f.FormattedValue != null && columnsOrderedByStatement.Contains(DSToolkitBase.DSBracket(f.FormattedValue.Trim().Replace("\n", ""))))
                                                                                             .OrderBy(o => columnsOrderedByStatement.IndexOf(DSToolkitBase.DSBracket(o.FormattedValue.Trim().Replace("\n", "")))).ToList<CellData>();

                try
                {
                    foreach (var h in header)
                    {
                        // A header repeated in the sheet produces a single column.
                        if (!dt.Columns.Contains(DSToolkitBase.DSBracket(h.FormattedValue.Replace("\n", "").Trim())))
                        {
                            var htd = 0;
                            if ((h.FormattedValue == null) || (string.IsNullOrEmpty(h.FormattedValue.Trim())))
                            {
                                ignoreCols.Add(htd);
                                htd++;
                            }
                            else
                            {
                                htd++;
                                // The matching metadata field gives the column type: int maps to
                                // int, numeric to decimal, and datetime or anything else to
                                // string. The column is named with the field's own spelling,
                                // bracketed.
                                var field = ts.fields.Find(f => DSToolkitBase.DSBracket(f.name.Trim()) == DSToolkitBase.DSBracket(h.FormattedValue.Trim().Replace("\n", "")));
                                Type coltype;
                                switch (field.type.Split('(')[0])
                                {
                                    case "int":
                                        coltype = typeof(int);
                                        break;
                                    case "datetime":
                                        coltype = typeof(string);
                                        break;
                                    case "numeric":
                                        coltype = typeof(decimal);
                                        break;
                                    default:
                                        coltype = typeof(string);
                                        break;
                                }
                                dt.Columns.Add(DSToolkitBase.DSBracket(field.name.Trim()), coltype);
                            }
                        }
                    }

                    // Rows start at 1 to skip the header; rows with no cell values are skipped
                    // entirely.
                    for (int i = 1; i < rowcount; i++)
                    {
                        if (gsheetData.RowData[i].Values != null)
                        {

                            var drNew = dt.NewRow();
                            var j = 0;
                            foreach (var r in gsheetData.RowData[i].Values)
                            {
                                // Each cell is matched to the header cell at the same position, so
                                // its column is found by header text and not by the reordered
                                // column list. Cells past the header or under a blank header are
                                // skipped.
                                if (!ignoreCols.Contains(j) && (j < _headerList.Values.Count) && (_headerList.Values[j].FormattedValue != null))
                                {
                                    var coluName = DSToolkitBase.DSBracket((_headerList.Values[j].FormattedValue as string).Replace("\n", "").Trim());
                                    if (r.FormattedValue != null)
                                    {
                                        try
                                        {
                                            // Cells whose header is not one of the chosen columns
                                            // are dropped here.
                                            if (dt.Columns[coluName] != null)
                                            {
                                                if (dt.Columns[coluName].DataType.Name == "DateTime")
                                                {
                                                    CultureInfo culture = CultureInfo.CreateSpecificCulture(gsheet.Properties.Locale);
                                                    drNew[coluName] = DateTime.Parse(r.FormattedValue.Trim(), culture);
                                                }
                                                else if (dt.Columns[coluName].DataType == typeof(int))
                                                {
                                                    // Formatted values are parsed with en-US rules that
                                                    // allow thousands separators and a currency symbol.
                                                    // Example: $1,250 becomes 1250.
                                                    drNew[coluName] = int.Parse(r.FormattedValue.Trim(), NumberStyles.Number | NumberStyles.AllowCurrencySymbol, new CultureInfo("en-US"));
                                                }
                                                else if (dt.Columns[coluName].DataType == typeof(decimal))
                                                {
                                                    drNew[coluName] = decimal.Parse(r.FormattedValue.Trim(), NumberStyles.Number | NumberStyles.AllowCurrencySymbol, new CultureInfo("en-US"));
                                                }
                                                else
                                                {
                                                    drNew[coluName] = r.FormattedValue.Trim();
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // A value that fails to parse is stored as DBNull
                                            // instead of stopping the row.
                                            drNew[coluName] = DBNull.Value;
                                        }
                                    }
                                    else
                                    {
                                        if ((r.FormattedValue == null) && !(string.IsNullOrEmpty(DBNull.Value.ToString())))
                                        {
                                            drNew[coluName] = DBNull.Value;
                                        }
                                    }
                                }
                                j++;
                            }
                            // The row is added even when none of its cells matched a column.
                            dt.Rows.Add(drNew);
                        }
                    }
                }
                catch (Exception ctex2)
                {
                    // Errors while building columns or rows are logged with code 0400A, and the
                    // rows added so far are returned.
                    DSUtilLog("[DS ERROR: 0400A] - " + gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ctex2.Message, GetExceptionInformation(ctex2).ToString(), gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                }

            }
            catch (Exception gfa)
            {
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL FillDataTableFromGoogleSheets " + DSToolkitBase.LineNumber() + "] - " + gfa.Message);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(gfa).ToString(), gAppCnstETLProdNam, 1);
                }
            }
            return dt;
        }


        /// <summary>
        /// Builds table metadata in root from one named sheet, or from every sheet when _tableName
        /// is blank. For each sheet the first row with values gives the field names and up to
        /// nineteen later rows with values give each field's SQL type; the table is stored in
        /// root.tables and its select command built. Cancellation returns root as it stands.
        /// </summary>
        internal static GenericRoot GetGSheetMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                Spreadsheet _gSheet = null;
                // The data source is looked up by root.PK; a missing key throws and is handled by
                // the catch below.
                DSDatasource _objectDataSource = dicDataSource[root.PK];
                if (_tableName.Trim() != "")
                {
                    // With a table name only 10 rows are fetched, so inference sees at most nine
                    // data rows; without one each sheet brings 20 rows.
                    _gSheet = GetConnectionGSheetMetadata(_objectDataSource.vDataSource_GSpredsheetID, _tableName);
                }
                else
                {
                    _gSheet = GetConnectionGSheetMetadata(_objectDataSource.vDataSource_GSpredsheetID);
                }

                int qtd = 0;
                if ((_gSheet != null) && (_gSheet.Sheets != null))
                {
                    foreach (var sheet in _gSheet.Sheets)
                    {
                        // qtd restarts for each sheet: 1 means the header is still to be read, 2
                        // to 20 mark sample rows, and a higher value ends the scan.
                        qtd = 1;
                        // Titles are compared case-insensitively here, while
                        // FillDataTableFromGoogleSheets later matches them exactly.
                        if ((_tableName == "") || (sheet.Properties.Title.ToLower().Equals(_tableName.ToLower())))
                        {
                            var newTable = new DsTable()
                            {
                                name = sheet.Properties.Title,
                                schema = "",
                                fields = new List<DsField>()
                            };
                            // schema is empty here, so showName is the bracketed title. Example:
                            // Orders gives [Orders].
                            newTable.showName = (string.IsNullOrEmpty(newTable.schema)) ? "[" + newTable.name + "]" : "[" + newTable.schema + "].[" + newTable.name + "]";
                            DSSocket.InsertObjectDataSouce(DSInstanceControl.RunIDInstance_Old, 5, 1, "0", "0", "Mapping table " + newTable.showName + ")", DSInstanceControl.DSProcessRunID, MainConnector.DataWarehouse.WritingDevicePK);
                            // The key in root.tables is the unbracketed name with any leading dbo.
                            // removed; an existing entry with that key is replaced, so reading a
                            // sheet again discards its old fields.
                            var _tablecontextString = DSToolkitBase.DSUnBracket(newTable.showName);
                            if (_tablecontextString.StartsWith("dbo."))
                                _tablecontextString = _tablecontextString.Replace("dbo.", "");

                            if (!(root.tables.ContainsKey(_tablecontextString)))
                            {
                                root.tables.Add(_tablecontextString, newTable);
                            }
                            else
                            {
                                root.tables[_tablecontextString] = newTable;
                            }

                            try
                            {
                                // Checked once per sheet after the table is registered; on
                                // cancellation that table stays in root without fields.
                                cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (Exception exTk)
                            {
                                return root;
                            }

                            // ignoreCols holds header positions that are blank or repeat an
                            // earlier field name; l counts header cell positions.
                            List<int> ignoreCols = new List<int>();
                            int l = 0;
                            if ((_gSheet != null) && (sheet != null) && (sheet.Data != null) && (sheet.Data.Count > 0) && (sheet.Data[0].RowData != null))
                            {
                                foreach (var r in sheet.Data[0].RowData)
                                {
                                    // The first row with values is the header. A row without
                                    // values before it reaches the else branch with qtd 1 and ends
                                    // the scan, leaving the table without fields.
                                    if ((r.Values != null) && (qtd == 1))
                                    {
                                        foreach (var c in r.Values)
                                        {
                                            if (c.FormattedValue != null)
                                            {
                                                // Header text loses line breaks and passes through
                                                // Default.DSValidColumn; repeats are detected in
                                                // bracketed form.
                                                var nameAux = Default.DSValidColumn(c.FormattedValue.Replace("\n", "").Trim());
                                                if (!(newTable.fields.Exists(f => DSToolkitBase.DSBracket(f.name) == DSToolkitBase.DSBracket(nameAux))))
                                                {
                                                    // Each field starts as varchar(max) with size -1,
                                                    // the type it keeps when no sample row reaches it.
                                                    var newField = new DsField()
                                                    {
                                                        name = nameAux.Trim(),
                                                        type = "varchar(max)",
                                                        size = "-1",
                                                        precision = "0",
                                                        scale = "0",
                                                        isPk = false
                                                    };
                                                    newField.sourceType = newField.type;
                                                    newTable.fields.Add(newField);
                                                }
                                                else
                                                {
                                                    ignoreCols.Add(l);
                                                }
                                            }
                                            else
                                            {
                                                ignoreCols.Add(l);
                                            }
                                            l++;
                                        }
                                        qtd++;
                                    }
                                    else
                                    {
                                        // Rows with qtd 2 to 20 are samples. A row without values
                                        // leaves qtd unchanged, so it does not use up a sample
                                        // slot; once qtd passes 20 the scan stops.
                                        if ((qtd >= 2) && (qtd <= 20))
                                        {
                                            l = 0;
                                            CultureInfo culture = new CultureInfo("en-US");
                                            var type = "";
                                            var precision = "0";
                                            var str_scale = "0";
                                            var str_size = "0";
                                            int intVal = 0;
                                            var dateTimeValue = new DateTime();
                                            var decimalVal = 0m;
                                            // j walks cell positions and k walks fields; ignored
                                            // positions advance only j, so k stays aligned with
                                            // newTable.fields. Cells beyond the last field end the
                                            // row.
                                            int j = 0;
                                            int k = 0;
                                            if (r.Values != null)
                                            {
                                                foreach (var val in r.Values)
                                                {
                                                    if (k >= newTable.fields.Count)
                                                    {
                                                        break;
                                                    }
                                                    if (!ignoreCols.Contains(j))
                                                    {
                                                        // Same classification as in GetGSRequest, except
                                                        // that text under 255 characters gets varchar(255)
                                                        // and longer text varchar(max); size, precision and
                                                        // scale are set to match.
                                                        if (string.IsNullOrEmpty(val.FormattedValue))
                                                        {
                                                            type = "varchar(max)";
                                                            str_size = "-1";
                                                        }
                                                        else
                                                        {
                                                            if (int.TryParse(val.FormattedValue, NumberStyles.AllowThousands, culture, out intVal))
                                                            {
                                                                type = "int";
                                                                str_size = "0";
                                                            }
                                                            else
                                                            {
                                                                if (decimal.TryParse(val.FormattedValue, NumberStyles.Number, culture, out decimalVal))
                                                                {
                                                                    type = "numeric(30,4)";
                                                                    str_size = "0";
                                                                    precision = "30";
                                                                    str_scale = "4";
                                                                }
                                                                else if (DateTime.TryParse(val.FormattedValue, out dateTimeValue))
                                                                {
                                                                    type = "varchar(30)";
                                                                    str_size = "30";
                                                                }
                                                                else if (val.FormattedValue.Length >= 255)
                                                                {
                                                                    type = "varchar(max)";
                                                                    str_size = "-1";
                                                                }
                                                                else
                                                                {
                                                                    type = "varchar(255)";
                                                                    str_size = "-1";
                                                                }
                                                            }
                                                        }

                                                        var fileds = newTable.fields[k];
                                                        // The first sample row sets each field outright;
                                                        // later rows only widen it, from a non-varchar type
                                                        // to a varchar type or from int to numeric. Example:
                                                        // samples 7, 7.25, x give int, then numeric(30,4),
                                                        // then varchar(255).
                                                        if ((qtd == 2) || (!fileds.type.Contains("varchar") && type.Contains("varchar")) || (fileds.type.Contains("int") && type.Contains("numeric")))
                                                        {
                                                            fileds.type = type;
                                                            fileds.size = str_size;
                                                            fileds.precision = precision;
                                                            fileds.scale = str_scale;
                                                            fileds.sourceType = fileds.type;

                                                            newTable.fields[k] = fileds;
                                                        }
                                                        k++;
                                                    }
                                                    j++;
                                                }

                                                // qtd counts only rows that had values.
                                                qtd++;
                                            }

                                        }
                                        else
                                            break;
                                    }
                                }
                            }

                            // Called once per matched sheet with the table's key; its return value
                            // replaces root.
                            root = BuildSelectCommandLine(root, _tablecontextString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is recorded only if RefreshControl holds no message yet, and root is
                // returned with whatever tables were added before the failure.
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: ERL GetGSheetMetaData  " + DSToolkitBase.LineNumber() + "] - " + ex.Message, true);
                    DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, (int)DBRole.Error, true, DSLog.bDebug_on);
                }
            }
            return root;
        }
    }
}
