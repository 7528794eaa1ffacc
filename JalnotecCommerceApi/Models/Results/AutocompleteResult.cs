namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// Suggestions for the text typed so far.
    /// </summary>
    public class AutocompleteResult
    {
        public List<AutocompleteProduct> Products { get; set; }

        public List<AutocompleteBrand> Brands { get; set; }

        public List<AutocompleteCategory> Categories { get; set; }
    }
}
