namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads pages of the page content server: GET /api/v1/content/pages/{pageKey}. A page the
    /// server does not hold answers 404 and gives null here.
    /// </summary>
    public class MobileSpireContentService : ServiceBase, IMobileSpireContentService
    {
        private const string PageUriFormat = "/api/v1/content/pages/{0}";

        public MobileSpireContentService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public async Task<string> GetPageContenManagmentString(string pageKey, bool useCache)
        {
            if (string.IsNullOrEmpty(pageKey))
            {
                return null;
            }

            var url = string.Format(PageUriFormat, Uri.EscapeDataString(pageKey));
            var page = useCache
                ? await GetAsyncWithCachedResponse<JToken>(url).ConfigureAwait(false)
                : await GetAsyncNoCache<JToken>(url).ConfigureAwait(false);

            return page?.ToString(Formatting.None);
        }
    }
}
