namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A product list query: search text, filters, sort, page and the parts to expand.
    /// </summary>
    public class ProductsQueryParameters
    {
        /// <summary>Search text over name, number and description.</summary>
        public string Query { get; set; }

        /// <summary>Search text applied inside a category or brand list.</summary>
        public string SearchWithin { get; set; }

        public Guid? CategoryId { get; set; }

        public List<Guid?> BrandIds { get; set; }

        public List<Guid?> ProductLineIds { get; set; }

        public List<Guid?> AttributeValueIds { get; set; }

        public int? Page { get; set; }

        public int? PageSize { get; set; }

        /// <summary>One of the SortType values of the list's sort options.</summary>
        public string Sort { get; set; }

        /// <summary>Parts to fill: "pricing", "facets", "brand", "recentlyviewed".</summary>
        public List<string> Expand { get; set; }

        public bool ApplyPersonalization { get; set; }

        /// <summary>Count stock of every warehouse, not just the default one.</summary>
        public bool? IncludeAlternateInventory { get; set; }

        /// <summary>"true" lets the server correct a search text that finds nothing.</summary>
        public string IncludeSuggestions { get; set; }

        /// <summary>"topsellers" lists the best selling products.</summary>
        public string Filter { get; set; }

        public int? TopSellersMaxResults { get; set; }

        public List<Guid?> TopSellersCategoryIds { get; set; }

        public bool? MakeBrandUrls { get; set; }
    }
}
