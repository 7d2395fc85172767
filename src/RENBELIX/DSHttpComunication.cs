/*
 * Sends a GET request with a Basic Authorization header and returns the outcome as a DSResponse
 * instead of throwing. The header is built from the configured entity ID and its encrypted form,
 * and is set on one process-wide HttpClient before each call. A timeout becomes code 408 and any
 * other failure becomes 503 with the chained exception messages. Otherwise the server's own status
 * and body are returned.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;



using ds.tools.lib;

namespace EvveRo.RENBELIX
{
    public static class DSHttpComunication
    {
        // Single, shared client per process (reuses handler/sockets)
        public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
        private static readonly HttpClient client = new HttpClient
        {
            Timeout = RequestTimeout // overall cap for request+download
        };


        public static async Task<DSResponse> SendHttpRequest(string url)
        {
            DSResponse result = new DSResponse();

            string responseString = string.Empty;
            string responseCode = string.Empty;
            string responseError = string.Empty;
            var statusCode = HttpStatusCode.OK;

            try
            {
                // Add Basic Auth header
                var url01 = Properties.Settings.Default.vEntity_EntityID;
                var enc01 = ds.tools.lib.DSCCryptoBase.Encrypt(url01, Properties.Resources.EncKey);
                string credentials =
                    Convert.ToBase64String(Encoding.UTF8.GetBytes((url01 + ":" + enc01).Trim()));
                // This is set on the shared client's default headers, so it applies to every later
                // request that client sends.
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", credentials);

                // DSEngine response to status
                HttpResponseMessage response = await client.GetAsync(url);
                statusCode = response.StatusCode;

                // GetAsync does not throw on non-success statuses, so error bodies such as a 404
                // page are read and returned with their code.
                responseString = await response.Content.ReadAsStringAsync();
            }
            catch (TaskCanceledException)
            {
                // This is how HttpClient surfaces a Timeout hit
                statusCode = HttpStatusCode.RequestTimeout; // 408
                // With the 30-second timeout this gives "No response within 30s".
                responseError = $"No response within {RequestTimeout.TotalSeconds:#,##0}s";
            }
            catch (Exception ex)
            {
                statusCode = HttpStatusCode.ServiceUnavailable; // 503
                responseError = ex.Message;
                var inner = ex.InnerException;
                // Appends each nested message, giving for example "A -> B -> C", so the root cause
                // is kept.
                while (inner != null)
                {
                    responseError += " -> " + inner.Message;
                    inner = inner.InnerException;
                }
            }

            // DSEngine map status
            responseCode = ((int)statusCode).ToString(); // "200", "408", "503"

            result.ResponseCode = responseCode;
            // This stays empty when an exception was caught, and ResponseError stays empty on
            // success.
            result.ResponseString = responseString;
            result.ResponseError = responseError;

            return result;
        }


    }
}
