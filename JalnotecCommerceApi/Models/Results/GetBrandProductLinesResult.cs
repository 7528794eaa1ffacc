namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of a brand's product lines.
    /// </summary>
    public class GetBrandProductLinesResult
    {
        public List<BrandProductLine> ProductLines { get; set; }

        public Pagination Pagination { get; set; }
    }
}
