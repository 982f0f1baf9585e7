/*
 * Sends JSON requests to the conference server through one HttpClient per instance. Each public
 * verb wraps its request in a factory and passes it to the shared SendAsync. SendAsync checks
 * connectivity, attaches the stored access token and sends the request. On a 401 it refreshes the
 * token and sends a newly built request, because a request message cannot be sent twice. It reads
 * the body as text, optionally logs it, and throws on any non-success status. The generic variants
 * then deserialize that text. Dispose releases the HttpClient, so callers create an instance per
 * operation inside a using block.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Conference.Client;
using Conference.Shared.Services;

namespace Conference.Shared.Helpers
{
    /// <summary>
    /// JSON calls to the conference server. The stored access token goes along as bearer whenever
    /// the user is signed in, which is what calls that require user auth rely on.
    /// </summary>
    public class ApiClient : IDisposable
    {
        public const string ApiUrl = "https://api.conference-app.example";

        readonly IConnectivity connectivity;
        /// <summary>
        /// The handler decompresses gzip or deflate responses before the body is read as a string.
        /// </summary>
        readonly HttpClient client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });

        /// <summary>
        /// Without a connectivity the calls go out unchecked.
        /// </summary>
        public ApiClient(IConnectivity connectivity)
        {
            this.connectivity = connectivity;
        }

        public async Task<T> GetAsync<T>(string url, bool requiresUserAuth = false, bool forceRefresh = false, bool console = false)
        {
            return Deserialize<T>(await SendAsync(() =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // A no-cache header makes caches on the way revalidate instead of serving a stored
                // copy.
                if (forceRefresh)
                    request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
                return request;
            }, requiresUserAuth, console));
        }

        public async Task<T> PostAsync<T>(string url, object data = null, bool requiresUserAuth = false, bool useCompression = false, bool console = false)
        {
            return Deserialize<T>(await SendAsync(() => WithBody(HttpMethod.Post, url, data, useCompression), requiresUserAuth, console));
        }

        public Task PostAsync(string url, object data, bool requiresUserAuth = false, bool useCompression = false, bool console = false)
        {
            return SendAsync(() => WithBody(HttpMethod.Post, url, data, useCompression), requiresUserAuth, console);
        }

        public async Task<T> PutAsync<T>(string url, object data, bool requiresUserAuth = false, bool useCompression = false, bool console = false)
        {
            return Deserialize<T>(await SendAsync(() => WithBody(HttpMethod.Put, url, data, useCompression), requiresUserAuth, console));
        }

        public Task PutAsync(string url, object data, bool requiresUserAuth = false, bool useCompression = false, bool console = false)
        {
            return SendAsync(() => WithBody(HttpMethod.Put, url, data, useCompression), requiresUserAuth, console);
        }

        public Task DeleteAsync(string url, bool requiresUserAuth = false, bool console = false)
        {
            return SendAsync(() => new HttpRequestMessage(HttpMethod.Delete, url), requiresUserAuth, console);
        }

        /// <summary>
        /// Serializes data to JSON, so a null data becomes the text null, and optionally gzips it.
        /// </summary>
        static HttpRequestMessage WithBody(HttpMethod method, string url, object data, bool useCompression)
        {
            var bytes = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(data));
            if (useCompression)
            {
                var zipped = new MemoryStream();
                // Disposing the GZipStream flushes the gzip trailer into zipped; ToArray is taken
                // after that, otherwise the body would be truncated.
                using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest))
                    gzip.Write(bytes, 0, bytes.Length);
                bytes = zipped.ToArray();
            }

            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            // Tells the server that the body must be un-gzipped before the JSON is read.
            if (useCompression)
                content.Headers.ContentEncoding.Add("gzip");
            return new HttpRequestMessage(method, url) { Content = content };
        }

        /// <summary>
        /// Sends the request once more with a refreshed access token when the server no longer
        /// takes the stored one.
        /// </summary>
        async Task<string> SendAsync(Func<HttpRequestMessage> createRequest, bool requiresUserAuth, bool console)
        {
            // Throws before any request is made; with a null connectivity this check is skipped.
            if (connectivity != null && !connectivity.IsConnected)
                throw new NoInternetException();

            // When GetAuthDataAsync gives null, no bearer header is set and a 401 is not retried.
            var authService = new AuthService(connectivity);
            var auth = await authService.GetAuthDataAsync();
            var response = await SendAsync(createRequest(), auth);
            // There is at most one retry, and only when a token was sent and the refresh gave new
            // auth data. The second response is used as it is, even if it is another 401.
            if (response.StatusCode == HttpStatusCode.Unauthorized && auth != null && (auth = await authService.RefreshAccessTokenAsync()) != null)
                response = await SendAsync(createRequest(), auth);

            var body = await response.Content.ReadAsStringAsync();
            if (console)
                Console.WriteLine($"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}: {(int)response.StatusCode} {body}");
            // The HttpRequestException carries the status code, so callers can tell a 404 from a
            // 500.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{response.RequestMessage.Method} {response.RequestMessage.RequestUri} failed: {(int)response.StatusCode} {body}", null, response.StatusCode);
            return body;
        }

        /// <summary>
        /// Sets the bearer header from auth and toggles the connectivity's network-activity flag
        /// around the send.
        /// </summary>
        async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, Model.Auth auth)
        {
            if (auth != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", auth.AccessToken);

            SetNetworkActivity(true);
            try
            {
                return await client.SendAsync(request);
            }
            finally
            {
                // This runs in finally, so the flag is cleared even when the send throws.
                SetNetworkActivity(false);
            }
        }

        void SetNetworkActivity(bool value)
        {
            if (connectivity != null)
                connectivity.IsDoingNetworkActivity = value;
        }

        static T Deserialize<T>(string json)
        {
            // An empty or whitespace body, such as the body of a 204 response, gives default(T):
            // null for classes and 0 for int.
            return string.IsNullOrWhiteSpace(json) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
