namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A product line of a brand.
    /// </summary>
    public class BrandProductLine
    {
        public Guid Id { get; set; }

        public Guid BrandId { get; set; }

        public string Name { get; set; }

        public string FeaturedImagePath { get; set; }

        /// <summary>The line's product list page on the website.</summary>
        public string ProductListPagePath { get; set; }

        public bool IsFeatured { get; set; }

        /// <summary>Set by the app while the line's list is loading.</summary>
        public bool IsLoading { get; set; }
    }
}
