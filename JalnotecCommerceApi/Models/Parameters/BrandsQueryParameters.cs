namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// The brand list, optionally only names starting with a text, a page at a time.
    /// </summary>
    public class BrandsQueryParameters
    {
        public string StartsWith { get; set; }

        public int? Page { get; set; }

        public int? PageSize { get; set; }
    }
}
