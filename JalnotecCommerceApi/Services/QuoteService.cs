/*
 * Wraps the quote endpoints for listing, reading, requesting, updating, pricing all lines,
 * deleting, patching a line, and reading the user and sales-rep choices. GetQuotes always sends
 * paging, then adds optional values, comma-joined lists and round-trip dates through three
 * helpers. Single-quote URLs come from QuoteUrl, which escapes the id. Calls that need an id
 * return null or false without a request when it is missing.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Quotes over /api/v1/quotes.
    /// </summary>
    public class QuoteService : ServiceBase, IQuoteService
    {
        private const string QuotesUrl = "/api/v1/quotes";

        public QuoteService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<GetQuoteCollectionResult> GetQuotes(QuoteQueryParameters parameters)
        {
            // Null parameters are replaced by defaults, so paging is still sent.
            parameters = parameters ?? new QuoteQueryParameters();
            // page and pageSize are always present and unescaped, so the URL always has a query
            // string.
            var query = new List<string>
            {
                "page=" + parameters.Page,
                "pageSize=" + parameters.PageSize
            };
            AddValue(query, "quoteNumber", parameters.QuoteNumber);
            AddValue(query, "customerId", parameters.CustomerId);
            AddValue(query, "userId", parameters.UserId);
            AddValue(query, "salesRepNumber", parameters.SalesRepNumber);
            AddList(query, "statuses", parameters.Statuses);
            AddList(query, "types", parameters.Types);
            AddList(query, "expand", parameters.Expand);
            AddDate(query, "fromDate", parameters.FromDate);
            AddDate(query, "toDate", parameters.ToDate);
            AddDate(query, "expireFromDate", parameters.ExpireFromDate);
            AddDate(query, "expireToDate", parameters.ExpireToDate);
            // The "?" is added unconditionally because the paging entries are always in the list.
            return GetAsyncWithCachedResponse<GetQuoteCollectionResult>(QuotesUrl + "?" + string.Join("&", query));
        }

        public Task<QuoteDto> GetQuote(string quoteId)
        {
            if (string.IsNullOrEmpty(quoteId))
            {
                return Task.FromResult<QuoteDto>(null);
            }

            return GetAsyncWithCachedResponse<QuoteDto>(QuoteUrl(quoteId));
        }

        public Task<QuoteDto> RequestQuote(RequesteAQuoteParameters parameters)
        {
            return PostAsyncNoCache<QuoteDto>(QuotesUrl, parameters);
        }

        public Task<QuoteDto> UpdateQuote(QuoteDto quote)
        {
            if (string.IsNullOrEmpty(quote?.Id))
            {
                return Task.FromResult<QuoteDto>(null);
            }

            return PatchAsyncNoCache<QuoteDto>(QuoteUrl(quote.Id), quote);
        }

        public Task<QuoteDto> QuoteAll(string quoteId, string calculationMethod, decimal percent)
        {
            if (string.IsNullOrEmpty(quoteId))
            {
                return Task.FromResult<QuoteDto>(null);
            }

            // The body is an anonymous object with calculationMethod and percent, posted to the
            // quote's quoteall route.
            return PostAsyncNoCache<QuoteDto>(QuoteUrl(quoteId) + "/quoteall", new { calculationMethod, percent });
        }

        public Task<bool> DeleteQuote(string quoteId)
        {
            if (string.IsNullOrEmpty(quoteId))
            {
                return Task.FromResult(false);
            }

            // The boolean result of DeleteAsyncNoCache is passed straight through.
            return DeleteAsyncNoCache(QuoteUrl(quoteId));
        }

        public Task<QuoteLine> PatchQuoteLine(string quoteId, QuoteLine quoteLine)
        {
            if (string.IsNullOrEmpty(quoteId) || string.IsNullOrEmpty(quoteLine?.Id))
            {
                return Task.FromResult<QuoteLine>(null);
            }

            // Builds the same URL as QuoteLineService's QuoteLineUrl, with the quote id and line
            // id each escaped.
            return PatchAsyncNoCache<QuoteLine>(QuoteUrl(quoteId) + "/quotelines/" + Uri.EscapeDataString(quoteLine.Id), quoteLine);
        }

        public Task<List<CatalogTypeDto>> GetUsers()
        {
            return GetAsyncWithCachedResponse<List<CatalogTypeDto>>(QuotesUrl + "/users");
        }

        public Task<List<CatalogTypeDto>> GetSalesReps()
        {
            return GetAsyncWithCachedResponse<List<CatalogTypeDto>>(QuotesUrl + "/salesreps");
        }

        private static string QuoteUrl(string quoteId)
        {
            return QuotesUrl + "/" + Uri.EscapeDataString(quoteId);
        }

        private static void AddValue(List<string> query, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                query.Add(name + "=" + Uri.EscapeDataString(value));
            }
        }

        private static void AddList(List<string> query, string name, IEnumerable<string> values)
        {
            // Null and empty entries are dropped before joining.
            var list = values?.Where(o => !string.IsNullOrEmpty(o)).ToList();
            if (list != null && list.Count > 0)
            {
                // Remaining entries are comma-joined and escaped as one value; for example, Draft,
                // "" and Open become statuses=Draft%2COpen. A list left empty is omitted.
                query.Add(name + "=" + Uri.EscapeDataString(string.Join(",", list)));
            }
        }

        private static void AddDate(List<string> query, string name, DateTimeOffset? value)
        {
            if (value.HasValue)
            {
                // The round-trip "o" format keeps the offset and fractional seconds; escaping
                // turns its colons and any "+" into percent codes.
                query.Add(name + "=" + Uri.EscapeDataString(value.Value.ToString("o")));
            }
        }
    }
}
