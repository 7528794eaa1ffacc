namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Pricing facts a sales rep quotes a line with, and the price breaks quoted.
    /// </summary>
    public class QuoteLinePricingRfq
    {
        public decimal UnitCost { get; set; }

        public string UnitCostDisplay { get; set; }

        public decimal ListPrice { get; set; }

        public string ListPriceDisplay { get; set; }

        public decimal CustomerPrice { get; set; }

        public string CustomerPriceDisplay { get; set; }

        /// <summary>The lowest price the rep may quote.</summary>
        public decimal MinimumPriceAllowed { get; set; }

        public string MinimumPriceDisplay { get; set; }

        /// <summary>Quoted prices by quantity, lowest start quantity first.</summary>
        public List<QuoteLinePriceBreak> PriceBreaks { get; set; }
    }
}
