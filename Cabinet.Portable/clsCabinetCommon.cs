/*
 * Provides the HTTP layer shared by every client class. JSON calls go through PostAsync to
 * {url}/api/{area}/{method}; file transfers first build a FileTransfer.aspx query with TransferUrl
 * and then use DownloadAsync or UploadAsync. All requests share one static HttpClient and pass
 * their responses through EnsureSuccessAsync, which turns any non-success status into an
 * exception. A 401 first goes through CheckResponseForError, which raises InvalidTokenEvent.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cabinet.Portable
{
    /// <summary>What every call to the document server shares: the request, its checks and the token event.</summary>
    public static class clsCabinetCommon
    {
        public static class GlobalEvent
        {
            /// <summary>Raised on the caller's context when the server no longer knows the token.</summary>
            public static event EventHandler InvalidTokenEvent;

            /// <summary>
            /// The sender is null and the args are empty, so handlers learn only that the token was
            /// rejected; with no subscribers the null-conditional call does nothing.
            /// </summary>
            internal static void RaiseInvalidToken() => InvalidTokenEvent?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// One instance serves all calls, so its ten-minute Timeout applies to every request; with
        /// ResponseHeadersRead the timeout stops once headers arrive, and body reads are bounded
        /// only by ct.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        /// <summary>True when the answer is an error; a rejected token also raises <see cref="GlobalEvent.InvalidTokenEvent"/>.</summary>
        public static bool CheckResponseForError(HttpResponseMessage response, string body)
        {
            // A 401 is checked first so the event fires; it then also counts as an error.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                GlobalEvent.RaiseInvalidToken();
                return true;
            }
            // Any other non-2xx status is an error without raising the event, and a 2xx status
            // returns false.
            return !response.IsSuccessStatusCode;
        }

        /// <summary>Throws the server's message when <paramref name="response"/> is an error.</summary>
        internal static async Task EnsureSuccessAsync(HttpResponseMessage response)
        {
            // Returning early leaves a successful body unread so the caller can consume it.
            if (response.IsSuccessStatusCode)
                return;
            string body = await response.Content.ReadAsStringAsync();
            // For a non-success response this check is always true, so the method always throws.
            // The message is fixed for a 401; otherwise it is the body, or the reason phrase when
            // the body is blank, so a 500 with an empty body gives "Internal Server Error".
            if (CheckResponseForError(response, body))
                throw new Exception(response.StatusCode == HttpStatusCode.Unauthorized
                    ? "Your session has ended, please sign in again."
                    : string.IsNullOrWhiteSpace(body) ? response.ReasonPhrase : body);
        }

        /// <summary>{url}/transfer/FileTransfer.aspx?Action={action}&amp;Token={token}&amp;name=value... (values escaped).</summary>
        internal static string TransferUrl(string url, string token, string action, params object[] nameValuePairs)
        {
            // Trimming the trailing '/' avoids a doubled slash when the base address already ends
            // with one.
            var sb = new StringBuilder(url.TrimEnd('/'));
            // The action and the parameter names are appended as given, and only the token and the
            // values are escaped; a null token becomes an empty Token value.
            sb.Append("/transfer/FileTransfer.aspx?Action=").Append(action).Append("&Token=").Append(Uri.EscapeDataString(token ?? ""));
            // Arguments are read as name/value pairs, and a trailing name without a value is
            // dropped: ("CabinetID", 5, "DocumentID") yields only &CabinetID=5.
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                sb.Append('&').Append(nameValuePairs[i]).Append('=').Append(Uri.EscapeDataString(Convert.ToString(nameValuePairs[i + 1], CultureInfo.InvariantCulture) ?? ""));
            return sb.ToString();
        }

        /// <summary>GET a FileTransfer URL into a seekable MemoryStream (position 0), reporting (position, total) as it reads.</summary>
        internal static async Task<MemoryStream> DownloadAsync(string transferUrl, CancellationToken ct, Action<long, long> progress)
        {
            // ResponseHeadersRead returns as soon as headers arrive, so the status is checked
            // before any of the body is streamed.
            using (var response = await Client.GetAsync(transferUrl, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                await EnsureSuccessAsync(response);
                // -1 marks a reply without Content-Length.
                long total = response.Content.Headers.ContentLength ?? -1;
                var result = new MemoryStream();
                using (var source = await response.Content.ReadAsStreamAsync())
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        result.Write(buffer, 0, read);
                        // When the length is unknown, Total is reported as the bytes read so far;
                        // after one full buffer that gives (81920, 81920), so a progress bar
                        // always looks complete.
                        progress?.Invoke(result.Length, total < 0 ? result.Length : total);
                    }
                }
                // The stream is rewound so the caller reads from the first byte; the caller owns
                // and disposes it.
                result.Position = 0;
                return result;
            }
        }

        /// <summary>POST the raw bytes of <paramref name="content"/> (left open, position restored when seekable) to a FileTransfer URL.</summary>
        internal static async Task<HttpResponseMessage> UploadAsync(string transferUrl, CancellationToken ct, Stream content, string fileName)
        {
            byte[] bytes;
            // Copying starts at the stream's current position, not at zero, and the position is
            // put back afterwards: a stream at 100 of 1000 bytes sends 900 bytes and is left at
            // 100.
            long start = content.CanSeek ? content.Position : 0;
            using (var copy = new MemoryStream())
            {
                await content.CopyToAsync(copy, 81920, ct);
                bytes = copy.ToArray();
            }
            if (content.CanSeek)
                content.Position = start;
            // The whole file is held in memory as one array, and no upload progress is reported.
            var request = new HttpRequestMessage(HttpMethod.Post, transferUrl) { Content = new ByteArrayContent(bytes) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The body is the raw bytes, not a multipart body; only the Content-Disposition header
            // names the field "files" and gives the file name, with the quotes added here.
            request.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"files\"", FileName = "\"" + fileName + "\"" };
            // The request is disposed after sending, but the response is returned open; both
            // callers in clsDocument dispose it with using.
            using (request)
            {
                var response = await Client.SendAsync(request, ct);
                // On failure the response is disposed before rethrowing so it is not left open; on
                // success ownership passes to the caller.
                try
                {
                    await EnsureSuccessAsync(response);
                }
                catch
                {
                    response.Dispose();
                    throw;
                }
                return response;
            }
        }

        /// <summary>POST {url}/api/{area}/{method} with the arguments as one JSON object, the token in a Token header; the answer is the result as JSON.</summary>
        internal static async Task<T> PostAsync<T>(string url, string token, CancellationToken ct, string area, string method, object args)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, url.TrimEnd('/') + "/api/" + area + "/" + method))
            {
                // A null args becomes an empty JSON object, and the property names of the
                // anonymous args object become the JSON keys.
                request.Content = new StringContent(JsonConvert.SerializeObject(args ?? new object()), Encoding.UTF8, "application/json");
                // With no token, the Token header is left out instead of being sent empty.
                if (!string.IsNullOrEmpty(token))
                    request.Headers.Add("Token", token);
                using (var response = await Client.SendAsync(request, ct))
                {
                    await EnsureSuccessAsync(response);
                    string body = await response.Content.ReadAsStringAsync();
                    // The whole body is read as text and deserialized into T; for T = object, as
                    // in SetDocumentKeywordsAsync, the result is ignored.
                    return JsonConvert.DeserializeObject<T>(body);
                }
            }
        }
    }
}
