namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Products to get stock for; Expand "warehouses" adds the stock per warehouse.
    /// </summary>
    public class RealTimeInventoryParameters
    {
        public List<Guid> ProductIds { get; set; }

        public string Expand { get; set; }
    }
}
