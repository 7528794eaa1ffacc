namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A product's price for a quantity in a unit of measure, with the display texts.
    /// </summary>
    public class ProductPriceDto
    {
        public Guid ProductId { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal QtyOrdered { get; set; }

        public decimal UnitListPrice { get; set; }

        public string UnitListPriceDisplay { get; set; }

        public decimal UnitNetPrice { get; set; }

        public string UnitNetPriceDisplay { get; set; }

        /// <summary>UnitNetPrice times QtyOrdered.</summary>
        public decimal ExtendedUnitNetPrice { get; set; }

        public string ExtendedUnitNetPriceDisplay { get; set; }

        public bool IsOnSale { get; set; }

        /// <summary>Quantity breaks of the list price, lowest quantity first.</summary>
        public List<BreakPriceDto> UnitListBreakPrices { get; set; }
    }
}
