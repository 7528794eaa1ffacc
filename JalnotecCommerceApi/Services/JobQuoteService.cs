/*
 * Reads and updates job quotes under /api/v1/jobquotes. The list and single reads go through
 * GetAsyncWithCachedResponse, and updates are patched through PatchAsyncNoCache. Missing ids
 * return a null result without making any request.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Job quotes over /api/v1/jobquotes.
    /// </summary>
    public class JobQuoteService : ServiceBase, IJobQuoteService
    {
        private const string JobQuotesUrl = "/api/v1/jobquotes";

        public JobQuoteService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<GetJobQuoteCollectionResult> GetJobQuotes()
        {
            return GetAsyncWithCachedResponse<GetJobQuoteCollectionResult>(JobQuotesUrl);
        }

        public Task<JobQuoteDto> GetJobQuote(string jobQuoteId)
        {
            if (string.IsNullOrEmpty(jobQuoteId))
            {
                return Task.FromResult<JobQuoteDto>(null);
            }

            // The id is escaped so it stays one path segment after the base URL.
            return GetAsyncWithCachedResponse<JobQuoteDto>(JobQuotesUrl + "/" + Uri.EscapeDataString(jobQuoteId));
        }

        public Task<JobQuoteDto> UpdateJobQuote(JobQuoteUpdateParameter parameter)
        {
            // Both a null parameter and an empty JobQuoteId end here with a null result.
            if (string.IsNullOrEmpty(parameter?.JobQuoteId))
            {
                return Task.FromResult<JobQuoteDto>(null);
            }

            // The whole parameter object is the PATCH body, and its own JobQuoteId picks the
            // target URL.
            return PatchAsyncNoCache<JobQuoteDto>(JobQuotesUrl + "/" + Uri.EscapeDataString(parameter.JobQuoteId), parameter);
        }
    }
}
