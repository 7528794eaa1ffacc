namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A warehouse with the stock it holds of one product.
    /// </summary>
    public class WarehouseDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public decimal Qty { get; set; }

        public AvailabilityDto Availability { get; set; }
    }
}
