namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// The prices asked for, one per product priced.
    /// </summary>
    public class GetRealTimePricingResult
    {
        public List<ProductPriceDto> RealTimePricingResults { get; set; }
    }
}
