/*
 * Builds the autocomplete request url from the query parameters and hands it to the base class's
 * GetAsyncNoCache. Every other catalog service here goes through the cached GET helper instead. A
 * blank or missing query returns an already completed task with a null result, and no request is
 * sent.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Search suggestions: GET /api/v1/autocomplete?query=..&amp;productEnabled=..&amp;brandEnabled=..&amp;categoryEnabled=..
    /// </summary>
    public class AutocompleteService : ServiceBase, IAutocompleteService
    {
        private const string AutocompleteUrl = "/api/v1/autocomplete";

        public AutocompleteService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<AutocompleteResult> GetAutocompleteResults(AutocompleteQueryParameters parameters)
        {
            // `parameters?.Query` covers a null parameters object and a null, empty or whitespace
            // query alike, so callers must be ready for a null result.
            if (string.IsNullOrWhiteSpace(parameters?.Query))
            {
                return Task.FromResult<AutocompleteResult>(null);
            }

            // Flags left null are omitted by CatalogQueryString. For example, Query "drill" with
            // only ProductEnabled = true gives "?query=drill&productEnabled=true".
            var query = new CatalogQueryString()
                .Add("query", parameters.Query)
                .Add("productEnabled", parameters.ProductEnabled)
                .Add("brandEnabled", parameters.BrandEnabled)
                .Add("categoryEnabled", parameters.CategoryEnabled);

            return GetAsyncNoCache<AutocompleteResult>(AutocompleteUrl + query);
        }
    }
}
