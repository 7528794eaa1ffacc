namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// The text typed so far and which kinds of suggestions to return.
    /// </summary>
    public class AutocompleteQueryParameters
    {
        public string Query { get; set; }

        public bool ProductEnabled { get; set; }

        public bool CategoryEnabled { get; set; }

        public bool BrandEnabled { get; set; }
    }
}
