/*
 * Fetches one page of warehouses near a coordinate through the cached GET.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Warehouses: GET /api/v1/warehouses?latitude=..&amp;longitude=..&amp;page=..&amp;pageSize=..
    /// </summary>
    public class WarehouseService : ServiceBase, IWarehouseService
    {
        private const string WarehousesUrl = "/api/v1/warehouses";

        public WarehouseService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<GetWarehouseCollectionResult> GetWarehouses(double latitude, double longitude, int page, int pageSize)
        {
            // The builder's string form is appended right after the path, with nothing added in
            // between. Each distinct coordinate and page combination is cached under its own key.
            var query = new CatalogQueryString()
                .Add("latitude", latitude)
                .Add("longitude", longitude)
                .Add("page", page)
                .Add("pageSize", pageSize);

            // No maxAge is passed, so an online call always makes a request. The cache answers
            // only when offline or after a server failure.
            return GetAsyncWithCachedResponse<GetWarehouseCollectionResult>(WarehousesUrl + query);
        }
    }
}
