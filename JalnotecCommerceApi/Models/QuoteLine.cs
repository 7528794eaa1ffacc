namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// One line of a quote: a cart line with the sales rep's pricing.
    /// </summary>
    public class QuoteLine : CartLine
    {
        /// <summary>The sales rep's pricing of the line (price breaks); null until quoted.</summary>
        public QuoteLinePricingRfq PricingRfq { get; set; }
    }
}
