namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A quoted price from StartQty up to EndQty (0 or null: no upper bound).
    /// </summary>
    public class QuoteLinePriceBreak
    {
        public decimal? StartQty { get; set; }

        public decimal? EndQty { get; set; }

        public decimal? Price { get; set; }

        /// <summary>The price as shown (the name keeps the callers' spelling).</summary>
        public string PriceDispaly { get; set; }

        /// <summary>How the price was worked out: a CalculationMethod.Value, when quoted by percent.</summary>
        public string CalculationMethod { get; set; }

        public decimal? Percent { get; set; }
    }
}
