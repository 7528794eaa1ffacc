namespace Jalnotec.Commerce.API.Services
{
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Reads pages of the page content server: GET /api/v1/content/pages/{pageKey}. A page the
    /// server does not hold answers 404 and gives null here.
    /// </summary>
    public class MobileSpireContentService : MobileContentService, IMobileSpireContentService
    {
        public MobileSpireContentService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService, "/api/v1/content/pages/{0}")
        {
        }
    }
}
