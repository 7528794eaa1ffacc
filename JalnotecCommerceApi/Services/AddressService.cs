/*
 * Reads pages of bill-tos and of one bill-to's ship-tos, and saves a new ship-to, over the v1
 * billtos endpoints. Reads go through GetAsyncWithCachedResponse, while the save uses
 * PostAsyncNoCache and then calls InvalidateCache, because the lists it changes are read through
 * the cached GET.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    public class AddressService : ServiceBase, IAddressService
    {
        private const string BillTosUrlFormat = "/api/v1/billtos?filter={0}&page={1}&pageSize={2}";
        private const string ShipTosUrlFormat = "/api/v1/billtos/{0}/shiptos";

        public AddressService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<BillToCollectionModel> GetBillTos(string filter, int page, int pageSize)
        {
            // A null filter becomes empty and every value is escaped; e.g. filter "A&B", page 2,
            // size 20 gives ?filter=A%26B&page=2&pageSize=20.
            return GetAsyncWithCachedResponse<BillToCollectionModel>(string.Format(BillTosUrlFormat, Uri.EscapeDataString(filter ?? string.Empty), page, pageSize));
        }

        public Task<ShipToCollectionModel> GetShipTos(string billToId, string filter, int page, int pageSize)
        {
            // A null billToId is sent as the literal "current" segment; the query is appended
            // after formatting, so the path template itself holds no query.
            var url = string.Format(ShipTosUrlFormat, Uri.EscapeDataString(billToId ?? "current"))
                + $"?filter={Uri.EscapeDataString(filter ?? string.Empty)}&page={page}&pageSize={pageSize}";
            return GetAsyncWithCachedResponse<ShipToCollectionModel>(url);
        }

        public async Task<ShipTo> PostShipToAddressAsync(string billToId, ShipTo shipTo)
        {
            if (shipTo == null)
            {
                return null;
            }

            // A null or empty billToId posts to the current bill-to's ship-tos.
            var url = string.Format(ShipTosUrlFormat, string.IsNullOrEmpty(billToId) ? "current" : Uri.EscapeDataString(billToId));
            var saved = await PostAsyncNoCache<ShipTo>(url, shipTo).ConfigureAwait(false);
            if (saved != null)
            {
                // Lists of ship-tos are cached.
                InvalidateCache();
            }

            return saved;
        }
    }
}
