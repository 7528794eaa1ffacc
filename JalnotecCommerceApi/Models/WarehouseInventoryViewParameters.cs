namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// What the stock-per-warehouse popup is opened for.
    /// </summary>
    public class WarehouseInventoryViewParameters
    {
        public Guid Id { get; set; }

        public string ProductNumber { get; set; }

        public string UnitOfMeasure { get; set; }
    }
}
