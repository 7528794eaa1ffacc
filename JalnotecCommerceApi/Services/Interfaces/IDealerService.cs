namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// The dealer locator.
    /// </summary>
    public interface IDealerService
    {
        /// <summary>
        /// A page of dealers near a point, nearest first. A cancelled token throws
        /// OperationCanceledException once the answer is in.
        /// </summary>
        Task<GetDealerCollectionResult> GetDealers(DealerLocationFinderQueryParameters parameters, CancellationToken? cancellationToken = null);
    }
}
