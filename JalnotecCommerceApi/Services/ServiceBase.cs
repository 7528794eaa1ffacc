namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Base of every API service: JSON over the shared client, with cached GET responses for
    /// offline use. Errors are tracked and turned into default results, never thrown.
    /// </summary>
    public abstract class ServiceBase
    {
        protected static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(30);

        protected readonly ICacheService cacheService;

        protected ServiceBase(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
        {
            Client = clientService;
            NetworkService = networkService;
            TrackingService = trackingService;
            this.cacheService = cacheService;
        }

        protected IClientService Client { get; }

        protected INetworkService NetworkService { get; }

        protected ITrackingService TrackingService { get; }

        protected ICacheService CacheService => cacheService;

        /// <summary>
        /// GET as JSON. The body is cached per store address and url. A cached body younger than
        /// maxAge is returned without a request; when offline, or when the request fails (no answer
        /// or a server error), the cached body is returned; with no cache, default(T).
        /// </summary>
        protected async Task<T> GetAsyncWithCachedResponse<T>(string url, TimeSpan? maxAge = null)
        {
            var key = CacheKey(url);
            try
            {
                if (maxAge.HasValue)
                {
                    var fresh = await cacheService.GetCachedResponse(key, maxAge).ConfigureAwait(false);
                    if (fresh != null)
                    {
                        return DeserializeModel<T>(fresh);
                    }
                }

                if (IsOnline())
                {
                    using (var response = await Client.GetAsync(url, DefaultRequestTimeout).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            await cacheService.SetCachedResponse(key, body).ConfigureAwait(false);
                            return DeserializeModel<T>(body);
                        }

                        if ((int)response.StatusCode < 500)
                        {
                            return default(T);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
            }

            try
            {
                var cached = await cacheService.GetCachedResponse(key).ConfigureAwait(false);
                return cached == null ? default(T) : DeserializeModel<T>(cached);
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
                return default(T);
            }
        }

        /// <summary>Whether a cached GET body exists for the url (any age).</summary>
        protected async Task<bool> HasCachedResponse(string url)
        {
            try
            {
                return await cacheService.GetCachedResponse(CacheKey(url)).ConfigureAwait(false) != null;
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
                return false;
            }
        }

        /// <summary>GET as JSON without the cache; default(T) on any failure.</summary>
        protected async Task<T> GetAsyncNoCache<T>(string url)
        {
            try
            {
                using (var response = await Client.GetAsync(url, DefaultRequestTimeout).ConfigureAwait(false))
                {
                    return await ReadModelAsync<T>(response).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
                return default(T);
            }
        }

        /// <summary>POST with a JSON body (null = no body); default(T) on any failure.</summary>
        protected Task<T> PostAsyncNoCache<T>(string url, object body)
        {
            return SendAsync<T>(() => Client.PostAsync(url, ToContent(body), DefaultRequestTimeout));
        }

        /// <summary>PATCH with a JSON body (null = no body); default(T) on any failure.</summary>
        protected Task<T> PatchAsyncNoCache<T>(string url, object body)
        {
            return SendAsync<T>(() => Client.PatchAsync(url, ToContent(body), DefaultRequestTimeout));
        }

        /// <summary>PUT with a JSON body (null = no body); default(T) on any failure.</summary>
        protected Task<T> PutAsyncNoCache<T>(string url, object body)
        {
            return SendAsync<T>(() => Client.PutAsync(url, ToContent(body), DefaultRequestTimeout));
        }

        /// <summary>DELETE; true on a success status.</summary>
        protected async Task<bool> DeleteAsyncNoCache(string url)
        {
            try
            {
                using (var response = await Client.DeleteAsync(url, DefaultRequestTimeout).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
                return false;
            }
        }

        /// <summary>GET returning the raw response; null when no answer came.</summary>
        protected Task<HttpResponseMessage> GetAsyncRaw(string url)
        {
            return SendRawAsync(() => Client.GetAsync(url, DefaultRequestTimeout));
        }

        /// <summary>POST with a JSON body returning the raw response; null when no answer came.</summary>
        protected Task<HttpResponseMessage> PostAsyncRaw(string url, object body)
        {
            return SendRawAsync(() => Client.PostAsync(url, ToContent(body), DefaultRequestTimeout));
        }

        /// <summary>PATCH with a JSON body returning the raw response; null when no answer came.</summary>
        protected Task<HttpResponseMessage> PatchAsyncRaw(string url, object body)
        {
            return SendRawAsync(() => Client.PatchAsync(url, ToContent(body), DefaultRequestTimeout));
        }

        /// <summary>PUT with a JSON body returning the raw response; null when no answer came.</summary>
        protected Task<HttpResponseMessage> PutAsyncRaw(string url, object body)
        {
            return SendRawAsync(() => Client.PutAsync(url, ToContent(body), DefaultRequestTimeout));
        }

        /// <summary>DELETE returning the raw response; null when no answer came.</summary>
        protected Task<HttpResponseMessage> DeleteAsyncRaw(string url)
        {
            return SendRawAsync(() => Client.DeleteAsync(url, DefaultRequestTimeout));
        }

        /// <summary>Drops every cached GET (after sign-in/out, cart changes...).</summary>
        protected void InvalidateCache()
        {
            try
            {
                cacheService?.InvalidateCachedResponses().Wait();
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
            }
        }

        /// <summary>JSON text to T with the given converters; default(T) for empty text.</summary>
        protected T DeserializeModel<T>(string json, params JsonConverter[] converters)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(json, converters);
        }

        /// <summary>JSON body of a success response as T; default(T) otherwise.</summary>
        protected async Task<T> ReadModelAsync<T>(HttpResponseMessage response)
        {
            if (response == null || !response.IsSuccessStatusCode)
            {
                return default(T);
            }

            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return DeserializeModel<T>(body);
        }

        /// <summary>
        /// The server's message in a response body: a JSON string, a JSON object's "message"
        /// field, or the plain text.
        /// </summary>
        protected static async Task<string> ReadMessageAsync(HttpResponseMessage response)
        {
            if (response?.Content == null)
            {
                return null;
            }

            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                var token = JToken.Parse(text);
                if (token.Type == JTokenType.String)
                {
                    return token.Value<string>();
                }

                if (token is JObject obj)
                {
                    var message = obj.GetValue("message", StringComparison.OrdinalIgnoreCase);
                    if (message != null)
                    {
                        return message.ToString();
                    }
                }
            }
            catch (JsonException)
            {
            }

            return text;
        }

        private bool IsOnline()
        {
            return NetworkService == null || NetworkService.IsOnline();
        }

        private string CacheKey(string url)
        {
            return (Client.Url?.ToString() ?? string.Empty) + url;
        }

        private static HttpContent ToContent(object body)
        {
            if (body == null)
            {
                return null;
            }

            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private async Task<T> SendAsync<T>(Func<Task<HttpResponseMessage>> send)
        {
            try
            {
                using (var response = await send().ConfigureAwait(false))
                {
                    return await ReadModelAsync<T>(response).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
                return default(T);
            }
        }

        private async Task<HttpResponseMessage> SendRawAsync(Func<Task<HttpResponseMessage>> send)
        {
            try
            {
                return await send().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
                return null;
            }
        }
    }
}
