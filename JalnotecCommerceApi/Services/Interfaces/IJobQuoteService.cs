namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Active job quotes and the orders generated from them.
    /// </summary>
    public interface IJobQuoteService
    {
        Task<GetJobQuoteCollectionResult> GetJobQuotes();

        /// <summary>One job quote with its lines; null when not found.</summary>
        Task<JobQuoteDto> GetJobQuote(string jobQuoteId);

        /// <summary>
        /// Makes the cart to check out for the quantities given: the returned job quote carries
        /// those lines and totals, and its Id is the cart checkout submits. Null when refused.
        /// </summary>
        Task<JobQuoteDto> UpdateJobQuote(JobQuoteUpdateParameter parameter);
    }
}
