/*
 * Loads the translation dictionary entries for a language and a set of keywords and flattens them
 * into a keyword-to-text map.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    public class TranslationService : ServiceBase, ITranslationService
    {
        private const string TranslationsUrlFormat = "/api/v1/translationdictionaries?languageCode={0}&keywords={1}";

        public TranslationService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public async Task<Dictionary<string, string>> GetTranslations(string languageCode, string keywords)
        {
            // Both values are escaped and null becomes empty; for example keywords "Add to cart"
            // go out as keywords=Add%20to%20cart.
            var url = string.Format(TranslationsUrlFormat, Uri.EscapeDataString(languageCode ?? string.Empty), Uri.EscapeDataString(keywords ?? string.Empty));
            var result = await GetAsyncWithCachedResponse<TranslationDictionaryCollectionModel>(url).ConfigureAwait(false);
            // Null, not an empty map, tells the caller that nothing could be loaded, either from
            // the network or from the cache.
            if (result?.TranslationDictionaries == null)
            {
                return null;
            }

            var translations = new Dictionary<string, string>();
            // Entries without a keyword or with an empty translation are dropped; a repeated
            // keyword keeps the last translation, and keys match case-sensitively.
            foreach (var entry in result.TranslationDictionaries.Where(t => t.Keyword != null && !string.IsNullOrEmpty(t.Translation)))
            {
                translations[entry.Keyword] = entry.Translation;
            }

            return translations;
        }
    }
}
