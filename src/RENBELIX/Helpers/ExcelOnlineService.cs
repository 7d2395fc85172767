/*
 * Reads Excel workbook data through Microsoft Graph and turns it into ADO.NET tables. The range
 * readers each build a Graph URL and pass it to GetRangeAsync, which gets a bearer token from
 * GraphTokenProvider, sends the GET and deserializes the range. A URL can point at the signed-in
 * user's drive, a SharePoint site, a table, an explicit address or a file reached through a
 * sharing link. Share-link calls run in two steps: ResolveShareLinkAsync turns the link into an
 * ExcelFileHandle, whose drive and item ids then address the worksheet list or the used range.
 * ToDataTable is static and works on a range response already fetched, typing columns from their
 * number formats, while GraphTokenProvider keeps one cached access token for all callers and
 * renews it under a lock.
 */
using EvveRo.RENBELIX.DatabaseObjects.Model;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace EvveRo.RENBELIX.Helpers
{
    /// <summary>
    /// Pairs the drive id and item id that together address one file in Graph's drive-scoped URLs;
    /// ResolveShareLinkAsync produces it, and ListWorksheetsAsync and ReadUsedRangeAsync consume
    /// it.
    /// </summary>
    public struct ExcelFileHandle
    {
        public string DriveId { get; }
        public string ItemId { get; }

        public ExcelFileHandle(string driveId, string itemId)
        {
            DriveId = driveId;
            ItemId = itemId;
        }
    }

    public sealed class ExcelOnlineService
    {
        private const string GraphBaseUrl = "https://graph.microsoft.com/v1.0";
        /// <summary>
        /// Supplied by the caller and used for every request; this class never disposes it.
        /// </summary>
        private readonly HttpClient _http;
        private readonly GraphTokenProvider _tokenProvider;

        public ExcelOnlineService(HttpClient httpClient, GraphTokenProvider tokenProvider)
        {
            _http = httpClient;
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Addresses the item through /me/drive, so it resolves only in the drive of the user whose
        /// delegated token the provider holds. usedRange covers the smallest block enclosing the
        /// sheet's non-empty cells, so leading empty rows or columns are not part of Values.
        /// </summary>
        public Task<WorkbookRangeResponse> ReadFromOneDriveAsync(
            string driveItemId, string worksheetNameOrId, CancellationToken ct = default)
        {
            var url = $"{GraphBaseUrl}/me/drive/items/{driveItemId}/workbook/worksheets/{worksheetNameOrId}/usedRange";
            return GetRangeAsync(url, ct);
        }

        public Task<WorkbookRangeResponse> ReadFromSharePointAsync(
            string siteId, string driveId, string driveItemId, string worksheetNameOrId, CancellationToken ct = default)
        {
            var url = $"{GraphBaseUrl}/sites/{siteId}/drives/{driveId}/items/{driveItemId}/workbook/worksheets/{worksheetNameOrId}/usedRange";
            return GetRangeAsync(url, ct);
        }

        public Task<WorkbookRangeResponse> ReadRangeAsync(
            string driveItemId, string worksheetNameOrId, string cellRange, CancellationToken ct = default)
        {
            // cellRange is an A1-style address such as A1:C10, placed as written inside the
            // range(address='...') segment.
            var url = $"{GraphBaseUrl}/me/drive/items/{driveItemId}/workbook/worksheets/{worksheetNameOrId}/range(address='{cellRange}')";
            return GetRangeAsync(url, ct);
        }

        public async Task<WorkbookRangeResponse> ReadTableAsync(
            string driveItemId, string tableNameOrId, CancellationToken ct = default)
        {
            var url = $"{GraphBaseUrl}/me/drive/items/{driveItemId}/workbook/tables/{tableNameOrId}/range";
            return await GetRangeAsync(url, ct);
        }

        /// <summary>
        /// Builds Graph's sharing token: the URL's UTF-8 bytes in base64url form, with padding
        /// dropped, '/' turned into '_' and '+' into '-', behind a u! prefix. For the one-character
        /// input a, base64 gives YQ==, which is trimmed to YQ, so the result is u!YQ.
        /// </summary>
        public static string EncodeSharingUrl(string shareUrl)
        {
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(shareUrl))
                .TrimEnd('=')
                .Replace('/', '_')
                .Replace('+', '-');
            return "u!" + base64;
        }

        public async Task<ExcelFileHandle> ResolveShareLinkAsync(string shareUrl, CancellationToken ct = default)
        {
            var sharingToken = EncodeSharingUrl(shareUrl);
            // $select limits the reply to id, name and parentReference, which is everything the
            // handle needs.
            var url = $"{GraphBaseUrl}/shares/{sharingToken}/driveItem?$select=id,name,parentReference";

            var token = await _tokenProvider.GetAccessTokenAsync(ct);
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _http.SendAsync(request, ct);
            // The body is read before the status check so that an error reply's JSON can go into
            // the exception message.
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw BuildGraphException(response.StatusCode, body);
            }

            var item = JsonConvert.DeserializeObject<DriveItemResponse>(body)
                       ?? throw new InvalidOperationException("Resposta vazia ao resolver o link de compartilhamento.");

            // The drive id comes only from parentReference, and the handle's drive-scoped URLs
            // cannot be built without it, so this fails here instead of returning a half-filled
            // handle.
            if (item.ParentReference == null || string.IsNullOrEmpty(item.ParentReference.DriveId))
            {
                throw new InvalidOperationException("Não foi possível determinar o driveId do arquivo a partir do link de compartilhamento.");
            }

            return new ExcelFileHandle(item.ParentReference.DriveId, item.Id);
        }

        public async Task<List<WorksheetInfo>> ListWorksheetsAsync(ExcelFileHandle file, CancellationToken ct = default)
        {
            var url = $"{GraphBaseUrl}/drives/{file.DriveId}/items/{file.ItemId}/workbook/worksheets";

            var token = await _tokenProvider.GetAccessTokenAsync(ct);
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _http.SendAsync(request, ct);
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw BuildGraphException(response.StatusCode, body);
            }

            var worksheets = JsonConvert.DeserializeObject<WorksheetsResponse>(body)
                             ?? throw new InvalidOperationException("Resposta vazia ao listar planilhas.");

            // Graph wraps collections in a value array, holding one WorksheetInfo per sheet.
            return worksheets.Value;
        }

        public Task<WorkbookRangeResponse> ReadUsedRangeAsync(
            ExcelFileHandle file, string worksheetNameOrId, CancellationToken ct = default)
        {
            var url = $"{GraphBaseUrl}/drives/{file.DriveId}/items/{file.ItemId}/workbook/worksheets/{worksheetNameOrId}/usedRange";
            return GetRangeAsync(url, ct);
        }

        public async Task<List<WorksheetInfo>> ListWorksheetsFromShareLinkAsync(string shareUrl, CancellationToken ct = default)
        {
            // Each share-link call resolves the link again with its own Graph request, so reading
            // several sheets can also be done by resolving once and passing the handle to
            // ListWorksheetsAsync and ReadUsedRangeAsync.
            var file = await ResolveShareLinkAsync(shareUrl, ct);
            return await ListWorksheetsAsync(file, ct);
        }

        public async Task<WorkbookRangeResponse> ReadFromShareLinkAsync(
            string shareUrl, string worksheetNameOrId, CancellationToken ct = default)
        {
            var file = await ResolveShareLinkAsync(shareUrl, ct);
            return await ReadUsedRangeAsync(file, worksheetNameOrId, ct);
        }

        /// <summary>
        /// In header mode the column count is the header row's width, so cells beyond it in wider
        /// rows are dropped; without a header the widest row sets the count. Blank headers become
        /// ColumnN by 1-based position.
        /// </summary>
        public static DataTable ToDataTable(WorkbookRangeResponse range, bool firstRowIsHeader = true)
        {
            var table = new DataTable();
            var values = range.Values;
            var numberFormats = range.NumberFormat;

            // An empty Values list yields a table with no columns and no rows.
            if (values.Count == 0)
            {
                return table;
            }

            var startRow = 0;
            if (firstRowIsHeader)
            {
                var headerRow = values[0];
                for (var i = 0; i < headerRow.Count; i++)
                {
                    var columnName = headerRow[i]?.ToString();
                    columnName = string.IsNullOrWhiteSpace(columnName) ? $"Column{i + 1}" : columnName;
                    table.Columns.Add(MakeUniqueColumnName(table, columnName));
                }
                startRow = 1;
            }
            else
            {
                var maxCols = values.Count == 0 ? 0 : values.Max(r => r.Count);
                for (var i = 0; i < maxCols; i++)
                {
                    table.Columns.Add($"Column{i + 1}");
                }
            }

            // A column becomes DateTime if any data row's format for it looks like a date or time,
            // otherwise object, so mixed cells keep their own types. The format grid is indexed
            // like Values, so skipping row 0 in header mode lines up with the same cells.
            var columnIsDate = new bool[table.Columns.Count];
            for (var c = 0; c < table.Columns.Count; c++)
            {
                for (var r = startRow; r < values.Count; r++)
                {
                    if (IsDateFormat(GetCellFormat(numberFormats, r, c)))
                    {
                        columnIsDate[c] = true;
                        break;
                    }
                }
                table.Columns[c].DataType = columnIsDate[c] ? typeof(DateTime) : typeof(object);
            }

            for (var r = startRow; r < values.Count; r++)
            {
                var row = table.NewRow();
                var sourceRow = values[r];
                for (var c = 0; c < table.Columns.Count; c++)
                {
                    // Cells missing from a row shorter than the column count are stored as DBNull,
                    // the same as null cells.
                    var raw = c < sourceRow.Count ? sourceRow[c] : null;
                    if (raw == null)
                    {
                        row[c] = DBNull.Value;
                        continue;
                    }

                    // Excel reports dates as serial numbers, so in a date column a numeric value
                    // goes through FromOADate, where the fraction is the time of day: 45000.5 is
                    // noon of day 45000.
                    if (columnIsDate[c] && TryToOaDate(raw, out var oaDate))
                    {
                        row[c] = DateTime.FromOADate(oaDate);
                    }
                    else
                    {
                        row[c] = raw;
                    }
                }
                table.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Returns null when the format grid is missing or shorter than the requested row or
        /// column, and IsDateFormat treats null as not a date.
        /// </summary>
        private static string GetCellFormat(List<List<object>> numberFormats, int row, int col)
        {
            if (numberFormats == null || row >= numberFormats.Count)
            {
                return null;
            }

            var cells = numberFormats[row];
            if (col >= cells.Count)
            {
                return null;
            }

            return cells[col]?.ToString();
        }

        /// <summary>
        /// After blanks, General and the text format @ are ruled out and quoted literals removed,
        /// any y, m, d, h or s in either case marks a date or time. So yyyy-mm-dd and h:mm match
        /// and 0.00 does not, while 0 "days" does not because the quoted word is stripped first.
        /// </summary>
        private static bool IsDateFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return false;
            }

            if (format.Equals("General", StringComparison.OrdinalIgnoreCase) || format == "@")
            {
                return false;
            }

            // Remove literal strings enclosed in quotes so tokens inside them don't trigger date detection.
            var cleaned = Regex.Replace(format, "\"[^\"]*\"", "");
            return Regex.IsMatch(cleaned, "[ymdhs]", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Accepts the numeric types a JSON reader can produce for a cell (double, int, long) and
        /// numeric strings parsed with the invariant culture, so "45000.5" converts the same as
        /// 45000.5. Anything else, such as a bool, returns false and the raw value is stored
        /// unchanged.
        /// </summary>
        private static bool TryToOaDate(object raw, out double oaDate)
        {
            switch (raw)
            {
                case double d:
                    oaDate = d;
                    return true;
                case int i:
                    oaDate = i;
                    return true;
                case long l:
                    oaDate = l;
                    return true;
                case string s when double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed):
                    oaDate = parsed;
                    return true;
                default:
                    oaDate = 0;
                    return false;
            }
        }

        /// <summary>
        /// Appends _1, _2 and so on until the name is free: three headers named Id become Id, Id_1
        /// and Id_2, since the third tries Id, then Id_1, then Id_2. DataTable column lookup
        /// ignores case, so Id and ID also collide.
        /// </summary>
        private static string MakeUniqueColumnName(DataTable table, string name)
        {
            var candidate = name;
            var suffix = 1;
            while (table.Columns.Contains(candidate))
            {
                candidate = $"{name}_{suffix++}";
            }
            return candidate;
        }

        /// <summary>
        /// Shared by all range readers. A failing status becomes BuildGraphException, and a reply
        /// that deserializes to null, such as an empty body, becomes an InvalidOperationException.
        /// </summary>
        private async Task<WorkbookRangeResponse> GetRangeAsync(string url, CancellationToken ct)
        {
            var token = await _tokenProvider.GetAccessTokenAsync(ct);

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await _http.SendAsync(request, ct);
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw BuildGraphException(response.StatusCode, body);
            }

            return JsonConvert.DeserializeObject<WorkbookRangeResponse>(body)
                   ?? throw new InvalidOperationException("Resposta vazia ou inválida do Graph.");
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so callers write throw
        /// BuildGraphException(...). A body that parses as Graph's error envelope is condensed to
        /// code: message; otherwise, including when parsing throws, the raw body is kept, and the
        /// status appears as its number, for example 404.
        /// </summary>
        private static InvalidOperationException BuildGraphException(HttpStatusCode status, string body)
        {
            var detail = body;
            try
            {
                var parsed = JsonConvert.DeserializeObject<GraphErrorResponse>(body);
                if (parsed?.Error != null)
                {
                    detail = $"{parsed.Error.Code}: {parsed.Error.Message}";
                }
            }
            catch
            {
                // ignore parse error, keep raw body
            }

            return new InvalidOperationException($"Graph retornou {(int)status}: {detail}");
        }
    }

    public sealed class GraphTokenProvider
    {
        /// <summary>
        /// .default requests the Graph permissions already granted to the app registration instead
        /// of naming individual scopes.
        /// </summary>
        private static readonly string[] Scopes = { "https://graph.microsoft.com/.default" };

        private readonly IPublicClientApplication _app;
        private readonly string _seedRefreshToken;
        /// <summary>
        /// Lets only one caller renew at a time, so concurrent callers holding an expired token do
        /// not each redeem the refresh token.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// An empty token with a MinValue expiry means nothing is cached, which sends the first
        /// call down the locked path.
        /// </summary>
        private string _accessToken = string.Empty;
        private DateTimeOffset _expiresAtUtc = DateTimeOffset.MinValue;

        public GraphTokenProvider(string clientId, string tenantId, string initialRefreshToken)
        {
            _app = PublicClientApplicationBuilder.Create(clientId)
                .WithAuthority($"https://login.microsoftonline.com/{tenantId}", true)
                .Build();
            _seedRefreshToken = initialRefreshToken;
        }

        /// <summary>
        /// Tries MSAL's silent renewal for a cached account first and falls back to the
        /// constructor's refresh token when there is no account or the silent call demands user
        /// interaction.
        /// </summary>
        public async Task<string> GetAccessTokenAsync(CancellationToken ct = default)
        {
            // fast path: reuse cached token until ~2 min before expiry
            if (!string.IsNullOrEmpty(_accessToken) && DateTimeOffset.UtcNow < _expiresAtUtc.AddMinutes(-2))
            {
                return _accessToken;
            }

            await _lock.WaitAsync(ct);
            try
            {
                // Checked again after taking the lock because another caller may have renewed the
                // token while this one waited. A token expiring at 10:00 is served from cache
                // until 09:58.
                if (!string.IsNullOrEmpty(_accessToken) && DateTimeOffset.UtcNow < _expiresAtUtc.AddMinutes(-2))
                {
                    return _accessToken;
                }

                AuthenticationResult result;

                // With no account in MSAL's cache, as before any token has been acquired through
                // this provider, control goes straight to the refresh token.
                var account = (await _app.GetAccountsAsync()).FirstOrDefault();
                if (account != null)
                {
                    try
                    {
                        result = await _app.AcquireTokenSilent(Scopes, account).ExecuteAsync(ct);
                        CacheResult(result);
                        return _accessToken;
                    }
                    catch (MsalUiRequiredException)
                    {
                        // fall through to refresh token
                    }
                }

                // AcquireTokenByRefreshToken is exposed on IByRefreshToken rather than on the
                // public client interface, hence the cast; it always redeems the seed token given
                // to the constructor.
                result = await ((IByRefreshToken)_app).AcquireTokenByRefreshToken(Scopes, _seedRefreshToken).ExecuteAsync(ct);
                CacheResult(result);
                return _accessToken;
            }
            finally
            {
                // Released in finally so a failed or cancelled acquisition does not keep the
                // semaphore and block every later caller.
                _lock.Release();
            }
        }

        private void CacheResult(AuthenticationResult result)
        {
            _accessToken = result.AccessToken;
            // ExpiresOn is the absolute expiry reported by the identity platform, and the
            // freshness checks compare it against UtcNow.
            _expiresAtUtc = result.ExpiresOn;
        }
    }
}
