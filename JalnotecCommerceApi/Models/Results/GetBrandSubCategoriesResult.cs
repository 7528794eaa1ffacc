namespace Jalnotec.Commerce.API.Models.Results
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A brand category and its subcategories holding the brand's products.
    /// </summary>
    public class GetBrandSubCategoriesResult
    {
        public Guid BrandId { get; set; }

        public Guid CategoryId { get; set; }

        public string CategoryName { get; set; }

        public List<BrandSubCategory> SubCategories { get; set; }
    }
}
