namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of brands, by name.
    /// </summary>
    public class GetBrandsResult
    {
        public IList<Brand> Brands { get; set; }

        public Pagination Pagination { get; set; }
    }
}
