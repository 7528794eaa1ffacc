namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A product suggested while typing. Id is the product id as text.
    /// </summary>
    public class AutocompleteProduct : BaseModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string Image { get; set; }

        public string ErpNumber { get; set; }

        public string BrandName { get; set; }

        public string BrandDetailPagePath { get; set; }

        /// <summary>The VMI bin the suggestion came from (VMI screens only).</summary>
        public string BinNumber { get; set; }
    }
}
