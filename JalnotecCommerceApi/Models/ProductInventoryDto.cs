namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Real-time stock of one product: per unit of measure, and per warehouse when asked for.
    /// </summary>
    public class ProductInventoryDto
    {
        public Guid ProductId { get; set; }

        /// <summary>Stock in the product's default unit of measure.</summary>
        public decimal QtyOnHand { get; set; }

        public List<InventoryAvailabilityDto> InventoryAvailabilityDtos { get; set; }

        public List<InventoryWarehousesDto> InventoryWarehousesDtos { get; set; }
    }
}
