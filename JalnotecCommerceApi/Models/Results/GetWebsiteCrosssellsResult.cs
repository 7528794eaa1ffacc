namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// The website's cross-sell products.
    /// </summary>
    public class GetWebsiteCrosssellsResult
    {
        public List<Product> Products { get; set; }
    }
}
