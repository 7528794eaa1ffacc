/*
 * Reads and patches a single line of a quote. Both methods build the URL with QuoteLineUrl and
 * return null without a request when an id is missing. A read goes through
 * GetAsyncWithCachedResponse and an update through PatchAsyncNoCache.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Quote lines over /api/v1/quotes/{quoteId}/quotelines.
    /// </summary>
    public class QuoteLineService : ServiceBase, IQuoteLineService
    {
        public QuoteLineService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<QuoteLine> GetQuoteLine(string quoteId, string quoteLineId)
        {
            if (string.IsNullOrEmpty(quoteId) || string.IsNullOrEmpty(quoteLineId))
            {
                return Task.FromResult<QuoteLine>(null);
            }

            return GetAsyncWithCachedResponse<QuoteLine>(QuoteLineUrl(quoteId, quoteLineId));
        }

        public Task<QuoteLine> UpdateQuoteLine(string quoteId, QuoteLine quoteLine)
        {
            // The line's own Id names the target, so a line object without an Id cannot be
            // updated.
            if (string.IsNullOrEmpty(quoteId) || string.IsNullOrEmpty(quoteLine?.Id))
            {
                return Task.FromResult<QuoteLine>(null);
            }

            // The full line object is the PATCH body.
            return PatchAsyncNoCache<QuoteLine>(QuoteLineUrl(quoteId, quoteLine.Id), quoteLine);
        }

        private static string QuoteLineUrl(string quoteId, string quoteLineId)
        {
            // Both ids are escaped separately, so each stays one path segment.
            return "/api/v1/quotes/" + Uri.EscapeDataString(quoteId) + "/quotelines/" + Uri.EscapeDataString(quoteLineId);
        }
    }
}
