namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// HTTP client for the store's web server: one connection and cookie jar for the app.
    /// </summary>
    public interface IClientService
    {
        /// <summary>The store domain the user typed, with or without a scheme.</summary>
        string Host { get; set; }

        /// <summary>Host with a scheme (https:// when the Host has none); null when Host is empty.</summary>
        Uri Url { get; }

        Task<HttpResponseMessage> GetAsync(string path, TimeSpan? timeout = null);

        Task<HttpResponseMessage> PostAsync(string path, HttpContent content, TimeSpan? timeout = null);

        Task<HttpResponseMessage> PatchAsync(string path, HttpContent content, TimeSpan? timeout = null);

        Task<HttpResponseMessage> PutAsync(string path, HttpContent content, TimeSpan? timeout = null);

        Task<HttpResponseMessage> DeleteAsync(string path, TimeSpan? timeout = null);

        /// <summary>Adds or replaces a cookie sent to the store.</summary>
        void SetCookie(Cookie cookie);

        /// <summary>Sends "Authorization: Bearer token" on every request; null removes it.</summary>
        void SetAuthorizationToken(string token);
    }
}
