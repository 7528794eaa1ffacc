namespace Jalnotec.Commerce.API.Services
{
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// The second product API (no member is called yet).
    /// </summary>
    public class ProductV2Service : ServiceBase, IProductV2Service
    {
        public ProductV2Service(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }
    }
}
