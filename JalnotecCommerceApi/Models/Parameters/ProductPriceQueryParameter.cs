namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;

    /// <summary>
    /// One product to price for a quantity in a unit of measure.
    /// </summary>
    public class ProductPriceQueryParameter
    {
        public Guid ProductId { get; set; }

        public decimal QtyOrdered { get; set; }

        public string UnitOfMeasure { get; set; }
    }
}
