namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Quotes: asking for them from the cart, the sales rep's pricing and sending, the buyer's
    /// answer.
    /// </summary>
    public interface IQuoteService
    {
        /// <summary>A page of the quotes the user may see, filtered by the parameters.</summary>
        Task<GetQuoteCollectionResult> GetQuotes(QuoteQueryParameters parameters);

        /// <summary>One quote with its lines and messages; null when not found.</summary>
        Task<QuoteDto> GetQuote(string quoteId);

        /// <summary>
        /// Turns the cart into a quote request (a sales rep's parameters name the user it is for);
        /// the user gets a new empty cart. Null on failure.
        /// </summary>
        Task<QuoteDto> RequestQuote(RequesteAQuoteParameters parameters);

        /// <summary>
        /// Saves the quote's status, expiration date and notes: the sales rep sends it
        /// (AwaitingApproval), the buyer declines it (Declined) or accepts a job quote
        /// (JobAccepted). Null when the server refuses.
        /// </summary>
        Task<QuoteDto> UpdateQuote(QuoteDto quote);

        /// <summary>Prices every line by a percent with a calculation method (sales rep).</summary>
        Task<QuoteDto> QuoteAll(string quoteId, string calculationMethod, decimal percent);

        /// <summary>Deletes a quote that has not been sent to the buyer.</summary>
        Task<bool> DeleteQuote(string quoteId);

        /// <summary>Saves a line's notes, quantity and (sales rep) price breaks.</summary>
        Task<QuoteLine> PatchQuoteLine(string quoteId, QuoteLine quoteLine);

        /// <summary>Users a sales rep may make quotes for.</summary>
        Task<List<CatalogTypeDto>> GetUsers();

        /// <summary>Sales reps to filter quotes by.</summary>
        Task<List<CatalogTypeDto>> GetSalesReps();
    }
}
