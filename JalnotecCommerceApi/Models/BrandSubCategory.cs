namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A subcategory of a brand category, as the server returns it.
    /// </summary>
    public class BrandSubCategory
    {
        public Guid BrandId { get; set; }

        public Guid CategoryId { get; set; }

        public string CategoryName { get; set; }

        public string CategoryShortDescription { get; set; }

        public string FeaturedImagePath { get; set; }

        public string ProductListPagePath { get; set; }
    }
}
