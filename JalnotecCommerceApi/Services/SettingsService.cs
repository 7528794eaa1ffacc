/*
 * Fetches the store's settings with one cached GET and hands out single sections of them. Every
 * section getter goes back through GetSettingsAsync, so they all share one cache entry. A body
 * stored less than five minutes ago is returned without a request, and an older one is used again
 * only when offline or when the server fails. A missing model or collection makes each section
 * null rather than throwing.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// The store's settings: one request for all of them, reused for a few minutes.
    /// </summary>
    public class SettingsService : ServiceBase, ISettingsService
    {
        private const string SettingsUrl = "/api/v1/settings";
        /// <summary>
        /// Passed as maxAge; once a body is older than this, a new request is made whenever the
        /// device is online.
        /// </summary>
        private static readonly TimeSpan SettingsMaxAge = TimeSpan.FromMinutes(5);

        public SettingsService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<SettingsModel> GetSettingsAsync()
        {
            return GetAsyncWithCachedResponse<SettingsModel>(SettingsUrl, SettingsMaxAge);
        }

        public async Task<ProductSettings> GetProductSettingsAsync()
        {
            return (await GetSettingsAsync().ConfigureAwait(false))?.SettingsCollection?.ProductSettings;
        }

        public async Task<AccountSettings> GetAccountSettingsAsync()
        {
            return (await GetSettingsAsync().ConfigureAwait(false))?.SettingsCollection?.AccountSettings;
        }

        public async Task<CartSettings> GetCartSettingAsync()
        {
            return (await GetSettingsAsync().ConfigureAwait(false))?.SettingsCollection?.CartSettings;
        }

        public async Task<WishListSettings> GetWishListSettingAsync()
        {
            return (await GetSettingsAsync().ConfigureAwait(false))?.SettingsCollection?.WishListSettings;
        }

        public async Task<MobileAppSettings> GetMobileAppSettingAsync()
        {
            return (await GetSettingsAsync().ConfigureAwait(false))?.SettingsCollection?.MobileAppSettings;
        }
    }
}
