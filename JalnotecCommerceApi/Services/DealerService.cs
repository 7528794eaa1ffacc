/*
 * Finds dealers near a point with one GET on /api/v1/dealers, building the query by hand rather
 * than with CatalogQueryString. Latitude, longitude, page and pageSize are always sent. Radius and
 * a trimmed, escaped name are added only when given.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Dealers over /api/v1/dealers.
    /// </summary>
    public class DealerService : ServiceBase, IDealerService
    {
        public DealerService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public async Task<GetDealerCollectionResult> GetDealers(DealerLocationFinderQueryParameters parameters, CancellationToken? cancellationToken = null)
        {
            // Null parameters are replaced by a default instance, so the request still goes out
            // with that instance's values.
            parameters = parameters ?? new DealerLocationFinderQueryParameters();
            var query = new List<string>
            {
                "latitude=" + parameters.Latitude.ToString(CultureInfo.InvariantCulture),
                "longitude=" + parameters.Longitude.ToString(CultureInfo.InvariantCulture),
                "page=" + parameters.Page,
                "pageSize=" + parameters.PageSize
            };
            if (parameters.Radius.HasValue)
            {
                query.Add("radius=" + parameters.Radius.Value);
            }

            if (!string.IsNullOrWhiteSpace(parameters.Name))
            {
                query.Add("name=" + Uri.EscapeDataString(parameters.Name.Trim()));
            }

            var result = await GetAsyncWithCachedResponse<GetDealerCollectionResult>("/api/v1/dealers?" + string.Join("&", query)).ConfigureAwait(false);
            // The token is checked only after the request completes, so cancelling does not stop
            // the request. It makes this call throw OperationCanceledException instead of
            // returning the result.
            cancellationToken?.ThrowIfCancellationRequested();
            return result;
        }
    }
}
