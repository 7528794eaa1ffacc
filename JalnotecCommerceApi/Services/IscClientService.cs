/*
 * Sends every HTTP request for the app through one HttpClient, which shares a cookie container and
 * accepts JSON with gzip or deflate decompression. Setting Host trims it and resolves it into the
 * absolute Url that every path is joined to. SetCookie and SetAuthorizationToken feed that shared
 * state, so a cookie or token set once goes with every later request. Each public verb method
 * funnels into SendAsync. SendAsync throws until Host holds a valid address, and it applies a
 * per-request timeout.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// The app's HTTP client for the store: one HttpClient and cookie jar, the bearer token of the
    /// signed-in user, and paths resolved against the store address.
    /// </summary>
    public class IscClientService : IClientService
    {
        /// <summary>
        /// Used when a caller passes no timeout, so each request is cancelled after 30 seconds.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        private readonly HttpClient httpClient;
        private string host;
        private Uri url;
        private string token;

        public IscClientService()
        {
            Cookies = new CookieContainer();
            var handler = new HttpClientHandler
            {
                CookieContainer = Cookies,
                UseCookies = true,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            };
            // The client-wide timeout is disabled because SendAsync enforces the timeout per
            // request with a cancellation token; a fixed client timeout would cut off callers that
            // ask for longer.
            httpClient = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        protected CookieContainer Cookies { get; }

        public string Host
        {
            get => host;
            set
            {
                // Url is recomputed on every set, so a null, empty or unparsable host leaves Url
                // null.
                host = value?.Trim();
                url = MakeUrl(host);
            }
        }

        public Uri Url => url;

        public Task<HttpResponseMessage> GetAsync(string path, TimeSpan? timeout = null)
        {
            return SendAsync(HttpMethod.Get, path, null, timeout);
        }

        public Task<HttpResponseMessage> PostAsync(string path, HttpContent content, TimeSpan? timeout = null)
        {
            return SendAsync(HttpMethod.Post, path, content, timeout);
        }

        public Task<HttpResponseMessage> PatchAsync(string path, HttpContent content, TimeSpan? timeout = null)
        {
            return SendAsync(HttpMethod.Patch, path, content, timeout);
        }

        public Task<HttpResponseMessage> PutAsync(string path, HttpContent content, TimeSpan? timeout = null)
        {
            return SendAsync(HttpMethod.Put, path, content, timeout);
        }

        public Task<HttpResponseMessage> DeleteAsync(string path, TimeSpan? timeout = null)
        {
            return SendAsync(HttpMethod.Delete, path, null, timeout);
        }

        public void SetCookie(Cookie cookie)
        {
            // A cookie is dropped when no store address is known, because it could not be scoped
            // to a host.
            if (cookie == null || url == null)
            {
                return;
            }

            // Only the name and value are copied, with the path set to "/", so the cookie goes
            // with every path on the store; a null value is stored as empty.
            Cookies.Add(url, new Cookie(cookie.Name, cookie.Value ?? string.Empty, "/"));
        }

        public void SetAuthorizationToken(string token)
        {
            // An empty token is stored as null, so SendAsync leaves out the Authorization header
            // instead of sending an empty bearer.
            this.token = string.IsNullOrEmpty(token) ? null : token;
        }

        /// <summary>Host to an absolute address, adding https:// when the host has no scheme.</summary>
        private static Uri MakeUrl(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            var text = host.Contains("://") ? host : "https://" + host;
            return Uri.TryCreate(text, UriKind.Absolute, out var result) ? result : null;
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content, TimeSpan? timeout)
        {
            if (url == null)
            {
                throw new InvalidOperationException("The store address (Host) is not set.");
            }

            // The path is resolved against Url by standard relative-URI rules, so a path starting
            // with "/" replaces any path segment already in the store address.
            var request = new HttpRequestMessage(method, new Uri(url, path ?? string.Empty)) { Content = content };
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            // The source cancels the send after the timeout, which surfaces as a cancellation
            // exception to the caller.
            using (var cancellation = new CancellationTokenSource(timeout ?? DefaultTimeout))
            {
                return await httpClient.SendAsync(request, cancellation.Token).ConfigureAwait(false);
            }
        }
    }
}
