namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;

    /// <summary>
    /// A brand's categories, or the subcategories of one of them when CategoryId is set.
    /// </summary>
    public class BrandCategoriesQueryParameter
    {
        public Guid BrandId { get; set; }

        public Guid? CategoryId { get; set; }

        public int? MaximumDepth { get; set; }

        public string ProductListPagePath { get; set; }

        public int? Page { get; set; }

        public int? PageSize { get; set; }
    }
}
