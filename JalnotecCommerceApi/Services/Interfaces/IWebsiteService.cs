namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// The store's website: its look, languages, site messages, cross-sells and web pages.
    /// </summary>
    public interface IWebsiteService
    {
        Task<Website> GetWebsite();

        Task<bool> HasWebsiteCache();

        Task<LanguageCollectionModel> GetLanguages();

        /// <summary>The site message with that name in the session's language; defaultValue when there is none.</summary>
        Task<string> GetSiteMessage(string name, string defaultValue);

        Task<ProductSettings> GetProductSettingsAsync();

        Task<CartSettings> GetCartSettingAsync();

        Task<QuoteSettings> GetQuoteSettingAsync();

        Task<GetWebsiteCrosssellsResult> GetWebsiteCrosssells();

        Task<bool> HasWebsiteCrosssellsCache();

        /// <summary>Absolute URL of a website path; for a signed-in user it signs the web session in. Null on failure.</summary>
        Task<string> GetAuthorizedURL(string path);
    }
}
