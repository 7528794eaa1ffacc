namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// The top categories holding a brand's products.
    /// </summary>
    public class GetBrandCategoriesResult
    {
        public List<BrandCategory> BrandCategories { get; set; }

        public Pagination Pagination { get; set; }
    }
}
