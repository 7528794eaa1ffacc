namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads pages of the mobile content server: GET /api/v1/mobilecontent/pages/{pageKey}.
    /// </summary>
    public class MobileContentService : ServiceBase, IMobileContentService
    {
        private readonly string pageUriFormat;

        public MobileContentService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : this(clientService, networkService, trackingService, cacheService, "/api/v1/mobilecontent/pages/{0}")
        {
        }

        /// <summary>For a content server whose pages stand under another route ({0} is the page key).</summary>
        protected MobileContentService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService, string pageUriFormat)
            : base(clientService, networkService, trackingService, cacheService)
        {
            this.pageUriFormat = pageUriFormat;
        }

        public async Task<string> GetPageContenManagmentString(string pageKey, bool useCache)
        {
            if (string.IsNullOrEmpty(pageKey))
            {
                return null;
            }

            var url = string.Format(this.pageUriFormat, Uri.EscapeDataString(pageKey));
            // Read as a JSON tree so the page text is handed over unchanged in content.
            var page = useCache
                ? await GetAsyncWithCachedResponse<JToken>(url).ConfigureAwait(false)
                : await GetAsyncNoCache<JToken>(url).ConfigureAwait(false);

            return page?.ToString(Formatting.None);
        }
    }
}
