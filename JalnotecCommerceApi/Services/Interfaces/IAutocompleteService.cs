namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Suggestions while the user types a search.
    /// </summary>
    public interface IAutocompleteService
    {
        /// <summary>Products, brands and categories matching the text; null on failure.</summary>
        Task<AutocompleteResult> GetAutocompleteResults(AutocompleteQueryParameters parameters);
    }
}
