/*
 * Reads the current website's data, languages, crosssells and site messages through cached GETs,
 * forwards some settings look-ups to the settings service, and asks the server for an authorized
 * URL. Each Has...Cache method builds the same cache key as the matching GET, so it reports
 * whether that GET has ever stored a body for the current server address.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// The store's website: look, languages, site messages (in the session's language),
    /// cross-sells and signed-in links to web pages.
    /// </summary>
    public class WebsiteService : ServiceBase, IWebsiteService
    {
        private const string WebsiteUrl = "/api/v1/websites/current";
        private const string LanguagesUrl = "/api/v1/websites/current/languages";
        private const string CrosssellsUrl = "/api/v1/websites/current/crosssells";
        private const string SiteMessagesUrl = "/api/v1/sitemessages";
        private const string AuthorizedUrlUrl = "/api/v1/websites/current/authorizedurl";
        private static readonly TimeSpan SiteMessagesMaxAge = TimeSpan.FromMinutes(5);

        private readonly ISettingsService settingsService;

        public WebsiteService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService, ISettingsService settingsService)
            : base(clientService, networkService, trackingService, cacheService)
        {
            this.settingsService = settingsService;
        }

        public Task<Website> GetWebsite()
        {
            return GetAsyncWithCachedResponse<Website>(WebsiteUrl);
        }

        public Task<bool> HasWebsiteCache()
        {
            // True for a stored body of any age; nothing is requested.
            return HasCachedResponse(WebsiteUrl);
        }

        public Task<LanguageCollectionModel> GetLanguages()
        {
            return GetAsyncWithCachedResponse<LanguageCollectionModel>(LanguagesUrl);
        }

        public async Task<string> GetSiteMessage(string name, string defaultValue)
        {
            // The whole message list is fetched and reused for five minutes, so looking up many
            // names costs at most one request in that time.
            var messages = await GetAsyncWithCachedResponse<SiteMessageCollectionModel>(SiteMessagesUrl, SiteMessagesMaxAge).ConfigureAwait(false);
            // Names match case-insensitively and the first match wins.
            var message = messages?.SiteMessages?.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            // A failed load, an unknown name or an empty message all give defaultValue.
            return string.IsNullOrEmpty(message?.Message) ? defaultValue : message.Message;
        }

        public Task<ProductSettings> GetProductSettingsAsync()
        {
            // Goes through the settings service, so it shares that service's five-minute settings
            // cache.
            return settingsService.GetProductSettingsAsync();
        }

        public Task<CartSettings> GetCartSettingAsync()
        {
            return settingsService.GetCartSettingAsync();
        }

        public async Task<QuoteSettings> GetQuoteSettingAsync()
        {
            // Read from the full settings model, so this also shares the settings cache.
            return (await settingsService.GetSettingsAsync().ConfigureAwait(false))?.SettingsCollection?.QuoteSettings;
        }

        public Task<GetWebsiteCrosssellsResult> GetWebsiteCrosssells()
        {
            return GetAsyncWithCachedResponse<GetWebsiteCrosssellsResult>(CrosssellsUrl);
        }

        public Task<bool> HasWebsiteCrosssellsCache()
        {
            return HasCachedResponse(CrosssellsUrl);
        }

        public async Task<string> GetAuthorizedURL(string path)
        {
            // With no server address, no request is made and null is returned.
            if (Client.Url == null)
            {
                return null;
            }

            // A null path is sent as "/". The answer is read into the same model type and only its
            // Url is returned, or null on any failure.
            var result = await PostAsyncNoCache<AuthorizedUrlModel>(AuthorizedUrlUrl, new AuthorizedUrlModel { Path = path ?? "/" }).ConfigureAwait(false);
            return result?.Url;
        }

        /// <summary>Request (Path) and answer (Url) of the authorized URL call.</summary>
        public class AuthorizedUrlModel
        {
            public string Path { get; set; }

            public string Url { get; set; }
        }
    }
}
