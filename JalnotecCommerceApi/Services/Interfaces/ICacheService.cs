namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Cache of server responses and persisted data, kept between runs.
    /// </summary>
    public interface ICacheService
    {
        /// <summary>Bytes persisted under the key; null when none.</summary>
        Task<byte[]> LoadPersistedData(string key);

        /// <summary>Persists bytes under the key (kept until replaced).</summary>
        Task PersistData(string key, byte[] data);

        /// <summary>A cached response body; null when none, or when older than maxAge.</summary>
        Task<string> GetCachedResponse(string key, TimeSpan? maxAge = null);

        /// <summary>Caches a response body under the key.</summary>
        Task SetCachedResponse(string key, string body);

        /// <summary>Drops every cached response (persisted data stays).</summary>
        Task InvalidateCachedResponses();
    }
}
