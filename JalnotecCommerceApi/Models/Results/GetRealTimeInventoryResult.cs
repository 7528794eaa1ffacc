namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// The stock asked for, one entry per product.
    /// </summary>
    public class GetRealTimeInventoryResult
    {
        public List<ProductInventoryDto> RealTimeInventoryResults { get; set; }
    }
}
