// Stand-in for the Microsoft.Graph 4.x client surface (GraphServiceClient, DelegateAuthenticationProvider),
// written from Jalveren's calls in src/OneDriveSystem.cs. It does real Microsoft Graph v1.0 REST calls.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    /// <summary>
    /// Calls the given delegate on every request before it is sent, so the caller can add its Bearer token.
    /// </summary>
    public class DelegateAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticateRequestAsyncDelegate)
        {
            authenticate = authenticateRequestAsyncDelegate;
        }

        internal Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return authenticate == null ? Task.CompletedTask : authenticate(request);
        }
    }

    /// <summary>
    /// Entry point of the request builders: client.Me.Drive...
    /// </summary>
    public class GraphServiceClient
    {
        private static readonly HttpClient SharedHttpClient = new HttpClient();

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.DateTimeOffset
        };

        private readonly string baseUrl;
        private readonly DelegateAuthenticationProvider authenticationProvider;
        private readonly HttpClient httpClient;

        public GraphServiceClient(string baseUrl, DelegateAuthenticationProvider authenticationProvider, HttpClient httpProvider = null)
        {
            this.baseUrl = (baseUrl ?? "https://graph.microsoft.com/v1.0").TrimEnd('/');
            this.authenticationProvider = authenticationProvider;
            httpClient = httpProvider ?? SharedHttpClient;
        }

        public UserRequestBuilder Me => new UserRequestBuilder(this, baseUrl + "/me");

        /// <summary>
        /// Sends one request to Graph (authenticated by the provider) and returns the response;
        /// a non-success status becomes an HttpRequestException carrying Graph's error body.
        /// </summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, object body = null,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> headers = null)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
            }
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (authenticationProvider != null)
            {
                await authenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
            }

            var response = await httpClient.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var error = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var status = response.StatusCode;
                response.Dispose();
                throw new HttpRequestException($"Graph {method} {url} failed: {(int)status} {status} {error}", null, status);
            }
            return response;
        }

        internal async Task<T> SendAsync<T>(HttpMethod method, string url, object body = null)
        {
            using (var response = await SendAsync(method, url, body).ConfigureAwait(false))
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(json, JsonSettings);
            }
        }
    }
}
