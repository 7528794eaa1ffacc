namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// The lines of a quote.
    /// </summary>
    public interface IQuoteLineService
    {
        /// <summary>One line of a quote; null when not found.</summary>
        Task<QuoteLine> GetQuoteLine(string quoteId, string quoteLineId);

        /// <summary>Saves a line: notes, quantity and the sales rep's price breaks (PricingRfq).</summary>
        Task<QuoteLine> UpdateQuoteLine(string quoteId, QuoteLine quoteLine);
    }
}
