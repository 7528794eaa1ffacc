namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// The places look-up over GET /api/v1/places?query=... . BaseAddress is the setting that
    /// says where the look-up is served; when it is null the store's own server answers it.
    /// </summary>
    public class GooglePlacesService : ServiceBase, IGooglePlacesService
    {
        private const string PlacesUrl = "/api/v1/places";

        private static readonly HttpClient PlacesClient = new HttpClient { Timeout = DefaultRequestTimeout };

        public GooglePlacesService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        /// <summary>Where the places look-up is served (e.g. http://127.0.0.1:5080); null: the store's server.</summary>
        public Uri BaseAddress { get; set; }

        public async Task<GooglePlace> GetPlace(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }

            var url = PlacesUrl + "?query=" + Uri.EscapeDataString(query.Trim());
            if (BaseAddress == null)
            {
                return await GetAsyncWithCachedResponse<GooglePlace>(url).ConfigureAwait(false);
            }

            try
            {
                using (var response = await PlacesClient.GetAsync(new Uri(BaseAddress, url)).ConfigureAwait(false))
                {
                    return await ReadModelAsync<GooglePlace>(response).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                TrackingService?.TrackException(exception);
                return null;
            }
        }
    }
}
